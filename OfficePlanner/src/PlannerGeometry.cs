/*
 * Builds Unity meshes, materials and objects for the planner's 3D view. Stl turns decoded STL
 * points into an unindexed mesh whose every vertex belongs to one triangle, then gives it
 * crease-aware normals from SmoothNormals, falling back to Unity's normals for very large meshes.
 * Cup generates a half sphere of radius 0.5 whose pole is local +y, and CupRotation aims that axis
 * from inclination and anteversion inside a reference frame. Primitive and Surface make
 * collider-free primitives, each with its own material.
 */
using UnityEngine;
using OfficePlanner.Core;

namespace OfficePlanner
{
    public static class PlannerGeometry
    {
        /// <summary>
        /// The shader is loaded by resource name on every call, and each call creates a separate
        /// material instance.
        /// </summary>
        public static Material Surface(Color color)
        {
            var material = new Material(Resources.Load<Shader>(SR.D("", 213)));
            material.color = color;
            return material;
        }

        /// <summary>
        /// StlReader is expected to return three consecutive points per triangle; the identity
        /// index list and the division by 3 in SmoothNormals depend on that.
        /// </summary>
        public static Mesh Stl(byte[] bytes)
        {
            var points = StlReader.Read(bytes);
            var vertices = new Vector3[points.Length];
            var triangles = new int[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                vertices[i] = new Vector3((float)points[i].X, (float)points[i].Y, (float)points[i].Z);
                triangles[i] = i;
            }
            // 32-bit indices are needed because the vertex count equals the point count, which
            // passes 65535 after 21845 triangles.
            var mesh = new Mesh { name = SR.D("", 239), indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            // Very large meshes skip the crease-angle smoothing and use Unity's own normals.
            if (vertices.Length <= 6000000) mesh.normals = SmoothNormals(vertices, 60f);
            else mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // Smooth shading with a crease angle, independent of the triangulation: at each welded vertex, the
        // triangles whose normals lie within the angle of the vertex's own triangle are summed area-weighted;
        // sharper creases keep separate normals.
        static Vector3[] SmoothNormals(Vector3[] vertices, float angle)
        {
            // Points beyond a multiple of three form no triangle, so their normals stay zero.
            int count = vertices.Length / 3;
            var areas = new Vector3[count];
            var unit = new Vector3[count];
            for (int t = 0; t < count; t++)
            {
                var p = vertices[t * 3];
                // The cross product's length is twice the triangle's area, so summing these
                // unnormalised vectors weights each triangle by its area.
                areas[t] = Vector3.Cross(vertices[t * 3 + 1] - p, vertices[t * 3 + 2] - p);
                // Degenerate triangles get a zero unit normal; it scores a dot of 0 and so fails
                // the test against the 0.5 threshold, contributing nothing.
                unit[t] = areas[t].sqrMagnitude > 1e-20f ? areas[t].normalized : Vector3.zero;
            }
            // Vertices are welded on coordinates quantised to a thousandth of a unit. Integer keys avoid
            // per-vertex allocations, and triangles stay in insertion order so the sums round the same way.
            var welded = new System.Collections.Generic.Dictionary<Vector3Int, System.Collections.Generic.List<int>>(vertices.Length / 5 + 1);
            for (int i = 0; i < count * 3; i++)
            {
                var v = vertices[i];
                // For example, x values of 2.0004 and 1.9996 both give key 2000, so points about
                // half a thousandth apart or closer weld together.
                var key = new Vector3Int(Mathf.RoundToInt(v.x * 1000f), Mathf.RoundToInt(v.y * 1000f), Mathf.RoundToInt(v.z * 1000f));
                if (!welded.TryGetValue(key, out var list)) { list = new System.Collections.Generic.List<int>(6); welded[key] = list; }
                list.Add(i);
            }
            // 60 degrees gives cos 0.5, so only neighbours whose normals lie within 60 degrees of
            // this triangle's are blended.
            float cos = Mathf.Cos(angle * Mathf.Deg2Rad);
            var normals = new Vector3[vertices.Length];
            foreach (var group in welded.Values)
            {
                foreach (int i in group)
                {
                    var own = unit[i / 3];
                    var sum = Vector3.zero;
                    // The vertex's own triangle is in the group and scores dot 1, so a
                    // non-degenerate triangle always counts its own area.
                    foreach (int j in group)
                    {
                        if (Vector3.Dot(own, unit[j / 3]) >= cos) sum += areas[j / 3];
                    }
                    // A zero sum happens only for degenerate triangles, whose fallback is their
                    // own zero normal.
                    normals[i] = sum.sqrMagnitude > 1e-20f ? sum.normalized : own;
                }
            }
            return normals;
        }

        // Unity ships no half sphere.
        public static Mesh Cup()
        {
            // Gives 21 by 65, so 1365 vertices; the seam column j = 64 repeats the position of j =
            // 0, so the texture-free wrap closes without a gap.
            const int rings = 20, segments = 64;
            var vertices = new System.Collections.Generic.List<Vector3>();
            var triangles = new System.Collections.Generic.List<int>();
            var normals = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i <= rings; i++)
            {
                for (int j = 0; j <= segments; j++)
                {
                    float polar = i * Mathf.PI * 0.5f / rings;
                    float azimuth = j * Mathf.PI * 2f / segments;
                    // Polar 0 is the pole at y = 0.5 and polar 90 degrees is the rim on y = 0; the
                    // unit direction doubles as the outward normal.
                    var dir = new Vector3(Mathf.Sin(polar) * Mathf.Cos(azimuth), Mathf.Cos(polar), Mathf.Sin(polar) * Mathf.Sin(azimuth));
                    vertices.Add(dir * 0.5f);
                    normals.Add(dir);
                }
            }
            for (int i = 0; i < rings; i++)
            {
                for (int j = 0; j < segments; j++)
                {
                    int a = i * (segments + 1) + j, b = a + segments + 1;
                    // All vertices of ring 0 sit on the pole, so the first triangle of each quad
                    // there would be degenerate and is skipped.
                    if (i > 0) { triangles.Add(a); triangles.Add(a + 1); triangles.Add(b); }
                    triangles.Add(a + 1); triangles.Add(b + 1); triangles.Add(b);
                }
            }
            var mesh = new Mesh { name = SR.D("", 5) };
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        // Inclination and anteversion in degrees, applied within the reference frame.
        public static Quaternion CupRotation(PlanItem item, ReferenceFrame frame)
        {
            // Without the frame, the item's own Euler angles in degrees are used unchanged.
            if (!item.useFrame) return Quaternion.Euler(item.rotation);
            float inc = item.inclination * Mathf.Deg2Rad, ant = item.anteversion * Mathf.Deg2Rad;
            // The vector always has unit length; inclination 0 with anteversion 0 gives (0,1,0),
            // no tilt, and inclination 90 with anteversion 0 gives (1,0,0).
            var opening = new Vector3(Mathf.Sin(inc) * Mathf.Cos(ant), Mathf.Cos(inc) * Mathf.Cos(ant), Mathf.Sin(ant));
            // Maps local +y, the cup's pole, onto the opening direction, then turns the result
            // into the frame.
            return frame.Rotation * Quaternion.FromToRotation(Vector3.up, opening);
        }

        public static GameObject Primitive(PrimitiveType type, Transform parent, Color color)
        {
            var go = GameObject.CreatePrimitive(type);
            go.transform.SetParent(parent, false);
            var collider = go.GetComponent<Collider>();
            // Disabled at once because Destroy takes effect only at the end of the frame, which
            // keeps the object out of physics queries until then.
            if (collider != null) { collider.enabled = false; Object.Destroy(collider); }
            // Each primitive gets a freshly created material through sharedMaterial rather than
            // sharing one.
            go.GetComponent<Renderer>().sharedMaterial = Surface(color);
            return go;
        }
    }
}
