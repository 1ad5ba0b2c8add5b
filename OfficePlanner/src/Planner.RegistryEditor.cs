/*
 * Holds an icon-plus-caption button helper, the intro splash animation, a Windows window-icon
 * setter and the project registry editor. IntroActive starts its clock on the first query and ends
 * after IntroLength or on a click or key. DrawIntro then loads an image beside the app's data
 * folder once, builds a 128×128 alpha mask from it, and refills a sheen texture from that mask on
 * every Repaint. OpenRegistryEditor resets the editor state and starts LoadRegistry.
 * SelectRegistryRow copies a fetched row into registryEdit, and SaveRegistryRow posts it and
 * reloads both the registry and the project list. DrawRegistry shows the list and form side by
 * side when wide, or one of them when narrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace OfficePlanner
{
    public partial class Planner
    {
        /// <summary>
        /// The caption gets three leading spaces to leave room for the icon. ButtonAt draws the
        /// button itself, and the icon is painted over it afterwards.
        /// </summary>
        private bool IconButtonAt(Rect rect, string icon, string text, GUIStyle style)
        {
            GUIContent label = new GUIContent(string.IsNullOrEmpty(text) ? "" : "   " + text);
            // hoverIcon is set only for the duration of the ButtonAt call and cleared right after,
            // so it refers only to this button.
            hoverIcon = icon;
            bool clicked = ButtonAt(rect, label, style);
            hoverIcon = null;
            if (Event.current.type == EventType.Repaint)
            {
                float iconX;
                // An icon-only button centers the icon. With text, the icon sits where the text
                // starts: at the left padding for left-aligned styles, otherwise shifted by half
                // the free space. For example, 200 px of usable width and 120 px of text put it 40
                // px past the padding.
                if (label.text.Length == 0)
                {
                    iconX = rect.center.x - IconSize * .5f;
                }
                else
                {
                    float textWidth = style.CalcSize(label).x - style.padding.horizontal;
                    bool left = style.alignment == TextAnchor.MiddleLeft || style.alignment == TextAnchor.UpperLeft || style.alignment == TextAnchor.LowerLeft;
                    float usable = rect.width - style.padding.horizontal;
                    iconX = rect.x + style.padding.left + (left ? 0f : Mathf.Max(0f, (usable - textWidth) * .5f));
                }
                // The hover color is used only when the button is enabled, the mouse is inside it
                // and the style's hover color is not fully transparent. A disabled button's icon
                // is drawn at half alpha.
                Color color = GUI.enabled && rect.Contains(Event.current.mousePosition) && style.hover.textColor.a > 0f ? style.hover.textColor : style.normal.textColor;
                color.a *= GUI.enabled ? 1f : .5f;
                DrawIcon(new Rect(iconX, rect.center.y - IconSize * .5f, IconSize, IconSize), icon, color);
            }
            return clicked;
        }

        private string DesktopFile(string name)
        {
            // Application.dataPath is the player's data folder, so its parent directory is the
            // folder that contains that data folder.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.dataPath), name);
        }

        /// <summary>
        /// While a preview time is set (≥ 0), the intro is frozen at that moment; otherwise the
        /// time is unscaled seconds since introStart.
        /// </summary>
        private float IntroTime { get { return introPreviewAt >= 0f ? introPreviewAt : Time.unscaledTime - introStart; } }

        /// <summary>
        /// This getter changes state: the first active query starts the clock, and passing
        /// IntroLength sets introDone. A preview keeps the intro active; introDone, self-testing or
        /// disabled effects turn it off.
        /// </summary>
        private bool IntroActive
        {
            get
            {
                if (introPreviewAt >= 0f)
                {
                    return true;
                }
                if (introDone || selfTesting || !Effects)
                {
                    return false;
                }
                if (introStart < 0f)
                {
                    introStart = Time.unscaledTime;
                }
                if (Time.unscaledTime - introStart > IntroLength)
                {
                    introDone = true;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The texture is loaded only until introIcon is set. A missing file, a failed decode or
        /// any exception marks the intro done, so it is never retried.
        /// </summary>
        private void LoadIntro()
        {
            if (introIcon != null)
            {
                return;
            }
            try
            {
                string path = DesktopFile(base64("TGxjOUNyUXlPc3FsQWlzTUdpZGFoZ0kySTU1bmlzNlp5bGVBek05c1dKZ29UTjBNR"));
                if (!File.Exists(path))
                {
                    introDone = true;
                    return;
                }
                // Texture2D.LoadImage resizes the texture to the image, so the 2×2 size is only a
                // placeholder. Mipmaps with trilinear filtering keep the image smooth when it is
                // drawn smaller.
                introIcon = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                introIcon.wrapMode = TextureWrapMode.Clamp;
                introIcon.filterMode = FilterMode.Trilinear;
                if (!introIcon.LoadImage(File.ReadAllBytes(path)))
                {
                    introDone = true;
                    return;
                }
                // The mask samples the icon's alpha at the centers of a 128×128 grid, using (x +
                // .5) / 128, so later sheen frames do not have to read the source texture again.
                introMask = new float[128 * 128];
                for (int y = 0; y < 128; y++)
                {
                    for (int x = 0; x < 128; x++)
                    {
                        introMask[x + y * 128] = introIcon.GetPixelBilinear((x + .5f) / 128f, (y + .5f) / 128f).a;
                    }
                }
                // The sheen texture has no mipmaps, because DrawIntro rewrites and uploads all of
                // its pixels on each Repaint.
                introSheen = new Texture2D(128, 128, TextureFormat.RGBA32, false);
                introSheen.wrapMode = TextureWrapMode.Clamp;
            }
            catch
            {
                introDone = true;
            }
        }

        private void IntroInput()
        {
            Event current = Event.current;
            if (!IntroActive)
            {
                return;
            }
            // A click ends the intro and is consumed, so it does not also reach the interface
            // underneath; a key press ends the intro but is not consumed.
            if (current.type == EventType.MouseDown)
            {
                introDone = true;
                current.Use();
                return;
            }
            if (current.type == EventType.KeyDown)
            {
                introDone = true;
            }
        }

        /// <summary>
        /// The timeline runs as follows: the icon fades in over 0–0.35 s and grows over 0–0.55 s;
        /// the sheen crosses over 0.15–1.25 s; the text fades in over 0.55–0.95 s; and everything
        /// fades out over 1.5–1.9 s.
        /// </summary>
        private void DrawIntro()
        {
            if (!IntroActive)
            {
                return;
            }
            LoadIntro();
            if (introIcon == null)
            {
                return;
            }
            Event current = Event.current;
            float time = IntroTime;
            // The overall fade is 1 until 1.5 s, then falls linearly to 0 at 1.9 s; at 1.7 s it is
            // 0.5.
            float fade = 1f - Mathf.Clamp01((time - 1.5f) / .4f);
            Color saved = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, fade);
            GUI.DrawTexture(new Rect(0, 0, W, H), background);

            float t = Mathf.Clamp01(time / .55f);
            float overshoot = 1f + 2.2f * Mathf.Pow(t - 1f, 3f) + 1.2f * Mathf.Pow(t - 1f, 2f);
            // The base size is the smaller of 168 px and 30% of the screen width. At t = 0 the
            // curve is 0, giving 82% of that size, and at t = 1 it is 1, giving full size.
            float size = Mathf.Min(168f, W * .3f) * Mathf.Lerp(.82f, 1f, overshoot);
            // The icon is centered horizontally with its center 42% of the way down the screen.
            Rect iconRect = new Rect((W - size) * .5f, H * .42f - size * .5f, size, size);

            if (spotTexture != null)
            {
                // The glow pulses with a sine at 5 rad/s between 0.2 and 0.5 alpha, scaled up by
                // t, and is drawn at 3.2 times the icon size around the icon's center.
                float glowAlpha = (.35f + .15f * Mathf.Sin(time * 5f)) * t;
                GUI.color = new Color(1f, 1f, 1f, fade * glowAlpha);
                GUI.DrawTexture(new Rect(iconRect.center.x - size * 1.6f, iconRect.center.y - size * 1.6f, size * 3.2f, size * 3.2f), spotTexture);
            }

            GUI.color = new Color(1f, 1f, 1f, fade * Mathf.Clamp01(time / .35f));
            GUI.DrawTexture(iconRect, introIcon, ScaleMode.ScaleToFit);
            // The sheen pixels are rebuilt only on Repaint, because only that event actually
            // draws.
            if (current.type == EventType.Repaint && introSheen != null)
            {
                // блик скользит по изображению наискось, только там, где значок плотный
                float sweep = Mathf.Lerp(-.35f, 1.35f, Mathf.Clamp01((time - .15f) / 1.1f));
                Color32[] pixels = new Color32[128 * 128];
                for (int y = 0; y < 128; y++)
                {
                    for (int x = 0; x < 128; x++)
                    {
                        // In texture space, where y = 0 is the bottom row, diag goes from about 0
                        // at the top-left to about 1 at the bottom-right. Because sweep runs from
                        // −0.35 to 1.35, the band enters and leaves the icon completely.
                        float diag = (x + (128 - y)) / 256f;
                        // band is 1 where diag equals sweep and drops to 0 at a distance of 0.09.
                        // The pixel alpha is mask · band² · 120, so it peaks at 120 on fully
                        // opaque parts of the icon.
                        float band = Mathf.Clamp01(1f - Mathf.Abs(diag - sweep) / .09f);
                        pixels[x + y * 128] = new Color32(255, 255, 255, (byte)(introMask[x + y * 128] * band * band * 120f));
                    }
                }
                introSheen.SetPixels32(pixels);
                introSheen.Apply(false);
                GUI.DrawTexture(iconRect, introSheen, ScaleMode.ScaleToFit);
            }

            float textWeight = Mathf.Clamp01((time - .55f) / .4f);
            GUI.color = new Color(1f, 1f, 1f, fade * textWeight);
            GUIStyle titleBig = new GUIStyle(titleStyle) { alignment = TextAnchor.MiddleCenter, fontSize = 30, wordWrap = false };
            // The title and subtitle start 10 px lower and slide up into place as textWeight rises
            // from 0 to 1.
            GUI.Label(new Rect(0, iconRect.yMax + 22f + (1f - textWeight) * 10f, W, 44f), decode(base64("0J/Qu9Cw0L3RkdGA0LrQsA")), titleBig);
            GUI.Label(new Rect(0, iconRect.yMax + 66 + (1f - textWeight) * 10f, W, 26), base64("0J7Qr9Cg0JMg4oCUINGB0YPRmtGC0LA="), new GUIStyle(subStyle) { alignment = TextAnchor.MiddleCenter, wordWrap = false });
            GUI.color = saved;
        }

        // иконка окна из файла рядом с exe; пока окна ещё нет - повтор позже
        private void SetWindowIcon()
        {
            // Attempts happen at most once per second and stop after 30 s of runtime.
            // windowIconSet becomes true on success, when the file is missing, or after an
            // exception, which stops any further attempts.
            if (windowIconSet || Time.unscaledTime - windowIconTried < 1f || Time.unscaledTime > 30f)
            {
                return;
            }
            windowIconTried = Time.unscaledTime;
            try
            {
                string iconFile = DesktopFile(base64(
                    "Q2gwQmUxQzJjMWM3YzF3dlBXNWliMldzSWpaNmFpczZCdVR5enAzSlFpZGFoZ0kySTU1bmlzNlp5bGVBek05c1dKZ29UTjBNR"
                ));
                if (!File.Exists(iconFile))
                {
                    windowIconSet = true;
                    return;
                }
                uint own = (uint)Process.GetCurrentProcess().Id;
                foundWindow = IntPtr.Zero;
                // The callback returns true to keep enumerating and false to stop at the first
                // visible window owned by this process. Keeping the delegate in a field keeps it
                // reachable while native code calls it.
                windowSearch = delegate (IntPtr window, IntPtr parameter)
                {
                    uint process;
                    GetWindowThreadProcessId(window, out process);
                    if (process != own || !IsWindowVisible(window))
                    {
                        return true;
                    }
                    foundWindow = window;
                    return false;
                };
                EnumWindows(windowSearch, IntPtr.Zero);
                // When no window is found yet, the method returns without setting windowIconSet,
                // so the next attempt comes a second later.
                if (foundWindow == IntPtr.Zero)
                {
                    return;
                }
                // The icon file is loaded twice, at the big and small sizes reported by
                // GetSystemMetrics. Each handle is sent to the window only if it loaded, and the
                // attempt counts as done even if both loads failed.
                IntPtr big = LoadImage(IntPtr.Zero, iconFile, 1, GetSystemMetrics(11), GetSystemMetrics(12), 0x10);
                IntPtr small = LoadImage(IntPtr.Zero, iconFile, 1, GetSystemMetrics(49), GetSystemMetrics(50), 0x10);
                if (big != IntPtr.Zero)
                {
                    SendMessage(foundWindow, 0x80, (IntPtr)1, big);
                }
                if (small != IntPtr.Zero)
                {
                    SendMessage(foundWindow, 0x80, (IntPtr)0, small);
                }
                windowIconSet = true;
            }
            catch
            {
                windowIconSet = true;
            }
        }

        public void OpenRegistryEditor(string number)
        {
            // For non-engineers, Message is set and nothing opens.
            if (!IsEngineer)
            {
                Message = SR.D("", 36);
                return;
            }
            registryOpen = true;
            registryError = "";
            registryFilter = "";
            registryEdit = null;
            registrySelected = -1;
            // With no number, a blank row is prepared for a new project. LoadRegistry does not
            // clear registryEdit, so the blank form stays up while the list loads.
            if (string.IsNullOrEmpty(number))
            {
                NewRegistryRow();
            }
            Run(LoadRegistry(number));
        }

        private void CloseRegistryEditor()
        {
            // The fetched registry data is left in place; only the editing state and any popup are
            // cleared.
            registryOpen = false;
            registryEdit = null;
            registrySelected = -1;
            registryError = "";
            ClosePopup();
        }

        private IEnumerator LoadRegistry(string focus)
        {
            // registryLoading stays true while the request runs. On failure the method returns and
            // leaves the previous registry untouched.
            registryLoading = true;
            yield return Api.Request(SR.D("", 201), SR.D("", 173), new RegistryOpenRequest { open = false }, null, null, 90, null);
            registryLoading = false;
            if (Failed())
            {
                yield break;
            }
            // A null response becomes an empty RegistryData, and null rows become an empty array,
            // so the list can use Length safely.
            registry = Api.Read<RegistryData>() ?? new RegistryData();
            if (registry.rows == null)
            {
                registry.rows = new RegistryRow[0];
            }
            // The focus number must exactly match a row's project_number. When none matches, the
            // current selection and edit are left as they are.
            int index = string.IsNullOrEmpty(focus) ? -1 : Array.FindIndex(registry.rows, row => row.project_number == focus);
            if (index >= 0)
            {
                SelectRegistryRow(index);
            }
        }

        private void SelectRegistryRow(int index)
        {
            registrySelected = index;
            registryError = "";
            ClosePopup();
            // The form edits a copy, so the list row stays unchanged until a save reloads it.
            // original_number keeps the number as it was loaded, which the reload button uses to
            // refocus the same row.
            RegistryRow row = registry.rows[index].Copy();
            row.original_number = row.project_number;
            // Every date key is round-tripped through ShowDate, so parseable dates appear in
            // display form and anything else stays as stored.
            foreach (string key in RegistryDateKeys)
            {
                SetDate(row, key, ShowDate(GetDate(row, key)));
            }
            registryEdit = row;
        }

        private void NewRegistryRow()
        {
            registrySelected = -1;
            registryError = "";
            ClosePopup();
            // A new row starts with today's intake date, an engineer name equal to the current
            // username (empty when there is no user) and a default side.
            registryEdit = new RegistryRow
            {
                intake_date = DateTime.Today.ToString(SR.D("", 43)),
                engineer = User == null ? "" : User.username,
                side = SR.D("", 173)
            };
        }

        private IEnumerator SaveRegistryRow()
        {
            // Without an open edit, the method does nothing. A failure shows in the form through
            // registryError and keeps the edit open.
            if (registryEdit == null)
            {
                yield break;
            }
            registrySaving = true;
            registryError = "";
            yield return Api.Request(SR.D("", 66), SR.D("", 41), registryEdit, null, null, 90, null);
            registrySaving = false;
            if (Failed())
            {
                registryError = Error;
                yield break;
            }
            RegistrySaved saved = Api.Read<RegistrySaved>();
            // The server's returned number is preferred, with a fallback to the edited one.
            // registryEdit is cleared before reloading, so LoadRegistry selects a fresh copy of
            // the saved row. The project list is then refreshed, and the message reports the
            // status and any warning.
            string number = saved == null || saved.row == null ? registryEdit.project_number : saved.row.project_number;
            registryEdit = null;
            yield return LoadRegistry(number);
            yield return RefreshProjects();
            string status = saved != null && saved.row != null ? saved.row.status : "";
            Message = SR.D("", 142) + number + SR.D("", 235)
                + (string.IsNullOrEmpty(status) ? SR.D("", 109) : SR.D("", 171) + status)
                + (saved != null && !string.IsNullOrEmpty(saved.warning) ? SR.D("", 102) + saved.warning : "");
        }

        /// <summary>
        /// Each key maps to one date field; any key that matches none of the checks falls through
        /// to promised_date.
        /// </summary>
        private static string GetDate(RegistryRow row, string key)
        {
            if (key == SR.D("", 55))
            {
                return row.intake_date;
            }
            if (key == SR.D("", 249))
            {
                return row.birth_date;
            }
            if (key == SR.D("", 121))
            {
                return row.ct_date;
            }
            if (key == SR.D("", 151))
            {
                return row.received_date;
            }
            if (key == SR.D("", 41))
            {
                return row.psi_date;
            }
            return row.promised_date;
        }

        /// <summary>
        /// As in GetDate, any key that matches none of the checks writes promised_date.
        /// </summary>
        private static void SetDate(RegistryRow row, string key, string value)
        {
            if (key == SR.D("", 143))
            {
                row.intake_date = value;
            }
            else if (key == SR.D("", 128))
            {
                row.birth_date = value;
            }
            else if (key == SR.D("", 84))
            {
                row.ct_date = value;
            }
            else if (key == SR.D("", 221))
            {
                row.received_date = value;
            }
            else if (key == SR.D("", 215))
            {
                row.psi_date = value;
            }
            else
            {
                row.promised_date = value;
            }
        }

        private static bool TryRegistryDate(string text, out DateTime value)
        {
            // Null becomes empty, and the text is trimmed. Commas and slashes become dots, so
            // "01/02" and "01,02" both reach the exact parse as "01.02". Parsing uses the
            // invariant culture against five accepted formats.
            text = (text ?? "").Trim().Replace(',', '.').Replace('/', '.');
            string[] formats = { SR.D("", 29), SR.D("", 33), SR.D("", 176), SR.D("", 90), SR.D("", 252) };
            return DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }

        private static string ShowDate(string iso)
        {
            // Parseable text is reformatted into the display format; anything else is returned
            // unchanged, and null becomes an empty string.
            DateTime date;
            if (TryRegistryDate(iso, out date))
            {
                return date.ToString(SR.D("", 21));
            }
            return iso ?? "";
        }

        public static string RegistryCode(RegistryRow row)
        {
            string number = (row.project_number ?? "").Trim();
            string side = (row.side ?? "").Trim().ToUpperInvariant();
            string digits = (row.code_digits ?? "").Trim();
            DateTime intake;
            int code;
            // The code is built only when the number is non-empty, the intake date parses, and the
            // code digits are one or two characters that parse as an integer. The side,
            // uppercased, must also be one of three accepted values; otherwise the result is an
            // empty string.
            if (number.Length == 0 || !TryRegistryDate(row.intake_date, out intake) || digits.Length == 0 || digits.Length > 2 || !int.TryParse(digits, out code))
            {
                return "";
            }
            if (side != SR.D("", 252) && side != SR.D("", 253) && side != SR.D("", 97))
            {
                return "";
            }
            // The code joins the formatted intake date, the number, the code formatted as a number
            // and the side, with fixed separators between them.
            return intake.ToString(SR.D("", 13)) + SR.D("", 55) + number + SR.D("", 252) + code.ToString(SR.D("", 194)) + SR.D("", 130) + side;
        }

        private static string RegistryAge(RegistryRow row)
        {
            DateTime birth;
            // An unparseable or future birth date gives an empty age.
            if (!TryRegistryDate(row.birth_date, out birth) || birth > DateTime.Today)
            {
                return "";
            }
            // The age is the difference in years, minus one if this year's birthday has not yet
            // come. For example, a difference of 24 with the birthday still ahead this year gives
            // 23.
            int age = DateTime.Today.Year - birth.Year;
            if (DateTime.Today < birth.AddYears(age))
            {
                age--;
            }
            return age.ToString();
        }

        private void DrawRegistry()
        {
            GUI.DrawTexture(new Rect(0, 0, W, H), background);
            AmbientGlow(new Rect(0, 0, W, H));
            CursorGlow(new Rect(0, 0, W, H));
            NoteScreen(base64("0KDQtdC10YHRgtGA"));
            TopBarBackground();

            // Below 980 px the layout switches to narrow: icon-only buttons, no export button, and
            // one panel at a time.
            bool narrow = W < 980;

            GUI.enabled = true;
            if (IconButtonAt(new Rect(14f, 12, narrow ? 48 : 140, 40f), "chevron-left", narrow ? "" : base64("0J3QsNC30LDQtA"), ghostStyle))
            {
                CloseRegistryEditor();
            }
            float titleX = narrow ? 72 : 156;
            GUI.Label(new Rect(titleX, 19, Mathf.Max(120, W - titleX - (narrow ? 300 : 520)), 26), base64("0JDRgNGF0LjQsiDQv9GA0L7QtdC60YLQvtCyIOKAlCDQstGB0LW0IOGi4pSA0LDQu9C40Zc"), new GUIStyle(h2Style) { fontSize = narrow ? 16 : 18, wordWrap = false, padding = new RectOffset(0, 0, 0, 0) });
            // The top-bar buttons are placed right to left again: new row, reload and, on wide
            // screens only, the external export button.
            float right = W - 14f;
            float newWidth = IconButtonWidth(base64("0J3QvtCy0YvQuQ"), accentStyle, narrow ? 150 : 184);
            float reloadWidth = narrow ? 92 : IconButtonWidth(base64("0J7QsdC90L7QstC40YLRjA"), ghostStyle, 110);
            float excelWidth = IconButtonWidth(base64("0JIgRXhjZWws"), ghostStyle, 160);
            right -= newWidth;
            if (IconButtonAt(new Rect(right, 12, newWidth, 40f), "plus", base64("0JTQvtCx0LDQstC40YLRjCDQv9GA0L7QtdC60YI"), accentStyle))
            {
                NewRegistryRow();
            }
            right -= reloadWidth + 8;
            if (IconButtonAt(new Rect(right, 12, reloadWidth, 40f), "refresh", narrow ? "" : (registryLoading ? base64("0JfQsNCz0YDRg9C30LrQsOKApg") : base64("0J7QsdC90L7QstC40YLRjA==")), ghostStyle))
            {
                // A reload refocuses the row being edited by its original number, or focuses
                // nothing when no row is being edited.
                Run(LoadRegistry(registryEdit == null ? null : registryEdit.original_number));
            }
            if (!narrow)
            {
                right -= excelWidth + 8;
                if (IconButtonAt(new Rect(right, 12, excelWidth, 40f), "external", base64("0J3QsCDQutC+0L3RgtGA0L7Qu9C1Ig"), ghostStyle))
                {
                    Run(OpenRegistryInExcel());
                }
            }
            GUI.enabled = true;
            // The top bar is drawn even when the editor is closed, for example in the frame where
            // the back button closed it; the panels below are skipped.
            if (!registryOpen)
            {
                return;
            }

            float top = 80;
            float areaHeight = H - TopBar - StatusBar - 24;
            if (narrow)
            {
                // On narrow screens, a null registryEdit shows the list, and any open edit
                // replaces the list with the full-width form.
                Rect area = new Rect(12, top, W - 24, areaHeight);
                if (registryEdit == null)
                {
                    DrawRegistryList(area);
                }
                else
                {
                    DrawRegistryForm(area, true);
                }
                return;
            }
            // The list is the smaller of 420 px and 34% of the width, and the form fills the rest
            // after a 36 px gap and a 16 px margin. For example, W = 1400 gives a 420 px list and
            // a form at x = 456 that is 928 px wide.
            float listWidth = Mathf.Min(420, W * .34f);
            DrawRegistryList(new Rect(16, top, listWidth, areaHeight));
            DrawRegistryForm(new Rect(listWidth + 36f, top, W - listWidth - 16 - 36f, areaHeight), false);
        }

        private void DrawRegistryList(Rect area)
        {
            GUILayout.BeginArea(area);
            GUILayout.BeginHorizontal();
            SectionTitle(base64("0KDQtdC10YHRgtGA"));
            GUILayout.FlexibleSpace();
            Chip(registry.rows.Length.ToString(), chipStyle);
            GUILayout.EndHorizontal();
            registryFilter = SearchField(base64("0J3QsNC50YLQuCDQv9C+INC90L7QvNC10YDRgyDQuNC70Lgg0YTQsNC80LjQu9C40LguLi4"), registryFilter ?? "", base64("0J/QvtC40YHQuiDQv9C+IOC/0YDQvtC10LrRgtGDIOKAlCDQvdC+0LzQtdGALCDRhNCw0LzQuNC70LjRjywg0YXOv9Cw0YDRhdGH0LU"));
            GUILayout.Space(4);
            registryListScroll = GUILayout.BeginScrollView(registryListScroll);
            // The search is a case-insensitive substring match over the number, patient, surgeon
            // and LPU joined with spaces; an empty needle shows every row.
            string needle = (registryFilter ?? "").Trim().ToLowerInvariant();
            int shown = 0;
            GUIStyle number = new GUIStyle(bodyStyle) { fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) };
            GUIStyle meta = new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) };
            for (int i = 0; i < registry.rows.Length; i++)
            {
                RegistryRow row = registry.rows[i];
                string haystack = (row.project_number + " " + row.patient_surname + " " + row.surgeon_surname + " " + row.lpu).ToLowerInvariant();
                if (needle.Length > 0 && haystack.IndexOf(needle, StringComparison.Ordinal) < 0)
                {
                    continue;
                }
                shown++;
                Rect rect = GUILayoutUtility.GetRect(10, 62, GUILayout.ExpandWidth(true));
                // The loop index i is the row's position in registry.rows, not its position in the
                // filtered list, so selection and highlighting stay correct while filtering.
                GUIStyle style = i == registrySelected ? listRowActiveStyle : listRowStyle;
                if (ButtonAt(rect, GUIContent.none, style))
                {
                    SelectRegistryRow(i);
                }
                // 124 px is reserved for the status chip only when the row has a status, which
                // narrows the number label next to it.
                float chipWidth = string.IsNullOrEmpty(row.status) ? 0 : 124;
                GUI.Label(new Rect(rect.x + 14, rect.y + 10, rect.width - 28 - chipWidth, 22), "№" + row.project_number + " · " + Or(row.patient_surname, base64("4oCU")), number);
                GUI.Label(new Rect(rect.x + 14, rect.y + 34, rect.width - 28, 20), Or(row.surgeon_surname, base64("4oCU")) + " · " + Or(row.lpu, base64("0JHQnNCd")), meta);
                if (chipWidth > 0)
                {
                    GUI.Label(new Rect(rect.xMax - chipWidth - 10, rect.y + 9, chipWidth, 24), ShortStatus(row.status), StatusChip(row.status));
                }
            }
            // shown counts the visible rows. The empty-state text differs depending on whether the
            // registry itself is empty or the filter excluded every row.
            if (shown == 0)
            {
                EmptyState(registry.rows.Length == 0 ? base64("0KDQtdC10YHRgtGAINC/0YPRgdGC") : base64("0J3QuNGH0LXQs9C+INC/0L4g0LfQsNC/0YDQvtGB0YMg4oCUINC00LDQstC40YLQtSDQutCw0L3RhtC10LvRudGB0LrQvtC1INGBINC70LXQstC+0Lkg0L/QsNC90LXQu9C4"),
                    registry.rows.Length == 0 ? SR.D("", 30) : SR.D("", 195));
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }
    }
}
