// Stand-in for the native Lua game engine's static calls: each one is reported as a log line through
// BabeViewPort.Report (the Debug calls in yellow, through BabeViewPort.ReportInYellow), and nothing else happens.
using System.Text;
using Win32Player.Engine;

namespace Babe
{
    public static class Engine
    {
        public static void Refresh()
        {
            BabeViewPort.Report("Refresh");
        }

        public static void KeyDown(int key)
        {
            BabeViewPort.Report("KeyDown", key);
        }

        public static void OnDeleteBackward()
        {
            BabeViewPort.Report("OnDeleteBackward");
        }

        public static void OnInsertText(string text)
        {
            BabeViewPort.Report("OnInsertText", text);
        }
    }

    public static class Debug
    {
        public static void debug_dump_rendering()
        {
            BabeViewPort.ReportInYellow("debug_dump_rendering");
        }

        public static void debug_dump_anim()
        {
            BabeViewPort.ReportInYellow("debug_dump_anim");
        }

        public static void debug_dump_drawing()
        {
            BabeViewPort.ReportInYellow("debug_dump_drawing");
        }

        public static void debug_dump_prop()
        {
            BabeViewPort.ReportInYellow("debug_dump_prop");
        }

        public static void debug_dump_res()
        {
            BabeViewPort.ReportInYellow("debug_dump_res");
        }

        public static void debug_show_image_rect(bool show)
        {
            BabeViewPort.ReportInYellow("debug_show_image_rect", show);
        }
    }
}

namespace BabeEx
{
    public static class EncodingTranslate
    {
        public static string UTF8ToUnicode(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
