/*
 * Keeps a planner session's scene in step with the server and with local drafts, filters the
 * project list, and drives input self-tests of the login screen. Server versions and draft files
 * are both handled as snapshots: the scene JSON and the paint-marker JSON joined into one text.
 * Two versions are combined by a three-way merge against their common base, and planBase holds the
 * base for the next merge. A draft is written beside the session to a per-project file and is read
 * back only when its project, user and server all match the current ones. The self-tests post
 * mouse and key messages to the program's own window, then check the login fields and the caret
 * counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    /// <summary>Planner version merging, local drafts, project list filters and login input self-tests.</summary>
    public partial class Planner
    {
        /// <summary>
        /// Fetches the latest server version and either replaces the scene with it or, with
        /// keepMine and a known base, merges local edits into it. Afterwards planBase and Revision
        /// point at that server version, so a later merge or save starts from it.
        /// </summary>
        private IEnumerator PullNewerVersion(bool keepMine)
        {
            // The request's result is then read twice: once as the scene response and once as the
            // paint-marker envelope.
            yield return Api.Request("GET", Endpoint + "/api/project/", null, null, null, 90, null);
            if (Failed()) { yield break; }
            PlanResponse latest = Api.Read<PlanResponse>();
            // A response without markers must not stop the update, so a failed marker read just
            // leaves latestMarks null.
            PaintEnvelope latestMarks = null; try { latestMarks = Api.Read<PaintEnvelope>(); } catch { }
            string theirs = SnapshotOf(latest.plan ?? new PlanDocument(), latestMarks == null ? null : latestMarks.plan);
            string mine = PlanSnapshot();
            int conflicts = 0;
            // With no planBase there is nothing to merge against, so even with keepMine the server
            // version is taken whole.
            string result = keepMine && !string.IsNullOrEmpty(planBase) ? MergePlans(planBase, mine, theirs, ref conflicts) : theirs;
            // Read before PlanRestore replaces Plan. After the restore, CT editing stays open only
            // if it was open before and the new plan still names a CT asset.
            bool wasEditingCt = Plan.ct != null && Plan.ct.open;
            PlanRestore(result);
            if (Plan.ct != null) { Plan.ct.open = wasEditingCt && !string.IsNullOrEmpty(Plan.ct.assetId); }
            // Only a change the user can see goes onto the undo stack. Once the stack reaches 80
            // entries it is cleared before the push rather than trimmed, so after that only the
            // pre-update scene can be undone.
            if (mine != PlanSnapshot())
            {
                if (undo.Count >= 80) { undo.Clear(); }
                undo.Push(mine);
                redo.Clear();
            }
            Revision = latest.revision;
            planBase = theirs;
            newerVersion = false;
            // Merged edits that differ from the server version still need saving. With keepMine
            // false, or when the merge came out equal to theirs, nothing is left unsaved.
            Dirty = keepMine && PlanSnapshot() != theirs;
            yield return LoadMeshes();
            if (!string.IsNullOrEmpty(Error)) { yield break; }
            // The CT volume is loaded again only when the plan now points at a different asset
            // than the one already loaded.
            if (ctLoadedId != Plan.ct.assetId) { yield return LoadCt(); }
            SyncCtCircleDiameterFromPlan();
            // Selection indices refer to the old item list, so the selection is cleared before the
            // scene is rebuilt.
            selected = -1;
            RebuildScene();
            InvalidateCt();
            yield return RefreshDetails();
            Message = !keepMine ? "Загружена новая версия сцены" : conflicts > 0 ? "Загружена новая версия, объединена с вашими правками. Не пересеклись: " + Count(conflicts, "правка", "правки", "правок") + ", приняты версии с сервера" : "Загружена новая версия, ваши правки сохранены";
        }

        /// <summary>Snapshot of a whole version for the merge: the scene and the marker bundle joined into one JSON text.</summary>
        private static string SnapshotOf(PlanDocument plan, PaintBundle marks)
        {
            // Two serialised objects are spliced into one: the plan's closing brace is dropped and
            // so is the marker bundle's opening brace. For example, {"a":1} and {"paint":[]}
            // become {"a":1,"paint":[]}.
            string planJson = JsonUtility.ToJson(plan);
            string marksJson = JsonUtility.ToJson(marks ?? new PaintBundle());
            // Since JsonUtility skips fields the target type does not declare, MergePlans can read
            // both a PlanDocument and a PaintBundle from this one text.
            return planJson.Substring(0, planJson.Length - 1) + "," + marksJson.Substring(1);
        }

        /// <summary>Three-way merge of two snapshots against their common base: notes, frame, CT settings, models, items and paint strokes.</summary>
        private static string MergePlans(string baseSnapshot, string mineSnapshot, string theirsSnapshot, ref int conflicts)
        {
            // An unreadable snapshot gives an empty document, and the merge goes on from that.
            PlanDocument original = JsonUtility.FromJson<PlanDocument>(baseSnapshot) ?? new PlanDocument();
            PlanDocument mine = JsonUtility.FromJson<PlanDocument>(mineSnapshot) ?? new PlanDocument();
            PlanDocument theirs = JsonUtility.FromJson<PlanDocument>(theirsSnapshot) ?? new PlanDocument();
            PaintBundle originalMarks = JsonUtility.FromJson<PaintBundle>(baseSnapshot) ?? new PaintBundle();
            PaintBundle myMarks = JsonUtility.FromJson<PaintBundle>(mineSnapshot) ?? new PaintBundle();
            PaintBundle theirMarks = JsonUtility.FromJson<PaintBundle>(theirsSnapshot) ?? new PaintBundle();
            // A JSON round trip gives an independent copy of the server version. Everything that
            // is not overwritten below, such as fields with no merge step of their own, keeps the
            // server's value.
            PlanDocument merged = JsonUtility.FromJson<PlanDocument>(JsonUtility.ToJson(theirs));
            // Notes are a single text, so your change always wins. It counts as a conflict only
            // when the server also changed them to something else.
            if (mine.notes != original.notes)
            {
                if (theirs.notes != original.notes && theirs.notes != mine.notes) { conflicts += 1; }
                merged.notes = mine.notes;
            }
            // Conflicts in the frame and CT settings are counted into this local value and then
            // dropped, so the conflicts total covers only notes, models, items and paint strokes.
            int ignored = 0;
            merged.frame = MergeFields(original.frame, mine.frame, theirs.frame, ref ignored);
            merged.ct = MergeFields(original.ct, mine.ct, theirs.ct, ref ignored);
            // Models are matched by asset id, while items and paint strokes are matched by their
            // own id.
            merged.models = MergeList(original.models, mine.models, theirs.models, x => x.assetId, ref conflicts);
            merged.items = MergeList(original.items, mine.items, theirs.items, x => x.id, ref conflicts);
            PaintBundle marks = new PaintBundle { paint = MergeList(originalMarks.paint, myMarks.paint, theirMarks.paint, x => x.id, ref conflicts) };
            return SnapshotOf(merged, marks);
        }

        /// <summary>Three-way merge of list versions by key with field compare - independent edits do not overwrite each other and are not lost. Returns the merged list and counts the elements where your change and the server's change met.</summary>
        private static List<T> MergeList<T>(List<T> baseList, List<T> myList, List<T> theirList, Func<T, string> key, ref int conflicts)
        {
            // Builds a key-to-element map for a list. A null key becomes an empty string, and when
            // keys repeat the first element wins, so later duplicates drop out of the merge.
            Dictionary<string, T> Index(List<T> list)
            {
                Dictionary<string, T> map = new Dictionary<string, T>();
                if (list != null) { foreach (T e in list) { string k = key(e) ?? ""; if (!map.ContainsKey(k)) { map[k] = e; } } }
                return map;
            }
            Dictionary<string, T> baseMap = Index(baseList), myMap = Index(myList), theirMap = Index(theirList);
            // Output order is the server's order, followed by elements only you added. An element
            // whose key appears in neither your list nor the server's is treated as deleted on
            // both sides.
            List<string> keys = new List<string>(theirMap.Keys);
            foreach (string k in myMap.Keys) { if (!theirMap.ContainsKey(k)) { keys.Add(k); } }
            List<T> result = new List<T>();
            foreach (string k in keys)
            {
                T original, mine, theirs;
                bool inBase = baseMap.TryGetValue(k, out original), inMine = myMap.TryGetValue(k, out mine), inTheirs = theirMap.TryGetValue(k, out theirs);
                // Elements are compared by their serialised JSON, so any changed field counts as a
                // change to the whole element.
                string originalJson = inBase ? JsonUtility.ToJson(original) : null, mineJson = inMine ? JsonUtility.ToJson(mine) : null, theirJson = inTheirs ? JsonUtility.ToJson(theirs) : null;
                // An element not in the base was added by one side. If both added the same key,
                // your version is kept and no conflict is counted.
                if (!inBase) { result.Add(inMine ? mine : theirs); continue; }
                bool mineChanged = mineJson != originalJson, theirsChanged = theirJson != originalJson;
                // You deleted it. It is dropped, unless the server changed it, in which case the
                // server's version comes back and a conflict is counted.
                if (!inMine) { if (theirsChanged) { result.Add(theirs); conflicts += 1; } continue; }
                // The server deleted it. It stays deleted unless you changed it; then your version
                // is kept and a conflict is counted.
                if (!inTheirs) { if (mineChanged) { result.Add(mine); conflicts += 1; } continue; }
                // Both sides present: a conflict only when both changed it and the results differ.
                // Either way your change wins, and an element you did not touch takes the server's
                // value.
                if (mineChanged && theirsChanged && mineJson != theirJson) { conflicts += 1; }
                result.Add(mineChanged ? mine : theirs);
            }
            return result;
        }

        /// <summary>Field-wise three-way merge of an object with no identity: your changes are kept unless the server changed the same field differently.</summary>
        private static T MergeFields<T>(T baseValue, T myValue, T theirValue, ref int conflicts) where T : class, new()
        {
            // When one side has no object at all, the other side's object is returned as is,
            // without a field merge.
            if (theirValue == null) { return myValue; }
            if (myValue == null) { return theirValue; }
            if (baseValue == null) { baseValue = new T(); }
            // The result starts as a copy of the server's object, and only the fields you changed
            // are copied over it.
            T result = JsonUtility.FromJson<T>(JsonUtility.ToJson(theirValue));
            // Only public instance fields are merged. Any other state stays as in the server's
            // copy.
            System.Reflection.FieldInfo[] fields = typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (System.Reflection.FieldInfo field in fields)
            {
                object original = field.GetValue(baseValue), mine = field.GetValue(myValue), theirs = field.GetValue(theirValue);
                // object.Equals compares strings and numbers by value. A field you left as it was
                // in the base keeps the server's value.
                if (Equals(mine, original)) { continue; }
                if (!Equals(theirs, original) && !Equals(theirs, mine)) { conflicts += 1; }
                field.SetValue(result, mine);
            }
            return result;
        }

        /// <summary>
        /// Self-test runs write to the temporary cache, so they never touch real drafts in the
        /// user's local application data folder.
        /// </summary>
        private string DraftFolder { get { return selfTesting ? Path.Combine(Application.temporaryCachePath, "drafts") : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OfficePlanner", "Drafts"); } }

        private string DraftPath(string projectId)
        {
            // Each character not allowed in a file name becomes an underscore, for example "a/b"
            // gives "a_b.json". Two ids can therefore share a file, which is why ReadDraft checks
            // the stored project id.
            foreach (char c in Path.GetInvalidFileNameChars()) { projectId = projectId.Replace(c, '_'); }
            return Path.Combine(DraftFolder, projectId + ".json");
        }

        /// <summary>At most every three seconds while there are unsaved changes, writes the snapshot to disk - the work survives a closed window and a fault of the program.</summary>
        private void AutosaveDraft()
        {
            // Runs every frame and returns early unless it is time. draftCheckedAt moves forward
            // before the write, so a failing write is also retried only after the interval.
            if (selfTesting || CurrentProject == null || User == null || !Dirty || Time.unscaledTime - draftCheckedAt < DraftEvery) { return; }
            draftCheckedAt = Time.unscaledTime;
            WriteDraft();
        }

        private void WriteDraft()
        {
            // Manager sessions never write drafts. OfferDraft likewise never offers one to a
            // manager.
            if (IsManager) { return; }
            if (CurrentProject == null || User == null) { return; }
            string snapshot = PlanSnapshot();
            // Nothing is written when the scene matches the last snapshot written successfully.
            if (snapshot == draftWritten) { return; }
            try
            {
                Directory.CreateDirectory(DraftFolder);
                // Project, user and server are stored so ReadDraft can reject a draft from another
                // account or server. planBase and revision let a restore merge the draft with a
                // newer server version.
                PlanDraft draft = new PlanDraft { project = CurrentProject.id, user = User.username, server = Api.BaseUrl.TrimEnd('/'), plan = snapshot, planBase = planBase, revision = Revision, saved = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
                string path = DraftPath(CurrentProject.id);
                string file = path + ".tmp";
                // The draft is written to a side file first and then moved into place. A crash
                // during the write leaves the earlier draft whole.
                File.WriteAllText(file, JsonUtility.ToJson(draft));
                if (File.Exists(path)) { File.Delete(path); }
                File.Move(file, path);
                // draftWritten is updated only after a successful move, so a failed write is tried
                // again at the next autosave.
                draftWritten = snapshot;
            }
            catch (Exception error) { Debug.LogWarning("Черновик не записан: " + error.Message); }
        }

        private void DeleteDraft()
        {
            // Clearing the remembered snapshot means the next WriteDraft writes even if the scene
            // is the same as before.
            draftWritten = "";
            if (CurrentProject == null) { return; }
            // A draft that cannot be deleted is left in place without any report.
            try { string path = DraftPath(CurrentProject.id); if (File.Exists(path)) { File.Delete(path); } }
            catch { }
        }

        private PlanDraft ReadDraft()
        {
            if (CurrentProject == null || User == null) { return null; }
            try
            {
                string path = DraftPath(CurrentProject.id);
                if (!File.Exists(path)) { return null; }
                PlanDraft draft = JsonUtility.FromJson<PlanDraft>(File.ReadAllText(path));
                // The server address is trimmed of trailing slashes just as in WriteDraft. A draft
                // with no plan text counts as absent.
                if (draft == null || draft.project != CurrentProject.id || draft.user != User.username || draft.server != Api.BaseUrl.TrimEnd('/') || string.IsNullOrEmpty(draft.plan)) { return null; }
                return draft;
            }
            catch { return null; }
        }

        private void OfferDraft()
        {
            if (IsManager) { return; }
            PlanDraft draft = ReadDraft();
            if (draft == null) { return; }
            // A draft that already matches the open scene carries nothing new, so it is removed
            // without asking.
            if (draft.plan == PlanSnapshot()) { DeleteDraft(); return; }
            string when = TimeLabel(draft.saved);
            string behind = draft.revision < Revision ? " За это время на сервер пришла новая версия - черновик сольется с ней: несовпавшие элементы и значения поля по умолчанию приняты с сервера." : "";
            // Restore runs as a coroutine. Choosing the second button removes the draft file.
            Ask("Черновик", "Для проекта сохранены несохраненные изменения от " + when + "." + behind + " Восстановить?", "Восстановить", "Позже", () => { Run(RestoreDraft(draft)); }, DeleteDraft);
        }

        private IEnumerator RestoreDraft(PlanDraft draft)
        {
            // current is captured before PlanRestore, so it holds the scene as it was before the
            // draft came back.
            string current = PlanSnapshot(), snapshot = draft.plan;
            int conflicts = 0;
            // When the server revision has moved on since the draft was saved, the draft is merged
            // as your side against the current scene as the server side. A draft without a base
            // replaces the scene whole.
            if (draft.revision != Revision && !string.IsNullOrEmpty(draft.planBase)) { snapshot = MergePlans(draft.planBase, draft.plan, current, ref conflicts); }
            PlanRestore(snapshot);
            Remember(current);
            // The restored content is not on the server yet, so the session counts as unsaved.
            Dirty = true;
            yield return LoadMeshes();
            if (!string.IsNullOrEmpty(Error)) { yield break; }
            if (ctLoadedId != Plan.ct.assetId) { yield return LoadCt(); }
            SyncCtCircleDiameterFromPlan();
            selected = -1;
            RebuildScene();
            InvalidateCt();
            // Rewrites the draft file so it matches the restored and possibly merged scene.
            WriteDraft();
            Message = "Восстановлен несохраненный черновик" + (conflicts > 0 ? ": объединен с текущей версией, несовпавшие изменения (" + Count(conflicts, "правка", "правки", "правок") + ") приняты с сервера" : "") + ". Нажмите «Сохранить» - изменения зафиксируются для всех";
        }

        /// <summary>
        /// The free-text search is not included here. DrawProjectFilters checks it separately for
        /// the reset button.
        /// </summary>
        private bool FiltersActive { get { return filterLpu.Length > 0 || filterSurgeon.Length > 0 || filterFrom.Length > 0 || filterTo.Length > 0; } }

        private void ResetProjectFilters()
        {
            filterLpu = "";
            filterSurgeon = "";
            filterFrom = "";
            filterTo = "";
            projectFilter = "";
        }

        /// <summary>Date a project is filtered and sorted by: for the engineer the intake date, falling back to the received date; for others the received date.</summary>
        private bool ProjectDate(ProjectInfo project, out DateTime date)
        {
            ProjectExtra extra = ExtraOf(project);
            // For an engineer the fallback to the received date is used only when the intake date
            // does not parse.
            if (!IsEngineer) { return TryRegistryDate(project.received_date, out date); }
            return TryRegistryDate(extra.intake_date, out date) || TryRegistryDate(project.received_date, out date);
        }

        private bool MatchesFilter(ProjectInfo project, string filter)
        {
            // Laboratory and surgeon must match exactly, ignoring case and surrounding spaces, not
            // as a substring.
            if (filterLpu.Length > 0 && !SameText(project.lpu, filterLpu)) { return false; }
            if (filterSurgeon.Length > 0 && !SameText(project.surgeon_surname, filterSurgeon)) { return false; }
            if (filterFrom.Length > 0 || filterTo.Length > 0)
            {
                DateTime date, from, to;
                // While any date bound is set, a project without a parseable date is hidden. A
                // bound that does not parse is ignored, and both bounds are inclusive.
                if (!ProjectDate(project, out date)) { return false; }
                if (TryRegistryDate(filterFrom, out from) && date < from) { return false; }
                if (TryRegistryDate(filterTo, out to) && date > to) { return false; }
            }
            if (string.IsNullOrEmpty(filter) || filter.Trim().Length == 0) { return true; }
            ProjectExtra extra = ExtraOf(project);
            // Null fields become empty parts of the joined text. The intake date can be searched
            // only by engineers, and ё is folded to е on both sides, so "ёж" also finds "еж".
            string text = string.Join(" ", new string[] { project.project_number, project.title, project.patient_surname, project.surgeon_surname, project.lpu, project.engineer, project.received_date, project.ct_date, extra.project_code, extra.localization, IsEngineer ? extra.intake_date : "", extra.production_stage }).ToLowerInvariant().Replace('ё', 'е');
            // Every word of the search must appear somewhere in the joined text, as a substring,
            // in any order.
            foreach (string word in filter.ToLowerInvariant().Replace('ё', 'е').Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!text.Contains(word)) { return false; }
            }
            return true;
        }

        private static bool SameText(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private string[] FilterOptions(Func<ProjectInfo, string> value, string all)
        {
            // Values differing only in case are merged into one option, the first one seen, and
            // the list comes out sorted without regard to case.
            SortedSet<string> found = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ProjectInfo project in projects)
            {
                string text = (value(project) ?? "").Trim();
                if (text.Length > 0) { found.Add(text); }
            }
            List<string> options = new List<string>();
            // The "all" label always comes first. Picking it is turned back into an empty filter
            // by the apply callbacks in DrawProjectFilters.
            options.Add(all);
            options.AddRange(found);
            return options.ToArray();
        }

        private List<ProjectInfo> SortProjects(List<ProjectInfo> shown)
        {
            // Only sort mode 1 reorders the list. Every other mode returns the same list
            // unchanged.
            if (projectSort != 1) { return shown; }
            List<KeyValuePair<DateTime, ProjectInfo>> dated = new List<KeyValuePair<DateTime, ProjectInfo>>();
            foreach (ProjectInfo project in shown)
            {
                DateTime date;
                // Undated projects get the smallest date, so they sort last.
                dated.Add(new KeyValuePair<DateTime, ProjectInfo>(ProjectDate(project, out date) ? date : DateTime.MinValue, project));
            }
            dated.Sort((a, b) =>
            {
                // Newest first. Projects with equal dates are ordered by ProjectOrder, also from
                // high to low.
                int order = b.Key.CompareTo(a.Key);
                if (order == 0) { return ProjectOrder(b.Value).CompareTo(ProjectOrder(a.Value)); }
                return order;
            });
            return dated.ConvertAll(pair => pair.Value);
        }

        /// <summary>Row of project list filters: laboratory, surgeon, date range and a reset button; on narrow widths the row wraps onto two lines.</summary>
        private void DrawProjectFilters(float width)
        {
            // Below 820 pixels the two choice boxes share one row and the two date boxes the next.
            // For example, at width 700 each choice box is (700-24)/2 = 338 wide and each date box
            // (700-140)/2 = 280.
            bool stacked = width < 820;
            GUILayout.Space(8);
            GUILayout.BeginHorizontal();
            FilterBox(filterLpu, "Все лаборатории", FilterOptions(p => p.lpu, "Все лаборатории"), "Лаборатория", value => { filterLpu = value == "Все лаборатории" ? "" : value; }, stacked ? (width - 24) * 0.5f : Mathf.Min(260f, width * 0.24f));
            GUILayout.Space(8);
            FilterBox(filterSurgeon, "Все врачи", FilterOptions(p => p.surgeon_surname, "Все врачи"), "Врач", value => { filterSurgeon = value == "Все врачи" ? "" : value; }, stacked ? (width - 24) * 0.5f : Mathf.Min(240f, width * 0.22f));
            if (stacked) { GUILayout.EndHorizontal(); GUILayout.Space(8); GUILayout.BeginHorizontal(); }
            else { GUILayout.Space(8); }
            float dateWidth = stacked ? (width - 140) * 0.5f : Mathf.Min(176f, width * 0.16f);
            DateBox(filterFrom, IsEngineer ? "от даты наполнения:" : "от даты поступления:", value => { filterFrom = value; }, dateWidth);
            GUILayout.Space(8);
            DateBox(filterTo, "по дату:", value => { filterTo = value; }, dateWidth);
            GUILayout.Space(8);
            // Reset is enabled only while some filter or search text is set. The previous
            // GUI.enabled is restored, so a window that was already disabled stays disabled.
            bool previous = GUI.enabled;
            GUI.enabled = previous && (FiltersActive || projectFilter.Length > 0);
            if (Button("Сбросить", textButtonStyle, GUILayout.Height(44f), GUILayout.Width(110))) { ResetProjectFilters(); }
            GUI.enabled = previous;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        private void FilterBox(string value, string all, string[] options, string title, Action<string> apply, float width)
        {
            Rect box = GUILayoutUtility.GetRect(width, 44f, GUILayout.Width(width));
            // An empty value shows the "all" label in the placeholder look, and the choice list
            // opens with that label selected.
            if (PickerBox(box, value.Length > 0 ? value : all, value.Length == 0, "▾")) { OpenChoice(ToTop(box), title, options, value.Length > 0 ? value : all, apply); }
        }

        private void DateBox(string value, string placeholder, Action<string> apply, float width)
        {
            Rect box = GUILayoutUtility.GetRect(width, 44f, GUILayout.Width(width));
            // A set date shrinks the picker by 34 pixels to leave room for the clear button.
            // Clearing passes an empty string to the same apply callback.
            Rect picker = value.Length > 0 ? new Rect(box.x, box.y, box.width - 34f, box.height) : box;
            if (PickerBox(picker, value.Length > 0 ? placeholder + "  " + value : placeholder + "  __.__.__", value.Length == 0, "▾")) { OpenCalendar(ToTop(picker), value, apply); }
            if (value.Length > 0) { if (ButtonAt(new Rect(box.xMax - 30, box.y + 8, 28, 28), "x", new GUIStyle(textButtonStyle) { fontSize = 16, padding = new RectOffset(0, 0, 0, 2) })) { apply(""); } }
        }

        private static void SendToWindow(uint message, int wParam, int lParam)
        {
            // Posting queues the message for the window and does not wait for it to be handled.
            PostMessage(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, message, (IntPtr)wParam, (IntPtr)lParam);
        }

        /// <summary>Posts a mouse move, a left button press and a release at the given pixel to the program window, one frame apart.</summary>
        private IEnumerator ClickWindow(Vector2 pixel)
        {
            // The pixel is packed as a Windows mouse coordinate, y in the high 16 bits and x in
            // the low 16. For example, (100, 50) gives 50·65536 + 100 = 3276900.
            int point = ((int)pixel.y << 16) | ((int)pixel.x & 0xFFFF);
            SendToWindow(0x0200, 0, point);
            // A frame between the messages lets the UI see the move, the press and the release as
            // separate events. The two final frames give the click time to be handled.
            yield return null;
            SendToWindow(0x0201, 1, point);
            yield return null;
            SendToWindow(0x0202, 0, point);
            yield return null;
            yield return null;
        }

        /// <summary>Posts a key press (and optionally a character) to the program window.</summary>
        private IEnumerator PressKey(int virtualKey, int character)
        {
            // A zero virtual key sends only a character message, which is how typed letters are
            // posted. The lParam of 1 is a repeat count of one.
            if (virtualKey != 0) { SendToWindow(0x0100, virtualKey, 1); }
            if (character != 0) { SendToWindow(0x0102, character, 1); }
            if (virtualKey != 0) { SendToWindow(0x0101, virtualKey, unchecked((int)0xC0000001)); }
            yield return null;
            yield return null;
        }

        /// <summary>Self-test: after sign-out the login fields are empty, typing reaches the user field, the caret keeps blinking and End plus Backspace edit the typed name; then runs the device-input login test.</summary>
        private IEnumerator LoginAfterLogoutSelfTest(string folder)
        {
            // Captured before anything is typed, so it checks that both login fields start empty
            // after sign-out.
            string cleared = username + password;
            Confirm("SELF-TEST", () => { });
            imageOpen = true;
            teamPickerOpen = true;
            Busy = false;
            // Busy is cleared so the login screen accepts input, and six frames let the dialog and
            // overlays draw before the capture.
            for (int i = 0; i < 6; i++) { yield return null; }
            yield return CaptureTest(folder, "52-logout-dialog");
            foreach (char c in "NEW") { yield return PressKey(0, c); }
            for (int i = 0; i < 3; i++) { yield return null; }
            string typed = username;
            // Caret.drawn must grow during the twenty idle frames, showing that the caret keeps
            // being drawn while nothing is typed.
            int caretBefore = Caret.drawn;
            for (int i = 0; i < 20; i++) { yield return null; }
            Check(Caret.drawn > caretBefore, "On the login screen a two-second pause does not restart the caret cycle (caret presses: " + Caret.skipped + ")");
            // The click uses the field's centre scaled to window pixels, so the posted coordinates
            // match the window.
            yield return ClickWindow(loginUserRect.center * Scale);
            yield return PressKey(35, 0);
            yield return PressKey(8, 8);
            for (int i = 0; i < 3; i++) { yield return null; }
            string edited = username;
            yield return CaptureTest(folder, "53-login-after-logout");
            // Busy is set again before the checks and the next test, and the user name is emptied
            // afterwards, so later tests start from a blank login.
            Busy = true;
            Check(cleared == "" && typed == "NEW" && edited == "N", "After sign-out: field '" + cleared + "', typing '" + typed + "', after End and Backspace '" + edited + "'");
            yield return RealInputLoginSelfTest(folder);
            username = "";
        }

        /// <summary>Simulates a key press: through keyboard events when the window is in front, otherwise by posting key and character messages to the window.</summary>
        private IEnumerator RealKey(byte vk, char character)
        {
            IntPtr window = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            // keybd_event injects input for whichever window is in front, so it is used only when
            // this window is the foreground one. Otherwise messages are posted straight to the
            // window.
            if (GetForegroundWindow() == window)
            {
                keybd_event(vk, 0, 0, System.UIntPtr.Zero);
                yield return null;
                // Flag 2 marks the key release.
                keybd_event(vk, 0, 2, System.UIntPtr.Zero);
                yield return null;
                yield return null;
            }
            else
            {
                SendToWindow(0x0100, vk, 1);
                SendToWindow(0x0102, character, 1);
                yield return null;
                SendToWindow(0x0101, vk, unchecked((int)0xC0000001));
                yield return null;
                yield return null;
            }
        }

        private IEnumerator RealInputLoginSelfTest(string folder)
        {
            IntPtr window = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            // The foreground request may be refused. The mode actually in effect is read back
            // after ten frames and reported with the result.
            SetForegroundWindow(window);
            for (int i = 0; i < 10; i++) { yield return null; }
            string mode = GetForegroundWindow() == window ? "device events" : "messages (window in background)";
            username = "";
            focusLoginNext = true;
            Busy = false;
            for (int i = 0; i < 10; i++) { yield return null; }
            // The name is set in code rather than typed, so the two backspaces test device input
            // on a value the field did not type itself.
            username = "SN";
            for (int i = 0; i < 10; i++) { yield return null; }
            yield return RealKey(0x08, '\b');
            yield return RealKey(0x08, '\b');
            for (int i = 0; i < 3; i++) { yield return null; }
            string erased = username;
            foreach (byte letter in new byte[] { 0x4E, 0x45, 0x57 })
            {
                // Each letter is sent as its virtual key code along with the lower-case character
                // for the message path.
                yield return RealKey(letter, char.ToLowerInvariant((char)letter));
            }
            for (int i = 0; i < 3; i++) { yield return null; }
            int caretBefore = Caret.drawn;
            for (int i = 0; i < 20; i++) { yield return null; }
            yield return CaptureTest(folder, "54-login-keyboard");
            Busy = true;
            realInputReport = mode + "; after Backspace '" + erased + "', typing into '" + username + "', caret presses: " + (Caret.drawn - caretBefore);
            // Passes only if the backspaces shortened the name, typing then lengthened it, the old
            // "SN" prefix is gone and the caret kept drawing.
            Check(erased.Length < 5 && username.Length > erased.Length && !username.StartsWith("SN") && Caret.drawn > caretBefore, "Login by device events: " + realInputReport);
            int repairedBefore = Caret.repaired;
            string outcome = null;
            // An exception thrown inside Caret.Safe must come back as the fallback value and
            // increase Caret.repaired. If it escapes, outcome becomes "closed" and the check
            // fails.
            try { outcome = Caret.Safe(() => { throw new ArgumentOutOfRangeException("x"); }, "answer"); }
            catch { outcome = "closed"; }
            Check(outcome == "answer" && Caret.repaired > repairedBefore, "A damaged pointer position for a caret update is repaired instead of ending the question (" + outcome + ")");
        }
    }
}
