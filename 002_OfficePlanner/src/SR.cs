using OfficePlanner;
using System.Collections.Generic;
using System.Text;

namespace OfficePlanner
{
    // Encoded UI strings: `data` is base64 of UTF-8 bytes XORed with key+i.
    // Each decoded string is cached.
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
                byte[] b = System.Convert.FromBase64String(data);
                for (int i = 0; i < b.Length; i++)
                    b[i] = (byte)(b[i] ^ (byte)((key + i) & 0xFF));
                string s = Encoding.UTF8.GetString(b);
                Cache[ck] = s;
                return s;
            }
        }
    }
}
