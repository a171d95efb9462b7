/*
 * Keeps the rows the output window shows in three kinds of sinks: every engine log, the rows whose
 * tag is in a caller-given set, and one filtered collection per SearchLog. OnLog fans each
 * incoming batch out to all of them. Once a collection passes 8000 rows it drops the 3000 oldest,
 * and when asked it scrolls the bound DataGrid to the newest row. Each LogCollection is
 * observable, so grids bound to it update as rows are added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Win32Player.OutputWindow {
    /// <summary>
    /// 引擎日志
    /// </summary>
    public class EngineLog {
        //所有的日志(普通引擎日志)
        public static EngineLog AllEngineLog = new EngineLog();
        //所有的日志(老的搜索引擎日志)
        public static EngineLog OldVersionSearchLog = new EngineLog();
        //"本地"和"在线"搜索引擎
        public static List<SearchLog> SearchEngineLog = new List<SearchLog>();

        //每个引擎控制日志显示数量
        const int MaxLogNum = 8000;
        //清除日志记录时，清除N个
        const int ClearLogNum = 3000;
        //日志
        public ObservableCollection<OutputLog> LogCollection { get; private set; }
        //表格显示控件
        public DataGrid DataGrid;

        public EngineLog() {
            //日志
            this.LogCollection = new ObservableCollection<OutputLog>();
        }

        /// <summary>
        /// Empties the collection and, when a grid has been attached, calls Refresh on it.
        /// </summary>
        public void ClearLog() {
            this.LogCollection.Clear();
            if (null != this.DataGrid) {
                this.DataGrid.Refresh();
            }
        }

        /// <summary>
        /// 播放器日志
        /// </summary>
        /// <param name="outputLogList"></param>
        /// <param name="autoScroll"></param>
        /// <param name="showTags"></param>
        public static void OnLog(List<OutputLog> outputLogList, bool autoScroll, HashSet<string> showTags) {
            // Returning early on an empty batch also keeps the later outputLogList[Count - 1]
            // lookups in range.
            if (outputLogList.Count == 0) {
                return;
            }
            //普通引擎日志
            for (int i = 0; i < outputLogList.Count; i++) {
                AllEngineLog.LogCollection.Add(outputLogList[i]);
            }
            //清楚陈旧的日志
            if (AllEngineLog.LogCollection.Count > MaxLogNum) {
                // Trim example: at 8001 rows the 3000 oldest go, leaving 5001; a trim runs only
                // once the count exceeds 8000.
                for (int i = 0; i < ClearLogNum; i++) {
                    AllEngineLog.LogCollection.RemoveAt(0);
                }
            }
            //如果需要自动滚屏...
            if (autoScroll && null != AllEngineLog.DataGrid) {
                AllEngineLog.DataGrid.ScrollIntoView(outputLogList[outputLogList.Count - 1]);
            }
            //老旧版本搜索引擎
            for (int i = 0; i < outputLogList.Count; i++) {
                var log = outputLogList[i];
                // Only rows whose tag is in showTags reach the tag-filtered log.
                if (showTags.Contains(log.Tag)) {
                    OldVersionSearchLog.LogCollection.Add(outputLogList[i]);
                }
            }
            //清楚陈旧的日志
            if (OldVersionSearchLog.LogCollection.Count > MaxLogNum) {
                for (int i = 0; i < ClearLogNum; i++) {
                    OldVersionSearchLog.LogCollection.RemoveAt(0);
                }
            }
            //如果需要自动滚屏...
            if (autoScroll && null != OldVersionSearchLog.DataGrid) {
                OldVersionSearchLog.DataGrid.ScrollIntoView(outputLogList[outputLogList.Count - 1]);
            }
            //"在线"和"离线(本地)"搜索引擎
            int iSearchIndex = 0;
            foreach (var engineLog in SearchEngineLog) {
                Dictionary<int, OutputLog> outputLogDict = new Dictionary<int, OutputLog>();
                for (int i = 0; i < outputLogList.Count; i++) {
                    var log = outputLogList[i];
                    if (engineLog.IsLog(log.Tag, log.LogInfo)) {
                        // Overwritten on each match, so after the loop the entry holds this
                        // search's last matching row, the one scrolled to; a search with no match
                        // in the batch gets no entry and is not scrolled.
                        outputLogDict[iSearchIndex] = log;
                        engineLog.EngineLog.LogCollection.Add(log);
                    }
                    //如果日志太多，就只显示最新的
                    if (engineLog.EngineLog.LogCollection.Count > MaxLogNum) {
                        // Checked after each row of the batch rather than once at the end.
                        for (int j = 0; j < ClearLogNum; j++) {
                            engineLog.EngineLog.LogCollection.RemoveAt(0);
                        }
                    }
                }
                //如果需要自动滚屏...
                if (autoScroll && outputLogDict.ContainsKey(iSearchIndex) && null != outputLogDict[iSearchIndex] && null != engineLog.EngineLog.DataGrid) {
                    engineLog.EngineLog.DataGrid.ScrollIntoView(outputLogDict[iSearchIndex]);
                }
                iSearchIndex++;
            }
        }

        /// <summary>
        /// 清楚所有日志
        /// </summary>
        public static void Clear() {
            AllEngineLog.ClearLog();
            OldVersionSearchLog.ClearLog();
            foreach (var i in SearchEngineLog) {
                i.EngineLog.ClearLog();
            }
        }

        /// <summary>
        /// Removes the first SearchLog whose EngineLog is this same instance; break leaves the
        /// foreach right after Remove, since going on over the changed list would throw.
        /// </summary>
        public static void RemoveSearchLog(EngineLog engineLog) {
            if (null == engineLog) {
                return;
            }
            foreach (var i in SearchEngineLog) {
                if (i.EngineLog == engineLog) {
                    SearchEngineLog.Remove(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the first SearchLog that owns this EngineLog instance, or null when none does.
        /// </summary>
        public static SearchLog GetSearchLog(EngineLog engineLog) {
            foreach (var i in SearchEngineLog) {
                if (i.EngineLog == engineLog) {
                    return i;
                }
            }
            return null;
        }
    }
}
