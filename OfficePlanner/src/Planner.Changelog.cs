/*
 * Draws two modal cards in the planner's immediate-mode GUI: a feedback form that also lists the
 * user's own reports, and release notes filtered by audience. It also handles marks placed on a CT
 * slice view. Release notes pass through ChangesFor, which VisibleChanges and NewChangesSince both
 * use. MaybeShowChangelog decides whether to open the notes from a value read from PlayerPrefs,
 * and CloseChangelog writes that value back. Slice marks are PlanItems whose position is the ruler
 * tip or circle centre and whose end is the tail or a rim point. CtNoteInput turns drags into
 * world points, AddCtNote stores them, and DrawCtNotes maps them back to the image for
 * DrawCtNoteShape and DotLine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OfficePlanner;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        GUIStyle insetStyle;    // a quiet sunked panel used to group controls
        /// <summary>
        /// Style used for the feedback card's Cancel button.
        /// </summary>
        GUIStyle ghostStyle;

        void DrawFeedback()
        {
            // Escape closes the card and consumes the event before any layout group is opened, so
            // no Begin call is left without its End.
            if (!feedbackOpen) { return; }
            Event e = Event.current;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape) { CloseFeedback(); e.Use(); return; }

            GUI.DrawTexture(new Rect(0, 0, W, H), SolidOverlay());

            // The card is at most 760 by 760 and otherwise 24 smaller than W or H. If W is 700, cw
            // is 676 and the card starts at x 12, leaving 12 on each side.
            float cw = Mathf.Min(760f, W - 24f), ch = Mathf.Min(760f, H - 24f);
            GUILayout.BeginArea(new Rect((W - cw) * 0.5f, (H - ch) * 0.5f, cw, ch), cardStyle);
            GUILayout.Label(SR.D(@"Send feedback", 88), new GUIStyle(titleStyle) { fontSize = 22 });

            // one segmented control picks the kind
            int seg = Segmented(feedbackKind, FeedbackTitles, 42f);
            // A negative result from Segmented leaves the kind unchanged, so feedbackKind only
            // takes non-negative indices.
            if (seg != feedbackKind && seg >= 0) { feedbackKind = seg; }
            // Kind 0 appends the open project's name to its hint only when feedbackProject is set.
            // Kind 1 has its own text, and any other kind uses a third one.
            GUILayout.Label(feedbackKind == 0
                ? SR.D("Bug, a feature you're missing, or something that slows you down — whatever's in your way right now. The project you have open", 248) + (string.IsNullOrEmpty(feedbackProject) ? "" : SR.D(" (", 147) + feedbackProject) + SR.D(" is remembered with it, so it's easier to reproduce.", 155)
                : feedbackKind == 1
                ? SR.D("An improvement to what's here, or something new you'd like to see.", 223)
                : SR.D("", 53), smallStyle);

            GUILayout.Space(4f);
            // A null text is drawn as empty, and the text area accepts at most 5000 characters.
            feedbackText = GUILayout.TextArea(feedbackText ?? "", 5000, GUILayout.Height(130f), GUILayout.MinWidth(20f));
            if (feedbackKind == 0)
            {
                GUILayout.BeginHorizontal();
                // The toggle is forced off on every frame while no image has been captured, so
                // feedbackShot can only stay true alongside a feedbackImage.
                feedbackShot = GUILayout.Toggle(feedbackShot && feedbackImage != null, SR.D("Include a screenshot of what I'm looking at", 167), GUILayout.ExpandWidth(false));
                GUILayout.FlexibleSpace();
                if (feedbackImage != null && feedbackShot)
                {
                    // a small preview of the captured screen
                    float h = 54f, wpx = h * feedbackImage.width / Mathf.Max(1, feedbackImage.height);
                    // The preview is 54 high and keeps the image's aspect ratio, so a 1920 by 1080
                    // capture is drawn 96 wide. Max(1, height) avoids dividing by zero.
                    GUI.DrawTexture(GUILayoutUtility.GetRect(wpx, h, GUILayout.Width(wpx)), feedbackImage, ScaleMode.ScaleToFit, false, 0f, Color.white, 0, 6f);
                }
                GUILayout.EndHorizontal();
            }

            GUILayout.Space(6f);
            GUILayout.BeginHorizontal();
            if (Button(SR.D(@"Cancel", 154), ghostStyle, GUILayout.Height(46f), GUILayout.Width(150f)))
            {
                CloseFeedback();
            }
            bool wasEnabled = GUI.enabled;
            // Post is disabled while Busy or when the text is empty or only whitespace.
            // GUI.enabled is restored after the button so later controls are not greyed out.
            GUI.enabled = wasEnabled && !Busy && !string.IsNullOrEmpty(feedbackText) && feedbackText.Trim().Length > 0;
            if (IconButton(feedbackKind == 0 ? SR.D("The bug report goes to the project's list, where the admin sidebar sees it", 46) : feedbackKind == 1 ? SR.D("The suggestion goes to the project's list, where the admin sidebar sees it", 67) : SR.D("", 7), SR.D(@"Post", 116), accentStyle, GUILayout.Height(46f)))
            {
                Run(SendFeedback());
            }
            GUI.enabled = wasEnabled;
            GUILayout.EndHorizontal();

            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            SectionTitle(SR.D("My reports", 16));
            GUILayout.FlexibleSpace();
            Chip(myFeedback.Length.ToString(), chipStyle);
            GUILayout.EndHorizontal();
            feedbackScroll = GUILayout.BeginScrollView(feedbackScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            if (myFeedback.Length == 0)
            {
                // Shown only when the user has no reports yet; the loop below then draws nothing.
                GUILayout.Label(SR.D("", 16), smallStyle);
            }
            foreach (FeedbackItem fb in myFeedback)
            {
                GUILayout.BeginVertical(insetStyle);
                GUILayout.BeginHorizontal();
                // The stored kind is looked up in FeedbackKinds and its position picks the title
                // from FeedbackTitles. An unknown kind gives -1 and is shown as its raw value.
                int kindIx = Array.IndexOf(FeedbackKinds, fb.kind);
                Chip(kindIx < 0 ? fb.kind : FeedbackTitles[kindIx], chipStyle);
                Chip(FeedbackStatus(fb.status), FeedbackChip(fb.status));
                GUILayout.FlexibleSpace();
                GUILayout.Label(TimeLabel(fb.created), new GUIStyle(smallStyle) { wordWrap = false });
                GUILayout.EndHorizontal();
                // The body is cut to 400 characters and a null body counts as empty.
                GUILayout.Label(Lang.Keep(Shorten(fb.body ?? "", 400)), bodyStyle);
                if (!string.IsNullOrEmpty(fb.reply))
                {
                    // A copy is recoloured so that bodyStyle itself keeps its colour for the other
                    // rows.
                    GUIStyle replyStyle = new GUIStyle(bodyStyle);
                    replyStyle.normal.textColor = Theme.Section;
                GUILayout.Label(Lang.T(SR.D("Reply: ", 133)) + Lang.Keep(fb.reply), replyStyle);
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        // The changes an audience sees: `items` is the crew version; when `admin` is set the entry's
        // `admin` list is used instead. A missing list counts as empty.
        static string[] ChangesFor(ChangeEntry entry, bool admin)
        {
            string[] list = admin ? entry.admin : entry.items;
            return list ?? new string[0];
        }

        // With `site` set only the entry's `site` list is read; otherwise the crew/admin choice above applies.
        static string[] ChangesFor(ChangeEntry entry, bool admin, bool site)
        {
            // Site notes ignore the admin flag entirely; a null site list also counts as empty.
            return site ? (entry.site ?? new string[0]) : ChangesFor(entry, admin);
        }

        // Entries with nothing to show under this viewpoint are hidden.
        List<ChangeEntry> VisibleChanges(bool admin, bool site = false)
        {
            List<ChangeEntry> visible = new List<ChangeEntry>();
            foreach (ChangeEntry item in ChangeLog)
            {
                // An entry is kept only when the list for this exact crew, admin or site choice is
                // non-empty.
                if (ChangesFor(item, admin, site).Length > 0) { visible.Add(item); }
            }
            return visible;
        }

        // True when an entry newer than the acknowledged version has changes for this audience.
        static bool NewChangesSince(string seen, bool admin, ChangeEntry[] log = null)
        {
            // an untagged log defaults to ChangeLog
            foreach (ChangeEntry item in log != null ? log : ChangeLog)
            {
                // Entries are read in log order and the search stops at the acknowledged version,
                // so only entries before it count. With log [v3, v2, v1] and seen v2, the result
                // is true only if v3 has changes for this audience. If seen matches no entry, any
                // entry with changes makes it true.
                if (item.version == seen) { return false; }
                if (ChangesFor(item, admin).Length > 0) { return true; }
            }
            return false;
        }

        // Opens the release notes when there is something new for this user since the last acknowledgement.
        void MaybeShowChangelog()
        {
            // Does nothing while the notes are already open, during self tests, or without a
            // signed-in User.
            if (changelogOpen || selfTesting || User == null) { return; }
            string seen = "";
            // A failed read leaves seen empty instead of throwing.
            try { seen = PlayerPrefs.GetString(SR.D("", 103), ""); } catch { }
            if (seen == SR.D(@"v0.0", 16))
            {
                return;
            }
            bool forCrew = NewChangesSince(seen, false);
            // The admin list is only checked for admins, so other users never open the notes
            // because of admin-only changes.
            bool forAdmin = IsAdmin && NewChangesSince(seen, true);
            if (!forCrew && !forAdmin)
            {
                // Closing here also runs CloseChangelog's PlayerPrefs write, so the check is
                // recorded even when nothing is shown.
                CloseChangelog(); // nothing new for this user
                return;
            }
            // The notes open on the admin view only when the crew list has nothing new but the
            // admin list does.
            changelogAdmin = !forCrew && forAdmin; // open on the caller's own view
            changelogScroll = Vector2.zero;
            changelogOpen = true;
        }

        // Closing records the acknowledgement in PlayerPrefs.
        void CloseChangelog()
        {
            // The flag is cleared before the self-test return, so the card still closes in self
            // tests while PlayerPrefs is left untouched.
            changelogOpen = false;
            if (selfTesting) { return; }
            try
            {
                PlayerPrefs.SetString(SR.D("ss.seenChangelog", 204), SR.D("", 183));
                PlayerPrefs.Save();
            }
            catch { }
        }
        void DrawChangelog()
        {
            // Escape is handled before the overlay and area are drawn, as in DrawFeedback, so no
            // layout group is left open.
            if (!changelogOpen) { return; }
            Event e = Event.current;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape) { CloseChangelog(); e.Use(); return; }
            GUI.DrawTexture(new Rect(0, 0, W, H), SolidOverlay());

            float cw = Mathf.Min(720f, W - 24f), ch = Mathf.Min(720f, H - 24f);
            GUILayout.BeginArea(new Rect((W - cw) * 0.5f, (H - ch) * 0.5f, cw, ch), cardStyle);
            GUILayout.Label(SR.D(@"What's new", 73), new GUIStyle(titleStyle) { fontSize = 22 });
            GUILayout.Label(SR.D("", 166), smallStyle);
            GUILayout.Space(6f);

            // Only admins may view the admin notes, only the owner the site notes.
            if (!IsAdmin) { changelogAdmin = false; }
            // These resets run on every frame, so a lost admin or owner role immediately hides
            // notes that role alone may see.
            if (!IsOwner) { changelogSite = false; }
            if (IsAdmin)
            {
                // one segmented control picks the audience; the third choice is offered to the owner only
                int audience = changelogSite ? 2 : changelogAdmin ? 1 : 0;
                int pickedAudience = Segmented(audience, IsOwner
                    ? new string[] { SR.D(@"Crew", 240), SR.D(@"Admin", 52), SR.D(@"Site", 184) }
                    : new string[] { SR.D(@"Client", 31), SR.D(@"Admin", 80) }, 40f);
                // Picking Site clears the admin flag and picking Admin clears the site flag. The
                // scroll goes back to the top because the list changes.
                if (pickedAudience != audience) { changelogAdmin = pickedAudience == 1; changelogSite = pickedAudience == 2; changelogScroll = Vector2.zero; }
                GUILayout.Space(4f);
            }

            changelogScroll = GUILayout.BeginScrollView(changelogScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            // Each entry is shown through the same ChangesFor choice that VisibleChanges used, so
            // no entry here has an empty list.
            foreach (ChangeEntry item in VisibleChanges(changelogAdmin, changelogSite))
            {
                GUILayout.BeginVertical(insetStyle);
                GUILayout.BeginHorizontal();
                Chip(item.version, item.version == SR.D(@"v0.0", 152) ? chipAccentStyle : chipStyle);
                if (item.version == SR.D(@"0.152", 40))
                {
                    Chip(SR.D(@"Current", 108), chipAccentStyle);
                }
                GUILayout.FlexibleSpace();
                GUILayout.Label(item.date, new GUIStyle(smallStyle) { wordWrap = false });
                GUILayout.EndHorizontal();
                foreach (string line in ChangesFor(item, changelogAdmin, changelogSite))
                {
                    GUILayout.BeginHorizontal();
                    // Each line gets a 16 by 22 bullet cell with a 6 by 6 dot placed 3 in from the
                    // left and 13 down.
                    Rect bullet = GUILayoutUtility.GetRect(16f, 22f, GUILayout.Width(16f));
                    Dot(new Rect(bullet.x + 3f, bullet.y + 13f, 6f, 6f), Theme.Section);
                    GUILayout.Label(line, bodyStyle);
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();

            GUILayout.Space(6f);
            if (Button(SR.D(@"Got it", 218), accentStyle, GUILayout.Height(46f)))
            {
                CloseChangelog();
            }
            GUILayout.EndArea();
        }

        static bool IsCtNote(PlanItem item) { return item.type == SR.D("CtNote", 8); }
        static string CtNoteShape(PlanItem item) { return item.cutMode == 1 ? SR.D("Circle", 208) : SR.D("Ruler", 199); }
        /// <summary>
        /// A custom colour takes only x, y and z, so the tint is always opaque.
        /// </summary>
        static Color CtNoteTint(PlanItem item) { return item.customColor ? new Color(item.color.x, item.color.y, item.color.z) : CtNoteColor; }
        static Vector3 CtCircleDirection(PlanItem item)
        {
            Vector3 direction = item.end - item.position;
            // If end lies within 0.01 of position, which is a squared distance under 0.0001, the
            // note's rotated right axis is used as the radius direction instead.
            return direction.sqrMagnitude > 0.0001f ? direction.normalized : Quaternion.Euler(item.rotation) * Vector3.right;
        }
        void SyncCtCircleDiameterFromPlan()
        {
            // Only the first circle mark found sets the shared diameter. Its radius is doubled and
            // clamped to 2 to 60, so a radius of 5 gives 10.
            PlanItem circle = Plan != null && Plan.items != null ? Plan.items.Find(item => IsCtNote(item) && item.cutMode == 1) : null;
            if (circle != null) { ctCircleDiameter = Mathf.Clamp(Vector3.Distance(circle.position, circle.end) * 2f, 2f, 60f); }
        }
        void SetCtCircleDiameter(float value)
        {
            value = Mathf.Clamp(value, 2f, 60f);
            // Approximately equal values return early, so repeated calls during a drag with no
            // change take no snapshot and rebuild nothing.
            if (Mathf.Approximately(value, ctCircleDiameter)) { return; }
            // The snapshot is taken only on the first change. FinishCtCircleDiameter later passes
            // it once to Remember and clears it.
            if (ctCircleBefore == null) { ctCircleBefore = PlanSnapshot(); }
            ctCircleDiameter = value;
            foreach (PlanItem item in Plan.items)
            {
                // Every circle mark is resized while keeping its direction: a value of 20 puts end
                // 10 away from position.
                if (IsCtNote(item) && item.cutMode == 1) { item.end = item.position + CtCircleDirection(item) * (value * 0.5f); }
            }
            Dirty = true;
            RebuildItems();
        }
        // Shows or hides the labels of the marks on the slice; the choice is kept in PlayerPrefs.
        void SetCtNoteLabels(bool on)
        {
            ctNoteLabels = on;
            Message = on ? SR.D("", 151) : SR.D("", 40);
            if (selfTesting) { return; }
            // Stored as 1 or 0; write failures are ignored, and self tests never store anything.
            try { PlayerPrefs.SetInt(SR.D("plannerCtNoteLabels", 10), on ? 1 : 0); PlayerPrefs.Save(); } catch { }
        }
        void FinishCtCircleDiameter()
        {
            // Does nothing unless SetCtCircleDiameter changed the diameter since the last call.
            if (ctCircleBefore == null) { return; }
            Remember(ctCircleBefore);
            ctCircleBefore = null;
        }
        void SetCtNoteTool(int tool)
        {
            // Managers can only switch the tool off, because any tool above 0 is refused.
            if (IsManager && tool > 0) { return; }
            ctNoteTool = tool; ctNoteDragging = false;
            if (tool > 0)
            {
                // Turning a tool on cancels measuring, painting and placement, and pins the slice
                // if it is not pinned yet.
                measuring = false; measureHasStart = false; paintTool = 0; placeMode = false;
                if (!ctPinned) { PinCt(true); }
            }
            Message = tool == 2 ? SR.D(@"Drag from centre to edge — both rings move together", 53) : tool == 1 ? SR.D(@"Drag a ruler across the slice. The 2D selection controls apply Mac's 10 mm default", 168) : SR.D("", 109);
        }

        Vector3 CtImageToWorld(Vector2 local, Rect image)
        {
            float px = image.width;
            // Both axes are scaled by image.width, and y is flipped because screen y grows
            // downward. With width 400 and span 100, a click 100 in from the left edge gives (0.25
            // - 0.5) * 100 = -25 plus pan.x.
            Vector2 plane = new Vector2(((local.x - image.x) / px - 0.5f) * ctShownSpan + ctShownPan.x,
                                        (0.5f - (local.y - image.y) / px) * ctShownSpan + ctShownPan.y);
            return ctShownPlane.World(plane);
        }
        Vector2 CtWorldToImage(Vector3 world, Rect image)
        {
            Vector3 d = world - ctShownPlane.origin;
            // The world point is projected onto the shown plane's u and v axes relative to its
            // origin, and SliceScreen places it inside the image.
            Vector2 p = new Vector2(Vector3.Dot(d, ctShownPlane.u), Vector3.Dot(d, ctShownPlane.v));
            return image.position + SliceScreen(p, image.width);
        }
        bool CtNoteOnSlice(PlanItem item, CtPlane plane)
        {
            // The mark's up axis must be within about five degrees of the plane normal, in either
            // direction, where the dot product is at least 0.996.
            if (Mathf.Abs(Vector3.Dot(Quaternion.Euler(item.rotation) * Vector3.up, plane.normal)) < 0.996f) { return false; }
            // The slab is at least 1 thick and otherwise 1.5 times the scan step, so a step of 2
            // accepts marks up to 3 from the plane.
            float thickness = Mathf.Max(1f, Plan.ct == null ? 1f : Plan.ct.step * 1.5f);
            return Mathf.Abs(Vector3.Dot(plane.normal, item.position - plane.origin)) <= thickness;
        }
        void AddCtNote(Vector3 tip, Vector3 tail, int shape, string text)
        {
            PlanItem boundPlane = BoundCtPlane;
            if (boundPlane == null) { return; }
            string before = PlanSnapshot();
            // n is one more than the number of existing marks and numbers the default label when
            // no text is given.
            int n = Plan.items.FindAll(IsCtNote).Count + 1;
            if (shape == 1)
            {
                Vector3 direction = tail - tip;
                if (direction.sqrMagnitude < 0.0001f) { direction = Quaternion.Euler(boundPlane.rotation) * Vector3.right; }
                // A circle's tail is moved to exactly half the current diameter along the drag.
                // With no drag, the bound plane's right axis is used.
                tail = tip + direction.normalized * (ctCircleDiameter * 0.5f);
            }
            Plan.items.Add(new PlanItem { type = SR.D("CtNote", 137), position = tip, end = tail, rotation = boundPlane.rotation,
                cutMode = shape, ctContour = false, label = string.IsNullOrEmpty(text) ? (shape == 1 ? SR.D("circle", 73) : SR.D("ruler", 45)) + n : text });
            Remember(before); RebuildItems(); Message = SR.D(@"Marked for this slice — the viewer carries it to the visit on Add", 95);
        }
        bool CtNoteInput(Rect image)
        {
            // Returns true only when it consumed the event, so the caller can skip its own
            // handling of that event.
            if (ctNoteTool == 0 || ctTexture == null || ctShownSpan <= 0f || BoundCtPlane == null) { return false; }
            Event e = Event.current;
            if (e.type == EventType.MouseDown && e.button == 0 && image.Contains(e.mousePosition))
            {
                ctNoteStart = ctNoteEnd = CtImageToWorld(e.mousePosition, image);
                ctNoteDragging = true; e.Use(); return true;
            }
            if (!ctNoteDragging) { return false; }
            if (e.type == EventType.MouseDrag)
            {
                // Only the ruler follows the drag. A circle keeps its press point because its size
                // comes from ctCircleDiameter.
                if (ctNoteTool == 1) { ctNoteEnd = CtImageToWorld(e.mousePosition, image); } e.Use(); return true;
            }
            if (e.type == EventType.MouseUp)
            {
                ctNoteDragging = false;
                // A click or a drag shorter than 1.5 still makes a mark. A circle gets its radius
                // along u, and a ruler gets a diagonal of max(8, 8% of span), so a span of 200
                // gives 16.
                if (Vector3.Distance(ctNoteStart, ctNoteEnd) < 1.5f)
                {
                    ctNoteEnd = ctNoteStart + (ctNoteTool != 1 ? ctShownPlane.u * (ctCircleDiameter * 0.5f) : (ctShownPlane.u + ctShownPlane.v).normalized * Mathf.Max(8f, ctShownSpan * 0.08f));
                }
                // Tool 2 stores shape 1, a circle, and tool 1 stores shape 0, a ruler.
                AddCtNote(ctNoteStart, ctNoteEnd, ctNoteTool == 2 ? 1 : 0, ctNoteText);
                e.Use(); return true;
            }
            return false;
        }
        void DrawCtNotes(Rect image)
        {
            // Only repaint events draw, so layout and input passes add nothing here.
            if (Event.current.type != EventType.Repaint || ctTexture == null || ctShownSpan <= 0f) { return; }
            // Inside the group, coordinates start at the image corner, so the positions are mapped
            // against a rect at the origin.
            GUI.BeginGroup(image);
            Rect local = new Rect(0f, 0f, image.width, image.height);
            foreach (PlanItem item in Plan.items)
            {
                if (IsCtNote(item) && item.visible && CtNoteOnSlice(item, ctShownPlane))
                {
                    DrawCtNoteShape(CtWorldToImage(item.position, local), CtWorldToImage(item.end, local),
                        item.cutMode, ctNoteLabels ? item.label : "", CtNoteTint(item), false);
                }
            }
            if (ctNoteDragging)
            {
                // The circle preview always shows the current diameter along u, whatever the
                // pointer does.
                Vector3 previewEnd = ctNoteTool == 2 ? ctNoteStart + ctShownPlane.u * (ctCircleDiameter * 0.5f) : ctNoteEnd;
                DrawCtNoteShape(CtWorldToImage(ctNoteStart, local), CtWorldToImage(previewEnd, local), ctNoteTool == 2 ? 1 : 0, ctNoteText, CtNoteColor, true);
            }
            GUI.EndGroup();
        }
        void DotLine(Vector2 a, Vector2 b, float width, Color color)
        {
            float len = (b - a).magnitude;
            // Dots are spaced at most max(0.8, 0.45 * width) apart. A length of 10 at width 4.5
            // gives 5 steps and 6 dots, since i runs from 0 to steps.
            int steps = Mathf.Max(1, Mathf.CeilToInt(len / Mathf.Max(0.8f, width * 0.45f)));
            for (int i = 0; i <= steps; i++)
            {
                Vector2 p = Vector2.Lerp(a, b, (float)i / steps);
                RoundRect(new Rect(p.x - width * 0.5f, p.y - width * 0.5f, width, width), color, width * 0.5f);
            }
        }
        void DrawCtNoteShape(Vector2 tip, Vector2 tail, int shape, string text, Color color, bool live)
        {
            Color halo = new Color(0f,0f,0f,.55f);
            // A mark still being dragged is drawn at 0.8 alpha.
            if (live) { color.a = .8f; }
            List<Vector2> segments = new List<Vector2>();
            Vector2 labelPoint;
            if (shape == 1)
            {
                // A circle is 48 chords of radius at least 4, stored as start and end pairs.
                float radius = Mathf.Max(4f, (tail - tip).magnitude);
                for (int k = 0; k < 48; k++)
                {
                    float a0 = k * Mathf.PI * 2f / 48, a1 = (k + 1) * Mathf.PI * 2f / 48;
                    segments.Add(tip + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * radius);
                    segments.Add(tip + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * radius);
                }
                labelPoint = tip + new Vector2(0f, -radius - 4f);
            }
            else
            {
                // The ruler is a shaft from tail to tip plus two barbs, each 11 back from the tip
                // and 6 to one side. A length under 1 uses up as the direction.
                Vector2 d = (tip - tail).sqrMagnitude < 1f ? Vector2.up : (tip - tail).normalized, perp = new Vector2(-d.y, d.x);
                segments.AddRange(new[] { tail, tip, tip - d * 11f + perp * 6f, tip, tip - d * 11f - perp * 6f, tip });
                // The label sits 4 beyond the tail, on the side away from the tip.
                labelPoint = tail + (tail - tip).normalized * 4f;
            }
            // A wide dark pass goes under a narrower coloured pass, so the lines stay visible on
            // any slice.
            for (int i = 0; i + 1 < segments.Count; i += 2) { DotLine(segments[i], segments[i+1], 4.5f, halo); }
            for (int i = 0; i + 1 < segments.Count; i += 2) { DotLine(segments[i], segments[i+1], 2.4f, color); }
            if (string.IsNullOrEmpty(text)) { return; }
            GUIStyle pointLabel = new GUIStyle(smallStyle) { alignment = TextAnchor.MiddleCenter, wordWrap = false,
                fontStyle = FontStyle.Bold, fontSize = 12, padding = new RectOffset(0,0,0,0) };
            pointLabel.normal.textColor = Color.white;
            string shown = Shorten(text, 40);
            // The chip is the text width plus 16, is 20 high and sits 22 above the label point. A
            // 4-wide stripe in the mark's colour runs down its left edge.
            float width = pointLabel.CalcSize(new GUIContent(shown)).x + 16f;
            Rect chip = new Rect(labelPoint.x - width * .5f, labelPoint.y - 22f, width, 20f);
            RoundRect(chip, new Color(0f,0f,0f,.7f), 9f);
            RoundRect(new Rect(chip.x, chip.y, 4f, chip.height), color, 2f);
            GUI.Label(chip, shown, pointLabel);
        }
    }
}
