// Stand-in for MoneyWorks, the accounting program that MoneyWorksPackage reaches through COM,
// which can't be had here. Its tables are tab-separated files with a header row of field names in
// the MoneyWorks folder beside the program (<table>.tsv); an import map is known to MoneyWorks once
// it lies in "MoneyWorks Custom Plug-Ins/Import Maps" there, and each imported record is kept in
// <map>.imported beside the map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace MoneyWorksCOM
{
    public static class MWCOM
    {
        static string folder()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "MoneyWorks");
        }

        static string importMaps()
        {
            return Path.Combine(folder(), "MoneyWorks Custom Plug-Ins", "Import Maps");
        }

        // every row of the table, as its list of fields
        public static List<List<string>> export(string table)
        {
            return File.ReadAllLines(Path.Combine(folder(), table + ".tsv")).Skip(1)
                .Where(line => line != "")
                .Select(line => line.Split('\t').ToList())
                .ToList();
        }

        // the rows whose field equals the value of a search of the form: Field = "value"
        public static List<List<string>> export(string table, string search)
        {
            Match match = Regex.Match(search, "^\\s*(\\w+)\\s*=\\s*\"(.*)\"\\s*$");
            if (!match.Success) throw new ArgumentException("Cannot read the search '" + search + "'");

            List<string> fields = File.ReadLines(Path.Combine(folder(), table + ".tsv")).First().Split('\t').ToList();
            int field = fields.IndexOf(match.Groups[1].Value);
            if (field < 0) throw new ArgumentException("No field '" + match.Groups[1].Value + "' in " + table);

            return export(table).Where(row => row.Count > field && row[field] == match.Groups[2].Value).ToList();
        }

        // imports a tab-separated record through one of MoneyWorks's import maps
        public static void import(string record, string map)
        {
            string mapFile = Path.Combine(importMaps(), map + ".impo");
            if (!File.Exists(mapFile)) throw new Exception("MoneyWorks has no import map '" + map + "'");

            File.AppendAllText(Path.Combine(importMaps(), map + ".imported"), record + "\n");
        }
    }
}
