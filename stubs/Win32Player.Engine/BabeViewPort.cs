// Stand-in for the native Lua game engine's viewport. It renders nothing: it shows the sizes and the script
// path it was started with in gray (readable on a black or a white background), reports the mouse position,
// and reports each call it receives as one log line through the log callback handed to Ready. A Babe.Debug
// call is reported in yellow: the colour callback handed to Ready gets 0xFFFF00 before its line and
// 7 (ConsoleColor.Gray, white in the log) after it.
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Win32Player.Engine
{
    public enum EEngineState
    {
        None,
        Running,
        Pause
    }

    public class BabeViewPort : TextBlock
    {
        public delegate void CallbackEventSetWindowPos(int x, int y);

        private static Action<string, byte[]> _onLog;

        private static Action<int> _onColorChange;

        private CallbackEventSetWindowPos _setWindowPos;

        public EEngineState State { get; set; }

        public BabeViewPort()
        {
            // A transparent background makes the whole area receive mouse moves.
            Background = Brushes.Transparent;
            Foreground = Brushes.Gray;
        }

        public void Ready(Action<string, byte[]> onLog, Action<int> onColorChange)
        {
            _onLog = onLog;
            _onColorChange = onColorChange;
        }

        public void Start(int width, int height, int sWidth, int sHeight, string scriptPath)
        {
            State = EEngineState.Running;
            Text = Report("Start", width, height, sWidth, sHeight, scriptPath);
        }

        public void End()
        {
            State = EEngineState.None;
            Text = "";
            Report("End");
        }

        public void Pause()
        {
            State = EEngineState.Pause;
            Report("Pause");
        }

        public void Resume()
        {
            State = EEngineState.Running;
            Report("Resume");
        }

        public void SetCallbackEventSetWindowPos(CallbackEventSetWindowPos callback)
        {
            _setWindowPos = callback;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var position = e.GetPosition(this);
            if (_setWindowPos != null)
            {
                _setWindowPos((int)position.X, (int)position.Y);
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Sends "call(arg, ...)" as a UTF-8 log line with the tag "engine", and returns the line.
        /// </summary>
        internal static string Report(string call, params object[] args)
        {
            string line = call + "(" + string.Join(", ", args) + ")";
            if (_onLog != null)
            {
                _onLog("engine", Encoding.UTF8.GetBytes(line));
            }
            return line;
        }

        /// <summary>
        /// Reports the call as Report does, in yellow (0xFFFF00), and sets the colour back to 7 after it.
        /// </summary>
        internal static void ReportInYellow(string call, params object[] args)
        {
            if (_onColorChange != null)
            {
                _onColorChange(0xFFFF00);
            }
            Report(call, args);
            if (_onColorChange != null)
            {
                _onColorChange((int)ConsoleColor.Gray);
            }
        }
    }
}
