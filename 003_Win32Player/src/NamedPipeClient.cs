/*
 * Named-pipe client that sends and receives bools, ints, doubles and strings through a
 * BinaryWriter and a BinaryReader over one duplex pipe stream. Connect must come first, because
 * the writer and reader are created only after it succeeds. Strings carry a leading bool flag so
 * an empty value can be sent. The streams are closed only in the finalizer.
 */
using System;
using System.IO.Pipes;
using System.IO;

namespace Win32Player
{
    class NamedPipeClient
    {
        //管道
        NamedPipeClientStream _pipeClient;
        //写端
        BinaryWriter _binaryWriter;
        //读端
        BinaryReader _binaryReader;



        //新增
        public NamedPipeClient()
        {
        }

        //释放，Dispose()
        ~NamedPipeClient()
        {
            // Runs only when the garbage collector finalizes the object. It closes writer, reader
            // and pipe in that order.
            if (_binaryWriter != null)
            {
                _binaryWriter.Close();
                _binaryWriter = null;
            }
            if (_binaryReader != null)
            {
                _binaryReader.Close();
                _binaryReader = null;
            }
            if (_pipeClient != null)
            {
                _pipeClient.Close();
                _pipeClient = null;
            }
        }

        //连接，传入服务器，管道名，超时时间
        /// <param name="serverName">'.'表示服务器为本机</param>
        public void Connect(string serverName, string pipeName, int timeout = 5000)
        {
            try
            {
                _pipeClient = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                // Waits up to timeout milliseconds (5000 by default). Any failure is rethrown as a
                // plain Exception that carries only the message.
                _pipeClient.Connect(timeout);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            _binaryWriter = new BinaryWriter(_pipeClient);
            // The reader wraps the writer's BaseStream, the same pipe, so reads and writes share
            // one connection.
            _binaryReader = new BinaryReader(_binaryWriter.BaseStream);
        }


        public void Write(bool data)
        {
            _binaryWriter.Write(data);
        }

        public void Write(int data)
        {
            _binaryWriter.Write(data);
        }

        public void Write(double data)
        {
            _binaryWriter.Write(data);
        }

        /// <summary>
        /// Null and "" both become a single false; otherwise true is written, then BinaryWriter's
        /// length-prefixed UTF-8 string, so "ab" becomes 01 02 61 62.
        /// </summary>
        public void Write(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {

                _binaryWriter.Write(true);
                _binaryWriter.Write(data);
            }
            else
            {
                _binaryWriter.Write(false);
            }
        }



        public void Flush()
        {
            _binaryWriter.Flush();
        }


        public bool ReadBoolean()
        {
            return _binaryReader.ReadBoolean();
        }


        public int ReadInt32()
        {
            return _binaryReader.ReadInt32();
        }
        /// <summary>
        /// Reads the layout written by Write(string). A false flag returns "", so a null that was
        /// sent arrives as "".
        /// </summary>
        public string ReadString()
        {
            if (_binaryReader.ReadBoolean())
            {

                return _binaryReader.ReadString();
            }
            return "";
        }
        public double ReadDouble()
        {
            return _binaryReader.ReadDouble();
        }
    }
}
