/*
 * Tests reading of CT volumes from NIfTI-1 bytes (plain and gzipped, with sform or with qform and
 * value scaling, and refusal of other data), slicing of a volume in each view, and the CT controls
 * of a Planner. Nifti writes a fixed header into a byte array and lets each test add its own
 * fields through a callback before the voxels are copied in. The control tests reach the Planner's
 * private fields and methods by reflection, putting a ready-made volume into its private ctVolume
 * field so no file has to be read.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using OfficePlanner;
using UnityEngine;
using Xunit;

public class CtTests
{
    // A 3×2×2 single-file NIfTI-1 image; pixdim 0.5, 0.75, 2.5 with qfac from `qfac`.
    static byte[] Nifti(short type, byte[] voxels, float qfac, Action<BinaryWriter> header)
    {
        // The header takes 348 bytes and 4 extension bytes follow, so the voxels start at 352, the
        // offset written at 108.
        var bytes = new byte[352 + voxels.Length];
        using (var w = new BinaryWriter(new MemoryStream(bytes)))
        {
            // Header size first, then by NIfTI-1 offset: dim at 40 (rank 3, then 3, 2, 2),
            // datatype at 70, pixdim at 76 with qfac as pixdim[0], vox_offset at 108 and the
            // single-file magic at 344.
            w.Write(348);
            w.Seek(40, SeekOrigin.Begin); foreach (short d in new short[] { 3, 3, 2, 2 }) w.Write(d);
            w.Seek(70, SeekOrigin.Begin); w.Write(type);
            w.Seek(76, SeekOrigin.Begin); foreach (float p in new[] { qfac, .5f, .75f, 2.5f }) w.Write(p);
            w.Seek(108, SeekOrigin.Begin); w.Write(352f);
            w.Seek(344, SeekOrigin.Begin); w.Write(Encoding.ASCII.GetBytes("n+1\0"));
            header(w);
        }
        Array.Copy(voxels, 0, bytes, 352, voxels.Length);
        return bytes;
    }

    [Fact]
    public void PlainAndGzippedNiftiReadBackWithSformAndVoxels()
    {
        var values = new short[12];
        // Voxel index i = x + 3y + 6z, so only (1,1,0) and (1,1,1) hold 160 and 400; every other
        // voxel is -1000.
        for (int i = 0; i < 12; i++) values[i] = (short)(i == 4 || i == 10 ? 40 * i : -1000);
        var voxels = new byte[24];
        Buffer.BlockCopy(values, 0, voxels, 0, 24);
        byte[] plain = Nifti(4, voxels, 1, w =>
        {
            // sform_code at 254, then the three srow rows of four floats from 280.
            w.Seek(254, SeekOrigin.Begin); w.Write((short)1);
            w.Seek(280, SeekOrigin.Begin); foreach (float f in new[] { 0, -2, 0, 10, 1.5f, 0, 0, 20, 0, 0, 3, 30f }) w.Write(f);
        });
        var packed = new MemoryStream();
        using (var gz = new GZipStream(packed, CompressionMode.Compress, true)) gz.Write(plain, 0, plain.Length);
        foreach (byte[] file in new[] { plain, packed.ToArray() })
        {
            CtVolume volume = CtVolume.Read(file);
            Assert.Equal(new[] { 3, 2, 2 }, volume.header.dimensions);
            Assert.Equal(2.5f, volume.header.sliceThickness);
            Assert.Equal(values, volume.data);
            // Voxel (1,1,1) through the srows: x = -2·1 + 10 = 8, y = 1.5·1 + 20 = 21.5, z = 3·1 +
            // 30 = 33.
            Assert.Equal(new Vector3(8, 21.5f, 33), volume.voxelToPatient.MultiplyPoint3x4(Vector3.one));
            // The two voxels that are not -1000 map to z 30 and 33 at the same x and y, and these
            // are the bounds this test expects.
            Assert.True(volume.contentMin == new Vector3(8, 21.5f, 30) && volume.contentMax == new Vector3(8, 21.5f, 33));
        }
    }

    [Fact]
    public void QformQuaternionAndScalingApplyWithoutSform()
    {
        var voxels = new byte[12];
        // Datatype 2 stores one unsigned byte a voxel, so 12 bytes fill the 3×2×2 grid.
        voxels[5] = 255; voxels[0] = 50;
        CtVolume volume = CtVolume.Read(Nifti(2, voxels, -1, w =>
        {
            // scl_slope 10 and scl_inter -1000 give 50 → -500, 0 → -1000 and 255 → 1550.
            w.Seek(112, SeekOrigin.Begin); w.Write(10f); w.Write(-1000f);
            // qform_code at 252, then quatern b, c, d and the offsets from 256.
            w.Seek(252, SeekOrigin.Begin); w.Write((short)1);
            // 90 degrees about z, then the offset.
            w.Seek(256, SeekOrigin.Begin); foreach (float f in new[] { 0, 0, .70710678f, 5, 6, 7 }) w.Write(f);
        }));
        // With qfac -1, voxel (1,1,1) scales to (0.5, 0.75, -2.5); a 90° turn about z gives
        // (-0.75, 0.5, -2.5), and adding (5, 6, 7) gives (4.25, 6.5, 4.5).
        Assert.True((volume.voxelToPatient.MultiplyPoint3x4(Vector3.one) - new Vector3(4.25f, 6.5f, 4.5f)).magnitude < 1e-4f);
        Assert.Equal(new short[] { -500, -1000, 1550 }, new[] { volume.data[0], volume.data[1], volume.data[5] });
    }

    [Fact]
    public void AFileThatIsNotNiftiIsRefused()
    {
        // 400 'x' bytes are not gzip data and do not start with a header size of 348.
        var error = Assert.Throws<InvalidDataException>(() => CtVolume.Read(Encoding.ASCII.GetBytes(new string('x', 400))));
        Assert.Contains("NIfTI", error.Message);
    }

    // TestCtOrientation (Planner.SelfTestFlow.cs) with the client's CtViewAxes and its CtPatientToWorld
    // (Planner.CtLoad.cs, built here without a plan): the right of the picture is brighter in views 1 and 2 only.
    [Fact]
    public void SliceShowsEachViewTheWayTheOrientationTestExpects()
    {
        var volume = new CtVolume { header = new CtHeader { dimensions = new[] { 9, 9, 9 } }, voxelToPatient = Matrix4x4.identity, data = new short[729] };
        // With i = x + 9y + 81z the value is 100x + 10y + z, so brightness rises fastest along x.
        for (int i = 0; i < 729; i++) volume.data[i] = (short)(i % 9 * 100 + i / 9 % 9 * 10 + i / 81);
        MethodInfo viewAxes = typeof(Planner).GetMethod("CtViewAxes", BindingFlags.NonPublic | BindingFlags.Static);
        foreach (Vector3 rotation in new[] { Vector3.zero, new Vector3(23, 41, -17) })
        {
            // The negative x scale mirrors the volume, which checks that the view axes still hold
            // under a reflection.
            Matrix4x4 transform = Matrix4x4.TRS(new Vector3(13, -8, 31), Quaternion.Euler(rotation), new Vector3(-1, 1, 1));
            for (int view = 0; view < 4; view++)
            {
                // CtViewAxes fills the two null slots as out arguments.
                var axes = new object[] { view, null, null };
                viewAxes.Invoke(null, axes);
                var probe = new CtPlane(new PlanItem
                {
                    position = transform.MultiplyPoint3x4(volume.Center),
                    rotation = Quaternion.LookRotation(transform.MultiplyVector((Vector3)axes[2]), -transform.MultiplyVector((Vector3)axes[1])).eulerAngles
                });
                Color32[] pixels = CtGeometry.Slice(volume, transform, probe, 64, 8f, Vector2.zero, 1000f, 500f);
                // Row 32 is compared at column 48, right of centre, and column 16, left of centre.
                Assert.Equal(view == 1 || view == 2, pixels[48 + 32 * 64].r > pixels[16 + 32 * 64].r);
            }
        }
    }
}

// The CT controls on an open plan, through the Planner's own setters.
public class CtControlTests
{
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    static object Call(Planner planner, string name, params object[] args) => typeof(Planner).GetMethod(name, Private | BindingFlags.Public).Invoke(planner, args);

    static Planner WithVolume()
    {
        var planner = new GameObject("Planner").AddComponent<Planner>();
        // A 4×4×4 volume of zeros is enough for the controls to act as if a CT were loaded.
        var volume = new CtVolume { header = new CtHeader { dimensions = new[] { 4, 4, 4 } }, voxelToPatient = Matrix4x4.identity, data = new short[64] };
        typeof(Planner).GetField("ctVolume", Private).SetValue(planner, volume);
        return planner;
    }

    [Fact]
    public void StepButtonsMoveTheBoundPlaneWhetherOrNotPlanesKeepInStep()
    {
        Planner planner = WithVolume();
        Call(planner, "BindCtPlane");
        var plane = (PlanItem)typeof(Planner).GetProperty("BoundCtPlane", Private).GetValue(planner);
        Vector3 start = plane.position;
        // With planes kept out of step, the step must still move the bound plane.
        planner.Plan.ct.sync = false;
        Call(planner, "MoveCt", 2f);
        Assert.Equal(2f, Vector3.Distance(start, plane.position), 3);
    }

    [Fact]
    public void CtWindowAndOverlayTakeAPlanWithoutACtRecord()
    {
        Planner planner = WithVolume();
        // The setters must not create a CT record on a plan that has none.
        planner.Plan.ct = null;
        planner.SetCtWindow(false);
        planner.SetCtOverlay(true);
        Assert.Null(planner.Plan.ct);
    }

    [Fact]
    public void AVisibleCutItemCutsTheModelsWithItsMode()
    {
        Planner planner = WithVolume();
        var model = new GameObject("model");
        var material = new Material(Shader.Find("Standard"));
        model.AddComponent<MeshRenderer>().sharedMaterial = material;
        ((System.Collections.Generic.Dictionary<string, GameObject>)typeof(Planner).GetField("modelObjects", Private).GetValue(planner))["m"] = model;
        planner.Plan.items.Add(new PlanItem { type = "shadow", visible = true, cutMode = 2, rotation = Vector3.zero, position = Vector3.up });
        Call(planner, "ApplyCut");
        Assert.Equal(2f, material.GetFloat("_CutMode"));
    }
}
