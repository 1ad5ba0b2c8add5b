/*
 * Merges a saved draft of an older revision into a newer open plan, three ways, through serialized
 * snapshots. The base has notes "base" and label "a", the draft changes only the notes, and the
 * open plan changes only the label and adds a stroke. The merge keeps the draft's notes and the
 * open plan's label and stroke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OfficePlanner;
using UnityEngine;
using Xunit;

// A saved draft of an older revision is merged with the newer open plan through the snapshots of both.
public class PlanMergeTests
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    static string Snapshot(string notes, string label, int strokes)
    {
        var plan = new PlanDocument { notes = notes };
        plan.items.Add(new PlanItem { id = "line", type = PlanItem.LINE, label = label });
        var paint = new PaintBundle();
        for (int i = 0; i < strokes; i++) paint.paint.Add(new PaintStroke { id = "s" + i, points = new List<Vector3> { Vector3.one } });
        // SnapshotOf is static and folds a plan and its paint into one string.
        return (string)typeof(Planner).GetMethod("SnapshotOf", Any).Invoke(null, new object[] { plan, paint });
    }

    [Fact]
    public void DraftOfAnOlderRevisionIsRestoredMergedWithTheOpenPlan()
    {
        var planner = new GameObject("Planner").AddComponent<Planner>();
        typeof(Planner).GetMethod("PlanRestore", Any).Invoke(planner, new object[] { Snapshot("base", "b", 1) });
        planner.Revision = 5;
        object draft = Activator.CreateInstance(typeof(Planner).GetNestedType("PlanDraft", Any));
        // Draft fields are set by name: revision 4, older than the open plan's 5.
        foreach (var field in new[] { ("revision", (object)4), ("planBase", Snapshot("base", "a", 0)), ("plan", Snapshot("mine", "a", 0)) })
            draft.GetType().GetField(field.Item1).SetValue(draft, field.Item2);
        // Runs the RestoreDraft coroutine without a frame loop: each yielded IEnumerator is pushed
        // and run to its end before the outer one resumes, and other yielded values pass with no
        // waiting.
        var routines = new Stack<IEnumerator>();
        routines.Push((IEnumerator)typeof(Planner).GetMethod("RestoreDraft", Any).Invoke(planner, new[] { draft }));
        while (routines.Count > 0)
            if (!routines.Peek().MoveNext()) routines.Pop();
            else if (routines.Peek().Current is IEnumerator inner) routines.Push(inner);
        Assert.Equal("mine", planner.Plan.notes);
        Assert.Equal("b", planner.Plan.items[0].label);
        Assert.True(planner.PaintCount == 1);
        // A snapshot joins the plan's fields and the paint's into one object: no name may stand in both.
        Assert.Empty(typeof(PlanDocument).GetFields().Select(f => f.Name).Intersect(typeof(PaintBundle).GetFields().Select(f => f.Name)));
    }
}
