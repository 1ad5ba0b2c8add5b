/*
 * Draws the CT side panel of the planner and the plane-moving actions behind it. While a scan
 * loads, the panel shows only a progress bar. Once a volume exists, it stacks cards for display
 * mode, look, cut-plane position and brightness and contrast, plus a foldout measurement sheet.
 * Most controls write straight into Plan.ct. A plan snapshot taken before drawing is compared with
 * one taken after, and any difference is recorded for undo and pushed to the CT view and cut.
 * MoveCt and CenterCtPlane record their own undo step and rebuild the items.
 */
using System.Text;
using UnityEngine;
namespace OfficePlanner
{
    public partial class Planner
    {
        /// <summary>
        /// Wraps text in double quotes; backslashes stay literal unless they precede a quote or the
        /// closing quote, where they are doubled so the quote survives. For a\"b it gives "a\\\"b"
        /// and for c:\d\ it gives "c:\d\\"; null is treated as empty and yields a bare pair of
        /// quotes.
        /// </summary>
        static string QuoteCt(string text)
        {
            var sb = new StringBuilder("\"");
            // Counts backslashes not yet written, since how many to emit depends on the character
            // that follows them.
            var run = 0;
            foreach (var ch in text ?? "")
            {
                if (ch == '\\') run++;
                else { if (ch == '"') sb.Append('\\', run * 2 + 1); else sb.Append('\\', run); sb.Append(ch); run = 0; }
            }
            // Trailing backslashes are doubled so none of them escapes the closing quote.
            sb.Append('\\', run * 2);
            return sb.Append('"').ToString();
        }
        void MoveCt(float mm)
        {
            // Without a bound plane there is nothing to move and no undo step is recorded.
            if (BoundCtPlane == null) return;
            var before = PlanSnapshot();
            CtPlane.Move(BoundCtPlane, mm);
            // The snapshot from before the move becomes the undo step.
            Remember(before);
            RebuildItems();
        }
        void CenterCtPlane()
        {
            if (ctVolume == null || BoundCtPlane == null) return;
            var before = PlanSnapshot();
            // The volume centre is mapped from patient coordinates into the scene by the full
            // affine matrix, translation included; only the plane's position changes, not its
            // orientation.
            BoundCtPlane.position = CtPatientToWorld.MultiplyPoint3x4(ctVolume.Center);
            Remember(before);
            RebuildItems();
        }
        void DrawCtPanel()
        {
            // Loading state: no volume yet, so only a progress card is drawn and the method
            // returns before the change-tracking snapshot is taken.
            if (ctVolume == null && ctLoading)
            {
                GUILayout.BeginVertical(cardStyle);
                GUILayout.Label("CT", h2Style);
                var progress = CtLoadingProgress;
                var bar = GUILayoutUtility.GetRect(10, 10, GUILayout.ExpandWidth(true));
                RoundRect(bar, Theme.Field, 5);
                // The fill is at least 10 pixels wide so the rounded bar stays visible at zero
                // progress; at 0.42 on a 300-pixel bar it is 126 pixels.
                RoundRect(new Rect(bar.x, bar.y, Mathf.Max(10, bar.width * progress), bar.height), Theme.Accent, 5);
                // No percentage is shown until progress is above zero.
                GUILayout.Label(progress > 0 ? ((int)(progress * 100)) + "%" : "", smallStyle);
                GUILayout.EndVertical();
                return;
            }
            if (ctVolume == null) { DrawCtEmpty(); return; }
            var header = ctVolume.header;
            // Compared with a second snapshot at the end of the method, so every control below
            // that edits the plan is caught by that one comparison.
            var before = PlanSnapshot();
            DrawCtPending();
            DrawCtSeriesChoice();
            GUILayout.BeginVertical(cardStyle);
            GUILayout.BeginHorizontal();
            Chip("scan", chipAccentStyle);
            GUILayout.FlexibleSpace();
            Chip(ctVolume.X + "×" + ctVolume.Y + "×" + ctVolume.Z, chipStyle);
            GUILayout.EndHorizontal();
            GUILayout.Label(Shorten(Or(header.source, "CT scan"), 60), h2Style);
            DrawCtWarning(header);
            if (!IsEngineer) GUILayout.Label("Owned by the engineer. Sync, step and window follow along; ask to change them.", smallStyle);
            GUILayout.Label("On the model", smallStyle);
            var next = Segmented(CtOnModelMode, new[] { "i-scene-full", "i-scene-cut", "i-eye-off" }, 40f);
            // SetCtOnModel runs only when the chosen index differs, so an untouched frame changes
            // nothing.
            if (next != CtOnModelMode) SetCtOnModel(next);
            if (IconButton("i-window", Plan.ct.open ? "hide floating window" : "move to floating window", Plan.ct.open ? accentStyle : ghostStyle, GUILayout.Height(46))) SetCtWindow(!Plan.ct.open);
            // The first matching condition wins: a single cut in 3D, then 3D with the window open,
            // 3D alone, the window alone, and finally nothing shown.
            GUILayout.Label(ctPlaneOnly && ctIn3d ? "A single cut is being shown. Show the scan to see the whole scene again." : ctIn3d && Plan.ct.open ? "The model and two cuts are shown both here and in the window." : ctIn3d ? "The window is closed; the model and two cuts are shown in the scene." : Plan.ct.open ? "Two cuts are playing in the window. The model is hidden." : "Hidden from view. Switch it on to see it with the model.", smallStyle);
            if (ctIn3d)
            {
                GUILayout.Label("Model opacity", smallStyle);
                var chosen = Segmented(modelSeeThrough ? 0 : 1, new[] { "solid", "see-through" }, 40f);
                if (chosen != (modelSeeThrough ? 0 : 1)) SetModelSeeThrough(chosen == 0);
            }
            if (Button(ctOverlay ? "Hide over the floor plan" : "Show over the floor plan", ctOverlay ? accentStyle : ghostStyle, GUILayout.Height(44)))
            {
                // The overlay needs a view to draw from, so when neither the scene nor the window
                // shows the scan, the window is opened first.
                if (!ctIn3d && !Plan.ct.open) SetCtWindow(true);
                SetCtOverlay(!ctOverlay);
            }
            if (ctOverlay) GUILayout.Label("Shown at scale on the plan, with the walls and items, so depths can be checked. Moving a cut there moves the other window too.", smallStyle);
            if (Plan.ct.open)
            {
                GUILayout.Label("Cut planes", smallStyle);
                var placement = Segmented(Plan.ct.docked ? 0 : 1, new[] { "in panel", "separate" }, 40f);
                // Written every frame from the segment, so docked always matches what is
                // displayed.
                Plan.ct.docked = placement == 0;
            }
            if (IsEngineer)
            {
                GUILayout.Space(6);
                if (IconButton("i-trash", "Delete CT", dangerStyle, GUILayout.Height(42))) AskDeleteCt();
            }
            GUILayout.EndVertical();
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label("Look", h2Style);
            GUILayout.Label("Grey is tissue; lighter is harder or denser. Choose which organ and how it is lit.", smallStyle);
            DrawCtViewGrid();
            GUILayout.EndVertical();
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label("Position", h2Style);
            if (BoundCtPlane == null)
            {
                GUILayout.Label("Add a cut plane to read the scan along it.", smallStyle);
                if (Button("Add a cut plane", accentStyle)) BindCtPlane();
            }
            else
            {
                GUILayout.BeginHorizontal();
                // Down moves by the negative step, up by the positive one.
                if (Button("i-down", ghostStyle, GUILayout.Height(46))) MoveCt(-Plan.ct.step);
                if (Button("i-up", ghostStyle, GUILayout.Height(46))) MoveCt(Plan.ct.step);
                GUILayout.EndHorizontal();
                GUILayout.Label("Step size", smallStyle);
                var steps = new[] { 0.1f, 0.5f, 1f, 2f };
                // FindIndex gives -1 when the step came from the free slider below (for example
                // 0.3), so no segment is lit. The chosenStep >= 0 check keeps -1 from indexing the
                // array, and Mathf.Approximately tolerates float rounding in the stored step.
                var at = System.Array.FindIndex(steps, value => Mathf.Approximately(value, Plan.ct.step));
                var chosenStep = Segmented(at, new[] { "0.1", "0.5", "1", "2" }, 38f);
                if (chosenStep != at && chosenStep >= 0) Plan.ct.step = steps[chosenStep];
                if (Button("i-center", textButtonStyle)) CenterCtPlane();
            }
            GUILayout.EndVertical();
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label("Brightness and contrast", h2Style);
            // The slider shows 5001 minus the stored width so that dragging right narrows the
            // width: a width of 400 sits at 4601, and the range 1..5000 maps to widths 5000..1.
            Plan.ct.width = 5001f - Slider("Contrast", 5001f - Plan.ct.width, 1f, 5000f);
            // Brightness is the negated level, so the range -3000..1200 covers levels 3000 down to
            // -1200, and dragging right lowers the level.
            Plan.ct.level = -Slider("Brightness", -Plan.ct.level, -3000f, 1200f);
            GUILayout.EndVertical();
            ctMoreOpen = Foldout("Measurement sheet", ctMoreOpen, null);
            if (ctMoreOpen)
            {
                BeginFold("ctInfo");
                GUILayout.BeginVertical(insetStyle);
                Plan.ct.sync = GUILayout.Toggle(Plan.ct.sync, "Keep the cut planes in step");
                Plan.ct.step = Slider("Step", Plan.ct.step, 0.1f, 2f);
                Plan.ct.lineWidth = Slider("Cut plane thickness", Plan.ct.lineWidth, 1f, 5f);
                Plan.ct.alpha = Slider("Scan transparency", Plan.ct.alpha, 0.1f, 1f);
                // Only items typed ctPlane count, and the chooser appears only when there are two
                // or more.
                var planes = Plan.items.FindAll(item => item.type == "ctPlane");
                if (planes.Count > 1)
                {
                    SectionTitle("Acting on");
                    // Picking a plane makes it the panel's target and unhides it, then rebuilds
                    // the items so the change shows.
                    foreach (var plane in planes)
                        if (Button((Plan.ct.planeId == plane.id ? "● " : "○ ") + plane.label, Plan.ct.planeId == plane.id ? listRowActiveStyle : listRowStyle)) { Plan.ct.planeId = plane.id; plane.visible = true; RebuildItems(); }
                }
                SectionTitle("Volume");
                // Each column of voxelToPatient is one voxel step in patient space, so its length
                // is the spacing along that axis; a column of (0, 0.7, 0) reads 0.7 mm.
                var xAxis = (Vector3)ctVolume.voxelToPatient.GetColumn(0);
                var yAxis = (Vector3)ctVolume.voxelToPatient.GetColumn(1);
                var zAxis = (Vector3)ctVolume.voxelToPatient.GetColumn(2);
                KeyValue("Voxel", xAxis.magnitude.ToString("0.0##") + " × " + yAxis.magnitude.ToString("0.0##") + " × " + zAxis.magnitude.ToString("0.0##") + " mm");
                KeyValue("Slice thickness", header.sliceThickness.ToString("0.###") + " mm");
                KeyValue("Orientation", "as recorded by the scanner");
                if ((header.warning ?? "").Contains(FullScaleTag)) GUILayout.Label("What you see has been reduced for screen; the original file keeps every slice.", smallStyle);
                if (BoundCtPlane != null)
                {
                    SectionTitle("Cut plane");
                    var previous = selected;
                    // DrawItemProperties works on the selected item, so the selection is pointed
                    // at the bound plane for the call and restored afterwards.
                    selected = Plan.items.IndexOf(BoundCtPlane);
                    DrawItemProperties();
                    // If the call cleared the selection, it stays cleared. Otherwise the old index
                    // comes back, unless the item list has shrunk past it, in which case nothing
                    // is selected.
                    if (selected >= 0) selected = previous < Plan.items.Count ? previous : -1;
                }
                GUILayout.EndVertical();
                EndFold();
                if (IsEngineer)
                {
                    ctOtherOpen = Foldout("CT from other files", ctOtherOpen, null);
                    if (ctOtherOpen) { BeginFold("ctOther"); DrawCtSources(); EndFold(); }
                }
            }
            // Any change made during this frame becomes one undo step, after which the CT
            // rendering is invalidated and the cut reapplied.
            if (before != PlanSnapshot()) { Remember(before); InvalidateCt(); ApplyCut(); }
            DrawCtNotesPanel();
        }
    }
}
