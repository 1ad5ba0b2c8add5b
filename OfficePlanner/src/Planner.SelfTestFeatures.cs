/*
 * Runs scripted UI checks on the planner as coroutines. Each step sets planner state directly and
 * yields frames so drawing and input code can run. It then calls Check, which throws when a
 * condition fails, and CaptureTest, which saves a screenshot into the given folder.
 * ImageCloseSelfTest confirms the image viewer closes from its close button and from a key press.
 * FeatureSelfTest goes in a fixed order through angle measuring, CT notes, CT warnings,
 * side-by-side comparison, a concurrent edit by a second login, chat unread counts and draft
 * recovery, and later sections build on the plan, peer connection and notes left by earlier ones.
 */
using System.Collections;
using UnityEngine;

namespace OfficePlanner {
    public partial class Planner : MonoBehaviour {
        /// <summary>
        /// Opens the viewer on a 4x4 texture, closes it with a click, reopens it, then closes it
        /// with a key press. CtVisible is read first because it only changes the failure message.
        /// The texture and imageOpen are cleaned up at the end whether or not the check passed.
        /// </summary>
        private IEnumerator ImageCloseSelfTest(string folder) {
            bool ctShown = CtVisible;
            imageTexture = new Texture2D(4, 4);
            imageTitle = SR.D("", 204);
            imageOpen = true;
            Busy = false;
            // Four frames let the viewer draw before the screenshot.
            for (int i = 0; i < 4; i++) yield return null;
            yield return CaptureTest(folder, SR.D("", 121));
            // Rebuilds the viewer window rectangle: 16 px in from each side and 80 px from the
            // top, with the height shrunk by both bars and a 32 px margin.
            Rect window = new Rect(16f, 80f, W - 32f, H - TopBar - StatusBar - 32f);
            // The close button is 108x40, placed 124 px left of the window's right edge and 12 px
            // below its top. Its center is multiplied by Scale to get the window coordinate that
            // ClickWindow expects.
            yield return ClickWindow(new Rect(window.xMax - 124f, window.y + 12f, 108f, 40f).center * Scale);
            for (int i = 0; i < 3; i++) yield return null;
            // The click result is stored now because imageOpen is forced back to true next, so the
            // key press can be tested on its own.
            bool clicked = !imageOpen;
            imageOpen = true;
            for (int i = 0; i < 3; i++) yield return null;
            // Sends key code 0x1B to the reopened viewer.
            yield return PressKey(0x1B, 0);
            for (int i = 0; i < 3; i++) yield return null;
            // Passes only if the click closed the viewer and the key press closed it again.
            Check(clicked && !imageOpen, SR.D("", 216) + (ctShown ? SR.D("", 10) : "") + SR.D("", 116));
            imageOpen = false;
            Object.Destroy(imageTexture);
            imageTexture = null;
            Busy = true;
        }

        /// <summary>
        /// A second PlannerApi with the same base URL logs in with the surgeon account from access.
        /// It acts as another user whose reads and writes the local planner must notice.
        /// </summary>
        private IEnumerator FeatureSelfTest(string folder, DemoAccess access) {
            PlannerApi peer = new PlannerApi { BaseUrl = Api.BaseUrl };
            yield return peer.Request(SR.D("", 128), SR.D("", 136), new LoginRequest { username = access.surgeon.username, password = access.surgeon.password }, null, null, 90, null);
            // Later peer requests send this token.
            peer.Token = peer.Read<LoginResponse>().token;
            // Resets the tab, selection, orbit and framing so screen projections and screenshots
            // start from a known view.
            tab = 0;
            selected = -1;
            orbit = Quaternion.Euler(12f, 20f, 0f);
            FitView();
            ctNoteLabels = true;
            yield return null;
            yield return null;

            // Angle measuring
            Check(Mathf.Abs(AngleAt(new Vector3(10f, 0f, 0f), Vector3.zero, new Vector3(0f, 7f, 0f)) - 90f) < 0.001f
                && Mathf.Abs(AngleAt(new Vector3(5f, 0f, 0f), Vector3.zero, new Vector3(5f, 5f, 0f)) - 45f) < 0.001f, SR.D("", 221));
            // AngleAt takes the vertex as its middle argument; the check above expects (10,0,0)
            // and (0,7,0) about the origin to give 90°, and (5,0,0) and (5,5,0) to give 45°. Here
            // two points, 10 above and 60 below the first model's origin in its local space, are
            // projected to screen for the picks below.
            Transform model = modelObjects[Plan.models[0].assetId].transform;
            Vector3 top = View.WorldToScreenPoint(model.TransformPoint(new Vector3(0f, 10f, 0f)));
            Vector3 bottom = View.WorldToScreenPoint(model.TransformPoint(new Vector3(0f, -60f, 0f)));
            SetMeasureTool(true, true);
            // The item count taken before picking lets the check confirm that exactly one item was
            // added.
            int angleCount = Plan.items.FindAll(item => item.type == SR.D("", 233)).Count;
            // The first two picks set the start and the vertex, so the tool must still be waiting
            // for a third point.
            MeasurePick(new Vector2(top.x, top.y));
            MeasurePick(new Vector2(bottom.x, bottom.y));
            Check(measuring && measureAngle && measureHasStart && angleHasVertex, SR.D("", 183));
            // Picking the top point again completes the angle.
            MeasurePick(new Vector2(top.x, top.y));
            PlanItem angle = Plan.items.FindLast(item => item.type == SR.D("", 19));
            Check(Plan.items.FindAll(item => item.type == SR.D("", 253)).Count == angleCount + 1 && angle != null && !angle.ctContour, SR.D("", 203));
            // The code treats angle.rotation as the vertex, as the AngleAt call below shows. The
            // arm is rotated 48° about the camera's forward projected perpendicular to it and
            // shortened to 0.8 of its length, so the result must measure 48° whatever the arm's
            // length.
            Vector3 arm = (angle.position - angle.rotation).normalized;
            Vector3 axis = Vector3.ProjectOnPlane(View.transform.forward, arm).normalized;
            angle.end = angle.rotation + (angle.position - angle.rotation).magnitude * 0.8f * (Quaternion.AngleAxis(48f, axis) * arm);
            RebuildItems();
            float degrees = AngleAt(angle.position, angle.rotation, angle.end);
            Check(Mathf.Abs(degrees - 48f) < 0.5f, SR.D("", 49) + degrees.ToString(SR.D("", 191)));
            SetMeasureTool(false);
            Busy = false;
            // Busy is cleared only around the capture and set again right after; every capture in
            // these tests follows this pattern.
            yield return CaptureTest(folder, SR.D("", 62));
            Busy = true;

            // CT notes
            if (BoundCtPlane == null) {
                // Binds a plane only if none is bound, because the notes below are placed on the
                // bound plane.
                BindCtPlane();
            }
            SetCtWindow(true);
            InvalidateCt();
            for (int i = 0; i < 4; i++) yield return null;
            // Waits for the slice to render, then two more frames, so ctImageRect holds the drawn
            // image rectangle before it is used.
            yield return AwaitCtRender();
            yield return null;
            yield return null;
            Vector2 probe = ctImageRect.center + new Vector2(37f, -21f);
            // An image point 37 px right of and 21 px above the center must survive
            // image→world→image within 0.01 px.
            Check(Vector2.Distance(CtWorldToImage(CtImageToWorld(probe, ctImageRect), ctImageRect), probe) < 0.01f, SR.D("", 24));
            int noteCount = Plan.items.FindAll(IsCtNote).Count;
            SetCtNoteTool(1);
            ctNoteText = SR.D("", 159);
            // Feeds CtNoteInput a synthetic press, drag and release from (-20,30) to (50,-40)
            // relative to the image center. The real Event.current is saved and restored so IMGUI
            // code later in the frame sees the original event.
            Event realEvent = Event.current;
            Event.current = new Event { type = EventType.MouseDown, button = 0, mousePosition = ctImageRect.center + new Vector2(-20f, 30f) };
            CtNoteInput(ctImageRect);
            Event.current = new Event { type = EventType.MouseDrag, button = 0, mousePosition = ctImageRect.center + new Vector2(50f, -40f) };
            CtNoteInput(ctImageRect);
            Event.current = new Event { type = EventType.MouseUp, button = 0, mousePosition = ctImageRect.center + new Vector2(50f, -40f) };
            CtNoteInput(ctImageRect);
            Event.current = realEvent;
            PlanItem arrow = Plan.items.FindLast(IsCtNote);
            // The new arrow note must carry the text set above, have cutMode 0 and be longer than
            // 1 unit.
            Check(Plan.items.FindAll(IsCtNote).Count == noteCount + 1 && arrow.label == SR.D("", 224) && arrow.cutMode == 0 && Vector3.Distance(arrow.position, arrow.end) > 1f, SR.D("", 240));
            CtPlane plane = new CtPlane(BoundCtPlane);
            // Adds a circle note (mode 1) whose two points lie 8 units apart along the plane's u
            // axis at v = -8. Both notes must then count as lying on the current slice.
            AddCtNote(plane.origin + plane.u * -12f + plane.v * -8f, plane.origin + plane.u * -4f + plane.v * -8f, 1, SR.D("", 174));
            PlanItem circle = Plan.items.FindLast(IsCtNote);
            Check(circle.cutMode == 1 && CtNoteOnSlice(arrow, plane) && CtNoteOnSlice(circle, plane), SR.D("", 233));
            AddCtNote(plane.origin + plane.u * 12f, plane.origin + plane.u * 18f, 1, SR.D("", 168));
            // After SetCtCircleDiameter(24), every circle note must have its two points 12 apart,
            // half the diameter, including the circle just added 6 apart.
            SetCtCircleDiameter(24f);
            Check(Plan.items.FindAll(item => IsCtNote(item) && item.cutMode == 1)
                .TrueForAll(item => Mathf.Abs(Vector3.Distance(item.position, item.end) - 12f) < 0.001f), SR.D("", 162));
            SetCtNoteTool(0);
            tab = 5;
            // A vertical scroll of 2000 pushes the panel to its end for the screenshot.
            panelScroll = new Vector2(0f, 2000f);
            Busy = false;
            yield return CaptureTest(folder, SR.D("", 59));
            // Moves the hover probe down the CT window from y+140 to y+210 in 10 px steps, at most
            // 8 positions, waiting 0.4 s at each. It stops at the first position where tipKey
            // matches either expected key.
            float dy = 140f;
            while (dy <= 210f) {
                effectProbe = new Vector2(ctWindowRect.x + 95f, ctWindowRect.y + dy);
                yield return new WaitForSeconds(0.4f);
                if (tipKey == SR.D("", 36) || tipKey == SR.D("", 168)) {
                    break;
                }
                dy += 10f;
            }
            yield return CaptureTest(folder, SR.D("", 221));
            Check(tipKey == SR.D("", 140) || tipKey == SR.D("", 104), SR.D("", 33) + tipKey);
            effectProbe = null;
            Busy = true;
            // Moving the slice 15 units takes the arrow off it; ShowCtNote must bring the slice
            // back to the arrow and open the CT view.
            MoveCt(15f);
            Check(!CtNoteOnSlice(arrow, new CtPlane(BoundCtPlane)), SR.D("", 117));
            ShowCtNote(arrow);
            Check(CtNoteOnSlice(arrow, new CtPlane(BoundCtPlane)) && Plan.ct.open, SR.D("", 216));
            yield return SavePlan();
            Check(string.IsNullOrEmpty(Error), SR.D("", 166));
            // After saving, the peer reads the plan to confirm the notes reached the server.
            yield return peer.Request(SR.D("", 140), Endpoint + SR.D("", 22), null, null, null, 90, null);
            PlanResponse peerPlan = peer.Read<PlanResponse>();
            Check(peerPlan.plan.items.Exists(item => item.type == SR.D("", 67) && item.label == SR.D("", 224))
                && peerPlan.plan.items.Exists(item => item.type == SR.D("", 43)), SR.D("", 211));

            // CT warnings
            string reducedWarning = SR.D("", 236);
            Check(CtWasReduced(reducedWarning) && CtOwnWarning(reducedWarning) == "" && !CtWasReduced(SR.D("", 47))
                && CtOwnWarning(SR.D("", 229)) == "" && CtOwnWarning(SR.D("", 75)) == SR.D("", 13), SR.D("", 99));
            // The header warning is swapped for a screenshot and then restored, so the real volume
            // keeps its own text.
            string realWarning = ctVolume.header.warning;
            ctVolume.header.warning = reducedWarning;
            tab = 5;
            panelScroll = Vector2.zero;
            Busy = false;
            yield return CaptureTest(folder, SR.D("", 70));
            Busy = true;
            ctVolume.header.warning = realWarning;
            // Labels are turned off for one screenshot; the check confirms notes still exist while
            // hidden, then labels are switched back on.
            SetCtNoteLabels(false);
            tab = 5;
            panelScroll = new Vector2(0f, 2000f);
            Busy = false;
            yield return CaptureTest(folder, SR.D("", 56));
            Busy = true;
            Check(!ctNoteLabels && Plan.items.Exists(IsCtNote), SR.D("", 78));
            SetCtNoteLabels(true);
            tab = 0;
            panelScroll = Vector2.zero;
            SetCtWindow(false);

            // Side-by-side comparison
            AssetInfo second = System.Array.Find(assets, asset => asset.kind == SR.D("", 65) && asset.folder == SR.D("", 71));
            // The second model is loaded only when the plan does not already hold it, so a rerun
            // does not add a duplicate.
            if (second != null && !Plan.models.Exists(m => m.assetId == second.id)) {
                yield return LoadAssetModel(second);
            }
            // Each of two variants is uploaded from the test folder only when ComparableVariants
            // lacks it. This guarantees the two-variant minimum checked next.
            foreach (string variant in new[] { SR.D("", 63), SR.D("", 209) }) {
                if (!ComparableVariants().Contains(variant)) {
                    yield return Upload(SR.D("", 227) + variant + SR.D("", 112), System.IO.File.ReadAllBytes(System.IO.Path.Combine(folder, SR.D("", 40))), variant);
                }
            }
            Check(ComparableVariants().Count >= 2, SR.D("", 243) + string.Join(SR.D("", 222), ComparableVariants().ToArray()));
            SetCompare(true);
            yield return null;
            yield return null;
            // Finds the plan model shown on each side by matching each model's variant to
            // compareLeft and compareRight.
            string leftModel = Plan.models.Find(m => VariantOf(m.assetId) == compareLeft).assetId;
            string rightModel = Plan.models.Find(m => VariantOf(m.assetId) == compareRight).assetId;
            // Side by side means both cameras are the same width and the comparison camera starts
            // to the right of the main one.
            bool sideBySide = compareOn && compareView != null && compareView.enabled
                && Mathf.Abs(View.rect.width - compareView.rect.width) < 0.0001f
                && compareView.rect.x > View.rect.x;
            Check(sideBySide, SR.D("", 231));
            // Each model sits on its own layer, and each camera's culling mask clears the other
            // side's bit, so neither view draws the other model.
            Check(modelObjects[leftModel].layer == LeftLayer && modelObjects[rightModel].layer == RightLayer
                && (View.cullingMask & (1 << RightLayer)) == 0 && (compareView.cullingMask & (1 << LeftLayer)) == 0, SR.D("", 100));
            // Both cameras share position and orthographic size, so the two views show the same
            // framing.
            Check(compareView.transform.position == View.transform.position
                && Mathf.Approximately(compareView.orthographicSize, View.orthographicSize), SR.D("", 1));
            Busy = false;
            yield return CaptureTest(folder, SR.D("", 47));
            Busy = true;
            SetCompare(false);
            yield return null;
            // Turning the mode off must restore a mask of -1 (all layers) and return the right
            // model to layer 0.
            Check(!compareOn && View.cullingMask == -1 && modelObjects[rightModel].layer == 0, SR.D("", 227));

            // Newer version from another user
            yield return SavePlan();
            // The peer saves a plan with changed notes and an added item against the revision it
            // just read, making the server one revision ahead of the local copy.
            yield return peer.Request(SR.D("", 197), Endpoint + SR.D("", 237), null, null, null, 90, null);
            peerPlan = peer.Read<PlanResponse>();
            peerPlan.plan.notes = SR.D("", 76);
            peerPlan.plan.items.Add(new PlanItem { type = SR.D("", 105), label = SR.D("", 238), position = center });
            yield return peer.Request(SR.D("", 25), Endpoint + SR.D("", 104), new SaveRequest { revision = peerPlan.revision, plan = peerPlan.plan }, null, null, 90, null);
            Check(string.IsNullOrEmpty(peer.Error), SR.D("", 104));
            // A local, unsaved change is recorded with an undo snapshot so that pulling has local
            // edits to keep.
            string snapshot = PlanSnapshot();
            Plan.items.Add(new PlanItem { type = SR.D("", 222), label = SR.D("", 37), position = center, end = center + Vector3.right * 20f });
            Remember(snapshot);
            RebuildItems();
            yield return Poll();
            // Poll must report the newer version, with revision equal to the peer's revision + 1,
            // and name the user who saved it.
            Check(newerVersion && newerRevision == peerPlan.revision + 1 && !string.IsNullOrEmpty(newerName), SR.D("", 164) + newerName);
            tab = 0;
            panelScroll = Vector2.zero;
            Busy = false;
            yield return CaptureTest(folder, SR.D("", 170));
            Busy = true;
            // After pulling, both the peer's item and the local item must be present and the notes
            // must be updated. The revision must match the server, and Dirty must stay set because
            // the local item is still unsaved.
            yield return PullNewerVersion(true);
            Check(Plan.notes == SR.D("", 106)
                && Plan.items.Exists(item => item.label == SR.D("", 66))
                && Plan.items.Exists(item => item.label == SR.D("", 120))
                && Revision == peerPlan.revision + 1 && Dirty && !newerVersion, SR.D("", 44));
            yield return SavePlan();
            Check(string.IsNullOrEmpty(Error) && !Dirty, SR.D("", 113));
            int conflicts = 0;
            // MergePlans is given three plan strings and counts conflicts through the ref
            // argument; this case must give exactly one conflict and the expected notes.
            string merged = MergePlans(SR.D("", 250), SR.D("", 165), SR.D("", 162), ref conflicts);
            Check(JsonUtility.FromJson<PlanDocument>(merged).notes == SR.D("", 135) && conflicts == 1, SR.D("", 99));

            // Chat unread count and read receipts
            yield return peer.Request(SR.D("", 107), Endpoint + SR.D("", 237), new CommentRequest { body = SR.D("", 228), item_id = "" }, null, null, 90, null);
            yield return RefreshDetails();
            Check(ChatUnread == 1, SR.D("", 215));
            tab = 2;
            Busy = false;
            // With the chat tab shown and Busy cleared, the loop waits up to 10 s of real time for
            // the unread count to reach zero and marking to finish.
            float deadline = Time.realtimeSinceStartup + 10f;
            while ((ChatUnread > 0 || chatMarking) && Time.realtimeSinceStartup < deadline) {
                yield return null;
            }
            Busy = true;
            Check(ChatUnread == 0, SR.D("", 250));
            commentText = SR.D("", 29);
            yield return PostComment();
            // The peer fetches the discussion and then posts an empty object, after which the
            // local comment's read receipt must show it was read.
            yield return peer.Request(SR.D("", 65), Endpoint + SR.D("", 45), null, null, null, 90, null);
            yield return peer.Request(SR.D("", 151), Endpoint + SR.D("", 241), new object(), null, null, 90, null);
            yield return RefreshDetails();
            CommentInfo posted = System.Array.Find(comments, c => c.body == SR.D("", 252));
            Check(posted != null && ReadReceipt(posted).StartsWith(SR.D("", 67)), SR.D("", 140) + (posted == null ? "" : ReadReceipt(posted)));
            tab = 2;
            panelScroll = Vector2.zero;
            Busy = false;
            yield return CaptureTest(folder, SR.D("", 230));
            Busy = true;
            // A further peer comment must appear as one unread message in the project list entry.
            yield return peer.Request(SR.D("", 240), Endpoint + SR.D("", 40), new CommentRequest { body = SR.D("", 65), item_id = "" }, null, null, 90, null);
            yield return RefreshProjects();
            Check(ExtraOf(CurrentProject).unread == 1, SR.D("", 154));

            // Draft recovery
            tab = 0;
            // draftTesting is set for the whole draft section and cleared only after the final
            // save.
            draftTesting = true;
            try {
                // Any earlier draft folder is deleted first; a failed delete is ignored.
                if (System.IO.Directory.Exists(DraftFolder)) {
                    System.IO.Directory.Delete(DraftFolder, true);
                }
            } catch {
            }
            // Changes the notes with an undo snapshot, then writes a draft that must produce a
            // file at DraftPath.
            snapshot = PlanSnapshot();
            Plan.notes = SR.D("", 226);
            Remember(snapshot);
            WriteDraft();
            Check(System.IO.File.Exists(DraftPath(CurrentProject.id)), SR.D("", 30));
            // Dirty is cleared before reopening the project.
            Dirty = false;
            yield return OpenProject(CurrentProject);
            yield return AwaitBackgroundCt();
            // Reopening must raise a confirmation with the expected title while the notes do not
            // yet hold the draft's text.
            Check(confirmAction != null && confirmTitle == SR.D("", 75) && Plan.notes != SR.D("", 221), SR.D("", 207));
            Busy = false;
            yield return CaptureTest(folder, SR.D("", 112));
            Busy = true;
            PlanDraft draft = ReadDraft();
            // The pending confirmation callbacks are dropped and the draft is restored directly,
            // so the prompt cannot run a second time.
            confirmAction = null;
            confirmCancel = null;
            yield return RestoreDraft(draft);
            Check(Plan.notes == SR.D("", 26) && Dirty, SR.D("", 45));
            yield return SavePlan();
            // A successful save must also remove the draft file.
            Check(string.IsNullOrEmpty(Error) && !System.IO.File.Exists(DraftPath(CurrentProject.id)), SR.D("", 57));
            draftTesting = false;
            yield return null;
        }
    }
}
