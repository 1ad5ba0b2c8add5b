/*
 * Handles the collaborative and comparison side of a plan: comment read receipts and unread
 * counts, notice of a newer saved revision, the CT point and line notes, and a split screen that
 * shows two model variant folders at once. The sync fields (chatSeen, commentReads, newerRevision,
 * announcedRevision) are shared: ApplyComments and SendChatRead only ever raise chatSeen,
 * ChatUnread reads it, and ClearSyncState resets them all. Comparison runs in stages: SetCompare
 * picks two folders, UpdateCompare splits the viewport between View and a second camera and
 * assigns model layers, CompareRay casts clicks from whichever camera drew that half, and
 * ResetCompareLayers undoes the split. Panel edits take a PlanSnapshot first and pass it to
 * Remember once the plan has changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// A reader is listed when their seen sequence is at or past this comment's seq. For a
        /// comment with seq 5 and reads of 7 and 3, only the first reader is named. A seq of 0 or
        /// less never counts as seen, so such a comment always reads "Delivered". The author name
        /// is shown when set, otherwise the username.
        /// </summary>
        private string ReadReceipt(CommentInfo comment) {
            List<string> readers = new List<string>();
            foreach (CommentRead entry in commentReads) {
                if (entry.seen >= comment.seq && comment.seq > 0) {
                    readers.Add(string.IsNullOrEmpty(entry.author) ? entry.username : entry.author);
                }
            }

            return readers.Count == 0 ? "Delivered" : "Seen by " + string.Join(", ", readers);
        }

        /// <summary>
        /// With chatSeen back at 0, every other author's comment with a positive seq counts as
        /// unread until new read data arrives.
        /// </summary>
        private void ClearSyncState() {
            planBase = "";
            newerRevision = 0;
            announcedRevision = 0;
            newerName = "";
            newerTime = 0;
            commentReads = new CommentRead[0];
            chatSeen = 0;
            chatMarking = false;
            draftWritten = "";
        }

        /// <summary>
        /// A null list leaves the current comments and reads untouched, and missing arrays become
        /// empty rather than null.
        /// </summary>
        private void ApplyComments(CommentList list) {
            if (list == null) {
                return;
            }

            comments = list.comments ?? new CommentInfo[0];
            commentReads = list.reads ?? new CommentRead[0];
            // chatSeen only rises, so an older response cannot turn comments already read back
            // into unread ones.
            chatSeen = Math.Max(chatSeen, list.seen);
        }

        // Unread count over comments someone else wrote that this user hasn't seen.
        private int ChatUnread {
            get {
                if (User == null) {
                    return 0;
                }

                // Only comments past chatSeen that this user did not write count. With chatSeen 4
                // and comments with seq 3, 5 and 6, where 6 is the user's own, the count is 1.
                int n = 0;
                foreach (CommentInfo c in comments) {
                    if (c.seq > chatSeen && c.username != User.username) {
                        n++;
                    }
                }

                return n;
            }
        }

        // Employee opened their room: everything here is now read by them.
        private void MarkChatRead() {
            // Managers never mark comments read. chatMarking allows only one request at a time,
            // and limiting the call to Repaint keeps the layout and input passes of the same frame
            // from starting extra requests.
            if (IsManager || chatMarking || CurrentProject == null || ChatUnread == 0 || Event.current.type != EventType.Repaint) {
                return;
            }

            StartCoroutine(SendChatRead());
        }

        private IEnumerator SendChatRead() {
            chatMarking = true;
            // The project is captured so that a reply arriving after the user switched projects is
            // dropped by the ReferenceEquals check below.
            ProjectInfo project = CurrentProject;
            // A separate api instance with the same BaseUrl and Token keeps this request's Error
            // and body apart from requests made through Api.
            PlannerApi call = new PlannerApi { BaseUrl = Api.BaseUrl, Token = Api.Token };
            yield return call.Request("POST", Endpoint + "/comments/read", new object(), null, null, 90, null);
            if (string.IsNullOrEmpty(call.Error) && ReferenceEquals(CurrentProject, project)) {
                CommentList fresh = call.Read<CommentList>();
                // A missing body yields 0, which Math.Max turns into no change.
                chatSeen = Math.Max(chatSeen, fresh == null ? 0 : fresh.seen);
                ExtraOf(project).unread = 0;
            }

            // Cleared whether the request succeeded or not, so a later Repaint can try again.
            chatMarking = false;
        }

        private void UnreadBadge(Vector2 at, int count) {
            if (count <= 0 || Event.current.type != EventType.Repaint) {
                return;
            }

            // Counts above 99 show as "99+".
            string text = count > 99 ? "99+" : count.ToString();
            GUIStyle style = new GUIStyle(smallStyle) {
                alignment = TextAnchor.MiddleCenter, wordWrap = false, fontStyle = FontStyle.Bold,
                fontSize = 11, padding = new RectOffset(0, 0, 0, 0)
            };
            style.normal.textColor = Color.white;
            // The width never drops below 18, the badge height, so with a 9 px corner radius a
            // one-digit count draws as a circle; longer text widens it by 10 px of padding.
            float width = Mathf.Max(18f, style.CalcSize(new GUIContent(text)).x + 10f);
            // The badge is centred on `at`, both across and down.
            Rect badge = new Rect(at.x - width * 0.5f, at.y - 9f, width, 18f);
            RoundRect(badge, Theme.Danger, 9f);
            GUI.Label(badge, text, style);
        }

        private void NoteServerPlan(PlanResponse response) {
            if (response == null) {
                return;
            }

            // Only a server revision strictly above the local Revision counts as newer. An equal
            // or older one clears the flag and keeps the previous newer details.
            newerVersion = response.revision > Revision;
            if (!newerVersion) {
                return;
            }

            newerRevision = response.revision;
            newerName = response.updated_name ?? "";
            newerTime = response.updated;
            // announcedRevision makes the toast appear once per revision, however many times the
            // same response is seen.
            if (announcedRevision != newerRevision) {
                announcedRevision = newerRevision;
                PushToast((string.IsNullOrEmpty(newerName) ? "Someone" : newerName) + " shared new work on this project", false);
            }
        }

        private void DrawNewerVersionCard() {
            GUILayout.BeginVertical(cardStyle);
            GUILayout.BeginHorizontal();
            Chip("Update available", chipWarnStyle);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            string who = string.IsNullOrEmpty(newerName) ? "A teammate" : newerName;
            GUILayout.Label("Newer version saved by " + who + (newerTime > 0 ? " " + TimeLabel(newerTime) : "") + ".", bodyStyle);
            // With unsaved changes there are two routes: keep them as a draft and pull, or
            // confirm, delete the draft and pull.
            if (Dirty) {
                GUILayout.Label("You also have unsaved changes. Keep yours as a draft first.", smallStyle);
                if (IconButton("info", "Keep my changes as a draft", accentStyle, GUILayout.Height(44f))) {
                    Run(PullNewerVersion(true));
                }

                if (Button("Discard mine and load the update", textButtonStyle)) {
                    // Nothing is deleted or loaded unless the confirmation is accepted.
                    Confirm("Discard your unsaved changes?", delegate {
                        DeleteDraft();
                        Run(PullNewerVersion(false));
                    });
                }
            } else {
                GUILayout.Label("Load the newer version (your plan is not wasted).", smallStyle);
                if (IconButton("folder", "Load newer version", accentStyle, GUILayout.Height(44f))) {
                    Run(PullNewerVersion(false));
                }
            }

            GUILayout.EndVertical();
        }

        private void DrawCtNoteTools(Rect row) {
            // Builds a fresh segment style on each call, accented when that tool is active.
            GUIStyle Seg(bool on) {
                return new GUIStyle(on ? accentStyle : ghostStyle) {
                    fontSize = 13, wordWrap = false, clipping = TextClipping.Clip,
                    padding = new RectOffset(4, 4, 0, 0), margin = new RectOffset(0, 0, 0, 0)
                };
            }

            // Managers get only an explanation line and no tools.
            if (IsManager) {
                GUI.Label(row, "Notes follow each employee's own card; only they see new notes.", smallStyle);
                return;
            }

            // Each tool button is at most 110 wide, otherwise the row less 8 divided by 3.2: a row
            // of 300 gives 91.25. The text field starts after both buttons and the gaps between
            // them, and takes the rest.
            float w = Mathf.Min(110f, (row.width - 8f) / 3.2f);
            // Clicking the active tool sets 0, which turns it off. Tool 2 is the point and tool 1
            // the line.
            if (IconButtonAt(new Rect(row.x, row.y, w, 32f), "ball", "CIRCLE", Seg(ctNoteTool == 2))) {
                SetCtNoteTool(ctNoteTool == 2 ? 0 : 2);
            }
            if (IconButtonAt(new Rect(row.x + w + 6f, row.y, w, 32f), "ruler", "VL", Seg(ctNoteTool == 1))) {
                SetCtNoteTool(ctNoteTool == 1 ? 0 : 1);
            }

            float x = row.x + w * 2f + 12f;
            GUIStyle field = new GUIStyle(skin.textField) { fontSize = 13, padding = new RectOffset(10, 10, 0, 0), alignment = TextAnchor.MiddleLeft, fixedHeight = 0f, wordWrap = false, clipping = TextClipping.Clip };
            // The name is looked up below so the placeholder hides while the field has focus.
            GUI.SetNextControlName("CtNote");
            // The note name is capped at 60 characters.
            ctNoteText = GUI.TextField(new Rect(x, row.y, Mathf.Max(CtNoteRow, row.xMax - x), 32f), ctNoteText, 60, field);
            if (string.IsNullOrEmpty(ctNoteText) && GUI.GetNameOfFocusedControl() != "CtNote") {
                GUI.Label(new Rect(x + 10f, row.y, Mathf.Max(CtNoteRow, row.xMax - x - 10f), 32f), "Note name", new GUIStyle(placeholderStyle) { alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Clip, fontSize = 13, padding = new RectOffset(0, 0, 0, 0) });
            }
        }

        // Rotate and move the bound CT plane onto this note's plane.
        private void ShowCtNote(PlanItem item) {
            PlanItem plane = BoundCtPlane;
            if (plane == null) {
                return;
            }

            // The snapshot precedes the move so Remember records the plan as it was before it.
            string snapshot = PlanSnapshot();
            plane.rotation = item.rotation;
            plane.position = item.position;
            ctView = -1;
            Remember(snapshot);
            if (!Plan.ct.open) {
                SetCtWindow(true);
            }

            // The scene items and the CT slice are refreshed so both follow the moved plane.
            RebuildItems();
            InvalidateCt();
            Message = "CT now shows " + item.label + ".";
        }

        private void DrawCtNotesPanel() {
            List<PlanItem> notes = Plan.items.FindAll(IsCtNote);
            GUILayout.BeginVertical(cardStyle);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Points and Lines", h2Style);
            GUILayout.FlexibleSpace();
            Chip(notes.Count.ToString(), chipStyle);
            GUILayout.EndHorizontal();
            GUILayout.Label("Choose POINT or LINE, type the name below, then click a spot on the CT.", smallStyle);
            GUILayout.BeginHorizontal();
            if (IconButton("ball", "POINT", ctNoteTool == 2 ? accentStyle : ghostStyle, GUILayout.Height(42f))) {
                // The CT window is opened first, since the note is placed by clicking on the CT.
                if (!Plan.ct.open) {
                    SetCtWindow(true);
                }

                SetCtNoteTool(ctNoteTool == 2 ? 0 : 2);
            }

            if (IconButton("ruler", "LINE", ctNoteTool == 1 ? accentStyle : ghostStyle, GUILayout.Height(42f))) {
                if (!Plan.ct.open) {
                    SetCtWindow(true);
                }

                SetCtNoteTool(ctNoteTool == 1 ? 0 : 1);
            }

            GUILayout.EndHorizontal();
            if (notes.Count > 0) {
                if (Button(ctNoteLabels ? "Hide names" : "Show names", ghostStyle, GUILayout.Height(CtNoteRow))) {
                    SetCtNoteLabels(!ctNoteLabels);
                }
            }

            GUILayout.Label("Point distance across", smallStyle);
            // The slider runs from 2 to 60, and Approximately skips updates caused only by float
            // noise.
            float diameter = Slider("", ctCircleDiameter, 2f, 60f);
            if (!Mathf.Approximately(diameter, ctCircleDiameter)) {
                SetCtCircleDiameter(diameter);
            }

            // This runs on every mouse-up or key-up that reaches the panel, whether or not the
            // slider moved.
            if (Event.current.type == EventType.MouseUp || Event.current.type == EventType.KeyUp) {
                FinishCtCircleDiameter();
            }

            if (ctNoteTool > 0) {
                GUILayout.Label(ctNoteTool == 2 ? "A point lands at the point you click, exactly." : "A line's height is picked as you move the camera.", smallStyle);
            }

            if (notes.Count == 0) {
                GUILayout.Label("No points or lines yet.", smallStyle);
            }

            // One snapshot covers all the visibility and label edits in the loop, so they are
            // compared once below and recorded as a single change.
            string snapshot = PlanSnapshot();
            foreach (PlanItem note in notes) {
                GUILayout.BeginVertical(insetStyle);
                GUILayout.BeginHorizontal();
                Rect swatch = GUILayoutUtility.GetRect(20f, 28f, GUILayout.Width(20f));
                Dot(new Rect(swatch.x, swatch.y + 8f, 12f, 12f), CtNoteTint(note));
                GUILayout.Label(CtNoteShape(note), new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false }, GUILayout.MinWidth(CtNoteRow));
                GUILayout.FlexibleSpace();
                note.visible = GUILayout.Toggle(note.visible, "Shown", toggleLineStyle, GUILayout.ExpandWidth(false));
                GUILayout.EndHorizontal();
                note.label = GUILayout.TextField(note.label ?? "", 200, GUILayout.MinWidth(20f));
                GUILayout.BeginHorizontal();
                if (Button("Show", smallButtonStyle, GUILayout.MinWidth(CtNoteRow))) {
                    ShowCtNote(note);
                }

                // The colour is applied later, in the picker's callback, which marks the plan
                // dirty itself.
                if (Button("Color", smallButtonStyle, GUILayout.Width(72f))) {
                    PlanItem edited = note;
                    OpenPicker("NoteColor", CtNoteTint(note), delegate(Color color) {
                        edited.customColor = true;
                        edited.color = new Vector3(color.r, color.g, color.b);
                        Dirty = true;
                    });
                }

                if (Button("Remove", dangerStyle, GUILayout.Width(36f))) {
                    // Only the index is stored. Removal waits until after the loop and the edit
                    // check, so it is recorded as its own change.
                    ctNoteToRemove = Plan.items.IndexOf(note);
                }

                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
            }

            GUILayout.EndVertical();
            if (snapshot != PlanSnapshot()) {
                Remember(snapshot);
                RebuildItems();
            }

            // The bounds check covers an index left stale by other changes. The index is reset on
            // every draw whether or not it was used.
            if (ctNoteToRemove >= 0 && ctNoteToRemove < Plan.items.Count) {
                string before = PlanSnapshot();
                Plan.items.RemoveAt(ctNoteToRemove);
                selected = -1;
                Remember(before);
                RebuildItems();
            }

            ctNoteToRemove = -1;
        }

        // Which 3D models can be compared: one per variant folder in the plan.
        private List<string> ComparableVariants() {
            // Empty variant names are skipped, and a variant counts only if at least one model
            // maps to it. The order follows Variants().
            List<string> names = new List<string>();
            foreach (string variant in Variants()) {
                if (!string.IsNullOrEmpty(variant) && Plan.models.Exists(delegate (ModelEntry m) { return VariantOf(m.assetId) == variant; })) {
                    names.Add(variant);
                }
            }

            return names;
        }

        private static string VariantName(string folder) {
            return string.IsNullOrEmpty(folder) ? "Model" : folder;
        }

        // Show two variants side by side in a split comparison screen.
        public void SetCompare(bool on) {
            // Turning on needs at least two comparable variants; otherwise only a message is set
            // and comparing stays off.
            if (on) {
                List<string> names = ComparableVariants();
                if (names.Count < 2) {
                    Message = "Load a second model folder to compare";
                    return;
                }

                // Earlier picks are kept while still valid. With names [A, B, C], left C and right
                // C, the left stays C and the right becomes A, the first name that differs.
                if (!names.Contains(compareLeft)) {
                    compareLeft = names[0];
                }

                if (!names.Contains(compareRight) || compareRight == compareLeft) {
                    compareRight = names.Find(delegate (string v) { return v != compareLeft; });
                }

                // Measuring, painting and placing are switched off while comparing.
                measuring = false;
                measureHasStart = false;
                paintTool = 0;
                placeMode = false;
                pickFrame = -1;
                // Each side is made to show something before the split starts.
                ShowVariantModels(compareLeft);
                ShowVariantModels(compareRight);
            }

            compareOn = on;
            if (!on) {
                ResetCompareLayers();
            }

            Message = on ? "Comparing " + VariantName(compareLeft).ToLowerInvariant() + " with " + VariantName(compareRight).ToLowerInvariant() + ". The Studio model stays visible in the middle" : "Comparison turned off";
        }

        private void ShowVariantModels(string folder) {
            List<int> indices = new List<int>();
            for (int i = 0; i < Plan.models.Count; i++) {
                if (VariantOf(Plan.models[i].assetId) == folder) {
                    indices.Add(i);
                }
            }

            // Every model in the folder is shown only when none of them is visible, so a folder
            // with some models already shown keeps the user's choices.
            if (indices.Count > 0 && !indices.Exists(delegate (int i) { return Plan.models[i].visible; })) {
                SetVariantVisible(indices, true);
            }
        }

        private void SetCompareSide(bool left, string folder) {
            // Choosing the other side's folder swaps the two: with left A and right B, picking B
            // on the left gives left B and right A.
            if (left) {
                if (folder == compareRight) {
                    compareRight = compareLeft; // swap rather than comparing a model to itself
                }

                compareLeft = folder;
            } else {
                if (folder == compareLeft) {
                    compareLeft = compareRight;
                }

                compareRight = folder;
            }

            ShowVariantModels(folder);
        }

        private static void SetLayer(GameObject obj, int layer) {
            if (obj == null) {
                return;
            }

            // Inactive children are included, so objects turned on later already sit on the right
            // layer.
            foreach (Transform t in obj.GetComponentsInChildren<Transform>(true)) {
                if (t.gameObject.layer != layer) {
                    t.gameObject.layer = layer;
                }
            }
        }

        private void ResetCompareLayers() {
            // Every model object goes back to layer 0, the main camera sees every layer again, and
            // the second camera is switched off.
            foreach (GameObject obj in modelObjects.Values) {
                SetLayer(obj, 0);
            }

            if (View != null) {
                View.cullingMask = ~0;
            }

            if (compareView != null) {
                compareView.enabled = false;
            }
        }

        // Each variant draws only from its own camera, so both halves show the
        // same spot at once.
        private void UpdateCompare() {
            // When not comparing, the reset runs only while the second camera is still enabled, so
            // it happens once after comparing ends.
            if (!compareOn || CurrentProject == null) {
                if (compareView != null && compareView.enabled) {
                    ResetCompareLayers();
                }

                return;
            }

            if (compareView == null) {
                // The second camera is created on first use and kept afterwards.
                compareView = new GameObject("CompareEye").AddComponent<Camera>();
            }

            // Copying on every call keeps the second camera at the main camera's pose and
            // settings; its rect and mask are set again below.
            compareView.CopyFrom(View);
            compareView.enabled = true;
            float half = viewport.width * 0.5f;
            // GUI y runs down from the top while camera rects run up from the bottom. With a
            // screen height of 1000 and a viewport at y 100 with height 800, bottom is 1 -
            // 900/1000 = 0.1 and height is 0.8.
            float bottom = 1f - (viewport.y + viewport.height) / Screen.height;
            float height = viewport.height / Screen.height;
            View.rect = new Rect(viewport.x / Screen.width, bottom, half / Screen.width, height);
            compareView.rect = new Rect((viewport.x + half) / Screen.width, bottom, half / Screen.width, height);
            // Each camera hides the other side's layer and the hidden layer. Objects on any other
            // layer are drawn by both halves.
            View.cullingMask = ~(1 << RightLayer | 1 << HiddenLayer);
            compareView.cullingMask = ~(1 << LeftLayer | 1 << HiddenLayer);
            foreach (ModelEntry model in Plan.models) {
                if (!modelObjects.TryGetValue(model.assetId, out GameObject obj)) {
                    continue;
                }

                string folder = VariantOf(model.assetId);
                // Models from folders on neither side go on the hidden layer, which neither camera
                // draws.
                SetLayer(obj, folder == compareLeft ? LeftLayer : folder == compareRight ? RightLayer : HiddenLayer);
            }
        }

        // Clicks on either half are cast from the camera that drew that half.
        private void CompareRay(Vector2 screen, ref Ray ray, ref int mask) {
            // Outside comparison the ray and mask passed in are left as they are.
            if (!compareOn || compareView == null || !compareView.enabled) {
                return;
            }

            bool rightHalf = compareView.pixelRect.Contains(screen);
            ray = (rightHalf ? compareView : View).ScreenPointToRay(screen);
            // The mask also leaves out layer 2, Unity's built-in Ignore Raycast layer, and the
            // layer of the side not under the pointer.
            mask = ~(1 << (rightHalf ? LeftLayer : RightLayer) | 1 << HiddenLayer | 1 << 2);
        }

        private void DrawCompareOverlay(Rect r) {
            if (!compareOn) {
                return;
            }

            float mid = r.x + r.width * 0.5f;
            // The divider is a dark 4 px band with a 1 px line on top, drawn only on Repaint.
            if (Event.current.type == EventType.Repaint) {
                GUI.DrawTexture(new Rect(mid - 2f, r.y, 4f, r.height), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color(0f, 0f, 0f, 0.55f), 0f, 0f);
                GUI.DrawTexture(new Rect(mid - 0.5f, r.y, 1f, r.height), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, Theme.Section, 0f, 0f);
            }

            // One picker near the left edge, the other just right of the divider.
            List<string> options = ComparableVariants();
            // The callbacks index the same options list the pickers were given.
            Choice("Left", compareLeft, options, r.x + RulerBand + RulerBand, delegate (int i) { SetCompareSide(true, options[i]); });
            Choice("Right", compareRight, options, mid + 16f, delegate (int i) { SetCompareSide(false, options[i]); });
        }

        private void DrawComparePanel() {
            List<string> names = ComparableVariants();
            // The panel hides when there is nothing to compare, but stays while comparing so it
            // can be turned off.
            if (names.Count < 2 && !compareOn) {
                return;
            }

            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label("Compare Models", h2Style);
            GUILayout.Label("Shows two model folders on the same reference plane.", smallStyle);
            if (IconButton(compareOn ? "close" : "users", "Model Comparison (Devo VS Model)", compareOn ? accentStyle : ghostStyle, GUILayout.Height(44f))) {
                SetCompare(!compareOn);
            }

            if (compareOn) {
                // Display labels are mapped back to folders by their index in this array, and a
                // label that is not found is ignored.
                string[] labels = names.ConvertAll<string>(VariantName).ToArray();
                ChoiceField("Left model", VariantName(compareLeft), labels, "folder", delegate (string name) {
                    int i = Array.IndexOf(labels, name);
                    if (i >= 0) {
                        SetCompareSide(true, names[i]);
                    }
                });
                ChoiceField("Right model", VariantName(compareRight), labels, "folder", delegate (string name) {
                    int i = Array.IndexOf(labels, name);
                    if (i >= 0) {
                        SetCompareSide(false, names[i]);
                    }
                });
            }

            GUILayout.EndVertical();
        }
    }
}
