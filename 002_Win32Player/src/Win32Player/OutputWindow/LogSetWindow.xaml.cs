/*
 * Dialog that edits one search log's tag, filter text and match-case option: the caller fills the
 * public fields, the Loaded handler copies them into the controls, and OK copies the controls
 * back.
 */
using System.Windows;
using System.Windows.Controls;

namespace Win32Player.OutputWindow {
    public partial class LogSetWindow : Window {
        public LogSetWindow() {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(LogSetWindow_Loaded);
        }

        void LogSetWindow_Loaded(object sender, RoutedEventArgs e) {
            // The caller sets WindowTitle and the fields after construction, so they are applied
            // here.
            this.Title = this.WindowTitle;
            this.TagTextBox.Text = this.LogTag;
            this.FilterTextBox.Text = this.LogFilter;
            this.MatchCaseCheckBox.IsChecked = this.LogMatchCase;
            this.TagTextBox.Focus();
        }

        public string WindowTitle = "";
        public string LogTag = "";
        public string LogFilter = "";
        public bool LogMatchCase = false;

        private void OK_Click(object sender, RoutedEventArgs e) {
            this.LogTag = this.TagTextBox.Text;
            this.LogFilter = this.FilterTextBox.Text;
            this.LogMatchCase = this.MatchCaseCheckBox.IsChecked.Value;
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true; Cancel returns false and leaves the fields unchanged.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }
    }
}
