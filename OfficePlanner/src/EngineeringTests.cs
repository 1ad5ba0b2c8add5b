using System;
using System.Linq;
using OfficePlanner.Core;
using UnityEngine;

namespace OfficePlanner
{
    /// <summary>The engineering self-check (--run-engineering-tests) on a made hollow cube (edge 4 around a cavity of edge 2);
    /// throws on a failed check.</summary>
    static class EngineeringTests
    {
        public static void Run()
        {
            Vector3[] solid = Hollow();
            var geometry = Geometry(solid);
            geometry.RequireClosed();
            bool refused = false;
            try { Geometry(solid.Skip(3).ToArray()).RequireClosed(); } catch (InvalidOperationException) { refused = true; }
            Check(refused, "an open mesh is refused");
            var segments = geometry.Segments(new Vector3(-3, 0, 0), Vector3.right, 4.5f);
            Check(segments.Count == 2 && Near(segments[0].x, 1) && Near(segments[0].y, 2) && Near(segments[1].x, 4) && Near(segments[1].y, 4.5f), "segments");
            Check(Near(geometry.Thickness(new Vector3(2, 0, 0), Vector3.right), 1) && float.IsNaN(geometry.Thickness(new Vector3(3, 0, 0), -Vector3.right)), "thickness");
            Vector3[][] halves = geometry.Split(new Vector3(0.5f, 0, 0), Vector3.right);
            Geometry(halves[0]).RequireClosed();
            Geometry(halves[1]).RequireClosed();
            Check(Near(Volume(halves[0]), 34) && Near(Volume(halves[1]), 22), "split volumes");
            StlPoint[] read = StlReader.Read(EngineeringGeometry.Stl(solid));
            Check(read.Length == solid.Length && read.Select((p, i) => p.X == solid[i].x && p.Y == solid[i].y && p.Z == solid[i].z).All(same => same), "stl");
        }

        // A cube [low, high] with outward triangles; low > high mirrors it through its centre, turning the triangles inward.
        static Vector3[] Box(float low, float high)
        {
            int[] order = { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 3, 7, 6, 3, 6, 2, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5 };
            return order.Select(i => new Vector3(i % 4 == 1 || i % 4 == 2 ? high : low, i % 4 < 2 ? low : high, i < 4 ? low : high)).ToArray();
        }

        static Vector3[] Hollow() { return Box(-2, 2).Concat(Box(1, -1)).ToArray(); }
        static EngineeringGeometry Geometry(Vector3[] soup) { return new EngineeringGeometry(soup, Enumerable.Range(0, soup.Length).ToArray()); }
        static float Volume(Vector3[] soup) { return Enumerable.Range(0, soup.Length / 3).Sum(t => Vector3.Dot(soup[t * 3], Vector3.Cross(soup[t * 3 + 1], soup[t * 3 + 2]))) / 6; }
        static bool Near(float a, float b) { return Math.Abs(a - b) < 1e-4f; }
        static void Check(bool ok, string what) { if (!ok) throw new InvalidOperationException("Engineering self-check failed: " + what); }
    }
}
