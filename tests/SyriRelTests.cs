/*
 * Exercises the SyriRel helpers, one behaviour per test, mostly with temporary files, local ports
 * and services outside the process. Config is static, so a value one test sets is seen by the next
 * unless it is removed. The FTP test needs a server on port 2121 that serves from a folder under
 * /tmp. The Debug internet test starts HttpStandIn through Servers, and the network tests start
 * NetworkServer threads on ports 8097 and 8098. DebugTests saves each static Debug setting and the
 * console writer when it is built, and restores them in Dispose, since setup rewrites them through
 * Config.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using SyriRel;
using Xunit;
using Debug = SyriRel.Debug;

namespace Tests
{
    public class SyriRelTests
    {
        static string temporaryFile(string contents)
        {
            // GetTempFileName creates a unique empty file, which is then overwritten.
            string filename = Path.GetTempFileName();
            File.WriteAllText(filename, contents);
            return filename;
        }

        [Fact]
        public void ConfigReadsAFileAndReportsNoChangeOnASecondRead()
        {
            // Spaces around = are dropped, and the # line is a comment.
            string filename = temporaryFile("# a comment\nShop.name = Corner Store\nShop.open=true\nShop.hours=9\n");

            Assert.True(Config.read(filename));
            Assert.Equal("Corner Store", Config.get("Shop", "name", ""));
            Assert.True(Config.get("Shop", "open", false));
            // The type of the default chooses how the text is parsed: bool for open, int for
            // hours.
            Assert.Equal(9, Config.get("Shop", "hours", 0));
            // An unchanged file read again reports no change, and so does a missing file.
            Assert.False(Config.read(filename));
            Assert.False(Config.read(filename + ".missing"));
            // After the failed read, the same file counts as new again, and its values are still
            // there.
            Assert.True(Config.read(filename));
            Assert.Equal("Corner Store", Config.get("Shop", "name", ""));
        }

        [Fact]
        public void ConfigSkipsBadLinesAndCommentsAndWritesThemBackAsTheyWere()
        {
            // Rejected lines have no =, no dot, an empty domain or an empty key. An empty value is
            // kept, and of two equal keys the later one wins.
            string contents = "# comment\nno equals\nnodot=1\n.key=1\nDomain.=1\nDomain.empty=\nDomain.dup=1\nDomain.dup=2\n";
            string filename = temporaryFile(contents);

            Assert.True(Config.read(filename));
            Assert.Equal(new[] { "Domain" }, Config.getConfig().Keys.ToArray());
            // Keys keep the order in which they first appeared, and the duplicate appears once.
            Assert.Equal(new[] { "empty", "dup" }, Config.getDomain("Domain").Keys.ToArray());
            Assert.Equal("", Config.get("Domain", "empty", "default"));
            // A single dotted name works like a separate domain and key.
            Assert.Equal("2", Config.get("Domain.dup", ""));

            string written = Path.GetTempFileName();
            Config.write(written);
            // Writing reproduces the file as read, including the comment, the rejected lines and
            // both duplicate lines.
            Assert.Equal(contents, File.ReadAllText(written));
            // An unwritable path makes write return false instead of throwing.
            Assert.False(Config.write("/nowhere/missing.cnf"));
            // An instance that never read a file gives an empty domain.
            Assert.Empty(new ConfigInstance("unread").getDomain("Client"));
        }

        [Fact]
        public void ConfigFallsBackToTheParentFolderAndWritesWhatIsSetAndRemoved()
        {
            Config.read();
            string filename = Config.getFileNameWithoutExtension() + Config.extension;
            string programFolder = Path.GetDirectoryName(typeof(Config).Assembly.Location);
            // With no local file, the settings file is expected in the parent of the program's
            // folder.
            Assert.Equal(Path.GetDirectoryName(programFolder), Path.GetDirectoryName(Path.GetFullPath(filename)));
            File.WriteAllText(filename, "# settings\nShop.name=Corner\nShop.keep=1\nOrder.item1=apple\nOrder.item2=pear\nOrder.other=fig\n");
            string version = Path.Combine(Config.path(), "parts-test.ver");
            try
            {
                Assert.True(Config.read());
                Assert.Equal("Corner", Config.get("Shop", "name", ""));
                // Prefix matching returns only the item keys, without the prefix removed, and
                // leaves out other.
                Assert.Equal(new Dictionary<string, string> { { "item1", "apple" }, { "item2", "pear" } }, Config.getDomainKeysStartingWith("Order", "item"));

                Config.set("Shop", "name", "Kiosk");
                Config.set("Shop.open", "yes");
                Config.remove("Shop", "keep");
                Assert.True(Config.write());
                // The changed value is updated in its own line, the removed key's line is dropped,
                // and the new key goes at the end.
                Assert.Equal("# settings\nShop.name=Kiosk\nOrder.item1=apple\nOrder.item2=pear\nOrder.other=fig\nShop.open=yes\n", File.ReadAllText(filename));
                Assert.False(Config.has("Shop", "keep"));

                // Without a version file the version is 0, and writing the file changes it.
                Assert.Equal("0", Config.getVersion());
                File.WriteAllText(version, "3.5");
                Assert.Equal("3.5", Config.getVersion());
            }
            finally
            {
                File.Delete(filename);
                File.Delete(version);
            }
        }

        [Fact]
        public void CronParseTriggersOnMatchingTimesOnly()
        {
            // Minute 30, hour 9, weekdays 1 to 5: a Monday at 9:30 matches, while the Sunday
            // before it and 9:31 on the Monday do not.
            Cron cron = Cron.parse("30 9 * * 1-5");

            Assert.True(cron.isTriggered(new DateTime(2026, 12, 14, 9, 30, 0)));
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 13, 9, 30, 0)));
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 14, 9, 31, 0)));
        }

        [Fact]
        public void CronTriggersFiveFieldsOnceInEachMatchingMinuteAndSixFieldsInEachMatchingSecond()
        {
            Cron minutely = Cron.parse("* * * * *");
            Cron everySecond = Cron.parse("* * * * * *");

            Assert.True(minutely.isTriggered(new DateTime(2026, 12, 14, 9, 30, 20)));
            // A five-field expression fires once per matching minute: 9:30:20 fires, 9:30:21 in
            // the same minute does not, and 9:31:00 does.
            Assert.False(minutely.isTriggered(new DateTime(2026, 12, 14, 9, 30, 21)));
            Assert.True(minutely.isTriggered(new DateTime(2026, 12, 14, 9, 31, 0)));
            Assert.True(everySecond.isTriggered(new DateTime(2026, 12, 14, 9, 30, 20)));
            // With a sixth field for seconds, every matching second fires.
            Assert.True(everySecond.isTriggered(new DateTime(2026, 12, 14, 9, 30, 21)));
        }

        [Fact]
        public void CronReadsListsRangesIntervalsAndSecondsAndTriggersOnceASecond()
        {
            // Minutes 0 and 30, hours 0/6/12/18, days 1 and 6 (1–10 step 5), any month and
            // weekday, second 15.
            Cron cron = Cron.parse("0,30 */6 1-10/5 * * 15");
            DateTime match = new DateTime(2026, 12, 6, 12, 30, 15);

            Assert.True(cron.isTriggered(match));
            // The same second asked again does not fire twice.
            Assert.False(cron.isTriggered(match));
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 6, 12, 15, 15)));
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 6, 13, 0, 15)));
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 5, 12, 0, 15)));
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 11, 12, 0, 15)));
            // Every field matches except the second, 16, so it does not fire.
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 1, 18, 0, 16)));
            Assert.True(cron.isTriggered(new DateTime(2026, 12, 1, 18, 0, 15)));
            // Three fields are too few to parse, which gives null.
            Assert.Null(Cron.parse("* * *"));

            // steps of * count from the field's first day and month; 7 is Sunday as 0 is
            Cron oddMonths = Cron.parse("0 0 */10 */2 *");
            // Days 1/11/21/31 and months 1/3/…/11, so November 21 matches but December or the 20th
            // does not.
            Assert.True(oddMonths.isTriggered(new DateTime(2026, 11, 21, 0, 0, 0)));
            Assert.False(oddMonths.isTriggered(new DateTime(2026, 12, 21, 0, 0, 0)));
            Assert.False(oddMonths.isTriggered(new DateTime(2026, 11, 20, 0, 0, 0)));
            Assert.True(Cron.parse("0 0 * * 7").isTriggered(new DateTime(2026, 12, 13, 0, 0, 0)));
        }

        [Fact]
        public void PipeWriteIsReadBackByAnotherPipeOnTheSameFile()
        {
            // A unique name keeps this test clear of any other pipe file.
            string filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pipe");

            new Pipe(filename).write("kill");
            Pipe reader = new Pipe(filename);

            Assert.Equal("kill", reader.read());
            // Reading hands back the message and deletes the file.
            Assert.False(File.Exists(filename));
            // With the file gone, a read returns x.
            Assert.Equal("x", reader.read());
        }

        [Fact]
        public void FtpUploadsWithAndWithoutCompressionAndWritesTheManifest()
        {
            string root = "/tmp/parts-test-services/ftp/root/";
            // 200 lines of 13 bytes each give the 2600 bytes the manifest reports.
            string local = temporaryFile(string.Concat(Enumerable.Repeat("line of text\n", 200)));
            string manifest = Path.GetTempFileName();
            Config.set("FTP", "server", "127.0.0.1");
            Config.set("FTP", "port", "2121");
            Config.set("FTP", "username", "parts");
            Config.set("FTP", "password", "parts");

            Config.set("FTP", "useCompression", true);
            FTP compressing = new FTP();
            Assert.True(compressing.uploadFile("packed.txt", local));
            // The compressed copy made for the upload does not stay beside the source file.
            Assert.False(File.Exists(local + ".csgz"));
            Assert.Equal(File.ReadAllBytes(local), GZip.decompress(File.ReadAllBytes(root + "packed.txt.csgz")));
            compressing.writeManifest(manifest);
            // Each manifest line is name|uploaded size|compressed flag|original size, with the
            // compressed name ending in .csgz.
            Assert.Equal("packed.txt.csgz|" + new FileInfo(root + "packed.txt.csgz").Length + "|1|2600\n", File.ReadAllText(manifest));

            Config.set("FTP", "useCompression", false);
            FTP plain = new FTP();
            Assert.True(plain.uploadFile("plain.txt", local));
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(root + "plain.txt"));
            plain.writeManifest(manifest);
            // Uncompressed, both sizes are 2600 and the flag is 0.
            Assert.Equal("plain.txt|2600|0|2600\n", File.ReadAllText(manifest));

            // A missing local file makes the upload return false.
            Assert.False(plain.uploadFile("missing.txt", local + ".missing"));
        }

        [Fact]
        public void GZipCompressesBytesAndFilesThatDecompressBack()
        {
            byte[] raw = System.Text.Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("compress me ", 500)));
            byte[] packed = GZip.compress(raw);
            // The repeated text shrinks, and it decompresses to the same bytes.
            Assert.True(packed.Length < raw.Length);
            Assert.Equal(raw, GZip.decompress(packed));

            string input = Path.GetTempFileName(), packedFile = Path.GetTempFileName(), output = Path.GetTempFileName();
            File.WriteAllBytes(input, raw);
            // The file helpers round-trip through a second file to a third.
            GZip.compressFile(input, packedFile);
            GZip.decompressFile(packedFile, output);
            Assert.Equal(raw, File.ReadAllBytes(output));
        }

        [Fact]
        public void JsonEncodesAndDecodesRows()
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "name", "a \"b\"" } } };

            string json = JSON.encode(rows);

            // Inner quotes are escaped with a backslash.
            Assert.Equal("[{\"name\":\"a \\\"b\\\"\"}]", json);
            Assert.Equal("a \"b\"", JSON.decode<List<Dictionary<string, string>>>(json)[0]["name"]);
            // Decode also takes scalar types.
            Assert.Equal(42, JSON.decode<int>("42"));
        }

        [Fact]
        public void Md5OfTextBytesAndFilesAndNothingForAMissingFile()
        {
            // The lowercase hex MD5 digest of abc.
            string abc = "900150983cd24fb0d6963f7d28e17f72";

            Assert.Equal(abc, SyriRel.MD5.getMD5Hash("abc"));
            // 97, 98 and 99 are the ASCII bytes of abc.
            Assert.Equal(abc, SyriRel.MD5.getMD5Hash(new byte[] { 97, 98, 99 }));
            string file = temporaryFile("abc");
            // The file is held open for reading while it is hashed, so the hash must share read
            // access.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read)) Assert.Equal(abc, SyriRel.MD5.getMD5HashOfFile(file));
            // A missing file gives empty text rather than an exception.
            Assert.Equal("", SyriRel.MD5.getMD5HashOfFile("/nowhere/missing.file"));
        }

        [Fact]
        public void LoggerAppendsLinesBesideTheProgramAndReadsThemBack()
        {
            // The unique name guarantees that no earlier log exists, so the first read is empty.
            Logger logger = new Logger("parts-test-" + Guid.NewGuid().ToString("N"));
            Assert.Empty(logger.read());

            logger.writeLine("first");
            logger.write("second ");
            logger.writeLine("line");

            // write without a newline joins onto the next writeLine.
            Assert.Equal(new[] { "first", "second line" }, logger.read());
        }

        [Fact]
        public void TimeCodeTimesAStackAndNamedTimers()
        {
            // Unnamed timers nest: each stop ends the most recent start.
            TimeCode.start();
            TimeCode.start();
            Thread.Sleep(50);
            int inner = TimeCode.stop();
            Thread.Sleep(50);
            int outer = TimeCode.stop();
            Assert.InRange(inner, 45, 1000);
            // The outer timer spans both 50 ms sleeps, so it is at least 45 ms longer than the
            // inner one; the lower bounds allow for timer slack.
            Assert.InRange(outer, inner + 45, 2000);

            string name = Guid.NewGuid().ToString();
            // The first start of a name returns -1, and a later start returns the time since the
            // first.
            Assert.Equal(-1, TimeCode.start(name));
            Thread.Sleep(50);
            Assert.InRange(TimeCode.start(name), 45, 1000);
            Assert.InRange(TimeCode.stopReset(name), 0, 1000);
            Assert.InRange(TimeCode.stop(name), 0, 1000);
        }

        class WatchedServer : NetworkServer
        {
            /// <summary>
            /// Exposes whether the server thread is still alive, so the test can confirm that stop
            /// ended it.
            /// </summary>
            public bool running { get { return thread.IsAlive; } }
        }

        [Fact]
        public void NetworkServerHandsParametersToItsProcessorAndNetworkPostSendsTheClientSettings()
        {
            Config.set("Server", "port", 8097);
            // Network.post adds this Client setting to every post.
            Config.set("Client", "type", "tester");
            List<string> requests = new List<string>();
            WatchedServer server = new WatchedServer();
            // The processor echoes the method and both parameter sets, and records them for the
            // last check.
            server.requestProcessor = (string method, Uri url, Dictionary<string, string> getParams, Dictionary<string, string> postParams, ref StreamWriter response) =>
            {
                string request = method + " " + string.Join(",", getParams.Select(p => p.Key + "=" + p.Value)) + " " + string.Join(",", postParams.Select(p => p.Key + "=" + p.Value));
                requests.Add(request);
                response.Write(request);
            };
            server.startServerThread();
            // Gives the server thread time to start listening before the first request.
            Thread.Sleep(500);

            // The query string arrives as get parameters, and the caller's field comes before the
            // Client setting.
            Assert.Equal("POST a=1 b=2,Client.type=tester", Network.post("http://127.0.0.1:8097/?a=1", new Dictionary<string, string> { { "b", "2" } }));
            // A plain GET carries no post fields and no Client setting.
            Assert.Equal("GET c=3 ", new WebClient().DownloadString("http://127.0.0.1:8097/?c=3"));
            // Special characters in a value arrive decoded, so the post must encode them.
            Assert.Equal("POST  q=a&b c=d+é,Client.type=tester", Network.post("http://127.0.0.1:8097/", new Dictionary<string, string> { { "q", "a&b c=d+é" } }));

            server.stopServerThread();
            Assert.False(server.running);
            // The last request seen is a post to the bare root path, followed only by the Client
            // setting.
            Assert.Equal("POST  Client.type=tester", requests.Last());
        }

        [Fact]
        public void NetworkServerKeepsAnsweringAfterARepeatedKeyAFlagAndAFailingRequest()
        {
            Config.set("Server", "port", 8098);
            WatchedServer server = new WatchedServer();
            server.requestProcessor = (string method, Uri url, Dictionary<string, string> getParams, Dictionary<string, string> postParams, ref StreamWriter response) =>
            {
                if (getParams.ContainsKey("fail")) throw new Exception("failing request");
                response.Write(string.Join(",", getParams.Concat(postParams).Select(p => p.Key + "=" + p.Value)));
            };
            server.startServerThread();
            Thread.Sleep(500);
            try
            {
                // A repeated key keeps its later value.
                Assert.Equal("a=2", new WebClient().UploadString("http://127.0.0.1:8098/", "a=1&a=2"));
                // A key with no = is left out of the parameters.
                Assert.Equal("b=1", new WebClient().DownloadString("http://127.0.0.1:8098/?flag&b=1"));
                // A throwing processor produces an error response, which WebClient raises as
                // WebException.
                Assert.Throws<WebException>(() => new WebClient().DownloadString("http://127.0.0.1:8098/?fail=1"));
                // The server still answers after the failure.
                Assert.Equal("c=1", new WebClient().DownloadString("http://127.0.0.1:8098/?c=1"));
            }
            finally
            {
                server.stopServerThread();
            }
        }

        [Fact]
        public void MutexOwnsTheProgramAndASecondOwnerWritesTheMutexFile()
        {
            string name = "parts-test-" + Guid.NewGuid().ToString("N");
            SyriRel.Mutex first = new SyriRel.Mutex(name);
            // The first owner succeeds.
            Assert.True(first.singleProgramOwnershipCheck(true));

            // another owner, on a thread of its own
            Func<bool> anotherOwns = () =>
            {
                bool owns = false;
                // The check runs on another thread, so this owner is separate from the first.
                Thread other = new Thread(() => owns = new SyriRel.Mutex(name).singleProgramOwnershipCheck(true));
                other.Start();
                other.Join();
                return owns;
            };

            // While the first owner holds the name, another owner fails and writes the mutex file.
            Assert.False(anotherOwns());
            string mutexFile = Config.getFileNameWithoutExtension() + ".mutex";
            Assert.True(File.Exists(mutexFile));
            File.Delete(mutexFile);
            // After release, another owner can take ownership.
            first.release();

            Assert.True(anotherOwns());
        }

        [Fact]
        public void StorageFindExactListsFoldersOfExactlyTheNameWithoutFollowingLinks()
        {
            // The temporary directory exists as soon as it is handed out.
            string root = Storage.getTemporaryDirectory();
            Assert.True(Directory.Exists(root));
            foreach (string folder in new[] { "a/Plug-Ins/inner", "b/c/plug-ins", "d/MyPlug-Ins" }) Directory.CreateDirectory(Path.Combine(root, folder));
            // A file with the exact name must not be reported as a folder.
            File.WriteAllText(Path.Combine(root, "b/Plug-Ins"), "a file");
            // A link to folder a must not be followed, or a's folder would be listed a second
            // time.
            Process.Start("ln", "-s \"" + Path.Combine(root, "a") + "\" \"" + Path.Combine(root, "link") + "\"").WaitForExit();

            List<string> found = Storage.findExact(root, "plug-ins\\");
            found.Sort(StringComparer.Ordinal);

            // Only exact names match, in either case, so MyPlug-Ins is not listed; paths are
            // joined with backslashes.
            Assert.Equal(new[] { root + "\\a\\Plug-Ins", root + "\\b\\c\\plug-ins" }, found);
            Assert.Contains("/", Storage.getDriveList());
            // Setting access on this folder is expected to return false.
            Assert.False(Storage.setEveryoneAccess(root));
        }
    }

    public class DebugTests : IDisposable
    {
        /// <summary>
        /// These are captured when the instance is built, before any test changes them, and put
        /// back by Dispose.
        /// </summary>
        int errorLevel = Debug.errorLevel, debugStream = Debug.debugStream;
        bool showLogTimestamp = Debug.showLogTimestamp, showErrorLevel = Debug.showErrorLevel, showErrorType = Debug.showErrorType;
        string timestampFormat = Debug.timestampFormat;
        TextWriter console = Console.Out;

        public void Dispose()
        {
            Debug.errorLevel = errorLevel;
            Debug.debugStream = debugStream;
            Debug.showLogTimestamp = showLogTimestamp;
            Debug.showErrorLevel = showErrorLevel;
            Debug.showErrorType = showErrorType;
            Debug.timestampFormat = timestampFormat;
            Config.remove("Debug", "alwaysLogModifyQueries");
            Console.SetOut(console);
        }

        static void setup(int errorLevel, int stream, bool prefixes)
        {
            Config.set("Debug", "errorLevel", errorLevel);
            Config.set("Debug", "stream", stream);
            Config.set("Debug", "showErrorLevels", prefixes);
            Config.set("Debug", "showLogTimestamp", prefixes);
            Config.set("Debug", "errorType", prefixes);
            Config.set("Debug", "timestampFormat", "yyyy");
            // Debug.setup reads the values just set, and clearing the memory log leaves only this
            // test's output.
            Debug.setup();
            Debug.clearMemoryLog();
        }

        [Fact]
        public void DebugWritesTheLevelsOfItsMaskWithTheirPrefixesToTheConsoleFileAndMemory()
        {
            StringWriter console = new StringWriter();
            Console.SetOut(console);
            string logFile = Config.path() + Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location) + ".log";
            File.Delete(logFile);
            // The mask lets through Warning and Error only, to the console, the file and memory,
            // with every prefix shown.
            setup((int)(ErrorLevel.Warning | ErrorLevel.Error), (int)(DebugStream.Console | DebugStream.File | DebugStream.Memory), true);

            // Notice is outside the mask, so nothing is written.
            Debug.writeLine("hidden", ErrorLevel.Notice);
            Debug.writeLine("shown", ErrorLevel.Warning, ErrorType.Network);
            // A second setup drops the prefixes and clears memory, so memory holds only bare.
            setup((int)ErrorLevel.Error, (int)(DebugStream.Console | DebugStream.File | DebugStream.Memory), false);
            Debug.write("bare", ErrorLevel.Error);

            // The yyyy timestamp format gives the year, then the level, the type and the message;
            // writeLine adds the newline before bare.
            string logged = DateTime.Now.Year + " Warning : Network : shown" + Environment.NewLine + "bare";
            Assert.Equal(logged, console.ToString());
            Assert.Equal(logged, File.ReadAllText(logFile));
            Assert.Equal("bare", Debug.getMemoryLog());
        }

        [Fact]
        public void DebugAlwaysLogsModifyQueriesUnlessTurnedOff()
        {
            setup((int)ErrorLevel.Error, (int)DebugStream.Memory, false);

            // ModifyQuery is logged even though the mask allows only Error.
            Debug.write("UPDATE a", ErrorLevel.ModifyQuery);
            Config.set("Debug", "alwaysLogModifyQueries", false);
            // With alwaysLogModifyQueries off, the mask applies and the query is dropped.
            Debug.write("UPDATE b", ErrorLevel.ModifyQuery);

            Assert.Equal("UPDATE a", Debug.getMemoryLog());
        }

        [Fact]
        public void DebugInternetStreamPostsToTheLoggingServer()
        {
            // The server writes what it receives to this file in the current directory, so any old
            // copy is deleted first.
            File.Delete("logging-server.log");
            Process loggingServer = Servers.startHttpStandIn(8096, "");
            Config.set("Debug", "loggingServer", "http://127.0.0.1:8096/");
            setup((int)ErrorLevel.Error, (int)DebugStream.Internet, false);
            try
            {
                Debug.write("over the net", ErrorLevel.Error, ErrorType.Network);
            }
            finally
            {
                loggingServer.Kill();
            }

            // The post carries the level, the type and the message, separated by |.
            Assert.Equal("Error|Network|over the net\n", File.ReadAllText("logging-server.log"));

            // with the server gone the failed post is logged, not posted again and again
            loggingServer.WaitForExit();
            // Writing must not throw when the logging server is down.
            Debug.write("unheard", ErrorLevel.Error, ErrorType.Network);
        }
    }
}
