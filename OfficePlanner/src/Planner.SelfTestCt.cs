/*
 * Runs an end-to-end CT self-test as one coroutine, driving the planner through import, display,
 * zoom, slicing, movement, overlays, view buttons, save and reopen, and a floating editor window.
 * Each step changes state, waits with AwaitCtRender or a frame where a render is needed, then
 * asserts the result through Check. The steps share the planner's Plan, BoundCtPlane, ctVolume and
 * the ct* display fields, so they depend on running in the written order. Busy is cleared only
 * around each CaptureTest call and set again afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Expects Plan.models to hold at least one model; its position is recorded to prove later
        /// CT steps never move it.
        /// </summary>
        IEnumerator CtSelfTest(string folder, DemoAccess access)
        {
            Vector3 position = Plan.models[0].position;
            SetModelSeeThrough(true);
            // The importer mode follows the data on disk: "dicom-folder" when folder/ct/ct is a
            // directory, otherwise "dicom-file" for the same path.
            ctSource = folder + "/ct/ct"; yield return ImportCt(Directory.Exists(ctSource) ? "dicom-folder" : "dicom-file");
            Check(ctVolume != null && ctVolume.Z == 80 && !string.IsNullOrEmpty(Plan.ct.assetId), "CT importer did not create a saved AC-PC volume");
            Check(!Dirty, "CT import should leave a clean existing project");

            // A separate API client logs in as the surgeon account from access and uses the
            // returned token to read the model back from the server.
            PlannerApi api = new PlannerApi
            {
                BaseUrl = Api.BaseUrl
            };
            yield return api.Request("POST", "/api/login", new LoginRequest
            {
                username = access.surgeon.username,
                password = access.surgeon.password
            });
            api.Token = api.Read<LoginResponse>().token;
            yield return api.Request("GET", Endpoint + "/model", null);
            // Compares the server's CT asset id with the local one, so the upload must have
            // finished before the query.
            Check(string.IsNullOrEmpty(api.Error) && api.Read<PlanResponse>().plan.ct.assetId == Plan.ct.assetId, "model query must include completed CT metadata");
            Check(Plan.models[0].position == position && !Plan.models[0].registered, "CT import must not move or register the imported model");
            RebuildScene();
            // The scene is rebuilt first so the x scale read here comes from the current CT-aware
            // scene.
            Check(modelObjects[Plan.models[0].assetId].transform.localScale.x < 0f, "CT z-sort must preserve negative model determinant");

            Vector3 originalPatientPosition = Plan.ct.patientPosition;
            // Moves the scan origin by (1200, -800, 350) so centering must track the transformed
            // ctVolume.Center; the original is restored before the remaining steps.
            Plan.ct.patientPosition += new Vector3(1200, -800, 350);
            CenterCtPlane();
            Check(Vector3.Distance(BoundCtPlane.position, CtPatientToWorld.MultiplyPoint3x4(ctVolume.Center)) < 0.0001f && Plan.models[0].position == position, "CT centering should follow the scan and leave models unchanged");
            Plan.ct.patientPosition = originalPatientPosition;
            CenterCtPlane();
            Check(BoundCtPlane != null && Plan.items.Contains(BoundCtPlane), "CT import should add one CT plane");
            Check(CaptureCtMeshes().Count == 2, "CT pointer hits must be foreground-only and attached to CT metadata");
            Plan.models[0].registered = true;
            // These window values are checked again after reopening (width 1500, windowX 420),
            // which proves they are saved with the plan.
            Plan.ct.width = 1500; Plan.ct.level = 300; Plan.ct.windowX = 420;
            Check(ctIn3d && Plan.ct.open, "CT 3D default must open its editors");
            RebuildScene();
            // Tab 5 with no selection is the state the following render and contour checks are
            // taken in.
            tab = 5; selected = -1;
            yield return AwaitCtRender();
            Check(ctLines.Count == 0, "CT 3D must not show contour lines");
            SetCtOverlay(true);
            yield return AwaitCtRender();
            Check(ctLines.Count > 0, "CT contours must be built from the shared CT sampler");
            yield return null;

            Material m = modelObjects[Plan.models[0].assetId].GetComponent<Renderer>().sharedMaterial;
            // See-through is judged from the shared material: _Cull of 0 and alpha at or below
            // about 0.4.
            Check(CtQuadShown && m.GetFloat("_Cull") == 0 && m.color.a <= 0.401f, "3D CT should be a plane texture over a transparent model");
            SetModelSeeThrough(false);
            Check(Mathf.Approximately(m.color.a, Plan.models[0].opacity), "unselecting model see-through must restore its normal opacity");
            Busy = false;
            yield return CaptureTest(folder, "ct");
            Busy = true;
            SetModelSeeThrough(true);
            Check(m.color.a <= 0.401f, "CT zoom self-test should restore its temporary model see-through");
            // Even with zoom 3 and pan (25, -25), the shown pan must land within 1% of the span
            // from the projected content center.
            Plan.ct.zoom = 3; Plan.ct.panX = 25; Plan.ct.panY = -25; InvalidateCt();
            yield return AwaitCtRender();
            Vector2 pan = new CtPlane(BoundCtPlane).Project(CtPatientToWorld.MultiplyPoint3x4(ctVolume.ContentCenter));
            Check(Vector2.Distance(ctShownPan, pan) < ctShownSpan * .01f, "CT pan should use the content window");
            // Zoom and pan are reset before the current span and zoom are recorded as the baseline
            // for the halving and quartering checks below.
            Plan.ct.zoom = 1; Plan.ct.panX = Plan.ct.panY = 0;
            Vector3 plane = BoundCtPlane.position;
            float span = ctShownSpan, zoom = ctZoom;
            // While the CT is pinned, this call must leave ctZoom unchanged; only after
            // PinCt(false) does the same call take effect.
            SetCtZoom(zoom * 2, Vector2.zero);
            Check(ctZoom == zoom, "CT zoom changes must be ignored while an item is pinned");
            PinCt(false);
            SetCtZoom(zoom * 2, Vector2.zero);
            yield return AwaitCtRender();
            // Doubling the zoom halves the shown span, e.g. a 200 span becomes 100, while pan and
            // plane position stay put.
            Check(Mathf.Abs(ctShownSpan - span / 2) < .01f && Vector2.Distance(ctShownPan, pan) < .01f && BoundCtPlane.position == plane, "2D sampling must use the actual patch");
            Check(ct3dReady && Mathf.Abs(ct3dSpan - CtBaseSpan) < .01f, "3D CT must remain at its base field of view");
            // Four times the base zoom with a 0.25 horizontal offset must quarter the span and
            // shift the shown pan to a larger x.
            SetCtZoom(zoom * 4, new Vector2(.25f, 0));
            yield return AwaitCtRender();
            Check(ctShownPan.x > pan.x && Mathf.Abs(ctShownSpan - span / 4) < .01f, "2D zoom or pan without pinning must resample from the source volume");
            Busy = false;
            yield return CaptureTest(folder, "ctzoom2");
            Busy = true;
            // Resetting must pin again and bring the span back to the baseline, with pan at the
            // projected content center.
            ResetCtView();
            yield return AwaitCtRender();
            pan = new CtPlane(BoundCtPlane).Project(CtPatientToWorld.MultiplyPoint3x4(ctVolume.ContentCenter));
            Check(ctPinned && Vector2.Distance(ctShownPan, pan) < ctShownSpan * .01f && Mathf.Abs(ctShownSpan - span) < .01f && ct3dReady, "2D pinning must retain its source field of view for 3D");
            // Modes 1, 2 and 0 are checked as planes only, neither, and both; UpdateCtQuad
            // refreshes the layers before each check.
            SetCtOnModel(1);
            yield return AwaitCtRender();
            UpdateCtQuad();
            Check(ctIn3d && ctPlaneOnly && CtPlaneShown, "3D planes only mode must display the cut plane mesh");
            SetCtOnModel(2);
            UpdateCtQuad();
            Check(!ctIn3d && !CtQuadShown && !CtPlaneShown, "Neither CT view mode must hide both cut plane layers");
            SetCtOnModel(0);
            yield return AwaitCtRender();
            UpdateCtQuad();
            Check(ctIn3d && !ctPlaneOnly && CtQuadShown, "Both CT view mode must restore the renderer-backed cut plane with minimal contours");

            Busy = false;
            yield return CaptureTest(folder, "cttexture");
            Busy = true;
            yield return ImageCloseSelfTest(folder);

            CtPlane local = new CtPlane(BoundCtPlane);
            Vector3 start = local.origin;
            // The plane is expected to step 0.5 along the normal captured in local before the
            // move.
            MoveCt(.5f);
            Check(Vector3.Distance(BoundCtPlane.position, start + local.normal * .5f) < .0001f, "CT up/down should step along the local normal");
            yield return AwaitCtRender();
            Vector4 slicePlane = modelObjects[Plan.models[0].assetId].GetComponent<Renderer>().sharedMaterial.GetVector("_CtPlane");
            // The model's _CtPlane vector holds the plane equation, so w must equal minus the dot
            // of the shown normal and origin.
            Check(Mathf.Abs(slicePlane.w + Vector3.Dot(ctShownPlane.normal, ctShownPlane.origin)) < .0001f, "model CT slicing should use the moved shown plane");

            // Adds (17, 23, 11) degrees of Euler rotation; the shown normal must then equal that
            // rotation applied to Vector3.up.
            BoundCtPlane.rotation += new Vector3(17, 23, 11);
            RebuildItems();
            yield return AwaitCtRender();
            Check(Vector3.Distance(ctShownPlane.normal, Quaternion.Euler(BoundCtPlane.rotation) * Vector3.up) < .00001f, "rotating the CT plane should follow the new normal");
            Busy = false;
            yield return CaptureTest(folder, "ctmove");
            Busy = true;

            Plan.ct.sync = false;
            start = BoundCtPlane.position;
            // With sync off, MoveCt(2) must not move the plane; sync is turned back on right
            // after.
            MoveCt(2); Check(BoundCtPlane.position == start, "sync off should leave the CT plane in place");
            Plan.ct.sync = true;
            // The current line count is the contour baseline: switching the model to projection
            // must give fewer lines, and switching back must give exactly this count again.
            int contourLines = ctLines.Count;
            Plan.ct.contours = true; Plan.ct.projections = true; Plan.models[0].ctProjection = true; Plan.models[0].ctContour = false;
            InvalidateCt(); yield return AwaitCtRender();
            int projectionLines = ctLines.Count;
            Check(projectionLines < contourLines, "each model should choose URP projection instead of CT contour");
            Plan.models[0].ctContour = true; Plan.models[0].ctProjection = false; Plan.ct.projections = false; SetCtOverlay(true); yield return AwaitCtRender();
            Check(ctLines.Count == contourLines, "each model contour should use the exact CT contour generator");
            Busy = false;
            yield return CaptureTest(folder, "ctcontour");
            Busy = true;

            bool angles = true;
            // A frame passes after each view change before the camera and plane axes are compared.
            for (int view = 0; view < CtViews.Length; view++)
            {
                SetCtView(view);
                yield return null;
                Vector3 axis, up;
                CtViewAxes(view, out axis, out up);
                axis = CtPatientToWorld.MultiplyVector(axis).normalized;
                CtPlane p = new CtPlane(BoundCtPlane);
                // Each dot product must exceed 0.999, roughly within 2.6 degrees; the &=
                // accumulation makes any single view fail the whole check.
                angles &= Vector3.Dot(p.normal, -axis) > .999f && Vector3.Dot(View.transform.forward, axis) > .999f;
                angles &= Vector3.Dot(p.u, View.transform.right) > .999f && Vector3.Dot(p.v, View.transform.up) > .999f;
            }
            Check(angles, "A/C/L/P/S/I buttons must follow the actual CT plane axes");
            // View 1 is restored and rendered so the capture shows a known view.
            SetCtView(1); yield return AwaitCtRender();

            Busy = false;
            yield return CaptureTest(folder, "ctplane");
            Busy = true;

            // Asset id, plane id, rotation and item count are recorded before saving so the
            // reopened project can be compared field by field.
            string oldCtAsset = Plan.ct.assetId;
            string oldCtItem = BoundCtPlane.id;
            Vector3 oldCtRotation = BoundCtPlane.rotation;
            int oldItems = Plan.items.Count;
            // The plan is marked dirty before SavePlan runs.
            Dirty = true;
            yield return SavePlan();
            Check(string.IsNullOrEmpty(Error), Error);
            yield return OpenProject(CurrentProject);
            Check(Plan.models.Count > 0 && meshCache.Count > 0, "reopen must reload the saved model");
            // The CT volume loads in the background after reopening, so the cache file and volume
            // are only checked after this wait.
            yield return AwaitBackgroundCt();
            Check(File.Exists(Path.Combine(CtCacheFolder, oldCtAsset + ".acpc80i16")), "saved reopen should restore the managed CT volume cache");
            Check(ctVolume != null && Plan.ct.assetId == oldCtAsset && BoundCtPlane.id == oldCtItem && BoundCtPlane.rotation == oldCtRotation && Plan.items.Count == oldItems && Plan.ct.width == 1500 && Plan.ct.windowX == 420 && Plan.models[0].registered, "reopen must restore saved CT, items and CT/model registration");
            // After reopening, the editor, 3D display, overlay and active CT state must all start
            // switched off.
            Check(!Plan.ct.open && !ctIn3d && !ctOverlay && !CtActive, "old Open/OpenCT fields must normalize to 3D CT editors with no contours");
            Busy = false;
            yield return CaptureTest(folder, "ctrestored");
            Busy = true;
            ShowCtOnModel(true); Check(ctIn3d && !Plan.ct.open, "3D CT display must not require separate editors");
            // Turning the 3D display off while the CT window is set must leave the editors open
            // and the CT active.
            SetCtWindow(true); ShowCtOnModel(false); Check(!ctIn3d && Plan.ct.open && CtActive, "turning 3D display off should show editors");
            ShowCtOnModel(true); SetCtOverlay(true); yield return AwaitCtRender();
            tab = 5; Busy = false;
            yield return CaptureTest(folder, "ctrestored_open");

            Busy = true;
            // Undocks the editor into a 540 by 620 panel at (350, 90) and invalidates the render
            // so the new layout is drawn.
            Plan.ct.docked = false; Plan.ct.windowX = 350; Plan.ct.windowY = 90;
            Plan.ct.windowW = 540; Plan.ct.windowH = 620; InvalidateCt();
            yield return AwaitCtRender();
            Busy = false;
            yield return CaptureTest(folder, "ct_floating");
            Busy = true;
            // The image must end above windowH - 75, here 545, so controls below it stay inside
            // the panel.
            Check(ctWindowRect.width == 540 && ctWindowRect.height == 620 && ctImageRect.yMax < Plan.ct.windowH - 75, "floating CT UI must fit its configured panel height");
        }
    }
}
