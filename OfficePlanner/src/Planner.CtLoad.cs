using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        private IEnumerator UploadMany(string[] paths, string variant)
        {
            int done = 0;
            var skipped = new List<string>();
            foreach (string path in paths)
            {
                // Files over 150,000,000 bytes are skipped before reading, because each file is
                // loaded whole into memory.
                if (new FileInfo(path).Length > 150000000L)
                {
                    skipped.Add(Path.GetFileName(path) + SR.D("pWQHHKlaOlwzXjRBHUMbRCC2pq2puksATQ8=", 133));
                    continue;
                }
                Message = SR.D("QwNFJkcrSBpKH00oTxBwLIM=", 147) + (done + 1) + SR.D("o1Q9VjCo", 131) + paths.Length + SR.D("kok=", 168) + Path.GetFileName(path);
                yield return Upload(Path.GetFileName(path), File.ReadAllBytes(path), variant);
                if (!string.IsNullOrEmpty(Error))
                {
                    skipped.Add(Path.GetFileName(path) + SR.D("dLfWw3g=", 84) + Error);
                    // Error is cleared so the next file's check sees only its own failure.
                    Error = "";
                }
                else
                {
                    done++;
                }
            }
            // If every file failed, the group still has to appear: that is the only
            // place the error says what went wrong.
            variantOpen[variant] = true;
            Message = SR.D("L5Ih0rHUtdeH2LHau9yw340w", 255) + variant + SR.D("Tb7boM+iwqTFpsWowqrOrMCuwbqh", 109) + done + SR.D("xzhROlzM", 231) + paths.Length + (skipped.Count > 0 ? SR.D("DO+ZD+CM4oYU5YLnhumL64ztjO/7kfeT+ZTNfWg=", 44) + string.Join(SR.D("XEg=", 103), skipped.ToArray()) : "") + SR.D("UF9QIFI9VQBXB1g5WjZcNV8NQCSyQytFLUcoSSe1", 126);
        }

        // Receives files chosen through the browser's own open dialog.
        // SendMessage carries strings, so the file arrives as base64
        // inside a JSON wrapper rather than as raw bytes.
        public void OnBrowserFile(string json)
        {
            try
            {
                var message = JsonUtility.FromJson<BrowserFile>(json);
                // An error reported by the page is shown, and nothing is uploaded.
                if (!string.IsNullOrEmpty(message.error)) { Error = message.error; return; }
                Run(Upload(message.name, Convert.FromBase64String(message.data), null));
            }
            catch (Exception exception) { Error = exception.Message; }
        }
        // The window that shows the whole volume, which is what zoom 1 means.
        float CtBaseSpan => ctVolume == null ? 1 : Mathf.Max(1, ctVolume.Diameter * 0.6f);

        // Changes how far in the preview is, keeping whatever is under `anchor` (which
        // is the point the pointer is over when zooming with the wheel, and zero when
        // a slider or a number decides it) where it was on screen.
        private void SetCtZoom(float zoom, Vector2 anchor)
        {
            // While pinned, or with nothing loaded, zoom requests are ignored.
            if (ctPinned || ctVolume == null)
            {
                return;
            }
            // Zoom 1 already shows the whole volume, so the zoom never goes below it.
            zoom = Mathf.Clamp(zoom, 1, CtMaxZoom);
            // The pan moves by the anchor times the change in visible span, which keeps the
            // anchored point where it was. It needs the old ctZoom, so it runs before ctZoom is
            // assigned. With a base span of 240, going from zoom 1 to 2 with anchor (0.5, 0) adds
            // 0.5 × (240 − 120) = 60 to the x pan. A zero anchor leaves the pan alone and zooms
            // about the middle.
            ctViewPan += anchor * (CtBaseSpan / ctZoom - CtBaseSpan / zoom);
            ctZoom = zoom;
            ClampCtPan();
            InvalidateCt();
        }

        // How far the zoomed in window can move before it runs off the volume.
        private void ClampCtPan()
        {
            // The limit is half the diameter each way. With no volume it is 0, which forces the
            // pan back to zero.
            float limit = ctVolume == null ? 0 : ctVolume.Diameter * 0.5f;
            ctViewPan = new Vector2(Mathf.Clamp(ctViewPan.x, -limit, limit), Mathf.Clamp(ctViewPan.y, -limit, limit));
        }

        private void PinCt(bool pinned)
        {
            ctPinned = pinned;
            Message = pinned
                ? SR.D("mtGc/Z/PgdOC64Tohu2I6XqLxo38f7DWstO037fnuNy61LzWvtqgzKLDTlWmy6jJq/qt9a/9UDFSMqRVPqdZCFo/XD9eN0AiskMpRSO3SCVKLkwgTxBxL3MhdSR3KIY=", 74)
                : SR.D("reSvMFACUgZVPlc1WTBbPK1eMUETQilFFUYiSCZKIEwoTiJwEZiDdBp2GXgSehx9Ln4SYA9iCZR3HWckaQpqPWw2bkIRchN1B33nGHEacBx17o68pfL49AVsB2YJYQtpDF8PXsEAY3DFNlg5aTpTPFw+VCBJIkQkTSd1KXXW2yxCLkrRgdK21YfWt9mI2rHctd69wKHCrsStxqI4+5qPPMyfz5TxkPOc9Zv2q/io+qAD", 125);
        }

        // Fits the view again and goes back to following the plane.
        private void ResetCtView()
        {
            FitCtView();
            ctPinned = true;
            InvalidateCt();
            Message = SR.D("VRxXOFgKWg5dNl8tQShDJLVGDUg7uksuTSBPF3EQciR1FnYheR97EX0ej2AOYg2UZDBnDWkHaj5sPm5D4RJ75BVxF3gZcBpMHXsfbwFpA2EFawdo9w==", 133);
        }

        // The middle of the volume, which is where the view starts.
        private Vector2 CtContentPan(CtPlane plane)
        {
            return ctVolume == null ? Vector2.zero : plane.Project(CtPatientToWorld.MultiplyPoint3x4(ctVolume.ContentCenter));
        }
        // Zooms until the content of the volume just fits, with a small margin.
        private void FitCtView()
        {
            // The pan is reset first, so even the early return leaves a centred view.
            ctViewPan = Vector2.zero;
            if (ctVolume == null || BoundCtPlane == null)
            {
                ctZoom = 1;
                return;
            }
            var plane = new CtPlane(BoundCtPlane);
            Matrix4x4 patient = CtPatientToWorld;
            float minU = float.PositiveInfinity, maxU = float.NegativeInfinity;
            float minV = float.PositiveInfinity, maxV = float.NegativeInfinity;
            // All eight corners of the content box are projected, because a tilted plane can put
            // any of them at the edge.
            for (int i = 0; i < 2; i++)
            for (int j = 0; j < 2; j++)
            for (int k = 0; k < 2; k++)
            {
                Vector3 corner = new Vector3(
                    k == 0 ? ctVolume.contentMin.x : ctVolume.contentMax.x,
                    j == 0 ? ctVolume.contentMin.y : ctVolume.contentMax.y,
                    i == 0 ? ctVolume.contentMin.z : ctVolume.contentMax.z);
                Vector2 p = plane.Project(patient.MultiplyPoint3x4(corner));
                minU = Mathf.Min(minU, p.x); maxU = Mathf.Max(maxU, p.x);
                minV = Mathf.Min(minV, p.y); maxV = Mathf.Max(maxV, p.y);
            }
            // This is the larger of the two projected extents plus a 15 percent margin, never
            // below 1. With a diameter of 400 the base span is 240; content spanning 150 gives an
            // extent of 172.5 and a zoom of about 1.39. Content wider than the base span clamps to
            // zoom 1.
            float extent = Mathf.Max(1, Mathf.Max(maxU - minU, maxV - minV) * 1.15f);
            ctZoom = Mathf.Clamp(CtBaseSpan / extent, 1, CtMaxZoom);
        }

        /// <summary>
        /// The volume only shows when its id matches the plan's current asset, so a volume from an
        /// earlier choice is never drawn.
        /// </summary>
        private bool CtVisible => CurrentProject != null && Plan.ct != null && Plan.ct.open && ctVolume != null && ctLoadedId == Plan.ct.assetId;
        /// <summary>
        /// The scale of -1 on x mirrors the patient x axis before the rotation and translation are
        /// applied.
        /// </summary>
        private Matrix4x4 CtPatientToWorld => Matrix4x4.TRS(Plan.ct.patientPosition, Quaternion.Euler(Plan.ct.patientRotation), new Vector3(-1, 1, 1));
        private PlanItem BoundCtPlane => Plan.ct == null ? null : Plan.items.Find(i => i.type == SR.D("BRoWFhw=", 117) && i.id == Plan.ct.planeId);
        // The CT panel's width, at least 300 and at most what is left beside the
        // first 570 px of the window.
        float CtDockWidth => Mathf.Clamp(Plan.ct.panelWidth, 300f, Mathf.Max(300f, W - 570f));
        private void InvalidateCt()
        {
            // Any render still in flight carries the old number and is discarded when it returns.
            ctGeneration++;
        }

        private void ClearCt()
        {
            // Bumping both counters drops any render and background load still running. Setting
            // ctRendered to -1 forces a fresh render once a volume is back, even with sync off.
            ctGeneration++;
            ctRendered = -1;
            ctVolume = null;
            ctLoadedId = "";
            ctLines.Clear();
            ctMeshCache.Clear();
            ctShownSpan = 0;
            ctLoadToken++;
            ctLoading = false;
            ctLoadingApi = null;
            ctZoom = 1f;
            ctViewPan = Vector2.zero;
            ctPinned = true;
            ct3dReady = false;
            if (ctTexture != null)
            {
                // Textures are not reclaimed by the garbage collector, so the old one is destroyed
                // explicitly.
                Destroy(ctTexture);
            }
            ctTexture = null;
        }

        private void LateUpdate()
        {
            if (ctTask != null && ctTask.IsCompleted)
            {
                if (ctTask.IsFaulted)
                {
                    Error = SR.D("aSVqPG0AbkERfhN6FEQWSOkaURxv9O8=", 185) + ctTask.Exception.GetBaseException().Message;
                    // Marking the failed generation as rendered stops the same job from being
                    // retried every frame. The next change bumps the generation and tries again.
                    ctRendered = ctGeneration;
                }
                else
                {
                    CtRender result = ctTask.Result;
                    // A slice rendered before the last change must never appear after it.
                    if (result.generation == ctGeneration && CtActive)
                    {
                        // Start the new slice from the one on screen, so a slider step
                        // fades rather than cutting straight across.
                        if (ctTexture != null && Animate)
                        {
                            KeepPreviousSlice();
                        }
                        if (ctTexture == null)
                        {
                            ctTexture = new Texture2D(CtImageSize, CtImageSize, TextureFormat.RGBA32, false);
                        }
                        ctTexture.SetPixels32(result.pixels);
                        ctTexture.Apply();
                        ctLines = result.lines;
                        ctShownPlane = result.plane;
                        ctShownSpan = result.span;
                        ctShownPan = result.pan;
                        ctRendered = result.generation;
                        ct3dReady = result.pixels3d != null;
                        if (ct3dReady)
                        {
                            if (ct3dTexture == null)
                            {
                                ct3dTexture = new Texture2D(CtImageSize, CtImageSize, TextureFormat.RGBA32, false);
                            }
                            ct3dTexture.SetPixels32(result.pixels3d);
                            ct3dTexture.Apply();
                            ct3dSpan = result.span3d;
                            ct3dPan = Vector2.zero;
                        }
                    }
                }
                // The task is cleared before the checks below, so a new job can start in the same
                // frame.
                ctTask = null;
            }
            UpdateCtQuad();
            UpdateBackdrop();
            UpdateSceneEffects();
            // Only one render runs at a time, and nothing starts while the shown slice is current.
            // With sync off, a slice is rendered once and later changes are not followed until
            // ClearCt sets ctRendered back to -1.
            if (!CtActive || BoundCtPlane == null || ctTask != null || ctRendered == ctGeneration || (!Plan.ct.sync && ctRendered >= 0))
            {
                return;
            }
            var job = new CtRenderJob();
            job.volume = ctVolume;
            job.patient = CtPatientToWorld;
            job.plane = new CtPlane(BoundCtPlane);
            // Writing the settings out and reading them back gives the worker its own copy.
            // Turning projections and contours off here therefore never touches Plan.ct, and edits
            // made while the job runs do not reach it.
            job.settings = JsonUtility.FromJson<CtSettings>(JsonUtility.ToJson(Plan.ct));
            job.settings.projections = false;
            if (!ctOverlay)
            {
                job.settings.contours = false;
            }
            job.meshes = CaptureCtMeshes();
            job.generation = ctGeneration;
            // ctZoom was set against CtBaseSpan.
            job.baseSpan = CtBaseSpan;
            job.span = job.baseSpan / ctZoom;
            job.pan = CtContentPan(job.plane) + ctViewPan;
            // A separate whole view is only rendered in 3d once the window has been
            // zoomed or moved away from the whole volume.
            job.whole3d = ctIn3d && !ctPlaneOnly && (Mathf.Abs(job.span - job.baseSpan) > 0.001f || job.pan.sqrMagnitude > 1e-6f);
            // Line widths are meant in pixels on screen, so they are scaled from the
            // canvas shown to the size of the texture.
            job.lineThickness = job.settings.lineWidth * CtImageSize / Mathf.Max(40f, ctCanvasSide);
            ctTask = System.Threading.Tasks.Task.Run(job.Run);
        }

        private List<CtMesh> CaptureCtMeshes()
        {
            // Geometry is captured on the main thread and baked into world space, because
            // Unity mesh data cannot be read from a worker.
            var dead = new List<Mesh>();
            // Unity's null check is true for a mesh that has been destroyed. Such keys are
            // gathered first and removed afterwards, because a dictionary cannot change while it
            // is being enumerated.
            foreach (var key in ctMeshCache.Keys)
            {
                if (key == null)
                {
                    dead.Add(key);
                }
            }
            foreach (Mesh mesh in dead)
            {
                ctMeshCache.Remove(mesh);
            }

            var result = new List<CtMesh>();
            for (int m = 0; m < Plan.models.Count; m++)
            {
                ModelEntry model = Plan.models[m];
                if (!model.visible || !modelObjects.TryGetValue(model.assetId, out GameObject root))
                {
                    continue;
                }
                CaptureCtObject(root, model.ctContour, model.ctProjection, result, m);
            }
            // Items and itemObjects are matched by index, and iteration stops at the shorter of
            // the two.
            for (int index = 0; index < Plan.items.Count && index < itemObjects.Count; index++)
            {
                PlanItem item = Plan.items[index];
                if (!item.visible || item.type == SR.D("28DMwMo=", 171) || item.type == SR.D("pqaupq4=", 199) || item.type == SR.D("DAQfHQcR", 111))
                {
                    continue;
                }
                // Models come first in objectId, so an item's is offset by the model count.
                CaptureCtObject(itemObjects[index], item.ctContour, item.ctProjection, result, Plan.models.Count + index);
            }
            return result;
        }

        private void CaptureCtObject(GameObject root, bool contour, bool projection, List<CtMesh> result, int objectId)
        {
            if (!contour && !projection)
            {
                return;
            }
            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>())
            {
                if (filter.sharedMesh == null)
                {
                    continue;
                }
                // Unity returns fresh copies of vertices and triangles on every read. They are
                // read once per shared mesh and reused by every filter that shows it; only the
                // world matrix is taken per filter.
                if (!ctMeshCache.TryGetValue(filter.sharedMesh, out CtMesh captured))
                {
                    captured = new CtMesh { vertices = filter.sharedMesh.vertices, triangles = filter.sharedMesh.triangles };
                    ctMeshCache[filter.sharedMesh] = captured;
                }
                Renderer renderer = filter.GetComponent<Renderer>();
                result.Add(new CtMesh
                {
                    vertices = captured.vertices,
                    triangles = captured.triangles,
                    world = filter.transform.localToWorldMatrix,
                    color = renderer.sharedMaterial.color,
                    contour = contour,
                    projection = projection,
                    objectId = objectId,
                });
            }
        }

        private string CtCacheFolder => selfTesting ? Path.Combine(Application.temporaryCachePath, SR.D("tKz0ubq/tbvylISRlw==", 215)) : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SR.D("v4OGm5unmZiV", 240), SR.D("IQIHDQM=", 98), SR.D("Kz0=", 72));
        // How much of the volume the current load has finished, read from the api
        // doing the load.
        private float CtLoadingProgress => ctLoadingApi == null ? 0 : Mathf.Clamp01(ctLoadingApi.Progress);
        // Cached volumes are keyed by asset id, so a study already seen is read from
        // disk rather than downloaded again. Reading, parsing and the cache write all
        // run on workers.
        private IEnumerator FetchCt(PlannerApi api, string projectId, string assetId, Action<CtVolume> done, Action<string> failed)
        {
            string cached = Path.Combine(CtCacheFolder, assetId + SR.D("KWdqfn0=", 7));
            if (File.Exists(cached))
            {
                var read = System.Threading.Tasks.Task.Run(() => CtVolume.Read(File.ReadAllBytes(cached)));
                while (!read.IsCompleted)
                {
                    yield return null;
                }
                if (!read.IsFaulted)
                {
                    // The oldest files go first when the cache fills, so a hit counts
                    // as recent use.
                    try
                    {
                        // SaveCtCache keeps the files with the newest write time, so touching the
                        // file keeps a volume just opened from being evicted first. A failure here
                        // only changes the eviction order, so it is ignored.
                        File.SetLastWriteTimeUtc(cached, DateTime.UtcNow);
                    }
                    catch
                    {
                    }
                    done(read.Result);
                    yield break;
                }
                // A cached file that no longer parses is removed, and the study is downloaded
                // again below.
                try
                {
                    File.Delete(cached);
                }
                catch
                {
                }
            }
            // The volume compresses well, so the transfer is asked for gzipped.
            api.AcceptGzip = true;
            yield return api.Request(SR.D("u7iq", 252), SR.D("reL07Kn3+ubg7u/5/aA=", 130) + projectId + SR.D("zIWWlYKcmsU=", 227) + assetId, null, null, null, 3600);
            if (!string.IsNullOrEmpty(api.Error))
            {
                failed(api.Error);
                yield break;
            }
            byte[] body = api.Bytes;
            var parse = System.Threading.Tasks.Task.Run(() => CtVolume.Read(body));
            while (!parse.IsCompleted)
            {
                yield return null;
            }
            if (parse.IsFaulted)
            {
                failed(parse.Exception.GetBaseException().Message);
                yield break;
            }
            // The folder is read here on the main thread because it can come from
            // Application.temporaryCachePath, a Unity call, before the save moves to a worker.
            string folder = CtCacheFolder;
            var save = System.Threading.Tasks.Task.Run(() => SaveCtCache(folder, cached, body));
            while (!save.IsCompleted)
            {
                yield return null;
            }
            // The volume is handed over even if the cache write failed, since SaveCtCache swallows
            // every error.
            done(parse.Result);
        }

        // The same bytes that came off the wire, so the next open does not have to ask
        // for the study again. Written by way of a temporary name and a rename, so a
        // process that is closed part way through cannot leave a half file that an
        // open then tries to read as if it were whole.
        private static void SaveCtCache(string folder, string path, byte[] body)
        {
            try
            {
                Directory.CreateDirectory(folder);
                // A unique temporary name keeps two saves of the same study from writing into each
                // other's half-written file.
                string temp = path + SR.D("Ew==", 61) + Guid.NewGuid().ToString(SR.D("kw==", 221)) + SR.D("JHttf3o=", 10);
                File.WriteAllBytes(temp, body);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(temp, path);
                // Only the three most recently used volumes are kept.
                var files = new DirectoryInfo(folder).GetFiles(SR.D("BwBAU0VE", 45));
                // Newest first, so indexes 0 to 2 survive. With three files or fewer nothing is
                // deleted.
                Array.Sort(files, (a, b) => b.LastWriteTimeUtc.CompareTo(a.LastWriteTimeUtc));
                for (int i = CtCacheKeep; i < files.Length; i++)
                {
                    try
                    {
                        files[i].Delete();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        // The stack only arrives on demand. A library of large studies would
        // otherwise have to download every volume whenever the project opens.
        private IEnumerator LoadCt()
        {
            if (Plan.ct == null)
            {
                Plan.ct = new CtSettings();
            }
            if (string.IsNullOrEmpty(Plan.ct.assetId))
            {
                ClearCt();
                yield break;
            }
            // The same volume is already loaded, so only a new render is requested.
            if (ctLoadedId == Plan.ct.assetId && ctVolume != null)
            {
                InvalidateCt();
                yield break;
            }
            ClearCt();
            string id = Plan.ct.assetId;
            CtVolume loaded = null;
            string problem = null;
            ctLoading = true;
            ctLoadingApi = Api;
            // The finally clears the loading flags whether the fetch finishes or throws.
            try
            {
                yield return FetchCt(Api, CurrentProject.id, id, volume => loaded = volume, error => problem = error);
            }
            finally
            {
                ctLoading = false;
                ctLoadingApi = null;
            }
            if (problem != null)
            {
                // A leftover open flag would repeat the download every time the project
                // is opened, so the problem is reported once and left shut.
                Failed();
                Error = SR.D("xLTGpcmWyqzMrc6i8JzzqPScBvey+YgL/JD+muCF4o3ltOe16brqhOyI7oJ6YQ==", 20) + problem;
                yield break;
            }
            ctVolume = loaded;
            ctLoadedId = id;
            if (BoundCtPlane != null)
            {
                FitCtView();
            }
            InvalidateCt();
        }

        // The stack arrives far behind unless asked for early. A project opened from
        // the library already mentions the volume and its plane, so the download can
        // start while the 3D scene is still being built rather than after it.
        private IEnumerator LoadCtInBackground()
        {

            if (CurrentProject == null || Plan.ct == null || string.IsNullOrEmpty(Plan.ct.assetId) || (ctVolume != null && ctLoadedId == Plan.ct.assetId))
            {
                yield break;
            }
            string id = Plan.ct.assetId;
            ProjectInfo project = CurrentProject;
            // ClearCt and any later background load bump ctLoadToken, which is how an older load
            // learns below that its result is no longer wanted.
            int token = ++ctLoadToken;
            // A separate api instance, carrying over BaseUrl and Token, keeps this download's
            // AcceptGzip, Error and Bytes apart from requests made through Api meanwhile.
            var backgroundApi = new PlannerApi { BaseUrl = Api.BaseUrl, Token = Api.Token };
            ctLoading = true;
            ctLoadingApi = backgroundApi;
            CtVolume loaded = null;
            string problem = null;
            yield return FetchCt(backgroundApi, project.id, id, volume => loaded = volume, error => problem = error);
            // The load, the project or the asset may have changed while the download ran. In any
            // of those cases the volume is dropped rather than shown against the wrong plan.
            if (token != ctLoadToken || CurrentProject != project || Plan.ct == null || Plan.ct.assetId != id)
            {
                yield break;
            }
            ctLoading = false;
            ctLoadingApi = null;
            if (problem != null)
            {
                Error = SR.D("peyn2lmqxK39rsFQNFI5VQdWN6hZN1s5rV44QCFCIEUVRxRILkojTCZPHnEumIM=", 117) + problem + SR.D("rV4RQRNCKUUVRilIIEsZTCi+TxJxGHMfdRZ3HHkQei+NbARgK2IRdg6WVT4rmnkXbSlvcBFxEkQURRd/GXIaThxC7wFQAmEFWgZgCGkKZgxgD1QwWMIzfjVExzhcO2I9fM4+cCFCI0M3Tdk=", 141);
                yield break;
            }
            ctVolume = loaded;
            ctLoadedId = id;
            InvalidateCt();
            // A plane is bound only when none is bound yet. Dirty marks the project changed, since
            // binding may add a plane.
            bool placed = BoundCtPlane == null;
            if (placed)
            {
                BindCtPlane();
                Dirty = true;
            }
            FitCtView();
            // Nothing else in the project, so the patient is the thing to look at:
            // show the CT in 3d and open it.
            if (Plan.models.Count == 0)
            {
                ctIn3d = true;
                Plan.ct.open = true;
                ApplyModelOpacity();
                InvalidateCt();
                RebuildScene();
                FitView();
            }
            Message = SR.D("J2IpWNssQi9/0L/SttS/14XYuSrbu92+36PAksKXxaDHrcmnO/6dij/wm/Ke9Jv2mPiT+pMM74X/quGQE+SI5ocY6Ybrgu2K7/WR+ZP8h/1nmPFqieed0J/qge+D6nWGzYj7mOB8jN+P0rHXsuS047br", 247) + (placed ? SR.D("cpHjdYfWiOeK7Izpju+w3LLTRLXZt9O51LrtvdS/zqDzovak+leo46rZUF2v/lA/UwZVBVY3WDRaM10PXjqwQS1DL0UmRyU=", 82) : "") + SR.D("rQ==", 131);
        }
        // Binds the CT to a section plane, adding one through the middle of the
        // volume when the plan has none.
        private void BindCtPlane()
        {
            if (BoundCtPlane != null)
            {
                return;
            }
            // Prefer a section that is already cutting meshes. Otherwise any existing
            // plane gets bound rather than left unused.
            PlanItem plane = Plan.items.Find(i => i.type == SR.D("JzQ4ND4=", 87) && i.visible && i.cutMode > 0);
            if (plane == null)
            {
                plane = Plan.items.Find(i => i.type == SR.D("fWJufnQ=", 13));
            }
            if (plane == null)
            {
                // The new plane looks against the volume's row direction, with the slice normal as
                // up. It sits at the volume centre with cutting on.
                Vector3 across = ctVolume.voxelToPatient.GetColumn(0);
                Vector3 down = ctVolume.voxelToPatient.GetColumn(1);
                Vector3 worldUp = CtPatientToWorld.MultiplyVector(Vector3.Cross(across, down)).normalized;
                Quaternion rotation = Quaternion.LookRotation(-CtPatientToWorld.MultiplyVector(down).normalized, worldUp);
                plane = new PlanItem
                {
                    type = SR.D("UE1DTUE=", 32),
                    label = SR.D("ZxlpD2sGbD1uSRFyEkvlFngYchp1HUwedQBvA1IFVwdb+AlAC34=", 183),
                    position = CtPatientToWorld.MultiplyPoint3x4(ctVolume.Center),
                    rotation = rotation.eulerAngles,
                    cutMode = 1,
                };
                Plan.items.Add(plane);
            }
            Plan.ct.planeId = plane.id;
            RebuildItems();
            FitCtView();
        }

        // Runs the import tool that ships beside the app. Both of its output streams
        // are read while it runs, so a full pipe cannot stall it.
        private IEnumerator ImportCt(string mode, string series = "")
        {
            string productRoot = Path.GetDirectoryName(Application.dataPath);
            string tool = Path.GetFullPath(Path.Combine(productRoot, SR.D("QV5eIAYaAR8aHVYKAggVERGu5Prm", 111)));
            string table = Path.GetFullPath(Path.Combine(productRoot, SR.D("/P37hrOlrryo9L+pgbaNkY2RkMuWng==", 210)));
            if (Application.isEditor)
            {
                // In the editor the tool and its table are found relative to the
                // working folder instead.
                tool = Path.GetFullPath(SR.D("h6q2rrSopK66z7OXjZCMi4LHmZOfhIKAwZWJlw==", 215));
                table = Path.GetFullPath(SR.D("SFlPSFoybiE3GywrNyc7PmU8NA==", 59));
            }
            // Accept the table under a suffixed name when the plain one is missing.
            if (!File.Exists(table) && File.Exists(table + SR.D("sg==", 209)))
            {
                table += SR.D("jw==", 236);
            }
            if (!File.Exists(tool) || !File.Exists(table))
            {
                throw new Exception(SR.D("Mn40UMY3VTlaO1U9Wj9FIU/TJE8mSShFKkQsRi5K0LvTgSTVvte02bXbstyO3pLBojPEj8a1NjnKjMytzqDxovOi9af2n/mr+p4M/ZH+sOGK44/liOeO6Y/rge2G7/VhkvuU8maX95n0m/ed85/ugetzhOqG54jmiuGM5X4ICQ8GDBMWS7bpudu70rzuv8qhyl0=", 226));
            }

            // The output gets a unique name in the temporary cache, and the finally below deletes
            // it whatever happens.
            string output = Path.Combine(Application.temporaryCachePath, SR.D("em42", 25) + Guid.NewGuid().ToString(SR.D("ig==", 196)) + (mode == SR.D("ChkaEg==", 121) ? SR.D("H1hAW1s=", 49) : SR.D("K2lkfH8=", 5)));
            try
            {
                var start = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = tool,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardErrorEncoding = System.Text.Encoding.UTF8,
                };
                // The series argument is left empty unless one was chosen.
                start.Arguments = SR.D("TTlCFhADXkc=", 96) + QuoteCt(table) + SR.D("4w==", 195) + mode + SR.D("pA==", 132) + QuoteCt(mode == SR.D("T0RQSygkNion", 60) ? SR.D("4uLl5g==", 134) : ctSource) + SR.D("uw==", 155) + QuoteCt(output) + SR.D("XVNS8+Tw6uH2pg==", 125) + QuoteCt(series);
                Message = mode == SR.D("uaitow==", 202) ? SR.D("EV0TehV+FkkZcOuPmeMeUQFnAlQFbgdhO1p9", 193) : SR.D("ewt8LH8FYQ9jDGUDl2gBmmsIbQtvehF8E3AVfhZIGXQbfh1+H20BagNh9QZNCHs4W3o=", 171);
                using (var process = System.Diagnostics.Process.Start(start))
                {
                    // Reading as it runs keeps a busy tool from wedging against a full
                    // output pipe.
                    System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                    System.Threading.Tasks.Task<string> stdout = process.StandardOutput.ReadToEndAsync();
                    while (!process.HasExited)
                    {
                        yield return null;
                    }
                    // The reads finish when the process exits, and both could still be
                    // underway if the exit was observed a moment early.
                    while (!error.IsCompleted || !stdout.IsCompleted)
                    {
                        yield return null;
                    }
                    // A non-zero exit is raised with the tool's error output as the message.
                    if (process.ExitCode != 0)
                    {
                        throw new Exception(error.Result);
                    }
                }
                if (mode == SR.D("ZXR5dw==", 22))
                {
                    // This mode only lists the series found, so there is nothing to upload.
                    ctSeries = JsonUtility.FromJson<Planner.CtSeriesList>(File.ReadAllText(output)).series;
                    Message = SR.D("ldSWw5n7m/mczp/ogNCD4XWH1ojsi9uM5Y/RQLH4s8ZL", 69);
                    yield break;
                }

                // The file is read on a worker, like the parse below, so the frame is not held up.
                System.Threading.Tasks.Task<byte[]> read = System.Threading.Tasks.Task.Run(() => File.ReadAllBytes(output));
                while (!read.IsCompleted)
                {
                    yield return null;
                }
                if (read.IsFaulted)
                {
                    throw read.Exception.GetBaseException();
                }
                byte[] bytes = read.Result;
                // Parsing runs on a worker so a large study does not stall the frame.
                System.Threading.Tasks.Task<CtVolume> parse = System.Threading.Tasks.Task.Run(() => CtVolume.Read(bytes));
                while (!parse.IsCompleted)
                {
                    yield return null;
                }
                if (parse.IsFaulted)
                {
                    throw parse.Exception.GetBaseException();
                }
                yield return UploadCt(bytes, parse.Result);
            }
            finally
            {
                if (File.Exists(output))
                {
                    File.Delete(output);
                }
            }
        }

    }
}
