/*
 * Runs configured programs on schedules and obeys start, patch and kill commands. Commands come
 * from a pipe file, or from single console keys when no pipe path is given. run first makes a
 * waiting pass that reads one command. It then loops, reading one command and triggering every
 * action on each pass. Actions are rebuilt whenever Config.read reports a change. A kill command
 * calls stop, which clears isActive and ends both loops.
 */
using System;
using System.Collections.Generic;
    
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Reflection;
using SyriRel;
using Debug = SyriRel.Debug;

namespace FennoTro
{
    public class Runner
    {
        /// <summary>
        /// Default pause in milliseconds, used when the config has no sleepInterval.
        /// </summary>
        public static int sleepInterval = 750;
        
        protected String communicationFilename;
        protected List<BaseAction> actions;
        protected bool usePipe;
        
        protected bool isActive = true;
        /// <summary>
        /// Because this starts as true, the waiting loop in run makes exactly one pass, and start
        /// only sets a flag that is already set.
        /// </summary>
        protected bool started = true;
        
        public Runner()
        {
            usePipe = false;
            actions = new List<BaseAction>();
        }
        
        public Runner(String communicationFilename)
        {
            this.communicationFilename = communicationFilename;
            usePipe = true;
            actions = new List<BaseAction>();
        }

        public void start()
        {
            started = true;
        }

        public void stop()
        {
            Debug.writeLine("Stopping Runner.", ErrorLevel.Information);
            
            stopActions();
            
            isActive = false;
        }

        protected void stopActions()
        {
            foreach(BaseAction action in actions) 
            {
                action.stop();
            }
            // Each action is told to stop before the list is replaced, so setupActions always
            // starts from an empty list.
            actions = new List<BaseAction>();
        }

        protected void patchConfig()
        {
            try{
            
                var startInfo = new ProcessStartInfo();
                // ConfigPatcher.exe is looked up beside this assembly and run from that directory.
                String appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                startInfo.FileName = appPath + Path.DirectorySeparatorChar + "ConfigPatcher.exe";
                startInfo.WorkingDirectory = appPath;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = true;
            
                Process process = Process.Start(startInfo);
                // Waiting for the patcher to exit means the following config read in
                // processActions sees the patched file.
                process.WaitForExit();

            } catch (Exception e)
            {
                Debug.writeLine("Failed patching config: " + e.ToString(), ErrorLevel.Error);
            }
        }
        
        protected String processPipe()
        {
            Pipe pipe = new Pipe(communicationFilename);
            String readCommand = pipe.read();
            Debug.writeLine("Pipe Message received '" + readCommand + "'", ErrorLevel.Information);
            return readCommand;
        }

        protected String processConsole()
        {
            // Checking KeyAvailable first keeps this call from blocking when no key is pressed.
            if (Console.KeyAvailable)
            {
                ConsoleKeyInfo c = Console.ReadKey(true);
                
                switch (c.KeyChar)
                {
                    case 's':
                        return "start";
                    case 'p':
                        return "patch";
                    case 'k':
                        return "kill";
                    default:
                        // "y" for an unmapped key and "x" for no key both land in the default case
                        // of processCommunication, which only sleeps.
                        return "y";
                }
            }
            return "x";
        }

        protected void processCommunication()
        {
            // Reading the value on every call lets a changed sleepInterval take effect without a
            // restart.
            int sleepInterval = Config.get("Application", "sleepInterval", Runner.sleepInterval);
            
            String readCommand = "";
            if(usePipe)
            {
                readCommand = processPipe();
            } else {
                readCommand = processConsole();
            }

            switch (readCommand)
            {
                case "start":
                    start();
                    break;
                case "patch":
                    Debug.writeLine("Patching Config file", ErrorLevel.Information);
                    patchConfig();
                    break;
                case "kill":
                    Debug.writeLine("Received Kill command.",ErrorLevel.Warning);
                    stop();
                    break;
                default:
                    // Only an unrecognised command sleeps; after start, patch or kill the loop
                    // continues at once. In run's main loop this sleep paces how often
                    // processActions fires.
                    Thread.Sleep(sleepInterval);
                    break;
            }
        }
        protected bool setupActions()
        {
            stopActions();
            // Each Application key starting with "program" maps to the name of another config
            // section. For example, program1 = S makes this loop read exec, args and a schedule
            // from section S.
            Dictionary<String, String> programsList = Config.getDomainKeysStartingWith("Application", "program");
            
            Debug.writeLine("Found " + programsList.Count.ToString() + " Actions to Process.", ErrorLevel.Notice);
            
            foreach(String programKey in programsList.Keys)
            {
                String programDomain = programsList[programKey];
                // A section is skipped when it lacks exec, or when it has exec but none of the
                // three schedule keys.
                if(!Config.has(programDomain, "exec"))
                {
                    continue;
                }
                
                String exec = Config.get(programDomain, "exec", "");
                Debug.writeLine("Program: " + programKey + " exec: " + exec, ErrorLevel.Notice);

                String args = Config.get(programDomain, "args", "");
                
                // Schedule keys are tested in this order, so a section with both everyNSeconds and
                // cron gets only the interval action.
                if (Config.has(programDomain, "everyNSeconds"))
                {
                    int interval = Config.get(programDomain, "everyNSeconds", 1);
                    Debug.writeLine("EveryNSeconds: " + interval.ToString(), ErrorLevel.Notice);
                    actions.Add(new EveryNSecondsAction(exec, args, interval ));
                } 
                else if (Config.has(programDomain, "cron"))
                {

                    String cron = Config.get(programDomain, "cron", "* * * * *");
                    Debug.writeLine("Cron: " + cron, ErrorLevel.Notice);
                    actions.Add(new CronAction(exec, args, cron));
                    
                }
                else if (Config.has(programDomain, "keepRunning"))
                {
                    Debug.writeLine("Keep Running", ErrorLevel.Notice);
                    actions.Add(new KeepAliveAction(exec, args));
                }
            }
            return true;
        }

        public void processActions()
        {
            
            // A config change stops all existing actions and rebuilds them from the new settings.
            // Without a change, the same action objects keep their state.
            bool configUpdated = Config.read();
            if (configUpdated)
            {
                setupActions();
            }
            
            foreach (BaseAction action in actions)
            {
                action.trigger();
            }
            
            Debug.writeLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss"), ErrorLevel.Notice);
        }

        public void run()
        {
            // This value is read once and governs only the waiting loop; the main loop relies on
            // the pause in processCommunication.
            int sleepInterval = Config.get("Application", "sleepInterval", Runner.sleepInterval);
            
            Debug.writeLine("Starting Runner.", ErrorLevel.Information);
            
            do
            {
                processCommunication();
                // A kill that arrives before processing begins returns without triggering any
                // action.
                if (!isActive) return;
                Thread.Sleep(sleepInterval);
            } while (!started);
            
            Debug.writeLine("Starting Processing.", ErrorLevel.Information);
            
            do
            {
                processCommunication();
                // isActive is checked only after processActions, so the pass that receives kill
                // still runs processActions once after stop.
                processActions();
            } while (isActive);
            
            Debug.writeLine("Runner Stopped.", ErrorLevel.Information);
        }
    }
}
