using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Reflection; //assembly

namespace SyriRel
{
    public class ConfigInstance
    {
        // name of config file to load
        protected System.String configFile = null;

        public bool showGUIErrors = false;

        // when reading the config use a mutex so the config doesn't get burnt when multi-threaded
        protected System.Threading.Mutex mutex = new System.Threading.Mutex();

        // holds the last configuration, ideally only updated when a config does actually change
        // maps [domain] = <key,value>
        protected System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> oldConfig = null;

        // what we are working with at this moment in time
        // the config file resembles Domain.Key = Value
        // so the first dictionary maps the domain to
        // the key and value dictionary
        // to access the content of this use
        // Config["domain"]["key"]
        protected System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> config = null;

        // the whole configuration representation, can be order does not necessarily change
        protected System.Collections.Generic.List<ConfigLine> lines = null;

        // md5sum generation to determine if there is actually a need to re-read this file
        protected string md5 = "";

        // configuration by parent? (allowed to override)
        protected Boolean useParent = false;

        /// <summary>
        /// configFile, typically used to the source of what to load the config from
        /// </summary>
        public ConfigInstance(System.String configFile)
        {
            this.configFile = configFile;
        }

        public Boolean exists(){
            return System.IO.File.Exists(getFileNameWithoutExtension() + SyriRel.Config.extension);
        }

        /// <summary>
        /// Clear should be used before a reload of the configuration is required
        /// Essentially it de-allocates the structures if they dont already exist and wipes all ready references to them
        /// </summary>
        public void clear() {
            oldConfig = new Dictionary<string, Dictionary<string, string>>();
            config = new Dictionary<string, Dictionary<string, string>>();
            lines = new List<ConfigLine>();

            md5 = "";
        }

        //returns just the exe filename, no path or extension
        public System.String getFileNameWithoutExtension(){
            return path() + System.IO.Path.GetFileNameWithoutExtension(configFile);
        }

        //returns the working directory, should be the exe directory (unless reading parent directory)
        public System.String path(){
            if (useParent){
                return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + System.IO.Path.DirectorySeparatorChar +".."+ System.IO.Path.DirectorySeparatorChar;
            } else return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + System.IO.Path.DirectorySeparatorChar;
        }

        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> getConfig()
        {
            return config;
        }

        /// <summary>
        /// Check whether the domain and key exist in the current configuration
        /// </summary>
        /// <param name="domainKey">in the form Domain.Key = In matters if it's Domain.key</param>
        /// <returns>True if it's in the configuration false otherwise</returns>
        public bool has(System.String domainKey)
        {
            int pos = domainKey.IndexOf('.');
            System.String domain = domainKey.Substring(0, pos).Trim();
            System.String key = domainKey.Substring(pos + 1).Trim();

            return has(domain, key);
        }

        /// <summary>
        /// Check whether the domain and key exist in the current configuration
        /// </summary>
        /// <param name="domain">the domain to look in</param>
        /// <param name="key">the key as in the domain</param>
        /// <returns>True if it's in the configuration false otherwise</returns>
        public bool has(System.String domain, System.String key)
        {
            return (config != null && config.ContainsKey(domain) && config[domain].ContainsKey(key));
        }

        /// <summary>
        /// Check whether the domain exists in the current configuration
        /// </summary>
        /// <param name="domain">the domain to look for</param>
        /// <returns>True if it's in the configuration false otherwise</returns>
        public bool hasDomain(System.String domain)
        {
            return (config != null && config.ContainsKey(domain));
        }

        /// <summary>
        /// returns the end value of the domain.key in the form Domain.Key = value, the value is returned.
        ///  if the domain or key does not exist the defaultValue is returned instead.
        /// </summary>
        /// <param name="domainKey">in the form Domain.Key = In matters if it's domain.key, and we return the value after '='</param>
        /// <param name="defaultValue">The value returned if value can't be found</param>
        /// <returns>defaultValue if can't find Domain.Key otherwise the value after the '=' in the config file</returns>
        public System.String get(System.String domainKey, System.String defaultValue)
        {
            int pos = domainKey.IndexOf('.');
            System.String domain = domainKey.Substring(0, pos).Trim();
            System.String key = domainKey.Substring(pos + 1).Trim();

            return get(domain, key, defaultValue);
        }

        /// <summary>
        /// returns the end value of the domain.key in the form Domain.Key = value, the value is returned.
        ///  if the domain or key does not exist the defaultValue is returned instead.
        /// </summary>
        /// <param name="defaultValue">The value returned if value can't be found</param>
        /// <param name="domain">the domain to look in</param>
        /// <param name="key">the key as in the domain</param>
        /// <returns>defaultValue if can't find Domain.Key otherwise the value after the '=' in the config file</returns>
        public System.String get(System.String domain, System.String key, System.String defaultValue)
        {
            if (has(domain, key)){
                return config[domain][key];
            }
            else return defaultValue;
        }

        /// <summary>
        /// returns the end value of the domain.key in the form Domain.Key = value, the value is returned.
        ///  if the domain or key does not exist the defaultValue is returned instead.
        /// This version retuns the value as an integer
        /// </summary>
        /// <param name="defaultValue">The value returned if value can't be found</param>
        /// <param name="domain">the domain to look in</param>
        /// <param name="key">the key as in the domain</param>
        /// <returns>defaultValue if can't find Domain.Key otherwise the value after the '=' in the config file</returns>
        public System.Int32 get(System.String domain, System.String key, System.Int32 defaultValue)
        {
            if (has(domain, key))
            {
                return System.Int32.Parse(config[domain][key]);
            }
            else return defaultValue;
        }

        /// <summary>
        /// returns the end value of the domain.key in the form Domain.Key = value, the value is returned.
        ///  if the domain or key does not exist the defaultValue is returned instead.
        /// This version retuns the value as an unsigned short
        /// </summary>
        /// <param name="defaultValue">The value returned if value can't be found</param>
        /// <param name="domain">the domain to look in</param>
        /// <param name="key">the key as in the domain</param>
        /// <returns>defaultValue if can't find Domain.Key otherwise the value after the '=' in the config file</returns>
        public System.UInt16 get(System.String domain, System.String key, System.UInt16 defaultValue)
        {
            if (has(domain, key)){
                return System.UInt16.Parse(config[domain][key]);
            }
            else return defaultValue;
        }

        /// <summary>
        /// returns the end value of the domain.key in the form Domain.Key = value, the value is returned.
        ///  if the domain or key does not exist the defaultValue is returned instead.
        /// This version retuns the value as a boolean
        /// </summary>
        /// <param name="defaultValue">The value returned if value can't be found</param>
        /// <param name="domain">the domain to look in</param>
        /// <param name="key">the key as in the domain</param>
        /// <returns>defaultValue if can't find Domain.Key otherwise the value after the '=' in the config file</returns>
        public bool get(System.String domain, System.String key, bool defaultValue)
        {
            if(has(domain, key)){
                if(string.Compare(config[domain][key],  "true", true)==0) return true;
                else return false;
            }
            else return defaultValue;
        }

        /// <summary>
        /// set value sets or creates a value in our config lines
        /// we also consider multiple lines later in the config with the same key
        /// </summary>
        /// <param name="domain">the domain we are setting the config for</param>
        /// <param name="key">the key we are setting the config for</param>
        /// <param name="value">the value we are setting the key for</param>
        public void set(System.String domain, System.String key, System.String value)
        {
            if (config == null)
            {
                lines = new List<ConfigLine>();
                config = new Dictionary<string, Dictionary<string, string>>();
            }

            if (has(domain, key))
            {
                Debug.writeLine("Changing Config " + domain + "." + key + " from '" + get(domain, key, "") + "' to '" + value + "'", ErrorLevel.Notice);

                // normal method, set the existing line to the value
                config[domain][key] = value;

                for (int i = 0; i < lines.Count; i++)
                {
                    if (lines[i].isEqual(domain, key)) lines[i].update(value);
                }
            }
            else
            {
                if (!config.ContainsKey(domain)) config.Add(domain, new Dictionary<String, String>());

                config[domain].Add(key, value);

                lines.Add(new ConfigLine(domain, key, value));
            }
        }

        //use a overloaded version which takes the dotted version version.key=
        public void set(System.String domainKey, System.String value)
        {
            int pos = domainKey.IndexOf('.');
            System.String domain = domainKey.Substring(0, pos).Trim();
            System.String key = domainKey.Substring(pos + 1).Trim();

            set(domain, key, value);
        }

        //overloaded version of string suppor for ints
        public void set(System.String domain, System.String key, System.Int32 value)
        {
            set(domain, key, value.ToString());
        }

        //overloaded version of string suppor for boolean
        public void set(System.String domain, System.String key, System.Boolean value)
        {
            set(domain, key, value.ToString());
        }

        /// <summary>
        /// removes a config item from the collection
        /// </summary>
        /// <param name="domain">the domain of the item</param>
        /// <param name="key">the key of the item</param>
        public void remove(System.String domain, System.String key)
        {
            if (!has(domain, key))
                return; //unable to find

            config[domain].Remove(key);
            if (config[domain].Keys.Count == 0)
                config.Remove(domain);
            lines.RemoveAll(line => line.isEqual(domain, key));
        }


        /// <summary>
        /// Gets an entire domain
        /// </summary>
        /// <param name="domain">The domain we want to get the contents</param>
        /// <returns>A Dictionary[key, value] in the domain, returns an empty dictionary if the domain doesn't exist</returns>
        public System.Collections.Generic.Dictionary<string, System.String> getDomain(System.String domain)
        {
            if (config != null && config.ContainsKey(domain))
            {
                return config[domain];
            }
            else
            {
                return new System.Collections.Generic.Dictionary<string,string>();
            }
        }

        /// <summary>
        /// returnsthe key in a dictionary that has the following syntax, simpleKeyName=optionalValue.
        /// but allows complex keys to exist eg eg DVDBurner=DVDBurner,Yamaha CD-R/RW CRW2100E,SyriRel.DVD.DVDBurnerPlugin	
        /// </summary>
        /// <param name="domain">domain to search for the order in, eg Order</param>
        /// <param name="startOfKeys">A key whose value must start with say DVDBurner</param>
        /// <returns>dictionary of found keys eg DVDBurner=>DVDBurner,Yamaha CD-R/RW CRW2100E,SyriRel.DVD.DVDBurnerPlugin	</returns>
        public System.Collections.Generic.Dictionary<string, System.String> getDomainKeysStartingWith(System.String domain, System.String startOfKeys)
        {
            System.Collections.Generic.Dictionary<System.String, System.String> domainContents = new System.Collections.Generic.Dictionary<System.String, System.String>();
            System.Collections.Generic.Dictionary<System.String, System.String> order = getDomain(domain);

            foreach (System.String key in order.Keys)
            {
                if (key.IndexOf(startOfKeys) == 0) domainContents.Add(key, order[key]);
            }
            return domainContents;
        }

        /// <summary>
        /// reads configuration line e.g. Domain.Key=Value into an ConfigLine object and
        /// establishes or updates the configuration value. We also assume \n can be used and <cr><lf> for new lines
        /// </summary>
        /// <param name="baseline">The line we are handling</param>
        protected void parseConfigLine(System.String baseline)
        {
            string overalLine = baseline.Trim();
            
            // there is nothing on this line forget about it
            if (overalLine.Length == 0) return;
            
            //if commented don't try parsing it
            if (overalLine[0] == '#')
            {
                // this is a commented line, we shouldn't parse it but keep it for output
                Debug.writeLine("Detecting Commented line '" + overalLine + "' discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(overalLine));
                return;
            }

            int posEquals = overalLine.IndexOf('=');

            // there was no equal sign, we may want to just retain it but output has little meaning
            if (posEquals == -1)
            {
                Debug.writeLine("Bad Config Line '" + overalLine + "' (missing equals) discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(overalLine));
                return;
            }

            // this is the Domain.Key=
            System.String preEquals = overalLine.Substring(0, posEquals);

            // this is =Value
            System.String postEquals = overalLine.Substring(posEquals + 1).Trim();

            //if we don't have a value complain and then just assume we are setting it - it will overwrite with null if a later valid value is not found
            if (postEquals.Length == 0)
            {
                Debug.writeLine("Zero length config line value '" + overalLine + "'.", ErrorLevel.Notice);
            }

            int posDot = preEquals.IndexOf('.');
            if (posDot == -1)
            {
                Debug.writeLine("Bad Config Line '" + overalLine + "' (missing domain '.') discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(overalLine));
                return;
            }

            string domain = preEquals.Substring(0, posDot).Trim();
            if (domain.Length == 0)
            {
                Debug.writeLine("Zero length config line domain '" + overalLine + "' discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(overalLine));
                return;
            }

            string key = preEquals.Substring(posDot + 1).Trim();
            if (key.Length == 0)
            {
                Debug.writeLine("Zero length config line key '" + overalLine + "' discarding line.", ErrorLevel.Notice);
                lines.Add(new ConfigLine(overalLine));
                return;
            }

            if (config == null) config = new Dictionary<string, Dictionary<string, string>>();
            if (!config.ContainsKey(domain)) config.Add(domain, new Dictionary<string, string>());

            if (oldConfig != null && oldConfig.ContainsKey(domain) && oldConfig[domain].ContainsKey(key))
            {
                if (oldConfig[domain][key] != postEquals) Debug.writeLine("Replacing Config, " + domain + "." + key + ", Old Value: '" + oldConfig[domain][key] + "' with '" + postEquals + "'", ErrorLevel.Notice);
            }
            else Debug.writeLine("Setting Config, " + domain + "." + key + ", '" + postEquals + "'", ErrorLevel.Notice);

            ConfigLine cl = new ConfigLine( domain, key, postEquals, overalLine );
            lines.Add(cl);

            if (config[domain].ContainsKey(key))
            {
                Debug.writeLine("Domain.Key has been duplicated, " + domain + "." + key + ", Old Value: '" + config[domain][key] + "' with '" + postEquals + "'", ErrorLevel.Notice);
                config[domain][key] = postEquals;
            }
            else
            {
                config[domain].Add(key, postEquals);
            }
        }

        /// <summary>
        /// If we have the user directory entry incorrectly we should have permission in the EXE directory
        /// </summary>
        protected void addEveryoneToSecurity()
        {
            System.String directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            Storage.setEveryoneAccess(directory);
        }

        /// <summary>
        /// Read a config file in
        /// We compare just before the read with an md5 hash to optimise the log and read
        /// </summary>
        /// <param name="configFilename">filename to load config from</param>
        /// <returns>true if the configuration was read, false if unchanged or on failure</returns>
        public bool read(System.String configFilename)
        {
            addEveryoneToSecurity();

            try
            {
                startMutex();

                System.String newMd5 = MD5.getMD5HashOfFile(configFilename);

                if (md5 == newMd5) return false;

                lines = new List<ConfigLine>();
                oldConfig = config;
                config = null;
                md5 = "";

                System.IO.StreamReader file = new System.IO.StreamReader(new System.IO.FileStream(configFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read));//configFile
                Debug.writeLine("Reading Config File " + configFilename);
                while (!file.EndOfStream) parseConfigLine(file.ReadLine());

                file.Close();

                md5 = newMd5;

            }
            catch (System.IO.FileNotFoundException e)
            {
                if (showGUIErrors) MessageBox.Show("Cannot Find Config file, file missing?");
                Debug.writeLine("Cannot Open Config File '" + configFilename + "'", ErrorLevel.Error);
                return false;
            }
            catch (System.Security.SecurityException e)
            {
                if (showGUIErrors) MessageBox.Show("Cannot open Config file, file access not allowed?");
                Debug.writeLine("Cannot Open Config File due to Security '" + configFilename + "'", ErrorLevel.Error);
                return false;
            }
            catch (System.Exception e)
            {
                if (showGUIErrors) MessageBox.Show("Cannot open Config file, General Error check Logs");
                Debug.writeLine("General Exception has occured ", ErrorLevel.Error, e);
                return false;
            }
            finally
            {
                stopMutex();
            }

            //these shouldn't be called but they prevent a 
            // null pointer exception of things that insist on using the other instance
            //(Debug being the GUI has a lot of core tools that we haven't converted yet
            if (config == null) config = new Dictionary<string, Dictionary<string, string>>();
            return true;
        }

        //overloaded read
        public bool read(){
            System.String configFilename = getFileNameWithoutExtension() + SyriRel.Config.extension;

            //if we don't have a configuration file personal to this instance we need to read the shared
            if (System.IO.File.Exists(configFilename) == false)
            {
                useParent = true;
                configFilename = getFileNameWithoutExtension() + SyriRel.Config.extension;
            }
           
            bool ret = read(configFilename);
            if (ret) SyriRel.Debug.setup();
            return ret;
        }

        /// <summary>
        /// Write out a new configuration file based on the base configuration and any new configuration settings
        /// </summary>
        /// <returns>with whether it was successful saving the configuration or not</returns>
        public bool write(System.String configFilename)
        {
            try
            {
                startMutex();

                System.IO.StreamWriter file = new System.IO.StreamWriter(new System.IO.FileStream(configFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write));
                foreach (ConfigLine cl in lines)
                    file.WriteLine(cl.ToString());

                file.Close();

            }
            catch
            {
                return false;
            }
            finally
            {
                stopMutex();
            }

            return true;
        }

        /// <summary>
        /// overloaded version of write()
        /// </summary>
        public Boolean write()
        {
            System.String configFilename = getFileNameWithoutExtension() + SyriRel.Config.extension;
            bool ret = write(configFilename);
            if (ret) read();
            return ret;
        }

        /// <summary>
        /// This locks the mutex for those that need locking during the critical phase of reading the configuration files
        /// </summary>
        protected void startMutex()
        {
            if (mutex == null) mutex = new System.Threading.Mutex();
            mutex.WaitOne();
        }

        /// <summary>
        /// This unlocks the mutex for those that need locking during the critical phase of reading the configuration files
        /// </summary>
        protected void stopMutex()
        {
            mutex.ReleaseMutex();
        }
    }


    /// <summary>
    /// The ConfigLine class represents a line from the configuration file.
    /// </summary>
    public class ConfigLine
    {
        /// <summary>
        /// domain of the configline, string on the left of the '.'
        /// </summary>
        protected String domain = "";

        /// <summary>
        /// key of the config line string on the right of the '.' but left of the '='
        /// we can also define configuration that does not have a key and a domain
        /// the key is mutable so canaluse issues
        /// </summary>
        protected String key = "";

        /// <summary>
        /// value o the configline string to the right of the '='
        /// the value is mutable so can cause issues
        /// </summary>
        protected String value = "";

        /// <summary>
        /// line is the starting value of the configline object before parsing breaks it into the other bits
        /// </summary>
        protected String line = null;

        /// <summary>
        /// initialising with a string line keeps the line as it is, without a domain, key or value
        /// </summary>
        /// <param name="line">the raw line</param>
        public ConfigLine(System.String line)
        {
            this.line = line;
        }

        public ConfigLine(System.String domain, System.String key, System.String value)
        {
            this.domain = domain;
            this.key = key;
            this.value = value;

            this.line = this.ToString();
        }


        public ConfigLine(System.String domain, System.String key, System.String value, System.String line)
        {
            this.domain = domain;
            this.key = key;
            this.value = value;
            this.line = line;
        }

        /// <summary>
        /// Conducts the action to update the value of the configline
        /// </summary>
        /// <param name="value">The value of the config line to the right of the equals sign</param>
        public void update(System.String value)
        {
            this.value = value;
            this.line = generateLine();
        }

        /// <summary>
        /// Confirms whether the domain is the same and the key
        /// </summary>
        /// <param name="domain">configuration domain</param>
        /// <param name="key">configuration</param>
        /// <returns>The Domain and Key returns true, otherwise returns false</returns>
        public bool isEqual(System.String domain, System.String key)
        {
            return (this.domain == domain && this.key == key);
        }

        /// <summary>
        /// returns a string of the representation of the elements fo data in the ConfigLine class
        /// </summary>
        public String generateLine(){
            return domain+"."+key+"="+value;
        }

        /// <summary>
        /// <see cref="generateLine()"/>
        /// </summary>
        public override string ToString()
        {
            if(line!=null) return line;
            return generateLine();
        }


    }
}
