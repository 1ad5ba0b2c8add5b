using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace OfficePlanner.Core
{
    public struct StlPoint { public double X, Y, Z; }

    /// <summary>The corners of an STL file, three a triangle: binary (80-byte header, count, 50 bytes a triangle) or ASCII.</summary>
    public static class StlReader
    {
        public static StlPoint[] Read(byte[] bytes)
        {
            if (bytes.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(bytes, 80) == bytes.Length)
            {
                var points = new StlPoint[BitConverter.ToUInt32(bytes, 80) * 3];
                for (int i = 0; i < points.Length; i++)
                {
                    int at = 84 + i / 3 * 50 + 12 + i % 3 * 12;
                    points[i] = new StlPoint { X = BitConverter.ToSingle(bytes, at), Y = BitConverter.ToSingle(bytes, at + 4), Z = BitConverter.ToSingle(bytes, at + 8) };
                }
                return points;
            }
            // ASCII: "solid name facet normal ... outer loop vertex x y z ... endloop endfacet ... endsolid"
            var list = new List<StlPoint>();
            string[] words = Encoding.ASCII.GetString(bytes).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 3 < words.Length; i++)
                if (words[i] == "vertex")
                    list.Add(new StlPoint { X = Number(words[i + 1]), Y = Number(words[i + 2]), Z = Number(words[i + 3]) });
            return list.ToArray();
        }

        static double Number(string text) { return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture); }
    }
}
