/*
 * Keeps the in-memory log shown in WPF DataGrids. One static EngineLog receives every entry, and
 * each SearchLog in SearchEngineLog owns an EngineLog that receives only entries matching its tag
 * and text filter. OnLog appends to each matching collection, trims any that grows past 8000
 * entries, and can scroll the bound grid to the new row. OutputLog is the row item and raises
 * PropertyChanged for its text fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;

namespace Win32Player
{
	public class EngineLog
	{
		public static EngineLog AllEngineLog = new EngineLog();
		/// <summary>
		/// RemoveSearchLog removes only the first entry whose EngineLog matches.
		/// </summary>
		public static List<SearchLog> SearchEngineLog = new List<SearchLog>();
        public EngineLog()
        {
            LogCollection = new ObservableCollection<OutputLog>();
        }

        /// <summary>
        /// When a collection passes 8000 entries, the oldest 3000 are removed; the 8001st add
        /// leaves 5001.
        /// </summary>
        private const int MaxLogNum = 8000;
        private const int ClearLogNum = 3000;
        public System.Windows.Controls.DataGrid DataGrid;

        public void ClearLog()
        {
            LogCollection.Clear();
            if (DataGrid != null)
            {
                // Refresh forces the grid to render the cleared collection at once.
                DataGrid.Refresh();
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<OutputLog> LogCollection { get; private set; }





		public static void OnLog(OutputLog outputLog, bool autoScroll)
		{
            AllEngineLog.LogCollection.Add(outputLog);
            //日志超过最大值
            if (AllEngineLog.LogCollection.Count > MaxLogNum)
            {
            //清除前ClearLogNum条数据
            for(int i = 0;i<ClearLogNum;i++)
            {
                // Removing one entry at a time from the front raises 3000 separate change
                // notifications.
                AllEngineLog.LogCollection.RemoveAt(0);
            }
            }
            if(autoScroll && AllEngineLog.DataGrid != null)
            {
                AllEngineLog.DataGrid.ScrollIntoView(outputLog);
            }
            foreach (SearchLog i in SearchEngineLog)
            {
                
                // One entry can land in several filtered views, and they all hold the same
                // OutputLog object.
                if (i.IsLog(outputLog.Tag, outputLog.LogInfo))
                {
                    
                    i.EngineLog.LogCollection.Add(outputLog);
                    if (i.EngineLog.LogCollection.Count > MaxLogNum)
                    {
                        //清除前ClearLogNum条数据
                        for (int j = 0; j < ClearLogNum; j++)
                        {
                            i.EngineLog.LogCollection.RemoveAt(0);
                        }
                    }
                    if (autoScroll && i.EngineLog.DataGrid != null)
                    {
                        i.EngineLog.DataGrid.ScrollIntoView(outputLog);
                    }
                }
			}
		}

		public static void Clear()
		{
			AllEngineLog.ClearLog();
            foreach (SearchLog i in SearchEngineLog)
            {
                i.EngineLog.ClearLog();
			}
		}

        /// <summary>
        /// The loop breaks right after removal, because changing the list inside foreach would
        /// throw on the next step. A null argument is ignored.
        /// </summary>
        public static void RemoveSearchLog(EngineLog engineLog)
        {
            if (engineLog == null)
            {
                return;
            }
            foreach (SearchLog i in SearchEngineLog)
            {
                if (i.EngineLog == engineLog)
                {
                    SearchEngineLog.Remove(i);
                    break;
                }
            }

        }

    }
	public class SearchLog
    {
        public SearchLog(string tag,string filter,bool matchCase, EngineLog engineLog)
        {
            Tag = tag;
            Filter = filter;
            MatchCase = matchCase;
            EngineLog= engineLog;

        }

        public string Tag;

        public string Filter;

        public bool MatchCase;

        public EngineLog EngineLog;

        /// <summary>
        /// An empty Tag matches every tag; otherwise logTag must equal Tag under current-culture
        /// comparison, ignoring case unless MatchCase is set. Then an empty Filter matches all, or
        /// else logInfo must contain Filter. For example, Tag "net", MatchCase false and Filter
        /// "err" match tag "NET" with info "Error 5".
        /// </summary>
        public bool IsLog(string logTag, string logInfo)
        {
            if (!String.IsNullOrEmpty(Tag))
            {
                if(string.Compare(Tag, logTag, !MatchCase)!=0)
                {
                    return false;
                }
            }
            if (String.IsNullOrEmpty(Filter))
            {
                return true;
            }
            StringComparison comparisonType = MatchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            if (logInfo.IndexOf(Filter, comparisonType) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends matching entries from allEngineLog after whatever this view already holds,
        /// without clearing it or trimming to the limit.
        /// </summary>
        public void AddHistoryLog(EngineLog allEngineLog)
        {
            foreach (OutputLog i in allEngineLog.LogCollection)
            {

                if (IsLog(i.Tag , i.LogInfo))
                {

                    this.EngineLog.LogCollection.Add(i);

                }
            }
        }
    }
    public class OutputLog : INotifyPropertyChanged
    {


		public OutputLog(string time, string tag, string logInfo, Brush bkBrush, Brush fontBrush)
		{
			this.Time = time;
			this.Tag = tag;
			this.LogInfo = logInfo;
			this.BkBrush = bkBrush;
			this.FontBrush = fontBrush;
		}

		public string GetLog()
		{
			// Tab-separated line ending in a newline; time 12:00, tag net and info hi give
			// "12:00\tnet\thi\n".
			return this.Time+"\t" + this.Tag +"\t"+ this.LogInfo + "\n";
		}
		private string _Time = "";
		public string Time
		{
			get
			{
				return _Time;
			}
			set
			{
				// PropertyChanged fires only on an actual change, so assigning an equal value does
				// not refresh bound cells.
				if (_Time != value)
				{
					_Time = value;
					this.OnPropertyChanged("Time");
				}
			}
		}

		private string _Tag = "";
		public string Tag
		{
			get
			{
				return _Tag;
			}
			set
			{
				if (this._Tag != value)
				{
					this._Tag = value;
					this.OnPropertyChanged("Tag");
				}
			}
		}

		private string _LogInfo = "";

		public string LogInfo
		{
			get
			{
				return this._LogInfo;
			}
			set
			{
				if (this._LogInfo != value)
				{
					this._LogInfo = value;
					this.OnPropertyChanged("LogInfo");
				}
			}
		}
		public Brush BkBrush { get; set; }

		public Brush FontBrush { get; set; }
		public Brush WhiteBrush
		{
			get
			{
				// Brushes.White is a shared frozen brush, so every row returns the same instance.
				return Brushes.White;
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// With no subscribers the event is null, so it is checked before raising.
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
