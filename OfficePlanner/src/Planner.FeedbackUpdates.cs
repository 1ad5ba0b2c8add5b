/*
 * Runs the help menu, in-app feedback, update checks and stretching the window across monitors.
 * Help choices pass through OpenHelp to the tour, the changelog or the feedback dialog, which may
 * grab a screenshot first. SendFeedback posts the report, uploads the image, then reloads the
 * user's list. Two endless coroutines, started once by StartFeedbackLoop, poll that list and an
 * update manifest. New replies raise feedbackUnread and a toast against a per-user marker kept in
 * PlayerPrefs, and a newer version fills availableUpdate, which drives the banner. Monitor
 * spanning rewrites the native window's style and bounds through Win32 calls after leaving
 * fullscreen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        private void DrawTabDragGhost()
        {
            // Draws only while a tab is being dragged and a pressed tab index exists; a negative
            // tabPress means no tab.
            if (!tabDragging || tabPress < 0) return;
            Vector2 mouse = Event.current.mousePosition;
            // The hit zone is the tab strip grown by 8 units left and right and 18 above and
            // below, so a small drift off the strip still counts as over it.
            Rect strip = new Rect(tabStripRect.x - 8, tabStripRect.y - 18, tabStripRect.width + 16, tabStripRect.height + 36);
            // There are three outcomes by cursor position: inside the grown strip, right of x =
            // 364 GUI units, or anywhere else. For example, a mouse at (500, 300) outside the
            // strip picks the dock-right hint.
            string target = strip.Contains(mouse) ? SR.D("Опустите за пределами панели, чтобы вынести в другое окно", "Release outside the panel to split it off") : mouse.x > 364 ? SR.D("Опустите, чтобы закрепить панель справа", "Release to dock it on the right") : SR.D("Отпустите, чтобы вернуть на место", "Release to put it back");
            string text = TabName(tabPress) + SR.D(" — ", " — ") + target;
            // A new style is built on each call, copied from chipAccentStyle at size 13.
            GUIStyle style = new GUIStyle(chipAccentStyle) { fontSize = 13 };
            Vector2 size = style.CalcSize(new GUIContent(text));
            // The pill sits 14 units right of and 10 below the cursor, 16 wider than the measured
            // text and 30 tall.
            Rect pill = new Rect(mouse.x + 14, mouse.y + 10, size.x + 16, 30);
            // The shadow is 2 units larger on each side and is drawn first, so the card covers all
            // but its rim.
            RoundRect(new Rect(pill.x - 2, pill.y - 2, pill.width + 4, pill.height + 4), Theme.Tint(Color.black, 0.35f), 10);
            RoundRect(pill, Theme.Card, 9);
            GUI.Label(pill, text, style);
        }

        /// <summary>
        /// Enumerates top-level windows and returns the first visible one whose owning process id
        /// matches this process, or IntPtr.Zero if none does. The callback returns false on a
        /// match, which stops EnumWindows early, and true to keep going.
        /// </summary>
        private static IntPtr FindOwnWindow()
        {
            uint own = (uint)Process.GetCurrentProcess().Id;
            ownWindow = IntPtr.Zero;
            // The delegate is held in a static field so it stays referenced for the whole native
            // enumeration. The match is written to ownWindow because the callback's return value
            // only controls the enumeration.
            ownWindowSearch = (window, parameter) => {
                uint process;
                GetWindowThreadProcessId(window, out process);
                if (process != own || !IsWindowVisible(window)) return true;
                ownWindow = window;
                return false;
            };
            EnumWindows(ownWindowSearch, IntPtr.Zero);
            return ownWindow;
        }

        private void SetSpanMonitors(bool on)
        {
            // The choice is persisted before it is applied, so RestoreSpanMonitors can reapply it
            // on the next launch. report=true shows the outcome message.
            Tabs.spanMonitors = on;
            SaveTabLayout();
            StartCoroutine(ApplySpanMonitors(on, true));
        }

        // Leaving fullscreen takes effect only after a frame, so each step of the transition waits one out.
        private IEnumerator ApplySpanMonitors(bool on, bool report)
        {
            if (UnityEngine.Screen.fullScreenMode != FullScreenMode.Windowed)
            {
                UnityEngine.Screen.fullScreenMode = FullScreenMode.Windowed;
                yield return null;
                yield return null;
            }
            IntPtr window = FindOwnWindow();
            // If no visible window of this process is found, nothing is changed. The error appears
            // only when report is set, so the startup restore fails silently.
            if (window == IntPtr.Zero)
            {
                if (report) Error = SR.D("Окно не найдено.", "Window not found.");
                yield break;
            }
            // ShowWindow runs first and one frame passes before the style is swapped.
            ShowWindow(window, 9);
            yield return null;
            if (on)
            {
                // The four system metrics give the position and size the window is stretched to;
                // width and height are reused in the message.
                int left = GetSystemMetrics(76), top = GetSystemMetrics(77), width = GetSystemMetrics(78), height = GetSystemMetrics(79);
                // Index -16 of SetWindowLongPtr replaces the window's style before SetWindowPos
                // applies the new bounds; each branch writes its own style value.
                SetWindowLongPtr(window, -16, new IntPtr(0x90000000));
                SetWindowPos(window, IntPtr.Zero, left, top, width, height, 0x0020 | 0x0040);
                if (report) Message = SR.D("На мониторах: " + width + " × " + height + " пкс.", "Across " + width + " × " + height + " px.");
            }
            else
            {
                // Turning it off writes a different style, resets the bounds to the origin with
                // the size from metrics 0 and 1, and then calls ShowWindow with command 3.
                SetWindowLongPtr(window, -16, new IntPtr(0x10CF0000));
                SetWindowPos(window, IntPtr.Zero, 0, 0, GetSystemMetrics(0), GetSystemMetrics(1), 0x0020 | 0x0040);
                ShowWindow(window, 3);
                if (report) Message = SR.D("Снова в окне.", "Back in its window.");
            }
        }

        // The choice from last launch is applied only once the first frames are done and the window's style has settled.
        private void RestoreSpanMonitors()
        {
            // Runs once per launch, never during self-test, and not before 2 s of unscaled time.
            // OnGUI calls it on every Repaint, so it simply returns until then. spanApplied is set
            // even when spanning is off, so later calls stop at the first check.
            if (spanApplied || selfTesting || Time.unscaledTime < 2f) return;
            spanApplied = true;
            if (Tabs.spanMonitors) StartCoroutine(ApplySpanMonitors(true, false));
        }

        // Feedback and the changelog. Which replies were already seen is remembered per account id.
        private string FeedbackSeenKey { get { return SR.D("op.fbseen.", "op.fbseen.") + (User == null ? "" : User.id); } }

        private void HelpButton(Rect rect, bool withLabel)
        {
            // Managers get only HelpItems[3] and [4]. The chosen string is mapped back to its
            // index in the full HelpItems array, so OpenHelp receives the same numbering for both
            // lists.
            if (IconButtonAt(rect, SR.D("", 96), withLabel ? SR.D("", 49) : "", ghostStyle))
                OpenMenu(ToTop(rect), IsManager ? new[] { HelpItems[3], HelpItems[4] } : HelpItems, "", value => OpenHelp(Array.IndexOf(HelpItems, value)));
            // The warning dot shows while feedbackUnread is above zero.
            if (feedbackUnread > 0) Dot(new Rect(rect.xMax - 12, rect.y + 4, 10, 10), Theme.Warning);
        }

        private void OpenHelp(int item)
        {
            // Indexes 3 and 4 are open to everyone. Indexes 0–2 are feedback kinds and are refused
            // for managers, as is -1 from an unmatched Array.IndexOf.
            if (item == 4)
            {
                StartTour(CurrentProject != null ? SR.D("", 101) : SR.D("", 134));
                return;
            }
            if (item == 3)
            {
                // Opening the changelog resets its flags and scrolls to the top.
                changelogOpen = true;
                changelogAdmin = false;
                changelogSite = false;
                changelogScroll = Vector2.zero;
                return;
            }
            if (IsManager || item < 0 || item > 2) return;
            feedbackKind = item;
            // The current Error and project number are captured now, so the report describes the
            // state when help was opened, not when it is sent.
            feedbackError = Error;
            feedbackProject = CurrentProject == null ? "" : CurrentProject.project_number;
            // Kind 0 opens the dialog only after CaptureForFeedback grabs the screen, so the shot
            // shows the UI without the dialog.
            if (item == 0)
            {
                StartCoroutine(CaptureForFeedback());
                return;
            }
            OpenFeedback();
        }

        private void OpenFeedback()
        {
            // Opening counts as reading. The seen marker is written from the current list, and the
            // list is refetched; LoadMyFeedback marks again because feedbackOpen is now set.
            feedbackOpen = true;
            feedbackScroll = Vector2.zero;
            MarkFeedbackSeen();
            StartCoroutine(LoadMyFeedback(false));
        }

        private IEnumerator CaptureForFeedback()
        {
            // ReadPixels needs the finished frame, hence WaitForEndOfFrame. The texture matches
            // the screen size at that moment, as RGB24 without mipmaps.
            yield return new WaitForEndOfFrame();
            // Any earlier capture is destroyed first, so textures do not pile up across repeated
            // reports.
            if (feedbackImage != null) Destroy(feedbackImage);
            feedbackImage = new Texture2D(UnityEngine.Screen.width, UnityEngine.Screen.height, TextureFormat.RGB24, false);
            feedbackImage.ReadPixels(new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height), 0, 0);
            feedbackImage.Apply();
            feedbackShot = true;
            OpenFeedback();
        }

        private void CloseFeedback()
        {
            feedbackOpen = false;
            // Closing frees the screenshot texture. SendFeedback uploads only while feedbackImage
            // is non-null.
            if (feedbackImage != null)
            {
                Destroy(feedbackImage);
                feedbackImage = null;
            }
        }

        private IEnumerator SendFeedback()
        {
            // Managers cannot send feedback; OpenHelp also refuses these items for them.
            if (IsManager) yield break;
            // feedbackKind indexes FeedbackKinds and is set by OpenHelp to 0, 1 or 2.
            string kind = FeedbackKinds[feedbackKind];
            FeedbackRequest request = new FeedbackRequest
            {
                kind = kind,
                body = feedbackText.Trim(),
                context = new FeedbackContext
                {
                    version = SR.D("", 1),
                    screen = lastScreen,
                    project = feedbackProject,
                    error = feedbackError,
                    resolution = UnityEngine.Screen.width + SR.D("", 129) + UnityEngine.Screen.height,
                    os = SystemInfo.operatingSystem
                }
            };
            // Posts the report with a 90-second timeout. On failure the coroutine stops with the
            // text still in place and the dialog open.
            yield return Api.Request(SR.D("", 187), SR.D("", 134), request, null, null, 90, null);
            if (Failed()) yield break;
            // The id of the created report builds the upload path for the screenshot.
            string id = Api.Read<IdResponse>().id;
            // The completion message is chosen by kind and is shown only after everything
            // succeeds.
            string done = kind == SR.D("", 53) ? SR.D("", 33) : kind == SR.D("", 242) ? SR.D("", 128) : SR.D("", 242);
            // The screenshot goes up only for one kind and only when a capture exists, as PNG
            // bytes with a 300-second timeout.
            if (kind == SR.D("", 31) && feedbackShot && feedbackImage != null)
            {
                byte[] png = ImageConversion.EncodeToPNG(feedbackImage);
                yield return Api.Request(SR.D("", 162), SR.D("", 231) + id + SR.D("", 255), null, png, null, 300, null);
                if (Failed())
                {
                    // The report itself was already created, so the text is cleared here too,
                    // while the dialog stays open with the prefixed error.
                    Error = SR.D("", 80) + Error;
                    feedbackText = "";
                    yield break;
                }
            }
            feedbackText = "";
            // The list is reloaded while the dialog is still open, so LoadMyFeedback marks
            // everything seen instead of raising a toast for the new report.
            yield return LoadMyFeedback(true);
            CloseFeedback();
            Message = done;
        }

        /// <summary>
        /// Fetches the user's reports through a separate PlannerApi that shares BaseUrl and Token.
        /// Its Error and response therefore do not overwrite the shared Api, which SendFeedback
        /// reads right after its own calls. On failure it exits and keeps the old list.
        /// </summary>
        private IEnumerator LoadMyFeedback(bool quiet)
        {
            if (User == null) yield break;
            PlannerApi api = new PlannerApi { BaseUrl = Api.BaseUrl, Token = Api.Token };
            yield return api.Request(SR.D("", 221), SR.D("", 91), null, null, null, 30, null);
            if (!string.IsNullOrEmpty(api.Error)) yield break;
            FeedbackList list = api.Read<FeedbackList>();
            // A null response or null array becomes an empty array, so CountUnread and
            // MarkFeedbackSeen can iterate without checks.
            myFeedback = list == null || list.feedback == null ? new FeedbackItem[0] : list.feedback;
            int unread = CountUnread();
            // While the dialog is open, everything counts as seen. Otherwise the badge takes the
            // new count and a toast appears only when it grew: 1 → 2 toasts, 2 → 1 does not.
            if (feedbackOpen)
            {
                MarkFeedbackSeen();
            }
            else
            {
                if (unread > feedbackUnread && !selfTesting) PushToast(SR.D("", 63), false);
                feedbackUnread = unread;
            }
        }

        private int CountUnread()
        {
            // Counts replied reports whose updated stamp is newer than the stored marker. For
            // example, marker 100 with items (reply, 90), (reply, 120) and (no reply, 130) gives
            // 1. A marker that fails to parse leaves seen at 0, so every replied item counts as
            // unread.
            long seen = 0;
            try { long.TryParse(PlayerPrefs.GetString(FeedbackSeenKey, SR.D("", 239)), out seen); } catch { }
            int unread = 0;
            foreach (FeedbackItem item in myFeedback)
                if (!string.IsNullOrEmpty(item.reply) && item.updated > seen) unread++;
            return unread;
        }

        private void MarkFeedbackSeen()
        {
            // Stores the newest updated stamp among all reports as the marker, so later replies
            // with larger stamps count as unread. The badge clears first; an empty list or a
            // self-test clears it without touching storage, keeping the old marker.
            long latest = 0;
            foreach (FeedbackItem item in myFeedback) latest = Math.Max(latest, item.updated);
            feedbackUnread = 0;
            if (selfTesting || latest == 0) return;
            try
            {
                PlayerPrefs.SetString(FeedbackSeenKey, latest.ToString());
                PlayerPrefs.Save();
            }
            catch { }
        }

        private IEnumerator FeedbackLoop()
        {
            // Polls feedback every 120 s of real time after a 5 s start delay, skipping rounds
            // while signed out, self-testing or without a token. Realtime waits keep it going when
            // timeScale is 0.
            yield return new WaitForSecondsRealtime(5f);
            while (true)
            {
                if (User != null && !selfTesting && !string.IsNullOrEmpty(Api.Token)) yield return LoadMyFeedback(true);
                yield return new WaitForSecondsRealtime(120f);
            }
        }

        private void StartFeedbackLoop()
        {
            // OnGUI calls this on every event; the flag makes both loops start only once per
            // component.
            if (feedbackLoopStarted) return;
            feedbackLoopStarted = true;
            StartCoroutine(FeedbackLoop());
            StartCoroutine(UpdateLoop());
        }

        private IEnumerator UpdateLoop()
        {
            // Checks for updates 20 s after start, then every 600 s, only with a BaseUrl set and
            // outside self-test.
            yield return new WaitForSecondsRealtime(20f);
            while (true)
            {
                if (!selfTesting && !string.IsNullOrEmpty(Api.BaseUrl)) yield return CheckForUpdate();
                yield return new WaitForSecondsRealtime(600f);
            }
        }

        private IEnumerator CheckForUpdate()
        {
            // Fetches the manifest without a token, with a 15 s timeout. A manifest that fails to
            // read stays null, which UpdateOffer turns into no offer.
            PlannerApi api = new PlannerApi { BaseUrl = Api.BaseUrl };
            yield return api.Request(SR.D("", 111), SR.D("", 88), null, null, null, 15, null);
            if (!string.IsNullOrEmpty(api.Error) || api.Bytes == null) yield break;
            UpdateManifest manifest = null;
            try { manifest = api.Read<UpdateManifest>(); } catch { }
            string offer = UpdateOffer(manifest);
            // Only a changed offer un-hides the banner and raises a toast, so repeated checks with
            // the same version stay quiet after Later. availableUpdate is overwritten even with
            // "", so a withdrawn update hides the banner.
            if (offer.Length > 0 && availableUpdate != offer)
            {
                updateBannerHidden = false;
                if (!selfTesting) PushToast(SR.D("", 20) + offer + SR.D("", 174), false);
            }
            availableUpdate = offer;
        }

        private string UpdateOffer(UpdateManifest manifest)
        {
            // Returns the manifest version to offer, or "". It offers a higher version, or any
            // different one when force is set, which allows moving back. With current 1.3 and
            // manifest 1.2 it returns "" unless force is set, and then "1.2".
            if (manifest == null || !manifest.available || string.IsNullOrEmpty(manifest.version)) return "";
            Version offered, current;
            // Version.TryParse needs at least major.minor, so a manifest version such as "2"
            // yields no offer.
            if (!Version.TryParse(manifest.version, out offered) || !Version.TryParse(SR.D("", 63), out current)) return "";
            if (offered > current || (manifest.force && offered != current)) return manifest.version;
            return "";
        }

        private Rect UpdateBannerRect
        {
            get
            {
                // At most 600 wide, keeping 16-unit margins. W = 500 gives width 468 at x 16; W =
                // 1200 gives 600 at x 300. The banner is 64 tall and sits 112 units above the
                // status bar.
                float width = Mathf.Min(600, W - 32);
                return new Rect((W - width) * 0.5f, H - StatusBar - 112, width, 64);
            }
        }

        private Rect RestartButtonRect
        {
            get
            {
                Rect banner = UpdateBannerRect;
                // Buttons are laid out from the banner's right edge. Restart spans xMax-276 to
                // xMax-120 and Later spans xMax-112 to xMax-12, leaving an 8-unit gap.
                return new Rect(banner.xMax - 276, banner.y + 13, 156, 38);
            }
        }

        private Rect LaterButtonRect
        {
            get
            {
                Rect banner = UpdateBannerRect;
                return new Rect(banner.xMax - 112, banner.y + 13, 100, 38);
            }
        }

        private bool UpdateBannerShown
        {
            // Hidden when there is no update, after Later, when signed out, or while any dialog,
            // confirm or popup is open, so it never sits over them.
            get { return !string.IsNullOrEmpty(availableUpdate) && !updateBannerHidden && User != null && !DialogOpen && confirmAction == null && popupKind == PopupKind.None; }
        }

        private bool OverUpdateBanner(Vector2 point)
        {
            // Uses the same visibility rule as drawing and input, so a hidden banner never claims
            // the point.
            return UpdateBannerShown && UpdateBannerRect.Contains(point);
        }

        private void UpdateBannerInput()
        {
            // OnGUI calls this before the screen is drawn, and it consumes every mouse event
            // inside the banner, so clicks on it never reach the UI underneath. A left press
            // anywhere inside is consumed, even between the buttons.
            if (!UpdateBannerShown) return;
            Event current = Event.current;
            if (!UpdateBannerRect.Contains(current.mousePosition)) return;
            if (current.type == EventType.MouseDown && current.button == 0)
            {
                if (RestartButtonRect.Contains(current.mousePosition))
                {
                    RequestRestart();
                }
                else if (LaterButtonRect.Contains(current.mousePosition))
                {
                    // Later hides the banner until a different version is offered.
                    updateBannerHidden = true;
                    Message = SR.D("", 77);
                }
                current.Use();
                return;
            }
            if (current.type == EventType.MouseUp || current.type == EventType.MouseDrag || current.type == EventType.ScrollWheel) current.Use();
        }

        private void DrawUpdateBanner()
        {
            // Drawn only on Repaint with style.Draw instead of GUI.Button, because clicks are
            // handled in UpdateBannerInput; the hover flag only follows the mouse.
            if (!UpdateBannerShown || Event.current.type != EventType.Repaint) return;
            Rect banner = UpdateBannerRect;
            Vector2 mouse = Event.current.mousePosition;
            // Layers, in order: a shadow 3 units larger, a warning-colored frame, then the card
            // inset by 1.5, which leaves a thin colored border.
            RoundRect(new Rect(banner.x - 3, banner.y - 3, banner.width + 6, banner.height + 6), Theme.Tint(Color.black, 0.3f), 14);
            RoundRect(banner, Theme.Warning, 12);
            RoundRect(new Rect(banner.x + 1.5f, banner.y + 1.5f, banner.width - 3, banner.height - 3), Theme.Card, 11);
            DrawIcon(new Rect(banner.x + 16, banner.y + 21, 22, 22), SR.D("", 46), Theme.Warning);
            GUIStyle title = new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) };
            GUIStyle note = new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) };
            // The text column starts at 48, after the icon, and leaves 290 for the buttons. A
            // 600-wide banner gives 262 units of text, clipped beyond that.
            float textWidth = banner.width - 48 - 290;
            GUI.Label(new Rect(banner.x + 48, banner.y + 12, textWidth, 22), SR.D("", 60) + availableUpdate, title);
            GUI.Label(new Rect(banner.x + 48, banner.y + 34, textWidth, 18), SR.D("", 37), note);
            accentStyle.Draw(RestartButtonRect, new GUIContent(SR.D("", 212)), RestartButtonRect.Contains(mouse), false, false, false);
            ghostStyle.Draw(LaterButtonRect, new GUIContent(SR.D("", 227)), LaterButtonRect.Contains(mouse), false, false, false);
        }

        private void RequestRestart()
        {
            // With unsaved changes (Dirty), the user confirms first, and RestartForUpdate runs as
            // the confirm action.
            if (Dirty)
            {
                Confirm(SR.D("", 211), RestartForUpdate);
                return;
            }
            RestartForUpdate();
        }

        private void RestartForUpdate()
        {
            string launcher = Environment.GetEnvironmentVariable(SR.D("", 177));
            // The launcher path comes from an environment variable. A missing or nonexistent file
            // shows a message and the app keeps running.
            if (string.IsNullOrEmpty(launcher) || !File.Exists(launcher))
            {
                Message = SR.D("", 88);
                return;
            }
            // During self-test it stops after the path check, without launching or quitting.
            if (selfTesting) return;
            try
            {
                // UseShellExecute must be false for edits to EnvironmentVariables to reach the
                // child. The working directory is the launcher's folder, and one variable is
                // removed from the child's copy of the environment.
                ProcessStartInfo start = new ProcessStartInfo(launcher) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(launcher) };
                start.EnvironmentVariables.Remove(SR.D("", 229));
                Process.Start(start);
                // The app quits only after Process.Start returns; if that throws, it stays open
                // with the error.
                Application.Quit();
            }
            catch (Exception exception)
            {
                Error = SR.D("", 114) + exception.Message + SR.D("", 8);
            }
        }

        private static string FeedbackStatus(string status)
        {
            // Maps a status string to display text; any other status gets the last text.
            if (status == SR.D("", 146)) return SR.D("", 105);
            if (status == SR.D("", 75)) return SR.D("", 88);
            return SR.D("", 25);
        }

        private GUIStyle FeedbackChip(string status)
        {
            // Maps a status to a chip style; any other status gets the plain chip.
            if (status == SR.D("", 181)) return chipAccentStyle;
            if (status == SR.D("", 61)) return chipWarnStyle;
            return chipStyle;
        }
    }
}
