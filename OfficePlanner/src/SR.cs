using OfficePlanner;
using System.Collections.Generic;
using System.Text;

namespace OfficePlanner
{
    // Encoded UI strings: `data` is base64 of UTF-8 bytes XORed with key+i.
    // Each decoded string is cached; text that is not base64 is given back as it is.
    internal static class SR
    {
        static readonly Dictionary<string, string> Cache = new Dictionary<string, string>();

        internal static string D(string data, int key)
        {
            string ck = key.ToString() + ":" + data;
            lock (Cache)
            {
                if (Cache.TryGetValue(ck, out string hit))
                    return hit;
                byte[] b;
                try { b = System.Convert.FromBase64String(data); }
                catch (System.FormatException) { return Cache[ck] = data; }
                for (int i = 0; i < b.Length; i++)
                    b[i] = (byte)(b[i] ^ (byte)((key + i) & 0xFF));
                string s = Encoding.UTF8.GetString(b);
                Cache[ck] = s;
                return s;
            }
        }

        // Picks the Russian or the English text by the language in use.
        internal static string D(string russian, string english)
        {
            return Lang.Code.StartsWith("ru") ? russian : english;
        }

        // A keyed text of the language table.
        internal static string T(string key)
        {
            return Lang.T(key);
        }
    }
}
