/*
 * Gives typed access to the program's configuration values through ApplicationSettingsBase. Each
 * property reads or writes the base indexer under its own name, and when nothing is stored the
 * attribute's default applies. Application-scoped values have getters only. User-scoped values
 * have setters and are kept per user once Save is called, as RecentPhotoService does after it
 * changes RecentFiles. Callers share one instance through Default.
 */
namespace NGPR.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized on it; since every caller goes through Default, they all see one store.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application-scoped and read-only here; a different value has to come from the program's
        /// configuration file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NGPR")]
        public string ApplicationName {
            get {
                return ((string)(this["ApplicationName"]));
            }
        }
        
        /// <summary>
        /// The doubled backslash is a C# escape, so the stored path has a single separator between
        /// its two parts.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SOFTWARE\\NGPR")]
        public string RegistryKey {
            get {
                return ((string)(this["RegistryKey"]));
            }
        }
        
        /// <summary>
        /// Read-only like the other application-scoped values; the cast throws if the stored value
        /// is not a string.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NGPR")]
        public string SerialID {
            get {
                return ((string)(this["SerialID"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("the NGPR developers")]
        public string Copyright {
            get {
                return ((string)(this["Copyright"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.example.com/ngpr")]
        public string WebsiteLink {
            get {
                return ((string)(this["WebsiteLink"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.example.com/ngpr/support")]
        public string OnlineSupportLink {
            get {
                return ((string)(this["OnlineSupportLink"]));
            }
        }
        
        /// <summary>
        /// Held as a culture name string, not as a CultureInfo, so a reader has to turn it into a
        /// culture itself.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public string CurrentUICulture {
            get {
                return ((string)(this["CurrentUICulture"]));
            }
            set {
                this["CurrentUICulture"] = value;
            }
        }
        
        /// <summary>
        /// True until the user's own value is stored and saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsWizardVisible {
            get {
                return ((bool)(this["IsWizardVisible"]));
            }
            set {
                this["IsWizardVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LastPropertiesVisible {
            get {
                return ((bool)(this["LastPropertiesVisible"]));
            }
            set {
                this["LastPropertiesVisible"] = value;
            }
        }
        
        /// <summary>
        /// The default -1 lies outside any zero-based index, so code that indexes with this value
        /// must check it first.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int LastDisplayMode {
            get {
                return ((int)(this["LastDisplayMode"]));
            }
            set {
                this["LastDisplayMode"] = value;
            }
        }
        
        /// <summary>
        /// Four separate slots rather than one collection; each one keeps its own -1 default and is
        /// read and saved independently.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int LastFilter1 {
            get {
                return ((int)(this["LastFilter1"]));
            }
            set {
                this["LastFilter1"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int LastFilter2 {
            get {
                return ((int)(this["LastFilter2"]));
            }
            set {
                this["LastFilter2"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int LastFilter3 {
            get {
                return ((int)(this["LastFilter3"]));
            }
            set {
                this["LastFilter3"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int LastFilter4 {
            get {
                return ((int)(this["LastFilter4"]));
            }
            set {
                this["LastFilter4"] = value;
            }
        }
        
        /// <summary>
        /// A user-scoped flag that defaults to True until a value is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsZoneInfoVisible {
            get {
                return ((bool)(this["IsZoneInfoVisible"]));
            }
            set {
                this["IsZoneInfoVisible"] = value;
            }
        }
        
        /// <summary>
        /// A plain path string; nothing here checks that the directory exists.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectory {
            get {
                return ((string)(this["InitialDirectory"]));
            }
            set {
                this["InitialDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExportDirectory {
            get {
                return ((string)(this["ExportDirectory"]));
            }
            set {
                this["ExportDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int LastUnit {
            get {
                return ((int)(this["LastUnit"]));
            }
            set {
                this["LastUnit"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 240 and is stored as a whole number, so a fractional resolution cannot be
        /// kept.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("240")]
        public int LastDpi {
            get {
                return ((int)(this["LastDpi"]));
            }
            set {
                this["LastDpi"] = value;
            }
        }
        
        /// <summary>
        /// Has no default attribute, so it reads as null until it is first set; RecentPhotoService
        /// falls back to a new StringCollection when that happens.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentFiles {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentFiles"]));
            }
            // Reassigning the collection, even the same instance, stores it under RecentFiles for
            // the next Save.
            set {
                this["RecentFiles"] = value;
            }
        }
    }
}
