// Stands in for the Unity engine: meshes, renderers, materials, colliders and raycasts against their triangles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only UInt32 is defined in this stub, so a new mesh's indexFormat starts at 0 with no named
    /// value; Unity also has UInt16, which is 0 and its default.
    /// </summary>
    public enum IndexFormat { UInt32 = 1 }
}

namespace UnityEngine
{
    /// <summary>
    /// Capsule, Plane and Quad are missing here, unlike Unity's PrimitiveType.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Cylinder = 2, Cube = 3 }

    public sealed class Mesh : Object
    {
        internal Vector3[] points = new Vector3[0];
        Vector3[] normalList = new Vector3[0];
        Vector2[] uvList = new Vector2[0];
        internal readonly List<int[]> parts = new List<int[]>();
        internal Bounds bounds;

        public IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get { return (Vector3[])points.Clone(); } set { points = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get { return (Vector3[])normalList.Clone(); } set { normalList = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvList.Clone(); } set { uvList = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return parts.SelectMany(p => p).ToArray(); } set { parts.Clear(); parts.Add((int[])value.Clone()); RecalculateBounds(); } }

        public int subMeshCount
        {
            get { return parts.Count; }
            set { while (parts.Count < value) parts.Add(new int[0]); if (parts.Count > value) parts.RemoveRange(value, parts.Count - value); }
        }

        public void SetVertices(List<Vector3> inVertices) { points = inVertices.ToArray(); RecalculateBounds(); }
        public void SetNormals(List<Vector3> inNormals) { normalList = inNormals.ToArray(); }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            // An index past the end grows subMeshCount in this stub; Unity instead reports an
            // error and leaves the mesh unchanged.
            if (submesh >= parts.Count) subMeshCount = submesh + 1;
            parts[submesh] = triangles.ToArray();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (points.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = points[0], max = points[0];
            foreach (var p in points) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex gets the area-weighted mean of the faces that use it.</summary>
        public void RecalculateNormals()
        {
            var sum = new Vector3[points.Length];
            foreach (var t in parts)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    var n = Vector3.Cross(points[t[i + 1]] - points[t[i]], points[t[i + 2]] - points[t[i]]);
                    sum[t[i]] += n; sum[t[i + 1]] += n; sum[t[i + 2]] += n;
                }
            normalList = sum.Select(n => n.normalized).ToArray();
        }

        // Unity's primitives, 1 unit across (the cylinder 2 high), faces wound clockwise seen from outside.
        internal static Mesh Primitive(PrimitiveType type)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            int Add(Vector3 p, Vector3 normal, float u, float w) { v.Add(p); n.Add(normal); uv.Add(new Vector2(u, w)); return v.Count - 1; }
            void Tri(int a, int b, int c)
            {
                bool flip = Vector3.Dot(Vector3.Cross(v[b] - v[a], v[c] - v[a]), n[a] + n[b] + n[c]) < 0f;
                t.Add(a); t.Add(flip ? c : b); t.Add(flip ? b : c);
            }
            void Quad(int a, int b, int c, int d) { Tri(a, b, c); Tri(a, c, d); }
            const int around = 24, rings = 16;
            if (type == PrimitiveType.Cube)
                foreach (var axis in new[] { Vector3.right, Vector3.up, Vector3.forward, -Vector3.right, -Vector3.up, -Vector3.forward })
                {
                    Vector3 u = new Vector3(axis.y, axis.z, axis.x), w = Vector3.Cross(axis, u);
                    int first = v.Count;
                    for (int k = 0; k < 4; k++)
                    {
                        float a = k == 1 || k == 2 ? 1f : -1f, b = k >= 2 ? 1f : -1f;
                        Add((axis + u * a + w * b) * 0.5f, axis, (a + 1f) / 2f, (b + 1f) / 2f);
                    }
                    Quad(first, first + 1, first + 2, first + 3);
                }
            else if (type == PrimitiveType.Sphere)
            {
                for (int i = 0; i <= rings; i++)
                    for (int j = 0; j <= around; j++)
                    {
                        float lat = Mathf.PI * i / rings, lon = 2f * Mathf.PI * j / around;
                        var p = new Vector3(Mathf.Sin(lat) * Mathf.Cos(lon), Mathf.Cos(lat), Mathf.Sin(lat) * Mathf.Sin(lon));
                        Add(p * 0.5f, p, (float)j / around, 1f - (float)i / rings);
                    }
                for (int i = 0; i < rings; i++)
                    for (int j = 0; j < around; j++) { int a = i * (around + 1) + j; Quad(a, a + 1, a + around + 2, a + around + 1); }
            }
            else
            {
                for (int j = 0; j <= around; j++)
                {
                    float lon = 2f * Mathf.PI * j / around;
                    var d = new Vector3(Mathf.Cos(lon), 0f, Mathf.Sin(lon));
                    Add(d * 0.5f - Vector3.up, d, (float)j / around, 0f);
                    Add(d * 0.5f + Vector3.up, d, (float)j / around, 1f);
                }
                for (int j = 0; j < around; j++) Quad(2 * j, 2 * j + 2, 2 * j + 3, 2 * j + 1);
                foreach (var cap in new[] { Vector3.up, -Vector3.up })
                {
                    int centre = Add(cap, cap, 0.5f, 0.5f);
                    for (int j = 0; j <= around; j++)
                    {
                        float lon = 2f * Mathf.PI * j / around;
                        Add(new Vector3(Mathf.Cos(lon) * 0.5f, cap.y, Mathf.Sin(lon) * 0.5f), cap, 0.5f + Mathf.Cos(lon) * 0.5f, 0.5f + Mathf.Sin(lon) * 0.5f);
                    }
                    for (int j = 0; j < around; j++) Tri(centre, centre + 1 + j, centre + 2 + j);
                }
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.SetVertices(v);
            mesh.SetNormals(n);
            mesh.uv = uv.ToArray();
            mesh.SetTriangles(t, 0);
            return mesh;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { if (materials.Length == 0) materials = new Material[1]; materials[0] = value; }
        }

        public Material[] sharedMaterials { get { return (Material[])materials.Clone(); } set { materials = (Material[])value.Clone(); } }

        /// <summary>The world-space box around what it draws.</summary>
        public Bounds bounds
        {
            get
            {
                var points = WorldPoints().ToList();
                if (points.Count == 0) return new Bounds(transform.position, Vector3.zero);
                var box = new Bounds(points[0], Vector3.zero);
                foreach (var p in points) box.Encapsulate(p);
                return box;
            }
        }

        internal virtual IEnumerable<Vector3> WorldPoints()
        {
            var mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh == null) yield break;
            var m = transform.localToWorldMatrix;
            Vector3 lo = mesh.bounds.min, hi = mesh.bounds.max;
            for (int i = 0; i < 8; i++) yield return m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public int positionCount { get { return positions.Length; } set { Array.Resize(ref positions, value); } }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public bool useWorldSpace { get; set; } = true;

        internal override IEnumerable<Vector3> WorldPoints() { return useWorldSpace ? positions : positions.Select(transform.TransformPoint); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        internal Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 2000;
        public float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0f; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public Vector4 GetVector(string name) { return vectors.TryGetValue(name, out var v) ? v : new Vector4(0f, 0f, 0f, 0f); }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
    }

    /// <summary>There are no shaders: a named placeholder.</summary>
    public sealed class Shader : Object
    {
        internal Shader() { }
        /// <summary>
        /// Always returns a new shader with the given name, whatever the name is; Unity returns
        /// null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public static class Resources
    {
        /// <summary>The art is missing: a blank object of the asked type, or null when there is no plain way to make one.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // Makes an object even when nothing exists at the path; Unity returns null for a path
            // with no asset.
            try { var blank = (T)Activator.CreateInstance(typeof(T), true); blank.name = Path.GetFileName(path); return blank; }
            catch (MissingMethodException) { return null; }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider collider { get; internal set; }
        internal float distance;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            // Only a MeshCollider can be hit in this stub, so box, sphere and other colliders
            // never report a hit, unlike in Unity.
            var mesh = (this as MeshCollider)?.sharedMesh;
            if (!enabled || mesh == null || !gameObject.activeInHierarchy) return false;
            var m = transform.localToWorldMatrix;
            var inv = m.inverse;
            Vector3 o = inv.MultiplyPoint3x4(ray.origin), d = inv.MultiplyVector(ray.direction);
            // Moller-Trumbore in the mesh's own space; t measures along the world ray too. Back faces are not hit.
            float length = ray.direction.magnitude, best = maxDistance / length;
            int[] part = null; int at = -1;
            var p = mesh.points;
            foreach (var t in mesh.parts)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = p[t[i]], e1 = p[t[i + 1]] - a, e2 = p[t[i + 2]] - a, h = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, h);
                    if (det <= 0f) continue;
                    Vector3 s = o - a, q = Vector3.Cross(s, e1);
                    float u = Vector3.Dot(s, h) / det, w = Vector3.Dot(d, q) / det, along = Vector3.Dot(e2, q) / det;
                    if (u < 0f || w < 0f || u + w > 1f || along < 0f || along >= best) continue;
                    best = along; part = t; at = i;
                }
            if (part == null) return false;
            Vector3 wa = m.MultiplyPoint3x4(p[part[at]]), wb = m.MultiplyPoint3x4(p[part[at + 1]]), wc = m.MultiplyPoint3x4(p[part[at + 2]]);
            var normal = Vector3.Cross(wb - wa, wc - wa).normalized;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * best, normal = m.determinant < 0f ? -normal : normal, collider = this, distance = best * length };
            return true;
        }
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override void Added() { sharedMesh = GetComponent<MeshFilter>()?.sharedMesh; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, ~(1 << 2)); }

        /// <summary>The nearest hit on an enabled collider of an active object whose layer is in the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool any = false;
            foreach (var go in PlayerLoop.scene)
                if ((layerMask & 1 << go.layer) != 0)
                    foreach (var c in go.components)
                        if (c is Collider collider && collider.Raycast(ray, out var hit, maxDistance)) { hitInfo = hit; maxDistance = hit.distance; any = true; }
            return any;
        }

        /// <summary>
        /// Empty here, because the stub's raycasts read transforms directly each call; in Unity it
        /// pushes pending transform changes to the physics engine.
        /// </summary>
        public static void SyncTransforms() { }
    }
}
