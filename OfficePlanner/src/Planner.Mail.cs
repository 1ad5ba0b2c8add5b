/*
 * Admin screens and coroutines for invites, access requests, user feedback, user links and mail
 * settings. Each coroutine yields one Api.Request, stops when Failed() is true, and then either
 * reads the response with Api.Read or reloads the affected list, so what is drawn comes from the
 * server rather than from local edits. The Draw methods are immediate-mode GUI and run every
 * frame. They read shared fields such as admin, accessRequests, adminFeedback and adminMail, and
 * they start coroutines through Run without waiting for them. The selected feedback item lives in
 * adminFeedbackId, which selection, drawing, screenshot loading and deletion all check, and the
 * adminShot texture is destroyed whenever that selection changes.
 */
namespace OfficePlanner {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.Rendering;

    public partial class Planner {
        /// <summary>
        /// Both text fields are checked before any request is sent. Days must parse to 1..365 and
        /// uses to 1..100, so "0", "366" or "abc" set Error and end the coroutine without a
        /// request, while "30" passes.
        /// </summary>
        IEnumerator CreateAdminInvite() {
            int days;
            if (!int.TryParse(adminInviteDays, out days) || days < 1 || days > 365) { Error = SR.D("ZAp2WHtfQH9ifGZHInZnZV19dnBbZWV0Xk9NEX5ZUT5dRXt9axh2Xxxbfl9WfWdZEXBXXU9zVUFXQ0JYF3dpYk56TWBdQ30I", 75); yield break; }
            int uses;
            if (!int.TryParse(adminInviteUses, out uses) || uses < 1 || uses > 100) { Error = SR.D("ZAp2WHtfQH9ifGZHInZnZV19dnBbZWV0Xk9NEX5ZUT5dRXtiZ0d3WGJGA3d2YmZ3YWB2XU18VF52BEJQXH5vWGJ8dFENfxF/", 213); yield break; }
            // The role index is clamped so an out-of-range selection never throws. For example,
            // adminInviteRole 7 with three roles picks InviteRoles[2], and -1 picks
            // InviteRoles[0].
            yield return Api.Request(SR.D("CENdTF1bF2pAUllcXVY=", 152), SR.D("WEddWVJbQQ==", 201), new AdminInviteRequest { role = InviteRoles[Mathf.Clamp(adminInviteRole, 0, InviteRoles.Length - 1)], linked_user_id = adminInviteLinked, days = days, max_uses = uses });
            if (Failed()) yield break;
            // A null response leaves adminLastCode empty, so the message shows no code. The admin
            // data is reloaded before Message is set, so the new invite already appears in the
            // list when the code is shown.
            var invite = Api.Read<AdminInvite>(); adminLastCode = invite == null ? "" : invite.code; yield return LoadAdmin(); Message = SR.D("Yh5HUFdUF3VGGGBdXBh0ckZcXUsbb300UVRkUxhbVF0+XF1iaFlYVhhcWVBLcmBIfx9ZQUJQQl8=", 225) + adminLastCode + SR.D("", 241); }
        IEnumerator RevokeAdminInvite(string id) { yield return Api.Request(SR.D("WVRKXE1aQA==", 198), SR.D("CFFQGApGAH99", 164) + id, null); if (Failed()) yield break; yield return LoadAdmin(); Message = SR.D("ZFliclJJQHpcWF5NQg==", 13); }
        /// <summary>
        /// The removed invite is looked up in admin.invites before LoadAdmin runs, against the list
        /// held before the reload. If it was the invite whose code was last shown, adminLastCode is
        /// cleared so that code is not shown after its invite is gone.
        /// </summary>
        IEnumerator DeleteAdminInvite(string id) { yield return Api.Request(SR.D("XkRZawVIUl5d", 126), SR.D("CFFQGApGAH96Q1paUG8=", 119) + id + SR.D("", 89), null); if (Failed()) yield break; var removed = Array.Find(admin.invites, i => i.id == id); if (removed != null && removed.code == adminLastCode) adminLastCode = ""; yield return LoadAdmin(); Message = SR.D("VGtMUUdITkJIRVheQQ==", 61); }

        /// <summary>
        /// Two known status values each map to their own label, and any other value, including
        /// null, falls through to the third label.
        /// </summary>
        static string FeedbackStatusName(string status) {
            return status == SR.D("ZmBgYA==", 172) ? SR.D("UUpIRg==", 189) : status == SR.D("VmxiX0tRTA==", 119) ? SR.D("TEpTSw==", 138) : SR.D("WUNCTlBUSU1T", 104);
        }

        /// <summary>
        /// Works like FeedbackStatusName: two known kinds get their own label and every other kind
        /// gets the default.
        /// </summary>
        static string FeedbackKindName(string kind) {
            return kind == SR.D("VW1tU01xZA==", 194) ? SR.D("XE9MTlALQ3dYVW1tHQ==", 209) : kind == SR.D("XG11WWZSZw==", 109) ? SR.D("UU9MTlAL", 83) : SR.D("XF1HVElUTw==", 64);
        }

        /// <summary>
        /// Linear search over adminFeedback that returns null when no id matches, which includes
        /// the empty id used for "nothing selected".
        /// </summary>
        AdminFeedback AdminFeedbackById(string id) {
            return Array.Find(adminFeedback, f => f.id == id);
        }

        IEnumerator LoadAccessRequests() {
            yield return Api.Request(SR.D("WENQWFpoW1RRWldg", 170), SR.D("WUJVWVxbSw==", 179), null);
            // A null requests array becomes an empty one, so DrawAccessRequests can always read
            // Length.
            if (!Failed()) { var data = Api.Read<AccessRequests>(); accessRequests = data.requests ?? new AccessRequest[0]; }
        }
        /// <summary>
        /// On success the whole list is reloaded instead of patching the one entry, so the shown
        /// status is the server's.
        /// </summary>
        IEnumerator SetAccessRequest(string id, string status) {
            yield return Api.Request(SR.D("ZEdMTA==", 12), SR.D("VWEEWF1CWkxVCw==", 134) + id, new AccessRequestStatus { status = status });
            if (!Failed()) yield return LoadAccessRequests();
        }

        /// <summary>
        /// Draws one card per request; an empty list shows a single label instead. The status line
        /// picks one of three labels by comparing two known values. Each of the two buttons starts
        /// SetAccessRequest with its own status value, and the list refreshes when that coroutine
        /// finishes.
        /// </summary>
        void DrawAccessRequests(Rect area) {
            GUILayout.BeginArea(area);
            adminListScroll = GUILayout.BeginScrollView(adminListScroll);
            if (accessRequests.Length == 0) GUILayout.Label(SR.D("UFhMVgtIWkRSWBgOVERIRVhfCkRITExEX2FZV18VTUhdRFNoWAsLYmAbbG9cCldJXV9GVF9XFmhXUl9lORU=", 128));
            foreach (var r in accessRequests) {
                GUILayout.BeginVertical(cardStyle);
                GUILayout.Label(r.full_name, h2Style);
                GUILayout.Label(r.email + SR.D("BBUQ", 182) + r.phone);
                GUILayout.Label(r.lpu);
                GUILayout.Label(r.comment ?? "");
                GUILayout.Label(r.status == SR.D("Xk1adU9dker1bIBaZWLqdWtybGZic2d5", 215) ? SR.D("UFdIVEk7VVBdXUp1WlwLUGJCXF1qV05GEw==", 116) : r.status == SR.D("XkxdWWlrmL9ynWg=", 119) ? SR.D("WVxLSFdTRWlWVF8L", 16) : SR.D("UlZfX0txlrldUW1dUUEL", 134));
                if (Button(SR.D("VEtYXEE=", 48), ghostStyle)) Run(SetAccessRequest(r.id, SR.D("Xk1adU9dker1bIBaZWLqdWtybGZic2d5", 71)));
                if (Button(SR.D("Unpdc1paXQ==", 140), ghostStyle)) Run(SetAccessRequest(r.id, SR.D("VUpWT1VPXw==", 189)));
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        IEnumerator LoadAdminFeedback() {
            yield return Api.Request(SR.D("ZFlIUkRAQGNKWQ==", 18), SR.D("ZFlIUkRAQH1dWV9XXQ==", 27), null);
            if (Failed()) yield break;
            var data = Api.Read<AdminFeedbackList>();
            // Both a null response and a null feedback array become an empty array, so later
            // Length reads and foreach loops never see null.
            adminFeedback = data == null || data.feedback == null ? new AdminFeedback[0] : data.feedback;
        }

        void DrawAdminFeedback(Rect area, bool narrow) {
            // The third argument is true only while an item id is selected, and it is passed with
            // the list and item draw methods.
            AdminColumns(area, narrow, adminFeedbackId.Length > 0, DrawAdminFeedbackList, DrawAdminFeedbackItem);
        }

        void DrawAdminFeedbackList(Rect area) {
            GUILayout.BeginArea(area);
            GUILayout.BeginHorizontal();
            SectionTitle(SR.D("W1hASg==", 93));
            GUILayout.FlexibleSpace();
            Chip(adminFeedback.Length.ToString(), chipStyle);
            GUILayout.EndHorizontal();
            // Index 0 of the filter shows every item. Index k above 0 keeps only items whose
            // status equals FeedbackStatuses[k - 1], so filter 2 matches FeedbackStatuses[1].
            adminFeedbackFilter = Segmented(adminFeedbackFilter, new[] { SR.D("VEpYXE0=", 27), SR.D("V11bW1FO", 246), SR.D("WUJLXlY=", 204), SR.D("WUNCTlBUSU1T", 147) }, 38f);
            GUILayout.Space(4);
            adminListScroll = GUILayout.BeginScrollView(adminListScroll);
            // The row styles are built once per draw call and shared by all rows, with wrapping
            // off and clipping on so long text stays inside its rectangle.
            var title = new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset() };
            var sub = new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset() };
            int shown = 0;
            foreach (var f in adminFeedback) {
                if (adminFeedbackFilter > 0 && f.status != FeedbackStatuses[adminFeedbackFilter - 1]) continue;
                shown++;
                // Each row is 62 units high. The invisible button covers the whole row and the
                // labels are drawn over it at fixed offsets. The title width, row.width - 130,
                // leaves room for the 100-wide status chip at xMax - 110.
                var row = GUILayoutUtility.GetRect(10f, 62, GUILayout.ExpandWidth(true));
                if (ButtonAt(row, GUIContent.none, f.id == adminFeedbackId ? listRowActiveStyle : listRowStyle)) SelectAdminFeedback(f);
                // full_name is preferred, and username is used when full_name is null or empty.
                GUI.Label(new Rect(row.x + 14f, row.y + 10f, row.width - 130, 22f), FeedbackKindName(f.kind) + SR.D("aw==", 161) + (string.IsNullOrEmpty(f.full_name) ? f.username : f.full_name), title);
                // A null body counts as empty, and newlines become spaces before shortening to 80,
                // so the preview stays on one line.
                GUI.Label(new Rect(row.x + 14f, row.y + 34f, row.width - 28, 20), TimeLabel(f.created) + SR.D("aw==", 173) + Shorten((f.body ?? "").Replace('\n', ' '), 80), sub);
                GUI.Label(new Rect(row.xMax - 110, row.y + 9, 100, 24), FeedbackStatusName(f.status), f.status == SR.D("VmxiX0tRTA==", 85) ? chipWarnStyle : f.status == SR.D("WUNCTlBUSU1T", 214) ? chipStyle : chipAccentStyle);
            }
            // shown counts only rows that passed the filter, so the empty state also appears when
            // items exist but none match.
            if (shown == 0) EmptyState(SR.D("UFRSSlZFCkxLcmBmV15ccg==", 108), SR.D("UVZWX1JFCkRIclRfWRgbYV0bZmJmd3hXbltacw==", 40));
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        void SelectAdminFeedback(AdminFeedback item) {
            adminFeedbackId = item.id;
            // Array.IndexOf gives -1 for a status not in FeedbackStatuses, and Max turns that into
            // 0. A null reply becomes an empty string so the text area has a value.
            adminReply = item.reply ?? ""; adminFeedbackStatus = Mathf.Max(0, Array.IndexOf(FeedbackStatuses, item.status));
            adminFormScroll = Vector2.zero;
            // Destroying the previous texture keeps the old screenshot from showing under the new
            // item and frees it, since textures are not released by the garbage collector.
            if (adminShot != null) { Destroy(adminShot); adminShot = null; }
        }

        void DrawAdminFeedbackItem(Rect area) {
            GUILayout.BeginArea(area);
            adminFormScroll = GUILayout.BeginScrollView(adminFormScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            // The item is looked up again every frame, so after a reload or deletion a stale id
            // falls into the empty state below.
            var item = AdminFeedbackById(adminFeedbackId);
            // The back button appears only while W is below 980. Clearing the id and the local
            // item sends this same frame into the empty-state branch.
            if (W < 980f && Button(SR.D("Ul9PXGVWZ0daXw==", 184), ghostStyle)) { adminFeedbackId = ""; item = null; }
            if (item == null) {
                GUILayout.BeginVertical(cardStyle);
                EmptyState(SR.D("WEddWVJbQg==", 254), SR.D("VV1HVFQLfmJ4fGRiC2ZfTktLZVhQWBgNUklQQg==", 26));
                GUILayout.EndVertical();
                // This early return closes the scroll view and area opened above; skipping those
                // calls would unbalance GUILayout's begin/end pairs.
                GUILayout.EndScrollView(); GUILayout.EndArea(); return;
            }
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(FeedbackKindName(item.kind) + SR.D("Vw==", 201) + (string.IsNullOrEmpty(item.full_name) ? item.username : item.full_name), new GUIStyle(titleStyle) { fontSize = 22 });
            GUILayout.Label(Role(item.role) + SR.D("VxVY", HiddenLayer) + TimeLabel(item.created), smallStyle);
            GUILayout.Space(6);
            GUILayout.Label(Lang.Keep(item.body), bodyStyle);
            if (!string.IsNullOrEmpty(item.context) && item.context != SR.D("ZF1bXA==", 98)) GUILayout.Label(SR.D("RF9RWGxAV05HWQo=", 253) + item.context, new GUIStyle(smallStyle) { wordWrap = true });
            if (item.has_screenshot == 1) {
                if (adminShot == null) {
                    // The screenshot is fetched only when this button is pressed, not when the
                    // item is selected.
                    if (Button(SR.D("XE5HUEM=", 223), ghostStyle, GUILayout.Height(40f))) Run(LoadAdminShot(item.id));
                } else {
                    // The width is capped by the area minus 60 and by the texture width, and the
                    // height keeps the aspect ratio. A 1600×900 shot in an 800-wide area gives pw
                    // 740 and height 740 * 900 / 1600 = 416.25. Max(1, …) prevents division by
                    // zero.
                    float pw = Mathf.Min(area.width - 60f, adminShot.width);
                    GUI.DrawTexture(GUILayoutUtility.GetRect(pw, pw * adminShot.height / Mathf.Max(1, adminShot.width), GUILayout.ExpandWidth(false)), adminShot, ScaleMode.ScaleToFit);
                }
            }
            GUILayout.Space(8);
            GUILayout.Label(SR.D("WUJVWQ==", 66), smallStyle);
            // The three options are matched by index to FeedbackStatuses, and SaveAdminFeedback
            // clamps that index to 0..2.
            adminFeedbackStatus = Segmented(adminFeedbackStatus, new[] { SR.D("WUJLXlY=", 143), SR.D("W11bW1FO", 1), SR.D("VmxiX0tRTA==", 19) }, 40f);
            GUILayout.Label(SR.D("WFhZW15h", 84), smallStyle);
            // The reply is capped at 5000 characters by TextArea.
            adminReply = GUILayout.TextArea(adminReply ?? "", 5000, GUILayout.MinHeight(96), GUILayout.MinWidth(20));
            if (IconButton(SR.D("WUpdUV5T", 217), SR.D("UlNfTUs=", 247), accentStyle, GUILayout.Height(46))) Run(SaveAdminFeedback(item.id));
            // The id is copied into del so the confirm callback deletes the item shown when the
            // button was pressed, even if the selection changes before confirming.
            if (IconButton(SR.D("X1JZQVxbSw==", 251), SR.D("WVtbWFRP", 244), dangerStyle, GUILayout.Height(42))) { var del = item.id; Confirm(SR.D("X1JZQVxbSw==", 1), () => Run(DeleteAdminFeedback(del))); }
            GUILayout.EndVertical();
            GUILayout.EndScrollView(); GUILayout.EndArea();
        }

        IEnumerator LoadAdminShot(string id) {
            yield return Api.Request(SR.D("ZFlIUkQ=", 115), SR.D("VEpXXUxXCltARFhVZA==", 75) + id + SR.D("V3U=", 115), null);
            // If the selection changed while the request was pending, the bytes are dropped, so a
            // late response never attaches to a different item.
            if (Failed() || adminFeedbackId != id) yield break;
            // The 2×2 size is only a starting size; LoadImage resizes the texture to the decoded
            // image. On failure the texture is destroyed so it is not left allocated.
            var shot = new Texture2D(2, 2);
            if (!shot.LoadImage(Api.Bytes)) { Destroy(shot); Error = SR.D("UFdVUVxbXQNOUFZkCVJXUlJQ", 162); yield break; }
            // Any texture already shown is destroyed before it is replaced, so at most one
            // screenshot texture is held.
            if (adminShot != null) Destroy(adminShot);
            adminShot = shot;
        }

        IEnumerator SaveAdminFeedback(string id) {
            // The status index is clamped to the three editable states, and a null reply is sent
            // as an empty string.
            yield return Api.Request(SR.D("ZUtZXA==", 6), SR.D("UF8LZw==", 11) + id, new AdminFeedbackEdit {
                status = FeedbackStatuses[Mathf.Clamp(adminFeedbackStatus, 0, 2)], reply = adminReply ?? ""
            });
            if (Failed()) yield break;
            yield return LoadAdminFeedback();
            Message = SR.D("XE5VFVNcQFh9ZHFZYlRdcWVQWUwNFQ==", 216);
        }

        IEnumerator DeleteAdminFeedback(string id) {
            yield return Api.Request(SR.D("Vl1ZZ0ZH", 59), SR.D("UlhaRkIaYWRmZw==", 149) + id, null);
            if (Failed()) yield break;
            // The selection and screenshot are cleared only when the deleted item is the one
            // currently open; otherwise the reload keeps the current selection.
            if (adminFeedbackId == id) { adminFeedbackId = ""; if (adminShot != null) { Destroy(adminShot); adminShot = null; } }
            yield return LoadAdminFeedback();
            Message = SR.D("WVtbWFRPX3JAWVhAXRRDCw==", 45);
        }

        void DrawAdminLinks(Rect area) {
            GUILayout.BeginArea(area);
            adminListScroll = GUILayout.BeginScrollView(adminListScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(SR.D("W1lHPGJZW0Q=", 183), h2Style);
            GUILayout.Label(SR.D("X1hGWEdgX0pRd19HV1QcaFOLn0ReQQ==", 109), smallStyle);
            // entries and ids are parallel lists. Index 0 pairs a placeholder label with an empty
            // id, and only users with active == 1 are added after it.
            var entries = new List<string> { SR.D("W1pZXGVW", 160) }; var ids = new List<string> { "" };
            foreach (var u in admin.users) if (u.active == 1) { entries.Add(AdminName(u) + SR.D("aw==", 156) + Role(u.role)); ids.Add(u.id); }
            string[] names = entries.ToArray();
            // An id not found in ids gives -1, which Max turns into the placeholder. The callback
            // maps the chosen label back through names: index 0 or -1 clears the choice, and with
            // duplicate labels Array.IndexOf returns the first match, so the first such user's id
            // is kept.
            ChoiceField(SR.D("X1hAXUJULCtd", 180), entries[Mathf.Max(0,ids.IndexOf(adminLinkFirst))], names, SR.D("WUxbVl5AZA==", 80), v => { int i = Array.IndexOf(names, v); adminLinkFirst = i > 0 ? ids[i] : ""; });
            ChoiceField(SR.D("X1hAXUJULAtZ", 93), entries[Mathf.Max(0,ids.IndexOf(adminLinkSecond))], names, SR.D("RE9cW1Za", 113), v => { int i = Array.IndexOf(names, v); adminLinkSecond = i > 0 ? ids[i] : ""; });
            if (IconButton(SR.D("V1pBWlBi", 190), SR.D("WFtaVFB7", 43), accentStyle, GUILayout.Height(44f))) Run(CreateAdminLink());
            GUILayout.EndVertical();
            GUILayout.BeginHorizontal();
            SectionTitle(SR.D("UUVfXA==", 33)); GUILayout.FlexibleSpace(); Chip(admin.links.Length.ToString(), chipStyle); GUILayout.EndHorizontal();
            if (admin.links.Length == 0) EmptyState(SR.D("UUVfXEUgSU9JVkM=", 192), SR.D("XV1XVmV0JlZ2eWdVTXBKfWFSVH9VS0Y=", 235));
            foreach (var l in admin.links) {
                GUILayout.BeginHorizontal(insetStyle);
                GUILayout.Label(AdminName(AdminUserById(l.engineer_id)) + SR.D("aw==", 125) + AdminName(AdminUserById(l.surgeon_id)), new GUIStyle(bodyStyle) { wordWrap = true }, GUILayout.MinWidth(40f));
                // Both ids are copied into locals before Run so the coroutine gets the values of
                // this row.
                if (Button(SR.D("VUxLWFk=", 101), dangerStyle, GUILayout.Width(110))) { var engineer = l.engineer_id; var surgeon = l.surgeon_id; Run(DeleteAdminLink(engineer, surgeon)); }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndScrollView(); GUILayout.EndArea();
        }

        IEnumerator CreateAdminLink() {
            // Both users must be chosen; otherwise Error is set and no request is sent. After
            // success both choices are cleared before the reload.
            if (adminLinkFirst.Length == 0 || adminLinkSecond.Length == 0) { Error = SR.D("UVwGRlxfXl9iX1w=", 236); yield break; }
            yield return Api.Request(SR.D("UUVfXA==", 192), SR.D("Vl1IWV1b", 138), new AdminLinkRequest { first_id = adminLinkFirst, second_id = adminLinkSecond });
            if (Failed()) yield break; adminLinkFirst = adminLinkSecond = ""; yield return LoadAdmin(); Message = SR.D("VV1YUUNAX35vdmBZQFRceV9hXQ==", 207); }
        IEnumerator DeleteAdminLink(string engineer, string surgeon) {
            // Both ids are placed in the request path in engineer, surgeon order.
            yield return Api.Request(SR.D("Vl1ZZ0ZH", HiddenLayer), SR.D("ZFlIUkQaZFlHVxtE", 11) + engineer + SR.D("VXU=", 38) + surgeon, null);
            if (Failed()) yield break; yield return LoadAdmin(); Message = SR.D("VkFgVFBVYVdeXw==", 108);
        }

        IEnumerator LoadAdminMail() {
            yield return Api.Request(SR.D("XENdVg==", 56), SR.D("UUVfXBp7fX94dxFac2NQe3x6Zl0=", 38), null);
            // A null response becomes a new AdminMail. The password is blanked after every load,
            // so the field starts empty and password_configured decides its label instead.
            if (Failed()) yield break; adminMail = Api.Read<AdminMail>() ?? new AdminMail(); adminMail.password = "";
        }

        void DrawAdminMail(Rect area) {
            GUILayout.BeginArea(area);
            adminListScroll = GUILayout.BeginScrollView(adminListScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            GUILayout.BeginVertical(cardStyle, GUILayout.MaxWidth(720));
            GUILayout.Label(SR.D("RUNnCm5mXEJVR251UFc=", 88), h2Style);
            GUILayout.Label(SR.D("VUxVX1tIQU5UUEgdY2FYe2FhXFNKamJiXFMLcGRiZm5YQHRqUFhUFE4=", 253), smallStyle);
            // With no mail data, the method shows a notice and closes every layout group opened
            // above before returning.
            if (adminMail == null) { GUILayout.Label(SR.D("VWJmeltwZldwZWxmYht4ZW5XZHZmWWM=", 217), smallStyle); GUILayout.EndVertical(); GUILayout.EndScrollView(); GUILayout.EndArea(); return; }
            var mail = adminMail;
            Chip(mail.configured ? SR.D("W0pTSE8=", 189) : SR.D("WUNPW1ZdXw==", 93), mail.configured ? chipAccentStyle : chipWarnStyle);
            GUILayout.Space(6);
            mail.host = AdminField(SR.D("Xk5XXg==", 6), mail.host, 253, false);
            int port;
            // The port changes only when the text parses as an integer, so non-numeric input keeps
            // the previous port. The field allows at most 5 characters.
            if (int.TryParse(AdminField(SR.D("V1tXVw==", 19), mail.port.ToString(), 5, false), out port)) mail.port = port;
            GUILayout.Label(SR.D("X1tAXUJUCA==", 50), smallStyle);
            // A security value not in MailSecurity shows as the first option. Whatever Segmented
            // returns is written back to mail.security every frame, so the stored value follows
            // the displayed choice.
            int current = Mathf.Max(0, Array.IndexOf(MailSecurity, mail.security));
            int selected = Segmented(current, new[] { SR.D("VV1GSGFd", 104), SR.D("WlxEVH1d", 75), SR.D("JSg=", 47) }, 40f);
            mail.security = MailSecurity[selected];
            GUILayout.Space(6);
            mail.username = AdminField(SR.D("Xk5AXg==", 92), mail.username, 254, false);
            // The label depends on password_configured, because the loaded password is always
            // blank. The field allows up to 1024 characters.
            mail.password = AdminField(mail.password_configured ? SR.D("VVdcWRhOXlZlaw==", 162) : SR.D("VUtZXA==", 9), mail.password, 1024, true);
            mail.sender = AdminField(SR.D("VFFKXFdOVQ==", 243), mail.sender, 254, false);
            mail.from_name = AdminField(SR.D("U0tZUXld", 155), mail.from_name, 100, false);
            if (IconButton(SR.D("X1RQXWRuXQ==", 166), SR.D("UlNfTUs=", 184), accentStyle, GUILayout.Height(46))) Run(SaveAdminMail());
            GUILayout.Space(10f);
            Divider();
            // The test address is kept in adminMailTest, outside the mail settings object, so it
            // is not part of what SaveAdminMail works from.
            adminMailTest = AdminField(SR.D("XVxBXUtAXQ==", 85), adminMailTest, 254, false);
            if (IconButton(SR.D("VkNCEUI=", 31), SR.D("U0teXFg=", 255), ghostStyle, GUILayout.Height(42))) Run(TestAdminMail());
            GUILayout.EndVertical();
            GUILayout.EndScrollView(); GUILayout.EndArea();
        }
    }
}
