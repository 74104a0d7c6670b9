// Stand-in for the Unity engine's PlayerPrefs, kept in a text file: a "key<TAB>kind value" line per key, each Set written through.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public static string path = "PlayerPrefs.prefs";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null)
                    return values;
                values = new Dictionary<string, string>();
                if (File.Exists(path))
                {
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var tab = line.IndexOf('\t');
                        if (tab > 0)
                            values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            var v = Get(key, 'i');
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void SetInt(string key, int value) => Set(key, "i" + value.ToString(CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s" + value);

        public static void Save()
        {
            var text = new StringBuilder();
            foreach (var pair in Values)
                text.Append(pair.Key).Append('\t').Append(pair.Value).Append('\n');
            File.WriteAllText(path, text.ToString());
        }

        // The next use reads the file again.
        internal static void Reload() => values = null;

        static string Get(string key, char kind)
        {
            string v;
            return Values.TryGetValue(key, out v) && v[0] == kind ? v.Substring(1) : null;
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Saving on every Set differs from Unity, which keeps changes in memory and writes
            // them only on Save or when the application quits.
            Save();
        }
    }
}
