/*
 * Launches a separate runner executable and supervises it alongside a background update thread.
 * start deletes the pipe file, launches the runner through startProcess and then starts the update
 * thread. stop aborts that thread and then shuts the runner down through stopProcess. All three
 * methods build the same pipe path: the configured base path plus the entry assembly's file name
 * plus ".pipe". The launched runner receives that path as its argument. The process field holds
 * the current runner, which isRunning and stopProcess inspect.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Security;
using SyriRel;
using Debug = SyriRel.Debug;

namespace FennoTro
{
    public class ProcessLauncher
    {
        /// <summary>
        /// Built in the constructor with a reference to this launcher; its process method is what
        /// the update thread runs.
        /// </summary>
        public Update update;
        
        protected Thread thread = null;
        protected Process process = null;
        
        /// <summary>
        /// These are fallbacks for when the Application config section lacks versionDirectory or
        /// program. With both missing, the runner path is Config.path() + "programs" + separator +
        /// "ServiceRunner.exe".
        /// </summary>
        protected String versionDirectory = "programs";
        protected String evvovanRunner = "ServiceRunner.exe";
        protected int sleepInterval = 750;
        
        public ProcessLauncher()
        {
            // The config is loaded before the update object is created.
            Config.read();
            update = new Update(this);
        }
        
        public void stop()
        {
            Debug.writeLine("Update Thread Stopping", ErrorLevel.Information);
            if (thread != null && thread.IsAlive)
            {
                // Nulling the field after the abort lets a later start create a fresh thread.
                thread.Abort();
                thread = null;
            }
            
            //stop the process that runs the actions from the thread
            Debug.writeLine("Runner Process Stopping", ErrorLevel.Information);
            stopProcess();
            
            Debug.writeLine("Service Stopped", ErrorLevel.Information);
        }
        
        public void start()
        {
            String pipeFilepath = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";
            Pipe pipe = new Pipe(pipeFilepath);
            // The pipe file is deleted only here, on a full service start; startProcess and
            // stopProcess reuse whatever file exists.
            pipe.delete();
            
            Debug.writeLine("Service Starting", ErrorLevel.Information);
            Debug.writeLine("Runner Process Starting", ErrorLevel.Information);
            startProcess(false);
            
            Debug.writeLine("Update Thread Starting", ErrorLevel.Information);
            thread = new Thread(update.process);
            thread.Start();
        }
        
        public void startProcess(bool patchConfigs)
        {
            String pipeFilepath = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";
            Pipe pipe = new Pipe(pipeFilepath);
            
            String versionDirectoryPath = (Config.path() + Config.get("Application", "versionDirectory", versionDirectory));
            DirectoryInfo versionDirectoryInfo = new DirectoryInfo(versionDirectoryPath);
            // Each existence check logs an error and returns without launching, which leaves
            // process unchanged, so isRunning keeps reporting the previous state.
            if(!versionDirectoryInfo.Exists)
            {
                Debug.writeLine("During start process, failed opening directory '" + versionDirectoryPath + "'", ErrorLevel.Error);
                return;
            }
            
            String evvovanRunnerPath = versionDirectoryPath + Path.DirectorySeparatorChar + Config.get("Application", "program", evvovanRunner);
            FileInfo evvovanRunnerInfo = new FileInfo(evvovanRunnerPath);
            if(!evvovanRunnerInfo.Exists)
            {
                Debug.writeLine("During start process, failed finding binary '" + evvovanRunnerPath + "'", ErrorLevel.Error);
                return;
            }
            
            ProcessStartInfo startInfo = new ProcessStartInfo(evvovanRunnerPath);
            Debug.writeLine("Setting up process '" + evvovanRunnerPath + "'", ErrorLevel.Information);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            // Shell execution must be off for stdin redirection and for the UserName and Password
            // credentials set below.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            
            // Quoting keeps a pipe path that contains spaces as a single argument.
            startInfo.Arguments = "\"" + pipeFilepath + "\"";
            
            startInfo.WorkingDirectory = versionDirectoryPath;
            Debug.writeLine(" -- Working Directory '" + versionDirectoryPath + "'", ErrorLevel.Information);
            
            // Credentials are applied only when the key exists; otherwise the runner starts under
            // the launcher's own account.
            if(Config.has("Application", "username"))
            {
                String username = Config.get("Application", "username", "");
                Debug.writeLine(" -- Username '" + username + "'", ErrorLevel.Information);
                startInfo.UserName = username;
            }
            
            if(Config.has("Application", "password"))
            {
                String passwordString = Config.get("Application", "password", "");
                Debug.writeLine(" -- Password '********'", ErrorLevel.Information);
                
                SecureString password = new SecureString();
                // ProcessStartInfo.Password takes a SecureString, so the config text is copied in
                // one character at a time.
                foreach(char c in passwordString) password.AppendChar(c);
                startInfo.Password = password;
            }
            
            try
            {
                process = Process.Start(startInfo);
                
                Debug.writeLine("Process Launching '" + evvovanRunnerPath + "'", ErrorLevel.Information);
                
                // When patching is requested, "patch" is written before "start".
                if(patchConfigs) pipe.write("patch");
                
                pipe.write("start");
                
            } catch(Exception e)
            {
                Debug.writeLine("Failed Launching process '" + e.ToString() + "'", ErrorLevel.Error);
            }
        }
        
        public void stopProcess()
        {
            String pipeFilepath = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";
            Pipe pipe = new Pipe(pipeFilepath);
            
            // Nothing is written to the pipe when no runner was launched or it has already exited,
            // and process is cleared in every case.
            if(process != null)
            {
                
                if(!process.HasExited)
                {
                    Debug.writeLine("Attempting to kill process", ErrorLevel.Information);
                    pipe.write("kill");
                    Debug.writeLine("Waiting for process to exit", ErrorLevel.Information);
                    // WaitForExit has no timeout, so stop blocks until the runner acts on the kill
                    // command and exits.
                    process.WaitForExit();
                }
            }
            
            Debug.writeLine("Process is stopped", ErrorLevel.Information);
            process = null;
        }

        /// <summary>
        /// False when nothing was launched, when Process.Start did not return a process, or after
        /// stopProcess.
        /// </summary>
        public bool isRunning()
        {
            if(process == null) return false;
            return !process.HasExited;
        }
    }
}
