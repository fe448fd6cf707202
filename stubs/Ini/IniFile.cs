// Stand-in for the Ini settings reader: the Windows original reads the file through kernel32,
// which Mono lacks, so this one reads the file itself.
using System;
using System.IO;

namespace Ini
{
    public class IniFile
    {
        private string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Returns the value of key in [Section], or an empty string when either is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = String.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    if (String.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }
    }
}
