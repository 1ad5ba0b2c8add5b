/*
 * Draws the project-list screen and the top bar shown while a project is open, using Unity's
 * immediate-mode GUI, so each method runs on every GUI event and rebuilds its layout each time.
 * DrawProjects places top-bar buttons from right to left, then opens a centered scroll area whose
 * content depends on the role. Engineers get scope, search, filter and sort controls that narrow
 * `projects` into `shown`; other roles see every project in array order. The cards are laid out by
 * ProjectCard in rows of one to three columns, and DrawAccount's foldout ends the page. Actions
 * such as refresh, open, delete or save are handed to Run as coroutines instead of running inline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Every GUILayout Begin call here has a matching End call later in the method, including
        /// the horizontal row groups opened inside the card loop; an unpaired call would break
        /// Unity's layout for the whole frame.
        /// </summary>
        private void DrawProjects()
        {
            GUI.DrawTexture(new Rect(0, 0, W, H), background);
            AmbientGlow(new Rect(0, 0, W, H));
            CursorGlow(new Rect(0, 0, W, H));
            NoteScreen("Создание плана, проектов и управление доступом под Windows.");
            TopBarBackground();
            Brand(new Rect(20, 14, 260, 36), Mobile);
            GUI.enabled = true;
            // `right` starts 16 px from the right edge, and each button subtracts its width plus
            // an 8 px gap. The order is exit, account, appearance, help and, only for admins, the
            // assign button; the user badge then takes the edge that remains.
            float right = W - 16;
            // On mobile each top-bar button collapses to a fixed 44 px icon with an empty caption;
            // otherwise IconButtonWidth sizes it from its caption and style.
            float quitW = Mobile ? 44f : IconButtonWidth("ВЫХОД", ghostStyle, 208);
            float accountW = Mobile ? 44f : IconButtonWidth("АККАУНТ", ghostStyle, 186);
            float appearanceW = Mobile ? 44f : IconButtonWidth("ВНЕШНИЙ ВИД", ghostStyle, 152);
            if (IconButtonAt(new Rect(right - quitW, 12, quitW, 40f), "X", Mobile ? "" : "ВЫХОД", ghostStyle)) QuitApp();
            right -= quitW + 8;
            // The account button's rect is kept in a field rather than a local, so its position is
            // available outside this method.
            changeAccountRect = new Rect(right - accountW, 12, accountW, 40f);
            if (IconButtonAt(changeAccountRect, "←", Mobile ? "" : "АККАУНТ", ghostStyle)) Run(Logout());
            right -= accountW + 8;
            if (IconButtonAt(new Rect(right - appearanceW, 12, appearanceW, 40f), "", Mobile ? "" : "ВНЕШНИЙ ВИД", ghostStyle)) appearanceOpen = true;
            right -= appearanceW + 8;
            float helpW = Mobile ? 44f : IconButtonWidth("ПОМОЩЬ", ghostStyle, 128);
            HelpButton(new Rect(right - helpW, 12, helpW, 40f), !Mobile);
            right -= helpW + 8;
            if (IsAdmin)
            {
                float adminW = Mobile ? 44f : IconButtonWidth("СОТРУДНИКИ", accentStyle, 136);
                if (IconButtonAt(new Rect(right - adminW, 12, adminW, 40f), "", Mobile ? "" : "НАЗНАЧИТЬ", accentStyle)) OpenAdmin();
                right -= adminW + 8;
            }
            // Unity calls OnGUI once for each event type in a frame, so this runs only on the
            // Layout pass and the changelog check does not repeat on Repaint or input events.
            if (Event.current.type == EventType.Layout) MaybeShowChangelog();
            if (!Mobile)
            {
                string who = account == null || string.IsNullOrEmpty(account.full_name) ? User.username : account.full_name;
                // The badge width is 42 px for the avatar column, plus the bold name's measured
                // width, plus 4, capped at 340. For example, a name measuring 150 px gives a 196
                // px badge, placed 8 px left of the remaining edge.
                float badge = Mathf.Min(340f, 42f + new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold }.CalcSize(new GUIContent(who)).x + 4f);
                UserBadge(new Rect(right - badge - 8f, 12f, badge, 40f));
            }
            // Content width is capped at 1180 and leaves at least 16 px on each side. The area is
            // 24 px wider than w and shifted 12 px left to hold the 12 px leading space. For
            // example, W = 1400 gives w = 1180, area x = 98 and area width = 1204.
            float w = Mathf.Min(1180f, W - 32);
            GUILayout.BeginArea(new Rect((W - w) * 0.5f - 12f, 80f, w + 24f, H - TopBar - StatusBar - 20));
            projectScroll = GUILayout.BeginScrollView(projectScroll, false, false);
            GUILayout.BeginHorizontal();
            GUILayout.Space(12);
            GUILayout.BeginVertical(GUILayout.Width(w - 14f));
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            string displayName = account == null || string.IsNullOrEmpty(account.full_name) ? User.username : account.full_name;
            GUILayout.Label(Lang.T(GreetingWord()) + " " + displayName, new GUIStyle(subStyle) { wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) });
            GUILayout.Label(SharedProjects ? "ПРОЕКТЫ ИНЖЕНЕРОВ" : "ПРОЕКТЫ", titleStyle);
            if (!IsEngineer) GUILayout.Label(IsManager ? "Руководитель — выбирает проект и назначает инженера" : "Выберите проект и откройте панель", subStyle);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            if (IsEngineer && !Mobile)
            {
                GUILayout.BeginVertical();
                GUILayout.Space(8);
                GUILayout.BeginHorizontal();
                if (IconButton("Реестр", "Посмотреть реестр в Microsoft Excel", ghostStyle, GUILayout.Height(46), GUILayout.Width(196))) Run(OpenRegistryInExcel());
                if (IconButton("Новый проект", "Создать серверный проект", accentStyle, GUILayout.Height(46), GUILayout.Width(236))) OpenRegistryEditor(null);
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
            }
            GUILayout.EndHorizontal();
            if (IsEngineer && Mobile)
            {
                GUILayout.BeginHorizontal();
                if (IconButton("+ Проект", "Создать серверный проект", accentStyle, GUILayout.Height(46))) OpenRegistryEditor(null);
                if (IconButton("Реестр", "Реестр в Microsoft Excel", ghostStyle, GUILayout.Height(46), GUILayout.Width(110))) Run(OpenRegistryInExcel());
                GUILayout.EndHorizontal();
            }
            GUILayout.Space(14f);
            DrawProjectStats(w - 14f);
            if (IsEngineer)
            {
                GUILayout.Space(12);
                GUILayout.BeginHorizontal();
                Rect scopeTrack = GUILayoutUtility.GetRect(10f, 44f, GUILayout.Width(Mobile ? w - 14f : Mathf.Min(520f, w - 14f)));
                // The segment index is 1 only when projectScope is exactly "Все", and 0 for
                // anything else. A different choice is ignored while Busy; otherwise the new scope
                // string is stored and projects are reloaded from the server.
                int scopeIndex = projectScope == "Все" ? 1 : 0;
                int scopeChoice = SegmentedAt(scopeTrack, scopeIndex, new[] { "Мои проекты", Mobile ? "Все" : "Все проекты" });
                if (scopeChoice != scopeIndex && !Busy)
                {
                    projectScope = scopeChoice == 1 ? "Все" : "Мои";
                    Run(RefreshProjects());
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            GUILayout.Space(14f);
            var shown = new List<ProjectInfo>();
            if (IsEngineer)
            {
                GUILayout.BeginHorizontal();
                projectFilter = SearchField("Поиск: номер, проект, фамилия…", projectFilter, "ПОИСК", GUILayout.ExpandWidth(true), GUILayout.Height(44f));
                if (IconButton("Обновить", Mobile ? "" : "Загрузить проекты с сервера", ghostStyle, GUILayout.Height(44f), GUILayout.Width(Mobile ? 52 : 140))) Run(RefreshProjects());
                if (IconButton("Файлы", scanning ? "Поиск…" : Mobile ? "Найти лечения" : "Добавить в план файлы с этого компьютера", ghostStyle, GUILayout.Height(44f), GUILayout.Width(Mobile ? 110 : 248))) Run(ScanFiles(true));
                GUILayout.EndHorizontal();
                DrawProjectFilters(w - 14f);
                GUILayout.Space(10f);
                // Only engineers get filtering: MatchesFilter narrows the list and SortProjects
                // reorders it. For other roles, `shown` is a straight copy of `projects`.
                foreach (var item in projects) if (MatchesFilter(item, projectFilter)) shown.Add(item);
                shown = SortProjects(shown);
                GUILayout.BeginHorizontal();
                // When the filter hides something, the label shows "shown of total"; otherwise it
                // shows the total with its Russian plural from Count.
                GUILayout.Label(shown.Count != projects.Length ? "Показано: " + shown.Count + " из " + projects.Length : Count(projects.Length, "проект", "проекта", "проектов"), smallStyle, GUILayout.MinWidth(60f));
                GUILayout.FlexibleSpace();
                Rect sortTrack = GUILayoutUtility.GetRect(10f, 36f, GUILayout.Width(Mathf.Min(320f, w * 0.5f)));
                // projectSort stores the segment index directly: 0 sorts by number, 1 by
                // modification time.
                projectSort = SegmentedAt(sortTrack, projectSort, new[] { "НОМЕР", "ИЗМЕНЕН" });
                GUILayout.EndHorizontal();
                GUILayout.Space(6);
            }
            else
            {
                shown.AddRange(projects);
            }
            // With no projects at all, the empty card's text depends on the shared and engineer
            // flags. When projects exist but the filter hides them all, a "nothing found" card
            // appears instead; in both cases the card loop below draws nothing.
            if (projects.Length == 0) EmptyCard(SharedProjects || !IsEngineer ? "Проекты инженеров не найдены." : "Нет проектов.", !IsEngineer ? "В проекте бывают «Для инженера» файлы и новые планы можно не загружать." : SharedProjects ? "Никто не добавил ещё ни одного КТ в план." : "Создайте проект или выберите «Все», чтобы увидеть работу инженеров.");
            else if (shown.Count == 0) EmptyCard("Ничего не найдено.", "Измените запрос или фильтр.");
            // The column count comes from the content width: at least 1040 gives three, at least
            // 680 gives two, otherwise one. Card width is (w − 14 − 16·(columns − 1)) / columns;
            // for example, w = 1180 gives 3 columns of (1166 − 32) / 3 = 378 px.
            int columns = w >= 1040 ? 3 : w >= 680 ? 2 : 1;
            float gap = 16f;
            float cardW = (w - 14f - gap * (columns - 1)) / columns;
            for (int i = 0; i < shown.Count; i++)
            {
                // A row group opens at each row's first card and closes after its last column or
                // after the last card, so a short final row is still closed. The gap is added only
                // between cards in the same row; five cards in three columns make rows of three
                // and two.
                if (i % columns == 0) GUILayout.BeginHorizontal();
                // BeginWave receives the card index, and the matrix it returns is handed back to
                // EndWave right after the card is drawn.
                Matrix4x4 waveMatrix = BeginWave(i);
                ProjectCard(shown[i], cardW);
                EndWave(waveMatrix);
                if (i % columns != columns - 1 && i != shown.Count - 1) GUILayout.Space(gap);
                if (i % columns == columns - 1 || i == shown.Count - 1) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); }
            }
            GUILayout.Space(10f);
            DrawAccount();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
            GUILayout.EndArea();
            // GUI.enabled is set back to true so that whatever was disabled while drawing the page
            // does not carry over to later drawing.
            GUI.enabled = true;
        }

        /// <summary>
        /// The thumbnail height is 42% of the card width minus 40 px of padding, rounded. A 378 px
        /// card gets round(338 · 0.42) = 142, so the card is a fixed 268 + 142 = 410 px tall, and
        /// cards in a row match regardless of their text.
        /// </summary>
        private void ProjectCard(ProjectInfo project, float width)
        {
            ProjectExtra extra = ExtraOf(project);
            float thumb = Mathf.Round((width - 40f) * 0.42f);
            GUILayout.BeginVertical(cardStyle, GUILayout.Width(width), GUILayout.Height(268 + thumb));
            Rect image = GUILayoutUtility.GetRect(10f, thumb, GUILayout.ExpandWidth(true));
            DrawThumbnail(image, project);
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            Chip("КТ " + Or(project.project_number, "—"), chipAccentStyle);
            if (!string.IsNullOrEmpty(extra.project_code)) Chip(extra.project_code, chipStyle);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Space(6);
            GUILayout.Label(Or(project.patient_surname, project.title), new GUIStyle(h2Style) { fontSize = 19, wordWrap = false, clipping = TextClipping.Clip });
            GUILayout.Label(Or(extra.localization, "локализация не указана") + " · " + SideLabel(project.side).ToLowerInvariant(), bodyStyle);
            GUILayout.Space(4);
            GUILayout.Label("Хирург: " + Or(project.surgeon_surname, "не указан") + (SharedProjects ? " · инженер: " + Or(project.engineer, "—") : ""), new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip });
            GUILayout.Label(Or(project.lpu, "ЛПУ не указано"), new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip });
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            // The production stage is cut to 22 characters. The status chip is shown only to
            // engineers, and the unread-comment chip is pushed to the right edge by the flexible
            // space before it.
            if (!string.IsNullOrEmpty(extra.production_stage)) Chip(Shorten(extra.production_stage, 22), chipStyle);
            if (IsEngineer && !string.IsNullOrEmpty(extra.status)) Chip(ShortStatus(extra.status), StatusChip(extra.status));
            GUILayout.FlexibleSpace();
            if (extra.unread > 0) Chip(extra.unread + " ком.", chipWarnStyle);
            GUILayout.EndHorizontal();
            GUILayout.Space(6);
            GUILayout.BeginHorizontal();
            if (IconButton("Открыть", "Открыть проект для плана", accentStyle, GUILayout.Height(44f))) Run(OpenProject(project));
            // Delete is offered only to engineers and goes through Confirm. The delegate captures
            // `project`, so the coroutine deletes the card that was clicked even if the list
            // changes before confirmation.
            if (IsEngineer && Button("Удалить", ghostStyle, GUILayout.Height(44f))) Confirm("Удалить «" + project.title + "»?", delegate { Run(DeleteServerProject(project)); });
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// The foldout header shows the name and role even when collapsed; the inset body is drawn
        /// only while accountOpen is true.
        /// </summary>
        private void DrawAccount()
        {
            accountOpen = Foldout("Аккаунт", accountOpen, (account == null || string.IsNullOrEmpty(account.full_name) ? User.username : account.full_name) + " — " + RoleWithAccess(User.role, account == null ? "" : account.access));
            if (!accountOpen) return;
            GUILayout.BeginVertical(insetStyle);
            KeyValue("Пользователь", account == null || string.IsNullOrEmpty(account.full_name) ? User.username : account.full_name);
            KeyValue("Роль", RoleWithAccess(User.role, account == null ? "" : account.access));
            KeyValue("Код", account == null ? "—" : account.public_id);
            // The controls for turning off e-mail codes appear only when the account has MFA
            // enabled. The first button toggles the form open and closed.
            if (account != null && account.mfa_enabled)
            {
                if (Button("Выключить вход кодом из e-mail", ghostStyle)) mfaDisableOpen = !mfaDisableOpen;
                if (mfaDisableOpen)
                {
                    GUILayout.Label("Перед отключением защиты нужен пароль и свежий код из почты.", smallStyle);
                    GUILayout.Label("E-mail для кода", smallStyle);
                    // GUILayout.PasswordField masks the input with '•' and limits it to 1024
                    // characters.
                    mfaDisablePassword = GUILayout.PasswordField(mfaDisablePassword, '•', 1024);
                    mfaDisableCode = Field("Код из e-mail", mfaDisableCode, 6);
                    if (Button("Отключить вход кодом из e-mail", accentStyle)) Run(DisableAccountMfa());
                    // The cancel button closes the form and clears both the password and the code,
                    // so neither stays in its field after the form is dismissed.
                    if (Button("Оставить вход кодом из e-mail включённым", ghostStyle))
                    {
                        mfaDisableOpen = false;
                        mfaDisablePassword = mfaDisableCode = "";
                    }
                }
            }
            GUILayout.Label(IsEngineer ? "Проекты инженеров доступны всем назначенным специалистам. Учётные записи и права создаёт администратор." : IsManager ? "Новых серверных проектов руководитель не создаёт." : "Вы можете работать с проектами, которые уже созданы на сервере.", smallStyle);
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Strings up to `length` are returned unchanged. Longer strings keep length − 1 characters
        /// plus "…", so the result is exactly `length` long: a 30-character stage with length 22
        /// becomes 21 characters plus the ellipsis. Callers such as the card check for empty text
        /// first.
        /// </summary>
        private static string Shorten(string text, int length)
        {
            return text.Length <= length ? text : text.Substring(0, length - 1) + "…";
        }

        /// <summary>
        /// Uses Russian plural rules. If the last two digits are 11–14, the many form is used;
        /// otherwise a last digit of 1 takes the one form, 2–4 the few form, and the rest the many
        /// form. For example: 1 проект, 3 проекта, 12 проектов, 21 проект, 114 проектов.
        /// </summary>
        private static string Count(int n, string one, string few, string many)
        {
            int mod100 = n % 100, mod10 = n % 10;
            string word = mod100 >= 11 && mod100 <= 14 ? many
                : mod10 == 1 ? one
                : mod10 >= 2 && mod10 <= 4 ? few : many;
            return n + " " + word;
        }

        private void UserBadge(Rect rect)
        {
            string who = account == null || string.IsNullOrEmpty(account.full_name) ? User.username : account.full_name;
            Avatar(new Rect(rect.x, rect.y + 4, 32, 32), who);
            GUI.Label(new Rect(rect.x + 42, rect.y + 1, rect.width - 42, 20), who, new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) });
            GUI.Label(new Rect(rect.x + 42, rect.y + 21, rect.width - 42, 18f), RoleWithAccess(User.role, account == null ? "" : account.access), new GUIStyle(smallStyle) { wordWrap = false, padding = new RectOffset(0, 0, 0, 0) });
        }

        private void DrawHeader()
        {
            TopBarBackground();
            GUI.enabled = true;
            float backW = Mobile ? 48f : IconButtonWidth("НАЗАД", ghostStyle, 140);
            float saveW = Mobile ? 52f : IconButtonWidth("СОХРАНИТЬ", accentStyle, 156);
            if (Mobile)
            {
                // Both back variants go through ConfirmDiscard. Only after it passes is the case
                // cleared and the project list reloaded.
                if (IconButtonAt(new Rect(14f, 12, backW, 40f), "<", "", ghostStyle)) ConfirmDiscard(delegate { ClearCase(); Run(RefreshProjects()); });
            }
            else if (IconButtonAt(new Rect(14f, 12, backW, 40f), "←", "НА ГЛАВНУЮ", ghostStyle)) ConfirmDiscard(delegate { ClearCase(); Run(RefreshProjects()); });
            // Managers get no save button, but the remaining buttons are still positioned using
            // saveW, so they keep the same place for every role. quitRight is W − saveW − 22 − 44,
            // which leaves an 8 px gap to the left of save.
            if (!IsManager && IconButtonAt(new Rect(W - saveW - 14f, 12, saveW, 40f), "💾", Mobile ? "" : Busy ? "СОХРАНЕНИЕ…" : "СОХРАНИТЬ", accentStyle)) Run(SavePlan());
            float quitRight = W - saveW - 22f - 44f;
            // On desktop, appearance and help each sit 52 px further left. On mobile these offsets
            // are 0, but neither button is drawn there.
            float appearanceRight = quitRight - (Mobile ? 0 : 52);
            float helpRight = appearanceRight - (Mobile ? 0 : 52);
            if (IconButtonAt(new Rect(quitRight, 12, 44f, 40f), "X", "", ghostStyle)) QuitApp();
            if (!Mobile && IconButtonAt(new Rect(appearanceRight, 12, 44f, 40f), "", "", ghostStyle)) appearanceOpen = true;
            if (!Mobile) HelpButton(new Rect(helpRight, 12, 44f, 40f), false);
            float statusW = Mobile ? 0 : 150;
            // A newer version takes precedence over unsaved changes, which take precedence over
            // "saved"; the first two use the warning chip style.
            if (!Mobile) GUI.Label(new Rect(helpRight - statusW - 8, 20, statusW, 24), newerVersion ? "есть новая версия" : Dirty ? "есть изменения" : "сохранено", (newerVersion || Dirty) ? chipWarnStyle : chipAccentStyle);
            float textX = 26 + backW;
            // The title width is the space between the back button and the status chip, never less
            // than 20 px.
            float textW = Mathf.Max(20, helpRight - statusW - 24 - textX);
            ProjectExtra extra = ExtraOf(CurrentProject);
            GUI.Label(new Rect(textX, 9, textW, 26), CurrentProject.title, new GUIStyle(h2Style) { fontSize = Mobile ? 15 : 17, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) });
            // The meta line is the optional project code, then the role; on mobile, where the
            // status chip is hidden, it also notes unsaved changes.
            string meta = (!string.IsNullOrEmpty(extra.project_code) ? extra.project_code + " · " : "") + Role(User.role) + (Mobile && Dirty ? " · не сохранено" : "");
            GUI.Label(new Rect(textX, 35, textW, 20), meta, new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) });
            GUI.enabled = true;
        }
    }
}
