/*
 * Runs the administrator's mail and update screens, picks the interface language, shows delayed
 * hover tooltips and drives the first-run guided tour. Admin actions are coroutines that send one
 * Api.Request, stop when Failed() reports an error, and otherwise reload state and set Message.
 * Tooltips work in two stages: NoteTip runs for each widget during Repaint and records a candidate
 * key in tipNext, and DrawTip later promotes that key and draws it once the delay has passed. The
 * tour shares state across per-frame callbacks. TourNote collects the visible target keys,
 * TourInput rotates those key sets and holds or swallows input, and DrawTour draws the spotlight
 * and card.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>
        /// Reloads the mail settings after a successful PUT so the fields show what the server
        /// stored. The message is set only after that reload finishes.
        /// </summary>
        IEnumerator SaveAdminMail()
        {
            yield return Api.Request("PUT", "/api/admin/mail", adminMail);
            if (Failed())
                yield break;
            yield return LoadAdminMail();
            Message = "Настройки почты сохранены.";
        }

        IEnumerator TestAdminMail()
        {
            yield return Api.Request("POST", "/api/admin/mail/test", new AdminMailTest { email = adminMailTest }, null, null, 60);
            if (Failed())
                yield break;
            Message = "Письмо отправлено на " + adminMailTest + ".";
        }

        IEnumerator LoadAdminHistory()
        {
            yield return Api.Request("GET", "/api/admin/update/history");
            if (Failed())
                yield break;
            // Api.Read may yield null, and the server may omit versions. Both become empty values
            // so that DrawAdminUpdates can read versions.Length without checking for null.
            adminHistory = Api.Read<AdminHistory>() ?? new AdminHistory();
            if (adminHistory.versions == null)
                adminHistory.versions = new AdminHistoryRow[0];
        }

        /// <summary>
        /// Divides by 2^20 and formats with two decimals in the current culture, so 5242880 bytes
        /// becomes "5.00 МБ".
        /// </summary>
        static string Megabytes(long bytes)
        {
            return (bytes / 1048576.0).ToString("0.00") + " МБ";
        }

        /// <summary>
        /// Draws three stacked blocks inside one scroll view: the published update, the upload form
        /// and the publication history. Every destructive or publishing action first goes through
        /// Confirm, and the matching coroutine is started through Run only from the confirmation
        /// callback.
        /// </summary>
        void DrawAdminUpdates(Rect area)
        {
            GUILayout.BeginArea(area);
            adminListScroll = GUILayout.BeginScrollView(adminListScroll, false, false, GUIStyle.none,
                skin.verticalScrollbar);

            // A missing admin.update falls back to a fresh AdminUpdate, so the card can still be
            // drawn.
            AdminUpdate update = admin.update ?? new AdminUpdate();
            GUILayout.BeginVertical(cardStyle, GUILayout.MaxWidth(820));
            GUILayout.Label("Опубликованная версия", h2Style);
            if (update.available)
            {
                KeyValue("Версия", update.version);
                KeyValue("Размер", Megabytes(update.bytes));
                KeyValue("Опубликована", TimeLabel(update.published));
                GUILayout.Label("Сотрудники получат её при входе: программа сама закроется, обновится и запустится снова.", smallStyle);
                if (Button("Снять обновление", dangerStyle, GUILayout.Height(42)))
                {
                    Confirm("Снять версию " + update.version +
                            "? Сотрудники снова будут открывать программу без обновления.",
                        () => { Run(RevokeAdminUpdate()); });
                }
            }
            else
            {
                GUILayout.Label("Обновление не опубликовано — сотрудники работают в обычном режиме.", smallStyle);
            }
            GUILayout.EndVertical();

            GUILayout.BeginVertical(cardStyle, GUILayout.MaxWidth(820));
            GUILayout.Label("Новое обновление", h2Style);
            GUILayout.Label("Укажите файл сборки планировщика (.exe) — сервер примет его, сохранит прежнюю версию "
                            + "в истории и опубликует обновление.", smallStyle);
            if (IconButton("paperclip", adminUpdatePath.Length > 0 ? Path.GetFileName(adminUpdatePath) : "Выбрать файл…",
                    ghostStyle, GUILayout.Height(42)))
            {
                string chosen = NativeFile.Pick("Файл обновления (.exe)", "exe");
                // Cancelling the picker returns an empty result, which keeps the previously chosen
                // path.
                if (!string.IsNullOrEmpty(chosen))
                {
                    adminUpdatePath = chosen;
                    // Pre-fills the version from the file's ProductVersion when it has one. Any
                    // failure while reading the version info is ignored, so the path stays set and
                    // the version field keeps its earlier text.
                    try
                    {
                        FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(chosen);
                        if (!string.IsNullOrEmpty(fileInfo.ProductVersion))
                            adminUpdateVersion = fileInfo.ProductVersion;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            adminUpdateVersion = AdminField("Версия", adminUpdateVersion, 20);
            // Publishing needs both a path and a non-empty version. The version is not trimmed
            // here, so a field holding only spaces still enables the button. GUI.enabled is
            // restored afterwards so the history buttons below stay clickable.
            bool wasEnabled = GUI.enabled;
            GUI.enabled = wasEnabled && adminUpdatePath.Length > 0 && adminUpdateVersion.Length > 0;
            if (IconButton("arrow-up", "Опубликовать обновление", accentStyle, GUILayout.Height(46)))
            {
                Confirm("Опубликовать сборку версии " + adminUpdateVersion + "? При следующем входе сотрудники обновятся "
                        + "сами — сейчас она уходит только вам для проверки.",
                    () => { Run(PublishAdminUpdate()); });
            }
            GUI.enabled = wasEnabled;
            GUILayout.EndVertical();

            GUILayout.BeginHorizontal(GUILayout.MaxWidth(820));
            SectionTitle("История публикаций");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            // adminHistory stays null until LoadAdminHistory has completed at least once. After
            // that it is never null, because failures keep the old value and empty replies become
            // an empty history.
            if (adminHistory == null)
            {
                GUILayout.Label("Загрузка…", smallStyle);
            }
            else if (adminHistory.versions.Length == 0)
            {
                GUILayout.Label("Пока была только эта версия — откатываться не к чему.", smallStyle);
            }
            else
            {
                foreach (AdminHistoryRow row in adminHistory.versions)
                {
                    GUILayout.BeginHorizontal(insetStyle, GUILayout.MaxWidth(820));
                    GUILayout.Label(row.version, new GUIStyle(bodyStyle)
                    {
                        fontStyle = FontStyle.Bold,
                        wordWrap = false
                    }, GUILayout.Width(90));
                    GUILayout.Label(TimeLabel(row.published) + "  ·  " + Megabytes(row.bytes), smallStyle,
                                    GUILayout.MinWidth(40f));
                    GUILayout.FlexibleSpace();
                    // The current row gets a chip instead of a button, so only the other versions
                    // can be restored.
                    if (row.current)
                    {
                        Chip("Текущая", chipAccentStyle);
                    }
                    else if (Button("Вернуть", smallButtonStyle, GUILayout.Width(110)))
                    {
                        // Copies the row's version string for the deferred confirmation callback,
                        // which runs after this loop has finished.
                        string version = row.version;
                        Confirm("Вернуть версию " + version + " сотрудникам? Переход меняет только текущую версию, "
                                + "сборка меняться не будет.",
                            () => { Run(RestoreAdminUpdate(version)); });
                    }
                    GUILayout.EndHorizontal();
                }
            }

            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Reads the whole build into memory first. If the file cannot be read, Error is set and no
        /// request is sent.
        /// </summary>
        IEnumerator PublishAdminUpdate()
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(adminUpdatePath);
            }
            catch (Exception ex)
            {
                Error = "Не удалось прочитать файл обновления: " + ex.Message;
                yield break;
            }

            Message = "Отправляем обновление на сервер (" + Megabytes(data.Length) + ")…";
            // Api.Version is set to the trimmed version before the PUT, which sends the raw file
            // bytes as the request's data argument.
            Api.Version = adminUpdateVersion.Trim();
            yield return Api.Request("PUT", "/api/admin/update", null, data, null, 1800);
            if (Failed())
                yield break;
            // Clearing the path disables the publish button until a new file is picked.
            // adminUpdateVersion is kept, so the final message can still name the version.
            adminUpdatePath = "";
            yield return LoadAdmin();
            yield return LoadAdminHistory();
            Message = "Обновление " + adminUpdateVersion + " опубликовано и ждёт сотрудников.";
        }

        /// <summary>
        /// Reloads both the admin state and the history after success so that the published card
        /// and the "current" chip match the server.
        /// </summary>
        IEnumerator RevokeAdminUpdate()
        {
            yield return Api.Request("POST", "/api/admin/update/revoke");
            if (Failed())
                yield break;
            yield return LoadAdmin();
            yield return LoadAdminHistory();
            Message = "Обновление снято — сотрудники работают в обычном режиме.";
        }

        /// <summary>
        /// Sends the chosen version and then refreshes state in the same order as revoke.
        /// </summary>
        IEnumerator RestoreAdminUpdate(string version)
        {
            yield return Api.Request("POST", "/api/admin/update/restore", new AdminVersion { version = version });
            if (Failed())
                yield break;
            yield return LoadAdmin();
            yield return LoadAdminHistory();
            Message = "Версия " + version + " снова опубликована для сотрудников.";
        }

        /// <summary>
        /// If PLANNER_SELFTEST_LANG is set, that language is used and Lang.RecordMissing is
        /// switched on. Otherwise the saved preference is used, falling back to "ru-RU". The test
        /// language is never written to PlayerPrefs.
        /// </summary>
        void LoadLanguage()
        {
            string testLanguage = Environment.GetEnvironmentVariable("PLANNER_SELFTEST_LANG");
            Lang.RecordMissing = !string.IsNullOrEmpty(testLanguage);
            Lang.Use(Lang.RecordMissing ? testLanguage : PlayerPrefs.GetString("planner.language", "ru-RU"));
        }

        /// <summary>
        /// When Lang.Use rejects the code, the stored preference is left unchanged. On success it
        /// saves Lang.Code, the code Lang settled on, rather than the argument.
        /// </summary>
        void SetLanguage(string code)
        {
            if (!Lang.Use(code))
            {
                PushToast("Не найден файл языка.", true);
                return;
            }

            PlayerPrefs.SetString("planner.language", Lang.Code);
            PlayerPrefs.Save();
        }

        void LanguageMenu(Rect anchor)
        {
            // Maps the picked display name back to a code by index, which relies on Lang.Names and
            // Lang.Codes being parallel arrays.
            OpenMenu(anchor, Lang.Names, Lang.Name, delegate(string name)
            {
                SetLanguage(Lang.Codes[Array.IndexOf(Lang.Names, name)]);
            });
        }

        void NoteTip(Rect rect, GUIContent content)
        {
            NoteTip(rect, content.text);
        }

        /// <summary>
        /// Always feeds the tour first. While a tour runs, no tooltip is offered at all.
        /// </summary>
        void NoteTip(Rect rect, string label)
        {
            TourNote(rect, label);
            if (TourActive)
                return;
            // Tooltips are only chosen during Repaint and never on mobile. In self-test mode every
            // widget is checked, hovered or not, so that missing tip texts can be collected in
            // tipMissing.
            if (Event.current.type != EventType.Repaint || Mobile || (!selfTesting && !Pointed(rect)))
                return;
            string key = Lang.TipKey(label);
            // A widget whose label has no tip key falls back to a key built from the hovered icon
            // name.
            if (key.Length == 0 && hoverIcon != null)
                key = "icon." + hoverIcon;
            if (key.Length == 0)
                return;
            string tip = Lang.Tip(key);
            if (selfTesting && tip == null)
                tipMissing.Add(key);
            // Pointed is checked again because self-test skipped it above. Tips are also
            // suppressed under dialogs, open popups and while a control holds the mouse
            // (hotControl non-zero).
            if (tip == null || underDialog || popupKind != PopupKind.None ||
                GUIUtility.hotControl != 0 || !Pointed(rect))
                return;
            // Widgets under the floating ct window or a floating tab get no tip unless tipInWindow
            // is set or a dialog is open.
            if (!tipInWindow && !DialogOpen && ((CtVisible && ctWindowRect.Contains(TipPointer))
                || OverFloatingTab(TipPointer)))
                return;
            // Later qualifying widgets in the same Repaint overwrite tipNext, so the last one
            // drawn under the pointer wins.
            tipNext = key;
        }

        /// <summary>
        /// effectProbe, when set, replaces the real pointer. Otherwise Input.mousePosition, whose
        /// origin is bottom-left, is flipped to GUI coordinates and divided by Scale. With a screen
        /// height of 1000, a mouse y of 100 and Scale 2, y = (1000 - 100) / 2 = 450.
        /// </summary>
        Vector2 TipPointer
        {
            get
            {
                if (effectProbe != null)
                    return effectProbe.GetValueOrDefault();
                return new Vector2(Input.mousePosition.x / Scale, (Screen.height - Input.mousePosition.y) / Scale);
            }
        }

        void DrawTip()
        {
            // A change of key restarts the delay timer. Clearing tipNext means NoteTip must offer
            // the key again on every Repaint, and a Repaint without any offer sets tipKey to null.
            if (Event.current.type == EventType.Repaint)
            {
                if (tipNext != tipKey)
                {
                    tipKey = tipNext;
                    tipSince = Time.unscaledTime;
                }
                tipNext = null;
            }
            // Shows nothing until TipDelay seconds have passed on the same key. In self-test mode
            // without effectProbe, the tip is never drawn.
            if (effectProbe == null && (selfTesting || Time.unscaledTime - tipSince < TipDelay))
                return;
            if (string.IsNullOrEmpty(tipKey))
                return;

            string text = Lang.T(Lang.Tip(tipKey));
            GUIStyle tipStyle = new GUIStyle(smallStyle)
            {
                wordWrap = true,
                fontSize = 13,
                padding = new RectOffset(0, 0, 0, 0)
            };
            tipStyle.normal.textColor = Theme.Text;

            UnityEngine.GUIContent content = new UnityEngine.GUIContent(text);
            // The text width is capped at 300 with 2 pixels of slack, and the height is measured
            // at that width. The box adds 12 pixels of horizontal and 8 pixels of vertical
            // padding, matching the label offset below.
            float width = Mathf.Min(300f, tipStyle.CalcSize(content).x + 2);
            float height = tipStyle.CalcHeight(content, width);
            float boxWidth = width + 24;
            float boxHeight = height + 16f;
            Vector2 pointer = TipPointer;
            // The tip sits 14 pixels right of and 22 below the pointer. It flips to the other side
            // if it would pass within 6 pixels of the edge. With W = 1000, pointer.x = 900 and
            // boxWidth = 200, 914 + 200 > 994, so x becomes max(6, 690) = 690.
            float x = pointer.x + 14f;
            float y = pointer.y + 22f;
            if (x + boxWidth > W - 6)
                x = Mathf.Max(6, pointer.x - boxWidth - 10f);
            if (y + boxHeight > H - 6)
                y = Mathf.Max(6, pointer.y - boxHeight - 12);

            // The window body paints only on Repaint. A border-coloured rounded rectangle sits
            // under a card rectangle inset by 1 pixel, giving a 1-pixel outline.
            // BringWindowToFront keeps the tip above other GUI windows.
            GUI.Window(TipWindow, new Rect(x, y, boxWidth, boxHeight), delegate(int id)
            {
                if (Event.current.type != EventType.Repaint)
                    return;
                RoundRect(new Rect(0, 0, boxWidth, boxHeight), Theme.CardBorder, 9);
                RoundRect(new Rect(1, 1, boxWidth - 2, boxHeight - 2), Theme.Card, 8);
                UnityEngine.GUI.Label(new Rect(12, 8, width, height), text, tipStyle);
            }, "", GUIStyle.none);
            GUI.BringWindowToFront(TipWindow);
        }

        /// <summary>
        /// An empty target list is stored as null. TourAvailable treats such a step as always
        /// reachable, and DrawTour dims the whole screen for it.
        /// </summary>
        static TourStep Step(string title, string text, params string[] targets)
        {
            return new TourStep { title = title, text = text, targets = targets.Length == 0 ? null : targets };
        }

        bool TourActive
        {
            get { return tour != null; }
        }

        /// <summary>
        /// Keyed per screen and per user id. With no user, the suffix is empty.
        /// </summary>
        string TourSeenKey(string screen)
        {
            return "planner.tour." + screen + "." + (User == null ? "" : User.id);
        }

        /// <summary>
        /// Only "workspace" and "projects" have tours. Any other screen name is ignored without
        /// changing state.
        /// </summary>
        void StartTour(string screen)
        {
            TourStep[] chosen = screen == "workspace" ? WorkspaceTour : screen == "projects" ? ProjectsTour : null;
            if (chosen == null)
                return;
            tour = chosen;
            tourScreen = screen;
            tourIndex = 0;
            tourDirection = 1;
            tourMissing = 0;
            tourCompleted = false;
            tourStepAt = tourStartedAt = Time.unscaledTime;
            tourSpotShown = false;
            tourTargetFrame = -1;
            tourAllKeys.Clear();
            tourKeysNow.Clear();
            tourKeysLast.Clear();
            // Gathers every target key used anywhere in the tour, so TourNote can track widgets
            // for later steps, not just the current one.
            foreach (TourStep step in chosen)
            {
                if (step.targets == null)
                    continue;
                foreach (string key in step.targets)
                    tourAllKeys.Add(key);
            }
            tipKey = null;
            if (popupKind != PopupKind.None)
                ClosePopup();
            // The screen is marked as seen as soon as the tour starts, so skipping it with Escape
            // also prevents an automatic restart. PlayerPrefs failures are ignored.
            try
            {
                PlayerPrefs.SetInt(TourSeenKey(screen), 1);
                PlayerPrefs.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears tourHeldOn so that a pointer event stashed by TourInput is not replayed after the
        /// tour ends.
        /// </summary>
        void EndTour(bool completed)
        {
            if (!TourActive)
                return;
            tour = null;
            tourCompleted = completed;
            tourHeldOn = false;
            if (completed)
                PushToast(tourScreen == "projects" ? "Проект создан — можно начинать планировать." : "Готово");
        }

        /// <summary>
        /// Auto-starts only when nothing else is on screen. It waits 1.2 s after the screen
        /// appeared, and on the workspace it also waits until a project is open and ct has finished
        /// loading.
        /// </summary>
        void MaybeStartTour()
        {
            if (TourActive || selfTesting || User == null || Busy || IntroActive || DialogOpen || OverlayOpen ||
                adminOpen || popupKind != PopupKind.None)
                return;
            if (lastScreen != "projects" && lastScreen != "workspace")
                return;
            if (Time.unscaledTime - screenShownAt < 1.2f)
                return;
            if (lastScreen == "workspace" && (CurrentProject == null || ctLoading))
                return;
            int seen = 0;
            try
            {
                // If the seen flag cannot be read, seen stays 0 and the tour starts.
                seen = PlayerPrefs.GetInt(TourSeenKey(lastScreen), 0);
            }
            catch (Exception)
            {
            }
            if (seen == 0)
                StartTour(lastScreen);
        }

        bool TourAvailable(int index)
        {
            TourStep step = tour[index];
            if (step.targets == null)
                return true;
            // ctKey counts as available whenever a project is open. Any other key must have been
            // noted during the last completed Repaint pass.
            foreach (string key in step.targets)
                if (key == ctKey ? CurrentProject != null : tourKeysLast.Contains(key))
                    return true;
            return false;
        }

        /// <summary>
        /// Scans from the next index in the given direction and skips steps whose targets are not
        /// on screen. Running past the end forward finishes the tour. Running past the start
        /// backward leaves everything unchanged. For example, at index 2 of 5 moving forward with
        /// steps 3 and 4 unavailable, EndTour(true) is called.
        /// </summary>
        void TourMove(int direction)
        {
            if (!TourActive)
                return;
            for (int i = tourIndex + direction; i >= 0 && i < tour.Length; i += direction)
            {
                if (!TourAvailable(i))
                    continue;
                tourIndex = i;
                // Storing the direction lets DrawTour's automatic skip keep going the way the user
                // was moving.
                tourDirection = direction;
                tourStepAt = Time.unscaledTime;
                tourMissing = 0;
                return;
            }
            if (direction > 0)
                EndTour(true);
        }

        void TourNote(Rect rect, string label)
        {
            // Ignores widgets drawn by the tour card itself (tourDrawing) and any event other than
            // Repaint.
            if (!TourActive || tourDrawing || Event.current.type != EventType.Repaint)
                return;
            string key = Lang.TipKey(label);
            if (key.Length == 0 && hoverIcon != null)
                key = "icon." + hoverIcon;
            if (key.Length == 0 || !tourAllKeys.Contains(key))
                return;
            tourKeysNow.Add(key);
            TourStep step = tour[tourIndex];
            // Only the first matching widget per frame becomes the target, since tourTargetFrame
            // is set to the current frame.
            if (tourTargetFrame == Time.frameCount || step.targets == null || Array.IndexOf(step.targets, key) < 0)
                return;
            Rect onTop = ToTop(rect);
            // Rejects targets lying fully above y = 32, starting below the status bar, or entirely
            // off either side of the screen. The step then counts as missing its target this
            // frame.
            if (onTop.yMax < 32 || onTop.y > H - StatusBar || onTop.xMax < 0 || onTop.x > W)
                return;
            tourTarget = onTop;
            tourTargetFrame = Time.frameCount;
        }

        void TourInput()
        {
            if (!TourActive)
                return;
            Event e = Event.current;
            // On Repaint, the keys collected since the last rotation become tourKeysLast, which
            // TourAvailable reads, and collection starts over.
            if (e.type == EventType.Repaint)
            {
                tourKeysLast.Clear();
                foreach (string key in tourKeysNow)
                    tourKeysLast.Add(key);
                tourKeysNow.Clear();
                return;
            }
            if (e.type == EventType.KeyDown)
            {
                // Escape skips the tour. Right, Enter, keypad Enter and Space go forward, and Left
                // goes back. Every KeyDown and KeyUp is consumed, so no other shortcut fires
                // during the tour.
                if (e.keyCode == KeyCode.Escape)
                    EndTour(false);
                else if (e.keyCode == KeyCode.RightArrow || e.keyCode == KeyCode.Return ||
                         e.keyCode == KeyCode.KeypadEnter || e.keyCode == KeyCode.Space)
                    TourMove(1);
                else if (e.keyCode == KeyCode.LeftArrow)
                    TourMove(-1);
                e.Use();
                return;
            }
            if (e.type == EventType.KeyUp)
            {
                e.Use();
                return;
            }
            bool pointer = e.type == EventType.MouseDown || e.type == EventType.MouseUp || e.type == EventType.MouseDrag ||
                           e.type == EventType.ScrollWheel || e.type == EventType.MouseMove;
            if (!pointer)
                return;
            // Pointer events over the card are stashed and turned into Ignore so the controls
            // underneath skip them. DrawTour restores the real type before drawing the card.
            // Pointer events elsewhere are swallowed, and any other event type passes through
            // unchanged.
            if (tourCard.Contains(e.mousePosition))
            {
                tourHeld = e.type;
                tourHeldOn = true;
                e.type = EventType.Ignore;
            }
            else
            {
                e.Use();
            }
        }

        void DrawTour()
        {
            // The auto-start check runs on Layout, so a tour begins at the start of a GUI frame.
            if (Event.current.type == EventType.Layout)
                MaybeStartTour();
            if (!TourActive)
                return;
            Event e = Event.current;
            if (tourHeldOn)
            {
                e.type = tourHeld;
                tourHeldOn = false;
            }

            // The tour is skipped (not completed) on dialogs, logout, the registry or admin
            // screens, or a screen mismatch: the projects tour needs no open project, and the
            // workspace tour needs one.
            bool tourInterrupted = DialogOpen || User == null || tourScreen == "projects" != (CurrentProject == null) ||
                         registryOpen || adminOpen;
            if (tourInterrupted)
            {
                EndTour(false);
                return;
            }

            TourStep step = tour[tourIndex];
            bool paint = e.type == EventType.Repaint;
            if (paint)
            {
                bool marked = false;
                Rect target = new Rect();
                // A "viewport" target is the scaled viewport inset by 60 on the sides, 70 at the
                // top and 80 at the bottom. For a 1200×800 viewport at Scale 1, that gives (60,
                // 70, 1080, 650).
                if (step.targets != null && Array.IndexOf(step.targets, "viewport") >= 0 && CurrentProject != null)
                {
                    Rect view = GetViewport();
                    target = new Rect(view.x / Scale + 60f, view.y / Scale + 70, view.width / Scale - 120, view.height / Scale - 150);
                    marked = true;
                }
                else if (tourTargetFrame == Time.frameCount)
                {
                    target = tourTarget;
                    marked = true;
                }
                if (step.targets != null && !marked)
                {
                    // After three Repaints without a target and more than 0.15 s on the step, it
                    // tries to move onward, then backward. If neither changes the index, the tour
                    // ends as completed.
                    if (++tourMissing >= 3 && Time.unscaledTime - tourStepAt > 0.15f)
                    {
                        int before = tourIndex;
                        TourMove(tourDirection);
                        if (TourActive && before == tourIndex)
                            TourMove(-tourDirection);
                        if (TourActive && before == tourIndex)
                            EndTour(true);
                        return;
                    }
                }
                else
                {
                    tourMissing = 0;
                }
                // While a target is only briefly missing, tourHasSpot keeps its previous value, so
                // the spotlight does not flicker. Steps without targets clear it.
                if (marked || step.targets == null)
                    tourHasSpot = marked;
                if (marked)
                {
                    Rect grown = new Rect(target.x - 8, target.y - 8, target.width + 16f, target.height + 16f);
                    // The first spotlight snaps into place. Later ones ease toward the target at a
                    // rate of 14 per second, so at 60 fps each frame covers about 1 − e^−0.233 ≈
                    // 21% of the remaining distance.
                    float blend = Animate && tourSpotShown ? 1 - Mathf.Exp(-Time.unscaledDeltaTime * 14f) : 1;
                    tourSpot = new Rect(Mathf.Lerp(tourSpot.x, grown.x, blend), Mathf.Lerp(tourSpot.y, grown.y, blend),
                        Mathf.Lerp(tourSpot.width, grown.width, blend), Mathf.Lerp(tourSpot.height, grown.height, blend));
                    tourSpotShown = true;
                }
            }
            // On events other than Repaint, the card is not drawn for a targeted step that
            // currently has no spotlight and is missing its target.
            if (step.targets != null && !tourHasSpot && !paint && tourMissing > 0)
                return;

            // The dimming and the accents fade in over the first 0.25 s of the tour.
            float fade = Animate ? Mathf.Clamp01((Time.unscaledTime - tourStartedAt) / 0.25f) : 1;
            Color dim = new Color(0, 0, 0, 0.6f * fade);
            if (paint)
            {
                if (tourHasSpot)
                {
                    Rect s = tourSpot;
                    // Four rectangles (above, below, left and right within the spot's band) dim
                    // everything except the spotlight hole. Math.Max stops negative sizes when the
                    // spot reaches past the screen edge.
                    RoundRect(new Rect(0, 0, W, Mathf.Max(0, s.y)), dim, 0);
                    RoundRect(new Rect(0, s.yMax, W, Mathf.Max(0, H - s.yMax)), dim, 0);
                    RoundRect(new Rect(0, s.y, Mathf.Max(0, s.x), s.height), dim, 0);
                    RoundRect(new Rect(s.xMax, s.y, Mathf.Max(0, W - s.xMax), s.height), dim, 0);
                    // The glow alpha pulses between 0.1 and 1.0 times 0.22, drawn 4 pixels outside
                    // the spot. A solid accent outline is then drawn on the spot itself.
                    float pulse = Animate ? 0.55f + 0.45f * Mathf.Sin((Time.unscaledTime - tourStepAt) * 3.2f) : 1;
                    GUI.DrawTexture(new Rect(s.x - 4, s.y - 4, s.width + 8, s.height + 8), Texture2D.whiteTexture,
                        ScaleMode.StretchToFill, true, 0, Theme.Tint(Theme.Accent, 0.22f * pulse * fade), 5, 16f);
                    GUI.DrawTexture(s, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0,
                        Theme.Tint(Theme.Accent, fade), 2.2f, 12);
                }
                else
                {
                    RoundRect(new Rect(0, 0, W, H), dim, 0);
                }
            }

            DrawTourCard(step, fade);
        }

        /// <summary>
        /// Busy is cleared for the run and restored at the end. The first pass waits 8 frames so
        /// Repaints can collect keys, advances once, and checks that a targeted step got a
        /// spotlight and that the card fits on screen.
        /// </summary>
        IEnumerator TourSelfTest(string folder, string screen, string shot)
        {
            bool held = Busy;
            Busy = false;
            StartTour(screen);
            Check(TourActive && PlayerPrefs.GetInt(TourSeenKey(screen), 0) == 1, "Обучение не дошло до " + screen);
            for (int i = 0; i < 8; i++)
                yield return null;
            TourMove(1);
            for (int i = 0; i < 8; i++)
                yield return null;
            Check(TourActive && tourHasSpot && tour[tourIndex].targets != null,
                "Обучение не нашло отмеченный элемент на " + screen + (TourActive ? ": " + tour[tourIndex].title : ""));
            Check(tourCard.width > 0 && tourCard.yMax <= H && tourCard.xMax <= W, "Карточка обучения вышла за экран на " + screen);
            yield return CaptureTest(folder, shot);
            // Advances at most 20 times with 4 frames between steps. The tour must then end
            // through completion.
            for (int i = 0; TourActive && i < 20; i++)
            {
                TourMove(1);
                for (int f = 0; f < 4; f++)
                    yield return null;
            }
            Check(!TourActive && tourCompleted, "Обучение не завершилось на " + screen);

            StartTour(screen);
            for (int i = 0; i < 3; i++)
                yield return null;
            // The second pass feeds a synthetic Escape KeyDown straight into TourInput and then
            // restores the real event. It expects the tour to end without counting as completed.
            Event saved = Event.current;
            Event.current = new Event { type = EventType.KeyDown, keyCode = KeyCode.Escape };
            TourInput();
            Event.current = saved;
            Check(!TourActive && !tourCompleted, "Escape не пропустил обучение на " + screen);
            Busy = held;
        }
    }
}
