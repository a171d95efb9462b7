/*
 * Player configuration held in memory and stored in Win32PlayerConfigure.xml: startup profiles,
 * key bindings, about texts, background colour and log font. GetManager deserializes the file,
 * falling back to a fresh instance; XmlSerializer runs the constructor first in both cases. Script
 * folders are therefore always rescanned from the Resource directory rather than read from XML.
 * The item classes are bound to the UI and expose commands that call
 * MainWindow.Instance.ViewModel. Key bindings are turned into a lookup dictionary on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Input;
using System.Windows;
using System.ComponentModel;

namespace Win32Player
{
    public class PlayerManager
    {
        /// <summary>
        /// A relative name, so reading and writing use the process's current working directory.
        /// </summary>
        private const string XmlPath = "Win32PlayerConfigure.xml";

        /// <summary>
        /// Never saved; filled by the constructor's folder scan on every load.
        /// </summary>
        [XmlIgnore]
        public List<EngineStartUpPath> Paths { get; private set; }

        [XmlArray]
        [XmlArrayItem(typeof(EngineStartUpItem))]
        public List<EngineStartUpItem> Items { get; private set; }

        [XmlArray]
        [XmlArrayItem(typeof(KeyEventItem))]
        public List<KeyEventItem> KeyItems { get; private set; }


        [XmlElement]
        public string AboutText { get; set; }

        [XmlElement]
        public string AboutAnalysisHelp { get; set; }

        [XmlElement]
        public string EngineBackground { get; set; }

        [XmlElement]
        public string LogFontFamily { get; set; }

        public PlayerManager()
        {
            Items = new List<EngineStartUpItem> ();
            KeyItems = new List<KeyEventItem>();
            Paths = new List<EngineStartUpPath>();
            //加载默认路径
            string resourceDir = System.IO.Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.Parent.FullName, "Resource");
            DirectoryInfo resourceRoot = new DirectoryInfo(resourceDir);
            if (Directory.Exists(resourceRoot.FullName))
            {
                foreach (var item in resourceRoot.GetDirectories())
                {
                    // Only folder names are kept, matched case-insensitively, so "Scripts_demo" is
                    // added as "Scripts_demo".
                    if (item.Name.StartsWith("scripts", StringComparison.OrdinalIgnoreCase))
                    {
                        Paths.Add(new EngineStartUpPath()
                        {
                            Path = item.Name,
                        });
                    }
                    
                }

                // These defaults are set only when the Resource folder exists; otherwise both stay
                // null unless the XML file supplies them.
                EngineBackground = "#FFFFFFFF";
                LogFontFamily = "宋体";
                
            }
            else
            {
                MessageBox.Show("缺少Resource文件！");
            }
         
        }

        public static PlayerManager GetManager()
        {
            // A missing file, an unreadable one or a null deserialization result all end in a new
            // instance built from defaults.
            if (File.Exists(XmlPath))
            {
                try
                {

                    XmlSerializer xs = new XmlSerializer(typeof(PlayerManager));
                    using (Stream stream = File.Open(XmlPath, FileMode.Open))
                    {
                        object obj = xs.Deserialize(stream);
                        if (obj != null)
                        {
                            return obj as PlayerManager;
                        }
                    }
                  
                }
                catch (Exception e)
                {
                    MessageBox.Show("加载引擎启动配置文件异常！" + Environment.NewLine + Environment.NewLine + e.Message);
                }
            }

            return new PlayerManager();
        }

        public void Serialize()
        {

            XmlSerializer xs = new XmlSerializer(typeof(PlayerManager));
            // FileMode.Create replaces any existing file, so the whole configuration is rewritten
            // each time.
            using (Stream stream = File.Open(XmlPath, FileMode.Create))
            {
                xs.Serialize(stream, this);
            }
        }


        /// <summary>
        /// An empty list gives null. Otherwise a null or empty name, or no match, gives the first
        /// item. With items "A" and "B", "B" returns B and "C" returns A.
        /// </summary>
        public EngineStartUpItem FindStartUpItemByName(string name)
        {
            if (Items.Count > 0)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    foreach (var item in Items)
                    {
                        if (item.Name == name)
                        {
                            return item;
                        }
                    }
                }
                
                return Items[0]; 
            }
            return null;
        }

        private Dictionary<Key, EFunctionType> _KeyEvent;

        [XmlIgnore]
        public Dictionary<Key, EFunctionType> KeyEvent
        {
            get
            {
                // Built once on first access from KeyItems; later changes to KeyItems are not
                // reflected. Duplicate keys keep the first entry, so with two bindings for F5 the
                // earlier one wins.
                if(_KeyEvent == null)
                {
                    _KeyEvent = new Dictionary<Key, EFunctionType>();
                    foreach (var item in KeyItems)
                    {
                        if(!_KeyEvent.ContainsKey(item.KeyValue))
                        {
                            _KeyEvent.Add(item.KeyValue, item.Type);
                        }
                    }

                  
                }
                return _KeyEvent;
            }
        }

    }


    /// <summary>
    /// A script folder choice shown in the UI; Path holds the folder name as found by the scan.
    /// </summary>
    public class EngineStartUpPath :  INotifyPropertyChanged
    {
        [XmlAttribute]
        public string Path { get; set; }

        private bool _IsSelected;
        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value twice
                // notifies once.
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }


        private System.Windows.Input.ICommand _Select;
        /// <summary>
        /// 响应按钮
        /// </summary>
        [XmlIgnore]
        public System.Windows.Input.ICommand Select
        {
            get
            {
                if (_Select == null)
                {
                    // Uses the command parameter, not this instance, so the binding must pass the
                    // item as the parameter or StartUpPath receives that parameter's Path.
                    _Select = new Common.RelayCommand<EngineStartUpPath>((item) =>
                    {
                        MainWindow.Instance.ViewModel.StartUpPath = item.Path;


                    });


                }
                return _Select;
            }
        }

        #region INotifyPropertyChanged成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// A startup profile read from XML attributes; Start hands this profile to the view model.
    /// </summary>
    public class EngineStartUpItem : INotifyPropertyChanged
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        [XmlAttribute]
        public int Height { get; set; }

        [XmlAttribute]
        public int SWidth { get; set; }

        [XmlAttribute]
        public int SHeight { get; set; }

        private bool _IsSelected;
        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }


        private System.Windows.Input.ICommand _Start;
        /// <summary>
        /// 响应按钮
        /// </summary>
        [XmlIgnore]
        public System.Windows.Input.ICommand Start
        {
            get
            {
                if (_Start == null)
                {
                    // The command parameter is ignored; the profile that owns the command is
                    // always the one started.
                    _Start = new Common.RelayCommand<EngineStartUpItem>((item) =>
                    {
                        MainWindow.Instance.ViewModel.StartUpEngineByItem(this);


                    });


                }
                return _Start;
            }
        }

        #region INotifyPropertyChanged成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    public class EffectUpItem : INotifyPropertyChanged
    {
        [XmlAttribute]
        public string KeyName { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Desc { get; set; }

        /// <summary>
        /// Unlike the other items, this one starts selected.
        /// </summary>
        private bool _IsSelected =true;
        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #region INotifyPropertyChanged成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// The key and the function are stored as XML attributes; KeyEvent turns these pairs into the
    /// lookup used by MainWindow on key release.
    /// </summary>
    public class KeyEventItem
    {
        [XmlAttribute]
        public Key KeyValue { get; set; }

        [XmlAttribute]
        public EFunctionType Type { get; set; }
    }

    /// <summary>
    /// Values 0 to 3 and 10 to 12 are the functions a key binding can name through RunFunction.
    /// </summary>
    public enum EFunctionType
    {
        StartEngine = 0,
        StopEngine = 1,
        ShowLogWindow = 2,
        ClearLog = 3,
        print_frame = 10,
        print_res_anim_prop_drawing = 11,
        show_image_rect = 12
    }

    public enum EOutputOperationType
    {
        Log = 0,
        ChangeColor = 1
    }

    public enum HighlightContentMode
    {
        FullMatch = 0,
        AnyKey = 1
    }
}
