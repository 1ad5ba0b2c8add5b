/*
 * Draws the planner's immediate-mode overlays: the view toolbar, the status footer, the full-card
 * image viewer, the appearance dialog and the colour picker it opens, and it also queues
 * confirmation prompts. DrawOverlays runs the dialogs in a fixed order, so later ones paint over
 * earlier ones. ColorField opens the picker with an apply callback. The picker pushes every change
 * through that callback straight away, so edits preview live, and it snapshots the plan on open so
 * that only a committed, changed edit becomes an undo step. Dialog state lives in the class's
 * fields and carries over between GUI events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        private void DrawViewToolbar(Rect view)
        {
            // A button is added only when its feature applies: painting needs a paint tool above
            // zero, and the cut buttons need both ctVolume and Plan.ct.
            bool painting = paintTool > 0, cut = ctVolume != null && Plan.ct != null;
            Rect toolRect = new Rect();
            List<string> icons = new List<string>();
            List<string> labels = new List<string>();
            List<bool> states = new List<bool>();
            List<System.Action> actions = new List<System.Action>();
            // Add fills the four parallel lists in step, so index i in icons, labels, states and
            // actions always describes the same button. Most actions first call SetPaintTool(0)
            // and clear Crop, so opening one tool ends painting or cropping.
            if (painting) Add(SR.D("pao6q", 117), SR.D("pao6q", 72), true, () => { SetPaintTool(0); Crop = false; });
            if (cut) Add(SR.D("pao6q", 237), ctIn3d && ctPlaneOnly ? SR.D("pao6q", 42) : SR.D("pao6q", 155), ctIn3d, () => { SetPaintTool(0); Crop = false; ShowCtOnModel(!ctIn3d); planeCutOnly = ctPlaneOnly; paletteDirty = true; });
            if (cut) Add(SR.D("pao6q", 65), SR.D("pao6q", 105), Plan.ct.open, () => { SetPaintTool(0); Crop = false; SetCtWindow(true); });
            // The first measuring button toggles straighten on each press and clears measureAngle.
            // The second switches to angle mode and turns straighten off.
            if (!IsManager) Add(SR.D("pao6q", 184), SR.D("pao6q", 35), measuring && !measureAngle, () => { SetPaintTool(0); Crop = false; measuring = true; measureAngle = false; straighten = !straighten; });
            if (!IsManager) Add(SR.D("pao6q", 41), SR.D("pao6q", 7), measuring && measureAngle, () => { SetPaintTool(0); Crop = false; measuring = true; measureAngle = true; straighten = false; });
            // The compare button stays listed while compare is on, even if fewer than two variants
            // remain, so it can still be switched off.
            if (compareOn || ComparableVariants().Count >= 2) Add(SR.D("pao6q", 183), SR.D("pao6q", 28), compareOn, () => { SetPaintTool(0); Crop = false; SetCompare(!compareOn); paletteDirty = true; });
            Add(SR.D("pao6q", 189), SR.D("pao6q", 129), false, () => FitView());
            Add(SR.D("pao6q", 144), SR.D("pao6q", 46), false, () => FrontView());
            float[] widths = new float[labels.Count];
            for (int i = 0; i < labels.Count; i++)
            {
                // Each label is measured under both the accent and the ghost style, and the larger
                // width is kept, so a button does not change width when its on/off style changes.
                GUIContent wide = new GUIContent(SR.D("pao6q", 208) + labels[i]);
                widths[i] = Mathf.Max(accentStyle.CalcSize(wide).x, ghostStyle.CalcSize(wide).x) + 10f;
            }
            float available = view.width - 150f;
            float[] sizes = new float[labels.Count];
            float total = 0f;
            int shown = 0;
            // Pass n shrinks the last n buttons to 44 px icon-only cells and stops at the first
            // pass that fits in view.width - 150. For example, with widths 100, 90 and 80 and 250
            // available, pass 0 gives 8+108+98+88=302, pass 1 gives 266 and pass 2 gives
            // 8+108+52+52=220, which fits.
            for (; shown <= labels.Count; shown++)
            {
                total = 8f;
                for (int i = 0; i < labels.Count; i++)
                {
                    sizes[i] = i >= labels.Count - shown ? 44f : widths[i];
                    total += sizes[i] + 8f;
                }
                if (total <= available) break;
            }
            // If even all-icon cells do not fit, the loop exits with shown = Count + 1. That last
            // pass already set every size to 44, and the clamp brings shown back to a valid count.
            shown = Mathf.Min(shown, labels.Count);
            // The band is right-aligned with a 16 px margin, and its width is the total chosen
            // above.
            Rect band = new Rect(view.x + view.width - total - 16f, view.y + 14f, total, 56f);
            if (Event.current.type == EventType.Repaint) toolbarStyle.Draw(band, false, false, false, false);
            float x = band.x + 8f;
            for (int i = 0; i < labels.Count; i++)
            {
                // reveal marks a collapsed button, which is drawn with an empty label, so only its
                // icon shows.
                bool reveal = i >= labels.Count - shown;
                Rect rect = new Rect(x, band.y + 8f, sizes[i], 40f);
                if (IconButtonAt(rect, icons[i], reveal ? "" : labels[i], states[i] ? accentStyle : ghostStyle))
                {
                    toolRect = rect;
                    actions[i]();
                }
                x += sizes[i] + 8f;
            }
            void Add(string icon, string label, bool on, System.Action action)
            {
                icons.Add(icon);
                labels.Add(label);
                states.Add(on);
                actions.Add(action);
            }
        }
        private void DrawFooter()
        {
            GUI.DrawTexture(new Rect(0, H - StatusBar, W, StatusBar), footerTexture);
            CursorGlow(new Rect(0, H - StatusBar, W, StatusBar));
            GUI.DrawTexture(new Rect(0, H - StatusBar, W, 1), lineTexture);
            // Text priority is: the error first, then the busy message or its fallback, then the
            // plain message or its fallback.
            bool error = !string.IsNullOrEmpty(Error);
            string text = error ? Error :
                Busy ? (!string.IsNullOrEmpty(Message) ? Message : SR.D("pao6q", 140)) :
                (!string.IsNullOrEmpty(Message) ? Message : SR.D("pao6q", 40));
            // While busy and animated, beat swings between 0.1 and 1.0, because 0.55 ± 0.45 is
            // driven by a sine at 5 rad/s. Otherwise it stays at 1, so the dot is steady.
            float beat = Busy && Animate ? 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 5f) : 1f;
            Color status = error ? Theme.Danger : Busy ? Theme.Warning : Theme.Accent;
            // A larger, fainter halo at a quarter of the beat sits behind the 8 px dot, and only
            // while animating.
            if (Busy && Animate) Dot(new Rect(12f, H - 17f - 8f, 16f, 16f), Theme.Tint(status, 0.25f * beat));
            Dot(new Rect(16f, H - 17f - 4f, 8f, 8f), Theme.Tint(status, beat));
            GUIStyle messageStyle = new GUIStyle(smallStyle) { wordWrap = false, clipping = TextClipping.Clip, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(0, 0, 0, 0) };
            messageStyle.normal.textColor = error ? Theme.Danger : Theme.TextMuted;
            // Desktop reserves 180 px at the right for the hint label, while mobile gives the
            // message the full width less margins.
            float right = Mobile ? 0 : 180;
            // Newlines are flattened to spaces because the style does not wrap and clips to one
            // line.
            GUI.Label(new Rect(32f, H - StatusBar, W - 48f - right, StatusBar), text.Replace('\n', ' '), messageStyle);
            if (!Mobile)
            {
                GUIStyle hintStyle = new GUIStyle(messageStyle) { alignment = TextAnchor.MiddleRight };
                hintStyle.normal.textColor = Theme.TextDim;
                GUI.Label(new Rect(W - right - 16f, H - StatusBar, right, StatusBar), SR.D("pao6q", 2), hintStyle);
                // The update pill appears only when an update string is set and the banner has
                // been hidden, and it sits just left of the hint area.
                if (!string.IsNullOrEmpty(availableUpdate) && updateBannerHidden)
                {
                    string banner = SR.D("pao6q", 87) + availableUpdate + SR.D("pao6q", 41);
                    GUIStyle pillStyle = new GUIStyle(chipWarnStyle) { fontSize = 12 };
                    float width = pillStyle.CalcSize(new GUIContent(banner)).x + 12f;
                    Rect pill = new Rect(W - right - 24f - width, H - StatusBar + 5f, width, 24f);
                    GUI.Label(pill, banner, pillStyle);
                }
            }
        }
        private void DrawImage()
        {
            Event e = Event.current;
            // Escape is handled before any drawing and is consumed, so the viewer closes in the
            // same event and nothing under it sees the key.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                imageOpen = false;
                e.Use();
                return;
            }
            float top = TopBar;
            float overlayHeight = H - TopBar - StatusBar;
            GUI.DrawTexture(new Rect(0, top, W, overlayHeight), SolidOverlay());
            Rect card = new Rect(16f, top + 16f, W - 32f, overlayHeight - 32f);
            GUI.Box(card, "", cardStyle);
            GUI.Label(new Rect(card.x + 20f, card.y + 16f, card.width - 160f, 30f), imageTitle, new GUIStyle(h2Style) { wordWrap = false, clipping = TextClipping.Clip });
            if (ButtonAt(new Rect(card.xMax - 124, card.y + 12f, 108f, 40f), SR.D("pao6q", 249), ghostStyle)) imageOpen = false;
            // The image is fitted inside the card below the 64 px title row with 20 px margins,
            // keeping its aspect ratio.
            if (imageTexture != null) GUI.DrawTexture(new Rect(card.x + 20f, card.y + 64f, card.width - 40f, card.height - 84f), imageTexture, ScaleMode.ScaleToFit);
        }
        private bool OverlayOpen => pickerOpen || appearanceOpen || registryOpen || teamPickerOpen || feedbackOpen || changelogOpen;
        private void DrawSwatch(Rect rect, Color color)
        {
            // The corner radius is capped at 7 px or 30% of the shorter side. A 22×22 cell gets
            // 6.6.
            float radius = Mathf.Min(7f, Mathf.Min(rect.width, rect.height) * 0.3f);
            // A half-transparent black rectangle 1 px larger on each side is drawn first, to
            // outline the colour.
            RoundRect(new Rect(rect.x - 1f, rect.y - 1f, rect.width + 2f, rect.height + 2f), new Color(0f, 0f, 0f, 0.5f), radius + 1f);
            RoundRect(rect, color, radius);
        }
        private void ColorField(string label, Color value, System.Action<Color> apply)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, smallStyle);
            GUILayout.FlexibleSpace();
            GUILayout.Label(Theme.ToHex(value), smallStyle);
            Rect rect = GUILayoutUtility.GetRect(58f, 26f, GUILayout.Width(58f));
            // The swatch is drawn after the button so it shows on top of the button's ghost
            // background.
            if (ButtonAt(rect, GUIContent.none, ghostStyle)) OpenPicker(label, value, apply);
            DrawSwatch(new Rect(rect.x + 4f, rect.y + 4f, rect.width - 8f, rect.height - 8f), value);
            GUILayout.EndHorizontal();
        }
        private void OpenPicker(string title, Color start, System.Action<Color> apply)
        {
            pickerOpen = true;
            pickerTitle = title;
            pickerStart = start;
            pickerApply = apply;
            pickerDrag = 0;
            // The plan snapshot taken before any edit lets ClosePicker record one undo step for
            // the whole picker session.
            pickerBefore = PlanSnapshot();
            // The picker works in HSV internally, and pickerHex mirrors the same colour for the
            // text field.
            Color.RGBToHSV(start, out pickerHue, out pickerSat, out pickerVal);
            pickerHex = Theme.ToHex(start);
        }
        private void ClosePicker(bool commit)
        {
            // An undo entry is made only on commit, and only when the plan now differs from the
            // snapshot taken at open. Otherwise closing adds nothing to history.
            if (commit && pickerBefore != null && pickerBefore != PlanSnapshot()) Remember(pickerBefore);
            pickerOpen = false;
            pickerApply = null;
            pickerBefore = null;
            pickerDrag = 0;
        }
        private Color PickerColor() => Color.HSVToRGB(pickerHue, pickerSat, pickerVal);
        private void PickerChanged()
        {
            Color color = PickerColor();
            pickerHex = Theme.ToHex(color);
            // Every change is applied through the callback at once, which is what makes picker
            // edits preview live.
            pickerApply?.Invoke(color);
        }
        private void PickerSelect(Color color)
        {
            Color.RGBToHSV(color, out pickerHue, out pickerSat, out pickerVal);
            PickerChanged();
        }
        // A 0-255 field for one channel; while it has focus it keeps the text as typed.
        private int Channel(string label, float value)
        {
            // Rounds to the nearest 8-bit value: 0.5 gives 127.5 + 0.5 = 128.
            int current = (int)(Mathf.Clamp01(value) * 255f + 0.5f);
            GUILayout.Label(label, smallStyle, GUILayout.Width(15f));
            string name = SR.D("pao6q", 30) + label;
            string text = current.ToString();
            // The stored text is replaced from the value unless this field has focus and already
            // has an entry. Partial input such as an empty field survives while typing.
            if (GUI.GetNameOfFocusedControl() != name || !numericText.ContainsKey(name)) numericText[name] = text;
            GUI.SetNextControlName(name);
            string typed = GUILayout.TextField(numericText[name], 3, GUILayout.Width(46f));
            numericText[name] = typed;
            // Only text that differs from the current value and parses is used, clamped so that
            // "300" becomes 255. Unparsable text keeps the current value.
            if (typed != text && int.TryParse(typed, out int parsed)) return Mathf.Clamp(parsed, 0, 255);
            return current;
        }
        private void DrawPicker()
        {
            if (!pickerOpen) return;
            GUI.DrawTexture(new Rect(0, 0, W, H), SolidOverlay());
            float width = Mathf.Min(392f, W - 20f), height = Mathf.Min(650f, H - 20f);
            GUILayout.BeginArea(new Rect((W - width) / 2f, (H - height) / 2f, width, height), cardStyle);
            GUILayout.Label(pickerTitle, new GUIStyle(h2Style) { wordWrap = false, clipping = TextClipping.Clip });
            float innerWidth = width - 36f;
            Rect square = GUILayoutUtility.GetRect(innerWidth, Mathf.Min(innerWidth * 0.74f, height * 0.42f));
            // The saturation/value square is refilled only when the hue actually changes, not on
            // every GUI event.
            if (!Mathf.Approximately(svHue, pickerHue))
            {
                svHue = pickerHue;
                Theme.FillSaturationValue(svTexture, pickerHue);
            }
            GUI.DrawTexture(square, svTexture);
            GUILayout.Space(10f);
            Rect hue = GUILayoutUtility.GetRect(innerWidth, 20f);
            GUI.DrawTexture(hue, hueTexture);
            // The ring is placed at saturation along x and inverted value along y, so full value
            // is at the top of the square.
            GUI.DrawTexture(new Rect(square.x + pickerSat * square.width - 9f, square.y + (1f - pickerVal) * square.height - 9f, IconSize, IconSize), ringTexture);
            GUI.DrawTexture(new Rect(hue.x + pickerHue * hue.width - 1.5f, hue.y - 3f, 3f, hue.height + 6f), Texture2D.whiteTexture);
            Event pick = Event.current;
            // Mouse down chooses the drag target: 1 for the square, 2 for the hue strip. Drags
            // keep updating that target even outside its rect, because PickerMouse clamps, until
            // mouse up clears it.
            if (pick.type == EventType.MouseDown)
            {
                if (square.Contains(pick.mousePosition)) pickerDrag = 1;
                else if (hue.Contains(pick.mousePosition)) pickerDrag = 2;
                if (pickerDrag > 0)
                {
                    PickerMouse(square, hue, pick.mousePosition);
                    pick.Use();
                }
            }
            else if (pick.type == EventType.MouseDrag && pickerDrag > 0)
            {
                PickerMouse(square, hue, pick.mousePosition);
                pick.Use();
            }
            else if (pick.type == EventType.MouseUp && pickerDrag > 0)
            {
                pickerDrag = 0;
                pick.Use();
            }
            GUILayout.Space(12f);
            GUILayout.BeginHorizontal();
            GUILayout.Label(SR.D("pao6q", 123), smallStyle, GUILayout.Width(34f));
            string hexField = GUILayout.TextField(pickerHex, 7);
            if (hexField != pickerHex)
            {
                pickerHex = hexField;
                // A valid hex applies the colour directly rather than through PickerChanged, which
                // would rewrite pickerHex and disturb the text being typed. Invalid partial text
                // is kept without changing the colour.
                if (Theme.TryHex(hexField, out Color typed))
                {
                    Color.RGBToHSV(typed, out pickerHue, out pickerSat, out pickerVal);
                    pickerApply?.Invoke(typed);
                }
            }
            Rect swatch = GUILayoutUtility.GetRect(64f, 30f, GUILayout.Width(64f));
            DrawSwatch(new Rect(swatch.x, swatch.y + 3f, 64f, 24f), PickerColor());
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            Color current = PickerColor();
            Color adjusted = new Color(Channel(SR.D("pao6q", 144), current.r) / 255f, Channel(SR.D("pao6q", 165), current.g) / 255f, Channel(SR.D("pao6q", 6), current.b) / 255f);
            GUILayout.EndHorizontal();
            // Comparing hex strings instead of floats means a reselect happens only when a channel
            // edit changes the 8-bit colour, not from rounding noise on every event.
            if (Theme.ToHex(adjusted) != Theme.ToHex(current)) PickerSelect(adjusted);
            GUILayout.Space(6f);
            SectionTitle(SR.D("pao6q", 30));
            GUILayout.BeginHorizontal();
            // Each entry pairs a label with a 24-bit RGB integer that Theme.Hex turns into a
            // colour.
            foreach (KeyValuePair<string, int> white in new[] { new KeyValuePair<string, int>(SR.D("pao6q", 98), 0xD32F2F), new KeyValuePair<string, int>(SR.D("pao6q", 198), 0xE3D5B8) })
            {
                Rect cell = GUILayoutUtility.GetRect(10f, 36f, GUILayout.ExpandWidth(true));
                Color tone = Theme.Hex(white.Value);
                if (ButtonAt(cell, GUIContent.none, ghostStyle)) PickerSelect(tone);
                DrawSwatch(new Rect(cell.x + 8f, cell.y + 7f, 22f, 22f), tone);
                GUI.Label(new Rect(cell.x + 38f, cell.y, cell.width - 44f, cell.height), white.Key, new GUIStyle(bodyStyle) { alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0) });
            }
            GUILayout.EndHorizontal();
            GUILayout.Space(4f);
            int[] quick = { 0x15907F, 0x2EC4B6, 0x3D6FE0, 0x7B61FF, 0xE0813C, 0xE4572E, 0xD64550, 0xF2B705, 0x8BC34A, 0xFFFFFF, 0xB0BEC5, 0x1A2430 };
            GUILayout.BeginHorizontal();
            for (int i = 0; i < quick.Length; i++)
            {
                // The twelve quick colours wrap after the sixth, into two rows of six.
                if (i == 6)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
                Rect cell = GUILayoutUtility.GetRect(32f, 32f, GUILayout.Width(32f));
                Color tone = Theme.Hex(quick[i]);
                if (ButtonAt(cell, GUIContent.none, ghostStyle)) PickerSelect(tone);
                DrawSwatch(new Rect(cell.x + 5f, cell.y + 5f, 22f, 22f), tone);
            }
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            // Cancel pushes the starting colour back through the callback before closing without
            // commit, so the live preview is undone and no undo step is recorded.
            if (Button(SR.D("pao6q", 17), ghostStyle, GUILayout.Height(42f))) { pickerApply?.Invoke(pickerStart); ClosePicker(false); }
            if (Button(SR.D("pao6q", 225), accentStyle, GUILayout.Height(42f))) ClosePicker(true);
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
        private void PickerMouse(Rect square, Rect hue, Vector2 position)
        {
            if (pickerDrag == 1)
            {
                // Maps the pointer to 0–1. For a square at x 100 and width 200, x 150 gives
                // saturation 0.25, and a y a quarter of the way down gives value 0.75.
                pickerSat = Mathf.Clamp01((position.x - square.x) / square.width);
                pickerVal = Mathf.Clamp01(1f - (position.y - square.y) / square.height);
            }
            else
            {
                pickerHue = Mathf.Clamp01((position.x - hue.x) / hue.width);
            }
            PickerChanged();
        }
        private void DrawAppearance()
        {
            if (!appearanceOpen) return;
            GUI.DrawTexture(new Rect(0, 0, W, H), SolidOverlay());
            // The card is taller when custom colours are open. The narrow layout gets 570 instead
            // of 470 because two columns need more rows than three.
            float width = Mathf.Min(600f, W - 20f), height = Mathf.Min(customColorsOpen ? 660f : width >= 480f ? 470f : 570f, H - 20f);
            GUILayout.BeginArea(new Rect((W - width) / 2f, (H - height) / 2f, width, height), cardStyle);
            GUILayout.Label(SR.D("pao6q", 207), new GUIStyle(titleStyle) { fontSize = 22 });
            GUILayout.Space(8f);
            appearanceScroll = GUILayout.BeginScrollView(appearanceScroll);
            Palette[] presets = Theme.Presets();
            // The grid has one extra cell after the presets, which is the custom-colours card.
            int columns = width >= 480f ? 3 : 2, count = presets.Length + 1;
            for (int i = 0; i < count; i++)
            {
                if (i % columns == 0) GUILayout.BeginHorizontal();
                Rect rect = GUILayoutUtility.GetRect(10f, 92f, GUILayout.ExpandWidth(true));
                Rect swatch = new Rect(rect.x + 10f, rect.y + 10f, rect.width - 20f, 46f);
                if (i < presets.Length)
                {
                    Palette preset = presets[i];
                    bool active = Theme.Current.name == preset.name;
                    // Picking a preset replaces the current palette outright and marks the palette
                    // dirty.
                    if (ButtonAt(rect, GUIContent.none, active ? listRowActiveStyle : listRowStyle))
                    {
                        Theme.Current = preset;
                        paletteDirty = true;
                    }
                    // Each card previews its own scheme: border, backdrop, surface, accent and text.
                    RoundRect(swatch, preset.cardBorder, 8f);
                    RoundRect(new Rect(swatch.x + 1, swatch.y + 1, swatch.width - 2f, swatch.height - 2f), preset.background, 7f);
                    RoundRect(new Rect(swatch.x + 6f, swatch.y + 6f, swatch.width * 0.32f, swatch.height - 12f), preset.surface, 5f);
                    RoundRect(new Rect(swatch.x + swatch.width * 0.42f, swatch.y + 10f, swatch.width * 0.3f, 12f), preset.accent, 4f);
                    RoundRect(new Rect(swatch.x + swatch.width * 0.42f, swatch.y + 29f, swatch.width * 0.46f, 6f), preset.text, 3f);
                    GUI.Label(new Rect(rect.x + 12f, rect.y + 60f, rect.width - 24f, 24f), (active ? SR.D("pao6q", 69) : "") + preset.name, new GUIStyle(bodyStyle) { fontStyle = active ? FontStyle.Bold : FontStyle.Normal, wordWrap = false, clipping = TextClipping.Clip });
                }
                else
                {
                    bool active = Theme.Current.name == SR.D("pao6q", 220);
                    if (ButtonAt(rect, GUIContent.none, active ? listRowActiveStyle : listRowStyle))
                    {
                        customColorsOpen = true;
                        // The large offset is clamped by the scroll view to its end, which scrolls
                        // the newly opened custom-colour fields into view.
                        appearanceScroll = new Vector2(0f, 100000f);
                    }
                    if (Event.current.type == EventType.Repaint && hueTexture != null) GUI.DrawTexture(swatch, hueTexture, ScaleMode.StretchToFill, true, 0f, Color.white, 0f, 8f);
                    GUI.Label(new Rect(rect.x + 12f, rect.y + 60f, rect.width - 24f, 24f), (active ? SR.D("pao6q", 137) : "") + SR.D("pao6q", 76), new GUIStyle(bodyStyle) { fontStyle = active ? FontStyle.Bold : FontStyle.Normal, wordWrap = false, clipping = TextClipping.Clip });
                }
                if (i % columns == columns - 1 || i == count - 1)
                {
                    // The last row is padded with empty cells so its cards keep the same width as
                    // full rows. For example, with 4 presets and 3 columns, item 4 gets one
                    // filler.
                    if (i == count - 1) for (int pad = i % columns + 1; pad < columns; pad++) GUILayoutUtility.GetRect(10f, 92f, GUILayout.ExpandWidth(true));
                    GUILayout.EndHorizontal();
                }
            }
            GUILayout.Space(8f);
            Rect cycleRect = GUILayoutUtility.GetRect(10f, 38f, GUILayout.ExpandWidth(true));
            if (IconButtonAt(cycleRect, SR.D("pao6q", 232), SR.D("pao6q", 253) + Lang.Name, ghostStyle)) LanguageMenu(ToTop(cycleRect));
            GUILayout.Space(8f);
            bool effects = GUILayout.Toggle(effectsOn, SR.D("pao6q", 218));
            if (effects != effectsOn) SetEffects(effects);
            GUILayout.Space(4f);
            bool spanMonitors = GUILayout.Toggle(Tabs.spanMonitors, SR.D("pao6q", 131));
            if (spanMonitors != Tabs.spanMonitors) SetSpanMonitors(spanMonitors);
            GUILayout.Label(SR.D("pao6q", MaxStrokePoints), smallStyle);
            if (Button(SR.D("pao6q", 122), textButtonStyle)) ResetTabLayout();
            GUILayout.Space(4f);
            customColorsOpen = Foldout(SR.D("pao6q", 249), customColorsOpen, Theme.Current.name);
            if (customColorsOpen)
            {
                GUILayout.BeginVertical(insetStyle);
                for (int i = 0; i < Theme.Names.Length; i++)
                {
                    // Copies the loop variable so each callback sets its own palette slot instead
                    // of all sharing the final i.
                    int index = i;
                    ColorField(Theme.Names[i], Theme.Current.Get(index), color =>
                    {
                        // Edits go to a renamed clone, so the presets themselves are never
                        // changed.
                        Palette palette = Theme.Current.Clone();
                        palette.Set(index, color);
                        palette.name = SR.D("pao6q", 188);
                        Theme.Current = palette;
                        paletteDirty = true;
                    });
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();
            GUILayout.Space(6f);
            GUILayout.BeginHorizontal();
            if (Button(SR.D("pao6q", 247), ghostStyle, GUILayout.Height(46f)))
            {
                Theme.Current = Theme.Dark();
                paletteDirty = true;
                if (!effectsOn) SetEffects(true);
                if (Tabs.spanMonitors) SetSpanMonitors(false);
                ResetTabLayout();
                customColorsOpen = false;
            }
            // Done closes the dialog and saves the theme.
            if (Button(SR.D("pao6q", 26), accentStyle, GUILayout.Height(46f))) { appearanceOpen = false; Theme.Save(); }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
        private void DrawOverlays()
        {
            // The appearance card is wrapped in the block/release pair only when the picker is
            // open over it. It is drawn before the picker, so the picker paints on top of it.
            ReleaseUnderDialog();
            if (pickerOpen && appearanceOpen)
            {
                BlockUnderDialog();
                DrawAppearance();
                ReleaseUnderDialog();
            }
            else DrawAppearance();
            DrawPicker();
            DrawTeamPicker();
            DrawFeedback();
            DrawChangelog();
        }
        /// <summary>
        /// Builds a prompt with no cancel action, so declining just closes it.
        /// </summary>
        private void Confirm(string text, System.Action action) => Ask(SR.D("pao6q", 86), text, SR.D("pao6q", MaxStrokePoints), SR.D("pao6q", 88), action, null);
        private void Ask(string title, string text, string yes, string no, System.Action onYes, System.Action onNo)
        {
            // Only stores the prompt's texts and callbacks in the confirm fields; it draws nothing
            // itself. onNo may be null.
            confirmTitle = title;
            confirmText = text;
            confirmYes = yes;
            confirmNo = no;
            confirmAction = onYes;
            confirmCancel = onNo;
        }
        // Asks before an action that leaves an unsaved drawing behind, and throws it away
        // only once the planner confirms. An unmodified plan is never a prompt.
        private void ConfirmDiscard(System.Action action)
        {
            // The draft is deleted before the action runs.
            if (Dirty) Confirm(SR.D("pao6q", 148), () => { DeleteDraft(); action(); });
            else action();
        }
    }
}
