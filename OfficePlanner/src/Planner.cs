/*
 * Drives the 3D planning view each frame and keeps the scene objects in step with the plan
 * document. Update reads mouse or touch input into orbit, pivot, pan, zoom and the picking tools,
 * then places the camera and starts quiet background refreshes. The camera shares target, orbit,
 * viewShift and distance: PlaceCamera, ZoomAt and SetPivot all work through these fields. Plan
 * edits take a snapshot first, change Plan, then call Remember and RebuildItems, and Undo swaps
 * snapshots between the undo and redo stacks. Further down are teardown of a case, MFA removal and
 * the choice of server address at startup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        void Update()
        {
            // The camera rect is set in normalized coordinates with y measured from the bottom, so
            // the GUI viewport's y (measured from the top) is flipped.
            viewport = GetViewport();
            View.rect = new Rect(viewport.x / Screen.width, 1f - (viewport.y + viewport.height) / Screen.height, viewport.width / Screen.width, viewport.height / Screen.height);
            Vector3 mouseDelta = Input.mousePosition - lastMouse;
            lastMouse = Input.mousePosition;
            // GUI coordinates run top-down, so the mouse y is flipped before it is tested against
            // the viewport and window rects.
            Vector2 screenPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            // Mouse input reaches the scene only when nothing else owns it: no running command,
            // tour, confirm dialog, overlay, image, open mobile panel, CT resize, GUI hot control,
            // CT window, floating tab, tab drag or update banner under the pointer. The GUI-space
            // tests divide by Scale because those rects are in scaled GUI units.
            bool view = CurrentProject != null && !Busy && !TourActive && confirmAction == null && !OverlayOpen && viewport.Contains(screenPosition) && !imageOpen && (!Mobile || !mobilePanel) && !ctResizing && GUIUtility.hotControl == 0 && (!CtVisible || !ctWindowRect.Contains(screenPosition / Scale)) && !OverFloatingTab(screenPosition / Scale) && !tabDragging && !OverUpdateBanner(screenPosition / Scale);
            UpdateMeasureHover(Input.mousePosition, view && Input.touchCount == 0);
            if (view && Input.touchCount == 0)
            {
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) || Input.mouseScrollDelta.y != 0f)
                {
                    // Any click or scroll cancels a running camera flight, so the user's input is
                    // never overridden by StepFly.
                    flying = false;
                }
                // A non-empty engineeringPick, place mode, frame picking or measuring all claim
                // the left button, and painting claims it only when none of those is active.
                bool otherTool = placeMode || pickFrame >= 0 || measuring || engineeringPick != "";
                bool paintingDevice = paintTool > 0 && !otherTool;
                if (Input.GetMouseButtonDown(1) || (Input.GetMouseButtonDown(0) && !paintingDevice && !otherTool)) PivotAt(Input.mousePosition);
                // The press frame is skipped so the first delta, measured from wherever the mouse
                // was before, does not jerk the orbit.
                if ((Input.GetMouseButton(1) || (!otherTool && !paintingDevice && Input.GetMouseButton(0))) && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1)) OrbitBy(mouseDelta.x * 0.32f, -mouseDelta.y * 0.32f);
                // Middle drag pans by a step scaled with distance, so panning feels the same at
                // any zoom.
                if (Input.GetMouseButton(2)) target += (-View.transform.right * mouseDelta.x - View.transform.up * mouseDelta.y) * distance * 0.001f;
                // One scroll notch up gives a factor of exp(-0.12), about 0.887, so the distance
                // shrinks about 11%; a notch down grows it by about 12.7%.
                if (Input.mouseScrollDelta.y != 0f) ZoomAt(Input.mousePosition, Mathf.Exp(-Input.mouseScrollDelta.y * 0.12f));
                // Only one pick tool acts per click, in this priority: engineering pick, then
                // placement or frame picking, then measuring.
                if (Input.GetMouseButtonDown(0) && engineeringPick != "") EngineeringPick(Input.mousePosition);
                else if (Input.GetMouseButtonDown(0) && (placeMode || pickFrame >= 0)) Pick(Input.mousePosition);
                else if (Input.GetMouseButtonDown(0) && measuring) MeasurePick(Input.mousePosition);
                if (paintingDevice)
                {
                    // PaintPointer phase 0 starts a stroke, 1 continues it and 2 ends it.
                    if (Input.GetMouseButtonDown(0)) PaintPointer(Input.mousePosition, 0);
                    else if (Input.GetMouseButtonUp(0)) PaintPointer(Input.mousePosition, 2);
                    else if (Input.GetMouseButton(0)) PaintPointer(Input.mousePosition, 1);
                }
            }
            // Touch input uses a looser test than the mouse test above; the viewport check is made
            // per touch below.
            bool touchView = CurrentProject != null && !Busy && !TourActive && confirmAction == null && !OverlayOpen && !imageOpen && (!Mobile || !mobilePanel);
            if (touchView && Input.touchCount > 0)
            {
                Touch t0 = Input.GetTouch(0);
                bool touchIn = viewport.Contains(new Vector2(t0.position.x, Screen.height - t0.position.y));
                if (touchIn) flying = false;
                if (touchIn && Input.touchCount == 1)
                {
                    bool paintingDevice = paintTool > 0 && !placeMode && pickFrame < 0 && !measuring;
                    if (t0.phase == TouchPhase.Began)
                    {
                        touchOrigin = t0.position;
                        if (paintingDevice) PaintPointer(t0.position, 0);
                        else if (!placeMode && pickFrame < 0 && !measuring) PivotAt(t0.position);
                    }
                    if (t0.phase == TouchPhase.Moved)
                    {
                        if (paintingDevice) PaintPointer(t0.position, 1);
                        else if (!placeMode && pickFrame < 0) OrbitBy(t0.deltaPosition.x * 0.3f, -t0.deltaPosition.y * 0.3f);
                    }
                    if (t0.phase == TouchPhase.Ended || t0.phase == TouchPhase.Canceled)
                    {
                        // A touch counts as a tap only if it ended within 15 pixels of where it
                        // began, so a drag that orbits does not also place or measure.
                        bool tap = t0.phase == TouchPhase.Ended && (t0.position - touchOrigin).magnitude < 15f;
                        if (paintingDevice) PaintPointer(t0.position, 2);
                        else if (tap && (placeMode || pickFrame >= 0)) Pick(t0.position);
                        else if (tap && measuring) MeasurePick(t0.position);
                    }
                }
                else if (touchIn && Input.touchCount == 2)
                {
                    // A second finger ends any stroke in progress, so a pinch does not paint.
                    if (activeStroke != null) FinishStroke();
                    Touch t1 = Input.GetTouch(1);
                    // The previous finger gap is rebuilt from positions minus deltas; pinching
                    // apart gives cur greater than prev, a factor below 1, and so a zoom in.
                    float prev = (t0.position - t0.deltaPosition - t1.position + t1.deltaPosition).magnitude;
                    float cur = (t0.position - t1.position).magnitude;
                    if (prev > 0 && cur > 0) ZoomAt((t0.position + t1.position) * 0.5f, prev / cur);
                    // The two deltas are summed, so the coefficient is half the mouse pan's to
                    // keep a two-finger pan at the same speed.
                    target += (-View.transform.right * (t0.deltaPosition.x + t1.deltaPosition.x) - View.transform.up * (t0.deltaPosition.y + t1.deltaPosition.y)) * distance * 0.0005f;
                }
            }
            if (Input.GetKeyDown(KeyCode.Escape)) engineeringPick = "";
            StepFly();
            // Repeated rotations accumulate rounding error; normalizing every frame keeps orbit a
            // unit quaternion.
            orbit = Quaternion.Normalize(orbit);
            PlaceCamera();
            UpdateCompare();
            AutosaveDraft();
            // Open cases are polled every 12 seconds and the project list every 30; both share
            // lastRefresh, and polling blocks a second start while one runs.
            if (!selfTesting && CurrentProject != null && !Busy && !polling && Time.unscaledTime - lastRefresh > 12f)
            {
                lastRefresh = Time.unscaledTime;
                StartCoroutine(PollQuiet());
            }
            else if (!selfTesting && User != null && CurrentProject == null && !IsEngineer && !registryOpen && !Busy && !polling && Time.unscaledTime - lastRefresh > 30f)
            {
                lastRefresh = Time.unscaledTime;
                StartCoroutine(PollProjectsQuiet());
            }
        }
        void PlaceCamera()
        {
            View.orthographic = true;
            View.fieldOfView = ViewFov;
            // The orthographic half-height matches what a perspective camera at this distance
            // would show, so distance acts as the zoom level.
            View.orthographicSize = Mathf.Max(0.05f, distance * Mathf.Tan(ViewFov * 0.5f * Mathf.Deg2Rad));
            // The camera sits well behind the target, at least 150 units beyond distance, so
            // nearby geometry is not clipped; depth does not change an orthographic image.
            float behindCamera = distance + Mathf.Max(extent, 50f) * 3f;
            View.transform.position = target + orbit * new Vector3(viewShift.x, viewShift.y, -behindCamera);
            View.transform.rotation = orbit;
        }
        /// <summary>
        /// Pitch is applied before yaw in local space, so dragging sideways turns around the
        /// camera's own up axis.
        /// </summary>
        public void OrbitBy(float yawDelta, float pitchDelta) { orbit = Quaternion.Normalize(orbit * Quaternion.Euler(pitchDelta, yawDelta, 0)); }
        public bool PivotAt(Vector2 screenPosition)
        {
            // The mask leaves out layer 2; CompareRay gets the ray and mask by ref, so it can swap
            // them when the pointer is over the compare view.
            RaycastHit hit; Ray ray = View.ScreenPointToRay(screenPosition); int comparedViewMask = ~0x4;
            CompareRay(screenPosition, ref ray, ref comparedViewMask);
            return Physics.Raycast(ray, out hit, Mathf.Infinity, comparedViewMask) && SetPivot(hit.point);
        }
        void ZoomAt(Vector2 screen, float factor)
        {
            // The new distance is clamped to 1..50000 and ratio is the real change, so at a limit
            // ratio is 1 and nothing moves.
            float old = distance; distance = Mathf.Clamp(distance * factor, 1f, 50000f); float ratio = distance / old;
            if (Mathf.Approximately(ratio, 1f)) { return; }
            Camera pointerCamera = compareOn && compareView && compareView.enabled && compareView.pixelRect.Contains(screen) ? compareView : View;
            Vector3 pointer = pointerCamera.ScreenToViewportPoint(screen);
            float halfHeight = Mathf.Max(0.05f, old * Mathf.Tan(ViewFov * 0.5f * Mathf.Deg2Rad));
            // The view is shifted so the point under the pointer stays put. Example: pointer at
            // viewport x 0.75, half-height 10, aspect 2 gives an offset of 10; zooming in with
            // ratio 0.5 adds 5 to viewShift.x.
            viewShift += new Vector2((pointer.x - 0.5f) * 2f * halfHeight * pointerCamera.aspect, (pointer.y - 0.5f) * 2f * halfHeight) * (1f - ratio);
        }
        public bool SetPivot(Vector3 point)
        {
            // The eye's screen position is kept: the offset from the new pivot to the old eye is
            // re-expressed on the camera's right and up axes, and the part along the view axis is
            // dropped because an orthographic view does not show it.
            Vector3 eye = target + orbit * new Vector3(viewShift.x, viewShift.y, 0); Vector3 delta = eye - point;
            Vector3 right = orbit * Vector3.right; Vector3 up = orbit * Vector3.up;
            viewShift = new Vector2(Vector3.Dot(delta, right), Vector3.Dot(delta, up)); target = point;
            pivotMark = point; pivotTime = Time.unscaledTime; return true;
        }
        void Pick(Vector2 position)
        {
            RaycastHit hit; Ray ray = View.ScreenPointToRay(position);
            if (!Physics.Raycast(ray, out hit)) return;
            // The snapshot is taken before any change so Remember can record an undo step, or skip
            // it if nothing changed.
            string before = PlanSnapshot();
            if (pickFrame >= 0)
            {
                if (pickFrame == 0) { Plan.frame.origin = hit.point; Plan.frame.hasOrigin = true; }
                if (pickFrame == 1) { Plan.frame.lateral = hit.point; Plan.frame.hasLateral = true; }
                if (pickFrame == 2) { Plan.frame.superior = hit.point; Plan.frame.hasSuperior = true; }
                // The frame counts as defined only when all three points are set and Valid passes;
                // a pick always ends frame picking, even when it fails.
                Plan.frame.defined = Plan.frame.hasOrigin && Plan.frame.hasLateral && Plan.frame.hasSuperior && Plan.frame.Valid; pickFrame = -1; Message = Plan.frame.defined ? "Frame defined." : "Planes are too close together.";
            }
            else
            {
                // The item being placed wins, else the selected item; with rulerEnd set a ruler's
                // end moves instead of its start.
                PlanItem item = Plan.items.Find(i => i.id == placeItemId) ?? (selected >= 0 && selected < Plan.items.Count ? Plan.items[selected] : null);
                if (item != null) { if (rulerEnd && item.type == "ruler") item.end = hit.point; else item.position = hit.point; }
                placeMode = false; placeItemId = "";
            }
            Remember(before); RebuildItems();
        }
        public void AddItem(string type)
        {
            if (IsManager) return;
            // The new item sits at the scene center with its end 50 units along x; a cup gets
            // diameter 52, other types 6.
            string before = PlanSnapshot(); Plan.items.Add(new PlanItem { type = type, position = center, end = center + Vector3.right * 50f, diameter = type == "cup" ? 52 : 6, label = TypeLabel(type) + " " + (Plan.items.Count + 1) });
            selected = Plan.items.Count - 1; Remember(before); RebuildItems(); tab = 0; mobilePanel = true;
        }
        static string TypeLabel(string type) { return type == "camera" ? "Hidden" : type == "light" ? "Ruler" : type == "shadow" ? "Cut" : type == "cup" ? "Circle" : type == "m11" ? "Text" : type == "level" ? "Level" : "Device"; }
        void Remember(string before)
        {
            if (IsManager) return;
            if (before == PlanSnapshot()) return;
            // The stack keeps at most 80 steps. At 80, Take(79) keeps the newest 79, Reverse turns
            // them oldest first so pushing them back keeps the order, and the oldest step is
            // dropped before the new push.
            if (undo.Count >= 80) { var kept = undo.Take(79).Reverse().ToArray(); undo.Clear(); foreach (var step in kept) undo.Push(step); }
            // Any new edit clears redo, since those steps branch from an older state.
            undo.Push(before); redo.Clear(); Dirty = true;
        }
        void ShortcutKeys()
        {
            Event e = Event.current;
            // Shortcuts are ignored while a text field has keyboard focus, so that field handles
            // its own keys.
            if (e.type != EventType.KeyDown || (!e.control && !e.command) || CurrentProject == null || Busy || DialogOpen || confirmAction != null || GUIUtility.keyboardControl != 0) return;
            // Ctrl or Cmd with Z undoes; with Y, or with Shift+Z, it redoes.
            bool shiftZ = e.keyCode == KeyCode.Z && e.shift, redoKey = e.keyCode == KeyCode.Y || shiftZ, undoKey = e.keyCode == KeyCode.Z && !e.shift;
            if (!undoKey && !redoKey) return;
            bool forward = redoKey;
            if ((forward ? redo : undo).Count == 0) Message = forward ? "Nothing to redo." : "Nothing to undo.";
            else { Undo(forward); Message = forward ? "Redone." : "Undone."; }
            e.Use();
        }
        void Undo(bool forward)
        {
            if (IsManager) return;
            var source = forward ? redo : undo; var destination = forward ? undo : redo;
            if (source.Count == 0) return;
            // The current state is pushed onto the opposite stack before restoring, so the step
            // can be reversed again.
            destination.Push(PlanSnapshot()); PlanRestore(source.Pop());
            SyncCtCircleDiameterFromPlan(); selected = -1; Dirty = true; RebuildScene();
            // A restored plan can point at another CT series, which is then reloaded.
            if (ctLoadedId != Plan.ct.assetId) Run(LoadCt());
        }
        public void RebuildScene()
        {
            // Every model object is rebuilt from the plan; meshes come from meshCache, and a model
            // whose mesh is not cached is skipped.
            foreach (var obj in modelObjects.Values) DestroyObject(obj);
            modelObjects.Clear();
            bool first = true; Bounds bounds = new Bounds();
            for (int i = 0; i < Plan.models.Count; i++)
            {
                ModelEntry entry = Plan.models[i];
                if (!meshCache.TryGetValue(entry.assetId, out Mesh mesh)) continue;
                GameObject obj = new GameObject(entry.name); obj.transform.SetParent(stage.transform, false);
                // The negative x scale mirrors the mesh; convention 2 also turns it 180 degrees
                // about z.
                obj.transform.localScale = new Vector3(-entry.scale, entry.scale, entry.scale);
                obj.transform.position = entry.position;
                obj.transform.rotation = Quaternion.Euler(entry.rotation) * (entry.coordinateConvention == 2 ? Quaternion.Euler(0, 0, 180) : Quaternion.identity);
                obj.AddComponent<MeshFilter>().sharedMesh = mesh;
                NoteModelShown(entry.assetId);
                Color color = entry.customColor ? new Color(entry.color.x, entry.color.y, entry.color.z) : DefaultModelColors[i % DefaultModelColors.Length];
                // A model in modelFade starts fully transparent.
                color.a = modelFade.ContainsKey(entry.assetId) ? 0f : ModelAlpha(entry); obj.AddComponent<MeshRenderer>().sharedMaterial = PlannerGeometry.Surface(color);
                obj.AddComponent<MeshCollider>().sharedMesh = mesh; obj.SetActive(entry.visible);
                modelObjects[entry.assetId] = obj;
                Bounds part = obj.GetComponent<Renderer>().bounds;
                if (first) { bounds = part; first = false; } else bounds.Encapsulate(part);
            }
            // Center and extent come from the union of model bounds, with extent at least 20; with
            // no models the CT volume is used, and with neither both keep their old values.
            if (!first) { center = bounds.center; extent = Mathf.Max(20f, bounds.size.magnitude); }
            else if (ctVolume != null)
            {
                center = CtPatientToWorld.MultiplyPoint3x4(ctVolume.Center);
                extent = Mathf.Max(20f, CtPatientToWorld.MultiplyVector(ctVolume.voxelToPatient.MultiplyVector(new Vector3(ctVolume.X, ctVolume.Y, ctVolume.Z))).magnitude);
            }
            RebuildItems();
        }
        public void FitView() { FlyTo(center, Mathf.Max(50f, extent * 1.25f), orbit); }
        public void FrontView() { FlyTo(center, Mathf.Max(50f, extent * 1.25f), Quaternion.identity); }
        public void RebuildItems()
        {
            // The CT view is invalidated first because item positions and the cut plane feed into
            // it.
            InvalidateCt();
            foreach (var obj in itemObjects) DestroyObject(obj, true);
            itemObjects.Clear();
            for (int i = 0; i < Plan.items.Count; i++)
            {
                PlanItem item = Plan.items[i]; GameObject marker = new GameObject(item.label); marker.transform.SetParent(stage.transform, false); marker.transform.position = item.position;
                marker.transform.rotation = item.type == "cup" ? PlannerGeometry.CupRotation(item, Plan.frame) : Quaternion.Euler(item.rotation);
                Color color = item.customColor ? new Color(item.color.x, item.color.y, item.color.z) :
                    item.type == "camera" ? new Color(0.30f, 0.70f, 1.00f) :
                    item.type == "light" ? new Color(1.00f, 0.50f, 0.60f) :
                    item.type == "shadow" ? new Color(0.85f, 0.80f, 0.35f) : new Color(0.20f, 0.85f, 0.72f);
                // The selected item is always drawn in the highlight colour, over any custom
                // colour.
                Color shownColor = i == selected ? new Color(1f, 0.71f, 0.30f) : color;
                if (item.type == "cup")
                {
                    GameObject visual = new GameObject("Cup"); visual.transform.SetParent(marker.transform, false); visual.transform.localScale = Vector3.one * item.diameter;
                    visual.AddComponent<MeshFilter>().sharedMesh = PlannerGeometry.Cup(); visual.AddComponent<MeshRenderer>().sharedMaterial = PlannerGeometry.Surface(shownColor);
                }
                else if (item.type == "camera")
                {
                    GameObject body = PlannerGeometry.Primitive(PrimitiveType.Cylinder, marker.transform, shownColor); body.transform.localPosition = Vector3.up * item.length * .5f; body.transform.localScale = new Vector3(item.diameter, item.length * .5f, item.diameter);
                    PlannerGeometry.Primitive(PrimitiveType.Sphere, marker.transform, shownColor).transform.localScale = Vector3.one * item.diameter * 1.4f;
                }
                else if (item.type == "shadow")
                {
                    // A cut plane is shown as a translucent slab unless it is the plane bound to
                    // the CT view.
                    if (Plan.ct == null || item.id != Plan.ct.planeId)
                        PlannerGeometry.Primitive(PrimitiveType.Cube, marker.transform, new Color(.23f, .76f, .94f, .25f)).transform.localScale = new Vector3(extent * .8f, 0.35f, extent * .8f);
                }
                else if (item.type == "ruler")
                {
                    PlannerGeometry.Primitive(PrimitiveType.Sphere, marker.transform, shownColor).transform.localScale = Vector3.one * 2.4f;
                    GameObject end = PlannerGeometry.Primitive(PrimitiveType.Sphere, marker.transform, shownColor);
                    end.transform.position = item.end;
                    end.transform.localScale = Vector3.one * 2.4f;
                }
                else if (item.type == "level")
                {
                    // A level marks three points, the item's position, rotation and end vectors,
                    // each with a sphere.
                    foreach (var point in new[] { item.position, item.rotation, item.end })
                    {
                        GameObject end = PlannerGeometry.Primitive(PrimitiveType.Sphere, marker.transform, shownColor);
                        end.transform.position = point;
                        end.transform.localScale = Vector3.one * 2.4f;
                    }
                }
                else if (item.type != "m11")
                {
                    PlannerGeometry.Primitive(PrimitiveType.Sphere, marker.transform, shownColor).transform.localScale = Vector3.one * 5f;
                }
                marker.SetActive(item.visible); itemObjects.Add(marker);
            }
            // Paint is rebuilt before ApplyCut because the cut is set on the paint renderers'
            // materials.
            RebuildPaint(); ApplyCut(); RebuildEngineering();
        }
        void ApplyCut()
        {
            // The first visible cut plane with a cut mode is used, and a plane bound to the CT
            // view overrides it.
            PlanItem cut = Plan.items.Find(i => i.type == "shadow" && i.visible && i.cutMode > 0);
            if (BoundCtPlane != null) cut = BoundCtPlane;
            List<Renderer> renderers = new List<Renderer>();
            foreach (var obj in paintObjects) if (obj != null) renderers.AddRange(obj.GetComponentsInChildren<Renderer>());
            foreach (var obj in modelObjects.Values) renderers.Add(obj.GetComponent<Renderer>());
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null) continue;
                Material material = renderer.sharedMaterial; if (material == null) continue;
                // Each material is reset first, so removing the cut also clears it from every
                // surface.
                material.SetFloat("_CutMode", 0);
                if (cut != null)
                {
                    material.SetFloat("_CutMode", cut.cutMode);
                    Vector3 normal = Quaternion.Euler(cut.rotation) * Vector3.up;
                    // The plane is stored as normal and offset. Example: rotation zero and
                    // position (0, 5, 0) give (0, 1, 0, -5).
                    material.SetVector("_CutPlane", new Vector4(normal.x, normal.y, normal.z, -Vector3.Dot(normal, cut.position)));
                    material.SetFloat("_CutThickness", cut.thickness);
                }
            }
        }
        void DestroyObject(GameObject obj, bool destroyMesh = false)
        {
            if (obj == null) return; obj.SetActive(false);
            foreach (var renderer in obj.GetComponentsInChildren<Renderer>()) Destroy(renderer.sharedMaterial);
            // Only meshes named Cup are destroyed here; other meshes are left for their owners,
            // such as meshCache, which ClearCase empties.
            if (destroyMesh) foreach (var filter in obj.GetComponentsInChildren<MeshFilter>()) if (filter.sharedMesh != null && filter.sharedMesh.name == "Cup") Destroy(filter.sharedMesh);
            Destroy(obj);
        }
        void ClearCase()
        {
            // Objects are destroyed before meshCache is emptied, so no live renderer holds a
            // destroyed mesh.
            ClearCt();
            ClearSceneExtras();
            shownModels.Clear();
            compareOn = false;
            ResetCompareLayers();
            ctNoteTool = 0;
            ClearSyncState();
            ctSeries = new CtSeries[0];
            ctSource = "";
            foreach (var obj in modelObjects.Values) DestroyObject(obj); modelObjects.Clear();
            foreach (var obj in itemObjects) DestroyObject(obj, true); itemObjects.Clear();
            foreach (var mesh in meshCache.Values) Destroy(mesh); meshCache.Clear(); ClearPaint(); ClearEngineering();
            Plan = new PlanDocument(); CurrentProject = null; selected = -1; undo.Clear(); redo.Clear(); Dirty = false;
            if (imageTexture != null) Destroy(imageTexture);
            imageTexture = null; imageOpen = false;
            assets = new AssetInfo[0]; comments = new CommentInfo[0]; team = new TeamMember[0];
        }
        IEnumerator DisableAccountMfa()
        {
            var request = new MfaDisableRequest { password = mfaDisablePassword, otp = mfaDisableCode };
            yield return Api.Request("POST", "/api/account/mfa/disable", request);
            // The typed password and code are wiped whether or not the request succeeds.
            mfaDisablePassword = mfaDisableCode = "";
            if (Failed()) yield break;
            mfaDisableOpen = false;
            // On success the session is ended locally: the remembered login, token, account, case
            // and project list are dropped and the login form is focused.
            SaveRemembered(username, "");
            Api.Token = "";
            SetAccount(null);
            ClearCase();
            projects = new ProjectInfo[0];
            EndSession();
            password = "";
            loginOtp = "";
            focusLoginNext = true;
            CloseSignedOutDialogs();
            Message = "Your own authentication is removed. Other users remain protected.";
        }
        /// <summary>
        /// This requires CurrentProject to be set.
        /// </summary>
        string Endpoint { get { return "/api/projects/" + CurrentProject.id; } }
        void SetAccount(AccountInfo value)
        {
            mfaDisableOpen = false;
            mfaDisablePassword = mfaDisableCode = "";
            // User is a reduced copy of the account; a null account signs the user out.
            account = value; User = value == null ? null : new UserInfo { id = value.id, username = value.username, role = value.role };
        }
        void LoadStartupConfig()
        {
            // Later sources override earlier ones: the server.txt beside the product, then the
            // demo site, then the saved server.txt under local application data.
            string productRoot = Path.GetDirectoryName(Application.dataPath);
            string configured = Path.Combine(productRoot, "server.txt");
            if (File.Exists(configured))
                try { string value = File.ReadAllText(configured).Trim(); if (!string.IsNullOrEmpty(value)) Api.BaseUrl = value; } catch { }
            string demo = Path.Combine(productRoot, "demo-access.json");
            if (File.Exists(demo))
                try { demoAccess = JsonUtility.FromJson<DemoAccess>(File.ReadAllText(demo)); } catch { }
            bool guest = demoAccess != null && !string.IsNullOrEmpty(demoAccess.site);
            if (guest) Api.BaseUrl = demoAccess.site;
            string savedServerFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OfficePlanner", "server.txt");
            if (File.Exists(savedServerFile))
                try {
                    string value = File.ReadAllText(savedServerFile).Trim();
                    Uri located;
                    // A loopback address, or that one listed host, is ignored from the saved file
                    // unless a demo site is configured; the placeholder address is always ignored.
                    bool developmentAddress = Uri.TryCreate(value, UriKind.Absolute, out located)
                        && (located.IsLoopback || located.Host == "10.0.2.2");
                    bool placeholderAddress = value.TrimEnd('/') == "https://demo.example";
                    if (!string.IsNullOrEmpty(value) && (guest || !developmentAddress)
                        && !placeholderAddress)
                        Api.BaseUrl = value;
                } catch { }
            // siteUrl records the chosen address so a demo session can return to it.
            siteUrl = Api.BaseUrl;
        }
        IEnumerator DemoLogin(LoginRequest access)
        {
            // The normal site is saved before switching to the demo server, and EndSession
            // restores it.
            siteUrl = Api.BaseUrl; Api.BaseUrl = demoAccess.server; demoSession = true;
            yield return Login(access.username, access.password);
            // A failed demo login ends the session at once, so the normal server address comes
            // back.
            if (User == null) EndSession();
        }
        void EndSession()
        {
            // The site address is restored only for a demo session that saved one.
            if (demoSession && !string.IsNullOrEmpty(siteUrl)) Api.BaseUrl = siteUrl;
            demoSession = false;
        }
    }
}
