/*
 * Draws the team panel and the modal picker for adding people, and manages the sidebar's tab
 * layout. In that layout each tab is docked in the strip or floats in its own window, and the
 * result persists as JSON in PlayerPrefs. DrawTabStrip records each docked tab's rectangle in
 * tabCells, and TabStripInput hit-tests those rectangles to select a tab on a click or to hand a
 * drag to DropTab. DropTab then calls MoveTab or FloatTab. DrawFloatingTabs opens a GUI.Window per
 * floating tab, and FloatingWindow draws inside it and can dock the tab back. Every layout change
 * goes through the Tabs accessor and ends in SaveTabLayout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        void DrawMembers()
        {
            GUILayout.BeginHorizontal();
            SectionTitle(SR.D("", 166));
            GUILayout.FlexibleSpace();
            TeamMember owner = null;
            Chip($"{team.Length}", chipStyle);
            GUILayout.EndHorizontal();
            GUILayout.Label(SR.D("", 17), smallStyle);
            GUILayout.Space(4);
            // If several members have the owner flag, the last one found is used.
            foreach (var member in team)
                if (member.owner) owner = member;
            foreach (var member in team)
            {
                GUILayout.BeginHorizontal(insetStyle);
                var avatar = GUILayoutUtility.GetRect(38f, 38f, GUILayout.Width(38f));
                Avatar(avatar, PersonName(member.full_name, member.username));
                GUILayout.Space(8);
                GUILayout.BeginVertical();
                // The current user's row gets an extra marker from SR.D after the name.
                GUILayout.Label(PersonName(member.full_name, member.username) + (User != null && member.id == User.id ? SR.D("", 181) : ""), new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold });
                GUILayout.Label(SR.D("", 74) + member.username + (member.role == SR.D("", 191) && !string.IsNullOrEmpty(member.lpu) ? SR.D("", 117) + member.lpu : ""), new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip });
                GUILayout.BeginHorizontal();
                Chip(Role(member.role), member.role == SR.D("", 88) ? chipAccentStyle : chipStyle);
                if (member.owner) Chip(SR.D("", 43), chipAccentStyle);
                if (member.auto) Chip(SR.D("", 58), chipStyle);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                // Removing is offered only to the initiator, and never for the owner or for
                // members added automatically.
                if (IsInitiator && !member.owner && !member.auto && Button(SR.D("", 117), dangerStyle, GUILayout.Width(84)))
                {
                    // The id and name are copied into locals because the delegate runs later, when
                    // the user accepts the confirmation.
                    var id = member.id;
                    var person = PersonName(member.full_name, member.username);
                    Confirm(SR.D("", 117) + person + SR.D("", 64), delegate { Run(RemoveMember(id)); });
                }
                GUILayout.EndHorizontal();
            }
            if (IsEngineer)
            {
                GUILayout.Space(6);
                if (IsInitiator)
                {
                    if (IconButton(SR.D("", 249), SR.D("", 95), accentStyle, GUILayout.Height(48)))
                        OpenTeamPicker();
                }
                else
                    GUILayout.Label(SR.D("", 54) + (owner == null ? SR.D("", 24) : SR.D("", 53) + PersonName(owner.full_name, owner.username) + SR.D("", 59)), smallStyle);
            }
            GUILayout.Space(10f);
            if (Button(SR.D("", 203), textButtonStyle))
                ConfirmDiscard(delegate { Run(Logout()); });
        }

        void OpenTeamPicker()
        {
            teamPickerOpen = true;
            // Earlier picks and the search are reset on every open. Run ignores LoadDirectory
            // while another command is busy, and the old directory stays.
            teamPicked.Clear();
            teamSearch = "";
            engineerScroll = surgeonScroll = Vector2.zero;
            Run(LoadDirectory());
        }

        bool InTeam(string id)
        {
            foreach (var member in team) if (member.id == id) return true;
            return false;
        }

        bool Matches(DirectoryUser person)
        {
            // An empty or all-space search matches everyone.
            if (string.IsNullOrEmpty(teamSearch) || teamSearch.Trim().Length == 0) return true;
            // Every space-separated word must occur somewhere in the lowercased name, username and
            // lpu. For example, "an ko" matches only if both "an" and "ko" appear. Only spaces
            // split words, not tabs.
            var haystack = (person.full_name + SR.D("", 153) + person.username + SR.D("", 229) + person.lpu).ToLowerInvariant();
            foreach (var word in teamSearch.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                if (!haystack.Contains(word)) return false;
            return true;
        }

        void DrawTeamPicker()
        {
            if (!teamPickerOpen) return;
            var ev = Event.current;
            // Escape closes the picker and consumes the key so nothing behind it reacts.
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape) { teamPickerOpen = false; ev.Use(); return; }
            GUI.DrawTexture(new Rect(0, 0, W, H), SolidOverlay());
            // The card is at most 880×660 and shrinks to leave 12 pixels of margin on each side of
            // a smaller window.
            var pw = Mathf.Min(880f, W - 24);
            var ph = Mathf.Min(660f, H - 24);
            GUILayout.BeginArea(new Rect((W - pw) / 2, (H - ph) / 2, pw, ph), cardStyle);
            GUILayout.Label(SR.D("", 7), new GUIStyle(titleStyle) { fontSize = 22 });
            GUILayout.Label(SR.D("", 86), smallStyle);
            GUILayout.Space(6);
            teamSearch = SearchField(SR.D("", 254), teamSearch, SR.D("", 86), GUILayout.Height(42));
            GUILayout.Space(8);
            var engineers = new List<DirectoryUser>();
            var surgeons = new List<DirectoryUser>();
            foreach (var person in directory)
            {
                // The signed-in user is never listed.
                if (User != null && person.id == User.id) continue;
                if (!Matches(person)) continue;
                (person.role == SR.D("", 96) ? surgeons : engineers).Add(person);
            }
            // The column height leaves 250 pixels for the title, search and buttons. At ph = 660
            // that is 410.
            var colH = ph - 250;
            if (Mobile)
            {
                engineerScroll = GUILayout.BeginScrollView(engineerScroll, GUILayout.Height(colH));
                PeopleColumn(SR.D("", 69), engineers);
                GUILayout.Space(8);
                PeopleColumn(SR.D("", 210), surgeons);
                GUILayout.EndScrollView();
            }
            else
            {
                GUILayout.BeginHorizontal();
                // Each desktop column gets half of the width left after 60 pixels of spacing. At
                // pw = 880 that is 410.
                GUILayout.BeginVertical(GUILayout.Width((pw - 60f) / 2));
                engineerScroll = GUILayout.BeginScrollView(engineerScroll, GUILayout.Height(colH));
                PeopleColumn(SR.D("", 198), engineers);
                GUILayout.EndScrollView();
                GUILayout.EndVertical();
                GUILayout.Space(16f);
                GUILayout.BeginVertical(GUILayout.Width((pw - 60f) / 2));
                surgeonScroll = GUILayout.BeginScrollView(surgeonScroll, GUILayout.Height(colH));
                PeopleColumn(SR.D("", 74), surgeons);
                GUILayout.EndScrollView();
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
            }
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            if (Button(SR.D("", 55), ghostStyle, GUILayout.Height(46))) teamPickerOpen = false;
            var wasEnabled = GUI.enabled;
            // Adding is disabled with nothing picked or while a command runs, because Run would
            // drop the call.
            GUI.enabled = wasEnabled && teamPicked.Count > 0 && !Busy;
            if (IconButton(SR.D("", 41), teamPicked.Count > 0 ? SR.D("", 190) + teamPicked.Count + SR.D("", 59) : SR.D("", 19), accentStyle, GUILayout.Height(46)))
            {
                // The ids are copied because AddMembers iterates over several frames, and
                // OpenTeamPicker clears teamPicked in place.
                var ids = new List<string>(teamPicked);
                teamPickerOpen = false;
                Run(AddMembers(ids));
            }
            GUI.enabled = wasEnabled;
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        void PeopleColumn(string title, List<DirectoryUser> people)
        {
            GUILayout.BeginHorizontal();
            SectionTitle(title);
            GUILayout.FlexibleSpace();
            Chip($"{people.Count}", chipStyle);
            GUILayout.EndHorizontal();
            // The empty text differs between an empty directory and a search that filtered
            // everyone out.
            if (people.Count == 0) { GUILayout.Label(directory.Length == 0 ? SR.D("", 81) : SR.D("", 97), smallStyle); return; }
            foreach (var person in people)
            {
                var added = InTeam(person.id);
                var picked = teamPicked.Contains(person.id);
                var name = PersonName(person.full_name, person.username);
                var sub = SR.D("", 104) + person.username + (person.role == SR.D("", 102) && !string.IsNullOrEmpty(person.lpu) ? SR.D("", 115) + person.lpu : "");
                var r = GUILayoutUtility.GetRect(10f, 62, GUILayout.ExpandWidth(true));
                var wasEnabled = GUI.enabled;
                // People already in the team are drawn disabled and cannot be picked.
                GUI.enabled = wasEnabled && !added;
                if (ButtonAt(r, GUIContent.none, picked ? listRowActiveStyle : listRowStyle))
                {
                    if (picked) teamPicked.Remove(person.id); else teamPicked.Add(person.id);
                }
                GUI.enabled = wasEnabled;
                var box = new Rect(r.x + 12, r.y + 20, 22f, 22f);
                // The box is filled with the accent for picked or existing members and a check
                // icon is drawn on it. Otherwise a slightly smaller field-colored rect is drawn
                // inside it.
                RoundRect(box, picked || added ? Theme.Accent : Theme.Field, 6);
                if (picked || added) DrawIcon(new Rect(box.x + 3, box.y + 3, 16f, 16f), SR.D("", 179), Color.white);
                else RoundRect(new Rect(box.x + 1.5f, box.y + 1.5f, box.width - 3, box.height - 3), Theme.Field, 5);
                GUI.Label(new Rect(r.x + 46, r.y + 6, r.width - 56, 28), name, new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Clip, alignment = TextAnchor.MiddleLeft });
                GUI.Label(new Rect(r.x + 46, r.y + 34f, r.width - 56, 22f), added ? sub + SR.D("", 116) : sub, new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip, alignment = TextAnchor.MiddleLeft });
            }
        }
        // -------------------------------------------------------------------
        // Tab layout: which tab is docked in the sidebar and which float over the
        // content in their own detachable windows, in an order that saves through
        // PlayerPrefs. A tab can be flung off into a window and docked back, and the
        // whole arrangement survives a restart.
        // -------------------------------------------------------------------
        TabLayout Tabs { get { if (tabLayout == null) LoadTabLayout(); return tabLayout; } }

        void LoadTabLayout()
        {
            // The default order is a clone, so later reordering never changes MainTabIds.
            // Self-test runs always keep the default.
            tabLayout = new TabLayout { order = (int[])MainTabIds.Clone() };
            if (selfTesting) return;
            try
            {
                var saved = JsonUtility.FromJson<TabLayout>(PlayerPrefs.GetString(SR.D("", 255), ""));
                if (saved == null) return;
                var order = new List<int>();
                // The saved order is cleaned. Unknown ids and repeats are dropped, then any
                // missing ids are added in default order. With MainTabIds of 0, 1, 2, 5, a saved
                // [2, 0, 2, 9] becomes [2, 0, 1, 5].
                foreach (var id in saved.order ?? new int[0])
                    if (Array.IndexOf(MainTabIds, id) >= 0 && !order.Contains(id)) order.Add(id);
                foreach (var id in MainTabIds)
                    if (!order.Contains(id)) order.Add(id);
                var floating = new List<FloatingTab>();
                foreach (var f in saved.floating ?? new FloatingTab[0])
                    if (f != null && Array.IndexOf(MainTabIds, f.id) >= 0 && !floating.Exists(x => x.id == f.id)) floating.Add(f);
                tabLayout = new TabLayout { order = order.ToArray(), floating = floating.ToArray(), spanMonitors = saved.spanMonitors };
            }
            catch { }
        }

        void SaveTabLayout()
        {
            // The dirty flag is cleared even when self-testing skips the write.
            tabLayoutDirty = false;
            if (selfTesting) return;
            try { PlayerPrefs.SetString(SR.D("", 196), JsonUtility.ToJson(Tabs)); PlayerPrefs.Save(); } catch { }
        }

        static string TabName(int id)
        {
            var at = Array.IndexOf(MainTabIds, id);
            // Ids outside MainTabIds get a fallback title from SR.D.
            return at < 0 ? SR.D("", 179) : MainTabs[at];
        }

        FloatingTab Floating(int id)
        { return Array.Find(Tabs.floating, f => f.id == id); }

        bool IsFloating(int id)
        { return !Mobile && Floating(id) != null; }

        // Shown only with a project open and no registry, overlay or confirmation in the way.
        bool FloatingShown
        {
            get
            {
                // Floating windows are hidden whenever a popup, the registry view or a
                // confirmation could overlap them.
                return !Mobile && CurrentProject != null && !registryOpen && Tabs.floating.Length > 0
                       && !OverlayOpen && confirmAction == null;
            }
        }

        List<int> DockedTabs()
        {
            var docked = new List<int>();
            foreach (var id in Tabs.order) if (!IsFloating(id)) docked.Add(id);
            return docked;
        }

        // The docked tab to show in the panel; falls back when the current one floats out.
        int SidebarTab()
        {
            // If every tab floats, the sidebar falls back to id 3.
            if (!IsFloating(tab)) return tab;
            var docked = DockedTabs();
            return docked.Count > 0 ? docked[0] : 3;
        }

        void DrawTabContent(int id)
        {
            switch (id)
            {
                case 0: DrawPlanPanel(); break;
                case 1: DrawModelsPanel(); break;
                case 2: DrawDiscussion(); break;
                case 5: DrawCtPanel(); break;
            }
        }

        // The row of docked-tab buttons, ordered and with the floating ones left out.
        void DrawTabStrip()
        {
            var docked = DockedTabs();
            // The rectangle is reserved on every event so GUILayout sees the same layout in each
            // pass. The Layout pass then returns, because the rectangle is not final yet.
            var strip = GUILayoutUtility.GetRect(10f, 44f, GUILayout.ExpandWidth(true));
            tabStripRect = ToTop(strip);
            if (Event.current.type == EventType.Layout) return;
            // tabCells is rebuilt on every non-layout event and stored through ToTop so
            // TabStripInput can compare it with the raw mouse position.
            tabCells.Clear();
            if (docked.Count == 0)
            {
                GUI.Label(strip, SR.D("", 62), new GUIStyle(smallStyle) { wordWrap = true, alignment = TextAnchor.MiddleCenter });
                return;
            }
            if (Event.current.type == EventType.Repaint) segTrackStyle.Draw(strip, false, false, false, false);
            // The cells share the strip minus 4 pixels of inset on each side. A 360-pixel strip
            // with 4 docked tabs gives cells (360 − 8) / 4 = 88 wide.
            var cell = (strip.width - 8) / docked.Count;
            var shown = SidebarTab();
            var mouse = Event.current.mousePosition;
            for (var i = 0; i < docked.Count; i++)
            {
                var id = docked[i];
                var r = new Rect(strip.x + 4 + i * cell, strip.y + 4, cell, strip.height - 8);
                tabCells[id] = ToTop(r);
                NoteTip(r, TabName(id));
                if (Event.current.type != EventType.Repaint) continue;
                var active = id == shown;
                // The tab being dragged keeps a lighter accent so the user can see which one is
                // held.
                var held = tabDragging && tabPress == id;
                if (active)
                {
                    RoundRect(r, held ? Theme.Tint(Theme.Accent, 0.45f) : Theme.Accent, 9);
                }
                else if (r.Contains(mouse) && !tabDragging)
                {
                    RoundRect(r, Theme.GhostHover, 9);
                }
                (active ? segActiveTextStyle : segIdleStyle).Draw(r, new GUIContent(TabName(id)), false, false, false, false);
                if (id == 2) UnreadBadge(new Vector2(r.xMax - 14f, r.y + 8), ChatUnread);
            }
        }

        // Press-and-drag a tab to reorder it or fling it out into its own window. A plain
        // click below the drag threshold still selects the tab, so the strip behaves as a
        // normal segmented control to anyone who never drags.
        void TabStripInput()
        {
            // Dragging tabs is off on mobile, without a project, and whenever an overlay,
            // confirmation or popup is up.
            if (Mobile || CurrentProject == null || registryOpen || OverlayOpen || confirmAction != null || popupKind != PopupKind.None) return;
            var ev = Event.current;
            var point = ev.mousePosition;
            if (ev.type == EventType.MouseDown && ev.button == 0)
            {
                foreach (var kv in tabCells)
                {
                    if (!kv.Value.Contains(point)) continue;
                    // The press is consumed so other controls under the strip do not react too.
                    // The tab is not switched until mouse up.
                    tabPress = kv.Key; tabPressAt = point; tabDragging = false; ev.Use(); return;
                }
            }
            // A tabPress of -1 means no tab is held, so drags and releases elsewhere pass through.
            if (tabPress < 0) return;
            if (ev.type == EventType.MouseDrag)
            {
                // Movement of more than 6 pixels turns the press into a drag. Anything less still
                // counts as a click on release.
                if (!tabDragging && (point - tabPressAt).magnitude > 6f) tabDragging = true;
                ev.Use();
            }
            else if (ev.type == EventType.MouseUp)
            {
                var pressed = tabPress;
                tabPress = -1;
                if (!tabDragging) { tab = pressed; panelScroll = Vector2.zero; }
                else DropTab(pressed, point);
                tabDragging = false;
                ev.Use();
            }
        }

        void DropTab(int id, Vector2 point)
        {
            // The drop zone is the strip widened by 8 pixels on each side and by 18 above and
            // below, so a slightly missed drop still reorders.
            var dropZone = new Rect(tabStripRect.x - 8, tabStripRect.y - 18f, tabStripRect.width + 16f, tabStripRect.height + 36f);
            if (dropZone.Contains(point))
            { MoveTab(id, point.x); Message = SR.D("", 8) + TabName(id) + SR.D("", 219); }
            else if (point.x > 364f)
            {
                // The new window is at most 400 wide and fits between the bars. It is placed so
                // the cursor sits 30% in from its left edge and 20 pixels below its top.
                var width = Mathf.Min(400f, W - 40f);
                var height = Mathf.Min(640f, H - TopBar - StatusBar - 24f);
                FloatTab(id, new Rect(point.x - width * 0.3f, point.y - 20, width, height));
                Message = SR.D("", 29) + TabName(id) + SR.D("", 137);
            }
        }

        // Move a tab within the dock row, or back from floating by dropping it on the row.
        void MoveTab(int id, float x)
        {
            var docked = DockedTabs();
            docked.Remove(id);
            var at = 0;
            foreach (var other in docked)
                if (tabCells.TryGetValue(other, out var c) && c.center.x < x) at++;
            docked.Insert(Mathf.Clamp(at, 0, docked.Count), id);
            var order = new List<int>(docked);
            // Floating tabs keep their relative order after the docked ones.
            foreach (var tabId in Tabs.order)
                if (!order.Contains(tabId)) order.Add(tabId);
            Tabs.order = order.ToArray();
            // Dropping a floating tab onto the strip also docks it, because its floating entry is
            // removed here.
            Tabs.floating = Array.FindAll(Tabs.floating, f => f.id != id);
            SaveTabLayout();
        }

        void FloatTab(int id, Rect rect)
        {
            // Any earlier entry for the same id is replaced, so a tab never has two windows.
            var list = new List<FloatingTab>(Array.FindAll(Tabs.floating, f => f.id != id));
            rect = ClampFloating(rect);
            list.Add(new FloatingTab { id = id, x = rect.x, y = rect.y, w = rect.width, h = rect.height });
            Tabs.floating = list.ToArray();
            // The tab is already in the floating list at this point, so SidebarTab returns another
            // docked tab when the shown tab floats away.
            if (tab == id) tab = SidebarTab();
            SaveTabLayout();
        }

        void DockTab(int id)
        {
            Tabs.floating = Array.FindAll(Tabs.floating, f => f.id != id);
            tab = id;
            panelScroll = Vector2.zero;
            SaveTabLayout();
            Message = SR.D("", 241) + TabName(id) + SR.D("", 2);
        }

        void ResetTabLayout()
        {
            var span = Tabs.spanMonitors;
            // Everything goes back to the default order with nothing floating. The monitor-span
            // setting is kept.
            tabLayout = new TabLayout { order = (int[])MainTabIds.Clone(), spanMonitors = span };
            SaveTabLayout();
            Message = SR.D("", 73);
        }

        Rect ClampFloating(Rect r)
        {
            // Windows are at least 300×260 and at most the screen size less the bars. The max with
            // 300 or 260 keeps the range valid on very small screens.
            r.width = Mathf.Clamp(r.width, 300, Mathf.Max(300, W - 16f));
            r.height = Mathf.Clamp(r.height, 260, Mathf.Max(260, H - TopBar - StatusBar));
            // At least 120 pixels of the window stay on screen horizontally. With W = 1280, x
            // stays between 120 − width and 1160.
            r.x = Mathf.Clamp(r.x, -r.width + 120, W - 120);
            // The top stays below the top bar and at least 48 pixels above the status bar, so the
            // drag bar can always be reached.
            r.y = Mathf.Clamp(r.y, TopBar, H - StatusBar - 48);
            return r;
        }

        bool OverFloatingTab(Vector2 point)
        {
            // Hidden floats never count as hits.
            if (!FloatingShown) return false;
            foreach (var f in Tabs.floating) if (new Rect(f.x, f.y, f.w, f.h).Contains(point)) return true;
            return false;
        }

        // GUI.Window gives each floating tab its own detachable window: drag the bar to
        // move it, and grab the corner dot to resize. Every float clamps back into the screen.
        void DrawFloatingTabs()
        {
            if (!FloatingShown) return;
            var ev = Event.current;
            foreach (var f in Tabs.floating)
            {
                var current = new Rect(f.x, f.y, f.w, f.h);
                // Each window id is FloatWindowBase plus the tab id, which FloatingWindow
                // subtracts to find its tab.
                var rect = GUI.Window(FloatWindowBase + f.id, current, FloatingWindow, "");
                rect = ClampFloating(rect);
                // GUI.Window only moves the window, so only x and y are taken from its result. The
                // size changes through the grip below.
                if (rect != current) { f.x = rect.x; f.y = rect.y; tabLayoutDirty = true; }
                var grip = new Rect(rect.xMax - 22f, rect.yMax - 22f, 20, 20);
                if (ev.type == EventType.Repaint)
                {
                    var was = GUI.color;
                    GUI.color = Theme.TextDim;
                    GUI.DrawTexture(new Rect(grip.x + 8, grip.y + 8, 8, 8), dotTexture, ScaleMode.StretchToFill);
                    GUI.color = was;
                }
                // The grip's press and drag are checked after GUI.Window, in screen coordinates.
                // The size is measured from the rectangle at the moment of the press plus the
                // total mouse travel since then.
                if (ev.type == EventType.MouseDown && ev.button == 0 && grip.Contains(ev.mousePosition))
                {
                    floatResize = f.id; floatResizeStart = ev.mousePosition; floatResizeRect = rect; ev.Use();
                }
                if (floatResize == f.id && ev.type == EventType.MouseDrag)
                {
                    var grown = ClampFloating(new Rect(floatResizeRect.x, floatResizeRect.y, floatResizeRect.width + ev.mousePosition.x - floatResizeStart.x, floatResizeRect.height + ev.mousePosition.y - floatResizeStart.y));
                    f.w = grown.width; f.h = grown.height; tabLayoutDirty = true;
                    ev.Use();
                }
            }
            // Releasing the mouse ends any resize and saves once, instead of on every drag step.
            if (ev.type == EventType.MouseUp) { floatResize = -1; if (tabLayoutDirty) SaveTabLayout(); }
        }

        void FloatingWindow(int windowId)
        {
            var id = windowId - FloatWindowBase;
            var f = Floating(id);
            // A window whose tab was docked during this frame draws nothing.
            if (f == null) return;
            var w = f.w;
            var h = f.h;
            tipInWindow = true;
            GUI.Label(new Rect(16f, 10f, w - 150, 28), TabName(id), new GUIStyle(h2Style) { wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 2, 2) });
            var backBtn = new GUIStyle(ghostStyle) { fontSize = 13, wordWrap = false, padding = new RectOffset(8, 8, 0, 0), margin = new RectOffset(0, 0, 0, 0) };
            // Docking returns at once, before BeginArea, so no GUILayout area is left open.
            // tipInWindow is reset first for the same reason.
            if (ButtonAt(new Rect(w - 128, 10f, 114, 30), SR.D("", 26), backBtn)) { tipInWindow = false; DockTab(id); return; }
            GUILayout.BeginArea(new Rect(12, 48, w - 24, h - 62));
            // The content width leaves 14 pixels for the vertical scrollbar.
            tabContentWidth = w - 24 - 14f;
            Vector2 scroll;
            // Each floating tab keeps its own scroll position. An unseen tab starts at zero
            // through the TryGetValue default.
            floatingScroll.TryGetValue(id, out scroll);
            scroll = GUILayout.BeginScrollView(scroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            DrawTabContent(id);
            GUILayout.Space(8);
            GUILayout.EndScrollView();
            floatingScroll[id] = scroll;
            GUILayout.EndArea();
            tipInWindow = false;
            // Tab content may leave GUI.enabled false, so it is turned back on before the drag
            // handle.
            GUI.enabled = true;
            // Called last so controls drawn earlier take their clicks first. The drag strip ends
            // at w − 140, short of the back button at w − 128.
            GUI.DragWindow(new Rect(0, 0, w - 140, 46));
        }
    }

}
