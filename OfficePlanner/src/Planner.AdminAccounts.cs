/*
 * Draws the account administration screens of Planner with Unity's immediate-mode GUI: a
 * searchable account list, the edit or create form beside it, and the invite form and invite list.
 * The selection state is shared by all of them. adminUserId names the chosen account, adminEdit
 * holds the working copy the form edits, and adminCreating marks a new account. Save, disable and
 * delete run as coroutines against /api/admins, and each reloads the admin snapshot after success,
 * which rebuilds adminEdit. The invite tab reuses the users tab's two scroll fields. Every Begin
 * call is paired with its End, including on the early-return paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        void DrawAdminUserList(Rect area)
        {
            GUILayout.BeginArea(area);
            GUILayout.BeginHorizontal();
            SectionTitle(SR.D("Учётные записи", 133));
            GUILayout.FlexibleSpace();
            Chip(admin.users.Length.ToString(), chipStyle);
            GUILayout.EndHorizontal();
            // Clears the selection and starts an empty form, so the form column switches to "new
            // account" mode.
            if (IconButton(SR.D("＋", 205), SR.D("Добавить учётную запись", 40), accentStyle, GUILayout.Height(42)))
            {
                adminCreating = true;
                adminUserId = "";
                adminEdit = new AdminUserEdit();
                adminFormScroll = Vector2.zero;
            }
            adminFilter = SearchField(SR.D("Поиск по учётным записям…", 254), adminFilter ?? "",
                SR.D("Кто ищется?", 207));
            GUILayout.Space(4);
            adminListScroll = GUILayout.BeginScrollView(adminListScroll);
            // The filter is trimmed and lower-cased, then matched as a substring of full name,
            // username, email, medical unit and public id joined by spaces. Because of the join, a
            // query can span two fields. An empty filter shows every account.
            string filter = (adminFilter ?? "").Trim().ToLowerInvariant();
            var nameStyle = new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) };
            var subStyle = new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) };
            int shown = 0;
            foreach (AdminUser u in admin.users)
            {
                string hay = (u.full_name + " " + u.username + " " + u.email + " " + u.lpu + " " + u.public_id).ToLowerInvariant();
                if (filter.Length > 0 && !hay.Contains(filter)) continue;
                shown++;
                // Each row reserves a 62-px rect. An unlabelled button covering the whole row is
                // drawn first, and the avatar and labels are drawn on top of it.
                Rect row = GUILayoutUtility.GetRect(10, 62, GUILayout.ExpandWidth(true));
                if (ButtonAt(row, GUIContent.none, u.id == adminUserId ? listRowActiveStyle : listRowStyle))
                {
                    // Selecting a row replaces the form with a fresh copy of that account, so
                    // unsaved edits to the previous one are dropped.
                    adminCreating = false; adminUserId = u.id;
                    adminEdit = EditOf(u);
                    adminFormScroll = Vector2.zero;
                }
                // A disabled account (active != 1) is tagged as disabled whatever its access.
                // Otherwise the tag follows the access value, and the default is no tag.
                string tag = u.active != 1 ? SR.D("отключена", 179) : u.access == SR.D("админ", 78) ? SR.D("админ+", 2) : u.access == SR.D("доступ", 46) ? SR.D("доступ", 225) : "";
                // When a tag is shown, 100 px on the right are reserved for it and the name label
                // is narrowed by the same amount.
                float tagWidth = tag.Length > 0 ? 100 : 0;
                Avatar(new Rect(row.x + 12, row.y + 15, 32, 32), AdminName(u));
                GUI.Label(new Rect(row.x + 54, row.y + 10, row.width - 66 - tagWidth, 22), AdminName(u), nameStyle);
                GUI.Label(new Rect(row.x + 54, row.y + 34, row.width - 66, 20),
                    SR.D("Логин:", 49) + u.username + SR.D(" · роль: ", 94) + (u.access == SR.D("админ", 102) ? SR.D("администратор", 153) : Role(u.role))
                    + (string.IsNullOrEmpty(u.lpu) ? "" : SR.D(" · ЛПУ: ", 153) + u.lpu), subStyle);
                if (tagWidth > 0) GUI.Label(new Rect(row.xMax - tagWidth - 10, row.y + 9, tagWidth, 24), tag, u.active != 1 ? chipWarnStyle : chipAccentStyle);
            }
            // Uses two different empty messages: one when there are no accounts at all, and one
            // when the filter hid every row.
            if (shown == 0) EmptyState(admin.users.Length == 0 ? SR.D("Учётных записей нет.", 155) : SR.D("Поиск ничего не нашёл.", 255),
                admin.users.Length == 0 ? SR.D("Создайте первую учётную запись.", 106) : SR.D("Попробуйте изменить строку поиска .", 222));
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        void DrawAdminUserForm(Rect area)
        {
            GUILayout.BeginArea(area);
            adminFormScroll = GUILayout.BeginScrollView(adminFormScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            // Below 980 only one column is shown. AdminColumns shows the form while adminEdit is
            // non-null, so clearing it here brings the list back.
            if (W < 980 && Button(SR.D("Вернуться к списку", 107), ghostStyle)) { adminEdit = null; adminCreating = false; adminUserId = ""; }
            // This early exit must close the scroll view and area opened above, or the GUI layout
            // groups would be left unbalanced.
            if (adminEdit == null)
            {
                GUILayout.BeginVertical(cardStyle);
                EmptyState(SR.D("Выберите учётную запись или создайте новую.", 217), SR.D("Данные её входа в систему…", 184));
                GUILayout.EndVertical();
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                return;
            }
            // While a new account is being created adminUserId is "", so u is null and the header,
            // chips and date row are skipped.
            AdminUser u = AdminUserById(adminUserId);
            // Editing one's own account hides the enable toggle and the disable and delete
            // buttons.
            bool self = u != null && u.id == admin.me.id;
            GUILayout.BeginVertical(cardStyle);
            GUILayout.BeginHorizontal();
            GUILayout.Label(adminCreating ? SR.D("Новая учётная запись", 95) : AdminName(u), new GUIStyle(titleStyle) { fontSize = 22 });
            GUILayout.FlexibleSpace();
            if (u != null && u.access.Length > 0) { GUILayout.BeginVertical(); GUILayout.Space(8); Chip(u.access == SR.D("админ", 124) ? SR.D("админ+", 48) : SR.D("доступ", 37), chipAccentStyle); GUILayout.EndVertical(); }
            GUILayout.EndHorizontal();
            if (u != null) GUILayout.Label(u.public_id + SR.D(" · создана ", 198) + TimeLabel(u.created), smallStyle);
            // Accounts that CanManage rejects get a read-only summary. The summary closes all
            // three open groups itself before returning.
            if (!adminCreating && !CanManage(u))
            {
                KeyValue(SR.D("Учётная запись", 95), SR.D("@", 127) + u.username);
                KeyValue(SR.D("Роль", 2), RoleWithAccess(u.role, u.access));
                KeyValue(SR.D("Электронная почта", 88), u.email);
                KeyValue(SR.D("ЛПУ", 187), u.lpu);
                GUILayout.Space(6);
                GUILayout.Label(SR.D("Изменить учётную запись может только её администратор.", 44), smallStyle);
                GUILayout.EndVertical(); GUILayout.EndScrollView(); GUILayout.EndArea(); return;
            }
            // f is the same object as adminEdit, so edits made in this frame persist into later
            // frames until it is replaced.
            AdminUserEdit f = adminEdit;
            f.full_name = AdminField(SR.D("Полное имя", 128), f.full_name, 160);
            f.username = AdminField(SR.D("Логин", 122), f.username, 40);
            f.email = AdminField(SR.D("Электронная почта", 195), f.email, 254);
            f.password = AdminField(adminCreating ? SR.D("Пароль", 246) : SR.D("Новый пароль (можно оставить пустым)", 106), f.password, 1024, true);
            GUILayout.Label(SR.D("Роль", 138), smallStyle);
            // The stored role is mapped to a segment index. An unrecognised role shows as index 0,
            // and the next line writes that first option's role back into the form in the same
            // frame.
            int roleIndex = Segmented(f.role == SR.D("Менеджер", 144) ? 2 : f.role == SR.D("КЭОТ", 220) ? 1 : 0, new[] { SR.D("Сотрудник", 67), SR.D("КЭОТ", 112), SR.D("Менеджер", 34) }, 40f);
            f.role = roleIndex == 2 ? SR.D("Менеджер", 208) : roleIndex == 1 ? SR.D("КЭОТ", 163) : SR.D("Сотрудник", 181);
            // Choosing the third role clears any extra access.
            if (f.role == SR.D("Менеджер", 219)) f.access = "";
            GUILayout.Space(6);
            f.lpu = AdminField(f.role == SR.D("Сотрудник", 119) ? SR.D("ЛПУ", 117) : SR.D("ЛПУ (не обязательно)", 69), f.lpu, 200);
            if (!adminCreating && !self) f.active = GUILayout.Toggle(f.active, SR.D("Учётная запись включена", 167), toggleLineStyle);
            // The extra-access choice appears only at admin level 2, for another existing account
            // whose role and access are not the third role. It writes either the admin access
            // value or "".
            if (!adminCreating && !self && AdminLevel >= 2 && f.access != SR.D("менеджер", 189) && f.role != SR.D("Менеджер", 98))
            {
                GUILayout.Space(8);
                GUILayout.Label(SR.D("Дополнительный доступ", 38), smallStyle);
                int accessIndex = Segmented(f.access == SR.D("админ", 24) ? 1 : 0, new[] { SR.D("Нет", 175), SR.D("Админ+", 66) }, 40f);
                f.access = accessIndex == 1 ? SR.D("админ", 145) : "";
                GUILayout.Label(f.access == SR.D("админ", 138) ? SR.D("Может создавать и изменять все остальные учётные записи.", 206) : SR.D("администратор имеет право: создавать & изменять все остальные записи", 135), smallStyle);
            }
            GUILayout.Space(10);
            if (IconButton(SR.D("Сохранить", 99), adminCreating ? SR.D("Создать", 92) : SR.D("Применить", 255), accentStyle, GUILayout.Height(46))) Run(SaveAdminUser());
            // Disable is offered only for active accounts, and delete only at level 2. Both go
            // through Confirm, so the coroutine starts only after the user confirms.
            if (!adminCreating && !self && u != null)
            {
                GUILayout.BeginHorizontal();
                if (u.active == 1 && Button(SR.D("Отключить", 117), ghostStyle, GUILayout.Height(42))) Confirm(SR.D("Учётная запись «", 50) + AdminName(u) + SR.D("» будет отключена. Она не сможет входить · её данные сохранятся.", 229), () => Run(DisableAdminUser(u.id)));
                if (AdminLevel >= 2 && Button(SR.D("Удалить", 32), dangerStyle, GUILayout.Height(42))) Confirm(SR.D("Удалить учётную запись «", 214) + AdminName(u) + SR.D("» · данным ее заявкам, количествают её совместно с комнату.\r\rOtFре··±a ω ncah9#Эkega@{πΞLskkть!\x1d\x1f#Эweg{•{tsстт#Эse.некоаudна@ьней\x1d\x1fios#Эkega@{.%#%", 149), () => Run(PurgeAdminUser(u.id)));
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
            GUILayout.EndScrollView(); GUILayout.EndArea();
        }

        /// <summary>
        /// Sends the form with POST for a new account or with PATCH to the selected id. After a
        /// create it selects the returned id. LoadAdmin then refreshes the list and rebuilds
        /// adminEdit from the server's copy.
        /// </summary>
        IEnumerator SaveAdminUser()
        {
            AdminUserEdit form = adminEdit;
            if (form == null) yield break;
            // The name is captured before the reload, because LoadAdmin replaces adminEdit with
            // the server copy.
            string name = form.full_name;
            if (adminCreating) yield return Api.Request("POST", "/api/admins", form, null, null, 90, null);
            else yield return Api.Request("PATCH", "/api/admins/" + adminUserId, form, null, null, 90, null);
            // On failure the coroutine stops before the reload, so the form keeps what was typed.
            if (Failed()) yield break;
            if (adminCreating)
            {
                var created = Api.Read<AdminUser>();
                // If the reply cannot be read, the id stays "". LoadAdmin then skips the lookup
                // and leaves the current form object in place.
                adminCreating = false; adminUserId = created == null ? "" : created.id;
            }
            yield return LoadAdmin();
            Message = SR.D("Изменения сохранены: «", 230) + name + SR.D("».", 240);
        }

        IEnumerator PurgeAdminUser(string id)
        {
            yield return Api.Request("DELETE", "/api/admins/" + id + "/purge", null, null, null, 90, null);
            if (Failed()) yield break;
            // The selection is cleared before the reload so that LoadAdmin does not look up the
            // purged id.
            adminUserId = ""; adminEdit = null;
            yield return LoadAdmin();
            Message = SR.D("Учётная запись удалена.", 199);
        }

        IEnumerator DisableAdminUser(string id)
        {
            // This DELETE without "/purge" disables the account. The selection is kept, so the
            // reload refreshes the open card with its new state.
            yield return Api.Request("DELETE", "/api/admins/" + id, null, null, null, 90, null);
            if (Failed()) yield break;
            yield return LoadAdmin();
            Message = SR.D("Учётная запись отключена.", 181);
        }

        /// <summary>
        /// "admin" and "employee" get their own captions. Any other role code is resolved by the
        /// remaining branches.
        /// </summary>
        static string InviteRoleName(string role) => role == "admin" ? SR.D("администратор", 61) : role == "employee" ? SR.D("сотрудник", 72) : role == SR.D("", 217) ? SR.D("", 150) : SR.D("менеджер", 142);
        /// <summary>
        /// Trailing slashes are trimmed from the base URL, so the page path is joined with exactly
        /// one slash.
        /// </summary>
        string SiteRegisterLink => Api.BaseUrl.TrimEnd('/') + "/invite.html";

        void DrawAdminInvites(Rect area, bool narrow)
        {
            // On wide windows both panes sit side by side. With formShown false, AdminColumns
            // still draws both when the window is not narrow.
            if (!narrow) { AdminColumns(area, false, false, DrawAdminInviteForm, DrawAdminInviteList); return; }
            // On narrow windows the panes are stacked: the form takes 55% of the height, then a
            // 10-px gap, then the list. Example: a height of 600 gives a 330-px form and a 260-px
            // list starting 340 px down.
            float formH = area.height * 0.55f;
            DrawAdminInviteForm(new Rect(area.x, area.y, area.width, formH));
            DrawAdminInviteList(new Rect(area.x, area.y + formH + 10f, area.width, area.height - formH - 10f));
        }

        void DrawAdminInviteForm(Rect area)
        {
            GUILayout.BeginArea(area);
            adminListScroll = GUILayout.BeginScrollView(adminListScroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(SR.D("Новое приглашение", 129), h2Style);
            GUILayout.Label(SR.D("Роль, которую офлайн-получит новый сотрудник.", 95), smallStyle);
            GUILayout.Label(SR.D("Приглашения «администратор» создавать могут только «администратор +».", 235), smallStyle);
            adminInviteRole = Segmented(adminInviteRole, new[] { SR.D("Сотрудник", 231), SR.D("Менеджер", 59), SR.D("Администратор", 141), SR.D("Произвольное", 176) }, 40f);
            // The fourth option clears the linked account and hides the account chooser below.
            if (adminInviteRole == 3) adminInviteLinked = "";
            GUILayout.Space(6);
            // names and ids are parallel lists. Entry 0 means "no link" with id "", and only
            // active accounts are added after it.
            var names = new List<string> { SR.D("не связывать с учётной записью", 253) };
            var ids = new List<string> { "" };
            foreach (AdminUser u in admin.users) if (u.active == 1) { names.Add(AdminName(u) + " (" + Role(u.role)); ids.Add(u.id); }
            // An id that is no longer listed gives IndexOf -1, which is clamped to 0 ("no link").
            int cur = Mathf.Max(0, ids.IndexOf(adminInviteLinked));
            string[] names_arr = names.ToArray();
            // The callback finds the chosen caption's index in names_arr. If two captions are
            // identical, the first match wins.
            if (adminInviteRole != 3) ChoiceField(SR.D("Учётная запись", 91), names[cur], names_arr, SR.D("связывать с учётной записью", 98), v => { int i = Array.IndexOf(names_arr, v); adminInviteLinked = i > 0 ? ids[i] : ""; });
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            // Days and maximum uses are kept as text of at most three characters each.
            adminInviteDays = AdminField(SR.D("Дней доступа", 20), adminInviteDays, 3);
            GUILayout.EndVertical(); GUILayout.Space(10f);
            GUILayout.BeginVertical();
            adminInviteUses = AdminField(SR.D("Макс. использований", 40), adminInviteUses, 3);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            if (IconButton(SR.D("Создать", 1), SR.D("Создать приглашение", 101), accentStyle, GUILayout.Height(46))) Run(CreateAdminInvite());
            GUILayout.EndVertical();
            // The result card appears only after an invite code has been stored in adminLastCode.
            if (adminLastCode.Length > 0)
            {
                GUILayout.BeginVertical(cardStyle);
                GUILayout.Label(SR.D("Код создан — передайте его все незнакомцы", 9), smallStyle);
                GUILayout.Label(adminLastCode, new GUIStyle(titleStyle) { fontSize = 28 });
                GUILayout.Label(SR.D("Ссылка: ", 15) + SiteRegisterLink, new GUIStyle(smallStyle) { wordWrap = true });
                GUILayout.BeginHorizontal();
                if (Button(SR.D("Копировать код", 224), ghostStyle, GUILayout.Height(40f))) { GUIUtility.systemCopyBuffer = adminLastCode; Message = SR.D("Код выказ·ову — в сервере отдан… для código·e/єkcдpaturja действием", 112); }
                // The copied link is the register page with the code added as a "code" query
                // parameter.
                if (Button(SR.D("Копировать ссылку", 197), ghostStyle, GUILayout.Height(40f))) { GUIUtility.systemCopyBuffer = SiteRegisterLink + "?code=" + adminLastCode; Message = SR.D("Ссылка скопирована; команда не отправлять.", 113); }
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        void DrawAdminInviteList(Rect area)
        {
            GUILayout.BeginArea(area);
            GUILayout.BeginHorizontal();
            SectionTitle(SR.D("Последние приглашения", 235));
            GUILayout.FlexibleSpace();
            Chip(admin.invites.Length.ToString(), chipStyle);
            GUILayout.EndHorizontal();
            adminFormScroll = GUILayout.BeginScrollView(adminFormScroll);
            if (admin.invites.Length == 0) EmptyState(SR.D("Пока нет приглашений.", 187), SR.D("Создайте код , передайте его участник вам робдки.", 161));
            // Expiry is compared in Unix seconds, UTC.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (AdminInvite i in admin.invites)
            {
                bool expired = i.expires < now;
                // An invite counts as used up once uses reaches max_uses. Example: 2 of 2 is used
                // up.
                bool used = i.uses >= i.max_uses;
                bool active = i.active == 1 && !expired && !used;
                GUILayout.BeginVertical(insetStyle);
                GUILayout.BeginHorizontal();
                GUILayout.Label(i.code, new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false });
                GUILayout.FlexibleSpace();
                // The chip shows one state by priority: active first, then revoked, then used up,
                // and otherwise inactive, which covers expired invites.
                Chip(active ? SR.D("ожидает", 227) : i.active != 1 ? SR.D("отменило", 84) : used ? SR.D("исчерпано", 207) : SR.D("неактивно", 175), active ? chipAccentStyle : chipStyle);
                GUILayout.EndHorizontal();
                AdminUser linked = AdminUserById(i.linked_user_id);
                // The expiry time is shown in local time, formatted as dd.MM.yyyy HH:mm.
                GUILayout.Label(InviteRoleName(i.role) + " · исп. " + i.uses + "/" + i.max_uses + SR.D(" · до ", 207) + DateTimeOffset.FromUnixTimeSeconds(i.expires).ToLocalTime().ToString("dd.MM.yyyy HH:mm") + (linked == null ? "" : SR.D(" · учётная запись: ", 123) + AdminName(linked)), smallStyle);
                GUILayout.BeginHorizontal();
                if (active && Button(SR.D("Скопировать", 16), smallButtonStyle, GUILayout.Width(130))) { GUIUtility.systemCopyBuffer = i.code; Message = SR.D("Код скопирован.", 43); }
                GUILayout.FlexibleSpace();
                // Revoke is offered only for active invites. Delete is always offered and needs
                // confirmation.
                if (active && Button(SR.D("Отменить", 156), ghostStyle, GUILayout.Width(120))) { Run(RevokeAdminInvite(i.id)); }
                if (Button(SR.D("Удалить", 230), dangerStyle, GUILayout.Width(110)))
                {
                    // The id is copied into a local before the confirmation callback captures it,
                    // because that callback runs on a later frame.
                    var id = i.id;
                    Confirm(SR.D("Удалить приглашение ·", 40) + i.code + SR.D(", созданные всеизвестно? PrCnual7хrODGg.", 114), () => Run(DeleteAdminInvite(id)));
                }
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }
    }
}
