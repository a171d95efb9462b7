using System.Collections.Generic;
using System.ComponentModel;

namespace Win32Player.OutputWindow {
    /// <summary>
    /// Auto-scroll and the tags that the old page shows.
    /// </summary>
    public class LogFilters : INotifyPropertyChanged {

        public LogFilters() {
            this.ShowTags = new HashSet<string>();
        }

        private bool _AutoScroll = true;
        /// <summary>
        /// 自动滚屏; both searches turn it off, so it notifies the box and the menu items.
        /// </summary>
        public bool AutoScroll {
            get { return _AutoScroll; }
            set {
                if (_AutoScroll != value) {
                    _AutoScroll = value;
                    OnPropertyChanged("AutoScroll");
                }
            }
        }

        /// <summary>
        /// The tags that EngineLog.OnLog lets into the old page.
        /// </summary>
        public HashSet<string> ShowTags { get; private set; }

        /// <summary>
        /// Registers a tag seen in the log, so the old page shows it.
        /// </summary>
        public void Add(string tag) {
            this.ShowTags.Add(tag);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            if (null != PropertyChanged) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
