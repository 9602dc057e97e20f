// Stand-in for the HTTP servers that SyriRel.Network.post talks to and that can't be had here:
// the database relay of FennoTro.Database, the update server of FennoTro.Update, which serves
// the release in the folder named by the second argument, and the logging server of SyriRel.Debug,
// which appends each message to logging-server.log in the working directory. It listens on
// 127.0.0.1 only and reads the posted values as Network.post sends them, URL encoded.
//
//   mono HttpStandIn.exe <port> [release folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using DalleVo;
using SyriRel;

namespace HttpStandIn
{
    static class Program
    {
        static string release = null;

        static void Main(string[] args)
        {
            if (args.Length > 1) release = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer;
                try
                {
                    answer = answerAction(readValues(context.Request));
                    context.Response.StatusCode = 200;
                }
                catch (Exception e)
                {
                    answer = e.Message;
                    context.Response.StatusCode = 500;
                }
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        // the body is URL-encoded key=value pairs joined by '&', as sent
        static Dictionary<string, string> readValues(HttpListenerRequest request)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            foreach (string pair in body.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0) values[WebUtility.UrlDecode(pair.Substring(0, equals))] = WebUtility.UrlDecode(pair.Substring(equals + 1));
            }
            return values;
        }

        static string answerAction(Dictionary<string, string> values)
        {
            switch (values["action"])
            {
                case "select":
                    return JSON.encode(relayDatabase(values).select(values["query"]));
                case "insert":
                    return JSON.encode(relayDatabase(values).insert(values["query"]));
                case "update":
                    return JSON.encode(relayDatabase(values).update(values["query"]));
                case "delete":
                    return JSON.encode(relayDatabase(values).delete(values["query"]));
                case "getLatestVersion":
                    return File.ReadAllText(Directory.GetFiles(release, "*.ver")[0]).Trim();
                case "getVersionFiles":
                    return String.Join("", releaseFiles().Select(file => file + "|" + md5(File.ReadAllBytes(Path.Combine(release, file))) + "\n"));
                case "getVersionFile":
                    return gzipLessHeader(File.ReadAllBytes(Path.Combine(release, values["file"])));
                case "log":
                    File.AppendAllText("logging-server.log", values["level"] + "|" + values["type"] + "|" + values["message"] + "\n");
                    return "";
                default:
                    throw new Exception("Unknown action '" + values["action"] + "'");
            }
        }

        // the release's files, relative to its folder
        static IEnumerable<string> releaseFiles()
        {
            return Directory.GetFiles(release, "*", SearchOption.AllDirectories).Select(file => file.Substring(release.Length + 1));
        }

        static string md5(byte[] data)
        {
            return BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(data)).Replace("-", "").ToLower();
        }

        // the file's gzip bytes less their first 8, which Update.uncompressGZ puts back, as base64
        static string gzipLessHeader(byte[] data)
        {
            MemoryStream compressed = new MemoryStream();
            using (GZipStream zip = new GZipStream(compressed, CompressionMode.Compress)) zip.Write(data, 0, data.Length);
            return Convert.ToBase64String(compressed.ToArray().Skip(8).ToArray());
        }

        // the database named by the posted connection details
        static IDatabase relayDatabase(Dictionary<string, string> values)
        {
            if (values["type"] != "mysql") throw new Exception("Unknown database type '" + values["type"] + "'");
            return new MysqlDatabase(values["server"], UInt16.Parse(values["port"]), values["username"], values["password"], values["database"]);
        }
    }
}
