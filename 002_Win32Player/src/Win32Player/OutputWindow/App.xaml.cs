/*
 * Starts the output window. It reads the port and the engine process ID from the command line and
 * keeps them in static fields for the rest of the app, then resolves the parent Process. On any
 * failure it shows the error and shuts down.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Net.Sockets;

namespace Win32Player.OutputWindow {
    public partial class App : Application {
        //服务端口
        public static int PortNumber = -1;
        //引擎主进程ID
        public static int ParentProcessId = -1;
        //引擎主进程
        public static Process ParentProcess { get; private set; }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            this.StartupUri = new Uri("/Win32Player.OutputWindow;component/MainWindow.xaml", UriKind.Relative);
            try {
                foreach (var i in e.Args) {
                    // Arguments look like /PortNumber:5000 or /ParentProcessId:1234; the patterns
                    // are unanchored, so they also match inside longer arguments.
                    var m = Regex.Match(i, @"/PortNumber\:(?<ID>\d+)");
                    if (m.Success) {
                        PortNumber = Convert.ToInt32(m.Groups["ID"].Value);
                    } else {
                        m = Regex.Match(i, @"/ParentProcessId\:(?<ID>\d+)");
                        if (m.Success) {
                            ParentProcessId = Convert.ToInt32(m.Groups["ID"].Value);
                        }
                    }
                }
                if (PortNumber < 0 || ParentProcessId < 0) {
                    throw new Exception("启动不合法");
                }
                // Throws when no process has that ID, and the catch below turns that into the same
                // message box and shutdown.
                ParentProcess = Process.GetProcessById(ParentProcessId);
                if (ParentProcess == null) {
                    throw new Exception("找不到所属引擎进程");
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "启动失败");
                this.Shutdown();
            }
        }
    }
}
