/*
 * Integration tests that run the built AutoUpdater and ServiceRunner programs and the Update and
 * KeepAliveAction classes against real files and processes. Most tests copy a built folder into a
 * fresh temporary folder, write .cnf files and shell scripts into it, start programs under mono,
 * and drive them by writing commands such as "start", "patch" and "kill" to pipe files or by
 * console keys. Results are read from the files the programs leave behind (logs, version files,
 * marker files), polled by waitFor. Releases are served over HTTP on a separate local port per
 * test by processes from Servers.startHttpStandIn, and stopAll ends those processes and whatever
 * still runs from the test folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FennoTro;
using SyriRel;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        static string built(string folder)
        {
            // Goes three directories up from the test assembly's folder, then into the named
            // project's bin/Debug, and returns it as an absolute path.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(UpdaterTests).Assembly.Location), "../../..", folder, "bin/Debug"));
        }

        // a new folder among those that tests/run.sh clears
        static string newFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "parts-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string copyOf(string from)
        {
            string to = newFolder();
            // Copying "from/." with -a takes the folder's contents, hidden files included, and
            // keeps their modes, so copied scripts and executables stay runnable.
            Process.Start("cp", "-a \"" + from + "/.\" \"" + to + "\"").WaitForExit();
            return to;
        }

        static void waitFor(Func<bool> condition, string what)
        {
            // Polls every 100 ms for at most 600 tries, about one minute, then checks the
            // condition once more so the assertion sees its final state.
            for (int i = 0; i < 600 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        static Process startMono(string folder, string program, string arguments)
        {
            // The program path is quoted so folders with spaces still work, and the working
            // directory is the folder so relative files the program writes land there.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, program) + "\" " + arguments);
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            return Process.Start(start);
        }

        // an AutoUpdater laid out as built, with its update server serving a release of this version
        static string autoUpdaterWithRelease(string version, int port, out Process standIn)
        {
            string folder = copyOf(built("AutoUpdater"));
            // The release starts as a copy of the AutoUpdater's own programs folder, so it differs
            // only in the changes made below.
            string release = copyOf(Path.Combine(folder, "programs"));
            // the release ships .cnf files of its own, which the update must not take
            foreach (string cnf in Directory.GetFiles(release, "*.cnf")) File.AppendAllText(cnf, "Application.program2=Released\n");
            File.WriteAllText(Path.Combine(release, "ServiceRunner.ver"), version + "\n");
            // Points the AutoUpdater's update URL at this test's port, next to its sleep intervals
            // and debug settings.
            File.AppendAllText(Path.Combine(folder, "AutoUpdater.cnf"), "Application.updateUrl=http://127.0.0.1:" + port + "/\nApplication.sleepInterval=300\nUpdate.sleepInterval=500\nDebug.stream=64\nDebug.errorLevel=31\n");
            File.AppendAllText(Path.Combine(folder, "programs", "ServiceRunner.cnf"), "Debug.stream=64\n");
            standIn = Servers.startHttpStandIn(port, "\"" + release + "\"");
            return folder;
        }

        [Fact]
        public void AutoUpdaterUpdatesItsProgramKeepingTheCnfFilesAndEndsWithIt()
        {
            Process standIn;
            string folder = autoUpdaterWithRelease("2", 8093, out standIn);
            string programs = Path.Combine(folder, "programs");
            string cnf = File.ReadAllText(Path.Combine(programs, "ServiceRunner.cnf"));
            try
            {
                Process autoUpdater = startMono(folder, "AutoUpdater.exe", "");

                // Version "2" in the installed ServiceRunner.ver is the first sign that the
                // release was installed over the old "1".
                waitFor(() => File.ReadAllText(Path.Combine(programs, "ServiceRunner.ver")).Trim() == "2", "the new version");
                // Exactly one programs.OLD* folder must exist, so the replaced programs folder was
                // kept once and not duplicated.
                Assert.Single(Directory.GetDirectories(folder, "programs.OLD*"));
                Assert.Equal(cnf, File.ReadAllText(Path.Combine(programs, "ServiceRunner.cnf")));
                waitFor(() => File.Exists(Path.Combine(programs, "ServiceRunner.log")), "the restarted ServiceRunner");
                waitFor(() => File.ReadAllText(Path.Combine(folder, "AutoUpdater.log")).Contains("Writing to pipe 'start'"), "the restart's start");
                // The test treats the pipe file's disappearance as the restarted ServiceRunner
                // having read the "start" command.
                waitFor(() => !File.Exists(Path.Combine(folder, "AutoUpdater.pipe")), "the start to be read");

                new Pipe(Path.Combine(folder, "AutoUpdater.pipe")).write("kill");
                // The "kill" written to the pipe must end the AutoUpdater itself within 30
                // seconds.
                Assert.True(autoUpdater.WaitForExit(30000));
            }
            finally
            {
                stopAll(folder, standIn);
            }
        }

        // ends what a test left running in its folder
        static void stopAll(string folder)
        {
            // pkill -f matches full command lines, so every process launched with a path inside
            // this folder is ended.
            Process.Start("pkill", "-f \"" + folder + "\"").WaitForExit();
        }

        static void stopAll(string folder, Process standIn)
        {
            standIn.Kill();
            stopAll(folder);
        }

        // plays a program kept alive: runs until "kill" is written to the pipe it is given
        const string untilKilled = "while [ \"$(cat \"$1\" 2> /dev/null)\" != kill ]; do sleep 0.2; done\nrm -f \"$1\"\n";

        static void writeScript(string filename, string text)
        {
            // The shebang lets the file run as a shell script even under an .exe name, as
            // ConfigPatcher.exe below shows.
            File.WriteAllText(filename, "#!/bin/sh\n" + text);
            Process.Start("chmod", "+x \"" + filename + "\"").WaitForExit();
        }

        [Fact]
        public void AutoUpdaterKeepsItsProgramWhenTheReleaseIsNotNewer()
        {
            Process standIn;
            string folder = autoUpdaterWithRelease("1", 8094, out standIn);
            try
            {
                Process autoUpdater = startMono(folder, "AutoUpdater.exe", "");

                // Release "1" matches the current version, so the test waits for the log line of a
                // version check that found equal versions.
                waitFor(() => File.Exists(Path.Combine(folder, "AutoUpdater.log")) && File.ReadAllText(Path.Combine(folder, "AutoUpdater.log")).Contains("Update Version Check (Current,Latest): '1'  '1'"), "an update cycle");
                new Pipe(Path.Combine(folder, "AutoUpdater.pipe")).write("kill");
                Assert.True(autoUpdater.WaitForExit(30000));

                // A version check without a newer release must leave no backup folder and no
                // programsTemp folder behind.
                Assert.Empty(Directory.GetDirectories(folder, "programs.OLD*"));
                Assert.False(Directory.Exists(Path.Combine(folder, "programsTemp")));
            }
            finally
            {
                stopAll(folder, standIn);
            }
        }

        [Fact]
        public void ServiceRunnerRunsItsActionsRebuildsThemWhenItsCnfChangesPatchesAndStopsOnKill()
        {
            string folder = copyOf(built("FennoTro/ServiceRunner"));
            string pipe = Path.Combine(folder, "runner.pipe");
            // One action running heartbeat.sh every second; the test only waits for the
            // heartbeat.log it produces.
            File.WriteAllText(Path.Combine(folder, "ServiceRunner.cnf"), "Application.program1=Heartbeat\nHeartbeat.exec=heartbeat.sh\nHeartbeat.everyNSeconds=1\n");
            writeScript(Path.Combine(folder, "ConfigPatcher.exe"), "touch patched\n");

            Process runner = startMono(folder, "ServiceRunner.exe", "\"" + pipe + "\"");
            new Pipe(pipe).write("start");
            waitFor(() => File.Exists(Path.Combine(folder, "heartbeat.log")), "the heartbeat action");

            // Replacing Heartbeat with an action running ConfigPatcher.exe means "patched" can
            // only appear once the runner has reread its cnf and rebuilt its actions.
            File.WriteAllText(Path.Combine(folder, "ServiceRunner.cnf"), "Application.program1=Other\nOther.exec=ConfigPatcher.exe\nOther.everyNSeconds=1\n");
            waitFor(() => File.Exists(Path.Combine(folder, "patched")), "the rebuilt action");

            File.Delete(Path.Combine(folder, "ServiceRunner.cnf"));
            File.Delete(Path.Combine(folder, "patched"));
            // With the cnf deleted and the marker removed, the test counts the marker's return as
            // the work of the "patch" command.
            new Pipe(pipe).write("patch");
            waitFor(() => File.Exists(Path.Combine(folder, "patched")), "ConfigPatcher.exe");

            new Pipe(pipe).write("kill");
            Assert.True(runner.WaitForExit(30000));
        }

        [Fact]
        public void ServiceRunnerStopsItsKeptProgramBeforeRebuildingItsActionsAndEndsItOnKill()
        {
            string folder = copyOf(built("FennoTro/ServiceRunner"));
            string pipe = Path.Combine(folder, "runner.pipe");
            string cnf = Path.Combine(folder, "ServiceRunner.cnf");
            // the kept program notes its start and end
            writeScript(Path.Combine(folder, "keep.sh"), "echo $$ >> started\n" + untilKilled + "echo $$ >> ended\n");
            File.WriteAllText(cnf, "Application.program1=Keep\nKeep.exec=keep.sh\nKeep.keepRunning=1\n");
            // Counts a file's lines, or 0 while the file does not exist yet.
            Func<string, int> lines = name => File.Exists(Path.Combine(folder, name)) ? File.ReadAllLines(Path.Combine(folder, name)).Length : 0;
            try
            {
                Process runner = startMono(folder, "ServiceRunner.exe", "\"" + pipe + "\"");
                new Pipe(pipe).write("start");
                waitFor(() => lines("started") == 1, "the kept program");

                File.AppendAllText(cnf, "Application.program2=Heartbeat\nHeartbeat.exec=heartbeat.sh\nHeartbeat.everyNSeconds=1\n");
                waitFor(() => lines("started") == 2, "the kept program of the rebuilt actions");
                // When the rebuilt actions have started the kept program again, the first instance
                // must already have ended, giving one line in ended.
                Assert.Equal(1, lines("ended"));

                new Pipe(pipe).write("kill");
                Assert.True(runner.WaitForExit(30000));
                // Kill must also end the second instance before the runner exits.
                Assert.Equal(2, lines("ended"));
            }
            finally
            {
                stopAll(folder);
            }
        }

        [Fact]
        public void ServiceRunnerWithoutAPipeStartsAndStopsByTheConsoleKeys()
        {
            // script runs mono under a pseudo-terminal (-q quiet, -f flush, -e child's exit code,
            // -c command, typescript to /dev/null), so key presses can reach a program whose input
            // is redirected.
            ProcessStartInfo start = new ProcessStartInfo("script", "-qfec \"mono ServiceRunner.exe\" /dev/null");
            start.WorkingDirectory = copyOf(built("FennoTro/ServiceRunner"));
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            Process runner = Process.Start(start);

            Thread.Sleep(2000);
            runner.StandardInput.Write("s");
            runner.StandardInput.Flush();
            // After "s" the runner must still be running two seconds later; "k" must then end it
            // within 30 seconds.
            Assert.False(runner.WaitForExit(2000));

            runner.StandardInput.Write("k");
            runner.StandardInput.Flush();
            Assert.True(runner.WaitForExit(30000));
        }

        class DownloadingUpdate : Update
        {
            public DownloadingUpdate() : base(null) { }

            public bool download(string file, string md5)
            {
                // Exposes the protected downloadFile to the test, passing its first argument as
                // given.
                return downloadFile(2, file, md5);
            }
        }

        [Fact]
        public void UpdateWritesAFileIntoItsFolderInTheTempDirectoryAndRefusesABadMd5OrAPathOutside()
        {
            string release = newFolder();
            File.WriteAllText(Path.Combine(release, "program.ver"), "2\n");
            Directory.CreateDirectory(Path.Combine(release, "sub"));
            File.WriteAllText(Path.Combine(release, "sub", "program.ver"), "2\n");
            Process standIn = Servers.startHttpStandIn(8095, "\"" + release + "\"");
            // A unique temporary folder name keeps downloads of separate runs apart.
            string temp = "updateTemp" + Guid.NewGuid().ToString("N");
            Config.set("Application", "updateUrl", "http://127.0.0.1:8095/");
            Config.set("Application", "versionTempDirectory", temp);
            try
            {
                DownloadingUpdate update = new DownloadingUpdate();

                // A wrong MD5 must fail and leave no file in the temporary folder.
                Assert.False(update.download("program.ver", "0123456789abcdef0123456789abcdef"));
                Assert.False(File.Exists(Path.Combine(Config.path(), temp, "program.ver")));
                // A correct hash does not save a path that leaves the folder with "..": the
                // download fails and nothing is written next to it.
                Assert.False(update.download("../outside.ver", SyriRel.MD5.getMD5Hash("2\n")));
                Assert.False(File.Exists(Path.Combine(Config.path(), "outside.ver")));
                Assert.True(update.download("program.ver", SyriRel.MD5.getMD5Hash("2\n")));
                Assert.Equal("2\n", File.ReadAllText(Path.Combine(Config.path(), temp, "program.ver")));
                // Relative paths into subfolders are allowed and land in the matching subfolder of
                // the temporary folder.
                Assert.True(update.download("sub/program.ver", SyriRel.MD5.getMD5Hash("2\n")));
                Assert.Equal("2\n", File.ReadAllText(Path.Combine(Config.path(), temp, "sub", "program.ver")));
            }
            finally
            {
                standIn.Kill();
            }
        }

        class WatchedKeepAlive : KeepAliveAction
        {
            public WatchedKeepAlive() : base("keepalive.sh", "") { }

            /// <summary>
            /// Exposes the protected process field so the test can check which process is running.
            /// </summary>
            public Process launched { get { return process; } }
        }

        [Fact]
        public void KeepAliveRelaunchesItsProgramAndStopsItThroughItsPipe()
        {
            writeScript(Config.path() + "keepalive.sh", untilKilled);
            WatchedKeepAlive action = new WatchedKeepAlive();

            // The test waits just over ten seconds before each trigger.
            Thread.Sleep(10200);
            action.trigger();
            Process first = action.launched;
            Assert.False(first.HasExited);

            first.Kill();
            first.WaitForExit();
            Thread.Sleep(10200);
            action.trigger();
            // After the first process was killed, a trigger must launch a new Process that is
            // still running.
            Assert.NotSame(first, action.launched);
            Assert.False(action.launched.HasExited);

            action.stop();
            Assert.True(action.launched.HasExited);
            // stop must end the program by writing to its pipe, and the script then deletes
            // keepalive.sh.pipe.
            Assert.False(File.Exists("keepalive.sh.pipe"));
        }
    }
}
