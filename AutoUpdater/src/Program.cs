using FennoTro;

namespace AutoUpdater
{
    /// <summary>
    /// Entry point that keeps the process alive while the launched program runs, so settings can be
    /// re-read between checks.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The loop also waits for at least one update cycle, so the process does not exit before
        /// an update has run once.
        /// </summary>
        static void Main()
        {
            // Assigns the process launcher object
            ProcessLauncher launcher = new ProcessLauncher();

            // Starts the launching of the control program
            launcher.start();

            // While the program is running or no update has run yet
            while (launcher.isRunning() || !launcher.update.hasRunOnce())
            {
                // Config value changes are only updated when Config.read is called so loop them first
                SyriRel.Config.read();

                // Sleep for the configuration set
                System.Threading.Thread.Sleep(SyriRel.Config.get("Application", "sleepInterval", 5000));
            }

            // Checking has ended so the launcher is stopped
            launcher.stop();
        }
    }
}
