namespace GarleRex.WPF.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
    internal sealed partial class VSAppSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static VSAppSettings defaultInstance = ((VSAppSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new VSAppSettings())));
        
        public static VSAppSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DemoMode {
            get {
                return ((bool)(this["DemoMode"]));
            }
            set {
                this["DemoMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://devportal.deviceportal.example")]
        public string PortalUrl {
            get {
                return ((string)(this["PortalUrl"]));
            }
            set {
                this["PortalUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DeleteLog {
            get {
                return ((bool)(this["DeleteLog"]));
            }
            set {
                this["DeleteLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TimeSync {
            get {
                return ((bool)(this["TimeSync"]));
            }
            set {
                this["TimeSync"] = value;
            }
        }
    }
}
