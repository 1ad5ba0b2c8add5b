using UnityEngine;

namespace OfficePlanner
{
    // A section plane taken from a plan item: the item's up is the normal, its right (u) and
    // forward (v) are the picture's right and up, in world mm from the item's position.
    public class CtPlane
    {
        public Vector3 origin, normal, u, v;

        public CtPlane(PlanItem item)
        {
            Quaternion rotation = Quaternion.Euler(item.rotation);
            origin = item.position;
            normal = rotation * Vector3.up;
            u = rotation * Vector3.right;
            v = rotation * Vector3.forward;
        }

        public Vector2 Project(Vector3 world)
        {
            Vector3 d = world - origin;
            return new Vector2(Vector3.Dot(d, u), Vector3.Dot(d, v));
        }

        public Vector3 World(Vector2 p) => origin + u * p.x + v * p.y;

        // Steps the item along its own normal.
        public static void Move(PlanItem item, float mm) => item.position += Quaternion.Euler(item.rotation) * Vector3.up * mm;
    }

    // A mesh baked on the main thread for a render job: local vertices and their world matrix.
    public class CtMesh
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Matrix4x4 world;
        public Color color;
        public bool contour, projection;
        public int objectId;
    }

    // One piece of a contour, in plane mm (CtPlane.Project).
    public struct CtSegment
    {
        public Vector2 a, b;
        public Color color;
    }

    public static class CtGeometry
    {
        // Samples the volume on the plane: a size × size picture, span mm wide, centred on pan
        // (plane mm); column grows along u, row along v (row 0 at the bottom, as textures are).
        // Grey runs from black at level - width/2 to white at level + width/2; outside the
        // volume is transparent.
        public static Color32[] Slice(CtVolume volume, Matrix4x4 patientToWorld, CtPlane plane, int size, float span, Vector2 pan, float width, float level)
        {
            Matrix4x4 toVoxel = volume.voxelToPatient.inverse * patientToWorld.inverse;
            float step = span / size, low = level - width * 0.5f;
            Vector3 corner = toVoxel.MultiplyPoint3x4(plane.World(pan + new Vector2(step - span, step - span) * 0.5f));
            Vector3 du = toVoxel.MultiplyVector(plane.u * step), dv = toVoxel.MultiplyVector(plane.v * step);
            int nx = volume.X, ny = volume.Y, nz = volume.Z;
            short[] data = volume.data;
            var pixels = new Color32[size * size];
            for (int j = 0; j < size; j++)
            for (int i = 0; i < size; i++)
            {
                Vector3 p = corner + du * i + dv * j;
                // Half a voxel past the outer voxel centres still belongs to the volume.
                if (p.x < -0.5f || p.y < -0.5f || p.z < -0.5f || p.x > nx - 0.5f || p.y > ny - 0.5f || p.z > nz - 0.5f) continue;
                float x = Mathf.Clamp(p.x, 0, nx - 1), y = Mathf.Clamp(p.y, 0, ny - 1), z = Mathf.Clamp(p.z, 0, nz - 1);
                int x0 = (int)x, y0 = (int)y, z0 = (int)z;
                int x1 = Mathf.Min(x0 + 1, nx - 1) - x0, y1 = (Mathf.Min(y0 + 1, ny - 1) - y0) * nx, z1 = (Mathf.Min(z0 + 1, nz - 1) - z0) * nx * ny;
                float fx = x - x0, fy = y - y0, fz = z - z0;
                int o = x0 + nx * (y0 + ny * z0);
                float c00 = Mathf.Lerp(data[o], data[o + x1], fx), c10 = Mathf.Lerp(data[o + y1], data[o + y1 + x1], fx);
                float c01 = Mathf.Lerp(data[o + z1], data[o + z1 + x1], fx), c11 = Mathf.Lerp(data[o + z1 + y1], data[o + z1 + y1 + x1], fx);
                float value = Mathf.Lerp(Mathf.Lerp(c00, c10, fy), Mathf.Lerp(c01, c11, fy), fz);
                byte grey = (byte)(Mathf.Clamp01((value - low) / width) * 255);
                pixels[i + size * j] = new Color32(grey, grey, grey, 255);
            }
            return pixels;
        }
    }
}
