/*
 * Renders TextSource as a sequence of plain and highlighted Run inlines, marking occurrences of
 * HighlightText found by the Windows FindNLSStringEx search. A change to TextSource or
 * HighlightText calls UpdateInlines. It walks the text match by match and raises HighlightProcess
 * for each, so handlers can veto a match. It emits the gaps as plain runs and the kept matches as
 * runs bound to the three highlight style properties. Text belongs to UpdateInlines: the
 * textUpdateCount counter lets only that method set it, and any other assignment throws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Controls;

namespace Microsoft.LuaTools.ToolWindows {
    public class HighlightTextBlock : TextBlock {
        /// <summary>
        /// A change rebuilds the inlines through OnInlinesInvalidated; the null default shows no
        /// text.
        /// </summary>
        public static readonly DependencyProperty TextSourceProperty = DependencyProperty.Register(
            "TextSource",
            typeof(string),
            typeof(HighlightTextBlock),
            new FrameworkPropertyMetadata(null, OnInlinesInvalidated)
        );

        public string TextSource {
            get { return (string)GetValue(TextSourceProperty); }
            set { SetValue(TextSourceProperty, value); }
        }

        /// <summary>
        /// Attached and inherited, so a value set on an ancestor element reaches
        /// HighlightTextBlocks beneath it; each change rebuilds the inlines, and the empty default
        /// highlights nothing.
        /// </summary>
        public static readonly DependencyProperty HighlightTextProperty = DependencyProperty.RegisterAttached(
            "HighlightText",
            typeof(string),
            typeof(HighlightTextBlock),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits, OnInlinesInvalidated)
        );

        /// <summary>
        /// The three highlight style properties have no change callback: highlight runs bind to
        /// them, so a new value restyles existing runs without a rebuild.
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty =
            DependencyProperty.Register("HighlightBackground", typeof(Brush), typeof(HighlightTextBlock));

        public Brush HighlightBackground {
            get { return (Brush)GetValue(HighlightBackgroundProperty); }
            set { SetValue(HighlightBackgroundProperty, value); }
        }

        public static readonly DependencyProperty HighlightForegroundProperty =
            DependencyProperty.Register("HighlightForeground", typeof(Brush), typeof(HighlightTextBlock));

        public Brush HighlightForeground {
            get { return (Brush)GetValue(HighlightForegroundProperty); }
            set { SetValue(HighlightForegroundProperty, value); }
        }

        public static readonly DependencyProperty HighlightFontWeightProperty =
            DependencyProperty.Register("HighlightFontWeight", typeof(FontWeight), typeof(HighlightTextBlock), new FrameworkPropertyMetadata(FontWeights.Normal));

        public FontWeight HighlightFontWeight {
            get { return (FontWeight)GetValue(HighlightFontWeightProperty); }
            set { SetValue(HighlightFontWeightProperty, value); }
        }

        static HighlightTextBlock() {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(HighlightTextBlock),
                new FrameworkPropertyMetadata(typeof(HighlightTextBlock))
            );

            // Hooks Text changes so OnTextChanged can reject assignments made outside
            // UpdateInlines.
            TextProperty.OverrideMetadata(
                typeof(HighlightTextBlock),
                new FrameworkPropertyMetadata(OnTextChanged)
            );
        }

        public string HighlightText {
            get { return (string)GetValue(HighlightTextProperty); }
            set { SetValue(HighlightTextProperty, value); }
        }

        /// <summary>
        /// Throws unless textUpdateCount is above zero, that is, unless the change happens inside
        /// UpdateInlines.
        /// </summary>
        static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            var textBlock = obj as HighlightTextBlock;
            if (textBlock != null && textBlock.textUpdateCount == 0) {
                throw new NotSupportedException("Setting HighlightTextBlock.Text directly is not supported.  Instead, use HighlightTextBlock.TextSource");
            }
        }

        /// <summary>
        /// Above zero only while UpdateInlines runs, which is the only window in which Text may
        /// change.
        /// </summary>
        int textUpdateCount;

        static void OnInlinesInvalidated(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            var textBlock = obj as HighlightTextBlock;
            if (textBlock != null) {
                textBlock.UpdateInlines();
            }
        }

        public event HighlightProcessEventHandler HighlightProcess;

        protected void OnHighlightProcess(HighlightProcessEventArgs args) {
            if (HighlightProcess != null) {
                HighlightProcess(this, args);
            }
        }

        /// <summary>
        /// Rebuilds the inlines from scratch. The counter is raised for the whole body and lowered
        /// in finally, so an exception from a handler or from the native search cannot leave Text
        /// writable.
        /// </summary>
        void UpdateInlines() {
            textUpdateCount++;
            try {
                var text = TextSource;
                var inlines = Inlines;
                //高亮的字符串
                string highlightText = HighlightText;
                // With no text or no search string the block shows TextSource as plain text; Text
                // is set after Clear, so the plain text is what remains.
                if (text == null || String.IsNullOrEmpty(text) || String.IsNullOrEmpty(highlightText)) {
                    inlines.Clear();
                    Text = text;
                } else {
                    //刷新
                    Text = text;
                    //清楚重绘图                    
                    inlines.Clear();
                    //处理最大的字符串
                    int maxStringRangeHandled = 0;
                    // maxStringRangeHandled marks the end of text already emitted, and startAt
                    // marks where the next search begins; they differ after a vetoed match, whose
                    // text is later emitted inside a plain gap.
                    int startAt = 0;
                    //如果有大写,就匹配大小写
                    var matchCase = highlightText.Any(c => char.IsUpper(c));
                    FindNLSStringResult? highlight = FindHighlightRange(text, startAt, highlightText, matchCase);
                    // One args object is reused for every match; SetFindNLSStringResult overwrites
                    // its offset and length before each raise.
                    var args = new HighlightProcessEventArgs(text);
                    //循环获取高亮
                    while (highlight != null) {
                        //触发事件
                        args.SetFindNLSStringResult(highlight.Value.Offset, highlight.Value.Length);
                        OnHighlightProcess(args);
                        //如果需要显示高亮
                        if (args.NeedHighlight) {
                            //查找到的要高亮的字符位置小于下一次查找的处理位置时(说明前面串没有高亮字符串)...
                            if (maxStringRangeHandled < highlight.Value.Offset) {
                                // Emits the unmatched gap before this match as a plain run.
                                inlines.Add(new Run() {
                                    Text = text.Substring(maxStringRangeHandled, highlight.Value.Offset - maxStringRangeHandled)
                                });
                            }
                            //添加高亮的字符串
                            var highlightRun = new Run {
                                Text = text.Substring(highlight.Value.Offset, highlight.Value.Length)
                            };
                            // Bound rather than copied, so the run follows later changes to the
                            // highlight properties on this block.
                            highlightRun.SetBinding(Run.BackgroundProperty, new Binding {
                                Source = this,
                                Path = new PropertyPath(HighlightBackgroundProperty)
                            });
                            highlightRun.SetBinding(Run.ForegroundProperty, new Binding {
                                Source = this,
                                Path = new PropertyPath(HighlightForegroundProperty)
                            });
                            highlightRun.SetBinding(Run.FontWeightProperty, new Binding {
                                Source = this,
                                Path = new PropertyPath(HighlightFontWeightProperty)
                            });
                            inlines.Add(highlightRun);
                            //处理的字符到查找到字符串截至位置
                            maxStringRangeHandled = highlight.Value.Offset + highlight.Value.Length;
                        }
                        //查找率到的下一个区段...
                        startAt = highlight.Value.Offset + highlight.Value.Length;
                        // The next search starts right after the current match, even a vetoed one.
                        // Trace: "foo bar foo" with "foo" gives highlighted "foo", plain " bar ",
                        // highlighted "foo"; the third search starts at 11, equal to the length,
                        // and finds nothing.
                        highlight = FindHighlightRange(text, startAt, highlightText, matchCase);
                    }
                    //剩余的一个字符串
                    if (maxStringRangeHandled < text.Length) {
                        // Emits everything after the last kept match, including any vetoed matches
                        // there, as one plain run.
                        inlines.Add(new Run() {
                            Text = text.Substring(maxStringRangeHandled, text.Length - maxStringRangeHandled)
                        });
                    }
                }
            } finally {
                textUpdateCount--;
            }
        }

        /// <summary>
        /// Searches from the start of the remaining text and ignores nonspacing marks such as
        /// accents. It adds case-insensitivity when matchCase is false and uses the current
        /// culture's locale.
        /// </summary>
        FindNLSStringResult? FindHighlightRange(string text, int startAt, string highlightText, bool matchCase) {
            FindNLSStringFlags flags = FindNLSStringFlags.FIND_FROMSTART | FindNLSStringFlags.NORM_IGNORENONSPACE;
            if (!matchCase) {
                flags |= FindNLSStringFlags.NORM_IGNORECASE;
            }
            return FindNLSStringEx(CultureInfo.CurrentCulture, flags, text, startAt, highlightText);
        }

        /// <summary>
        /// Returns the zero-based offset of the match within the given buffer, or a negative value
        /// when there is none, and writes the matched length to pcchFound.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern unsafe int FindNLSStringEx(
          string lpLocaleName,
          FindNLSStringFlags dwFindNLSStringFlags,
          char* lpStringSource,
          int cchSource,
          string lpStringValue,
          int cchValue,
          out int pcchFound,
          IntPtr lpVersionInformation,
          IntPtr lpReserved,
          IntPtr lParam);

        /// <summary>
        /// Offset is the position in the full source string; Length is the matched length, which
        /// under the ignore flags can differ from the search string's length.
        /// </summary>
        public struct FindNLSStringResult {
            public int Offset;
            public int Length;
            public FindNLSStringResult(int offset, int length) {
                Offset = offset;
                Length = length;
            }
        }

        /// <summary>
        /// Returns the match in full-string coordinates, or null when none is found. An empty
        /// source or search, or a startAt outside 0..source.Length, throws; startAt equal to the
        /// length searches an empty remainder.
        /// </summary>
        public static unsafe FindNLSStringResult? FindNLSStringEx(CultureInfo culture, FindNLSStringFlags flags, string source, int startAt, string search) {
            if (string.IsNullOrEmpty(source)) {
                throw new ArgumentException("source");
            }
            if (string.IsNullOrEmpty(search)) {
                throw new ArgumentException("search");
            }
            if (startAt > source.Length || startAt < 0) {
                throw new ArgumentOutOfRangeException("startAt");
            }
            // Pins the string so a raw pointer can be passed; the native call sees only the part
            // from startAt on.
            fixed (char* pSource = source) {
                int foundLength;
                int foundOffset = FindNLSStringEx(
                    culture == null ? null : culture.Name,
                    flags,
                    pSource + startAt,
                    source.Length - startAt,
                    search,
                    search.Length,
                    out foundLength,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero
                );
                if (foundOffset >= 0) {
                    // The native offset is relative to pSource + startAt, so startAt is added
                    // back: with source "hello world", startAt 6 and search "wor", native 0
                    // becomes offset 6.
                    return new FindNLSStringResult(foundOffset + startAt, foundLength);
                } else {
                    return null;
                }
            }
        }
    }
}
