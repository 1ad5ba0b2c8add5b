using System.Collections.Generic;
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
        var frame = new ReferenceFrame { origin = o, lateral = o + new Vector3(0, 0, 40), superior = o + new Vector3(5, 30, 8) };
        Assert.True(frame.Valid);
        Near(frame.Rotation * Vector3.right, new Vector3(0, 0, 1));
        Near(frame.Rotation * Vector3.up, new Vector3(5, 30, 0).normalized);
        Assert.False(new ReferenceFrame { origin = o, lateral = o + Vector3.right * 40, superior = o + Vector3.right * 90 }.Valid);
    }

    [Fact]
    public void PlanWithModelsItemsAndPaintSurvivesTheJoinedSnapshot()
    {
        var plan = new PlanDocument { notes = "n" };
        plan.frame.origin = new Vector3(1, 2, 3);
        plan.ct.planeId = "p";
        plan.models.Add(new ModelEntry { assetId = "a", name = "m", position = new Vector3(4, 5, 6), opacity = .5f });
        plan.items.Add(new PlanItem { type = PlanItem.LINE, end = new Vector3(7, 8, 9), cutMode = 2 });
        var paint = new PaintBundle();
        paint.paint.Add(new PaintStroke { assetId = "a", mode = 1, points = new List<Vector3> { Vector3.one, Vector3.up } });
        string a = JsonUtility.ToJson(plan), b = JsonUtility.ToJson(paint);
        string joined = a.Substring(0, a.Length - 1) + "," + b.Substring(1);
        Assert.Equal(a, JsonUtility.ToJson(JsonUtility.FromJson<PlanDocument>(joined)));
        Assert.Equal(b, JsonUtility.ToJson(JsonUtility.FromJson<PaintBundle>(joined)));
        Assert.Contains(plan.items[0].id, a);
        Assert.Contains(paint.paint[0].id, b);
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
            Lang.T(Lang.Keep("имя пациента"));
            Assert.Equal(new[] { "нет такого" }, Lang.Missing.ToArray());
            Assert.True(Lang.Use("ru-RU"));
            Assert.Equal("ВЫХОД", Lang.T("ВЫХОД"));
        }
        finally { Lang.RecordMissing = false; Lang.Use("ru-RU"); }
    }
}
