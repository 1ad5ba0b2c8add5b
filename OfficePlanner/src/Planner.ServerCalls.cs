/*
 * Runs the planner's server traffic as Unity coroutines: sign-in, resuming a remembered session,
 * scanning, opening and saving projects, team edits, comments, uploads and file picks. Entry
 * points go through Run, which lets only one command chain run at a time through the Busy flag and
 * steps nested routines itself inside Command. Almost every request is followed by Failed(), which
 * copies Api.Error into Error and ends the routine early. A 401 while signed in also drops the
 * session. Project routines read and write shared state (Plan, Revision, Dirty, workspace,
 * meshCache, team) that the scene and panels then use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner {
public partial class Planner : MonoBehaviour {
    void SaveServerUrl() {
        try {
            // Demo sessions and runs started with a particular command-line flag skip the write.
            // Any IO failure is swallowed, because saving the server address is optional.
            if (demoSession || Array.IndexOf(Environment.GetCommandLineArgs(), SR.D("", 172)) >= 0) { return; }
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SR.D("", 113));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, SR.D("", 48)), Api.BaseUrl.TrimEnd('/'));
        } catch { }
    }

    /// <summary>
    /// Calls made while another command is running are dropped, not queued, so callers cannot rely
    /// on a second Run taking effect.
    /// </summary>
    public void Run(IEnumerator routine) {
        if (Busy) { return; }
        StartCoroutine(Command(routine));
    }

    /// <summary>
    /// Steps a tree of iterators by hand with an explicit stack. A nested IEnumerator that is
    /// yielded is pushed and run to the end before its parent resumes. Any other yielded value goes
    /// to Unity. Stepping by hand is what lets one try/catch cover every nested level, because C#
    /// does not allow yield return inside a try that has a catch.
    /// </summary>
    IEnumerator Command(IEnumerator routine) {
        Busy = true;
        Error = "";
        Message = "";
        // The top of the stack is always the innermost routine that is still running.
        var pending = new Stack<IEnumerator>();
        pending.Push(routine);
        while (pending.Count > 0) {
            object yielded = null;
            bool advanced = false;
            Exception failure = null;
            try {
                // An exception thrown at any depth lands here and ends the whole chain, not just
                // the frame that threw.
                advanced = pending.Peek().MoveNext();
                if (advanced) { yielded = pending.Peek().Current; }
            } catch (Exception e) { failure = e; }
            if (failure != null) {
                Error = failure.Message;
                Debug.LogWarning(Error);
                break;
            }
            if (!advanced) { pending.Pop(); }
            else if (yielded is IEnumerator) { pending.Push((IEnumerator)yielded); }
            else { yield return yielded; }
        }
        // Only frames left on the stack after a failure get here. A routine that finished normally
        // was popped while it was still running and is not disposed.
        foreach (var frame in pending) {
            var disposable = frame as IDisposable;
            if (disposable != null) { disposable.Dispose(); }
        }
        Busy = false;
    }

    /// <summary>
    /// Returns true for any request error, so callers yield break right after it. A 401 while a
    /// user is signed in also clears the token, the case and the session, and replaces the server's
    /// text with a local message.
    /// </summary>
    bool Failed() {
        if (string.IsNullOrEmpty(Api.Error)) { return false; }
        Error = Api.Error;
        if (Api.Status == 401 && User != null) {
            User = null;
            Api.Token = "";
            ClearCase();
            EndSession();
            Error = SR.D("", 180);
        }
        return true;
    }

    public IEnumerator Login(string login, string secret) {
        // Remembering is off for demo and self-test runs even when the checkbox is on.
        bool remember = rememberLogin && !demoSession && !selfTesting;
        yield return Api.Request(SR.D("", 189), SR.D("", 147), new LoginRequest { username = login, password = secret, remember = remember, otp = loginOtp }, null, null, 20);
        if (Failed()) { yield break; }
        LoginResponse loginResponse = Api.Read<LoginResponse>();
        Api.Token = loginResponse.token;
        SetAccount(loginResponse.user);
        // The password and one-time code are cleared only after a successful response. A failed
        // login keeps them for another try.
        password = "";
        loginOtp = "";
        SaveServerUrl();
        // When remember is false this calls SaveRemembered("", ""). An empty login deletes the
        // stored entry, so unticking the box clears any earlier remembered token on the next
        // login.
        if (!demoSession && !selfTesting) { SaveRemembered(remember ? login : "", remember ? loginResponse.token : ""); }
        yield return RefreshProjects();
        Message = SR.D("", 145) + User.username + SR.D("", 30);
        yield return ScanFiles(false);
    }

    /// <summary>
    /// Loads the stored login from PlayerPrefs. A token counts only if it carries the protected
    /// prefix. The first six characters are then stripped and the rest is Base64-decoded and
    /// DPAPI-unprotected under the current user scope. An unprefixed token is blanked and saved
    /// back without it.
    /// </summary>
    RememberedLogin Remembered() {
        try {
            var saved = PlayerPrefs.HasKey(SR.D("", 20)) ? JsonUtility.FromJson<RememberedLogin>(PlayerPrefs.GetString(SR.D("", 4))) : null;
            if (saved == null) { return null; }
            if (!string.IsNullOrEmpty(saved.token) && saved.token.StartsWith(SR.D("", 80))) {
                saved.token = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved.token.Substring(6)), null, DataProtectionScope.CurrentUser));
            } else if (!string.IsNullOrEmpty(saved.token)) {
                saved.token = "";
                SaveRemembered(saved.username, "");
            }
            return saved;
        } catch { PlayerPrefs.DeleteKey(SR.D("", 10)); return null; }
    }

    void SaveRemembered(string login, string token) {
        try {
            if (string.IsNullOrEmpty(login)) { PlayerPrefs.DeleteKey(SR.D("", 236)); }
            else {
                string stored = "";
                // The token is encrypted and stored only on Windows players and the Windows
                // editor. On other platforms stored stays empty, so only the username and server
                // are kept.
                if (!string.IsNullOrEmpty(token) && (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)) {
                    stored = SR.D("", 98) + Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(token), null, DataProtectionScope.CurrentUser));
                }
                // The server is saved with its trailing slash trimmed because ResumeSession
                // compares it against Api.BaseUrl trimmed the same way.
                PlayerPrefs.SetString(SR.D("", 104), JsonUtility.ToJson(new RememberedLogin { server = Api.BaseUrl.TrimEnd('/'), username = login, token = stored }));
            }
            PlayerPrefs.Save();
        } catch {}
    }

    void SetRememberLogin(bool on) {
        rememberLogin = on;
        // Turning remember off also deletes the stored login, not just the flag.
        try { PlayerPrefs.SetInt(SR.D("", 252), on ? 1 : 0); if (!on) { PlayerPrefs.DeleteKey(SR.D("", 128)); } PlayerPrefs.Save(); } catch { }
    }

    IEnumerator ResumeSession() {
        // The flag defaults to 0, so remember is off until the user has turned it on once.
        rememberLogin = PlayerPrefs.GetInt(SR.D("", 152), 0) == 1;
        var saved = Remembered();
        if (saved == null || string.IsNullOrEmpty(saved.username)) { yield break; }
        // The username is pre-filled even when no token is usable.
        username = saved.username;
        // A token saved for a different server is not sent to the current one.
        if (string.IsNullOrEmpty(saved.token) || saved.server != Api.BaseUrl.TrimEnd('/')) { yield break; }
        Api.Token = saved.token;
        yield return Api.Request(SR.D("", 69), SR.D("", 20), null, null, null, 15);
        // Failed() is not used here, so a rejected resume leaves no error shown. A 401 forgets the
        // token but keeps the username. Any other failure keeps the token for the next start.
        if (!string.IsNullOrEmpty(Api.Error)) {
            Api.Token = "";
            Error = "";
            if (Api.Status == 401) { SaveRemembered(saved.username, ""); Message = SR.D("", 181); }
            else { Message = SR.D("", 109); }
            yield break;
        }
        SetAccount(Api.Read<AccountInfo>());
        yield return RefreshProjects();
        Message = SR.D("", 136) + User.username + SR.D("", 50);
        yield return ScanFiles(false);
    }

    public IEnumerator ScanFiles(bool manual) {
        // Non-engineers cannot scan, so they only get the project list refreshed.
        if (!IsEngineer) { yield return RefreshProjects(); yield break; }
        scanning = true;
        // The scanning flag brackets only the request, so it is already false when Failed()
        // returns early.
        yield return Api.Request(SR.D("", 82), SR.D("", 76), new object(), null, null, 900);
        scanning = false;
        if (Failed()) { yield break; }
        ScanResult result = Api.Read<ScanResult>();
        yield return RefreshProjects();
        string warningReport = result.warnings != null && result.warnings.Length > 0 ? SR.D("", 116) + string.Join(SR.D("", 178), result.warnings) : "";
        int importedCount = result.imported == null ? 0 : result.imported.Length;
        // Three messages are possible. If anything was imported, the count and the joined names
        // are shown: two imports give "2" and both names. Otherwise a manual scan reports
        // result.checked_count and an automatic one reports projects.Length. Warnings are added to
        // every case.
        Message = importedCount > 0 ? SR.D("", 235) + importedCount.ToString() + SR.D("", 27) + string.Join(SR.D("", 181), result.imported) + warningReport : manual ? SR.D("", 240) + result.checked_count.ToString() + warningReport : SR.D("", 71) + projects.Length.ToString() + SR.D("", 164) + warningReport;
    }

    IEnumerator OpenRegistryInExcel() {
        // The first request uses open = false and only asks where the registry file is. The reply
        // may still report it as already opened.
        yield return Api.Request(SR.D("", 51), SR.D("", 213), new RegistryOpenRequest { open = false }, null, null, 90);
        if (Failed()) { yield break; }
        RegistryFile registryFile = Api.Read<RegistryFile>();
        string registry = registryFile == null ? "" : registryFile.path;
        bool exists = !string.IsNullOrEmpty(registry) && File.Exists(registry);
        bool copy = !exists;
        // When that path is missing locally, the file is downloaded into persistentDataPath, and
        // copy records that the user is looking at a copy.
        if (!exists) {
            yield return Api.Request(SR.D("", 104), SR.D("", 192), null, null, null, 300);
            if (Failed()) { yield break; }
            try { registry = Path.Combine(Application.persistentDataPath, SR.D("", 1)); File.WriteAllBytes(registry, Api.Bytes); exists = true; }
            catch (Exception e) { Error = SR.D("", 222) + e.Message; yield break; }
        }
        bool opened = registryFile != null && registryFile.opened;
        // The file is opened with Application.OpenURL only if the server has not opened it
        // already. Self-test runs skip this so no external program starts.
        if (exists && !opened && !selfTesting) {
            try { Application.OpenURL(SR.D("", 138) + registry.Replace(SR.D("", 171), SR.D("", 233))); opened = true; }
            catch (Exception e) { Error = SR.D("", 209) + e.Message; }
        }
        if (copy) { Message = SR.D("", 187) + registry + SR.D("", 180); }
        else { Message = opened ? SR.D("", 129) + registry + SR.D("", 253) : SR.D("", 188) + registry + SR.D("", 138); }
    }

    IEnumerator Logout() {
        // The response is not checked, so local sign-out always goes ahead even if the server call
        // fails.
        yield return Api.Request(SR.D("", 156), SR.D("", 250), new object(), null, null);
        if (!demoSession && !selfTesting) {
            var saved = Remembered();
            // Only the token is forgotten. The remembered username stays for the next login form.
            if (saved != null && !string.IsNullOrEmpty(saved.token)) { SaveRemembered(saved.username, ""); }
        }
        Api.Token = "";
        User = null;
        account = null;
        ClearCase();
        projects = new ProjectInfo[0];
        EndSession();
        username = "";
        password = "";
        focusLoginNext = true;
        CloseSignedOutDialogs();
    }

    /// <summary>
    /// True only for engineers whose projectScope matches the SR.D value. The project request then
    /// gets an extra path suffix.
    /// </summary>
    bool SharedProjects => IsEngineer && SR.D("", 134).Equals(projectScope);

    IEnumerator RefreshProjects() {
        yield return Api.Request(SR.D("", 218), SR.D("", 7) + (SharedProjects ? SR.D("", 144) : ""), null, null, null);
        if (Failed()) { yield break; }
        // The same response body is read twice, once as the project list and once as the
        // per-project extras.
        projects = Api.Read<ProjectList>().projects;
        projectExtras.Clear();
        ProjectExtraList extraList = Api.Read<ProjectExtraList>();
        if (extraList != null && extraList.projects != null) {
            foreach (var extra in extraList.projects) {
                // Entries with an empty id are skipped. With duplicate ids the later entry wins.
                if (!string.IsNullOrEmpty(extra.id)) { projectExtras[extra.id] = extra; }
            }
        }
    }

    ProjectExtra ExtraOf(ProjectInfo project) {
        ProjectExtra extra;
        // Falls back to the shared emptyExtra for a null project or an unknown id, so callers can
        // read fields without null checks.
        return project != null && projectExtras.TryGetValue(project.id, out extra) ? extra : emptyExtra;
    }

    public IEnumerator OpenProject(ProjectInfo project) {
        // CurrentProject is set before the requests and reset to null if either of them fails.
        CurrentProject = project;
        if (IsEngineer) {
            // Engineers open the project through a call that sends a body. Other roles use a plain
            // one.
            yield return Api.Request(SR.D("", 89), SR.D("", 73) + project.id + SR.D("", 46), new object(), null, null, 900);
        } else {
            yield return Api.Request(SR.D("", 5), SR.D("", 117) + project.id + SR.D("", 99), null, null, null);
        }
        if (Failed()) { CurrentProject = null; yield break; }
        workspace = Api.Read<WorkspaceInfo>() ?? new WorkspaceInfo();
        yield return Api.Request(SR.D("", 66), SR.D("", 96) + project.id + SR.D("", 172), null, null, null);
        if (Failed()) { CurrentProject = null; yield break; }
        PlanResponse document = Api.Read<PlanResponse>();
        ClearCase();
        // Assigned again after ClearCase so the project stays current whatever ClearCase resets.
        CurrentProject = project;
        Revision = document.revision;
        Plan = document.plan ?? new PlanDocument();
        ReadPaint();
        ReadEngineering();
        // Must run before anything reads Plan.models, items, frame or ct, because the server
        // document may leave them null.
        NormalizePlan();
        SyncCtCircleDiameterFromPlan();
        Plan.ct.open = false;
        ctIn3d = false;
        ctOverlay = false;
        yield return LoadMeshes();
        // LoadMeshes stops on a failed download and Failed() has set Error, so the scene is not
        // built from a partial cache.
        if (!string.IsNullOrEmpty(Error)) { yield break; }
        RebuildScene();
        FitView();
        Dirty = false;
        newerVersion = false;
        tab = 0;
        // planBase is taken only after Dirty is cleared and the scene is built, so it holds the
        // plan exactly as loaded.
        planBase = PlanSnapshot();
        yield return RefreshDetails();
        if (ctVolume == null) { yield return AttachProjectCt(); }
        // A project with CT data and no models opens straight into the 3D CT view.
        if (ctVolume != null && Plan.models.Count == 0) {
            ctIn3d = true;
            Plan.ct.open = true;
            if (BoundCtPlane == null) { BindCtPlane(); }
            ApplyModelOpacity();
            InvalidateCt();
            RebuildScene();
            FitView();
        }
        string sourceReport = workspace.imported != null && workspace.imported.Length > 0 ? SR.D("", 51) + string.Join(SR.D("", 97), workspace.imported) : "";
        string warningReport = workspace.warnings != null && workspace.warnings.Length > 0 ? SR.D("", 52) + string.Join(SR.D("", 71), workspace.warnings) : "";
        // CT is pending when the plan names a CT asset but no volume was attached. It then loads
        // in a separate coroutine outside Command, so Busy is cleared without waiting for it.
        bool ctPending = ctVolume == null && !string.IsNullOrEmpty(Plan.ct.assetId);
        string ctReport = ctVolume != null ? SR.D("", 237) : ctPending ? SR.D("", 57) : "";
        if (ctPending) { StartCoroutine(LoadCtInBackground()); }
        Message = SR.D("", 11) + sourceReport + warningReport + ctReport;
        // A thumbnail of 0 in the extras starts a thumbnail for this project.
        if (ExtraOf(project).thumbnail == 0) { QueueThumbnail(); }
        // Self-test runs skip the draft offer unless draftTesting is set.
        if (!selfTesting || draftTesting) { OfferDraft(); }
    }

    void NormalizePlan() {
        if (Plan.frame == null) { Plan.frame = new ReferenceFrame(); }
        // A frame marked defined is treated as having its origin, lateral and superior axes all
        // set.
        if (Plan.frame.defined) { Plan.frame.hasOrigin = Plan.frame.hasLateral = Plan.frame.hasSuperior = true; }
        if (Plan.models == null) { Plan.models = new List<ModelEntry>(); }
        if (Plan.items == null) { Plan.items = new List<PlanItem>(); }
        NormalizePaint();
        if (Plan.ct == null) { Plan.ct = new CtSettings(); }
    }

    IEnumerator LoadMeshes() {
        // Assets already in meshCache are not downloaded again. The yield null after each parse
        // gives Unity a frame between large STL meshes.
        foreach (var m in Plan.models) {
            if (meshCache.ContainsKey(m.assetId)) { continue; }
            yield return Api.Request(SR.D("", 62), Endpoint + SR.D("", 71) + m.assetId, null, null, null);
            if (Failed()) { break; }
            meshCache[m.assetId] = PlannerGeometry.Stl(Api.Bytes);
            yield return null;
        }
    }

    public IEnumerator SavePlan() {
        if (IsManager) { Error = SR.D("", 153); yield break; }
        // The body is assembled as a string around the current Revision and the plan snapshot, so
        // the server can compare it with its own revision.
        yield return Api.Request(SR.D("", 136), Endpoint + SR.D("", 146), null, null, null, 90, SR.D("", 194) + Revision + SR.D("", 195) + PlanSnapshot() + SR.D("", 30));
        if (Failed()) {
            // 409 means the server holds a newer revision. Local edits are kept, newerVersion is
            // flagged and a quiet poll is started unless one is already polling.
            if (Api.Status == 409) { newerVersion = true; if (!polling) { StartCoroutine(PollQuiet()); } }
            yield break;
        }
        Revision = Api.Read<RevisionResponse>().revision;
        Dirty = false;
        newerVersion = false;
        Message = SR.D("", 105);
        // The new baseline and the draft deletion come only after a confirmed save.
        planBase = PlanSnapshot();
        DeleteDraft();
        QueueThumbnail();
        yield return RefreshDetails();
    }

    /// <summary>
    /// Four requests in a fixed order. The first failure skips the rest, and lastRefresh changes
    /// only after all four succeed.
    /// </summary>
    IEnumerator RefreshDetails() {
        yield return Api.Request(SR.D("", 92), Endpoint + SR.D("", 129), null, null, null);
        if (Failed()) { yield break; }
        assets = Api.Read<AssetList>().assets;
        yield return Api.Request(SR.D("", 134), Endpoint + SR.D("", 36), null, null, null);
        if (Failed()) { yield break; }
        workspace = Api.Read<WorkspaceInfo>() ?? new WorkspaceInfo();
        yield return Api.Request(SR.D("", 91), Endpoint + SR.D("", 160), null, null, null);
        if (Failed()) { yield break; }
        ApplyComments(Api.Read<CommentList>());
        yield return Api.Request(SR.D("", 238), Endpoint + SR.D("", 54), null, null, null);
        if (Failed()) { yield break; }
        team = Api.Read<TeamList>().members ?? new TeamMember[0];
        lastRefresh = Time.unscaledTime;
    }

    IEnumerator Poll() {
        yield return Api.Request(SR.D("", 10), Endpoint + SR.D("", 255), null, null, null);
        if (Failed()) { yield break; }
        NoteServerPlan(Api.Read<PlanResponse>());
        yield return Api.Request(SR.D("", 231), Endpoint + SR.D("", 5), null, null, null);
        if (Failed()) { yield break; }
        ApplyComments(Api.Read<CommentList>());
    }

    /// <summary>
    /// Members are added one request at a time. A failure stops the loop with no refresh and no
    /// summary, and the members already added stay on the server.
    /// </summary>
    IEnumerator AddMembers(List<string> ids) {
        int added = 0;
        foreach (string id in ids) {
            yield return Api.Request(SR.D("", 254), Endpoint + SR.D("", 85), new MemberAddRequest { user_id = id }, null, null);
            if (Failed()) { yield break; }
            added++;
        }
        yield return RefreshDetails();
        Message = added == 1 ? SR.D("", 108) : SR.D("", 10) + added.ToString() + SR.D("", 249);
    }

    IEnumerator LoadDirectory() {
        yield return Api.Request(SR.D("", 126), SR.D("", 62), null, null, null);
        if (Failed()) { yield break; }
        directory = Api.Read<DirectoryList>().users ?? new DirectoryUser[0];
    }

    IEnumerator RemoveMember(string id) {
        yield return Api.Request(SR.D("", 245), Endpoint + SR.D("", 88) + id, null, null, null);
        if (Failed()) { yield break; }
        yield return RefreshDetails();
    }

    IEnumerator PostComment() {
        if (IsManager) { yield break; }
        // With no item selected (selected < 0) the comment is sent with an empty item_id.
        yield return Api.Request(SR.D("", 42), Endpoint + SR.D("", 102), new CommentRequest { body = commentText, item_id = selected >= 0 ? Plan.items[selected].id : "" }, null, null);
        if (Failed()) { yield break; }
        commentText = "";
        yield return RefreshDetails();
        Message = SR.D("", 90);
    }

    public IEnumerator Upload(string filename, byte[] bytes, string variant = null) {
        if (IsManager) { Error = SR.D("", 95); yield break; }
        // Only files whose lowercased extension matches the model extension are treated as models.
        // They are parsed before upload so a mesh is ready once the server returns an id.
        bool model = Path.GetExtension(filename).ToLowerInvariant().Equals(SR.D("", 15));
        Mesh parsed = null;
        if (model) { parsed = PlannerGeometry.Stl(bytes); }
        // Api.Variant is set to null for non-models so a variant left from an earlier model upload
        // is not sent.
        Api.Variant = model ? variant : null;
        yield return Api.Request(SR.D("", 137), Endpoint + SR.D("", 199), null, bytes, filename);
        // The mesh parsed ahead is destroyed if the upload fails, so it does not leak.
        if (Failed()) { if (parsed != null) { Destroy(parsed); } yield break; }
        string id = Api.Read<IdResponse>().id;
        if (model) {
            string before = PlanSnapshot();
            meshCache[id] = parsed;
            // New models use convention 0 when the plan already has a CT asset and 1 otherwise.
            // The same rule appears in LoadAssetModel.
            Plan.models.Add(new ModelEntry { assetId = id, name = filename, coordinateConvention = Plan.ct != null && !string.IsNullOrEmpty(Plan.ct.assetId) ? 0 : 1 });
            Remember(before);
            RebuildScene();
            FitView();
            tab = 1;
            Message = SR.D("", 223);
        } else { Message = SR.D("", 131); }
        yield return RefreshDetails();
    }

    IEnumerator LoadAssetModel(AssetInfo asset) {
        // A model whose assetId is already in the plan is not added twice. Only a message is
        // shown.
        if (Plan.models.Exists(delegate(ModelEntry m) { return m.assetId == asset.id; })) { Message = SR.D("", 254); yield break; }
        if (!meshCache.ContainsKey(asset.id)) {
            yield return Api.Request(SR.D("", 131), Endpoint + SR.D("", 56) + asset.id, null, null, null);
            if (Failed()) { yield break; }
            meshCache[asset.id] = PlannerGeometry.Stl(Api.Bytes);
        }
        string before = PlanSnapshot();
        Plan.models.Add(new ModelEntry { assetId = asset.id, name = asset.name, coordinateConvention = Plan.ct != null && !string.IsNullOrEmpty(Plan.ct.assetId) ? 0 : 1 });
        Remember(before);
        RebuildScene();
        FitView();
    }

    IEnumerator OpenImage(AssetInfo asset) {
        yield return Api.Request(SR.D("", 203), Endpoint + SR.D("", 139) + asset.id, null, null, null);
        if (Failed()) { yield break; }
        // The 2×2 size is only a placeholder, because LoadImage resizes the texture to the decoded
        // image.
        var texture = new Texture2D(2, 2);
        if (!texture.LoadImage(Api.Bytes)) { Destroy(texture); Error = SR.D("", 67); yield break; }
        // The previous texture is released only after the new one has decoded, so a bad file
        // leaves the old image showing.
        if (imageTexture != null) { Destroy(imageTexture); }
        imageTexture = texture;
        imageTitle = asset.name;
        imageOpen = true;
    }

    IEnumerator Snapshot() {
        // Waiting for the end of the frame lets ReadPixels read the finished frame.
        yield return new WaitForEndOfFrame();
        var texture = new Texture2D((int)viewport.width, (int)viewport.height, TextureFormat.RGB24, false);
        // ReadPixels counts y from the bottom and the viewport counts it from the top. With a
        // screen height of 1080, viewport.y 100 and height 600, the read starts at 1080 − 100 −
        // 600 = 380.
        texture.ReadPixels(new Rect(viewport.x, Screen.height - viewport.y - viewport.height, viewport.width, viewport.height), 0, 0);
        texture.Apply();
        byte[] image = texture.EncodeToPNG();
        Destroy(texture);
        yield return Upload(SR.D("", 73) + DateTime.Now.ToString(SR.D("", 22)) + SR.D("", 73), image);
    }

    void ChooseFile() {
        try {
            string path = NativeFile.Pick(null, null);
            if (!string.IsNullOrEmpty(path)) {
                // Files over 150,000,000 bytes are refused before they are read into memory.
                if (new FileInfo(path).Length > 150000000L) { Error = SR.D("", 211); return; }
                Run(Upload(Path.GetFileName(path), File.ReadAllBytes(path)));
            }
        } catch (Exception e) { Error = e.Message; }
    }

    void ChooseFiles(string variant) {
        try {
            string[] paths = NativeFile.PickMany(SR.D("", 123), SR.D("", 242) + variant + SR.D("", 188));
            // An empty selection starts nothing.
            if (paths.Length > 0) { Run(UploadMany(paths, variant)); }
        } catch (Exception e) { Error = e.Message; }
    }
}
}
