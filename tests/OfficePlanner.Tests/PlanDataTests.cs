/*
 * Checks ReferenceFrame's rotation and validity from three picked points, and the Lang tables:
 * switching language, translating, tips, and recording untranslated keys. Lang is static, so the
 * last test restores Russian and turns recording off.
 */
using System.Linq;
using OfficePlanner;
using UnityEngine;
using Xunit;

public class PlanDataTests
{
    static void Near(Vector3 a, Vector3 b) => Assert.True(Vector3.Distance(a, b) < 1e-4f, a + " != " + b);

    [Fact]
    public void FrameRotationMapsPickedAxesOntoTheFrame()
    {
        var o = new Vector3(10, 20, 30);
        // Lateral lies along +z, so x maps to (0,0,1). Superior's offset (5,30,8) loses its
        // lateral part 8, leaving (5,30,0) as up.
        var frame = new ReferenceFrame { origin = o, lateral = o + new Vector3(0, 0, 40), superior = o + new Vector3(5, 30, 8) };
        Assert.True(frame.Valid);
        Near(frame.Rotation * Vector3.right, new Vector3(0, 0, 1));
        Near(frame.Rotation * Vector3.up, new Vector3(5, 30, 0).normalized);
        // Collinear points give no frame.
        Assert.False(new ReferenceFrame { origin = o, lateral = o + Vector3.right * 40, superior = o + Vector3.right * 90 }.Valid);
    }

    [Fact]
    public void LanguageFilesLoadTranslateAndRecordMissingKeys()
    {
        try
        {
            Assert.True(Lang.Use("en-US"));
            Assert.Equal("QUIT", Lang.T("ВЫХОД"));
            Assert.False(Lang.Use("xx-XX"));
            Assert.Equal("English", Lang.Name);
            Assert.Equal("Закрыть программу", Lang.Tip(Lang.TipKey("   ВЫХОД")));
            Lang.RecordMissing = true;
            Assert.Equal("нет такого", Lang.T("нет такого"));
            // Text wrapped by Keep is not recorded as missing, so only "нет такого" is listed.
            Lang.T(Lang.Keep("имя пациента"));
            Assert.Equal(new[] { "нет такого" }, Lang.Missing.ToArray());
            Assert.True(Lang.Use("ru-RU"));
            Assert.Equal("ВЫХОД", Lang.T("ВЫХОД"));
        }
        finally { Lang.RecordMissing = false; Lang.Use("ru-RU"); }
    }
}
