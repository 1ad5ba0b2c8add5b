using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace OfficePlanner
{
    /// <summary>
    /// The engineer's geometry on a closed triangle mesh in world coordinates: closedness, cutting in two, the stretches of a
    /// line inside the solid, wall thickness, binary STL. Plain arithmetic only: it runs on a worker thread.
    /// </summary>
    class EngineeringGeometry
    {
        struct Node { public Vector3 min, max; public int start, count, right; }
        struct Pt { public double x, y; public Vector3 p; }

        readonly Vector3[] corners; // three a triangle
        readonly int[] ids;         // the welded vertex of each corner: STL soups repeat coincident vertices
        readonly int[] order;       // the triangles in tree order
        readonly List<Node> nodes = new List<Node>();
        readonly float eps;

        public EngineeringGeometry(Vector3[] vertices, int[] triangles)
        {
            corners = new Vector3[triangles.Length];
            ids = new int[triangles.Length];
            var weld = new Dictionary<(float, float, float), int>();
            float size = 1;
            for (int i = 0; i < triangles.Length; i++)
            {
                Vector3 v = corners[i] = vertices[triangles[i]];
                if (!weld.TryGetValue((v.x + 0f, v.y + 0f, v.z + 0f), out ids[i])) weld[(v.x + 0f, v.y + 0f, v.z + 0f)] = ids[i] = weld.Count; // + 0f: -0 welds with 0
                size = Math.Max(size, Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z))));
            }
            eps = size * 1e-5f;
            order = Enumerable.Range(0, triangles.Length / 3).ToArray();
            if (order.Length > 0) Build(0, order.Length, new float[order.Length]);
        }

        // A bounding box tree over the triangles: halves at the median centroid along the longest side, up to 4 triangles a leaf.
        void Build(int start, int count, float[] keys)
        {
            var node = new Node { min = corners[order[start] * 3], max = corners[order[start] * 3], start = start, count = count };
            for (int i = start * 3; i < (start + count) * 3; i++)
            {
                node.min = Vector3.Min(node.min, corners[order[i / 3] * 3 + i % 3]);
                node.max = Vector3.Max(node.max, corners[order[i / 3] * 3 + i % 3]);
            }
            int at = nodes.Count;
            nodes.Add(node);
            if (count <= 4) return;
            Vector3 extent = node.max - node.min;
            int axis = extent.x > extent.y && extent.x > extent.z ? 0 : extent.y > extent.z ? 1 : 2;
            for (int i = start; i < start + count; i++) keys[i] = corners[order[i] * 3][axis] + corners[order[i] * 3 + 1][axis] + corners[order[i] * 3 + 2][axis];
            Array.Sort(keys, order, start, count);
            Build(start, count / 2, keys);
            node.count = 0;
            node.right = nodes.Count;
            nodes[at] = node;
            Build(start + count / 2, count - count / 2, keys);
        }

        public void RequireClosed()
        {
            var edges = new Dictionary<(int, int), int>();
            for (int i = 0; i < ids.Length; i++)
            {
                int a = ids[i], b = ids[i % 3 == 2 ? i - 2 : i + 1], n;
                edges.TryGetValue((Math.Min(a, b), Math.Max(a, b)), out n);
                edges[(Math.Min(a, b), Math.Max(a, b))] = n + 1;
            }
            if (edges.Values.Any(n => n != 2)) throw new InvalidOperationException("The model is not a closed surface: an edge is not shared by exactly two triangles.");
        }

        // The crossings of the line p + t d with the surface, sorted. Crossings within eps that meet the surface from the same
        // side (a shared edge or vertex) count once, so inside and outside alternate.
        List<float> Hits(Vector3 p, Vector3 d)
        {
            var hits = new List<KeyValuePair<float, bool>>();
            var stack = new Stack<int>();
            if (nodes.Count > 0) stack.Push(0);
            while (stack.Count > 0)
            {
                int index = stack.Pop();
                Node node = nodes[index];
                float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
                for (int k = 0; k < 3; k++)
                {
                    float lo = node.min[k] - eps - p[k], hi = node.max[k] + eps - p[k];
                    if (d[k] == 0) { if (lo > 0 || hi < 0) t0 = float.PositiveInfinity; continue; }
                    t0 = Math.Max(t0, Math.Min(lo / d[k], hi / d[k]));
                    t1 = Math.Min(t1, Math.Max(lo / d[k], hi / d[k]));
                }
                if (t0 > t1) continue;
                if (node.count == 0) { stack.Push(index + 1); stack.Push(node.right); continue; }
                for (int i = node.start; i < node.start + node.count; i++)
                {
                    Vector3 a = corners[order[i] * 3], e1 = corners[order[i] * 3 + 1] - a, e2 = corners[order[i] * 3 + 2] - a;
                    Vector3 h = Vector3.Cross(d, e2), s = p - a, q = Vector3.Cross(s, e1);
                    float det = Vector3.Dot(e1, h), u = Vector3.Dot(s, h) / det, v = Vector3.Dot(d, q) / det;
                    if (det != 0 && u >= -1e-6f && v >= -1e-6f && u + v <= 1 + 1e-6f) hits.Add(new KeyValuePair<float, bool>(Vector3.Dot(e2, q) / det, det > 0));
                }
            }
            hits.Sort((a, b) => a.Key.CompareTo(b.Key));
            var kept = new List<KeyValuePair<float, bool>>();
            foreach (var hit in hits)
                if (!kept.Any(k => hit.Key - k.Key <= eps && k.Value == hit.Value)) kept.Add(hit);
            return kept.ConvertAll(k => k.Key);
        }

        /// <summary>The stretches (start, end) of point + t direction inside the solid, with t within [0, length].</summary>
        public List<Vector2> Segments(Vector3 point, Vector3 direction, float length)
        {
            List<float> hits = Hits(point, direction);
            var segments = new List<Vector2>();
            for (int i = 0; i + 1 < hits.Count; i += 2)
                if (Math.Min(hits[i + 1], length) > Math.Max(hits[i], 0)) segments.Add(new Vector2(Math.Max(hits[i], 0), Math.Min(hits[i + 1], length)));
            return segments;
        }

        /// <summary>The wall thickness at a surface point whose outward normal is direction: the distance inward to the next
        /// surface; NaN when the ray meets none.</summary>
        public float Thickness(Vector3 point, Vector3 direction)
        {
            foreach (float t in Hits(point, -direction)) if (t > eps) return t;
            return float.NaN;
        }

        /// <summary>The two closed halves behind and in front of the plane, as triangle soups: the cut triangles, and the section
        /// polygons as caps.</summary>
        public Vector3[][] Split(Vector3 point, Vector3 normal)
        {
            var halves = new[] { new List<Vector3>(), new List<Vector3>() };
            var cuts = new Dictionary<(int, int), Vector3>(); // on the edge between two welded vertices
            var next = new Dictionary<(int, int), (int, int)>();   // the section edges, turning as the cap of the half behind
            Func<int, double> side = c => (double)normal.x * (corners[c].x - point.x) + (double)normal.y * (corners[c].y - point.y) + (double)normal.z * (corners[c].z - point.z);
            Func<int, int, (int, int)> cut = (a, b) =>
            {
                if (ids[a] > ids[b]) { int t = a; a = b; b = t; }
                var key = (ids[a], ids[b]);
                if (!cuts.ContainsKey(key)) cuts[key] = corners[a] + (corners[b] - corners[a]) * (float)(side(a) / (side(a) - side(b)));
                return key;
            };
            for (int i = 0; i < corners.Length; i += 3)
            {
                int front = 0, lone = 0;
                for (int k = 0; k < 3; k++) if (side(i + k) >= 0) front++;
                if (front % 3 == 0) { halves[front / 3].AddRange(new[] { corners[i], corners[i + 1], corners[i + 2] }); continue; }
                for (int k = 0; k < 3; k++) if (side(i + k) >= 0 == (front == 1)) lone = k;
                int l = i + lone, m = i + (lone + 1) % 3, n = i + (lone + 2) % 3, s = front == 1 ? 1 : 0;
                var p = cut(l, m);
                var q = cut(l, n);
                Add(halves[s], corners[l], cuts[p], cuts[q]);
                Add(halves[1 - s], cuts[p], corners[m], corners[n]);
                Add(halves[1 - s], cuts[p], corners[n], cuts[q]);
                if (s == 0) next[q] = p; else next[p] = q;
            }
            Vector3 u = Vector3.Cross(normal, Math.Abs(normal.normalized.x) < 0.9f ? Vector3.right : Vector3.up).normalized, w = Vector3.Cross(normal.normalized, u);
            var loops = new List<List<Pt>>();
            while (next.Count > 0)
            {
                var loop = new List<Pt>();
                for (var k = next.Keys.First(); next.TryGetValue(k, out var n); k = n)
                {
                    next.Remove(k);
                    loop.Add(new Pt { p = cuts[k], x = Vector3.Dot(cuts[k] - point, u), y = Vector3.Dot(cuts[k] - point, w) });
                }
                if (loop.Count > 2) loops.Add(loop);
            }
            List<Vector3> cap = Cap(loops);
            for (int i = 0; i < cap.Count; i += 3)
            {
                Add(halves[0], cap[i], cap[i + 1], cap[i + 2]);
                Add(halves[1], cap[i], cap[i + 2], cap[i + 1]);
            }
            return new[] { halves[0].ToArray(), halves[1].ToArray() };
        }

        // A triangle whose corners coincide is left out: its edges cancel, so the half stays closed.
        static void Add(List<Vector3> half, Vector3 a, Vector3 b, Vector3 c)
        {
            if (!a.Equals(b) && !b.Equals(c) && !c.Equals(a)) half.AddRange(new[] { a, b, c });
        }

        static double Turn(Pt a, Pt b, Pt c) { return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x); }
        static double Area(List<Pt> loop) { return Enumerable.Range(0, loop.Count).Sum(i => Turn(loop[0], loop[i], loop[(i + 1) % loop.Count])); }

        // Triangulates the section loops (boundaries and holes in one plane) by ear clipping, after joining each hole to the
        // smallest boundary around it at the nearest vertex it sees. The triangles turn as the loops do.
        static List<Vector3> Cap(List<List<Pt>> loops)
        {
            var result = new List<Vector3>();
            if (loops.Count == 0) return result;
            loops.Sort((a, b) => Math.Abs(Area(b)).CompareTo(Math.Abs(Area(a))));
            double turn = Math.Sign(Area(loops[0])); // the largest loop is a boundary
            var outers = loops.FindAll(l => Area(l) * turn > 0);
            var holes = loops.FindAll(l => Area(l) * turn <= 0).OrderByDescending(l => l.Max(p => p.x)).ToList();
            foreach (var hole in holes)
            {
                double right = hole.Max(p => p.x);
                int m = hole.FindIndex(p => p.x == right);
                Pt h = hole[m];
                int o = outers.FindLastIndex(l => Inside(l, h));
                if (o < 0) continue;
                var outer = outers[o];
                int best = Enumerable.Range(0, outer.Count).OrderBy(i => (outer[i].x - h.x) * (outer[i].x - h.x) + (outer[i].y - h.y) * (outer[i].y - h.y))
                    .FirstOrDefault(i => outers.Concat(holes).All(l => Enumerable.Range(0, l.Count).All(k => !Crosses(h, outer[i], l[k], l[(k + 1) % l.Count]))));
                var merged = outer.GetRange(0, best + 1);
                for (int k = 0; k <= hole.Count; k++) merged.Add(hole[(m + k) % hole.Count]);
                merged.AddRange(outer.GetRange(best, outer.Count - best));
                outers[o] = merged;
            }
            foreach (var outer in outers)
            {
                var poly = new List<Pt>(outer);
                for (int i = 0, miss = 0; poly.Count > 2; i %= poly.Count)
                {
                    int n = poly.Count;
                    Pt a = poly[(i + n - 1) % n], b = poly[i], c = poly[(i + 1) % n];
                    bool ear = Turn(a, b, c) * turn > 0 && !poly.Any(p => !p.p.Equals(a.p) && !p.p.Equals(b.p) && !p.p.Equals(c.p)
                        && Turn(a, b, p) * turn >= 0 && Turn(b, c, p) * turn >= 0 && Turn(c, a, p) * turn >= 0);
                    if (ear || miss > n) { result.AddRange(new[] { a.p, b.p, c.p }); poly.RemoveAt(i); miss = 0; }
                    else { i++; miss++; }
                }
            }
            return result;
        }

        static bool Inside(List<Pt> loop, Pt p)
        {
            bool inside = false;
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
                if ((loop[i].y > p.y) != (loop[j].y > p.y) && p.x < loop[j].x + (p.y - loop[j].y) * (loop[i].x - loop[j].x) / (loop[i].y - loop[j].y)) inside = !inside;
            return inside;
        }

        // Whether segment ab crosses segment cd at a point inside both; segments that share an end do not cross.
        static bool Crosses(Pt a, Pt b, Pt c, Pt d)
        {
            if (a.p.Equals(c.p) || a.p.Equals(d.p) || b.p.Equals(c.p) || b.p.Equals(d.p)) return false;
            return Turn(a, b, c) * Turn(a, b, d) < 0 && Turn(c, d, a) * Turn(c, d, b) < 0;
        }

        /// <summary>Binary STL of a triangle soup: 80-byte header, triangle count, then normal, three corners and a 0 attribute.</summary>
        public static byte[] Stl(Vector3[] soup)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(new byte[80]);
            writer.Write((uint)(soup.Length / 3));
            for (int i = 0; i + 2 < soup.Length; i += 3)
            {
                foreach (Vector3 v in new[] { Vector3.Cross(soup[i + 1] - soup[i], soup[i + 2] - soup[i]).normalized, soup[i], soup[i + 1], soup[i + 2] })
                { writer.Write(v.x); writer.Write(v.y); writer.Write(v.z); }
                writer.Write((ushort)0);
            }
            return stream.ToArray();
        }
    }
}
