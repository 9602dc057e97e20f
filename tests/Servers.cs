using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using SyriRel;

namespace Tests
{
    /// <summary>
    /// The servers that tests/services.sh starts, and the HTTP stand-in that tests start themselves
    /// </summary>
    static class Servers
    {
        public const string mariaDbDatabase = "parts_test";

        // points the Mysql settings at the MariaDB of tests/services.sh
        public static void useMariaDb()
        {
            Config.set("Mysql", "server", "127.0.0.1");
            Config.set("Mysql", "port", "3307");
            Config.set("Mysql", "username", "root");
            Config.set("Mysql", "password", "");
            Config.set("Mysql", "database", mariaDbDatabase);
        }

        // starts stubs/HttpStandIn with these arguments, its port first, and waits until it listens
        public static Process startHttpStandIn(int port, string arguments)
        {
            string folder = Path.GetDirectoryName(typeof(Servers).Assembly.Location);
            ProcessStartInfo start = new ProcessStartInfo("mono", "HttpStandIn.exe " + port + " " + arguments);
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            Process process = Process.Start(start);
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            process.Kill();
            throw new Exception("HttpStandIn did not start on port " + port);
        }
    }
}
