/*
 * Declares the application's user-scoped settings on ApplicationSettingsBase, with one shared
 * instance exposed as Default. Each property reads and writes the base indexer under its own name,
 * casting to its declared type. Save assigns every setting to itself before the base save runs.
 * language is read by Program and by the bilingual error messages.
 */
using System.Configuration;

namespace JALLETEC
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once when the class is first used and passed through Synchronized; Default
        /// always returns this same object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Mono writes a setting that was not assigned since it was loaded as an empty value, so
        /// each setting is assigned its own value before the save.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
            {
                // Assigning the value that was just read back marks the setting as assigned
                // without changing it.
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }

        /// <summary>
        /// Program maps 1 to en-US and any other value to tr-TR, while the error messages use
        /// Turkish only for 0. The default of 1 therefore gives English in both places.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int language
        {
            get
            {
                return ((int)(this["language"]));
            }
            set
            {
                this["language"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("www.meter-vendor.example")]
        public string website
        {
            get
            {
                return ((string)(this["website"]));
            }
            set
            {
                this["website"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("V1.0")]
        public string version
        {
            get
            {
                return ((string)(this["version"]));
            }
            set
            {
                this["version"] = value;
            }
        }

        /// <summary>
        /// waitTime and numberOfTray are stored as strings, so a reader has to parse them, while
        /// threadSleep is an int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public string waitTime
        {
            get
            {
                return ((string)(this["waitTime"]));
            }
            set
            {
                this["waitTime"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public string numberOfTray
        {
            get
            {
                return ((string)(this["numberOfTray"]));
            }
            set
            {
                this["numberOfTray"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public int threadSleep
        {
            get
            {
                return ((int)(this["threadSleep"]));
            }
            set
            {
                this["threadSleep"] = value;
            }
        }
    }
}
