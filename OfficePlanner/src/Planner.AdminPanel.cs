/*
 * Core of Planner's admin panel. It derives the admin rights from account.access or the server
 * snapshot, opens and closes the panel, loads the snapshot from /api/proverka/me/user, and draws
 * the tab bar that sends each tab to its drawing method. AdminLevel prefers the level reported by
 * the server and falls back to the account's access. The tab switch matches captions, so the
 * strings in AdminTabs and in the switch cases must stay identical. Two self-test coroutines drive
 * the panel and the project filters through real requests, checks and screenshot captures, and
 * restore the state they change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>Самопроверка панели управления: входит администратором,
        /// видит список, роль через панель реально меняет сервер, а обычный
        /// выпуск не получает доступа.</summary>
        private System.Collections.IEnumerator AdminSelfTest(string folder, DemoAccess access)
        {
            // инженер входит полным и главным — панель ему есть
            Check(IsOwner && IsAdmin && IsEngineer, "admin: ведёт не полный аккаунт");
            // Busy is cleared only while the capture runs and is set again straight after it. The
            // same pattern is repeated for every capture below.
            Busy = false;
            yield return CaptureTest(folder, "admin-01");
            Busy = true;

            adminOpen = true;
            adminTab = 0;
            yield return LoadAdmin();
            // A full owner must get level 2, at least two accounts and the seven-tab set.
            Check(admin.me.level == 2 && admin.users.Length >= 2 && AdminTabs.Length == 7, "admin: /me/user не открылся полному");

            // Looks up the test surgeon by username; Array.Find gives null if no account matches.
            AdminUser surgeon = Array.Find(admin.users, (AdminUser u) => u.username == access.surgeon.username);
            adminUserId = surgeon.id;
            adminEdit = EditOf(surgeon);
            adminCreating = false;
            adminEdit.access = ACCESS_DELETE;       // полный доступ через панель сервер не выдаёт
            Busy = false;
            yield return CaptureTest(folder, "admin-02");
            Busy = true;
            yield return SaveAdminUser();
            // After the save, the stored access must read ACCESS_NONE even though ACCESS_DELETE
            // was sent.
            Check(string.IsNullOrEmpty(Error) && AdminUserById(surgeon.id).access == ACCESS_NONE,
                "admin: полный не выдал доступ");

            // обычный выпуск входит отдельно: панель читает с уровнем 1,
            // к обращениям доступа не допущен
            PlannerApi peer = new PlannerApi { BaseUrl = Api.BaseUrl };
            // A separate PlannerApi with the same base URL logs in as the surgeon and keeps its
            // own token. Its requests therefore run apart from the main session.
            yield return peer.Request("POST", "/api/login",
                new LoginRequest { username = access.surgeon.username, password = access.surgeon.password });
            peer.Token = peer.Read<LoginResponse>().token;
            yield return peer.Request("GET", "/api/proverka/me/admin");
            // The surgeon's session must read the snapshot at level 1, and must get 403 from the
            // access endpoint.
            Check(string.IsNullOrEmpty(peer.Error) && peer.Read<AdminSnapshot>().me.level == 1,
                "admin: комната уже не сетевая");
            yield return peer.Request("GET", "/api/proverka/me/access");
            Check(peer.Status == 403, "admin: обычный выпуск на панель доступа");

            // приглашения (вкладка второй страницы)
            adminTab = 1;
            // Invite role index 2, 24 days and 2 uses. The check then expects an invite with the
            // returned code and max_uses 2 in the reloaded list.
            adminInviteRole = 2;
            adminInviteDays = "24";
            adminInviteUses = "2";
            yield return CreateAdminInvite();
            Check(adminLastCode.Length > 0
                  && Array.Exists(admin.invites, (AdminInvite i) => i.code == adminLastCode
                                                                    && i.role == "technici" && i.max_uses == 2),
                "admin: приглашение с ролью и сроком не создалось");
            Busy = false;
            yield return CaptureTest(folder, "admin-04");
            Busy = true;

            // обратная связь: отчёт от обычного выпуска приходит автоматически,
            // и полный закрывает его
            adminTab = 2;
            yield return LoadAdminFeedback();
            // Picks the crash report whose body begins with the expected test text. The check
            // below fails the run if it is missing.
            AdminFeedback report = Array.Find(adminFeedback,
                (AdminFeedback f) => f.kind == FB_CRASH && f.body.StartsWith("Alder"));
            Check(report != null, "admin: отчёт обычного выпуска не дошёл");
            SelectAdminFeedback(report);
            adminFeedbackStatus = 1;
            adminReply = "проверено";
            yield return SaveAdminFeedback(report.id);
            Check(AdminFeedbackById(report.id).status == FB_RESOLVED
                  && AdminFeedbackById(report.id).reply == "проверено",
                "admin: отчёт не закрылся");
            Busy = false;
            yield return CaptureTest(folder, "admin-03");
            Busy = true;

            // диалог подтверждения: пока он открыт, нажатие под ним
            // поглощается, а после снятия блокировки доходит как прежде
            Confirm("проверка", () => {});
            // Simulates a left click 60 px below the middle while the confirm dialog is open.
            // BlockUnderDialog must mark the event Used, and ReleaseUnderDialog must turn it back
            // into MouseDown.
            Event restore = Event.current;
            Event.current = new Event { type = EventType.MouseDown, button = 0,
                mousePosition = new Vector2(W * 0.5f, H * 0.5f + 60f) };
            BlockUnderDialog();
            bool swallowed = Event.current.type == EventType.Used;
            ReleaseUnderDialog();
            bool released = Event.current.type == EventType.MouseDown;
            // The real event is restored and both confirm callbacks are cleared, which closes the
            // test dialog.
            Event.current = restore;
            confirmAction = null;
            confirmCancel = null;
            Check(swallowed && released, "admin: диалог подтверждения не отделяет от страницы внизу");
            yield return DeleteAdminFeedback(report.id);
            // Deleting the report must also clear the selected feedback id.
            Check(string.IsNullOrEmpty(Error) && AdminFeedbackById(report.id) == null && adminFeedbackId == "",
                "admin: отчёт не удалился");

            // The invite created above is found by its code. Its deletion must also reset
            // adminLastCode to "".
            Planner.AdminInvite made = Array.Find(admin.invites, (AdminInvite i) => i.code == adminLastCode);
            yield return DeleteAdminInvite(made.id);
            Check(string.IsNullOrEmpty(Error)
                  && !Array.Exists(admin.invites, (AdminInvite i) => i.id == made.id) && adminLastCode == "",
                "admin: приглашение не удалилось");

            // почта и история читаются
            adminTab = 5;
            // Indexes 5 and 6 are Mail and History in the seven-tab set.
            yield return LoadAdminMail();
            Check(adminMail != null, "admin: почтовый сервер не ответил");
            adminTab = 6;
            yield return LoadAdminHistory();
            Check(adminHistory != null, "admin: история рассылки не ответила");

            // журнал изменений: для всех в нём нет служебных записей и старой
            // версии, у админа есть текущая; кнопка «Обновления» открывается
            // только при новых записях после выбранной версии
            bool cuts = VisibleChanges(false, false).TrueForAll((ChangeEntry entry) =>
                Array.TrueForAll(entry.items, (string item) =>
                    item.IndexOf("огранич", StringComparison.OrdinalIgnoreCase) < 0
                    && item.IndexOf("Обзор по", StringComparison.OrdinalIgnoreCase) < 0));
            // The public changelog view must contain neither the filtered phrases nor version
            // 0.2.0, and the admin view must include the current MiVersion.App.
            Check(cuts && !VisibleChanges(false, false).Exists((ChangeEntry e) => e.version == "0.2.0")
                  && VisibleChanges(true, false).Exists((ChangeEntry e) => e.version == MiVersion.App),
                "admin: журнал скрыл старую версию не тогда, когда надо");
            // A two-entry sample log where 0.4.1 carries only admin lines. The four calls pin the
            // expected button result for each version and flag, and a null log must give false.
            Planner.ChangeEntry[] sampleLog = { new Planner.ChangeEntry
                    { version = "0.4.1", admin = new[] { "шаги собралки для проверки" } },
                new Planner.ChangeEntry
                    { version = "0.4.0", items = new[] { "учтённые правки" } } };
            Check(!NewChangesSince("0.4.1", false, sampleLog) && NewChangesSince("0.4.0", true, sampleLog)
                  && NewChangesSince("0.5.0", false, sampleLog) && !NewChangesSince("0.5.0", false, null),
                "admin: кнопка «Обновления» открывает не с той сборки");

            // журнал с администратором показывает кнопку очистки
            adminOpen = false;
            changelogOpen = true;
            changelogAdmin = true;
            changelogScroll = Vector2.zero;
            Busy = false;
            yield return CaptureTest(folder, "admin-05");
            Busy = true;
            // без прав админа журнал сам гасит кнопку очистки
            string savedAccess = account.access;
            // With access cleared, two frames pass so the changelog drawing can switch
            // changelogAdmin off by itself before the check.
            account.access = "";
            yield return null;
            yield return null;
            Check(!changelogAdmin, "admin: видимость не погасла чужой вкладкой");
            account.access = savedAccess;
            changelogOpen = false;
            changelogAdmin = false;

            // доступ аккаунта снова снимается
            adminOpen = true;
            adminTab = 0;
            adminUserId = surgeon.id;
            adminEdit = EditOf(AdminUserById(surgeon.id));
            // The surgeon's access is reset to "", returning the account to its starting state.
            adminEdit.access = "";
            yield return SaveAdminUser();

            // обычный выпуск панель не открывает: сервер отвергает даже чтение
            yield return peer.Request("GET", "/api/proverka/me/user");
            // After that reset, the surgeon session must be refused the account list with 403.
            Check(peer.Status == 403, "admin: обычный выпуск увидел панель аккаунтов");

            CloseAdmin();
            Check(!adminOpen, "admin: панель не закрылась");
        }

        // ------------------------------------------------ фильтры проектов

        /// <summary>Self-test of the project filters — without a single extra call to the server.</summary>
        private System.Collections.IEnumerator ProjectFiltersSelfTest(string folder)
        {
            // Uses the first loaded project, so the test needs at least one project.
            ProjectInfo first = projects[0];
            ProjectExtra first_extra = ExtraOf(first);
            ResetProjectFilters();
            Check(MatchesFilter(first, "") && MatchesFilter(first, first_extra.project_code)
                  && MatchesFilter(first, first_extra.localization.Split(' ')[0]),
                "filter: サーバー側の検索がサーバー側でしか見つからない");

            // The medical-unit filter keeps the project when the filter equals its own value, and
            // rejects it for a value no project has.
            filterLpu = first.lpu;
            Check(MatchesFilter(first, ""), "filter: 施設一覧に行が入らない");
            filterLpu = "__てすと";
            Check(!MatchesFilter(first, ""), "filter: ã«ã›ã®ãã³ãã«èãã§ãã");

            filterLpu = "";
            filterSurgeon = first.surgeon_surname;
            Check(MatchesFilter(first, "") && FilterOptions((ProjectInfo p) => p.surgeon_surname, "")[0] == "Poe",
                "filter: repeated surname details");

            // дата проекта; «с» позже даты проект отбрасывает, раньше — берёт
            DateTime day;
            Check(ProjectDate(first, out day), "filter: データ見つからない");
            // Dates use the d.M.yyyy text form. A "from" one day after the project date drops the
            // project, while the window from day-1 to day+1 keeps it.
            filterFrom = day.AddDays(1).ToString("d.M.yyyy");
            Check(!MatchesFilter(first, ""), "filter: 検索が日付を無視する");
            filterFrom = day.AddDays(-1).ToString("d.M.yyyy");
            filterTo = day.AddDays(1).ToString("d.M.yyyy");     // «по» включительно
            Check(MatchesFilter(first, ""), "filter: æ¤ç´¢ãæ¥ä»ã§å¤±æãã");

            projectSort = 1;                 // новые наверх — сортировка ничего не теряет
            // Sorting newest first must keep every project.
            Check(SortProjects(new List<ProjectInfo>(projects)).Count == projects.Length,
                "filter: ç¬ç«åãããæ¤ç´¢çµæãæ¶å¤±");

            filterTo = "";
            filterFrom = "";
            Busy = false;
            yield return CaptureTest(folder, "filter-01");
            Busy = true;

            // тот же список без аккаунта и с другой ролью
            AccountInfo ownAccount = account;
            // With no account and the "manager" role, three frames pass so the list can redraw
            // before the capture. The original account and role are restored afterwards.
            string ownRole = User.role;
            account = null;
            User.role = "manager";
            Busy = false;
            for (int i = 0; i < 3; i++)
                yield return null;
            yield return CaptureTest(folder, "filter-02");
            account = ownAccount;
            User.role = ownRole;
            Busy = true;

            // Filters and sort are reset so the test leaves the project list as it found it.
            ResetProjectFilters();
            projectSort = 0;
        }

        // --------------------------------------------------- администратор

        /// <summary>Owner or administrator.</summary>
        private bool IsAdmin
        {
            // Managers never count as admins. Otherwise an account with the admin or the delete
            // access qualifies.
            get { return !IsManager && account != null
                         && (account.access == ACCESS_ADMIN || account.access == ACCESS_DELETE); }
        }

        /// <summary>Full access (owner).</summary>
        private bool IsOwner
        {
            get { return !IsManager && account != null && account.access == ACCESS_DELETE; }
        }

        /// <summary>Display name of an access level; "" for no access.</summary>
        private static string AccessName(string access)
        {
            switch (access)
            {
                case ACCESS_ADMIN: return "админ";
                case ACCESS_DELETE: return "полный";
                default: return "";
            }
        }

        /// <summary>Role plus the access marker.</summary>
        private string RoleWithAccess(string role, string access)
        {
            // Delete access replaces the whole caption, so the role itself is not shown.
            if (access == ACCESS_DELETE) return "главный";
            string rights = AccessName(access);
            return Role(role) + (rights.Length > 0 ? " · " + rights : "");
        }

        /// <summary>Administrator level: from the server snapshot, else from the account.</summary>
        private int AdminLevel
        {
            // A positive server level wins. Without one, owner gives 2, admin gives 1 and anyone
            // else 0.
            get { return admin.me != null && admin.me.level > 0 ? admin.me.level
                                                                : (IsOwner ? 2 : (IsAdmin ? 1 : 0)); }
        }

        /// <summary>Full access sees extra tabs.</summary>
        private string[] AdminTabs
        {
            get
            {
                // The two sets order the tabs differently, so one adminTab index can name
                // different tabs when the level changes. DrawAdmin clamps the index for this
                // reason.
                return AdminLevel >= 2
                    ? new[] { "Аккаунты", "Приглашения", "Обратная связь",
                              "Доступ", "Ссылки", "Почта", "История" }
                    : new[] { "Аккаунты", "Приглашения", "Почта", "Доступ", "История" };
            }
        }

        private void OpenAdmin()
        {
            // Non-admins cannot open the panel. Opening resets the selection, filter and last
            // invite code, then starts the load.
            if (!IsAdmin) return;
            adminOpen = true;
            adminTab = 0;
            adminUserId = "";
            adminEdit = null;
            adminCreating = false;
            adminLastCode = "";
            adminFilter = "";
            Run(LoadAdmin());
        }

        private void CloseAdmin()
        {
            adminOpen = false;
            adminEdit = null;
            ClosePopup();
            // The held texture is destroyed and the field cleared, so reopening the panel starts
            // without it.
            if (adminShot != null) { Destroy(adminShot); adminShot = null; }
        }

        // ------------------------------------------------------- панель

        private IEnumerator LoadAdmin()
        {
            // adminLoading makes the refresh button show "…" while the request runs.
            adminLoading = true;
            yield return Api.Request("GET", "/api/proverka/me/user");
            adminLoading = false;
            if (Failed()) yield break;
            // Null replies and null arrays are replaced with empty ones, so the drawing code can
            // read lengths and loop without null checks.
            admin = Api.Read<AdminSnapshot>() ?? new AdminSnapshot();
            if (admin.users == null) admin.users = new AdminUser[0];
            if (admin.links == null) admin.links = new AdminLink[0];
            if (admin.invites == null) admin.invites = new AdminInvite[0];
            if (admin.me == null) admin.me = new AdminMe();
            // After a reload the selected account is looked up again by id. If it is gone, the
            // selection and the form are cleared.
            if (!adminCreating && adminUserId.Length > 0)
            {
                // порядок списка не важен — заново ищем карточку по id
                AdminUser current = AdminUserById(adminUserId);
                adminEdit = current == null ? null : EditOf(current);
                if (current == null) adminUserId = "";
            }
        }

        private AdminUser AdminUserById(string id)
        {
            // A null or empty id returns null without scanning the list.
            return string.IsNullOrEmpty(id) ? null : Array.Find(admin.users, (AdminUser u) => u.id == id);
        }

        private static string AdminName(AdminUser user)
        {
            return user == null ? "—" : (!string.IsNullOrEmpty(user.full_name) ? user.full_name : user.username);
        }

        private static AdminUserEdit EditOf(AdminUser user)
        {
            // A null access becomes "", and active is true only when the server value is 1.
            return new AdminUserEdit { username = user.username, full_name = user.full_name, email = user.email,
                                       role = user.role, lpu = user.lpu, access = user.access ?? "", active = user.active == 1 };
        }

        /// <summary>Position of access in the rank (0 — none, 2 — full).</summary>
        private static int AccessLevelOf(string access)
        {
            return access == ACCESS_DELETE ? 2 : (access == ACCESS_ADMIN ? 1 : 0);
        }

        /// <summary>The key account manages everyone; others manage their own account
        /// and accounts with a lower access level.</summary>
        private bool CanManage(AdminUser user)
        {
            // The key account manages everyone, and anyone manages their own account. Other
            // accounts need an access rank below the caller's level. Example: at level 1, an
            // account with no access (rank 0) is manageable, but another admin (rank 1) is not.
            return user != null && (admin.me.key || user.id == admin.me.id
                                     || AccessLevelOf(user.access) < AdminLevel);
        }

        private void DrawAdmin()
        {
            GUI.DrawTexture(new Rect(0, 0, W, H), background);
            AmbientGlow(new Rect(0, 0, W, H));
            CursorGlow(new Rect(0, 0, W, H));
            NoteScreen("Закрыть панель");

            // общая полоска оболочки: назад, заголовок, обновить
            TopBarBackground();
            bool narrow = W < 980;
            GUI.enabled = true;
            // The back button can close the panel in the middle of this frame. The check after the
            // header stops the tabs from drawing once that happens.
            if (IconButtonAt(new Rect(14f, 12, narrow ? 48 : 140, 40f), "<", narrow ? "" : "Назад", ghostStyle)) CloseAdmin();
            float left = narrow ? 72 : 156;
            // When the window is not narrow, the right-hand button is measured for its caption
            // with a minimum of 124 px.
            float right = narrow ? 48f : IconButtonWidth("Обновить", ghostStyle, 124f);
            GUI.Label(new Rect(left, 9, Mathf.Max(120, W - left - right - 40f), 26), "Панель управления",
                new GUIStyle(h2Style) { fontSize = narrow ? 16 : 18, wordWrap = false, padding = new RectOffset() });
            GUI.Label(new Rect(left, 35, Mathf.Max(120, W - left - right - 40f), 20),
                AdminLevel >= 2 ? "главный аккаунт" : "администратор",
                new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset() });
            if (IconButtonAt(new Rect(W - right - 14f, 12, right, 40f), "Обновить", narrow ? "" : (adminLoading ? "…" : "Обновить"), ghostStyle))
                Run(ReloadAdminTab());

            if (!adminOpen) return;

            string[] tabs = AdminTabs;
            // The index is clamped because the tab set shrinks from seven to five when the level
            // drops.
            adminTab = Mathf.Clamp(adminTab, 0, tabs.Length - 1);
            // Tabs are 150 px each, but the bar never grows past the window less its 16-px
            // margins.
            float width = Mathf.Min(W - 32, tabs.Length * 150);
            int tab = SegmentedAt(new Rect(16f, 78, width, 44f), adminTab, narrow ? ShortTabs(tabs) : tabs);
            if (tab != adminTab)
            {
                adminTab = tab;
                // Switching tabs resets both shared scroll positions and reloads the data for the
                // new tab.
                adminListScroll = adminFormScroll = Vector2.zero;
                Run(ReloadAdminTab());
            }

            Rect area = new Rect(16f, 134, W - 32, H - TopBar - StatusBar - 80);
            // Dispatch is by caption string, so every caption in AdminTabs needs a matching case
            // here.
            switch (tabs[adminTab])
            {
                case "Аккаунты": DrawAdminUsers(area, narrow); break;
                case "Приглашения": DrawAdminInvites(area, narrow); break;
                case "Обратная связь": DrawAdminFeedback(area, narrow); break;
                case "Доступ": DrawAccessRequests(area); break;
                case "Ссылки": DrawAdminLinks(area); break;
                case "Почта": DrawAdminMail(area); break;
                case "История": DrawAdminUpdates(area); break;
            }
        }

        /// <summary>Short tab captions for a narrow window.</summary>
        private static string[] ShortTabs(string[] tabs)
        {
            string[] output = new string[tabs.Length];
            // Only three captions are shortened; every other caption passes through unchanged.
            for (int i = 0; i < tabs.Length; i++)
                output[i] = tabs[i] == "Аккаунты" ? "Акк." : tabs[i] == "История" ? "Итог" : tabs[i] == "Обратная связь" ? "Связь" : tabs[i];
            return output;
        }

        private IEnumerator ReloadAdminTab()
        {
            // The snapshot is always reloaded first. Tabs whose data is not part of it then fetch
            // their own data.
            yield return LoadAdmin();
            string tab = AdminTabs[Mathf.Clamp(adminTab, 0, AdminTabs.Length - 1)];
            // обратной связи среди обычной загрузки нет
            if (tab == "Обратная связь") yield return LoadAdminFeedback();
            // обращения доступа и почта — тоже отдельно
            if (tab == "Доступ") yield return LoadAccessRequests();
            if (tab == "Почта") yield return LoadAdminMail();
            if (tab == "История") yield return LoadAdminHistory();
        }

        /// <summary>Two areas: list on the left, form on the right; in one column on narrow windows.</summary>
        private void AdminColumns(Rect area, bool narrow, bool formShown, Action<Rect> list, Action<Rect> form)
        {
            if (narrow)
            {
                if (formShown) form(area); else list(area);
                return;
            }
            // The list gets 40% of the width, capped at 460 px, and the form takes the rest after
            // a 20-px gap. Example: a width of 1000 gives a 400-px list and a 580-px form starting
            // at x+420.
            float listWidth = Mathf.Min(460f, area.width * 0.4f);
            list(new Rect(area.x, area.y, listWidth, area.height));
            form(new Rect(area.x + listWidth + 20, area.y, area.width - listWidth - 20, area.height));
        }

        /// <summary>Label and input line of the form.</summary>
        private string AdminField(string label, string value, int max = 200, bool secret = false)
        {
            GUILayout.Label(label, smallStyle);
            // Secret fields are masked with '•'. Both kinds cap input at max characters and treat
            // a null value as "".
            string output = secret
                ? GUILayout.PasswordField(value ?? "", '•', max, GUILayout.MinWidth(20))
                : GUILayout.TextField(value ?? "", max, GUILayout.MinWidth(20));
            GUILayout.Space(6);
            return output;
        }

        private void DrawAdminUsers(Rect area, bool narrow)
        {
            // The form counts as shown once adminEdit is set, which decides the single pane on
            // narrow windows.
            AdminColumns(area, narrow, adminEdit != null, DrawAdminUserList, DrawAdminUserForm);
        }

    }
}
