/*
 * Main player window that binds to MainWindowViewModel and hosts the engine viewport. On load it
 * starts the engine when a command-line size was given, restores the window size from the INI file
 * and saves it on every resize. It also registers the viewport's position callback. A Win32
 * message hook pauses, resumes or refreshes the engine on minimize, restore, maximize and scroll.
 * Keyboard and text input are forwarded to Babe.Engine. On close it deletes BabeluaTemp folders
 * under the user's Documents folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Win32Player.Engine;
using BabeEx;
using System.IO;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Win32Player
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window
	{
        private const int WM_SYSCOMMAND = 0x0112;
        private const Int32 SC_MINIMIZE = 0xF020;
        private const Int32 SC_MAXIMIZE = 0xF030;
        private const Int32 SC_RESTORE = 0xF120;
        private const int SC_Scroll = 0x0210;
        public const int WM_VSCROLL = 0x0115;


        /// <summary>
        /// Set first in the constructor; the startup-item commands in PlayerManager.cs reach the
        /// view model through it, so they work only after this window exists.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        public MainWindowViewModel ViewModel { get; private set; }

        private bool isWD = true;

        /// <summary>
        /// Held in a field so the delegate handed to the viewport stays referenced by the window
        /// for as long as it lives.
        /// </summary>
        BabeViewPort.CallbackEventSetWindowPos _CallbackEventSetWindowPos;
        public MainWindow()
        {
            Instance = this;
			this.InitializeComponent();

            ViewModel = new MainWindowViewModel();
            this.DataContext = ViewModel;
            // GetBrush is handed EngineBackground, which is null when the Resource folder was
            // missing at startup; null gives the default brush.
            this.Background = GetBrush(ViewModel.Manager.EngineBackground, Brushes.White);
            Loaded += MainWindow_Loaded;
         
            SourceInitialized += MainWindow_SourceInitialized;
           


        }


	    void MainWindow_SourceInitialized(object sender, System.EventArgs e)
	    {
            // The native handle exists only from SourceInitialized onward, which is why the hook
            // is attached here and not in the constructor.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            System.Windows.Interop.HwndSource.FromHwnd(handle).AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }

	    void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
            // The engine is started with the command-line size before the saved window size is
            // applied.
            if (App.StartUpHeight > 0 && App.StartUpWidth > 0)
            {
                ViewModel.StartUpEngineByCommandLine(App.StartUpWidth, App.StartUpHeight);
            }

            try
            {
                string height = INIClass.IniReadValue("Win32Player", "WindowHeight", "", INIClass.GetConfigIniPath());
                // With no saved value, the height defaults to 768 and the width to 1024. The
                // saved size may have a fraction. A non-numeric value throws and lands in the
                // catch below.
                this.Height = string.IsNullOrWhiteSpace(height) ? 768 : Convert.ToDouble(height);

                string width = INIClass.IniReadValue("Win32Player", "WindowWidth", "", INIClass.GetConfigIniPath());
                this.Width = string.IsNullOrWhiteSpace(width) ? 1024 : Convert.ToDouble(width);
                this.WindowState = System.Windows.WindowState.Normal;
                this.SizeChanged += (object s, SizeChangedEventArgs ee) =>
                {
                    INIClass.IniWriteValue("Win32Player", "WindowHeight", this.Height.ToString(), INIClass.GetConfigIniPath());
                    INIClass.IniWriteValue("Win32Player", "WindowWidth", this.Width.ToString(), INIClass.GetConfigIniPath());
                };
      
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("初始化设置窗体error:{0}", ex.Message));
            }
            // Registered once the viewport is loaded; the engine then reports positions through
            // SetWindowPos.
            _CallbackEventSetWindowPos = new BabeViewPort.CallbackEventSetWindowPos(SetWindowPos);
            ViewPort.SetCallbackEventSetWindowPos(_CallbackEventSetWindowPos);
        }

        public void OnColorChange(int color)
        {
        }


        private System.Windows.Media.Brush GetBrush(string str, Brush defaultValue)
        {
            // The colour may sit anywhere in the string and needs uppercase hex digits.
            // "#FF336699" gives a=255, r=51, g=102, b=153. A lowercase "#ff336699" does not match
            // and returns defaultValue.
            Match match = Regex.Match(str ?? "", @"#(?<a>[0-9,A-F]{2})(?<r>[0-9,A-F]{2})(?<g>[0-9,A-F]{2})(?<b>[0-9,A-F]{2})");

            if (match.Success)
            {
                return new SolidColorBrush(Color.FromArgb(
                    Convert.ToByte(match.Groups["a"].Value, 16),
                    Convert.ToByte(match.Groups["r"].Value, 16),
                    Convert.ToByte(match.Groups["g"].Value, 16),
                    Convert.ToByte(match.Groups["b"].Value, 16)
                    ));
            }
            return defaultValue;
        }



        /// <summary>
        /// 窗口大小改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A refresh is requested only while the engine is running; resizes before start or
            // while paused do nothing.
            if (ViewPort.State == EEngineState.Running)
            {
                Babe.Engine.Refresh();
            }
        }



	    public BabeViewPort ViewPort
	    {
            get
            {
                return viewport;
            }
	    }


        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                //删除Temp目录
                var tempDir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                // Every subfolder of the Documents folder whose name starts with BabeluaTemp is
                // removed with its contents. Any exception ends the loop silently, leaving the
                // rest, and closing still completes.
                DirectoryInfo[] tempList = tempDir.GetDirectories();
                foreach (DirectoryInfo temp in tempList)
                {
                    if (temp.Name.StartsWith("BabeluaTemp") && Directory.Exists(temp.FullName))
                    {
                        Directory.Delete(temp.FullName, true);
                    }

                }
			}
			catch (Exception)
			{
				
			}
			base.OnClosed(e);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }

       

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // A configured key binding runs its function first; every key is then still passed to
            // the engine.
            if(ViewModel.Manager.KeyEvent.ContainsKey(e.Key))
            {
                ViewModel.RunFunction(ViewModel.Manager.KeyEvent[e.Key]);
            }

            // With Alt held WPF reports Key.System and keeps the real key in SystemKey, so Alt+F
            // sends the virtual-key code of F.
            Key keyValue = e.Key == Key.System ? e.SystemKey : e.Key;
            Babe.Engine.KeyDown(KeyInterop.VirtualKeyFromKey(keyValue));
            base.OnPreviewKeyUp(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Backspace arrives as the text "\b" and becomes a delete; any other text is inserted
            // as typed.
            if (e.Text == "\b")
            {
                Babe.Engine.OnDeleteBackward();
            }
            else
            {
                Babe.Engine.OnInsertText(e.Text);
            }
           
            base.OnPreviewTextInput(e);
        }

        private void SetWindowPos(int x, int y)
        {
            // x=10, y=20 shows as "x=10  y=20", with two spaces.
            ViewModel.ScreenPos = "x=" + x.ToString() + "  y=" + y.ToString();

        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_SIZE = 0x0005;
            const int SIZE_RESTORED = 0;
            const int SIZE_MINIMIZED = 1;

            // A minimize can reach Pause both through SC_MINIMIZE and through WM_SIZE with
            // SIZE_MINIMIZED; restore likewise reaches Resume twice.
            if (msg == WM_SYSCOMMAND)
            {
                switch (wParam.ToInt32())
                {
                    case SC_MINIMIZE:
                        ViewPort.Pause();
                        break;
                    case SC_MAXIMIZE:
                        Babe.Engine.Refresh();
                        break;
                    case SC_RESTORE:
                        ViewPort.Resume();
                        break;
                }

            }
            else if (msg == WM_SIZE && wParam.ToInt32() == SIZE_MINIMIZED)
            {
                ViewPort.Pause();
            }
            else if (msg == WM_SIZE && wParam.ToInt32() == SIZE_RESTORED)
            {
                ViewPort.Resume();
            }
            else if (msg == WM_VSCROLL)
            {
                if (ViewPort.State == EEngineState.Running)
                {
                    Babe.Engine.Refresh();
                }
            }
            // handled is never set, so WPF still processes every message after this hook.
            return IntPtr.Zero;
        }
	}
}
