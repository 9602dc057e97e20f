/*
 * Appends text to a .log file in Config.path() named after the given name, opening and closing the
 * file on every write, and reads the file back as a list of lines.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SyriRel.Annotations;

using System.Linq;

namespace SyriRel
{
    public class Logger
    {
        protected string filename = null;

        public Logger(string filename)
        {
            // Config.path() is read once here, so later config changes do not move the file.
            this.filename = Config.path() + filename + ".log";
        }

        public void writeLine(string message)
        {
            this.write(message + Environment.NewLine);
        }

        public void write(string message)
        {
            StreamWriter sw = new StreamWriter(new FileStream(this.filename, FileMode.Append));
            sw.Write(message);
            sw.Close();
        }

        public List<string> read()
        {
            try
            {
                if (!File.Exists(filename))
                    return new List<string>();

                String[] lines = File.ReadAllLines(filename);
                return lines.ToList();
            }
            catch (Exception)
            {
                // A missing file gives an empty list but a read failure gives null, so callers
                // must handle both.
                return null;
            }
        }

    }
}
