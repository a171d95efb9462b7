/*
 * Reads a startup engine size from arguments such as -w1280 -h720 into static fields that the main
 * window checks once it loads.
 */
using System.Windows;

namespace Win32Player
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static int StartUpWidth;
        public static int StartUpHeight;

        protected override void OnStartup(StartupEventArgs e)
        {
            int height = 0;
            int width = 0;
            foreach (var item in e.Args)
            {
                // A flag needs a value after it, so a bare "-w" is skipped; an unparsable value
                // such as "-wabc" resets that size to 0.
                if (item.Length > 2)
                {
                    switch (item.Substring(0, 2))
                    {
                        case "-w":
                            int.TryParse(item.Substring(2), out width);
                            break;
                        case "-h":
                            int.TryParse(item.Substring(2), out height);
                            break;
                    }
                }
           
            }
            // Both sizes must be positive, otherwise neither is stored and both fields stay 0.
            if (height > 0 && width > 0)
            {
                StartUpWidth = width;
                StartUpHeight = height;
            }
           
            base.OnStartup(e);
        }
    }
}
