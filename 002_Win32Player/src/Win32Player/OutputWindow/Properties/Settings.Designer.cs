namespace Win32Player.OutputWindow.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(System.Configuration.SettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("600")]
        public double WindowHeight
        {
            get
            {
                return ((double)(this["WindowHeight"]));
            }
            set
            {
                this["WindowHeight"] = value;
            }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("1000")]
        public double WindowWidth
        {
            get
            {
                return ((double)(this["WindowWidth"]));
            }
            set
            {
                this["WindowWidth"] = value;
            }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("0,0,0,0")]
        public System.Windows.Rect MainRestoreBounds
        {
            get
            {
                return ((System.Windows.Rect)(this["MainRestoreBounds"]));
            }
            set
            {
                this["MainRestoreBounds"] = value;
            }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool IsOpenLogChecked
        {
            get
            {
                return ((bool)(this["IsOpenLogChecked"]));
            }
            set
            {
                this["IsOpenLogChecked"] = value;
            }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool OpenNewLogPage
        {
            get
            {
                return ((bool)(this["OpenNewLogPage"]));
            }
            set
            {
                this["OpenNewLogPage"] = value;
            }
        }
    }
}
