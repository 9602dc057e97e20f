// Stand-in for the SOAP web service behind PCSoap, which can't be had here. It keeps each client's
// configuration in PartscheckSoap.tsv beside the program: a header row, then one row a client
// hash with its ConfigPath (the data source of its QuotePlus database).
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PartscheckSoap
{
    public static class PCSoap
    {
        // the configuration kept for this client hash
        public static PartscheckService.ConfigData getConfig(string clientHash)
        {
            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "PartscheckSoap.tsv");
            string[] row = File.ReadAllLines(file).Skip(1).Select(line => line.Split('\t')).FirstOrDefault(fields => fields[0] == clientHash);
            if (row == null) throw new Exception("Unknown client hash '" + clientHash + "'");

            PartscheckService.ConfigData config = new PartscheckService.ConfigData();
            config.ConfigPath = row[1];
            return config;
        }
    }
}

namespace PartscheckSoap
{
    // the web service's proxy, holding the data it answers
    public class PartscheckService
    {
        public class ConfigData
        {
            public string ConfigPath;
        }
    }
}
