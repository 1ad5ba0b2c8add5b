/*
 * Runs a scripted pass over the 3D view, the measure tool and the paint tools, asserting each
 * result with Check and saving screenshots into the given folder through CaptureTest. Busy is
 * cleared only around each capture and set again after it. Frames are yielded after camera or
 * scene changes so rendering catches up before measuring. The paint stages build on each other:
 * strokes drawn early are later hidden, undone, saved, reloaded and finally erased. Small
 * supporting types follow: a callback delegate, a struct holding a list of CtSegment, the paint
 * preset struct and a popup kind enum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace OfficePlanner {
    public partial class Planner : MonoBehaviour {
        /// <summary>
        /// Each stage expects the stroke count left by the one before it, so stages can't be
        /// reordered or skipped on their own.
        /// </summary>
        private IEnumerator ViewPaintSelfTest(string folder) {
            // A pointer over the drawing: 0 press, 1 drag, 2 release.
            Func<float, Vector2> pointerAt = delegate(float x) {
                // The point is taken x pixels sideways from the focus and 90 pixels below it,
                // because Unity screen y grows upward. For example, x = 20 gives a point 20 right
                // of and 90 below the projected target.
                Vector3 c = View.WorldToScreenPoint(target);
                return new Vector2(c.x + x, c.y - 90f); };

            tab = 0;
            selected = -1;
            // A fixed start angle makes the later sweep and the screenshots begin from the same
            // pose on every run.
            orbit = Quaternion.Euler(12f, 20f, 0f);
            RebuildItems();
            FitView();
            yield return null;
            yield return null;

            ModelEntry body = Plan.models[0];
            // Renderer bounds are in world space, so this centre can be passed straight to
            // SetPivot and WorldToScreenPoint.
            Vector3 bodyCenter = modelObjects[body.assetId].GetComponent<Renderer>().bounds.center;
            Vector3 bodySpot = View.WorldToScreenPoint(bodyCenter);
            Check(SetPivot(bodyCenter), "Could not move the view onto a body");
            yield return null;

            // The zoom is toward the point under the pointer, so that point must stay
            // where it is on screen while the distance comes back to where it began.
            Vector3 bodySpotNow = View.WorldToScreenPoint(bodyCenter);
            // Passes only if target lands within 0.001 of the body centre and that centre moves
            // less than one pixel on screen.
            Check(Vector3.Distance(target, bodyCenter) < 0.001f && (new Vector2(bodySpotNow.x - bodySpot.x, bodySpotNow.y - bodySpot.y)).magnitude < 1f, "Zooming recentred despite the pointer");
            Rect prect = View.pixelRect;
            Vector2 cursor = new Vector2(prect.x + prect.width * 0.8f, prect.y + prect.height * 0.3f);
            // The depth is the camera-to-focus distance, so aim is the world point seen under the
            // cursor at the focus plane.
            Vector3 aim = View.ScreenToWorldPoint(new Vector3(cursor.x, cursor.y, (target - View.transform.position).magnitude));
            float beforeZoom = distance;
            // Zooming by 0.5 and then by 2 multiplies to 1, so distance must end where it started.
            // PlaceCamera runs after each zoom so the projection reads the moved camera, and aim
            // must stay within a pixel of the cursor both times.
            ZoomAt(cursor, 0.5f);
            PlaceCamera();
            Vector3 hitA = View.WorldToScreenPoint(aim);
            ZoomAt(cursor, 2f);
            PlaceCamera();
            Vector3 hitB = View.WorldToScreenPoint(aim);
            Check(Mathf.Abs(distance - beforeZoom) < 0.01f &&
                (new Vector2(hitA.x - cursor.x, hitA.y - cursor.y)).magnitude < 1f &&
                (new Vector2(hitB.x - cursor.x, hitB.y - cursor.y)).magnitude < 1f,
                "Zoom did not stay centred under the pointer");
            yield return null;
            Vector3 at = View.WorldToScreenPoint(bodyCenter);
            // Twelve equal OrbitBy steps make the sweep, and the following check requires the
            // camera to finish below the focus height.
            for (int x = 0; x < 12; x++) OrbitBy(0f, 20f);
            yield return null;
            Check(View.transform.position.y < target.y, "The sweep did not pass below the floor");
            // The target was set equal to bodyCenter above, so comparing it against the earlier
            // screen spot shows whether orbiting shifted the focus.
            Vector3 atLow = View.WorldToScreenPoint(target);
            Check((new Vector2(atLow.x - at.x, atLow.y - at.y)).magnitude < 1f, "Orbiting moved the focus point");

            // A true orthographic view: the same horizontal offset from the focus reads the
            // same at either end of the forward axis, so there is no vanishing point.
            Vector3 near = target - View.transform.forward * 100f;
            Vector3 far = target + View.transform.forward * 100f;
            // Each width is the pixel length of a 10-unit sideways offset. Under perspective the
            // far one would come out shorter.
            float widthNear = (View.WorldToScreenPoint(near + View.transform.right * 10f) - View.WorldToScreenPoint(near)).magnitude;
            float widthFar = (View.WorldToScreenPoint(far + View.transform.right * 10f) - View.WorldToScreenPoint(far)).magnitude;
            Check(View.orthographic && Mathf.Abs(widthNear - widthFar) < 0.01f, "Not a true orthographic view");

            // Capture the view at this sweep angle.
            Busy = false;
            yield return CaptureTest(folder, "view");

            // Bring the body back level before later geometry checks ray against it.
            Busy = true;
            // Six opposite steps undo half of the twelve-step sweep, and FitView then reframes the
            // body.
            for (int x = 0; x < 6; x++) OrbitBy(0f, -20f);
            FitView();
            yield return null;
            yield return null;

            // Measure tool checks: two picks must add a line to the plan, and leaving
            // measure mode must leave no measurement in progress.
            SetMeasureTool(true);
            // Lines are counted before and after, so any lines already in the plan do not affect
            // the check.
            int linesBefore = Plan.items.FindAll(delegate(PlanItem i) { return i.type == PlanItem.LINE; }).Count;
            Transform shaft = modelObjects[body.assetId].transform;
            // The picks lie at local y 10 and -60 on the model, 70 local units apart, and are
            // projected to screen as the two clicks.
            Vector3 shaftBase = View.WorldToScreenPoint(shaft.TransformPoint(new Vector3(0f, 10f, 0f)));
            Vector3 shaftApex = View.WorldToScreenPoint(shaft.TransformPoint(new Vector3(0f, -60f, 0f)));
            MeasurePick(new Vector2(shaftBase.x, shaftBase.y));
            MeasurePick(new Vector2(shaftApex.x, shaftApex.y));
            PlanItem drawn = Plan.items.FindLast(delegate(PlanItem i) { return i.type == PlanItem.LINE; });
            Check(Plan.items.FindAll(delegate(PlanItem i) { return i.type == PlanItem.LINE; }).Count == linesBefore + 1 &&
                drawn != null && Vector3.Distance(drawn.position, drawn.end) > 1f, "Dragging with the measure tool did not make a line");

            // The in-progress measurement is set by hand so the capture shows a rubber-band line
            // with its hover point 5 units above the drawn end.
            measureHasStart = true;
            measureStart = drawn.position;
            measureHover = drawn.end + Vector3.up * 5f;
            measureHoverValid = true;
            tab = 0;
            Busy = false;
            yield return CaptureTest(folder, "measure");

            Busy = true;
            SetMeasureTool(false);
            Check(!measuring && !measureHasStart, "Leaving measure mode left a measurement in progress");

            // Paint: a click becomes a by-itself primitive that follows the object it begins
            // on, carries the chosen colour, and gets a real mesh built around its points.
            paintColor = new Vector3(0.88f, 0.22f, 0.18f);
            paintWidth = 3f;
            paintNote = PaintMeanings[0].note;
            SetPaintTool(1);
            int strokesBefore = PaintCount;
            // A press at +20, six drags stepping 8 pixels left to -28 and a release at -28 make
            // eight pointer events for one stroke.
            PaintPointer(pointerAt(20f), 0);
            for (int x = 1; x <= 6; x++) PaintPointer(pointerAt(20f - x * 8f), 1);
            PaintPointer(pointerAt(-28f), 2);
            Check(PaintCount == strokesBefore + 1, "A brush drag did not add a stroke");
            PaintStroke line = Strokes[PaintCount - 1];
            // The literal "Crack" must equal PaintMeanings[0].note, which was chosen as the note
            // above.
            Check(line.points.Count > 1 && line.assetId == body.assetId && line.note == "Crack", "The stroke did not take the selected colour, object or note");
            Check(PaintObjectCount == PaintCount, "Each primitive did not build its own mesh");

            // A shape of 1 makes the next drag a flood fill; the check below expects it stored as
            // mode 1.
            paintShape = 1;
            paintWidth = 6f;
            paintColor = new Vector3(0.22f, 0.7f, 0.3f);
            paintNote = PaintMeanings[1].note;
            PaintPointer(pointerAt(-40f), 0);
            for (int x = 1; x <= 5; x++) PaintPointer(pointerAt(-40f - x * 6f), 1);
            PaintPointer(pointerAt(-70f), 2);
            PaintStroke area = Strokes[PaintCount - 1];
            Check(area.mode == 1 && area.note == PaintMeanings[1].note, "Flood fill did not keep its colour and note");
            // The last entry of paintObjects is taken to be the flood fill's object, since it was
            // painted most recently.
            MeshFilter flood = paintObjects[paintObjects.Count - 1].GetComponent<MeshFilter>();
            Check(flood != null && flood.sharedMesh != null && flood.sharedMesh.triangles.Length != 0, "Flood fill built no patch");
            Check(paintObjects[paintObjects.Count - 1].transform.parent == modelObjects[body.assetId].transform, "Flood fill was not parented to its object");

            paintShape = 0;
            paintWidth = 3f;
            Busy = false;
            yield return CaptureTest(folder, "paint");
            Busy = true;

            // Hiding all marks must empty paintObjects, and showing them again must rebuild at
            // least as many objects as before.
            int paintedObjects = paintObjects.Count;
            SetAllMarksVisible(false);
            Check(!AnyMarkShown && paintObjects.Count == 0, "Switching the floor off left paint drawn");
            SetAllMarksVisible(true);
            Check(AnyMarkShown && paintObjects.Count >= paintedObjects, "Switching the floor on did not redraw paint");

            // The check needs no mark shown after the first Undo(false) and marks shown again
            // after the second.
            Undo(false);
            bool wasGone = !AnyMarkShown;
            Undo(false);
            Check(wasGone && AnyMarkShown, "Undo did not remove and restore a stroke");

            Busy = false;
            panelScroll = new Vector2(0f, 600f);
            yield return null;
            yield return null;
            yield return CaptureTest(folder, "scrolled");
            Busy = true;
            panelScroll = Vector2.zero;

            List<int> oldCuts = new List<int>();
            // Cut modes are saved by list position and zeroed, so the restore at 457 relies on
            // Plan.items keeping the same count and order.
            foreach (PlanItem item in Plan.items) { oldCuts.Add(item.cutMode); item.cutMode = 0; }
            ApplyCut();
            FocusStroke(PaintCount - 1);
            // The distance is kept to at least 30; a large extent raises it, for example extent
            // 200 gives 90.
            distance = Mathf.Max(30f, extent * 0.45f);
            yield return null;
            yield return null;
            Busy = false;
            yield return CaptureTest(folder, "cut");
            Busy = true;

            for (int x = 0; x < Plan.items.Count; x++) Plan.items[x].cutMode = oldCuts[x];
            ApplyCut();
            FitView();
            int keptBeforeRedraw = PaintCount;
            // The point count identifies the last stroke, so the redo check confirms the same
            // stroke returned and not just the count.
            int lastStroke = Strokes[keptBeforeRedraw - 1].points.Count;
            Undo(false);
            Check(PaintCount == keptBeforeRedraw - 1, "Undo did not walk back past the restore");
            // Undo(true) redoes the step that Undo(false) just removed.
            Undo(true);
            Check(PaintCount == keptBeforeRedraw && Strokes[keptBeforeRedraw - 1].points.Count == lastStroke, "Redo did not bring back the restored mark");

            // Save and reopen: the marks must live in the plan, not in the renderer.
            Dirty = true;
            // The reload check expects the brush stroke second to last and the flood fill last,
            // each with its own object again.
            yield return SavePlan();
            Check(string.IsNullOrEmpty(Error), "Saving the painted plan failed");
            yield return OpenProject(CurrentProject);
            yield return AwaitBackgroundCt();
            Check(PaintCount == keptBeforeRedraw && Strokes[PaintCount - 2].note == "Crack" &&
                Strokes[PaintCount - 2].mode == 0 && Strokes[PaintCount - 1].mode == 1 &&
                PaintObjectCount == keptBeforeRedraw, "The painting did not reload or reattach to its model");

            // Eraser drops the flood patch.
            SetPaintTool(2);
            // The eraser press is placed at the flood fill's anchor projected to screen, and must
            // remove exactly that one stroke.
            Vector3 fpSpot = View.WorldToScreenPoint(StrokeAnchor(Strokes[keptBeforeRedraw - 1]));
            PaintPointer(new Vector2(fpSpot.x, fpSpot.y), 0);
            Check(PaintCount == keptBeforeRedraw - 1, "Eraser did not remove the flood patch");
            SetPaintTool(0);
            Dirty = true;
            // Saving again stores the plan without the erased patch.
            yield return SavePlan();

            tab = 0;
            selected = -1;
            FitView();
        }

        delegate bool EnumWindowsProc(IntPtr window, IntPtr parameter);

        [StructLayout(LayoutKind.Auto)]
        private struct SegmentLines {
            public List<CtSegment> lines;
        }

        /// <summary>
        /// The names and swatch colours of the presets the paint panel offers.
        /// </summary>
        public struct PaintMeaning {
            public string note;
            /// <summary>0xRRGGBB.</summary>
            public int rgb;
            /// <summary>
            /// Each channel is rounded to 0..255 and shifted into place. For example, colour (1,
            /// 0.5, 0) gives 255&lt;&lt;16, then Mathf.RoundToInt(127.5) = 128 shifted by 8, then
            /// 0, which is 0xFF8000. Channels outside 0..1 spill into the neighbouring bits.
            /// </summary>
            public PaintMeaning(Color color, string note) { this.note = note; rgb = (Mathf.RoundToInt(color.r * 255) << 16) | (Mathf.RoundToInt(color.g * 255) << 8) | Mathf.RoundToInt(color.b * 255); }
        }

        /// <summary>
        /// Zero means no popup, which matches the popupKind == 0 check made after a date is picked.
        /// </summary>
        enum PopupKind {
            None = 0,
            Choice = 1,
            Calendar = 2
        }
    }
}
