using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Win32Player
{
    /// <summary>
    /// Static wrappers around the Win32 profile-string calls. Reads and writes both create the
    /// folder and an empty file first.
    /// </summary>
    public class INIClass
    {
        /*
         *[DllImport("kernel32");]表示在kernel32.dll中这个 Win32 API 函数。函数的声明是一定要包含这种声明的。
         *而接下来的 private static extern long WritePrivateProfileString 意义就不想过多说了相信大家也都能轻易的看明白此句是什么意思。

【WritePrivateProfileString】
 作用：向INI文件写入字符串

        BOOL WritePrivateProfileString( 
	    LPCTSTR lpApplicationName,  // INI文件中的一个字段名 
	    LPCTSTR lpKeyName,          // lpAppName 下的一个键名 
	    LPCTSTR lpString,           // 键值 为NULL时表示删除该键    
	    LPCTSTR lpFileName          // INI文件完整的路径名 
        ); 

        【GetPrivateProfileString】
        作用：取得INI文件中指定字段名个数以及键名

        DWORD GetPrivateProfileString( 
	    LPCTSTR lpApplicationName,  // INI文件中的一个字段名 
	    LPCTSTR lpKeyName,          // lpAppName 下的一个键名，NULL时读该字段所有键 
	    LPCTSTR lpDefault,          // 无法读到字符串时的缺省值 
	    LPTSTR lpReturnedString,    // 读到的字符串  
	    DWORD nSize,                // 读到的字符串的长度
	    LPCTSTR lpFileName          // INI文件完整路径 
        ); 


        用这两个函数进行Ini文件操作时，如果指定的Ini文件不存在，函数会自动创建一个。

        INI文件的写入操作：

            WritePrivateProfileString(“noname”,”name”,strName , “e:\1.ini”);

            上面的这个语句向当前目录下的INI文件中加入一个字段名“noname”，
            并在字段名“noname”下加入一个键为“name”的字符串，此字符串的值为变量strName的值，注意，

            如果当前目录下原来没有该INI文件的话，Windows会自动创建该INI文件。

        INI文件的读操作：

            char Buffer[1024];

            GetPrivateProfileString(“noname”,”name”,”no data”,TmpBuf,1024,”e:\1.ini”);

            该语句实现将当前目录下INI文件中字段名为“noname”下的键名为“name”的值读出到一个字符串中，
            如果键名为“name”的值不存在，那么会将一个缺省值“no data”赋值给该变量（缺省值即GetPrivateProfileString的第三个参数）。
         */
        // 声明INI文件的写操作函数 WritePrivateProfileString()
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        // 声明INI文件的读操作函数 GetPrivateProfileString()
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string defValue, StringBuilder retValue, int size, string filePath);

        public const string SettingFolder = "BabeLua";

        /// <summary>
        /// 写操作
        /// </summary>
        /// <param name="section">索引变量</param>
        /// <param name="key">实际数据变量</param>
        /// <param name="value">写入的数据</param>
        /// <param name="filePath">ini文件的路径(相对路径或绝对路径，相对路径是相对于执行文件的路径)</param>
        public static long IniWriteValue(string section, string key, string value ,string filePath)
        {
            // filePath names a file, so this block runs on every call. It joins path segments
            // until one equals the final segment, then creates that folder. CreateDirectory does
            // nothing if the folder already exists.
            if (!Directory.Exists(filePath))
            {
                string iniFolder = "";

                var segments = filePath.Split(new char[] { Path.DirectorySeparatorChar });
                foreach (var item in segments)
                {
                    if (item == segments.Last())
                        break;

                    iniFolder += item + Path.DirectorySeparatorChar;
                }
                if (iniFolder != "")
                {
                    Directory.CreateDirectory(iniFolder);
                }
            }

            // Creates an empty file so the profile call always works on an existing file.
            if (!File.Exists(filePath))
            {
                FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                fs.Close();
            }

            return WritePrivateProfileString(section, key, value, filePath);
        }

        /// <summary>
        /// 读操作
        /// </summary>
        /// <param name="section">索引变量</param>
        /// <param name="key">实际数据变量</param>
        /// <param name="filePath">ini文件的路径(相对路径或绝对路径，相对路径是相对于执行文件的路径)</param>
        public static string IniReadValue(string section, string key, string defValue, string filePath)
        {
            if (!Directory.Exists(filePath))
            {
                string iniFolder = "";

                var segments = filePath.Split(new char[] { Path.DirectorySeparatorChar });
                foreach (var item in segments)
                {
                    if (item == segments.Last())
                        break;

                    iniFolder += item + Path.DirectorySeparatorChar;
                }
                if (iniFolder != "")
                {
                    Directory.CreateDirectory(iniFolder);
                }
            }
            if (!File.Exists(filePath))
            {
                FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                fs.Close();
            }
            // 用于接受INI文件的字段名跟关键词
            var tempStr = new StringBuilder(1024);

            // Values longer than 1023 characters are cut to fit the 1024-character buffer. A
            // missing key yields defValue.
            GetPrivateProfileString(section, key, defValue, tempStr, 1024, filePath);

            return tempStr.ToString();
        }


        /// <summary>
        /// Points to win32playerconfig.ini in the BabeLua folder under the user's Documents folder.
        /// </summary>
        public static string GetConfigIniPath()
        {
            string configName = "win32playerconfig.ini";

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), SettingFolder, configName);
        }
    }

}
