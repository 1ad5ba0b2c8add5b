/*
 * Draws the planner's sidebar, the five-cell bottom bar on mobile, the project passport card, the
 * plan-editing controls and the property editor for the selected plan item, all with Unity's
 * immediate-mode GUI, so everything is rebuilt on every GUI event. Navigation state lives in
 * shared fields (`tab`, `mobilePanel`, `panelScroll`, `selected`) that these methods read and
 * write. Edits to the plan follow one pattern: take `PlanSnapshot()` before the controls, compare
 * it after them, then call `Remember(before)` and `RebuildItems()`. Place mode is entered by
 * setting `placeMode`, `placeItemId` and `rulerEnd` together. `Slider` keeps half-typed numbers in
 * `numericText`, keyed per control.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace OfficePlanner {
public partial class Planner : MonoBehaviour {
    void DrawSidebar() {
        // On mobile the panel spans the full screen width, and `bottomBar` keeps it clear of the
        // tab bar. On desktop it uses the fixed side width and `bottomBar` is 0.
        float width = Mobile ? W : SideWidth;
        float bottomBar = Mobile ? MobileBar : 0f;
        GUI.DrawTexture(new Rect(0, TopBar, width, H - TopBar - StatusBar - bottomBar), panelTexture);
        // Cursor-following light inside the panel.
        CursorGlow(new Rect(0, TopBar, width, H - TopBar - StatusBar - bottomBar));
        // The divider height leaves out `bottomBar`, but that is 0 whenever this line runs, so it
        // matches the panel height.
        if (!Mobile) GUI.DrawTexture(new Rect(width - 1, TopBar, 1, H - TopBar - StatusBar), lineTexture);
        // The content area sits 78 px down and is inset 16 px on each side, so its width is `width
        // - 32`.
        GUILayout.BeginArea(new Rect(16, 78, width - 32, H - TopBar - StatusBar - bottomBar - 20));
        // Stored for tab drawing code that sizes its content; it is the area width minus a further
        // 14 px.
        tabContentWidth = width - 32f - 14f;
        GUI.enabled = true;
        if (!Mobile) { DrawTabStrip(); GUILayout.Space(4); }
        // Tab 3 is handled separately below by `DrawMembers`; every other value goes to
        // `DrawTabContent`.
        int active = SidebarTab();
        GUILayout.BeginHorizontal();
        if (Button(SR.D("", 213), active == 3 ? tabLinkActiveStyle : tabLinkStyle, GUILayout.Width(104)))
            { tab = 3; panelScroll = Vector2.zero; }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Space(4);
        panelScroll = GUILayout.BeginScrollView(panelScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
        if (newerVersion) DrawNewerVersionCard();
        if (active == 3) DrawMembers(); else DrawTabContent(active);
        GUILayout.Space(8);
        GUILayout.EndScrollView();
        GUI.enabled = true;
        GUILayout.EndArea();
    }

    /// <summary>
    /// Splits the bar into five equal cells, for example W = 400 gives 80 px cells, with cell 2 at
    /// x = 160. The first four select `MainTabIds[i]` and open the panel; the fifth closes the
    /// panel.
    /// </summary>
    void DrawMobileBar() {
        if (!Mobile || CurrentProject == null) return;
        Rect bar = new Rect(0, H - StatusBar - MobileBar, W, MobileBar);
        GUI.DrawTexture(bar, panelTexture);
        GUI.DrawTexture(new Rect(0, bar.y, W, 1), lineTexture);
        float cellWidth = W / 5f;
        // The style is rebuilt on each call, and its text colour is overwritten per cell before
        // each label is drawn.
        GUIStyle labelStyle = new GUIStyle(smallStyle) { alignment = TextAnchor.MiddleCenter, wordWrap = false, padding = new RectOffset(0, 0, 0, 0), fontSize = 11 };
        for (int i = 0; i < 5; i++) {
            Rect cell = new Rect(i * cellWidth, bar.y, cellWidth, bar.height);
            // A tab cell counts as current only while the panel is open on its tab; the fifth cell
            // is current while the panel is closed.
            bool current = i < 4 ? mobilePanel && tab == MainTabIds[i] : !mobilePanel;
            // An invisible button takes the input; the visible parts are drawn only on `Repaint`,
            // so layout and input passes don't paint them.
            if (ButtonAt(cell, GUIContent.none, GUIStyle.none)) {
                if (i < 4) { tab = MainTabIds[i]; mobilePanel = true; panelScroll = Vector2.zero; }
                else mobilePanel = false;
            }
            if (Event.current.type == EventType.Repaint) {
                // The highlight is a 56×30 rounded pill, centred horizontally in the cell.
                if (current) RoundRect(new Rect(cell.center.x - 28f, cell.y + 8f, 56f, 30f), Theme.Tint(Theme.Accent, 0.22f), 15f);
                Color color = current ? Theme.Section : Theme.TextMuted;
                DrawIcon(new Rect(cell.center.x - 11f, cell.y + 12f, 22f, 22f), i < 4 ? MobileIcons[i] : SR.D("", 219), color);
                labelStyle.normal.textColor = color;
                GUI.Label(new Rect(cell.x, cell.y + 40f, cell.width, 18f), i < 4 ? MainTabs[i] : SR.D("", 150), labelStyle);
                // The unread badge goes only on the cell whose tab id is 2, offset to the right of
                // its icon.
                if (i < 4 && MainTabIds[i] == 2) UnreadBadge(new Vector2(cell.center.x + 16f, cell.y + 12f), ChatUnread);
            }
        }
    }

    // ---- project passport ----------------------------------------------

    void DrawPlanPanel() {
        // `p` is dereferenced without a null check, so callers must only draw this while a project
        // is current.
        ProjectInfo p = CurrentProject;
        ProjectExtra extra = ExtraOf(p);
        GUILayout.BeginVertical(cardStyle);
        GUILayout.BeginHorizontal();
        // `Or` substitutes the fallback text whenever the field is null or empty.
        Chip(SR.D("", 242) + Or(p.project_number, SR.D("", 96)), chipAccentStyle);
        if (IsEngineer && !string.IsNullOrEmpty(extra.status)) Chip(ShortStatus(extra.status), StatusChip(extra.status));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Label(Or(p.patient_surname, SR.D("", 211)), new GUIStyle(h2Style) { fontSize = 19 });
        GUILayout.Label(Or(extra.localization, SR.D("", 246)) + SR.D("", 148) + SideLabel(p.side).ToLowerInvariant(), subStyle);
        GUILayout.Space(6);
        KeyValue(SR.D("", 101), p.surgeon_surname);
        KeyValue(SR.D("", 206), p.lpu);
        KeyValue(SR.D("", 219), extra.production_stage);
        KeyValue(SR.D("", 119), extra.promised_date);
        // The returned open state is stored in a field so the foldout stays open across GUI
        // passes.
        detailsOpen = Foldout(SR.D("", 205), detailsOpen, null);
        if (detailsOpen) {
            BeginFold(SR.D("", 5));
            KeyValue(SR.D("", 219), extra.project_code);
            KeyValue(SR.D("", 235), Or(extra.birth_date, p.birth_year));
            KeyValue(SR.D("", 226), p.age);
            KeyValue(SR.D("", 73), SexLabel(p.sex));
            KeyValue(SR.D("", 216), p.ct_date);
            if (IsEngineer || IsManager) KeyValue(SR.D("", 81), extra.intake_date);
            if (IsEngineer || IsManager) KeyValue(SR.D("", 47), extra.psi_date);
            KeyValue(SR.D("", 80), p.engineer);
            // Uses the workspace folder when one is set; otherwise it shows a path built from a
            // fixed prefix and the project number.
            if (IsEngineer || IsManager) KeyValue(SR.D("", 100), ReadablePath(workspace != null && !string.IsNullOrEmpty(workspace.folder) ? workspace.folder : (SR.D("", 87) + p.project_number)));
            if (IsEngineer || IsManager) { if (!string.IsNullOrEmpty(extra.comments)) KeyValue(SR.D("", 75), extra.comments); }
            EndFold();
        }
        if (IsEngineer && Button(SR.D("", 169), ghostStyle)) OpenRegistryEditor(p.project_number);
        GUILayout.EndVertical();

        // Managers get a read-only summary of the notes, items and stroke notes, and they return
        // before any editing or undo controls are drawn.
        if (IsManager) {
            GUILayout.Label(SR.D("", 84), h2Style);
            KeyValue(SR.D("", 129), Plan.notes);
            foreach (PlanItem item in Plan.items) GUILayout.Label(TypeLabel(item.type) + SR.D("", 39) + item.label, bodyStyle);
            foreach (PaintStroke s in Strokes) GUILayout.Label(s.note, bodyStyle);
            return;
        }
        GUILayout.BeginVertical(cardStyle);
        DrawPaintPanel();
        GUILayout.EndVertical();
        DrawMeasurePanel();
        GUILayout.BeginVertical(cardStyle);
        GUILayout.Label(SR.D("", 126), h2Style);
        GUILayout.Label(SR.D("", 15), smallStyle);
        // The snapshot is taken before the text area. `Remember` then receives it without the
        // before/after comparison used by the other editors.
        string notesBefore = PlanSnapshot();
        // Notes are capped at 20000 characters.
        Plan.notes = GUILayout.TextArea(Plan.notes, 20000, GUILayout.MinHeight(96), GUILayout.MinWidth(20));
        Remember(notesBefore);
        GUILayout.EndVertical();
        DrawPlanObjects();
        GUILayout.BeginHorizontal();
        bool wasEnabled = GUI.enabled;
        // Each button is enabled only when its stack has entries: `Undo(false)` draws on `undo`
        // and `Undo(true)` on `redo`.
        GUI.enabled = wasEnabled && undo.Count > 0;
        if (Button(SR.D("", 217), ghostStyle)) Undo(false);
        GUI.enabled = wasEnabled && redo.Count > 0;
        if (Button(SR.D("", 148), ghostStyle)) Undo(true);
        GUI.enabled = wasEnabled;
        GUILayout.EndHorizontal();
        if (Button(SR.D("", 131), ghostStyle)) Run(Snapshot());
        if (IsEngineer && Button(SR.D("", MaxStrokePoints), ghostStyle)) Run(ChoosePreview());
    }

    void DrawPlanObjects() {
        // Excludes three item types and the item that `Plan.ct` uses as its plane. The null check
        // on `Plan.ct` lets every item pass when there is no CT.
        List<PlanItem> items = Plan.items.FindAll(item => item.type != SR.D("", 227) && item.type != SR.D("", 98) && item.type != SR.D("", 61) && (Plan.ct == null || item.id != Plan.ct.planeId));
        if (items.Count == 0) return;
        // The count of listed items is shown in the foldout header.
        objectsOpen = Foldout(SR.D("", 228), objectsOpen, items.Count.ToString());
        if (!objectsOpen) return;
        GUILayout.BeginVertical(insetStyle);
        string before = PlanSnapshot();
        foreach (PlanItem item in items) item.visible = GUILayout.Toggle(item.visible, item.label);
        // A single comparison after all the toggles means several toggles changed in one pass
        // become one remembered state.
        if (before != PlanSnapshot()) { Remember(before); RebuildItems(); }
        GUILayout.EndVertical();
    }

    // ---- helpers ----------------------------------------------------------

    void EmptyCard(string title, string body) {
        GUILayout.BeginVertical(cardStyle);
        EmptyState(title, body);
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Each mapper returns one label for either of two accepted values, a second label for another
    /// pair, and a default label for anything else, including null.
    /// </summary>
    static string SideLabel(string value) { return value == SR.D("", 167) || value == SR.D("", 11) ? SR.D("", 32) : ((value == SR.D("", 111) || value == SR.D("", 14)) ? SR.D("", 25) : SR.D("", 69)); }
    static string SexLabel(string value) { return value == SR.D("", 40) || value == SR.D("", 243) ? SR.D("", 249) : ((value == SR.D("", 216) || value == SR.D("", 217)) ? SR.D("", 52) : SR.D("", 25)); }
    static string Or(string value, string fallback) { return string.IsNullOrEmpty(value) ? fallback : value; }

    /// <summary>
    /// Returns an empty string when there is no project. Engineer-only segments collapse to "" for
    /// other roles, and every missing field shows its fallback text.
    /// </summary>
    string ProjectSummary(ProjectInfo project) {
        if (project == null) return "";
        ProjectExtra extra = ExtraOf(project);
        string identity = SR.D("", 243) + Or(project.patient_surname, SR.D("", 91)) + SR.D("", 38) + SideLabel(project.side) + SR.D("", 185) + Or(extra.localization, SR.D("", 241));
        string surgeon = SR.D("", 134) + Or(project.surgeon_surname, SR.D("", MaxStrokes)) + SR.D("", 63) + Or(project.lpu, SR.D("", 167));
        string production = (IsEngineer ? SR.D("", 182) + Or(extra.intake_date, SR.D("", 127)) + SR.D("", 117) : "") + SR.D("", 109) + Or(extra.project_code, SR.D("", 230)) + SR.D("", 191) + Or(extra.production_stage, SR.D("", 2));
        string patient = SR.D("", 226) + Or(extra.birth_date, Or(project.birth_year, SR.D("", 74))) + SR.D("", 60) + Or(project.age, SR.D("", 246)) + SR.D("", 69) + SexLabel(project.sex);
        string ct = SR.D("", 215) + Or(project.ct_date, SR.D("", 218)) + SR.D("", 203) + Or(project.engineer, SR.D("", 13));
        string deadline = (IsEngineer ? SR.D("", 22) + Or(extra.psi_date, SR.D("", 48)) + SR.D("", 61) : "") + SR.D("", 100) + Or(extra.promised_date, SR.D("", 114)) + (IsEngineer && !string.IsNullOrEmpty(extra.status) ? SR.D("", 207) + extra.status : "");
        string comments = IsEngineer && !string.IsNullOrEmpty(extra.comments) ? SR.D("", 60) + extra.comments : "";
        return identity + SR.D("", 78) + surgeon + SR.D("", 46) + production + SR.D("", 139) + patient + SR.D("", 179) + ct + SR.D("", 180) + deadline + comments;
    }

    void DrawItemProperties() {
        // `-1`, or any index that is stale after a removal, draws nothing.
        if (selected < 0 || selected >= Plan.items.Count) return;
        PlanItem item = Plan.items[selected];
        string before = PlanSnapshot();
        // Slider bounds form a cube of half-size `extent` around `center`, enlarged to cover the
        // CT volume. For example, center (0,0,0) with extent 50 gives -50..50; a CT centred at z =
        // 80 with diameter 100 raises high.z to 130.
        Vector3 low = center - Vector3.one * extent;
        Vector3 high = center + Vector3.one * extent;
        if (ctVolume != null) {
            Vector3 ctCenter = CtPatientToWorld.MultiplyPoint3x4(ctVolume.Center);
            Vector3 half = Vector3.one * ctVolume.Diameter * 0.5f;
            low = Vector3.Min(low, ctCenter - half);
            high = Vector3.Max(high, ctCenter + half);
        }
        // This item type gets only the place button and a hint, then returns before the general
        // controls.
        if (item.type == SR.D("", 219)) {
            if (Button(placeMode ? SR.D("", 67) : SR.D("", 146), accentStyle)) {
                // `rulerEnd = false` means a pick sets the item's position rather than a ruler
                // end, and `pickFrame` is reset to -1. On mobile the panel closes when place mode
                // starts.
                placeMode = true; placeItemId = item.id; rulerEnd = false; pickFrame = -1;
                if (Mobile) mobilePanel = false;
            }
            GUILayout.Label(SR.D("", 109), smallStyle);
            if (before != PlanSnapshot()) { Remember(before); RebuildItems(); }
            return;
        }
        GUILayout.Label(TypeLabel(item.type).ToUpperInvariant(), sectionStyle);
        // Labels are capped at 2000 characters.
        item.label = GUILayout.TextField(item.label, 2000, GUILayout.MinWidth(20));
        item.visible = GUILayout.Toggle(item.visible, SR.D("", 104));
        if (item.type != SR.D("", 100)) item.ctContour = GUILayout.Toggle(item.ctContour, SR.D("", 184));
        if (item.type != SR.D("", 142)) CtColorControls(item);
        if (Button(placeMode ? SR.D("", 172) : SR.D("", 208), accentStyle)) {
            placeMode = true; placeItemId = item.id; rulerEnd = false; pickFrame = -1;
            if (Mobile) mobilePanel = false;
        }
        item.position.x = Slider(SR.D("", 58), item.position.x, low.x, high.x);
        item.position.y = Slider(SR.D("", 104), item.position.y, low.y, high.y);
        item.position.z = Slider(SR.D("", 241), item.position.z, low.z, high.z);
        if (item.type == SR.D("", 245)) {
            // Each item type gets its own fixed ranges, for example diameter 10–100 here and 1–20
            // for the next type.
            item.diameter = Slider(SR.D("", 144), item.diameter, 10f, 100f);
            item.useFrame = GUILayout.Toggle(item.useFrame, SR.D("", 220));
            if (item.useFrame) {
                item.inclination = Slider(SR.D("", 61), item.inclination, 0f, 90f);
                item.anteversion = Slider(SR.D("", 180), item.anteversion, -90f, 90f);
                GUILayout.Label(Plan.frame.defined ? SR.D("", 129) : SR.D("", 29), smallStyle);
                GUILayout.Label(SR.D("", 91), smallStyle);
            }
        }
        if (item.type == SR.D("", 173)) {
            item.diameter = Slider(SR.D("", 219), item.diameter, 1f, 20f);
            item.length = Slider(SR.D("", 87), item.length, 5f, 150f);
        }
        if (item.type == SR.D("", 60)) {
            item.thickness = Slider(SR.D("", 219), item.thickness, 0.1f, 50f);
            GUILayout.Label(SR.D("", 54), sectionStyle);
            // When the chosen mode changes, every item whose type matches the compared value has
            // `cutMode` reset to 0 first. Only then does this item take the new choice.
            int cut = GUILayout.SelectionGrid(item.cutMode, new[] { SR.D("", 231), SR.D("", 68), SR.D("", 39) }, 3);
            if (cut != item.cutMode) {
                foreach (PlanItem other in Plan.items)
                    if (other.type == SR.D("", 64)) other.cutMode = 0;
                item.cutMode = cut;
            }
            GUILayout.Label(SR.D("", 92), smallStyle);
        }
        // Rotation sliders are skipped for four types, and for one further type only while
        // `useFrame` is on.
        if (item.type != SR.D("", 13) && item.type != SR.D("", 78) && item.type != SR.D("", 8) && item.type != SR.D("", 184) && (item.type != SR.D("", 249) || !item.useFrame)) {
            item.rotation.x = Slider(SR.D("", 138), item.rotation.x, -180f, 180f);
            item.rotation.y = Slider(SR.D("", 221), item.rotation.y, -180f, 180f);
            item.rotation.z = Slider(SR.D("", 116), item.rotation.z, -180f, 180f);
        }
        if (item.type == SR.D("", 35)) {
            if (Button(SR.D("", 61))) {
                // `rulerEnd = true` makes the next pick set the end point instead of the start.
                placeMode = true; placeItemId = item.id; rulerEnd = true;
                if (Mobile) mobilePanel = false;
            }
            item.end.x = Slider(SR.D("", 61), item.end.x, low.x, high.x);
            item.end.y = Slider(SR.D("", 106), item.end.y, low.y, high.y);
            item.end.z = Slider(SR.D("", 246), item.end.z, low.z, high.z);
            // Shows the straight-line distance between `position` and `end`, formatted with the
            // given format string.
            GUILayout.Label(Vector3.Distance(item.position, item.end).ToString(SR.D("", 213)) + SR.D("", 114), titleStyle);
        }
        // One comparison covers every edit made above in this pass.
        if (before != PlanSnapshot()) { Remember(before); RebuildItems(); }
        GUILayout.Space(10f);
        if (Button(SR.D("", 125))) { tab = 2; mobilePanel = true; }
        // The item that `Plan.ct` uses as its plane offers no remove button. On removal the
        // selection is cleared, because `selected` would otherwise point at a shifted item.
        if ((Plan.ct == null || item.id != Plan.ct.planeId) && Button(SR.D("", 64), ghostStyle)) {
            string removeBefore = PlanSnapshot();
            Plan.items.RemoveAt(selected);
            selected = -1;
            Remember(removeBefore);
            RebuildItems();
        }
    }

    // Slider with a live value field; the field can also type an exact value.
    float Slider(string label, float value, float min, float max) {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, smallStyle);
        GUILayout.FlexibleSpace();
        // Items and tabs are rebuilt on every pass, so the persisted text must be
        // keyed by what the control edits — index alone would carry one item's
        // half-typed value into the slider of another.
        string field = SR.D("", 95) + tab + SR.D("", 17) + selected + SR.D("", 122) + (numericIndex++);
        // The canonical text for the current value, formatted with the invariant culture.
        string shown = value.ToString(SR.D("", 110), CultureInfo.InvariantCulture);
        // The field's text is refreshed from the value unless this field has focus and already
        // holds text, so typing in progress isn't overwritten.
        if (GUI.GetNameOfFocusedControl() != field || !numericText.ContainsKey(field))
            numericText[field] = shown;
        GUI.SetNextControlName(field);
        string text = GUILayout.TextField(numericText[field], GUILayout.Width(74));
        numericText[field] = text;
        // A typed value is applied only when it differs from the formatted value. A comma is
        // accepted as the decimal point, NaN and infinity are rejected, and the result is clamped:
        // "12,5" in 10–100 gives 12.5, and "500" gives 100.
        if (text != shown && float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float typed) && !float.IsNaN(typed) && !float.IsInfinity(typed))
            value = Mathf.Clamp(typed, min, max);
        GUILayout.EndHorizontal();
        // The slider range is widened to include the current value, so a value outside min..max,
        // for example 120 against a max of 100, is not snapped by the slider itself.
        float result = GUILayout.HorizontalSlider(value, Mathf.Min(min, value), Mathf.Max(max, value));
        // Dragging moves the value, so the remembered text follows on the next field draw.
        if (result != value) numericText[field] = result.ToString(SR.D("", 51), CultureInfo.InvariantCulture);
        return result;
    }
}
}
