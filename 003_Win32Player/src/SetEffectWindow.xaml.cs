/*
 * Dialog that lists effects with checkboxes. On OK it writes the checked keys into
 * Resource\scripts\libEffectConfig.lua as a Lua table of strings and sets IsReset, which the
 * caller reads to decide whether to restart the engine. Cancel closes with IsReset false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Win32Player
{
    /// <summary>
    /// SetEffectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetEffectWindow : Window
    {
        public SetEffectWindow()
        {
            InitializeComponent();
            // EffectList must be assigned before the window loads, because LoadInit binds the grid
            // to it then.
            this.Loaded += LoadInit;
        }

        /// <summary>
        /// Shows the effects, all checked. libEffectConfig.lua is deleted and rewritten only when
        /// the user confirms in OK_Click, so cancelling keeps it.
        /// </summary>
        void LoadInit(object o, EventArgs e)
        {
            allCheck.IsChecked = true;
            grid.ItemsSource = EffectList;
        }

        public List<EffectUpItem> EffectList { get; set; }

        /// <summary>
        /// True only when OK found the scripts folder and the write did not throw.
        /// </summary>
        public bool IsReset { get; private set; }
  
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            var s = Environment.CurrentDirectory;
            // Same base-path rule as the main view model: the parent of the current directory plus
            // Resource\scripts.
            var basePath = s.Substring(0, s.LastIndexOf("\\"));
            var scriptsPath = Path.Combine(basePath, @"Resource\scripts");
            if (Directory.Exists(scriptsPath))
            {
                var path = Path.Combine(scriptsPath, "libEffectConfig.lua");
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                var effectList = new List<EffectUpItem>();

                // Only checked items go into the file.
                foreach (var item in EffectList)
                {
                    if (item.IsSelected)
                    {
                        effectList.Add(item);
                    }
                }

                // Set before the write, so a failed write can clear it.
                IsReset = true;
                EffectToLua(path, effectList);
            }
            else
            {
                MessageBox.Show("no script directory");
                IsReset = false;
            }

            // DialogResult is true even when the folder is missing; IsReset carries the outcome.
            this.DialogResult = true;
        }

        /// <summary>
        /// For items blur (Blur) and glow (Glow) it writes: return{, then  "blur",--Blur and
        /// "glow"--Glow on their own lines, then }. The last entry has no comma. An empty list
        /// writes return{ and }.
        /// </summary>
        private void EffectToLua(string luaPath, List<EffectUpItem> effectList)
        {
            try
            {
                FileStream fileStream = new FileStream(luaPath, FileMode.Create, FileAccess.ReadWrite);
                if (fileStream != null)
                {
                    // UTF-8 without a byte order mark.
                    UTF8Encoding ut = new UTF8Encoding(false);
                    StreamWriter writer = new StreamWriter(fileStream, ut);
                    if (writer != null)
                    {
                        writer.Write("return{\n");
                        foreach (var item in effectList)
                        {
                            if (item != effectList.Last())
                            {
                                if (item.IsSelected)
                                    writer.Write(string.Format("  \"{0}\",--{1}\n", item.KeyName, item.Name));
                            }
                            else
                            {
                                if (item.IsSelected)
                                    writer.Write(string.Format("  \"{0}\"--{1}\n", item.KeyName, item.Name));
                            }
                        }
                        writer.Write("}");
                        writer.Close();
                        writer.Dispose();
                    }
                }
                fileStream.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                IsReset = false;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is still true, so IsReset alone stops the caller from restarting.
            IsReset = false;
            this.DialogResult = true;
        }

        /// <summary>
        /// Sets IsSelected on every effect to match the "all" checkbox.
        /// </summary>
        private void allCheck_Click(object sender, RoutedEventArgs e)
        {
            if (allCheck.IsChecked.Value)
            {
                foreach (var key in EffectList)
                {
                    if (key.IsSelected != true)
                    {
                        key.IsSelected = true;
                    }
                }
            }
            else
            {
                foreach (var key in EffectList)
                {
                    if (key.IsSelected == true)
                    {
                        key.IsSelected = false;
                    }
                }
            }

        }
    }
}
