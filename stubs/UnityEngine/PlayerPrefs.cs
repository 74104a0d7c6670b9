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
                            values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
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
                text.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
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
            Save();
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var text = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    c = s[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                text.Append(c);
            }
            return text.ToString();
        }
    }
}
