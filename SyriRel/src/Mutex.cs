/*
 * Wraps a named system mutex so that only one instance of a program runs at a time. Each
 * constructor resolves a name, either given or built from the entry assembly's path. It then opens
 * the existing mutex or creates one with full access for everyone, and the own flag grabs it at
 * once. singleProgramOwnershipCheck first compares version files, then probes the mutex with
 * isInUse and, if it is free, grabs and keeps it. grab and release must run on the same thread,
 * because a system mutex belongs to the thread that acquired it.
 */
namespace SyriRel
{
    /// <summary>
    /// EVVOVAN wrapper for the Mutex styled tooling.
    /// </summary>
    public class Mutex {
        protected string name;
        /// <summary>
        /// Null until setupMutex runs, which every constructor does before anything else.
        /// </summary>
        protected System.Threading.Mutex mutex = null;
        public Mutex()
        {
            name = getMutexName();
            setupMutex();
        }

        /// <summary>
        /// With own set, grab blocks until the mutex is free.
        /// </summary>
        public Mutex(bool own)
        {
            name = getMutexName();
            setupMutex();
            if(own) grab();
        }

        public Mutex(string name)
        {
            this.name = name;
            setupMutex();
        }

        public Mutex(string name, bool own)
        {
            this.name = name;
            setupMutex();
            if (own) grab();
        }

        /// <summary>
        /// Uses the entry assembly's full path with backslashes replaced by underscores, because a
        /// backslash is only allowed after the Global prefix. For example, "C:\App\run.exe" becomes
        /// "Global\{C:_App_run.exe}", a name shared across sessions.
        /// </summary>
        protected string getMutexName()
        {
            string assemblyLocation = System.Reflection.Assembly
                .GetEntryAssembly().Location;
            assemblyLocation = assemblyLocation.Replace('\\', '_');
            return string.Format("Global\\{{{0}}}", assemblyLocation);
        }

        protected void setupMutex()
        {
            try
            {
                // OpenExisting throws when no mutex of that name exists yet, which sends control
                // to the create branch.
                mutex = System.Threading.Mutex.OpenExisting(name);
            }
            catch (System.Exception)
            {
                // Not there yet, so create it.
                mutex = new System.Threading.Mutex(false, name);
 
                try
                {
                    // Grants FullControl to the World SID so processes under other accounts can
                    // open and wait on the same mutex. Only the process that creates the mutex
                    // sets this.
                    var allowEveryoneRule = new System.Security.AccessControl
                        .MutexAccessRule(new System.Security.Principal
                            .SecurityIdentifier(System.Security.Principal
                                .WellKnownSidType.WorldSid, null),
                                    System.Security.AccessControl.MutexRights.FullControl,
                                            System.Security.AccessControl.AccessControlType.Allow);

                    var securitySettings = new System.Security.AccessControl.MutexSecurity();
                    securitySettings.AddAccessRule(allowEveryoneRule);
                    mutex.SetAccessControl(securitySettings);
                }
                catch (System.PlatformNotSupportedException e)
                {
                    // Platforms without access-control support log a warning and keep the default
                    // security.
                    Debug.writeLine("Failed setting everyone access on mutex '" + name + "'", ErrorLevel.Warning, ErrorType.AccessRights, e);
                }
            }
        }

        public bool singleProgramOwnershipCheck()
        {
            return singleProgramOwnershipCheck(false);
        }

        /// <summary>
        /// Get the current loaded version for this program.
        /// </summary>
        /// <returns>The version of this current revision.</returns>
        protected string getCurrentVersion()
        {
            // Reads ServiceRunner.ver beside the entry assembly. A missing file throws, and
            // versionCheck swallows that exception.
            string verPath = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetEntryAssembly().Location) + 
                    System.IO.Path.DirectorySeparatorChar + 
                    "ServiceRunner.ver";
            return System.IO.File.ReadAllText(verPath);
        }

        /// <summary>
        /// Get the active version of this program.
        /// </summary>
        /// <returns>The current latest / active version revision.</returns>
        protected string getActiveVersion()
        {
            // Reads Program.ver from the parent of the entry assembly's directory.
            string verPath = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetEntryAssembly().Location) +
                    System.IO.Path.DirectorySeparatorChar + ".."
                        + System.IO.Path.DirectorySeparatorChar + "Program.ver";
            return System.IO.File.ReadAllText(verPath);
        }        

        /// <summary>
        /// Determine if correct version is running.
        /// </summary>
        /// <returns>Was version check successful?</returns>
        protected bool versionCheck()
        {
            // The check fails only when both files are read and their text differs. Any exception,
            // such as a missing file, counts as a pass.
            try
            {
                string currentVersion = getCurrentVersion();
                string activeVersion = getActiveVersion();

                if (currentVersion != activeVersion)
                {
                    return false;
                }
            }
            catch (System.Exception) {}
            return true;
        }

        /// <summary>
        /// Run a check to determine if this process is already running, or if this is the first.
        /// </summary>
        /// <param name="createProgramMutexFile">Create a program.mutex file if process is 
        /// already running.</param>
        /// <returns>Own the program or no.</returns>
        public bool singleProgramOwnershipCheck(bool createProgramMutexFile)
        {
            // The version is checked before the mutex, so a mismatched copy stops even when no
            // other instance holds the mutex.
            if(!versionCheck())
            {
                Debug.writeLine("Different Program Version already running, stopping execution of secondary execution.", 
                    ErrorLevel.Error);
                return false;
            }
            if (isInUse())
            {
                Config.read();
                Debug.writeLine("Program already running, stopping execution of secondary execution.",
                    ErrorLevel.Error);
                if(createProgramMutexFile)
                {
                    // Marker file named from Config with a .mutex extension, holding one empty
                    // line. It is written only when another instance holds the mutex.
                    string filePath = Config.getFileNameWithoutExtension() + ".mutex";
                    System.IO.StreamWriter outputFile = new System.IO.StreamWriter(
                        new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write));
                    outputFile.WriteLine("");
                    outputFile.Close();
                }
                return false;
            }
            // Keeps the mutex held for the life of this instance; nothing here releases it.
            grab();
            return true;
        }

        /// <summary>
        /// Zero-timeout wait: if it gets the mutex it releases it at once and reports it free,
        /// otherwise another holder exists.
        /// </summary>
        public bool isInUse() { if (!mutex.WaitOne(0, false)) return true; mutex.ReleaseMutex(); return false; }
        public void grab()    { mutex.WaitOne(); }
        /// <summary>
        /// Throws if the calling thread does not hold the mutex.
        /// </summary>
        public void release() { mutex.ReleaseMutex(); }
    }
}
