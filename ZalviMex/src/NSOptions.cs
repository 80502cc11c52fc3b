/*
 * Keeps string settings in memory, loaded from a key=value text file in the program's directory.
 * Init must run first: it fixes the file path and loads the file. The getters read only the
 * dictionary. Every set rewrites the whole file from the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ZalviMex
{
    /// <summary>
    /// Program settings kept as key=value lines in a file next to the program.
    /// </summary>
    public static class NSOptions
    {
        private static string fileName;
        /// <summary>
        /// Shared by every caller. Init clears it, so calling Init again rereads the file.
        /// </summary>
        private static Dictionary<string, string> values = new Dictionary<string, string>();

        public static void Init(string file)
        {
            string runDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            fileName = Path.Combine(runDir, file);
            values.Clear();
            if (File.Exists(fileName))
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    // The line is split at the first '=', so "a=b=c" gives key "a" and value
                    // "b=c". Lines with no '=', or that start with one, are skipped, and a
                    // repeated key keeps its last value.
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
        }

        public static string getStrValue(string key)
        {
            string value;
            if (values.TryGetValue(key, out value))
                return value;
            // A missing key gives "", which getIntValue turns into 0.
            return "";
        }

        public static void setStrValue(string key, string value)
        {
            values[key] = value;
            // File.CreateText empties the file, so it always holds exactly the current dictionary,
            // written in enumeration order.
            StreamWriter sw = File.CreateText(fileName);
            foreach (KeyValuePair<string, string> kv in values)
            {
                sw.WriteLine(kv.Key + "=" + kv.Value);
            }
            sw.Close();
        }

        public static int getIntValue(string key)
        {
            string value = getStrValue(key);
            if (value == "")
                return 0;
            // A stored value that is not an integer makes Convert.ToInt32 throw FormatException.
            return Convert.ToInt32(value);
        }

        public static void setIntValue(string key, int value)
        {
            setStrValue(key, value.ToString());
        }
    }
}
