/*
 * Exposes one process-wide ConfigInstance through static methods. The protected use property
 * creates that instance on first access from the entry assembly's file name, and every other
 * member forwards to it with the arguments unchanged. All callers, such as Debug.setup, therefore
 * read and change the same settings. getVersion is the only member with logic of its own: it scans
 * path() for *.ver files and returns the first one with non-blank content.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using SyriRel.Annotations;

namespace SyriRel
{
    public class Config
    {
        public static string extension = ".cnf";    // Defines what extension config files should have.
        /// <summary>
        /// Null until use is first read; clear() forwards to the instance and does not reset this
        /// field, so once created the instance is kept for the life of the process.
        /// </summary>
        protected static ConfigInstance configInstance = null;

        // Creates a static config file relative to the calling application for use 
        protected static ConfigInstance use { 
            get {
                if (configInstance == null)
                {
                    // For an entry assembly named Tool.exe this gives "Tool"; how that name
                    // becomes a file on disk is decided by ConfigInstance.
                    string filename = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                    configInstance = new ConfigInstance(filename);
                }

                return configInstance;
            }
        }

        /// <summary>
        /// Gets the version info for the binary, if test is selected then it will get the testing version
        /// </summary>        
        /// <returns>string containing the version</returns>
        public static string getVersion()
        {
            // Make a directory info
            DirectoryInfo info = new DirectoryInfo(Config.use.path());

            // Get the version files
            FileInfo[] versionFiles = info.GetFiles("*.ver");
            // Directory listing order is not guaranteed, so when several .ver files have content,
            // which one is returned is not fixed.
            foreach (FileInfo file in versionFiles)
            {
                // Load the version information and read to a local variable
                StreamReader streamReader   = new StreamReader(file.Open(FileMode.Open, FileAccess.Read));
                // Only the emptiness test trims, so the returned version keeps any surrounding
                // whitespace or trailing newline from the file.
                string version              = streamReader.ReadToEnd();
                streamReader.Close();
                
                // Return the version if it isnt an empty package
                if (version.Trim() != "")
                    return version;

            }

            // If there are no version files or empty ones were selected, then it is version 0
            return "0";
        }

        /// <summary>
        /// Forwards in both directions to the shared instance; nothing is cached in this class.
        /// </summary>
        public static bool showGUIErrors
        {
            get
            {
                return Config.use.showGUIErrors;
            }
            set
            {
                Config.use.showGUIErrors = value;
            }
        }

        /// <summary>
        /// Returns the instance's whole settings as a map from domain name to its key/value pairs.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> getConfig()
        {
            return Config.use.getConfig();
        }

        public static string getFileNameWithoutExtension()
        {
            return Config.use.getFileNameWithoutExtension();
        }

        public static string path()
        {
            return Config.use.path();
        }

        /// <summary>
        /// Loads settings into the shared instance; the string overload names the file explicitly.
        /// </summary>
        public static bool read()
        {
            return Config.use.read();
        }

        public static bool read(string configFilename)
        {
            return Config.use.read(configFilename);
        }

        public static void clear()
        {
            Config.use.clear();
        }

        public static Dictionary<string,string> getDomainKeysStartingWith(string domain, string startOfKeys)
        {
            return Config.use.getDomainKeysStartingWith(domain, startOfKeys);
        }

        public static bool has(string domainKey)
        {
            return Config.use.has(domainKey);
        }

        public static bool has(string domain, string key)
        {
            return Config.use.has(domain, key);
        }

        public static bool hasDomain(string domain)
        {
            return Config.use.hasDomain(domain);
        }

        /// <summary>
        /// Takes one combined domain-and-key string; how it is split is left to ConfigInstance.
        /// </summary>
        public static string get(string domainKey, string defaultValue)
        {
            return Config.use.get(domainKey, defaultValue);
        }

        public static string get(string domain, string key, string defaultValue)
        {
            return Config.use.get(domain, key, defaultValue);
        }

        /// <summary>
        /// The typed overloads leave parsing, and the fallback when a stored value does not parse,
        /// to ConfigInstance.
        /// </summary>
        public static int get(string domain, string key, int defaultValue)
        {
            return Config.use.get(domain, key, defaultValue);
        }

        public static ushort get(string domain, string key, ushort defaultValue)
        {
            return Config.use.get(domain, key, defaultValue);
        }

        public static bool get(string domain, string key, bool defaultValue)
        {
            return Config.use.get(domain, key, defaultValue);
        }
        
        public static Dictionary<string, string> getDomain(string domain)
        {
            return Config.use.getDomain(domain);
        }

        public static void set(string domain, string key, string value)
        {
            Config.use.set(domain, key, value);
        }

        /// <summary>
        /// Combined domain-and-key form of set, split the same way as the matching get.
        /// </summary>
        public static void set(string domainKey, string value)
        {
            Config.use.set(domainKey, value);
        }

        public static void set(string domain, string key, int value)
        {
            Config.use.set(domain, key, value);
        }

        public static void set(string domain, string key, bool value)
        {
            Config.use.set(domain, key, value);
        }

        /// <summary>
        /// Saves the shared instance; the parameterless overload below uses the instance's own
        /// file.
        /// </summary>
        public static bool write(string configFilename)
        {
            return Config.use.write(configFilename);
        }

        public static void remove(string domain, string key)
        {
            Config.use.remove(domain, key);
        }

        public static bool write()
        {
            return Config.use.write();
        }

    }
}
