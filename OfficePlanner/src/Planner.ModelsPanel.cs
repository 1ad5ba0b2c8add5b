/*
 * Draws the models side panel: a CT card whose controls are greyed out until a CT asset is loaded,
 * the compare and engineering panels, one collapsible card per variant folder listing plan models
 * and model assets not yet added, and a project files section. A model edit is caught by comparing
 * plan snapshots taken before and after its row is drawn; a change is passed to Remember, then the
 * scene is rebuilt and the CT render invalidated. Server deletions and rescans run as coroutines
 * through Run and reopen the project when they succeed. Shared widgets and the mapping from CT
 * view index to plane orientation follow.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Sections are laid out top to bottom in on-screen order, and each Begin layout call is
        /// closed in the same branch that opened it, so the group nesting matches whichever
        /// branches are taken.
        /// </summary>
        private void DrawModelsPanel()
        {
            // Plan.ct is null-checked before its assetId is read; a CT entry with an empty asset
            // id counts as not loaded.
            bool hasCt = Plan.ct != null && !string.IsNullOrEmpty(Plan.ct.assetId);
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label("CT СНИМОК", h2Style);
            // The status picks one of five texts: no CT, CT not shown in 3D, plane-only, plane
            // plus 3D contours, or plane on the projection only.
            GUILayout.Label(!hasCt ? "Снимок не загружен" : (!ctIn3d ? "Снимок в этом режиме лежит только на плоскости"
                : (ctPlaneOnly ? "Рабочая плоскость показывает снимок"
                : (ctOverlay ? "Плоскость и контуры в пространстве" : "Плоскость лежит только на рентген-проекции"))), smallStyle);
            // GUI.enabled is ANDed with hasCt rather than overwritten, so an outer disabled state
            // still wins, and it is restored once the card's controls are drawn so later sections
            // are unaffected.
            bool wasEnabled = GUI.enabled;
            GUI.enabled = wasEnabled && hasCt;
            GUILayout.Label("Слоёв на контуре до Ns", smallStyle);
            // Segmented returns the clicked index or the current one, so SetCtOnModel runs only on
            // the frame the choice actually changes.
            int nsMode = Segmented(CtOnModelMode, new string[] { "Ns1", "Ns3", "Все" }, 40f);
            if (nsMode != CtOnModelMode) { SetCtOnModel(nsMode); }
            if (Button(ctOverlay ? "Убрать контуры" : "Контуры в пространстве", ctOverlay ? accentStyle : ghostStyle, GUILayout.Height(42f)))
            {
                // When CT is shown only on the plane and its window is closed, the window is
                // opened before the overlay is toggled.
                if (!ctIn3d && !Plan.ct.open) { SetCtWindow(true); }
                SetCtOverlay(!ctOverlay);
            }
            GUI.enabled = wasEnabled;
            GUILayout.EndVertical();
            DrawComparePanel();
            DrawEngineeringPanel();
            DrawEngineeringResults();
            GUILayout.BeginHorizontal();
            SectionTitle("МОДЕЛИ ПРОЕКТА");
            GUILayout.FlexibleSpace();
            // Count receives the model count and three word forms to choose between for the chip
            // text.
            Chip(Count(Plan.models.Count, "модель", "модели", "моделей"), chipStyle);
            GUILayout.EndHorizontal();
            if (IsEngineer)
            {
                variantNewName = Field("Имя модели", variantNewName, 60);
                if (Button("Добавить модель в проект", ghostStyle)) { Run(ChangeVariant("add", variantNewName, "")); }
            }
            // For each variant folder, members holds the plan indices whose asset VariantOf maps
            // to that folder, and loose holds model assets in the folder not yet in the plan; a
            // null asset folder is read as "" so it matches the shared, unnamed folder.
            foreach (string folder in Variants())
            {
                List<int> members = new List<int>();
                for (int index = 0; index < Plan.models.Count; index++)
                {
                    if (VariantOf(Plan.models[index].assetId) == folder) { members.Add(index); }
                }
                AssetInfo[] loose = Array.FindAll(assets, a => a.kind == "model" && (a.folder ?? "") == folder
                    && !Plan.models.Exists(m => m.assetId == a.id));
                // Only the unnamed shared folder is skipped when empty; named folders always get a
                // card so they can still be renamed, deleted or filled.
                if (string.IsNullOrEmpty(folder) && members.Count == 0 && loose.Length == 0) { continue; }
                bool open;
                // A folder never toggled is missing from variantOpen, so TryGetValue leaves open
                // false and its card starts collapsed.
                variantOpen.TryGetValue(folder, out open);
                GUILayout.BeginVertical(cardStyle);
                GUILayout.BeginHorizontal();
                string frame = string.IsNullOrEmpty(folder) ? "Общие слои" : folder;
                if (Button((open ? "▾ " : "▸ ") + frame, new GUIStyle(listRowStyle) { fontStyle = FontStyle.Bold, fontSize = 15, wordWrap = false, clipping = TextClipping.Clip, fixedHeight = 40f },
                    GUILayout.MinWidth(60f)))
                {
                    // The flipped state is stored per folder name and read back on the next draw.
                    variantOpen[folder] = !open;
                }
                GUILayout.BeginVertical(GUILayout.ExpandWidth(false));
                GUILayout.Space(8f);
                Chip(members.Count.ToString(), members.Count > 0 ? chipAccentStyle : chipStyle);
                GUILayout.EndVertical();
                if (members.Count > 0)
                {
                    // With a mixed folder the button offers Show, since allVisible needs every
                    // member visible; e.g. two of three visible shows all three.
                    bool allVisible = members.TrueForAll(i => Plan.models[i].visible);
                    if (Button(allVisible ? "Скрыть" : "Показать", smallButtonStyle, GUILayout.Width(88f), GUILayout.Height(36f)))
                    {
                        SetVariantVisible(members, !allVisible);
                    }
                }
                GUILayout.EndHorizontal();
                if (open)
                {
                    // Rename and delete are offered only to engineers and only for named folders,
                    // never for the shared one.
                    if (IsEngineer && folder.Length > 0)
                    {
                        string display;
                        // variantNames keeps the rename text per folder between draws, seeded with
                        // the folder name, and the rename request sends that buffer as the new
                        // name.
                        if (!variantNames.TryGetValue(folder, out display)) { display = folder; }
                        variantNames[folder] = Field("Имя кадра", display, 60);
                        if (Button("Переименовать", smallButtonStyle)) { Run(ChangeVariant("rename", folder, variantNames[folder])); }
                        // The confirm callback runs later, so it captures this iteration's folder.
                        if (Button("Удалить кадр", smallButtonStyle)) { Confirm("Удалить кадр «" + folder + "» со всеми файлами?", () => Run(ChangeVariant("delete", folder, ""))); }
                    }
                    if (members.Count == 0 && loose.Length == 0)
                    {
                        GUILayout.Label("В кадре «" + (string.IsNullOrEmpty(folder) ? "общие" : folder) + "» нет моделей.", smallStyle);
                    }
                    // Plan models are listed first, then loose files, each with a button that
                    // loads that asset into the plan.
                    foreach (int index in members) { DrawModelRow(index); }
                    foreach (AssetInfo file in loose)
                    {
                        GUILayout.BeginHorizontal(insetStyle);
                        GUILayout.Label(Lang.Keep(ReadableName(file.name)), smallStyle, GUILayout.MinWidth(20f));
                        if (Button("Добавить", smallButtonStyle, GUILayout.Width(96f))) { Run(LoadAssetModel(file)); }
                        GUILayout.EndHorizontal();
                    }
                    if (IsEngineer && folder.Length > 0 && Button("Добавить файлы в кадр «" + folder + "»…", textButtonStyle))
                    {
                        ChooseFiles(folder);
                    }
                }
                GUILayout.EndVertical();
            }
            // Photos are image-kind assets; documents come from the workspace and are only listed
            // with their size, not opened.
            AssetInfo[] photos = Array.FindAll(assets, a => a.kind == "image");
            bool hasDocuments = workspace != null && workspace.documents != null && workspace.documents.Length > 0;
            if (photos.Length > 0 || hasDocuments)
            {
                // Foldout returns the toggled state, stored in filesOpen; the meta text sums
                // photos and documents, e.g. 2 photos and 3 documents show 5.
                filesOpen = Foldout("Файлы проекта", filesOpen, (photos.Length + (hasDocuments ? workspace.documents.Length : 0)).ToString());
                if (filesOpen)
                {
                    GUILayout.BeginVertical(insetStyle);
                    foreach (AssetInfo photo in photos)
                    {
                        if (Button(Lang.Keep(photo.name), listRowStyle)) { Run(OpenImage(photo)); }
                    }
                    if (hasDocuments)
                    {
                        foreach (WorkspaceDocument document in workspace.documents)
                        {
                            // Size is treated as bytes and shown in kilobytes with one decimal,
                            // e.g. 1536 gives 1.5 in the current culture's number format.
                            GUILayout.Label(document.name + "  · " + (document.size / 1024f).ToString("F1") + " КБ", smallStyle);
                        }
                    }
                    GUILayout.EndVertical();
                }
            }
            GUILayout.Space(6f);
            // The rescan button is hidden for the manager role; its label reflects the scanning
            // flag while a scan runs.
            if (!IsManager)
            {
                if (Button(scanning ? "Проверяем…" : "Перепроверить доступные слои", ghostStyle, GUILayout.Height(42f)))
                {
                    Run(RescanProject());
                }
            }
            if (IsEngineer) { GUILayout.Label("Файлы можно загрузить, перетащив их из проводника в окно.", smallStyle); }
        }

        /// <summary>
        /// Draws one model's controls, which write straight into the entry; the snapshot before and
        /// after all of them decides whether anything changed, so a new control here needs no
        /// separate undo or rebuild handling.
        /// </summary>
        private void DrawModelRow(int index)
        {
            ModelEntry model = Plan.models[index];
            string before = PlanSnapshot();
            GUILayout.BeginVertical(insetStyle);
            GUILayout.BeginHorizontal();
            Rect band = GUILayoutUtility.GetRect(22f, 28f, GUILayout.Width(22f));
            Dot(new Rect(band.x, band.y + 6f, 16f, 16f), ModelColor(index));
            model.visible = GUILayout.Toggle(model.visible, Lang.Keep(ReadableName(model.name)), GUILayout.MinWidth(20f));
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Space(22f);
            // Draft mode is not stored but read from opacity below 0.99; switching it on sets
            // TransparentOpacity and off sets 1, so TransparentOpacity must stay under 0.99 to
            // read back as on.
            bool drafting = model.opacity < 0.99f;
            bool toggled = GUILayout.Toggle(drafting, "Чертёж", new GUIStyle(skin.toggle) { wordWrap = false }, GUILayout.MinWidth(40f));
            if (toggled != drafting) { model.opacity = toggled ? TransparentOpacity : 1f; }
            GUILayout.FlexibleSpace();
            if (IsEngineer && Button("Цвет", smallButtonStyle, GUILayout.Width(72f)))
            {
                // The picker callback fires after this row's snapshot bracket has closed, so it
                // marks the plan dirty, rebuilds and invalidates CT itself instead of relying on
                // the comparison.
                OpenPicker("Цвет модели: " + model.name, ModelColor(index), delegate(Color color)
                {
                    model.customColor = true;
                    model.color = new Vector3(color.r, color.g, color.b);
                    Dirty = true;
                    RebuildScene();
                    InvalidateCt();
                });
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Space(22f);
            GUIStyle contourStyle = new GUIStyle(accentStyle) { fontSize = smallButtonStyle.fontSize, padding = smallButtonStyle.padding,
                margin = smallButtonStyle.margin, fixedHeight = smallButtonStyle.fixedHeight, wordWrap = false };
            if (Button(model.ctContour ? "Контур в CT" : "Контур в CT", model.ctContour ? contourStyle : new GUIStyle(smallButtonStyle) { wordWrap = false }, GUILayout.MinWidth(40f)))
            {
                // Turning a contour on also switches the 3D overlay on when a CT volume is loaded
                // and the overlay is off; turning it off leaves the overlay as it is.
                model.ctContour = !model.ctContour;
                if (model.ctContour && !ctOverlay && ctVolume != null) { SetCtOverlay(true); }
                Message = model.ctContour ? "«" + model.name + "» обведён по вокселям снимка." : "Контур «" + model.name + "» в CT убран.";
            }
            GUILayout.EndHorizontal();
            if (IsEngineer && Button("Удалить со стенда", ghostStyle))
            {
                // The id is read now so the deferred confirm action deletes the asset this row
                // showed.
                string assetId = model.assetId;
                Confirm("Удалить модель «" + model.name + "» со стенда?", () => Run(DeleteServerModel(assetId)));
            }
            GUILayout.EndVertical();
            string after = PlanSnapshot();
            // Any field change alters the snapshot string; only then are the before state
            // remembered and the scene and CT render refreshed.
            if (before != after)
            {
                Remember(before);
                RebuildScene();
                InvalidateCt();
            }
        }

        /// <summary>
        /// Deletes the asset on the server and stops if Failed reports an error; otherwise the
        /// local draft is discarded and the project is reopened so the plan reloads without the
        /// model.
        /// </summary>
        private IEnumerator DeleteServerModel(string id)
        {
            yield return Api.Request("DELETE", "/api/projects/" + CurrentProject.id + "/assets/" + id);
            if (Failed()) { yield break; }
            DeleteDraft();
            yield return OpenProject(CurrentProject);
        }

        /// <summary>
        /// The open case is cleared only when the deleted project is the current one; after any
        /// successful delete the project list is refreshed.
        /// </summary>
        private IEnumerator DeleteServerProject(ProjectInfo project)
        {
            yield return Api.Request("DELETE", "/api/projects/" + project.id);
            if (Failed()) { yield break; }
            if (CurrentProject != null && CurrentProject.id == project.id)
            {
                DeleteDraft();
                ClearCase();
            }
            yield return RefreshProjects();
        }

        /// <summary>
        /// Unlike DrawModelRow, this records the before snapshot and rebuilds without comparing,
        /// since the caller only calls it from a button press.
        /// </summary>
        private void SetVariantVisible(List<int> members, bool visible)
        {
            string before = PlanSnapshot();
            foreach (int member in members) { Plan.models[member].visible = visible; }
            Remember(before);
            RebuildScene();
            InvalidateCt();
        }

        /// <summary>
        /// The project is reopened only if one is open and the scan left Error empty.
        /// </summary>
        private IEnumerator RescanProject()
        {
            yield return ScanFiles(true);
            if (CurrentProject != null && string.IsNullOrEmpty(Error)) { yield return OpenProject(CurrentProject); }
        }

        /// <summary>
        /// Gives camera forward and up axes in CT patient space: view 0 looks along -Z with up -Y,
        /// view 1 along +Y, view 2 along -X and any other index along +X, those three with up +Z;
        /// callers move them into world space.
        /// </summary>
        private static void CtViewAxes(int view, out Vector3 forward, out Vector3 up)
        {
            switch (view)
            {
                case 0: forward = new Vector3(0f, 0f, -1f); up = new Vector3(0f, -1f, 0f); return;
                case 1: forward = new Vector3(0f, 1f, 0f); up = new Vector3(0f, 0f, 1f); return;
                case 2: forward = new Vector3(-1f, 0f, 0f); up = new Vector3(0f, 0f, 1f); return;
                default: forward = new Vector3(1f, 0f, 0f); up = new Vector3(0f, 0f, 1f); return;
            }
        }

        /// <summary>
        /// Needs a loaded volume and CT entry; the cut plane is bound on first use, and if binding
        /// yields no plane the call ends without a message.
        /// </summary>
        public void SetCtView(int view)
        {
            if (ctVolume == null || Plan.ct == null) { Message = "CT · не загружен"; return; }
            if (BoundCtPlane == null) { BindCtPlane(); }
            PlanItem plane = BoundCtPlane;
            if (plane == null) { return; }
            Vector3 forward;
            Vector3 up;
            CtViewAxes(view, out forward, out up);
            Matrix4x4 toWorld = CtPatientToWorld;
            // The patient-to-world matrix may scale, so both axes are normalized after
            // transforming.
            forward = toWorld.MultiplyVector(forward).normalized;
            up = toWorld.MultiplyVector(up).normalized;
            string before = PlanSnapshot();
            // LookRotation(up, -forward) points the plane's local forward along the view's up and
            // its local up back toward the camera.
            plane.rotation = Quaternion.LookRotation(up, -forward).eulerAngles;
            plane.visible = true;
            // cutMode is raised to at least 1; higher modes are kept.
            plane.cutMode = Mathf.Max(1, plane.cutMode);
            Remember(before);
            // Camera distance is 1.25 times extent with a floor of 50, e.g. extent 100 gives 125
            // and extent 20 gives 50.
            FlyTo(center, Mathf.Max(50f, extent * 1.25f), Quaternion.LookRotation(forward, up));
            ctView = view;
            RebuildItems();
            if (ctPinned) { FitCtView(); }
            InvalidateCt();
            // The view index is clamped only for the label, so an out-of-range index still gets
            // the nearest name.
            Message = "Угол обзора: " + CtViews[Mathf.Clamp(view, 0, CtViews.Length - 1)].ToLowerInvariant() + " · плоскость нарезки сориентирована по осям CT.";
        }

        private void DrawCtViewButtons(Rect area)
        {
            int chosen = SegmentedAt(area, ctView, CtViews);
            if (chosen != ctView) { SetCtView(chosen); }
        }

        /// <summary>
        /// A 2×2 grid whose view index is row*2+col, giving 0 and 1 in the top row and 2 and 3
        /// below, so CtViews needs at least four entries.
        /// </summary>
        private void DrawCtViewGrid()
        {
            for (int row = 0; row < 2; row++)
            {
                GUILayout.BeginHorizontal();
                for (int col = 0; col < 2; col++)
                {
                    int view = row * 2 + col;
                    if (Button(CtViews[view], view == ctView ? accentStyle : ghostStyle, GUILayout.Height(42f))) { SetCtView(view); }
                }
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// The control name must be unique per field, since the placeholder is hidden by checking
        /// whether this named control has focus; null input is shown as empty and text is capped at
        /// 80 characters.
        /// </summary>
        private string SearchField(string name, string value, string placeholder, params GUILayoutOption[] options)
        {
            GUI.SetNextControlName(name);
            string result = GUILayout.TextField(value ?? "", 80, options);
            Rect rect = GUILayoutUtility.GetLastRect();
            if (string.IsNullOrEmpty(result) && GUI.GetNameOfFocusedControl() != name)
            {
                GUI.Label(new Rect(rect.x + 14f, rect.y, rect.width - 28f, rect.height), placeholder, placeholderStyle);
            }
            return result;
        }

        /// <summary>
        /// The background is a rounded texture with radius 11 and the border is 11 on each side, so
        /// stretching keeps the corners round at any chip width.
        /// </summary>
        private GUIStyle MakeChip(Color fill, Color text)
        {
            return new GUIStyle(skin.label)
            {
                fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, wordWrap = false,
                padding = new RectOffset(10, 10, 3, 3), margin = new RectOffset(0, 6, 3, 3),
                border = new RectOffset(11, 11, 11, 11), fixedHeight = 24f,
                normal = { background = Theme.Rounded(fill, fill, 11, 0f), textColor = text }
            };
        }

        private void Chip(string text, GUIStyle style)
        {
            GUILayout.Label(text, style, GUILayout.ExpandWidth(false));
        }

        /// <summary>
        /// Checks run in order, so a status starting with the error prefix wins over one that also
        /// contains the offline fragment.
        /// </summary>
        private GUIStyle StatusChip(string status)
        {
            if (string.IsNullOrEmpty(status)) { return chipStyle; }
            if (status.StartsWith("Ошибка")) { return chipDangerStyle; }
            if (status.Contains("серв")) { return chipWarnStyle; }
            return chipAccentStyle;
        }

        /// <summary>
        /// Mirrors StatusChip's order and adds the CT prefix case; keep the two in step so label
        /// and colour agree.
        /// </summary>
        private static string ShortStatus(string status)
        {
            if (string.IsNullOrEmpty(status)) { return ""; }
            if (status.StartsWith("Ошибка")) { return "Ошибка"; }
            if (status.Contains("серв")) { return "Оффлайн"; }
            if (status.StartsWith("CT ·")) { return "CT"; }
            return "В сети";
        }

        private int Segmented(int value, string[] labels, float height = 40f)
        {
            Rect track = GUILayoutUtility.GetRect(10f, height, GUILayout.ExpandWidth(true));
            return SegmentedAt(track, value, labels);
        }

        /// <summary>
        /// The track is inset 4 pixels per side, so each cell is (width - 8) / count, e.g. width
        /// 308 with 3 labels gives 100; the pill is drawn at SegmentPill's position only for an
        /// in-range value, and a later clicked cell overrides an earlier one.
        /// </summary>
        private int SegmentedAt(Rect track, int value, string[] labels)
        {
            if (Event.current.type == EventType.Repaint) { segTrackStyle.Draw(track, false, false, false, false); }
            float cell = (track.width - 8f) / labels.Length;
            if (value >= 0 && value < labels.Length)
            {
                float shown = SegmentPill(track, value);
                if (Event.current.type == EventType.Repaint)
                {
                    RoundRect(new Rect(track.x + 4f + shown * cell, track.y + 4f, cell, track.height - 8f), Theme.Accent, 9f);
                }
            }
            int result = value;
            for (int index = 0; index < labels.Length; index++)
            {
                Rect cellRect = new Rect(track.x + 4f + index * cell, track.y + 4f, cell, track.height - 8f);
                if (ButtonAt(cellRect, labels[index], index == value ? segActiveTextStyle : segIdleStyle)) { result = index; }
            }
            return result;
        }

        /// <summary>
        /// The toggled state is returned and also passed to NoteFold with the title.
        /// </summary>
        private bool Foldout(string title, bool open, string meta = null)
        {
            GUIStyle style = new GUIStyle(listRowStyle) { fontStyle = FontStyle.Bold };
            string label = (open ? "▾ " : "▸ ") + title + (string.IsNullOrEmpty(meta) ? "" : "  ·  " + meta);
            if (Button(label, style)) { open = !open; }
            NoteFold(title, open);
            return open;
        }

        private void SectionTitle(string text)
        {
            GUILayout.Label(text.ToUpperInvariant(), sectionStyle);
        }

        /// <summary>
        /// A value measuring at most ShortValue wide shares a row with a fixed-width key column; a
        /// longer one goes on its own wrapped line under the key, whose bottom margin is zeroed to
        /// keep the pair together.
        /// </summary>
        private void KeyValue(string key, string value)
        {
            string shown = string.IsNullOrEmpty(value) ? "—" : value;
            if (bodyStyle.CalcSize(new GUIContent(shown)).x <= ShortValue)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(key, smallStyle, GUILayout.Width(KeyColumn));
                GUILayout.Label(shown, bodyStyle);
                GUILayout.EndHorizontal();
                return;
            }
            GUILayout.Label(key, new GUIStyle(smallStyle) { margin = new RectOffset(smallStyle.margin.left, smallStyle.margin.right, smallStyle.margin.top, 0) });
            GUILayout.Label(shown, new GUIStyle(bodyStyle) { wordWrap = true }, GUILayout.MinWidth(20f));
            GUILayout.Space(4f);
        }

        private static string ReadableName(string file)
        {
            return string.IsNullOrEmpty(file) ? "" : file.Replace('_', ' ');
        }

        private static string ReadablePath(string path)
        {
            return string.IsNullOrEmpty(path) ? "" : path.Replace(@"PlannerVersion\", "версии · ");
        }

        private void EmptyState(string title, string body)
        {
            GUILayout.Space(8f);
            GUILayout.Label(title, h2Style);
            GUILayout.Label(body, subStyle);
            GUILayout.Space(8f);
        }
        /// <summary>
        /// The glyph is the name's first character in upper case, with font size 42% of the height
        /// but at least 10, e.g. 40 pixels gives 16.
        /// </summary>
        private void Avatar(Rect rect, string name)
        {
            GUI.DrawTexture(rect, avatarTexture);
            GUIStyle glyph = new GUIStyle(skin.label)
            {
                alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold,
                fontSize = Mathf.Max(10, (int)(rect.height * 0.42f)), padding = new RectOffset(0, 0, 0, 0)
            };
            glyph.normal.textColor = Color.white;
            GUI.Label(rect, string.IsNullOrEmpty(name) ? "—" : name.Substring(0, 1).ToUpperInvariant(), glyph);
        }

        private static void RoundRect(Rect rect, Color color, float radius)
        {
            // The white texture is tinted by color and drawn with zero border width and the given
            // corner radius.
            GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, radius);
        }

        private void Dot(Rect rect, Color color)
        {
            // GUI.color is restored afterwards so the tint does not carry over to later controls.
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, dotTexture);
            GUI.color = previous;
        }

        private void Divider()
        {
            Rect rect = GUILayoutUtility.GetRect(1f, 9f, GUILayout.ExpandWidth(true));
            GUI.DrawTexture(new Rect(rect.x, rect.y + 4f, rect.width, 1f), lineTexture);
        }
    }
}
