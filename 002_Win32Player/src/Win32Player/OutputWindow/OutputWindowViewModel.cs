using System.ComponentModel;

namespace Win32Player.OutputWindow {
    /// <summary>
    /// DataContext of the log window: the text each page highlights, the font of the grids and the log filters.
    /// </summary>
    public class OutputWindowViewModel : INotifyPropertyChanged {

        public OutputWindowViewModel() {
            // The log font is the one the player's Win32PlayerConfigure.xml sets.
            this.LogFontFamily = PlayerManager.GetManager().LogFontFamily;
            this.Filters = new LogFilters();
        }

        private string _SearchText = "";
        /// <summary>
        /// 新版页面的高亮文字
        /// </summary>
        public string SearchText {
            get { return _SearchText; }
            set {
                if (_SearchText != value) {
                    _SearchText = value;
                    OnPropertyChanged("SearchText");
                }
            }
        }

        private string _OldVersionSearchText = "";
        /// <summary>
        /// 旧版页面的高亮文字
        /// </summary>
        public string OldVersionSearchText {
            get { return _OldVersionSearchText; }
            set {
                if (_OldVersionSearchText != value) {
                    _OldVersionSearchText = value;
                    OnPropertyChanged("OldVersionSearchText");
                }
            }
        }

        private double _LogFontSize = 12;
        /// <summary>
        /// 字体大小, 8 to 30 on the sliders
        /// </summary>
        public double LogFontSize {
            get { return _LogFontSize; }
            set {
                if (_LogFontSize != value) {
                    _LogFontSize = value;
                    OnPropertyChanged("LogFontSize");
                }
            }
        }

        public string LogFontFamily { get; private set; }

        public LogFilters Filters { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            if (null != PropertyChanged) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
