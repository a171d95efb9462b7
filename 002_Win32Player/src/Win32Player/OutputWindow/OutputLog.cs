/*
 * One row of the output log: time, tag and message text, plus the row's background and font
 * brushes. Time, Tag and LogInfo raise PropertyChanged only when the new value differs, so bound
 * cells refresh on real edits; the brush properties raise nothing.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Win32Player.OutputWindow {
    public class OutputLog : INotifyPropertyChanged {

        public OutputLog(string time, string tag, string logInfo, Brush bkBrush, Brush fontBrush) {
            this.Time = time;
            this.Tag = tag;
            this.LogInfo = logInfo;
            this.BkBrush = bkBrush;
            this.FontBrush = fontBrush;
        }

        /// <summary>
        /// Formats the row as one tab-separated line ending in a newline: Time "T", Tag "A" and
        /// LogInfo "msg" give "T\tA\tmsg\n".
        /// </summary>
        public string GetLog() {
            return this.Time + "\t" + this.Tag + "\t" + this.LogInfo + "\n";
        }

        private string _Time = "";
        public string Time {
            get { return _Time; }
            set {
                if (_Time != value) {
                    _Time = value;
                    OnPropertyChanged("Time");
                }
            }
        }

        private string _Tag = "";
        public string Tag {
            get { return _Tag; }
            set {
                if (_Tag != value) {
                    _Tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        private string _LogInfo = "";
        /// <summary>
        /// 消息
        /// </summary>
        public string LogInfo {
            get { return _LogInfo; }
            set {
                if (_LogInfo != value) {
                    _LogInfo = value;
                    OnPropertyChanged("LogInfo");
                }
            }
        }

        /// <summary>
        /// 背景颜色
        /// </summary>
        public Brush BkBrush { get; set; }

        /// <summary>
        /// 字体颜色
        /// </summary>
        public Brush FontBrush { get; set; }

        /// <summary>
        /// 弹出窗口的默认颜色,白色
        /// </summary>
        public Brush WhiteBrush { get { return Brushes.White; } }

        /// <summary>
        /// Lets a bound DataGrid pick up edits to Time, Tag or LogInfo on a row it already shows.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            if (null != PropertyChanged) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
