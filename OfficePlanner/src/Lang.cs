using System;
using System.Collections.Generic;
using System.IO;

namespace OfficePlanner
{
    /// <summary>
    /// The language table. The client's own text is Russian (ru-RU); every other language ships as
    /// lang/&lt;code&gt;.txt embedded in OfficePlanner.dll, one "source&lt;TAB&gt;translation" a line
    /// ("\n" for a line break). lang/tips.txt holds the tooltips: "key&lt;TAB&gt;label&lt;TAB&gt;tip",
    /// the label empty for a key named from an icon ("icon.X"); the tip is source text that T translates.
    /// </summary>
    internal static class Lang
    {
        public static readonly string[] Codes = { "ru-RU", "en-US" };
        public static readonly string[] Names = { "Русский", "English" };
        public static string Code { get; private set; } = "ru-RU";
        public static string Name => Names[Array.IndexOf(Codes, Code)];
        public static bool RecordMissing;
        public static IEnumerable<string> Missing => missing;

        static Dictionary<string, string> table = new Dictionary<string, string>();
        static readonly List<string> missing = new List<string>();
        static readonly HashSet<string> kept = new HashSet<string>();
        static readonly Dictionary<string, string> tips = new Dictionary<string, string>(), tipKeys = new Dictionary<string, string>();

        static Lang()
        {
            foreach (string[] row in Read("tips") ?? new List<string[]>())
            {
                if (row.Length < 3) continue;
                tips[row[0]] = row[2];
                if (row[1].Length > 0) tipKeys[row[1]] = row[0];
            }
        }

        /// <summary>Switches to the language; false (and nothing changes) when no file ships for it.</summary>
        public static bool Use(string code)
        {
            List<string[]> rows = Array.IndexOf(Codes, code) < 0 ? null : Read(code);
            if (rows == null) return false;
            var next = new Dictionary<string, string>();
            foreach (string[] row in rows) next[row[0]] = row[1];
            table = next;
            Code = code;
            return true;
        }

        /// <summary>The text in the current language; the key itself when there is no entry.</summary>
        public static string T(string key)
        {
            if (string.IsNullOrEmpty(key) || kept.Contains(key)) return key;
            if (table.TryGetValue(key, out string text)) return text;
            if (RecordMissing && !missing.Contains(key)) missing.Add(key);
            return key;
        }

        /// <summary>Marks text that is not the client's own (names, comments): T gives it back as it is.</summary>
        public static string Keep(string text)
        {
            if (text != null) kept.Add(text);
            return text;
        }

        /// <summary>The tooltip of a key, null when it has none.</summary>
        public static string Tip(string key) => key != null && tips.TryGetValue(key, out string tip) ? tip : null;

        /// <summary>The tooltip key of a control's label, "" when it has none.</summary>
        public static string TipKey(string label) => label != null && tipKeys.TryGetValue(label.Trim(), out string key) ? key : "";

        static List<string[]> Read(string name)
        {
            using (Stream stream = typeof(Lang).Assembly.GetManifestResourceStream("lang/" + name + ".txt"))
            {
                if (stream == null) return null;
                var rows = new List<string[]>();
                using (var reader = new StreamReader(stream))
                    for (string line; (line = reader.ReadLine()) != null;)
                        if (line.IndexOf('\t') > 0) rows.Add(line.Replace("\\n", "\n").Split('\t'));
                return rows;
            }
        }
    }
}
