/*
 * Shows log output sent by a parent process in a WPF window, with one tab per tag or filter plus a
 * separate old-style single grid. A background thread polls a per-parent temp folder for numbered
 * message files. It decodes each command (show window, clear, or a batch of color changes and log
 * lines) and runs it on the UI thread through the Dispatcher. Log batches are split into smaller
 * rows and passed to EngineLog.OnLog. Tabs are created through AddTabItem, which hands its
 * EngineLog to the TabItemAdded handler through fields. Window size, position, the open-log flag
 * and the chosen panel persist in application settings, and a timer shuts the application down
 * once the parent process exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Text;
using Microsoft.LuaTools.ToolWindows;
using Wpf.Controls;
using System.Diagnostics;
using TabItem = System.Windows.Controls.TabItem;


namespace Win32Player.OutputWindow
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Command ids are the first Int32 of each message, read from a temp file by ReceiveDatas
        /// or from the pipe by ReceiveData. Those readers act only on ShowWindow, ClearLog and
        /// RunLog; a message with any other id is read no further.
        /// </summary>
        private const int Pipe_CommandId_ShowWindow = 1;
        private const int Pipe_CommandId_ClearLog = 2;
        private const int Pipe_CommandId_RunLog = 3;
        private const int Pipe_CommandId_StartFrameDecreaseLog = 4;
        private const int Pipe_CommandId_StartLuaTimeLog = 5;
        private const int Pipe_CommandId_StartFrameTimeLog = 6;
        private const int Pipe_CommandId_StartLuaAndImageMemoryLog = 7;

        /// <summary>
        /// Set by the constructor to the window being built; ShowWindow and OutputWindow_Loaded
        /// work through it rather than through this.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// View model used as the window's DataContext; its Filters carry the AutoScroll and
        /// ShowTags flags, and the two search handlers write its SearchText and
        /// OldVersionSearchText for the cell highlight.
        /// </summary>
        private OutputWindowViewModel _outputWindowViewModel = new OutputWindowViewModel();
        /// <summary>
        /// Source of the Int32 and string reads in ReceiveData.
        /// </summary>
        private NamedPipeServer _namedPipeServer = new NamedPipeServer();

        /// <summary>
        /// Background thread running ReceiveDatas, started by WaitForConnection.
        /// </summary>
        private System.Threading.Thread _receiveDataThread = null;
        /// <summary>
        /// Text brush given to each new log row; it starts white and is replaced by every
        /// ChangeColor operation, so a color change lasts across later batches until the next one.
        /// </summary>
        private System.Windows.Media.Brush _fontBrush = System.Windows.Media.Brushes.White;

        /// <summary>
        /// _addEngineLog, _addTag and _addFilter carry the arguments of AddTabItem to
        /// tabControl_TabItemAdded and are reset once AddTabItem returns.
        /// </summary>
        private EngineLog _addEngineLog = null;
        /// <summary>
        /// The old-version log shown in OldLogMainBoard, set when that panel loads.
        /// </summary>
        private EngineLog _oldVersionSearchLog = null;

        private string _addTag = "";
        private string _addFilter = "";
        /// <summary>
        /// Defers GotoAllLog from a double click to the next tick; see dataGrid_MouseDoubleClick.
        /// </summary>
        private System.Windows.Forms.Timer _doubleClickTimer = new System.Windows.Forms.Timer();
        private bool _close = false;
        /// <summary>
        /// Output of the recursive splitters AddLongLoginfo and AddLongLoginfoByLines; AddOutputLog
        /// gives it a new list before each split and then reads the pieces back from it.
        /// </summary>
        private List<OutputLog> AddLongLoginfoList;
        List<int> lis = new List<int>();
        /// <summary>
        /// Index, within the current list of matches, of the row last found by btnSearch_Click;
        /// reset to 0 when the search text changes or a tab is added. _oldVersionSearchCount plays
        /// the same role for the old-version panel.
        /// </summary>
        private int SearchCount = 0;
        private int _oldVersionSearchCount = 0;

        /// <summary>
        /// Any exception during setup is caught and shown with its message and, if present, the
        /// first inner exception's message; the window object is still returned, possibly only
        /// partly wired.
        /// </summary>
        public MainWindow()
        {
            try
            {
                Console.WriteLine(System.Threading.Thread.CurrentThread.ManagedThreadId);
                Instance = this;
                InitializeComponent();
                this.Title = "日志 - ";
                this.DataContext = _outputWindowViewModel;
                // The title ends with the Resource folder beside the folder holding the executing
                // assembly: for an assembly in X:\app\bin the title shows X:\app\Resource after
                // "日志 - " and one more space.
                this.Title += " " + System.IO.Path.Combine(new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Directory.Parent.FullName, "Resource");
                // Loaded starts the receiver and creates the first two tabs; the tab control
                // events below give each added tab its grid and guard closing.
                this.Loaded += new RoutedEventHandler(OutputWindow_Loaded);
                this.tabControl.NewTabItem += new EventHandler<NewTabItemEventArgs>(tabControl_NewTabItem);
                this.tabControl.TabItemAdded += new EventHandler<TabItemEventArgs>(tabControl_TabItemAdded);
                this.tabControl.TabItemAdding += new EventHandler<System.ComponentModel.CancelEventArgs>(tabControl_TabItemAdding);
                this.tabControl.TabItemClosed += new EventHandler<TabItemEventArgs>(tabControl_TabItemClosed);
                this.tabControl.TabItemClosing += new EventHandler<TabItemCancelEventArgs>(tabControl_TabItemClosing);
                // The old-version grid is built only when its panel loads.
                this.OldLogMainBoard.Loaded += OldLogMainBoardLoad;
                
            }
            catch (Exception e)
            {
                string Info = e.Message;
                if (e.InnerException != null)
                {
                    Info += Environment.NewLine + e.InnerException.Message;
                }
                MessageBox.Show(Info, "启动异常");
            }
        }

        /// <summary>
        /// Builds an old-style grid, with copy bound to OldVersionLogCopy_click and highlight bound
        /// to OldVersionSearchText. The grid is attached to the shared
        /// EngineLog.OldVersionSearchLog and added as the panel's child; OldVersionLogSearchClick
        /// later finds it as the panel's first child.
        /// </summary>
        void OldLogMainBoardLoad(object sender, EventArgs e)
        {
            var dataGrid = NewDataGrid(false);
            _oldVersionSearchLog = EngineLog.OldVersionSearchLog;
            _oldVersionSearchLog.DataGrid = dataGrid;
            _oldVersionSearchLog.DataGrid.ItemsSource = EngineLog.OldVersionSearchLog.LogCollection;
            OldLogMainBoard.Children.Add(_oldVersionSearchLog.DataGrid);
        }

        /// <summary>
        /// Starts ReceiveDatas on a background thread, which does not keep the process alive once
        /// the UI has shut down.
        /// </summary>
        private void WaitForConnection(string pipeName)
        {
            _receiveDataThread = new System.Threading.Thread(ReceiveDatas);
            _receiveDataThread.IsBackground = true;
            _receiveDataThread.Start();
        }

        /// <summary> 
        /// utf8转换为gb2312 
        /// </summary> 
        /// <param name="text">要转换的字符串</param> 
        /// <returns>转换后的字符串</returns> 
        public static string utf8_gb2312(string text)
        {
            //声明字符集   
            System.Text.Encoding utf8, gb2312;
            //utf8   
            utf8 = System.Text.Encoding.GetEncoding("utf-8");
            //gb2312   
            gb2312 = System.Text.Encoding.GetEncoding("gb2312");
            // The text is encoded to UTF-8, converted to GB2312 bytes and decoded as GB2312. The
            // returned string equals the input except for characters GB2312 cannot represent,
            // which the conversion replaces with the encoding's fallback character.
            byte[] utf;
            utf = utf8.GetBytes(text);
            utf = System.Text.Encoding.Convert(utf8, gb2312, utf);
            //返回转换后的字符   
            return gb2312.GetString(utf);
        }

        /// <summary>
        /// Polls the per-parent temp folder forever; each .txt file there holds one message in the
        /// command format. Every command runs on the UI thread through Dispatcher.Invoke, which
        /// blocks this thread until the UI has handled it, and the file is deleted afterwards. The
        /// loop ends only if an exception escapes the per-file handler; it is then shown in a
        /// message box and the receiver stops.
        /// </summary>
        private void ReceiveDatas()
        {
            try
            {
                // The folder sits under the user's Personal (Documents) folder and is named with
                // the parent process id, so each parent gets its own folder.
                string tempDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "BabeluaTemp" + App.ParentProcessId);
                int index = 0;
                FileStream file = null;
                BinaryReader br = null;
                string path = "";
                while (true)
                {
                    // Until the folder exists, it is checked once a second.
                    if (!System.IO.Directory.Exists(tempDirectory))
                    {
                        System.Threading.Thread.Sleep(1000); continue;
                    }

                    if (System.IO.Directory.Exists(tempDirectory))
                    {
                        var files = System.IO.Directory.GetFiles(tempDirectory, "*.txt");
                        // With no files the loop waits half a second before scanning again; the
                        // foreach then has nothing to do.
                        if (files.Count() == 0)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        // Files are handled in the order of their numbers: a shorter name first,
                        // then by name, so temp_9 comes before temp_10. The numbers decide the
                        // order in which commands apply.
                        foreach (var item in files.OrderBy(a => a.Length).ThenBy(a => a))
                        {
                            path = item;
                            if (System.IO.File.Exists(path))
                            {
                                try
                                {
                                    br = null;
                                    file = new FileStream(path, FileMode.Open, FileAccess.Read);
                                    br = new BinaryReader(file);
                                    // Every message starts with a 4-byte little-endian command id,
                                    // as BinaryReader reads it.
                                    int commandId = br.ReadInt32();
                                    // An id with no case here falls through to the cleanup, so its
                                    // file is closed and deleted without reading more.
                                    switch (commandId)
                                    {
                                        case Pipe_CommandId_ShowWindow:
                                            this.Dispatcher.Invoke(new Action(() => { ShowWindow(); }));
                                            break;
                                        case Pipe_CommandId_ClearLog:
                                            this.Dispatcher.Invoke(new Action(() => { ClearLog(); }));
                                            break;
                                        case Pipe_CommandId_RunLog:
                                            // RunLog payload: an Int32 count, then count
                                            // operations. Each is an Int32 type followed by an
                                            // Int32 color for ChangeColor, or by the time, tag and
                                            // message strings for Log. A type that is neither adds
                                            // nothing and reads no payload.
                                            List<OutputOperationBase> operations = new List<OutputOperationBase>();
                                            int count = br.ReadInt32();

                                            for (int i = 0; i < count; ++i)
                                            {
                                                EOutputOperationType type = (EOutputOperationType)br.ReadInt32();
                                                if (type == EOutputOperationType.ChangeColor)
                                                {
                                                    ChangeColorInformation colorInfo = new ChangeColorInformation();
                                                    colorInfo.Color = br.ReadInt32();
                                                    operations.Add(colorInfo);
                                                }
                                                else if (type == EOutputOperationType.Log)
                                                {
                                                    LogInformation info = new LogInformation();
                                                    // Strings use BinaryReader's length-prefixed format.
                                                    // The time string is written and parsed in the
                                                    // invariant culture.
                                                    info.Time = System.Convert.ToDateTime(br.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                                                    info.Tag = br.ReadString();
                                                    info.Message = br.ReadString();
                                                    operations.Add(info);
                                                }
                                            }

                                            // The whole batch goes to the UI thread in one call,
                                            // so colors and rows are applied in file order.
                                            this.Dispatcher.Invoke(new Action(() => { LogOperationBatch(operations); }));
                                            break;
                                    }
                                    // Reader and stream are released before File.Delete, which on
                                    // Windows fails while this stream still holds the file open.
                                    br.Dispose();
                                    br.Close();
                                    file.Dispose();
                                    file.Close();
                                    // Deleting marks the file as done; a file left in place would
                                    // be read again on the next scan.
                                    System.IO.File.Delete(path);
                                    index++;
                                    System.Threading.Thread.Sleep(1);
                                }
                                catch (Exception)
                                {
                                    // The file stream is closed only when the reader was created
                                    // for this file. The sender had closed a file that opened, so
                                    // one that then failed to read or run is deleted and the scan
                                    // goes on; else it would hold back every later file.
                                    if (br != null)
                                    {
                                        br.Dispose();
                                        br.Close();
                                        file.Dispose();
                                        file.Close();
                                        // If the delete fails, the pause and restart below follow.
                                        try
                                        {
                                            System.IO.File.Delete(path);
                                            continue;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    System.Threading.Thread.Sleep(500);
                                    // A file that did not open, as the sender is still writing
                                    // it, is left in place and the scan restarts from the first
                                    // file after a pause.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when something outside the per-file handler throws, such as the
                // directory listing; the receiver thread then ends after the message box.
                System.Windows.MessageBox.Show(ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Reads the same command stream as ReceiveDatas, but from the named pipe server, one
        /// message after another with no files. Dispatcher.Invoke passes a command's exception back
        /// to this thread. Any exception from a read or a command ends the loop and is swallowed,
        /// so the receiver stops without notice.
        /// </summary>
        private void ReceiveData()
        {
            try
            {
                while (true)
                {
                    int commandId = _namedPipeServer.ReadInt32();
                    switch (commandId)
                    {
                        case Pipe_CommandId_ShowWindow:
                            this.Dispatcher.Invoke(new Action(() => { ShowWindow(); }));
                            break;
                        case Pipe_CommandId_ClearLog:
                            this.Dispatcher.Invoke(new Action(() => { ClearLog(); }));
                            break;
                        case Pipe_CommandId_RunLog:
                            {
                                List<OutputOperationBase> operations = new List<OutputOperationBase>();
                                int count = _namedPipeServer.ReadInt32();

                                for (int i = 0; i < count; ++i)
                                {
                                    // As in the file reader, an unknown type reads nothing more,
                                    // so the next Int32 is taken as the following operation's
                                    // type.
                                    EOutputOperationType type = (EOutputOperationType)_namedPipeServer.ReadInt32();
                                    if (type == EOutputOperationType.ChangeColor)
                                    {
                                        ChangeColorInformation colorInfo = new ChangeColorInformation();
                                        colorInfo.Color = _namedPipeServer.ReadInt32();
                                        operations.Add(colorInfo);
                                    }
                                    else if (type == EOutputOperationType.Log)
                                    {
                                        LogInformation info = new LogInformation();
                                        info.Time = Convert.ToDateTime(_namedPipeServer.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                                        info.Tag = _namedPipeServer.ReadString();
                                        info.Message = _namedPipeServer.ReadString();
                                        operations.Add(info);
                                    }
                                }
                                this.Dispatcher.Invoke(new Action(() => { LogOperationBatch(operations); }));
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public bool IsReady { get; set; }

        /// <summary>
        /// Shows and restores the window and brings it to the front. The 50 ms sleep runs on the UI
        /// thread, since callers reach this through the Dispatcher or UI events. Failures are
        /// ignored.
        /// </summary>
        public void ShowWindow()
        {
            try
            {
                Instance.Show();

                // A minimized window is restored to normal; a maximized one stays maximized.
                if (Instance.WindowState == WindowState.Minimized)
                {
                    Instance.WindowState = WindowState.Normal;
                }
                // Turning Topmost on and off again raises the window above others without leaving
                // it pinned on top.
                Instance.Topmost = true;
                System.Threading.Thread.Sleep(50);
                Instance.Topmost = false;
            }
            catch
            { }
        }

        /// <summary>
        /// Clears all logs through EngineLog.Clear, ignoring any exception; used for the ClearLog
        /// command.
        /// </summary>
        public void ClearLog()
        {
            try
            {
                Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Selects the first tab whose search log has exactly this tag. If there is none, it
        /// creates a new EngineLog with a SearchLog for the tag, with no filter and match-case off,
        /// and passes the all-log to AddHistoryLog. The SearchLog is then registered in
        /// EngineLog.SearchEngineLog and a tab is opened for it. Errors are shown in a message box.
        /// </summary>
        public void AddAnalysisLog(string tagStr)
        {
            try
            {
                bool select = false;
                foreach (var o in this.tabControl.Items)
                {
                    TabItem item = o as TabItem;
                    if (item != null)
                    {
                        EngineLog log = item.DataContext as EngineLog;
                        // Tabs with no search log give null here and are skipped.
                        SearchLog searchLog = EngineLog.GetSearchLog(log);
                        if (searchLog != null && searchLog.Tag == tagStr)
                        {
                            this.tabControl.SelectedItem = item;
                            select = true;
                            break;
                        }
                    }
                }
                
                if (!select)
                {
                    EngineLog log = new EngineLog();
                    SearchLog searchLog = new SearchLog(tagStr, "", false, log);
                    searchLog.AddHistoryLog(EngineLog.AllEngineLog);
                    EngineLog.SearchEngineLog.Add(searchLog);
                    
                    AddTabItem(log, tagStr, "");
                    select = true;
                }
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Makes a row with a black background and the current _fontBrush, formatting the time with
        /// DateTime.ToString in the current culture; the tag is also passed to Filters.Add.
        /// </summary>
        private OutputLog LogInformationToOutputLog(LogInformation log)
        {
            System.Windows.Media.Brush bkBrush = System.Windows.Media.Brushes.Black;
            System.Windows.Media.Brush fontBrush = _fontBrush;

            _outputWindowViewModel.Filters.Add(log.Tag);

            return new OutputLog(log.Time.ToString(), log.Tag, log.Message, bkBrush, fontBrush);
        }

        /// <summary>
        /// Applies operations in order: a ChangeColor sets _fontBrush for the Log rows after it, in
        /// this batch and later ones, and each Log becomes a row. The input list is emptied and the
        /// rows go to AddOutputLog in one call.
        /// </summary>
        public void LogOperationBatch(List<OutputOperationBase> items)
        {
            List<OutputLog> log = new List<OutputLog>();
            foreach (var item in items)
            {
                switch (item.Type)
                {
                    case EOutputOperationType.ChangeColor:
                        ChangeColorInformation colorInfo = item as ChangeColorInformation;
                        // Color is 0xRRGGBB in the low 24 bits and the top byte is ignored;
                        // 0x00FF8000 gives r 255, g 128, b 0. Each masked value is in 0..255, so
                        // Convert.ToByte cannot overflow.
                        byte r = Convert.ToByte((colorInfo.Color >> 16) & 0xFF);
                        byte g = Convert.ToByte((colorInfo.Color >> 8) & 0xFF);
                        byte b = Convert.ToByte(colorInfo.Color & 0xFF);
                        _fontBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
                        break;
                    case EOutputOperationType.Log:
                        log.Add(LogInformationToOutputLog((item as LogInformation)));
                        break;
                }
            }
            items.Clear();
            AddOutputLog(log);
        }

        /// <summary>
        /// Like LogOperationBatch, but treats every item as a LogInformation and applies no color
        /// changes; the rows use whatever _fontBrush is current.
        /// </summary>
        private void LogBatch(List<OutputOperationBase> items)
        {
            List<OutputLog> log = new List<OutputLog>();
            foreach (var item in items)
            {
                log.Add(LogInformationToOutputLog((item as LogInformation)));
            }
            items.Clear();

            AddOutputLog(log);
        }

        protected override void OnClosed(EventArgs e)
        {
            IsReady = false;
            base.OnClosed(e);
        }

        /// <summary>
        /// A 2-second DispatcherTimer at Background priority watches the parent process. Once the
        /// parent has exited, the window's RestoreBounds are saved to settings and the application
        /// shuts down, so this window does not outlive its parent.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(2), System.Windows.Threading.DispatcherPriority.Background, delegate(object s, EventArgs e1)
            {
                // Checked every 2 seconds, so shutdown follows the parent's exit by up to about
                // that long.
                if(App.ParentProcess.HasExited)
                {
                    // RestoreBounds holds the normal-state position and size even while minimized
                    // or maximized, and Window_Loaded reads it back.
                    Win32Player.OutputWindow.Properties.Settings.Default.MainRestoreBounds = RestoreBounds;
                    Win32Player.OutputWindow.Properties.Settings.Default.Save();
                    System.Windows.Application.Current.Shutdown();
                }
            }, this.Dispatcher);
            timer.Start();
        }

        /// <summary>
        /// Restores the saved width and height, then saves them again on every size change. Saved
        /// restore bounds, when present, override both size and position; otherwise the default
        /// placement is kept.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Height=Properties.Settings.Default.WindowHeight;
            this.Width=Properties.Settings.Default.WindowWidth;
            // Every size change, including one caused by the restore below, writes the new size to
            // settings at once.
            this.SizeChanged += (s, ea) =>
            {
                Properties.Settings.Default.WindowHeight = this.Height;
                Properties.Settings.Default.WindowWidth = this.Width;
                Properties.Settings.Default.Save();
            };
            Rect bound = Properties.Settings.Default.MainRestoreBounds;
            // A zero width or height is taken to mean no bounds were saved.
            if (bound.Height != 0 && bound.Width != 0)
            {
                this.Left = bound.Left;
                this.Top = bound.Top;
                this.Width = bound.Width;
                this.Height = bound.Height;
            }
        }

        /// <summary>
        /// Hides the window unless the open-log setting is on, shows the new or old log panel as
        /// saved, and starts the file receiver. It also syncs both open-log check boxes to the
        /// setting and creates the AllLog tab, followed by a tab for the tag "lua".
        /// </summary>
        private void OutputWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Properties.Settings.Default.IsOpenLogChecked)
            {
                // A hidden window still receives commands; a ShowWindow command brings it back.
                Hide();
            }

            if (Properties.Settings.Default.OpenNewLogPage)
            {
                NewLog.Visibility = System.Windows.Visibility.Visible;
                OldLog.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                NewLog.Visibility = System.Windows.Visibility.Hidden;
                OldLog.Visibility= System.Windows.Visibility.Visible;
            }

            // The receiver starts only now, so no command reaches the UI before the window has
            // loaded.
            Instance.WaitForConnection("Log" + App.ParentProcessId);
            // Setting IsChecked to true raises Checked, whose handler saves the same value and
            // sets both boxes again with no further change.
            OpenOldlog.IsChecked = OpenLog.IsChecked = Properties.Settings.Default.IsOpenLogChecked;

            // Empty tag and filter give this tab the header "AllLog"; it is the one tab that
            // cannot be closed.
            AddTabItem(EngineLog.AllEngineLog, "", "");
            EngineLog log = new EngineLog();
            SearchLog searchLog = new SearchLog("lua", "", false, log);
            searchLog.AddHistoryLog(EngineLog.AllEngineLog);
            EngineLog.SearchEngineLog.Add(searchLog);
            AddTabItem(log, "lua", "");
        }



        /// <summary>
        /// Passes its arguments through fields to tabControl_TabItemAdded, which builds the grid
        /// and header for the new tab. This works only if the control raises TabItemAdded from
        /// inside AddTabItem, since the fields are reset right after. A tab added any other way
        /// leaves _addEngineLog null for that handler.
        /// </summary>
        private void AddTabItem(EngineLog engineLog, string tag, string filter)
        {
            _addEngineLog = engineLog;
            _addTag = tag;
            _addFilter = filter;

            this.tabControl.AddTabItem();

            _addEngineLog = null;
            _addTag = "";
            _addFilter = "";
        }

        private void tabControl_NewTabItem(object sender, NewTabItemEventArgs e)
        {
        }

        /// <summary>
        /// One RoutedCommand shared by all grids and created by the first NewDataGrid call; each
        /// grid binds it to its own handler and to Ctrl+C.
        /// </summary>
        public static RoutedCommand CopyCommand { get; set; }

        /// <summary>
        /// Builds a read-only log grid with no headers, full-row selection, three columns (time,
        /// tag, message) and a context menu. With isNewLog true, copy goes to the tab copier, a
        /// Goto AllLog item is added and highlighting follows SearchText. With false, copy goes to
        /// the old-version copier and highlighting follows OldVersionSearchText.
        /// </summary>
        public System.Windows.Controls.DataGrid NewDataGrid(bool isNewLog)
        {
            System.Windows.Controls.DataGrid dataGrid = new System.Windows.Controls.DataGrid();
            
            dataGrid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.None;
            dataGrid.Background = System.Windows.Media.Brushes.Black;
            dataGrid.AutoGenerateColumns = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.SelectionUnit = System.Windows.Controls.DataGridSelectionUnit.FullRow;
            dataGrid.GridLinesVisibility = System.Windows.Controls.DataGridGridLinesVisibility.None;
            dataGrid.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            dataGrid.IsReadOnly = true;
            // Every grid gets the same double-click handler, which jumps to the row in AllLog.
            dataGrid.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(dataGrid_MouseDoubleClick);
            if (CopyCommand == null)
            {
                CopyCommand = new RoutedCommand();
            }
            // The command binding is per grid, so Ctrl+C in each grid runs the copier for that
            // grid's kind even though the command object is shared.
            if(isNewLog)
            {
                dataGrid.CommandBindings.Add(new CommandBinding(CopyCommand, CopyExecuted));
            }
            else
            {
                dataGrid.CommandBindings.Add(new CommandBinding(CopyCommand, OldVersionLogCopy_click));
            }
            System.Windows.Input.KeyGesture copy = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control);
            dataGrid.InputBindings.Add(new System.Windows.Input.InputBinding(CopyCommand, copy));

            System.Windows.Controls.ContextMenu cMenu = new System.Windows.Controls.ContextMenu();
            cMenu.StaysOpen = true;

            if(isNewLog)
            {
                System.Windows.Controls.MenuItem copyItem = new System.Windows.Controls.MenuItem();
                copyItem.Header = "复制";
                copyItem.Click += new System.Windows.RoutedEventHandler(LogCopy_Click);
                cMenu.Items.Add(copyItem);
            }
            else
            {
                System.Windows.Controls.MenuItem copyItem = new System.Windows.Controls.MenuItem();
                copyItem.Header = "复制";
                copyItem.Click += new System.Windows.RoutedEventHandler(OldVersionLogCopy_click);
                cMenu.Items.Add(copyItem);
            }

            System.Windows.Controls.MenuItem clearItem = new System.Windows.Controls.MenuItem();
            clearItem.Header = "清空日志";
            clearItem.Click += new System.Windows.RoutedEventHandler(LogClearButton_Click);
            cMenu.Items.Add(clearItem);

            System.Windows.Controls.MenuItem scrollItem = new System.Windows.Controls.MenuItem();
            // IsChecked follows Filters.AutoScroll through the binding; the click handler flips
            // the flag and the check mark follows it.
            scrollItem.SetBinding(System.Windows.Controls.MenuItem.IsCheckedProperty, "Filters.AutoScroll");
            scrollItem.DataContext = _outputWindowViewModel;
            scrollItem.Header = "自动滚动";
            scrollItem.Click += new System.Windows.RoutedEventHandler(LogAutoscrollMenuItemClick);
            cMenu.Items.Add(scrollItem);

            if(isNewLog)
            {
                System.Windows.Controls.MenuItem gotoItem = new System.Windows.Controls.MenuItem();
                gotoItem.Header = "Goto AllLog";
                gotoItem.Click += new System.Windows.RoutedEventHandler(LogGoto_Click);
                cMenu.Items.Add(gotoItem);
            }
            dataGrid.ContextMenu = cMenu;
            // Time text uses the row's WhiteBrush, while tag and message use its FontBrush, so
            // color changes tint only those two columns.
            var timeColumn = NewDataGridTemplateColumn("Time", "WhiteBrush", System.Windows.HorizontalAlignment.Left, new Thickness(0),isNewLog);
            // SizeToCells with limits keeps the time column between 120 and 200 units and the tag
            // column between 100 and 180; the message column takes the rest.
            timeColumn.Width = System.Windows.Controls.DataGridLength.SizeToCells;
            timeColumn.MinWidth = 120;
            timeColumn.MaxWidth = 200;
            var tagColumn = NewDataGridTemplateColumn("Tag", "FontBrush", System.Windows.HorizontalAlignment.Right, new Thickness(10, 0, 10, 0),isNewLog);
            tagColumn.Width = System.Windows.Controls.DataGridLength.SizeToCells;
            tagColumn.MinWidth = 100;
            tagColumn.MaxWidth = 180;
            var logColumn = NewDataGridTemplateColumn("LogInfo", "FontBrush", System.Windows.HorizontalAlignment.Left, new Thickness(0),isNewLog);
            //填充剩余
            logColumn.Width = new System.Windows.Controls.DataGridLength(1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
            dataGrid.Columns.Add(timeColumn);
            dataGrid.Columns.Add(tagColumn);
            dataGrid.Columns.Add(logColumn);

            // Row background comes from each row's BkBrush, which is black for every row built by
            // LogInformationToOutputLog; cell borders are removed.
            dataGrid.RowStyle = new System.Windows.Style(typeof(System.Windows.Controls.DataGridRow));
            dataGrid.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(dataGrid_MouseRightButtonDown);
            dataGrid.RowStyle.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.BackgroundProperty, new System.Windows.Data.Binding("BkBrush")));
            dataGrid.CellStyle = new System.Windows.Style(typeof(System.Windows.Controls.DataGridCell));
            dataGrid.CellStyle.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.BorderThicknessProperty, new System.Windows.Thickness(0)));
            return dataGrid;
        }

        /// <summary>
        /// Selects the row under the pointer on a right click, so the context menu's Copy acts on
        /// it. Only a hit on a HighlightTextBlock whose DataContext is an OutputLog counts. A row
        /// already selected leaves the selection as it is, so a right click inside a
        /// multi-selection keeps it. Ctrl adds the row; otherwise it replaces the selection.
        /// </summary>
        private void dataGrid_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid == null)
            {
                return;
            }

            var position = e.GetPosition(dataGrid);
            var hitTestResult = VisualTreeHelper.HitTest(dataGrid, position);
            if(hitTestResult == null)
            {
                return;
            }
            var textBlock = hitTestResult.VisualHit as HighlightTextBlock;
            if (textBlock == null)
            {
                return;
            }
            var dataContext = textBlock.DataContext as OutputLog;
            if (dataContext == null)
            {
                return;
            }

            foreach(var item in dataGrid.SelectedItems)
            {
                if (item == dataContext)
                {
                    return;
                }
            }

            if((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
            {
                dataGrid.SelectedItems.Add(dataContext);
            }
            else
            {
                dataGrid.SelectedItem = dataContext;
            }
        }

        /// <summary>
        /// Runs once per double click: it stops the timer, then jumps to AllLog.
        /// </summary>
        private void doubleClickTimer_Tick(object sender, EventArgs e)
        {
            _doubleClickTimer.Stop();
            GotoAllLog();
        }

        /// <summary>
        /// From a filtered tab, selects the AllLog tab and selects and scrolls to the same
        /// OutputLog object there. It does nothing from AllLog itself, without a grid, or without a
        /// selected row. The match is by reference, so the selection lands only if that object is
        /// also an item of the all-log grid.
        /// </summary>
        private void GotoAllLog()
        {
            TabItem selectedTabItem = tabControl.SelectedItem as TabItem;
            if (selectedTabItem == null)
            {
                return;
            }
            var log = selectedTabItem.DataContext as EngineLog;
            if(log == EngineLog.AllEngineLog)
            {
                return;
            }
            if(log.DataGrid == null)
            {
                return;
            }
            var selectedLog = log.DataGrid.SelectedItem as OutputLog;
            if (selectedLog == null)
            {
                return;
            }

            foreach(var item in tabControl.Items)
            {
                Wpf.Controls.TabItem all = item as Wpf.Controls.TabItem;
                if (all != null)
                {
                    EngineLog logAll = all.DataContext as EngineLog;
                    if(logAll == EngineLog.AllEngineLog)
                    {
                        this.tabControl.SelectedItem = all;
                        if (EngineLog.AllEngineLog.DataGrid == null)
                        {
                            break;
                        }
                        EngineLog.AllEngineLog.DataGrid.SelectedItem = selectedLog;
                        EngineLog.AllEngineLog.DataGrid.ScrollIntoView(selectedLog);
                        break;
                    }
                }
                
            }
        }

        /// <summary>
        /// Restarts a 1 ms Windows Forms timer instead of calling GotoAllLog directly, so the jump
        /// runs on a later tick after this mouse event has been handled.
        /// </summary>
        private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_doubleClickTimer != null)
            {
                _doubleClickTimer.Stop();
                _doubleClickTimer.Interval = 1;
                _doubleClickTimer.Start();
                // Removed first, so the handler stays subscribed once however often this runs.
                _doubleClickTimer.Tick -= new EventHandler(doubleClickTimer_Tick);
                _doubleClickTimer.Tick += new EventHandler(doubleClickTimer_Tick);
            }
        }

        /// <summary>
        /// Empty tag and filter give "AllLog". Tag "ui_main" alone gives "Tag:ui__main", and tag
        /// "a" with filter "b" gives "Tag:a Filter:b". A filter alone gives a header starting with
        /// a space, such as " Filter:b".
        /// </summary>
        private string GetTabItemHeader(string tag, string filter)
        {
            if (string.IsNullOrEmpty(tag) && string.IsNullOrEmpty(filter))
            {
                return "AllLog";
            }

            string result = "";
            if(!string.IsNullOrEmpty(tag))
            {
                // Underscores are doubled because, where a header is shown as WPF access text, a
                // single underscore marks an access key and a double one shows as one underscore.
                result += "Tag:" + tag.Replace("_", "__");
            }

            if(!string.IsNullOrEmpty(filter))
            {
                result += " Filter:" + filter.Replace("_", "__");
            }

            return result;
        }

        /// <summary>
        /// Gives each new tab a fresh grid bound to the LogCollection of the EngineLog handed over
        /// by AddTabItem, and resets the search position. That EngineLog becomes the tab's
        /// DataContext, which GotoAllLog, btnSearch_Click and the close handlers read back.
        /// </summary>
        private void tabControl_TabItemAdded(object sender, TabItemEventArgs e)
        {

            System.Windows.Controls.DataGrid dataGrid = NewDataGrid(true);
            _addEngineLog.DataGrid = dataGrid;
            SearchCount = 0;
            e.TabItem.Header = GetTabItemHeader(_addTag, _addFilter);
            e.TabItem.Content = _addEngineLog.DataGrid;
            e.TabItem.DataContext = _addEngineLog;
            dataGrid.ItemsSource = _addEngineLog.LogCollection;
        }

        /// <summary>
        /// Builds a column whose cells are HighlightTextBlocks showing the row property named by
        /// name. Highlight text, font size and font family are bound through the element named root
        /// to its DataContext's SearchText or OldVersionSearchText, LogFontSize and LogFontFamily,
        /// so one change there updates every cell. Text wraps and uses the given alignment and
        /// margin.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn NewDataGridTemplateColumn(string name, string brush, System.Windows.HorizontalAlignment horizontalAlignment, Thickness margin,bool isNewLog)
        {
            System.Windows.FrameworkElementFactory factory = new System.Windows.FrameworkElementFactory(typeof(HighlightTextBlock));

            factory.SetBinding(HighlightTextBlock.TextSourceProperty, new System.Windows.Data.Binding(name));
            System.Windows.Data.Binding searchBinding = new System.Windows.Data.Binding();
            if (isNewLog)
            {
                searchBinding.Path = new PropertyPath("DataContext.SearchText");
            }
            else
            {
                searchBinding.Path = new PropertyPath("DataContext.OldVersionSearchText");
            }
            searchBinding.ElementName = "root";
            factory.SetBinding(HighlightTextBlock.HighlightTextProperty, searchBinding);
            System.Windows.Data.Binding fontSizeBinding = new System.Windows.Data.Binding();
            fontSizeBinding.Path = new PropertyPath("DataContext.LogFontSize");
            fontSizeBinding.ElementName = "root";
            factory.SetBinding(System.Windows.Controls.TextBlock.FontSizeProperty, fontSizeBinding);
            System.Windows.Data.Binding fontFamilyBinding = new System.Windows.Data.Binding();
            fontFamilyBinding.Path = new PropertyPath("DataContext.LogFontFamily");
            fontFamilyBinding.ElementName = "root";
            factory.SetBinding(System.Windows.Controls.TextBlock.FontFamilyProperty, fontFamilyBinding);
            factory.SetValue(HighlightTextBlock.HighlightBackgroundProperty, new System.Windows.Media.SolidColorBrush(Color.FromRgb(0x65, 0x33, 0x06)));
            factory.SetValue(HighlightTextBlock.HighlightForegroundProperty, new System.Windows.Media.SolidColorBrush(Color.FromRgb(0xDC, 0xDC, 0xDC)));
            factory.SetValue(System.Windows.Controls.TextBlock.ForegroundProperty, new System.Windows.Data.Binding(brush));
            factory.SetValue(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap);
            factory.SetValue(System.Windows.Controls.TextBlock.HorizontalAlignmentProperty, horizontalAlignment);
            factory.SetValue(System.Windows.Controls.TextBlock.MarginProperty, margin);

            System.Windows.DataTemplate template = new System.Windows.DataTemplate();
            template.VisualTree = factory;
            // The header is set but not shown, since NewDataGrid hides grid headers.
            return new System.Windows.Controls.DataGridTemplateColumn
            {
                Header = name,
                CellTemplate = template
            };
        }

        private void tabControl_TabItemAdding(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Reached only for tabs other than AllLog, whose closing is cancelled below; the tab's
        /// EngineLog is handed to RemoveSearchLog.
        /// </summary>
        private void tabControl_TabItemClosed(object sender, TabItemEventArgs e)
        {
            EngineLog engineLog = e.TabItem.DataContext as EngineLog;

            EngineLog.RemoveSearchLog(engineLog);
        }

        private void tabControl_TabItemClosing(object sender, TabItemCancelEventArgs e)
        {
            if (e.TabItem.DataContext == EngineLog.AllEngineLog)
            {
                e.Cancel = true;
            }
        }

        public void SetClose(bool close)
        {
            _close = close;
        }

        /// <summary>
        /// Every close request is cancelled and the window only hidden, so the window and its
        /// receiver stay alive and ShowWindow can bring it back.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Appends the row to AddLongLoginfoList in pieces of at most 5000 characters, each with
        /// the same time, tag and brushes; a 12000-character message gives pieces of 5000, 5000 and
        /// 2000. Recursion depth grows with the message length divided by 5000.
        /// </summary>
        private void AddLongLoginfo(OutputLog OutputLog)
        {
            if (OutputLog.LogInfo.Length > 5000)
            {

                OutputLog OutputLogFirst = new OutputLog(OutputLog.Time, OutputLog.Tag, OutputLog.LogInfo.Substring(0, 5000), OutputLog.BkBrush, OutputLog.FontBrush);
                AddLongLoginfoList.Add(OutputLogFirst);
                OutputLog OutputLogSecond = new OutputLog(OutputLog.Time, OutputLog.Tag, OutputLog.LogInfo.Substring(5000, OutputLog.LogInfo.Length - 5000), OutputLog.BkBrush, OutputLog.FontBrush);
                AddLongLoginfo(OutputLogSecond);

            }
            else
            {
                AddLongLoginfoList.Add(OutputLog);
            }
        }

        /// <summary>
        /// Peels off one line at a time while the text has more than 10 lines, then appends the
        /// rest as one piece; a 25-line message gives 15 one-line pieces and a last piece of 10
        /// lines. The more-than-10 test guarantees a newline, so lineEnd is never -1, and the
        /// newline itself is dropped from both pieces.
        /// </summary>
        private void AddLongLoginfoByLines(OutputLog OutputLog)
        {
            if (OutputLog.LogInfo.Split(new char[] { '\n' }).Count() > 10)
            {
                try
                {
                    int lineEnd = OutputLog.LogInfo.IndexOf('\n');
                    OutputLog OutputLogFirst = new OutputLog(OutputLog.Time, OutputLog.Tag, OutputLog.LogInfo.Substring(0, lineEnd ), OutputLog.BkBrush, OutputLog.FontBrush);
                    AddLongLoginfoList.Add(OutputLogFirst);
                    OutputLog OutputLogSecond = new OutputLog(OutputLog.Time, OutputLog.Tag, OutputLog.LogInfo.Substring(lineEnd+1, OutputLog.LogInfo.Length - lineEnd-1), OutputLog.BkBrush, OutputLog.FontBrush);
                    AddLongLoginfoByLines(OutputLogSecond);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.InnerException.Message);
                }

            }
            else
            {
                AddLongLoginfoList.Add(OutputLog);
            }
        }

        /// <summary>
        /// Splits oversized rows before logging. First, every message over 5000 characters becomes
        /// 5000-character pieces; then every row with more than 20 lines becomes single lines plus
        /// a final 10-line piece. Pieces replace the row in place in the caller's list. The result
        /// goes to EngineLog.OnLog with the current AutoScroll and ShowTags flags.
        /// </summary>
        public void AddOutputLog(List<OutputLog> outputLogList)
        {
            for (int i = 0; i < outputLogList.Count; i++)
            {
                if (outputLogList[i].LogInfo.Length > 5000)
                {
                    AddLongLoginfoList = new List<OutputLog>();
                    AddLongLoginfo(outputLogList[i]);
                    if (AddLongLoginfoList.Count > 0)
                    {
                        // Inserting each piece at i and advancing i except after the last keeps
                        // the pieces in order: for pieces A, B and C at i = 4 they land at 4, 5
                        // and 6 and i stays 6, so the loop's i++ resumes after them.
                        outputLogList.RemoveAt(i);
                        foreach (var piece in AddLongLoginfoList)
                        {
                            outputLogList.Insert(i, piece);
                            if (piece != AddLongLoginfoList.Last())
                            {
                                i = i + 1;
                            }
                        }
                    }
                }
            }

            for (int j = 0; j < outputLogList.Count; j++)
            {
                // Runs after the length split, so it also sees the 5000-character pieces; one with
                // more than 20 lines is split again by lines.
                if (outputLogList[j].LogInfo.Split(new char[] { '\n' }).Count() > 20)
                {
                    AddLongLoginfoList = new List<OutputLog>();
                    AddLongLoginfoByLines(outputLogList[j]);
                    if (AddLongLoginfoList.Count > 0)
                    {
                        outputLogList.RemoveAt(j);
                        foreach (var piece in AddLongLoginfoList)
                        {
                            outputLogList.Insert(j, piece);
                            if (piece != AddLongLoginfoList.Last())
                            {
                                j = j + 1;
                            }
                        }
                    }
                }
            }

            EngineLog.OnLog(outputLogList, _outputWindowViewModel.Filters.AutoScroll, _outputWindowViewModel.Filters.ShowTags);

            // Only the selected tab's grid is refreshed, and only when that tab's content is a
            // DataGrid.
            System.Windows.Controls.DataGrid activeDataGrid = tabControl.SelectedContent as System.Windows.Controls.DataGrid;

            activeDataGrid?.Refresh();
        }

        private void Clear()
        {
            EngineLog.Clear();
        }

        /// <summary>
        /// Copies the selected rows of the visible tab's grid to the clipboard, appending each
        /// row's GetLog text in the order SelectedItems lists them. Errors, such as a clipboard
        /// held by another process, are shown in a message box.
        /// </summary>
        private void Copy()
        {
            try
            {
                System.Windows.Controls.DataGrid dataGrid = tabControl.SelectedContent as System.Windows.Controls.DataGrid;
                if (dataGrid != null)
                {
                    StringBuilder sBuilder = new StringBuilder();
                    foreach (var item in dataGrid.SelectedItems)
                    {
                        OutputLog log = item as OutputLog;
                        sBuilder.Append(log.GetLog());
                    }
                    System.Windows.Clipboard.SetDataObject(sBuilder.ToString());
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Same as Copy, but takes the selection from the old-version grid whichever tab is
        /// visible.
        /// </summary>
        private void OldVersionCopy()
        {
            try
            {
                System.Windows.Controls.DataGrid dataGrid = EngineLog.OldVersionSearchLog.DataGrid;
                if (dataGrid != null)
                {
                    StringBuilder sBuilder = new StringBuilder();
                    foreach (var item in dataGrid.SelectedItems)
                    {
                        OutputLog log = item as OutputLog;
                        sBuilder.Append(log.GetLog());
                    }
                    System.Windows.Clipboard.SetDataObject(sBuilder.ToString());
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void OldVersionLogCopy_click(object sender, System.Windows.RoutedEventArgs e)
        {
            OldVersionCopy();
        }
        private void LogGoto_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GotoAllLog();
        }

        private void LogCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Copy();
        }

        private void CopyExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Copy();
        }

        private void LogClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Asks for tag, filter and match-case in a modal LogSetWindow. On OK it creates a new
        /// EngineLog with a SearchLog for those settings, passes the all-log to AddHistoryLog,
        /// registers it and opens a tab headed by GetTabItemHeader.
        /// </summary>
        private void AddLogButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LogSetWindow window = new LogSetWindow();
            window.Owner = this;
            window.WindowTitle = "日志筛选";
            bool result = window.ShowDialog().Value;
            if (!result)
            {
                return;
            }

            string tag = window.LogTag;
            string filter = window.LogFilter;
            bool caseMatch = window.LogMatchCase;

            EngineLog log = new EngineLog();

            SearchLog searchLog = new SearchLog(tag, filter, caseMatch, log);
            searchLog.AddHistoryLog(EngineLog.AllEngineLog);
            EngineLog.SearchEngineLog.Add(searchLog);
            AddTabItem(log, tag, filter);
        }

        /// <summary>
        /// Finds the next row in the selected tab whose "time\ttag\tmessage\n" text contains the
        /// search text, ignoring case; empty text matches every row. Auto-scroll is turned off
        /// first, and SearchText is set for the cell highlight.
        /// </summary>
        private void btnSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(_outputWindowViewModel.Filters.AutoScroll)
            {
                _outputWindowViewModel.Filters.AutoScroll = false;
            }
            _outputWindowViewModel.SearchText = tbKey.Text;

            TabItem selectedTabItem = tabControl.SelectedItem as TabItem;
            if (selectedTabItem == null)
            {
                return;
            }
            var engineLog = selectedTabItem.DataContext as EngineLog;
            if (engineLog == null)
            {
                return;
            }
            System.Windows.Controls.DataGrid dataGrid = selectedTabItem.Content as System.Windows.Controls.DataGrid;

            // The query is lazy, so each Count() and ToList() below scans the collection again.
            IEnumerable<OutputLog> searchResult = engineLog.LogCollection.Where(r => ((r.Time + "\t" + r.Tag + "\t" + r.LogInfo + "\n").IndexOf(tbKey.Text, StringComparison.OrdinalIgnoreCase) != -1));

            if (searchResult.Count() > 0)
            {
                // With matches at rows 3, 8 and 15 and row 8 selected, selectindex is 1 and the
                // next match is row 15; with row 15 selected the count wraps to 0 and row 3 is
                // chosen. If the selected row is not a match, the count kept from the last search
                // is advanced instead; with nothing selected the first match is taken.
                if (dataGrid.SelectedIndex > -1)
                {
                    int selectindex = searchResult.ToList().IndexOf(dataGrid.SelectedItem as OutputLog);

                    if (selectindex >= 0)
                    {
                        SearchCount = selectindex;
                    }
                    if (SearchCount >= searchResult.Count() - 1)
                    {
                        SearchCount = 0;
                    }
                    else
                    {
                        SearchCount++;
                    }
                }
                else
                {
                    SearchCount = 0;
                }
                OutputLog found = searchResult.ToList()[SearchCount];

                // The match is found in the full collection by reference to get its row index for
                // the grid.
                int foundIndex = engineLog.LogCollection.ToList().IndexOf(found);
                if (foundIndex < engineLog.LogCollection.Count)
                {
                    dataGrid.SelectedIndex = foundIndex;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Saves the open-log setting and keeps both check boxes (new and old panel) in step;
        /// setting a box that is already checked raises no further event.
        /// </summary>
        private void OpenLogCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Properties.Settings.Default.IsOpenLogChecked = true;
            Properties.Settings.Default.Save();

            OpenOldlog.IsChecked = true;
            OpenLog.IsChecked = true;
        }

        /// <summary>
        /// Mirror of the checked handler for false.
        /// </summary>
        private void OpenLogCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Properties.Settings.Default.IsOpenLogChecked = false;
            Properties.Settings.Default.Save();

            OpenOldlog.IsChecked = false;
            OpenLog.IsChecked = false;
        }

        /// <summary>
        /// A new search text resets both search positions, so the next search in either panel
        /// starts from the first match unless a matching row is selected.
        /// </summary>
        private void tbKey_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SearchCount = 0;
            _oldVersionSearchCount = 0;
        }

        private void LogAutoscrollMenuItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _outputWindowViewModel.Filters.AutoScroll = !_outputWindowViewModel.Filters.AutoScroll;
        }

        /// <summary>
        /// Switches to the old-log panel and saves that choice for the next start;
        /// VersionOldButton_Click does the opposite.
        /// </summary>
        private void VersionNewButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NewLog.Visibility = System.Windows.Visibility.Hidden;
            OldLog.Visibility = System.Windows.Visibility.Visible;
            Win32Player.OutputWindow.Properties.Settings.Default.OpenNewLogPage = false;
            Win32Player.OutputWindow.Properties.Settings.Default.Save();
        }

        private void VersionOldButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NewLog.Visibility = System.Windows.Visibility.Visible;
            OldLog.Visibility = System.Windows.Visibility.Hidden;
            Win32Player.OutputWindow.Properties.Settings.Default.OpenNewLogPage = true;
            Win32Player.OutputWindow.Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Same search cycle as btnSearch_Click, but over EngineLog.OldVersionSearchLog. The grid
        /// is the first child of OldLogMainBoard, added by OldLogMainBoardLoad, and
        /// OldVersionSearchText drives the highlight.
        /// </summary>
        private void OldVersionLogSearchClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_outputWindowViewModel.Filters.AutoScroll)
            {
                _outputWindowViewModel.Filters.AutoScroll = false;
            }
            _outputWindowViewModel.OldVersionSearchText = OldVersionLogSearchTxt.Text;
            
            var dataGrid = OldLogMainBoard.Children[0] as DataGrid;
            if (dataGrid == null)
            {
                return;
            }
            IEnumerable<OutputLog> searchResult = EngineLog.OldVersionSearchLog.LogCollection.Where(r => ((r.Time + "\t" + r.Tag + "\t" + r.LogInfo + "\n").IndexOf(OldVersionLogSearchTxt.Text, StringComparison.OrdinalIgnoreCase) != -1));

            if (searchResult.Count() > 0)
            {
                if (dataGrid.SelectedIndex > -1)
                {
                    int selectindex = searchResult.ToList().IndexOf(dataGrid.SelectedItem as OutputLog);

                    if (selectindex >= 0)
                    {
                        _oldVersionSearchCount = selectindex;
                    }
                    if (_oldVersionSearchCount >= searchResult.Count() - 1)
                    {
                        _oldVersionSearchCount = 0;
                    }
                    else
                    {
                        _oldVersionSearchCount++;
                    }
                }
                else
                {
                    _oldVersionSearchCount = 0;
                }
                OutputLog found = searchResult.ToList()[_oldVersionSearchCount];

                int foundIndex = EngineLog.OldVersionSearchLog.LogCollection.ToList().IndexOf(found);
                if (foundIndex < EngineLog.OldVersionSearchLog.LogCollection.Count)
                {
                    dataGrid.SelectedIndex = foundIndex;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                }
            }
        }
    }
}
