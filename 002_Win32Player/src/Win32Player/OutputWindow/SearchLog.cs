/*
 * Describes one user-defined log search, made of a tag, a text filter and a case option, together
 * with the EngineLog that collects its matches. IsLog decides which rows belong, and AddHistoryLog
 * backfills from an existing log.
 */
using System;

namespace Win32Player.OutputWindow {
    /// <summary>
    /// 搜索日志
    /// </summary>
    public class SearchLog {
        /// <summary>
        /// 标签
        /// </summary>
        public string Tag;
        /// <summary>
        /// 过滤
        /// </summary>
        public string Filter;
        /// <summary>
        /// 匹配大小写
        /// </summary>
        public bool MatchCase;
        /// <summary>
        /// 设置的日志
        /// </summary>
        public EngineLog EngineLog;

        public SearchLog(string tag, string filter, bool matchCase, EngineLog engineLog) {
            this.Tag = tag;
            this.Filter = filter;
            this.MatchCase = matchCase;
            this.EngineLog = engineLog;
        }

        public bool IsLog(string logTag, string logInfo) {
            // An empty Tag accepts every tag; otherwise the whole tag must be equal, ignoring case
            // unless MatchCase is set. With MatchCase off, Tag "net" and Filter "err" accept tag
            // "NET" with text "Error 5".
            if (!string.IsNullOrEmpty(this.Tag) && string.Compare(this.Tag, logTag, !MatchCase) != 0) {
                return false;
            }
            if (string.IsNullOrEmpty(this.Filter)) {
                return true;
            }
            var strCompMode = MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (logInfo.IndexOf(this.Filter, strCompMode) >= 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 添加历史记录
        /// </summary>
        /// <param name="allEngineLog"></param>
        public void AddHistoryLog(EngineLog allEngineLog) {
            // Copies matching rows in their current order, without the 8000-row trim that OnLog
            // applies.
            foreach (var i in allEngineLog.LogCollection) {
                if (this.IsLog(i.Tag, i.LogInfo)) {
                    this.EngineLog.LogCollection.Add(i);
                }
            }
        }
    }
}
