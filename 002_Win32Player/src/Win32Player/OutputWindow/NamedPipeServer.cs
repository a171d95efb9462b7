using System.IO;
using System.IO.Pipes;

namespace Win32Player.OutputWindow {
    /// <summary>
    /// Server end of NamedPipeClient's framing: values are read in the order and types the client writes them.
    /// </summary>
    class NamedPipeServer {
        //管道
        NamedPipeServerStream _pipeServer;
        //读端
        BinaryReader _binaryReader;

        /// <summary>
        /// Opens the pipe and waits until the client connects.
        /// </summary>
        public void WaitForConnection(string pipeName) {
            _pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut);
            _pipeServer.WaitForConnection();
            _binaryReader = new BinaryReader(_pipeServer);
        }

        public int ReadInt32() {
            return _binaryReader.ReadInt32();
        }

        /// <summary>
        /// Mirrors NamedPipeClient.Write(string): a bool flag first, then the string only when the flag is true.
        /// </summary>
        public string ReadString() {
            if (_binaryReader.ReadBoolean()) {
                return _binaryReader.ReadString();
            }
            return "";
        }
    }
}
