/*
 * Carries one match from HighlightTextBlock to HighlightProcess handlers: the source text, the
 * match offset and length, and a NeedHighlight switch a handler clears to leave that match
 * unstyled.
 */
using System.ComponentModel;
using System.Windows;

namespace Microsoft.LuaTools.ToolWindows {
    public class HighlightProcessEventArgs : RoutedEventArgs {
        private int _Offset;
        private int _Length;
        private string _TextSource;

        public int Offset {
            get { return _Offset; }
        }

        public int Length {
            get { return _Length; }
        }

        public string TextSource {
            get { return _TextSource; }
        }

        [DefaultValue(true)]
        public bool NeedHighlight { get; set; }

        public HighlightProcessEventArgs(string source) {
            _TextSource = source;
        }

        /// <summary>
        /// Sets NeedHighlight back to true before each match, so a handler's false applies to that
        /// match only.
        /// </summary>
        internal void SetFindNLSStringResult(int offset, int length) {
            _Offset = offset;
            _Length = length;
            NeedHighlight = true;
        }
    }
}
