using System;
using System.IO;
using SyriRel;
using Xunit;

namespace Tests
{
    public class SyriRelTests
    {
        static string temporaryFile(string contents)
        {
            string filename = Path.GetTempFileName();
            File.WriteAllText(filename, contents);
            return filename;
        }

        [Fact]
        public void ConfigReadsAFileAndReportsNoChangeOnASecondRead()
        {
            string filename = temporaryFile("# a comment\nShop.name = Corner Store\nShop.open=true\nShop.hours=9\n");

            Assert.True(Config.read(filename));
            Assert.Equal("Corner Store", Config.get("Shop", "name", ""));
            Assert.True(Config.get("Shop", "open", false));
            Assert.Equal(9, Config.get("Shop", "hours", 0));
            Assert.False(Config.read(filename));
        }

        [Fact]
        public void CronParseTriggersOnMatchingTimesOnly()
        {
            Cron cron = Cron.parse("30 9 * * 1-5");

            Assert.True(cron.isTriggered(new DateTime(2026, 12, 14, 9, 30, 0)));
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 13, 9, 30, 0)));
            Assert.False(cron.isTriggered(new DateTime(2026, 12, 14, 9, 31, 0)));
        }

        [Fact]
        public void PipeWriteIsReadBackByAnotherPipeOnTheSameFile()
        {
            string filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pipe");

            new Pipe(filename).write("kill");
            Pipe reader = new Pipe(filename);

            Assert.Equal("kill", reader.read());
            Assert.False(File.Exists(filename));
            Assert.Equal("x", reader.read());
        }
    }
}
