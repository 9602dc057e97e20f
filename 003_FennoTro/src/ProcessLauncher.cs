using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Security;
using SyriRel;

namespace FennoTro
{
    public class ProcessLauncher
    {
        public Update update;
        
        protected Thread thread = null;
        protected Process process = null;
        
        protected String versionDirectory = "programs";
        protected String evvovanRunner = "ServiceRunner.exe";
        protected int sleepInterval = 750;
        
        public ProcessLauncher()
        {
            Config.read();
            update = new Update(this);
        }
        
        public void stop()
        {
            Debug.writeLine("Update Thread Stopping", ErrorLevel.information);
            if (thread != null && thread.IsAlive)
            {
                thread.Abort();
                thread = null;
            }
            
            //stop the process that runs the actions from the thread
            Debug.writeLine("Runner Process Stopping", ErrorLevel.information);
            stopProcess();
            
            Debug.writeLine("Service Stopped", ErrorLevel.information);
        }
        
        public void start()
        {
            String pipeFilepath = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";
            Pipe pipe = new Pipe(pipeFilepath);
            pipe.delete();
            
            Debug.writeLine("Service Starting", ErrorLevel.information);
            Debug.writeLine("Runner Process Starting", ErrorLevel.information);
            startProcess(false);
            
            Debug.writeLine("Update Thread Starting", ErrorLevel.information);
            thread = new Thread(update.process);
            thread.Start();
        }
        
        public void startProcess(bool patchConfigs)
        {
            String pipeFilepath = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";
            Pipe pipe = new Pipe(pipeFilepath);
            
            String versionDirectoryPath = (Config.path() + Config.get("Application", "versionDirectory", versionDirectory));
            DirectoryInfo versionDirectoryInfo = new DirectoryInfo(versionDirectoryPath);
            if(!versionDirectoryInfo.Exists)
            {
                Debug.writeLine("During start process, failed opening directory '" + versionDirectoryPath + "'", ErrorLevel.error);
                return;
            }
            
            String evvovanRunnerPath = versionDirectoryPath + Path.DirectorySeparatorChar + Config.get("Application", "program", evvovanRunner);
            FileInfo evvovanRunnerInfo = new FileInfo(evvovanRunnerPath);
            if(!evvovanRunnerInfo.Exists)
            {
                Debug.writeLine("During start process, failed finding binary '" + evvovanRunnerPath + "'", ErrorLevel.error);
                return;
            }
            
            ProcessStartInfo startInfo = new ProcessStartInfo(evvovanRunnerPath);
            Debug.writeLine("Setting up process '" + evvovanRunnerPath + "'", ErrorLevel.information);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            
            startInfo.Arguments = "\"" + pipeFilepath + "\"";
            
            String runnerPath = Assembly.GetExecutingAssembly().Location;
            startInfo.WorkingDirectory = versionDirectoryPath;
            Debug.writeLine(" -- Working Directory '" + versionDirectoryPath + "'", ErrorLevel.information);
            
            if(Config.has("Application", "username"))
            {
                String username = Config.get("Application", "username", "");
                Debug.writeLine(" -- Username '" + username + "'", ErrorLevel.information);
                startInfo.UserName = username;
            }
            
            if(Config.has("Application", "password"))
            {
                String passwordString = Config.get("Application", "password", "");
                Debug.writeLine(" -- Password '********'", ErrorLevel.information);
                
                SecureString password = new SecureString();
                foreach(char c in passwordString) password.AppendChar(c);
                startInfo.Password = password;
            }
            
            try
            {
                process = Process.Start(startInfo);
                
                Debug.writeLine("Process Launching '" + evvovanRunnerPath + "'", ErrorLevel.information);
                
                if(patchConfigs) pipe.write("patch");
                
                pipe.write("start");
                
            } catch(Exception e)
            {
                Debug.writeLine("Failed Launching process '" + e.ToString() + "'", ErrorLevel.error);
            }
        }
        
        public void stopProcess()
        {
            String pipeFilepath = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".pipe";
            Pipe pipe = new Pipe(pipeFilepath);
            
            if(process != null)
            {
                
                if(!process.HasExited)
                {
                    Debug.writeLine("Attempting to kill process", ErrorLevel.information);
                    pipe.write("kill");
                    Debug.writeLine("Waiting for process to exit", ErrorLevel.information);
                    process.WaitForExit();
                }
            }
            
            Debug.writeLine("Process is stopped", ErrorLevel.information);
            process = null;
        }

        public bool isRunning()
        {
            if(process == null) return false;
            return !process.HasExited;
        }
    }
}
