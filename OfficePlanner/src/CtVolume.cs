using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace OfficePlanner
{
    public class CtHeader
    {
        public int[] dimensions;
        public string warning, source;
        public float sliceThickness;
    }

    // A CT volume: voxels in HU, x fastest, then y, then z. Read runs on a worker, so it
    // touches no engine objects; the matrices and vectors are plain structs.
    public class CtVolume
    {
        public CtHeader header;
        public Matrix4x4 voxelToPatient;
        public short[] data;
        // The box (in patient mm) around the voxels denser than air.
        public Vector3 contentMin, contentMax;

        public int X => header.dimensions[0];
        public int Y => header.dimensions[1];
        public int Z => header.dimensions[2];
        // Voxel indices are voxel centres, so the middle voxel is at (n - 1) / 2.
        public Vector3 Center => voxelToPatient.MultiplyPoint3x4(new Vector3(X - 1, Y - 1, Z - 1) * 0.5f);
        public Vector3 ContentCenter => (contentMin + contentMax) * 0.5f;
        public float Diameter => voxelToPatient.MultiplyVector(new Vector3(X, Y, Z)).magnitude;

        // Reads a single-file NIfTI-1 volume (.nii), gzip-packed (.nii.gz) or not.
        public static CtVolume Read(byte[] bytes)
        {
            if (bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
            {
                using (var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
                using (var plain = new MemoryStream()) { gz.CopyTo(plain); bytes = plain.ToArray(); }
            }
            if (bytes.Length < 348 || Encoding.ASCII.GetString(bytes, 344, 4) != "n+1\0")
            {
                throw new InvalidDataException("Not a CT volume: expected a single-file NIfTI-1 image (.nii or .nii.gz).");
            }
            // The header size, 348, tells the byte order.
            bool swap = BitConverter.ToInt32(bytes, 0) != 348;
            Func<int, int, byte[]> at = (offset, count) =>
            {
                var b = new byte[count];
                Array.Copy(bytes, offset, b, 0, count);
                if (swap) Array.Reverse(b);
                return b;
            };
            Func<int, short> i16 = o => BitConverter.ToInt16(at(o, 2), 0);
            Func<int, float> f32 = o => BitConverter.ToSingle(at(o, 4), 0);
            int x = i16(42), y = Math.Max(1, (int)i16(44)), z = i16(40) < 3 ? 1 : Math.Max(1, (int)i16(46));
            var header = new CtHeader
            {
                dimensions = new[] { x, y, z },
                sliceThickness = Math.Abs(f32(88)),
                source = Encoding.ASCII.GetString(bytes, 148, 80).Split('\0')[0].Trim(),
                warning = "",
            };
            var volume = new CtVolume { header = header, voxelToPatient = Matrix4x4.identity, data = new short[x * y * z] };
            Matrix4x4 m = Matrix4x4.identity;
            if (i16(254) > 0)
            {
                for (int r = 0; r < 3; r++)
                for (int c = 0; c < 4; c++) m[r, c] = f32(280 + 16 * r + 4 * c);
            }
            else if (i16(252) > 0)
            {
                float b = f32(256), c = f32(260), d = f32(264), a = (float)Math.Sqrt(Math.Max(0, 1 - b * b - c * c - d * d));
                float qfac = f32(76) < 0 ? -1 : 1;
                float[] rotation =
                {
                    a * a + b * b - c * c - d * d, 2 * (b * c - a * d), 2 * (b * d + a * c),
                    2 * (b * c + a * d), a * a + c * c - b * b - d * d, 2 * (c * d - a * b),
                    2 * (b * d - a * c), 2 * (c * d + a * b), a * a + d * d - c * c - b * b,
                };
                for (int r = 0; r < 3; r++)
                {
                    for (int k = 0; k < 3; k++) m[r, k] = rotation[3 * r + k] * f32(80 + 4 * k) * (k == 2 ? qfac : 1);
                    m[r, 3] = f32(268 + 4 * r);
                }
            }
            else
            {
                m = Matrix4x4.Scale(new Vector3(f32(80), f32(84), f32(88)));
                header.warning = "The file gives no orientation; the voxel order is used as it is.";
            }
            volume.voxelToPatient = m;

            int type = i16(70), size = type == 2 ? 1 : type == 4 || type == 512 ? 2 : type == 8 || type == 16 ? 4 : 0;
            if (size == 0)
            {
                throw new InvalidDataException("Unsupported NIfTI voxel type " + type + ": a CT volume is int16, uint8, uint16, int32 or float32.");
            }
            int start = (int)f32(108);
            if (start < 348 || start + (long)size * volume.data.Length > bytes.Length)
            {
                throw new InvalidDataException("The NIfTI file is cut short.");
            }
            if (swap)
            {
                // The caller keeps its bytes (they are uploaded as they came), so a copy is turned round.
                bytes = (byte[])bytes.Clone();
                for (int o = start; o < start + size * volume.data.Length; o += size) Array.Reverse(bytes, o, size);
            }
            // A slope of 0 means the values are stored unscaled.
            float slope = f32(112), intercept = f32(116);
            if (slope == 0) { slope = 1; intercept = 0; }
            int minX = x, minY = y, minZ = z, maxX = -1, maxY = -1, maxZ = -1;
            for (int i = 0; i < volume.data.Length; i++)
            {
                int o = start + i * size;
                double raw = type == 2 ? bytes[o] : type == 4 ? BitConverter.ToInt16(bytes, o) : type == 512 ? BitConverter.ToUInt16(bytes, o)
                    : type == 8 ? BitConverter.ToInt32(bytes, o) : BitConverter.ToSingle(bytes, o);
                short value = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(raw * slope + intercept)));
                volume.data[i] = value;
                // Denser than air (-1000 HU) and lung: the body and what lies on it.
                if (value > -500)
                {
                    int vx = i % x, vy = i / x % y, vz = i / (x * y);
                    minX = Math.Min(minX, vx); maxX = Math.Max(maxX, vx);
                    minY = Math.Min(minY, vy); maxY = Math.Max(maxY, vy);
                    minZ = Math.Min(minZ, vz); maxZ = Math.Max(maxZ, vz);
                }
            }
            if (maxX < 0) { minX = minY = minZ = 0; maxX = x - 1; maxY = y - 1; maxZ = z - 1; }
            volume.contentMin = volume.contentMax = m.MultiplyPoint3x4(new Vector3(minX, minY, minZ));
            for (int corner = 1; corner < 8; corner++)
            {
                Vector3 p = m.MultiplyPoint3x4(new Vector3((corner & 1) == 0 ? minX : maxX, (corner & 2) == 0 ? minY : maxY, (corner & 4) == 0 ? minZ : maxZ));
                volume.contentMin = Vector3.Min(volume.contentMin, p);
                volume.contentMax = Vector3.Max(volume.contentMax, p);
            }
            return volume;
        }
    }
}
