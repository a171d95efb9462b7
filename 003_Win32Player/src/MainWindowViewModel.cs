/*
 * Drives the player's main window through bindable properties and relay commands. The constructor
 * builds the startup record, the log proxy and the manager, readies the viewport with the log
 * callbacks, restores the script path from the per-user ini file and runs Start. Setting IsRun to
 * true ends the viewport and starts it again, using either the command-line size or the current
 * item's sizes. Setting it to false stops the startup record and ends the viewport. IsRun and the
 * Pause, Resume and ClearTemp commands then re-query Stop, Pause and Resume so bound controls
 * refresh. The ini file, used through INIClass, carries the script path, the last startup item
 * name and the image-rect debug flag from one run to the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Babe;
using Win32Player.Common;

namespace Win32Player
{
   
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        #region 成员

        /// <summary>
        /// Put in front of WindowTitle by the constructor.
        /// </summary>
        private const string Version = "Win32Player4.2.9  build 2017_06_01";

        private const string SourcePathFormat = "pack://application:,,,/Win32Player;component/{0}";

        /// <summary>
        /// Incremented each time IsRun starts the viewport.
        /// </summary>
        private int count;

        /// <summary>
        /// Non-null only while a temp clean-up is running. ClearTempCmd checks it, so another
        /// request does nothing until RunWorkerCompleted sets it back to null.
        /// </summary>
        private BackgroundWorker _backgroundWorker;

        #endregion

        #region 属性

        /// <summary>
        /// Set from PlayerManager.GetManager in the constructor, before StartUpPath is restored,
        /// because the StartUpPath setter reads Manager.Paths.
        /// </summary>
        public PlayerManager Manager { get; private set; }

        public LogOperationProxy Log { get; private set; }


        /// <summary>
        /// Button caption. IsRun sets it to "重启" plus " - 命令行" or " - " and the item name while
        /// running, and back to "启动" when stopped.
        /// </summary>
        private string _StartUpTitle = "启动";
        public string StartUpTitle
        {
            get { return _StartUpTitle; }
            set
            {
                if (_StartUpTitle != value)
                {
                    _StartUpTitle = value;
                    OnPropertyChanged("StartUpTitle");
                }
            }
        }


        /// <summary>
        /// Swapped by IsRun: restart.png on a false-to-true change, start.png on a true-to-false
        /// change.
        /// </summary>
        private string _StartUpIcon = string.Format(SourcePathFormat, "Images/start.png");
        public string StartUpIcon
        {
            get { return _StartUpIcon; }
            set
            {
                if (_StartUpIcon != value)
                {
                    _StartUpIcon = value;
                    OnPropertyChanged("StartUpIcon");
                }
            }
        }


        private string _WindowTitle = "";
        public string WindowTitle
        {
            get { return _WindowTitle; }
            set
            {
                if (_WindowTitle != value)
                {
                    _WindowTitle = value;
                    OnPropertyChanged("WindowTitle");
                }
            }
        }


        private string _StartUpPath = "";
        public string StartUpPath
        {
            get { return _StartUpPath; }
            set
            {
                if (_StartUpPath != value)
                {
                    _StartUpPath = value;
                    OnPropertyChanged("StartUpPath");
                    // Each new path is saved right away under CurrentScriptPath, so the
                    // constructor can restore it on the next launch.
                    INIClass.IniWriteValue("Win32Player", "CurrentScriptPath", value, INIClass.GetConfigIniPath());

                    // Only the entries whose Path equals the new value end up selected. If nothing
                    // matches, every entry is deselected.
                    foreach (var item in Manager.Paths)
                    {
                        item.IsSelected = item.Path == value;
                    }
                }
            }
        }


        private string _ScreenPos = "";
        public string ScreenPos
        {
            get { return _ScreenPos; }
            set
            {
                if (_ScreenPos != value)
                {
                    _ScreenPos = value;
                    OnPropertyChanged("ScreenPos");
                }
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged on Stop, Pause and Resume so WPF asks their CanExecute again
        /// after the engine state changes. The getters create the commands on first use.
        /// </summary>
        private void NotifyCommandEnable()
        {
            (Stop as ICommandCanExecuteChanged).OnCanExecuteChanged();
            (Pause as ICommandCanExecuteChanged).OnCanExecuteChanged();
            (Resume as ICommandCanExecuteChanged).OnCanExecuteChanged();
        }



        private bool _IsRun;
        public bool IsRun
        {
            get
            {
                return _IsRun;
            }
            set
            {
                if (_IsRun != value)
                {
                    _IsRun = value;
                    OnPropertyChanged("IsRun");

                    if (value)
                    {
                        // Only the icon changes here. The caption is rebuilt below on every
                        // assignment of true.
                        StartUpIcon = string.Format(SourcePathFormat, "Images/restart.png");
                    }
                    else
                    {
                        StartUpTitle = "启动";
                        StartUpIcon = string.Format(SourcePathFormat, "Images/start.png");
                    }
                }

                // Runs on every assignment, not only on a change. So Start, SetStartEffect and
                // both StartUpEngineBy methods restart an engine that is already running:
                // ViewPort.End comes first, then Start.
                if (value)
                {
                    StartUpTitle = "重启";

                    MainWindow.Instance.ViewPort.End();

                    // In command-line mode the stored size fills both size pairs. For example,
                    // SetStartUp(800, 600) leads to Start(800, 600, 800, 600, StartUpPath).
                    if (CurrentStartUpInformation.IsCommandLine)
                    {
                        StartUpTitle += " - 命令行";

                        MainWindow.Instance.ViewPort.Start(
                            CurrentStartUpInformation.CommandLineWidth,
                            CurrentStartUpInformation.CommandLineHeight,
                            CurrentStartUpInformation.CommandLineWidth,
                            CurrentStartUpInformation.CommandLineHeight, StartUpPath);
                    }
                    else
                    {
                        // This relies on SetStartUp(item) having set CurrentItem. Start,
                        // SetStartEffect and StartUpEngineByItem all call it before setting IsRun
                        // to true.
                        var item = CurrentStartUpInformation.CurrentItem;

                        StartUpTitle = StartUpTitle + " - " + item.Name;

                        MainWindow.Instance.ViewPort.Start(
                            item.Width,
                            item.Height,
                            item.SWidth,
                            item.SHeight, StartUpPath);
                    }
                   count++;
                }
                else
                {
                    // StopStartUp clears CurrentItem but keeps LastItem, which the Start command
                    // reuses later.
                    CurrentStartUpInformation.StopStartUp();

                    MainWindow.Instance.ViewPort.End();
                }

                // Called after both branches, even when the value did not change.
                NotifyCommandEnable();
            }
        }

        
        #region ClearTemp
        private ICommand _ClearTemp;
        public ICommand ClearTemp
        {
            get
            {
                if (_ClearTemp == null)
                {
                    // NotifyCommandEnable runs as soon as the worker is queued, not when it
                    // finishes.
                    _ClearTemp = new RelayCommand(
                        () =>
                        {
                            ClearTempCmd();
                            NotifyCommandEnable();
                        },
                        () =>
                        {
                            return true;
                        }
                    );
                }
                return _ClearTemp;
            }
        }

        /// <summary>
        /// Starts one BackgroundWorker that deletes temp files. ClearTempCommandState stays false
        /// from here until RunWorkerCompleted. A call made while a worker exists is ignored.
        /// </summary>
        private void ClearTempCmd()
        {
            try
            {
                if (_backgroundWorker == null)
                {
                    ClearTempCommandState = false;
                    _backgroundWorker = new BackgroundWorker();
                    _backgroundWorker.WorkerSupportsCancellation = true;
                    _backgroundWorker.RunWorkerCompleted += _backgroundWorker_RunWorkerCompleted;
                    _backgroundWorker.DoWork += _backgroundWorker_DoWork;
                    // Returns at once. The deletion runs on a worker thread, and
                    // RunWorkerCompleted fires afterwards.
                    _backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs whether DoWork finished or threw. It disposes the worker and clears the field so
        /// the next ClearTemp can start a new one, then re-enables the state flag.
        /// </summary>
        private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _backgroundWorker.Dispose();
            _backgroundWorker = null;
            ClearTempCommandState = true;
        }

        /// <summary>
        /// Deletes files in the user's temp folder whose names start with "shd" and end with
        /// ".tmp", such as shd3A1.tmp. Folders and all other files are left alone.
        /// </summary>
        private void DoWork(BackgroundWorker bk)
        {
            string tempPath = System.IO.Path.GetTempPath();
            DirectoryInfo TheFolder = new DirectoryInfo(tempPath);

            //遍历文件
            if (Directory.Exists(tempPath))
            {
                // Only the top level is listed, so matching files in subfolders are kept.
                foreach (FileSystemInfo NextFile in TheFolder.GetFileSystemInfos())
                {
                    // Both checks are case-sensitive, so a file named SHD1.TMP does not match.
                    if (NextFile is FileInfo && NextFile.Name.StartsWith("shd") && NextFile.Name.EndsWith(".tmp"))
                    {
                        // If a file cannot be deleted, File.Delete throws and the loop ends. Files
                        // after it stay until the next run.
                        File.Delete(NextFile.FullName);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Passes the event on to DoWork with the shared worker field.
        /// </summary>
        private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork(_backgroundWorker);
        }

        private bool _clearTempCommandState = true;

        /// <summary>
        /// True while no clean-up is running; change notification is raised only on a real change.
        /// </summary>
        public bool ClearTempCommandState
        {
            get
            {
                return _clearTempCommandState;
            }
            set
            {
                if (value != _clearTempCommandState)
                {
                    _clearTempCommandState = value;
                    OnPropertyChanged("ClearTempCommandState");
                }
            }
        }

        private ICommand _Pause;
        public ICommand Pause
        {
            get
            {
                if (_Pause == null)
                {
                    _Pause = new RelayCommand(
                        () =>
                        {
                            // After pausing, the refresh lets Resume become enabled and disables
                            // Pause.
                            MainWindow.Instance.ViewPort.Pause();
                            NotifyCommandEnable();
                        },
                        () =>
                        {
                            // Pause is enabled only while the engine reports Running, and Resume
                            // only while it reports Pause. So the two are never enabled together.
                            return IsRun && MainWindow.Instance.ViewPort.State == Win32Player.Engine.EEngineState.Running;
                        }
                    );
                }
                return _Pause;
            }
        }

        private ICommand _Resume;
        public ICommand Resume
        {
            get
            {
                if (_Resume == null)
                {
                    _Resume = new RelayCommand(
                        () =>
                        {
                            // Mirrors Pause: resumes the viewport, then refreshes which command is
                            // enabled.
                            MainWindow.Instance.ViewPort.Resume();
                            NotifyCommandEnable();
                        },
                        () =>
                        {
                            return IsRun && MainWindow.Instance.ViewPort.State == Win32Player.Engine.EEngineState.Pause;
                        }
                    );
                }
                return _Resume;
            }
        }

        private ICommand _Stop;
        public ICommand Stop
        {
            get
            {
                if (_Stop == null)
                {
                    _Stop = new RelayCommand(
                        () =>
                        {
                            // Goes through the IsRun setter, which stops the startup record, ends
                            // the viewport and refreshes the commands.
                            IsRun = false;
                        },
                        () =>
                        {
                            return IsRun;
                        }
                    );
                }
                return _Stop;
            }
        }

        private ICommand _LogWindow;
        public ICommand LogWindow
        {
            get
            {
                if (_LogWindow == null)
                {
                    _LogWindow = new RelayCommand(
                        () =>
                        {
                            Log.ShowWindow();
                        }
                    );
                }
                return _LogWindow;
            }
        }

        private ICommand _About;
        public ICommand About
        {
            get
            {
                if (_About == null)
                {
                    _About = new RelayCommand(
                        () =>
                        {
                            // Shows the text that the manager provides.
                            MessageBox.Show(Manager.AboutText, "关于");
                        }
                    );
                }
                return _About;
            }
        }

        private ICommand _Start;
        public ICommand Start
        {
            get
            {
                if (_Start == null)
                {
                    _Start = new RelayCommand(
                        () =>
                        {
                            // In command-line mode the stored size is reused unchanged. Otherwise
                            // LastItem is preferred. On the first start of a session it is null,
                            // so the name saved in the ini is looked up instead.
                            if (!CurrentStartUpInformation.IsCommandLine)
                            {
                                if (CurrentStartUpInformation.LastItem != null)
                                {
                                    CurrentStartUpInformation.SetStartUp(CurrentStartUpInformation.LastItem);
                                }
                                else
                                {
                                    // If the key is missing, this returns the default, "".
                                    var lastItem = INIClass.IniReadValue("Win32Player", "LastStartUpItemName", "", INIClass.GetConfigIniPath());
                                    var item = Manager.FindStartUpItemByName(lastItem);
                                    CurrentStartUpInformation.SetStartUp(item);
                                }
                            }
                            IsRun = true;
                        },
                        () =>
                        {
                            // Enabled only when the manager has at least one item.
                            return Manager.Items.Count > 0;
                        }
                    );
                }
                return _Start;
            }
        }

        #region SetStartEffect
        private ICommand _SetStartEffect;
        public ICommand SetStartEffect
        {
            get
            {
                if (_SetStartEffect == null)
                {
                    _SetStartEffect = new RelayCommand(
                        () =>
                        {
                            // Returns null when the script folder or libEffectSelectConfig.lua is
                            // missing, or when parsing fails. No window opens in those cases or
                            // when the list is empty.
                            var effectList = InitEffectList();
                            if (effectList != null && effectList.Count > 0)
                            {
                                var setEffectWindow = new SetEffectWindow();
                                setEffectWindow.WindowStyle = WindowStyle.ToolWindow;
                                setEffectWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                                setEffectWindow.EffectList = effectList;

                                // Both buttons set DialogResult to true, so IsReset is what tells
                                // OK from Cancel.
                                var ret = setEffectWindow.ShowDialog().Value;

                                if (ret)
                                {
                                    if (setEffectWindow.IsReset)
                                    {
                                        // After Stop, CurrentItem is null, so a stopped engine is
                                        // not restarted here.
                                        if (CurrentStartUpInformation != null && CurrentStartUpInformation.CurrentItem != null)
                                        {
                                            CurrentStartUpInformation.SetStartUp(CurrentStartUpInformation.CurrentItem);
                                            IsRun = true;
                                        }
                                    }
                                }
                            }
                        },
                        () =>
                        {
                            return true;
                        }
                    );
                }
                return _SetStartEffect;
            }
        }

        /// <summary>
        /// The scripts folder is found from the parent of the current directory: C:\app\bin gives
        /// C:\app\Resource\scripts. Returns null on a missing folder or file, or after any
        /// exception (with a message box). Otherwise it returns a list, which may be empty.
        /// </summary>
        private List<EffectUpItem> InitEffectList()
        {
            var s = Environment.CurrentDirectory;
            var basePath = s.Substring(0, s.LastIndexOf("\\"));
            var scriptsPath = System.IO.Path.Combine(basePath, "Resource\\scripts");
            if (Directory.Exists(scriptsPath))
            {
                try
                {
                    var path = System.IO.Path.Combine(scriptsPath, "libEffectSelectConfig.lua");
                    if (File.Exists(path))
                    {
                        var effectList = new List<EffectUpItem>();

                        // Read with Encoding.Default, the platform's default encoding.
                        using var reader = new System.IO.StreamReader(path, System.Text.Encoding.Default);
                        var content = reader.ReadToEnd();

                        // Each piece before a '}' that has an '=' becomes one entry. Trace for the
                        // piece ["blur"] = { name = "Blur", desc = "Soft" : the key is the text
                        // between the first and last quote before the first '=', so blur. The text
                        // after that '=' is split on commas, giving Name Blur and Desc Soft.
                        var items = content.Split('}');

                        foreach (var item in items)
                        {
                            if (item.Contains("="))
                            {
                                EffectUpItem effectUpItem = new EffectUpItem();
                                var keyFormat = item.Substring(0, item.IndexOf("=")).Trim();
                                // If the key part has no quotes, IndexOf gives -1 and Substring(0,
                                // -1) throws. The catch then returns null for the whole list.
                                var key = keyFormat.Substring(keyFormat.IndexOf("\"") + 1,
                                    keyFormat.LastIndexOf("\"") - (keyFormat.IndexOf("\"") + 1));
                                var valueFormat = item.Substring(item.IndexOf("=") + 1, item.Length - item.IndexOf("=") - 1).Trim();

                                var kvs = valueFormat.Split(',');
                                foreach (var kv in kvs)
                                {
                                    // desc is tested before name, so a piece containing both words
                                    // is read as the description.
                                    if (kv.Contains("desc"))
                                    {
                                        // A piece that contains desc but no '=' makes [1] throw,
                                        // and the whole list becomes null.
                                        var value = kv.Split('=')[1];
                                        if (!string.IsNullOrWhiteSpace(value))
                                        {
                                            // Values of two characters or fewer are skipped and
                                            // the field keeps its default. The value is the text
                                            // between its first and last quote.
                                            if (value.Length > 2)
                                            {
                                                effectUpItem.Desc = value.Substring(value.IndexOf("\"") + 1,
                                                    value.LastIndexOf("\"") - value.IndexOf("\"") - 1);

                                            }
                                        }
                                    }
                                    else if (kv.Contains("name"))
                                    {
                                        var value = kv.Split('=')[1];
                                        if (!string.IsNullOrWhiteSpace(value))
                                        {
                                            if (value.Length > 2)
                                            {
                                                effectUpItem.Name = value.Substring(value.IndexOf("\"") + 1,
                                                    value.LastIndexOf("\"") - value.IndexOf("\"") - 1);
                                            }
                                        }
                                    }
                                }

                                // KeyName is always set, even when no name or desc was found.
                                effectUpItem.KeyName = key;
                                effectList.Add(effectUpItem);
                            }
                        }
                        reader.Close();
                        reader.Dispose();
                        return effectList;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion

        private ICommand _ClearLog;
        public ICommand ClearLog
        {
            get
            {
                // A new command is created on every get, and the field is overwritten each time.
                _ClearLog = new RelayCommand(
                        () =>
                        {
                            Log.ClearLog();
                        }
                    );
                return _ClearLog;
            }
        }

        private ICommand _Exit;
        public ICommand Exit
        {
            get
            {
                // Like ClearLog, this builds a new command on every access.
                _Exit = new RelayCommand(
                        () =>
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                    );
                return _Exit;
            }
        }
        #endregion

        public MainWindowViewModel()
        {
            try
            {
                // Created first because Start and IsRun, run at the end of this constructor, read
                // it.
                CurrentStartUpInformation = new StartUpInformation();

                Log = new LogOperationProxy();

                Manager = PlayerManager.GetManager();

                // Log is started before Ready, which receives its OnLog and OnColorChange
                // callbacks.
                Log.StartUp();

                // None is neither Running nor Pause, so Pause and Resume stay disabled until the
                // engine starts.
                MainWindow.Instance.ViewPort.State = Win32Player.Engine.EEngineState.None;
                MainWindow.Instance.ViewPort.Ready(Log.OnLog, Log.OnColorChange);

                // The Resource folder beside the executable's parent folder: an exe in C:\app\bin
                // shows C:\app\Resource after the version.
                WindowTitle = Version + "  " + System.IO.Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.Parent.FullName, "Resource");

                var valuePath = INIClass.IniReadValue("Win32Player", "CurrentScriptPath", "", INIClass.GetConfigIniPath());

                // A missing or empty value falls back to the relative path "scripts". The setter
                // then writes that value back to the ini.
                if (string.IsNullOrEmpty(valuePath))
                {
                    StartUpPath = "scripts";
                }
                else
                {
                    StartUpPath = valuePath;
                }

                // Execute is called without checking CanExecute, so the start is attempted even
                // with no items.
                Start.Execute(null);
            }
            catch (Exception ex)
            {
                // Any failure above stops construction at that step and is only reported in a
                // message box.
                MessageBox.Show("启动异常：" + ex.Message);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #region 触发属性改变事件函数

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion 触发属性改变事件函数

        #endregion INotifyPropertyChanged Members

        public StartUpInformation CurrentStartUpInformation { get; private set; }

        /// <summary>
        /// Switches to command-line mode with this size and (re)starts. Start keeps reusing the
        /// size until an item is chosen.
        /// </summary>
        public void StartUpEngineByCommandLine(int width, int height)
        {
            CurrentStartUpInformation.SetStartUp(width, height);
            IsRun = true;
        }

        /// <summary>
        /// Selects the item, which also saves its name to the ini, then (re)starts.
        /// </summary>
        internal void StartUpEngineByItem(EngineStartUpItem engineStartUpItem)
        {
            CurrentStartUpInformation.SetStartUp(engineStartUpItem);
            IsRun = true;
        }

        /// <summary>
        /// Maps a function id to an action. Start and Stop check CanExecute first; the other cases
        /// run directly.
        /// </summary>
        internal void RunFunction(EFunctionType eFunctionType)
        {
            switch (eFunctionType)
            {
                case EFunctionType.StartEngine:
                    {
                        if (Start.CanExecute(null))
                            Start.Execute(null);
                    }
                    break;
                case EFunctionType.ShowLogWindow:
                    {
                        LogWindow.Execute(null);
                    }
                    break;
                case EFunctionType.StopEngine:
                    {
                        if (Stop.CanExecute(null))
                            Stop.Execute(null);
                    }
                    break;
                case EFunctionType.ClearLog:
                    {
                        ClearLog.Execute(null);
                    }
                    break;
                case EFunctionType.print_frame:
                    {
                        Babe.Debug.debug_dump_rendering();
                    }
                    break;
                case EFunctionType.print_res_anim_prop_drawing:
                    {
                        Babe.Debug.debug_dump_anim();
                        Babe.Debug.debug_dump_drawing();
                        Babe.Debug.debug_dump_prop();
                        Babe.Debug.debug_dump_res();
                    }
                    break;
                case EFunctionType.show_image_rect:
                    {
                        var openText = INIClass.IniReadValue("Win32Player", "Engine_show_image_rect", "", INIClass.GetConfigIniPath());

                        // A missing key or any text other than "true" counts as off. So the first
                        // toggle writes "true" and turns the rectangles on, and the next writes
                        // "false".
                        var open = openText == "true";

                        open = !open;

                        INIClass.IniWriteValue("Win32Player", "Engine_show_image_rect", open ? "true" : "false", INIClass.GetConfigIniPath());

                        Babe.Debug.debug_show_image_rect(open);
                    }
                    break;
            }
        }
    }
}
