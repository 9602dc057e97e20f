/*
 * Declares the updater's configurable settings as public fields grouped in nested domain classes,
 * with no logic of its own. Each field's attribute gives its value type, default, display label
 * and description. Settings are looked up by domain and field name, as Program does with the
 * Application domain's sleepInterval.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SyriRel.Annotations;

namespace AutoUpdater
{
    /// <summary>
    /// Holds meta and values for everything possibly configurable in an AutoUpdater.exe.config file.
    /// </summary>
    [AnnotationClass("AutoUpdater", "Provides an automatic update system for executables")]
    public class ConfigOptions : SyriRel.BaseConfigOptions
    {
        #region Defines application functional options

        /// <summary>
        /// Domain for launching the control program and checking on it.
        /// </summary>
        [DomainAnnotation]
        public class Application
        {
            /// <summary>
            /// The default of 10000 ms is ten seconds; Program sleeps this long between Config.read
            /// calls and falls back to 5000 ms when the value is absent.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Number, 10000, "Sleep Time", "The time to wait between check cycles in milliseconds i.e. 1000 milliseconds in a second")]
            public int sleepInterval;

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "programs", "Version Directory", "The directory holding the programs to be launched.")]
            public string versionDirectory;

            /// <summary>
            /// Kept apart from versionDirectory so downloads can be staged without touching the
            /// programs that are running.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "programsTemp", "Version Temp Directory", "The directory holding the downloaded programs that will replace running programs.")]
            public string versionTempDirectory;

            /// <summary>
            /// A file name such as the default program.exe, looked for among the programs held in
            /// the version directory.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "program.exe", "Control Program", "The program which is to be launched.")]
            public string program;

            /// <summary>
            /// Empty by default, as is password, so no launch account is set unless both are
            /// configured.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "", "System Username", "System username to launch as.")]
            public string username;

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "", "System Password", "System password authenticate username.")]
            public string password;

            /// <summary>
            /// Typed as URL rather than String, and empty by default.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.URL, "", "Update Url", "The url used to update.")]
            public string updateUrl;
        }

        #endregion
        #region Defines update options

        /// <summary>
        /// Domain timing the update attempts, separate from the Application check cycle.
        /// </summary>
        [DomainAnnotation]
        public class Update
        {
            /// <summary>
            /// Declared as a string although annotated as a Number, so it must hold digits only;
            /// 3600000 ms is one hour.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Number, 3600000, "Sleep Time", "The time to wait between update cycle attempts in milliseconds i.e. 1000 milliseconds in a second")]
            public string sleepInterval;
        }

        #endregion
        #region Defines client options

        /// <summary>
        /// Domain identifying this client for update procedures.
        /// </summary>
        [DomainAnnotation]
        public class Client
        {
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, 3600000, "Client Type", "Client Type used for Update Procedures")]
            public string type;

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, 3600000, "Client Hash", "Client Hash used to Indentify this software")]
            public string clientHash;
        }

        #endregion
    }
}
