/*
 * Adds pointer feedback and small widgets to the planner's immediate-mode GUI. It draws a timed
 * glow around pointed buttons and a soft wash that trails the cursor in the top bar, using
 * gradient textures it builds itself. It also draws the stat tiles, the picker fields and an
 * anchored popup for choices and dates. InitEffects builds the halo and edge styles that ButtonAt
 * paints with, so it has to run before a pointed button is drawn with effects on. hoverStart holds
 * hover start times keyed by packed screen rectangles; HoverGlow marks the keys it sees during a
 * repaint, and EndEffectsFrame drops the others. Picker fields open the popup by filling shared
 * popup fields, and PopupInput lays it out and consumes its events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace OfficePlanner
{
    public partial class Planner : MonoBehaviour
    {
        /// <summary>Hover effects are switched on and the platform is not mobile.</summary>
        private bool Effects
        {
            // Both conditions gate HoverGlow and CursorGlow, so on a mobile platform neither draws
            // anything even when the stored switch is on.
            get { return effectsOn && !UnityEngine.Application.isMobilePlatform; }
        }

        /// <summary>A hue-shifted, slightly desaturated and brightened variant of the accent.</summary>
        private static UnityEngine.Color AccentShift(UnityEngine.Color accent)
        {
            float hue, sat, value;
            // The hue turns by 0.09 of the wheel and wraps through % 1, so a hue of 0.95 becomes
            // 0.04. Brightness is scaled and clamped, so a value of 0.8 gives 0.8 * 1.18 + 0.06 =
            // 1.004, which becomes 1.
            UnityEngine.Color.RGBToHSV(accent, out hue, out sat, out value);
            return UnityEngine.Color.HSVToRGB((hue + 0.09f) % 1f, sat * 0.9f, UnityEngine.Mathf.Min(1f, value * 1.18f + 0.06f));
        }

        /// <summary>Loads the stored switch once, then builds the glow textures and styles for the current accent.</summary>
        private void InitEffects()
        {
            // The flag means the stored switch is read only on the first call. Later calls rebuild
            // the textures for a changed accent without overwriting the switch in memory. A
            // missing key reads as 1, so effects start on.
            if (!effectsLoaded)
            {
                effectsLoaded = true;
                effectsOn = UnityEngine.PlayerPrefs.GetInt(SR.D("", 197), 1) == 1;
            }
            // The two colours are used in both orders so that each forward texture has a back twin
            // whose gradient runs the other way. ButtonAt crossfades between the twins.
            UnityEngine.Color ink = Theme.AccentHover,
                shift = AccentShift(Theme.Accent);
            haloForward = Halo(ink, shift);
            haloBack = Halo(shift, ink);
            edgeForward = Edge(ink, shift);
            edgeBack = Edge(shift, ink);
            spotTexture = Spot(Theme.Accent, shift);

            // A nine-slice border of radius plus blur keeps the blurred rounded corners from
            // stretching. The overflow of blur on every side lets the glow spill past the button
            // rectangle instead of sitting inside it.
            int border = (int)(HaloRadius + HaloBlur);
            haloForwardStyle = new UnityEngine.GUIStyle
            {
                border = new UnityEngine.RectOffset(border, border, border, border),
                overflow = new UnityEngine.RectOffset((int)HaloBlur, (int)HaloBlur, (int)HaloBlur, (int)HaloBlur)
            };
            haloForwardStyle.normal.background = haloForward;
            // The copy keeps the border and overflow; only the background texture changes.
            haloBackStyle = new UnityEngine.GUIStyle(haloForwardStyle);
            haloBackStyle.normal.background = haloBack;
            // The wider border keeps the ring's rounded corners out of the stretched middle slice.
            // The edge styles have no overflow because the ring is drawn on the button's own
            // outline.
            edgeForwardStyle = new UnityEngine.GUIStyle { border = new UnityEngine.RectOffset((int)HaloRadius + 2, (int)HaloRadius + 2, (int)HaloRadius + 2, (int)HaloRadius + 2) };
            edgeForwardStyle.normal.background = edgeForward;
            edgeBackStyle = new UnityEngine.GUIStyle(edgeForwardStyle);
            edgeBackStyle.normal.background = edgeBack;
        }

        /// <summary>Switches the hover effects and stores the choice.</summary>
        private void SetEffects(bool on)
        {
            // Setting the current value does nothing, which also skips the preferences write.
            if (on == effectsOn)
            {
                return;
            }
            effectsOn = on;
            // Dropping the stored start times makes every glow fade in from zero after the switch
            // changes, instead of appearing at full strength.
            hoverStart.Clear();
            // A failed preferences write is ignored. The switch in memory has already changed, so
            // the current session still follows the choice.
            try
            {
                UnityEngine.PlayerPrefs.SetInt(SR.D("", 182), on ? 1 : 0);
                UnityEngine.PlayerPrefs.Save();
            }
            catch
            {
            }
        }

        private bool Button(string text, params UnityEngine.GUILayoutOption[] options)
        {
            // The layout overloads reserve a rectangle through GUILayout and then hand it to
            // ButtonAt. Layout buttons and fixed-position buttons therefore share the same tooltip
            // and glow handling.
            return Button(text, skin.button, options);
        }

        private bool Button(string text, UnityEngine.GUIStyle style, params UnityEngine.GUILayoutOption[] options)
        {
            GUIContent content = new GUIContent(text);
            var rect = UnityEngine.GUILayoutUtility.GetRect(content, style, options);
            return ButtonAt(rect, content, style);
        }

        private bool ButtonAt(UnityEngine.Rect rect, string text, UnityEngine.GUIStyle style)
        {
            return ButtonAt(rect, new GUIContent(text), style);
        }

        /// <summary>A non-wrapping copy of a wrapping style, used where the text fits on one line.</summary>
        private static UnityEngine.GUIStyle OneLine(UnityEngine.Rect rect, GUIContent content, UnityEngine.GUIStyle style)
        {
            // The style is returned unchanged when it doesn't wrap, when there is no text, or when
            // the text's one-line width is more than one unit wider than the rectangle. For
            // example, text 120 wide in a rectangle 119.5 wide gets the one-line copy, but in a
            // rectangle 118 wide it keeps wrapping.
            if (style == null || !style.wordWrap || content == null || string.IsNullOrEmpty(content.text)
                || style.CalcSize(content).x > rect.width + 1f)
            {
                return style;
            }
            // The copy is looked up per source style and built by the lambda only when none is
            // held for that style. Overflow clipping lets text that fits within one unit of the
            // rectangle draw in full instead of being cut off.
            return oneLineStyles.GetValue(style, source => new UnityEngine.GUIStyle(source)
            {
                wordWrap = false,
                clipping = UnityEngine.TextClipping.Overflow
            });
        }

        private bool ButtonAt(UnityEngine.Rect rect, GUIContent content, UnityEngine.GUIStyle style)
        {
            // The halo is drawn before the button so it sits underneath it, and the edge ring is
            // drawn after the button so it sits on top.
            NoteTip(rect, content);
            // glow is zero except during a repaint of a pointed, enabled button, so the layered
            // drawing below happens only then.
            float glow = HoverGlow(rect);
            // One breathing cycle while pointed: the phase crossfades between the two gradient directions.
            float pulse = 0.5f + 0.5f * UnityEngine.Mathf.Sin(UnityEngine.Time.unscaledTime * 1.7f);
            // The two weights always add up to glow. When the sine is 0, pulse is 0.5 and both
            // gradient directions show at half strength; one full swing takes about 2π / 1.7 ≈ 3.7
            // seconds.
            if (glow > 0f)
            {
                Tinted(glow * (1f - pulse), () => haloForwardStyle.Draw(rect, false, false, false, false));
                Tinted(glow * pulse, () => haloBackStyle.Draw(rect, false, false, false, false));
            }
            // GUI.Button runs for every event whatever the glow, so clicks and layout are handled
            // even when no effect is drawn.
            bool pressed = GUI.Button(rect, content, OneLine(rect, content, style));
            if (glow > 0f)
            {
                Tinted(glow * (1f - pulse), () => edgeForwardStyle.Draw(rect, false, false, false, false));
                Tinted(glow * pulse, () => edgeBackStyle.Draw(rect, false, false, false, false));
            }
            return pressed;
        }

        /// <summary>Draws with alpha scaled by <paramref name="alpha"/>, restoring the stack colour afterwards.</summary>
        private static void Tinted(float alpha, System.Action draw)
        {
            // Draws whose alpha is nearly zero are skipped.
            if (alpha <= 0.01f)
            {
                return;
            }
            // The current alpha is multiplied rather than replaced, so a tint inside a faded area
            // stays faded. The previous colour is restored afterwards so later controls are drawn
            // at full strength.
            UnityEngine.Color previous = GUI.color;
            GUI.color = new UnityEngine.Color(previous.r, previous.g, previous.b, previous.a * alpha);
            draw();
            GUI.color = previous;
        }

        /// <summary>
        /// Smoothstep of the rectangle's rest time, with a gentle oscillation once dwelled so the
        /// light keeps moving while the cursor is still.
        /// </summary>
        private float HoverGlow(UnityEngine.Rect rect)
        {
            // Start times are recorded only during a repaint. This matches EndEffectsFrame, which
            // prunes only during a repaint, so layout events neither start nor reset a glow.
            if (!Effects || UnityEngine.Event.current.type != UnityEngine.EventType.Repaint || !GUI.enabled || !Pointed(rect))
            {
                return 0f;
            }
            UnityEngine.Vector2 screen = UnityEngine.GUIUtility.GUIToScreenPoint(rect.position);
            // The key packs the screen position and size by shifting and XOR, so the same button
            // keeps its start time across frames even inside nested groups. A rectangle at screen
            // (100, 50), 80 by 30, gives (100 << 40) ^ (50 << 20) ^ (80 << 8) ^ 30. Scrolling
            // moves the screen position, which starts a fresh key.
            long key = ((long)UnityEngine.Mathf.RoundToInt(screen.x) << 40)
                ^ ((long)UnityEngine.Mathf.RoundToInt(screen.y) << 20)
                ^ ((long)UnityEngine.Mathf.RoundToInt(rect.width) << 8)
                ^ UnityEngine.Mathf.RoundToInt(rect.height);
            hoverSeen.Add(key);
            float started;
            // The first pointed repaint of a rectangle stores its start time; later repaints read
            // that time back.
            if (!hoverStart.TryGetValue(key, out started))
            {
                started = UnityEngine.Time.unscaledTime;
                hoverStart[key] = started;
            }
            // rise reaches 1 after 0.22 seconds and is then eased by smoothstep 3r² − 2r³. At 0.11
            // seconds r = 0.5, which gives 0.5. The result is then scaled by a factor between 0.9
            // and 1 that swings about every 2.6 seconds.
            float rise = UnityEngine.Mathf.Clamp01((UnityEngine.Time.unscaledTime - started) / 0.22f);
            return rise * rise * (3f - 2f * rise) * (0.9f + 0.1f * UnityEngine.Mathf.Sin(UnityEngine.Time.unscaledTime * 2.4f));
        }

        /// <summary>Hit test against the probed pointer where one is set, otherwise against the event's mouse position.</summary>
        private bool Pointed(UnityEngine.Rect rect)
        {
            // Without a probe, the hit test uses the event's mouse position in the current group's
            // space.
            if (!effectProbe.HasValue)
            {
                return rect.Contains(UnityEngine.Event.current.mousePosition);
            }
            // With a probe, the rectangle's corners are converted to screen space and compared
            // with probeScreen, which was converted once at the start of the frame. Both edges
            // count as inside.
            UnityEngine.Vector2 min = UnityEngine.GUIUtility.GUIToScreenPoint(rect.min),
                max = UnityEngine.GUIUtility.GUIToScreenPoint(rect.max);
            return probeScreen.x >= min.x && probeScreen.x <= max.x
                && probeScreen.y >= min.y && probeScreen.y <= max.y;
        }

        /// <summary>Converts the probed pointer once, ahead of the frame's first hover test.</summary>
        private void BeginEffectsFrame()
        {
            // This must run before the frame's first HoverGlow call, because Pointed reads
            // probeScreen whenever a probe is set.
            if (effectProbe.HasValue)
            {
                probeScreen = UnityEngine.GUIUtility.GUIToScreenPoint(effectProbe.Value);
            }
        }

        /// <summary>Forgets the rest times of rectangles not hovered during this repaint.</summary>
        private void EndEffectsFrame()
        {
            // hoverSeen is filled only during a repaint. Pruning on any other event would find it
            // empty and erase every start time.
            if (UnityEngine.Event.current.type != UnityEngine.EventType.Repaint)
            {
                return;
            }
            // Stale keys are collected first and removed in a second loop, so hoverStart isn't
            // changed while its keys are being enumerated.
            hoverStale.Clear();
            foreach (long key in hoverStart.Keys)
            {
                if (!hoverSeen.Contains(key))
                {
                    hoverStale.Add(key);
                }
            }
            foreach (long key in hoverStale)
            {
                hoverStart.Remove(key);
            }
            // Emptying the seen set prepares the next repaint's marks.
            hoverSeen.Clear();
        }

        /// <summary>
        /// Soft colour wash of the spot texture around the cursor, clipped to <paramref name="clip"/>
        /// (GUI space).
        /// </summary>
        private void CursorGlow(UnityEngine.Rect clip)
        {
            // The wash is drawn only during a repaint; UpdateSpot moves it forward at most once
            // per time value.
            if (!Effects || UnityEngine.Event.current.type != UnityEngine.EventType.Repaint)
            {
                return;
            }
            UpdateSpot();
            if (spotAlpha <= 0.01f)
            {
                return;
            }
            // With a background grayscale above 0.5 the wash peaks at 0.14 times spotAlpha;
            // otherwise it peaks at 0.26.
            bool dark = Theme.Background.grayscale > 0.5f;
            const float margin = 360f;
            // The group clips drawing to clip and moves the origin to its corner, which is why
            // clip.x and clip.y are subtracted. The 720-unit square is centred on spot: with spot
            // at (400, 30) and clip at the origin, it is drawn at (40, −330).
            GUI.BeginGroup(clip);
            Tinted(spotAlpha * (dark ? 0.14f : 0.26f),
                () => GUI.DrawTexture(new UnityEngine.Rect(
                    spot.x - clip.x - margin, spot.y - clip.y - margin,
                    2 * margin, 2 * margin), spotTexture));
            GUI.EndGroup();
        }

        /// <summary>
        /// Eases the glow toward the pointer and fades it in or out with hover, once per frame.
        /// </summary>
        private void UpdateSpot()
        {
            // Comparing against the last update time keeps several CursorGlow calls in one frame
            // from easing the spot more than once.
            if (UnityEngine.Mathf.Approximately(spotTime, UnityEngine.Time.unscaledTime))
            {
                return;
            }
            // Capping delta at 0.1 seconds limits a single step after a stall or on the first
            // call. The follow factor 1 − e^(−9·delta) is then at most about 0.59, and the fade
            // step at most 0.3. At 60 frames per second the factor is about 0.14 and the fade step
            // 0.05, so a full fade takes about a third of a second.
            float delta = UnityEngine.Mathf.Clamp(UnityEngine.Time.unscaledTime - spotTime, 0f, 0.1f);
            spotTime = UnityEngine.Time.unscaledTime;
            // Input.mousePosition counts from the bottom-left in pixels. Below, y is flipped
            // against the screen height and both axes are divided by Scale to get GUI units.
            UnityEngine.Vector3 mouse = UnityEngine.Input.mousePosition;
            // Only a cursor inside the screen lights the glow.
            bool hovered = mouse.x >= 0f && mouse.y >= 0f && mouse.x <= UnityEngine.Screen.width
                && mouse.y <= UnityEngine.Screen.height;
            // The probed pointer, when set, takes the place of the OS cursor.
            UnityEngine.Vector2 pointer = effectProbe ?? new UnityEngine.Vector2(mouse.x / Scale, (UnityEngine.Screen.height - mouse.y) / Scale);
            hovered |= effectProbe.HasValue;
            // A spot left of −1000 is treated as not yet placed. It snaps straight to the pointer
            // so the wash doesn't sweep in from off-screen.
            if (spot.x < -1000f)
            {
                spot = pointer;
            }
            spot = UnityEngine.Vector2.Lerp(spot, pointer, 1f - UnityEngine.Mathf.Exp(-delta * 9f));
            spotAlpha = UnityEngine.Mathf.MoveTowards(spotAlpha, hovered ? 1f : 0f, delta * 3f);
        }

        /// <summary>
        /// Soft glow outside a rounded rectangle, shaded from the left colour to the right one.
        /// </summary>
        private static UnityEngine.Texture2D Halo(UnityEngine.Color left, UnityEngine.Color right)
        {
            // Each pixel gets the signed distance to a rounded rectangle whose outer edge sits
            // blur units inside the texture edge. Pixels inside that shape are clear. Outside it,
            // alpha falls off as a Gaussian capped at 0.75; at a distance of blur / 2 it is e^−1 ·
            // 0.75 ≈ 0.28.
            const float w = 160, h = 64, blur = HaloBlur, radius = HaloRadius;
            UnityEngine.Color[] pixels = new UnityEngine.Color[(int)w * (int)h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Adding 0.5 samples the centre of each pixel. Subtracting the inner
                    // half-extent leaves dx and dy positive outside the straight sides.
                    float dx = UnityEngine.Mathf.Abs(x + 0.5f - w * 0.5f) - (w * 0.5f - blur - radius);
                    float dy = UnityEngine.Mathf.Abs(y + 0.5f - h * 0.5f) - (h * 0.5f - blur - radius);
                    float sdf = new UnityEngine.Vector2(UnityEngine.Mathf.Max(dx, 0f), UnityEngine.Mathf.Max(dy, 0f)).magnitude + UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(dx, dy), 0f) - radius;
                    float glow = sdf <= 0f ? 0f : UnityEngine.Mathf.Exp(-UnityEngine.Mathf.Pow(sdf / (blur * 0.5f), 2f)) * 0.75f;
                    // The colour runs from left at x = 0 to right at x = w − 1. Nine-slice
                    // stretching then spreads this gradient across the whole button.
                    UnityEngine.Color c = UnityEngine.Color.Lerp(left, right, x / (w - 1));
                    // The extra clamp fades alpha up over the first two-thirds of a unit outside
                    // the shape, which smooths its inner edge.
                    c.a = glow * UnityEngine.Mathf.Clamp01(sdf * 1.5f);
                    pixels[x + y * (int)w] = c;
                }
            }
            UnityEngine.Texture2D texture = new UnityEngine.Texture2D((int)w, (int)h, UnityEngine.TextureFormat.RGBA32, false);
            texture.SetPixels(pixels);
            return Theme.Finish(texture);
        }

        /// <summary>
        /// Thin outline ring of a rounded rectangle, shaded from the left colour to the right one.
        /// </summary>
        private static UnityEngine.Texture2D Edge(UnityEngine.Color left, UnityEngine.Color right)
        {
            const float w = 96, h = 32;
            UnityEngine.Color[] pixels = new UnityEngine.Color[(int)w * (int)h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // The box has half-extents of 38 by 6, centred in the 96 by 32 texture, and
                    // rounded by HaloRadius.
                    float dx = UnityEngine.Mathf.Abs(x + 0.5f - 48f) - 38f;
                    float dy = UnityEngine.Mathf.Abs(y + 0.5f - 16f) - 6f;
                    float sdf = new UnityEngine.Vector2(UnityEngine.Mathf.Max(dx, 0f), UnityEngine.Mathf.Max(dy, 0f)).magnitude + UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(dx, dy), 0f) - HaloRadius;
                    // The first factor is 1 inside sdf −0.5 and 0 beyond +0.5; the second is 1
                    // above −1.1 and 0 below −2.1. Together they give a ring about 1.6 units wide
                    // just inside the outline: sdf 0 gives 0.5, −1 gives 1, and −1.6 gives 0.5.
                    float glow = UnityEngine.Mathf.Clamp01(0.5f - sdf) * UnityEngine.Mathf.Clamp01(0.5f + sdf + 1.6f);
                    UnityEngine.Color c = UnityEngine.Color.Lerp(left, right, x / (w - 1));
                    c.a = glow;
                    pixels[x + y * (int)w] = c;
                }
            }
            UnityEngine.Texture2D texture = new UnityEngine.Texture2D((int)w, (int)h, UnityEngine.TextureFormat.RGBA32, false);
            texture.SetPixels(pixels);
            return Theme.Finish(texture);
        }

        /// <summary>Soft radial wash, strongest at the centre and fading to zero at the rim.</summary>
        private static UnityEngine.Texture2D Spot(UnityEngine.Color first, UnityEngine.Color second)
        {
            const int size = 128;
            UnityEngine.Color[] pixels = new UnityEngine.Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // u and v map pixel centres onto −1 to 1, so the radius is 1 at the middle of
                    // each side and more than 1 toward the corners.
                    float u = (x + 0.5f) / size * 2f - 1f, v = (y + 0.5f) / size * 2f - 1f;
                    float radius = UnityEngine.Mathf.Sqrt(u * u + v * v);
                    // Alpha is zero at and beyond radius 1, which leaves the corners clear. At
                    // radius 0.5 it is 0.5^1.7 ≈ 0.31.
                    float alpha = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Clamp01(1f - radius), 1.7f);
                    // The colour shifts along the diagonal, from first at u = v = −1 to second at
                    // u = v = 1.
                    UnityEngine.Color colour = UnityEngine.Color.Lerp(first, second, (u + v) * 0.25f + 0.5f);
                    colour.a = alpha;
                    pixels[x + y * size] = colour;
                }
            }
            UnityEngine.Texture2D texture = new UnityEngine.Texture2D(size, size, UnityEngine.TextureFormat.RGBA32, false);
            texture.SetPixels(pixels);
            return Theme.Finish(texture);
        }

        private void Brand(UnityEngine.Rect rect, bool compact)
        {
            // The 36-unit square mark is centred vertically in the given rectangle.
            var mark = new UnityEngine.Rect(rect.x, rect.y + (rect.height - 36f) * 0.5f, 36f, 36f);
            // The flag means LoadIntro is tried only once, whether or not it yields an icon, so
            // later frames don't retry it.
            if (!brandIconTried)
            {
                brandIconTried = true;
                LoadIntro();
            }
            if (introIcon != null)
            {
                // A faint accent pill behind the mark.
                if (UnityEngine.Event.current.type == UnityEngine.EventType.Repaint)
                {
                    RoundRect(new UnityEngine.Rect(mark.x - 3f, mark.y - 1f, mark.width + 6f, mark.height + 6f),
                        Theme.Tint(Theme.Accent, 0.18f), 12f);
                }
                GUI.DrawTexture(mark, introIcon, UnityEngine.ScaleMode.ScaleToFit);
            }
            else
            {
                // Missing art never shows a broken-image hole; a monogram carries the mark instead.
                RoundRect(mark, Theme.Accent, 10f);
                var initial = new UnityEngine.GUIStyle(skin.label)
                {
                    alignment = UnityEngine.TextAnchor.MiddleCenter,
                    fontStyle = UnityEngine.FontStyle.Bold,
                    fontSize = 14,
                    padding = new UnityEngine.RectOffset()
                };
                initial.normal.textColor = UnityEngine.Color.white;
                GUI.Label(mark, SR.D("", 66), initial);
            }
            // Compact mode stops after the mark.
            if (compact)
            {
                return;
            }
            var wordmark = new UnityEngine.GUIStyle(skin.label)
            {
                fontSize = 17,
                fontStyle = UnityEngine.FontStyle.Bold,
                wordWrap = false,
                alignment = UnityEngine.TextAnchor.MiddleLeft,
                padding = new UnityEngine.RectOffset()
            };
            wordmark.normal.textColor = Theme.Text;
            // The wordmark starts 12 units after the mark. Its width of rect.width − 48 (36 for
            // the mark plus 12 for the gap) makes it end at the rectangle's right edge.
            GUI.Label(new UnityEngine.Rect(mark.xMax + 12f, rect.y, rect.width - 48f, rect.height), SR.D("", 52), wordmark);
        }

        private void TopBarBackground()
        {
            // The panel comes first, then the cursor wash clipped to the bar, and the one-unit
            // divider last so the wash never covers it.
            GUI.DrawTexture(new UnityEngine.Rect(0, 0, W, TopBar), panelTexture);
            CursorGlow(new UnityEngine.Rect(0, 0, W, TopBar));
            GUI.DrawTexture(new UnityEngine.Rect(0, TopBar - 1, W, 1), lineTexture);
        }

        /// <summary>Greeting word for the local hour.</summary>
        private static string GreetingWord()
        {
            // The local clock's hour picks one of five words: 0–4, 5–11, 12–17, 18–22 and 23.
            int hour = System.DateTime.Now.Hour;
            return hour < 5 ? SR.D("", 243)
                : hour < 12 ? SR.D("", 54)
                : hour < 18 ? SR.D("", 26)
                : hour < 23 ? SR.D("", 145) : SR.D("", 159);
        }

        /// <summary>Parses a date cell in one of the registry's accepted formats.</summary>
        private static bool RegistryDate(string text, out System.DateTime value)
        {
            // value is reset first, so empty or unparsable text leaves it at the default.
            value = default(System.DateTime);
            // The trimmed text must match one of the three formats exactly, under the invariant
            // culture, so the user's locale doesn't change how cells are read.
            return !string.IsNullOrEmpty(text) && System.DateTime.TryParseExact(text.Trim(),
                new[] { SR.D("", 197), SR.D("", 76), SR.D("", 87) }, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out value);
        }

        private void DrawProjectStats(float width)
        {
            int unread = 0, onWatch = 0;
            foreach (ProjectInfo project in projects)
            {
                ProjectExtra extra = ExtraOf(project);
                unread += extra.unread;
                System.DateTime when;
                if (RegistryDate(extra.promised_date, out when))
                {
                    double days = (when - System.DateTime.Today).TotalDays;
                    // A project is counted when its promised date falls between yesterday and 14
                    // days ahead. Tomorrow gives a days value of 1 and is counted; two days ago
                    // gives −2 and is not.
                    if (days >= -1 && days <= 14)
                    {
                        onWatch++;
                    }
                }
            }
            // Three tiles share the width left after two gaps. A desktop width of 600 gives (600 −
            // 32) / 3 ≈ 189.3 per tile.
            float gap = Mobile ? 8f : 16f, tile = (width - gap * 2f) / 3f, h = Mobile ? 70f : 84f;
            UnityEngine.Rect row = UnityEngine.GUILayoutUtility.GetRect(width, h, GUILayout.ExpandWidth(true));
            // The row is reserved during every event so the layout matches across events, but the
            // tiles are painted only during a repaint.
            if (UnityEngine.Event.current.type != UnityEngine.EventType.Repaint)
            {
                return;
            }
            // The numbers count up after the screen opens when animation is on.
            float rise = Animate ? UnityEngine.Mathf.SmoothStep(0f, 1f, UnityEngine.Mathf.Clamp01(
                (UnityEngine.Time.unscaledTime - screenShownAt) / 0.7f)) : 1f;
            // Each count is scaled by rise, so 10 projects show as 5 when rise is 0.5. The project
            // tile never uses the warning colour; the other two do when their count is above zero.
            StatTile(new UnityEngine.Rect(row.x, row.y, tile, h), SR.D("", 231), UnityEngine.Mathf.RoundToInt(projects.Length * rise), SR.D("", 130), false);
            StatTile(new UnityEngine.Rect(row.x + tile + gap, row.y, tile, h), SR.D("", 85), UnityEngine.Mathf.RoundToInt(unread * rise), SR.D("", 167), unread > 0);
            StatTile(new UnityEngine.Rect(row.x + (tile + gap) * 2, row.y, tile, h), SR.D("", 187), UnityEngine.Mathf.RoundToInt(onWatch * rise), SR.D("", 90), onWatch > 0);
        }

        private void StatTile(UnityEngine.Rect rect, string icon, int value, string label, bool warn)
        {
            UnityEngine.Color accent = warn ? Theme.Warning : Theme.Accent;
            // Three layers make the tile: the border colour over the full rectangle, the card
            // colour inset by one unit, and a three-unit accent bar on the left. The bar leaves 14
            // units above and below, so an 84-unit tile gets a 56-unit bar.
            RoundRect(rect, Theme.CardBorder, 14f);
            RoundRect(new UnityEngine.Rect(rect.x + 1, rect.y + 1, rect.width - 2, rect.height - 2), Theme.Card, 13f);
            RoundRect(new UnityEngine.Rect(rect.x + 1, rect.y + 14f, 3f, rect.height - 28f),
                accent, 1.5f);
            float disc = Mobile ? 30 : 40, inset = rect.x + (Mobile ? 12 : 18);
            UnityEngine.Rect badge = new UnityEngine.Rect(inset, rect.center.y - disc * 0.5f, disc, disc);
            // On mobile the badge is drawn only in tiles wider than 150. Without it, the text
            // starts at the plain inset of 12.
            if (!Mobile || rect.width > 150f)
            {
                RoundRect(badge, Theme.Tint(accent, 0.16f), disc * 0.5f);
                DrawIcon(new UnityEngine.Rect(badge.center.x - 9f, badge.center.y - 9f, IconSize, IconSize), icon, accent);
                inset = badge.xMax + (Mobile ? 8 : 14);
            }
            var number = new UnityEngine.GUIStyle(titleStyle)
            {
                fontSize = Mobile ? 20 : 26,
                wordWrap = false,
                padding = new UnityEngine.RectOffset(),
                alignment = UnityEngine.TextAnchor.LowerLeft
            };
            number.normal.textColor = Theme.Text;
            var caption = new UnityEngine.GUIStyle(smallStyle)
            {
                fontSize = Mobile ? 11 : 13,
                wordWrap = false,
                clipping = UnityEngine.TextClipping.Clip,
                padding = new UnityEngine.RectOffset()
            };
            caption.normal.textColor = Theme.TextMuted;
            // The number and caption both end 10 units before the tile's right edge.
            float width = rect.xMax - inset - 10f;
            UnityEngine.GUI.Label(
                new UnityEngine.Rect(inset, rect.y + (Mobile ? 8 : 12), width, Mobile ? 28 : 34), value.ToString(), number);
            GUI.Label(new UnityEngine.Rect(inset, rect.y + (Mobile ? 38 : 48), width, 20f),
                label, caption);
        }

        private static string Initials(string name)
        {
            // Null, empty or whitespace-only names get the fixed fallback; otherwise the first
            // character after trimming is upper-cased.
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                return SR.D("", 251);
            }
            return name.Trim().Substring(0, 1).ToUpperInvariant();
        }

        /// <summary>Height of the popup's header strip; menus have none.</summary>
        private float PopupTop { get { return popupMenu ? 0f : PopupHeader; } }

        /// <summary>Screen size of one GUI unit and the screen position of the GUI origin.</summary>
        private void MeasureGui()
        {
            // guiUnit is the number of screen pixels per GUI unit along x, measured over 100
            // units. A GUI scale of 2 gives 2. The 0.01 floor keeps ToTop from dividing by zero.
            guiOrigin = UnityEngine.GUIUtility.GUIToScreenPoint(UnityEngine.Vector2.zero);
            guiUnit = UnityEngine.Mathf.Max(0.01f,
                (UnityEngine.GUIUtility.GUIToScreenPoint(UnityEngine.Vector2.right * 100f).x - guiOrigin.x) / 100f);
        }

        private UnityEngine.Rect ToTop(UnityEngine.Rect local)
        {
            // The result is expressed in the frame set by MeasureGui's origin and unit. With a
            // group at screen (40, 100), guiOrigin at (0, 0) and a unit of 2, upper is (20, 50). A
            // local corner at (10, 0) maps to screen (60, 100), and then to (20, 0) / 2 + (20, 50)
            // = (30, 50).
            UnityEngine.Vector2 origin = UnityEngine.GUIUtility.GUIToScreenPoint(UnityEngine.Vector2.zero);
            UnityEngine.Vector2 upper = (origin - guiOrigin) / guiUnit;
            UnityEngine.Vector2 min = (UnityEngine.GUIUtility.GUIToScreenPoint(local.min) - origin) / guiUnit + upper;
            UnityEngine.Vector2 max = (UnityEngine.GUIUtility.GUIToScreenPoint(local.max) - origin) / guiUnit + upper;
            return UnityEngine.Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private void ChoiceField(string label, string value, string[] options, string title, System.Action<string> apply)
        {
            GUILayout.Label(label, smallStyle);
            UnityEngine.Rect field = UnityEngine.GUILayoutUtility.GetRect(10f, 44f, GUILayout.ExpandWidth(true));
            // An empty value shows placeholder text in the placeholder style. The field is
            // converted with ToTop so the popup is anchored in the same frame that LayoutPopup and
            // PopupInput work in; null options become an empty list.
            if (PickerBox(field, string.IsNullOrEmpty(value) ? SR.D("", 123) : value, string.IsNullOrEmpty(value), SR.D("", 83)))
            {
                OpenChoice(ToTop(field), title, options ?? new string[0], value, apply);
            }
            GUILayout.Space(8f);
        }

        /// <summary>Date field: shows the parsed date with its weekday and opens the calendar when pressed.</summary>
        private void CalendarField(string label, string value, System.Action<string> apply)
        {
            GUILayout.Label(label, smallStyle);
            UnityEngine.Rect field = UnityEngine.GUILayoutUtility.GetRect(10f, 44f, GUILayout.ExpandWidth(true));
            System.DateTime parsed;
            // A value that parses shows as a formatted date, a separator and the weekday name. One
            // that doesn't parse is shown as typed, and an empty one shows placeholder text.
            string shown = TryRegistryDate(value, out parsed)
                ? parsed.ToString(SR.D("", 171)) + SR.D("", 42) + WeekDayName(parsed)
                : (string.IsNullOrEmpty(value) ? SR.D("", 70) : value);
            if (PickerBox(field, shown, string.IsNullOrEmpty(value), SR.D("", 155)))
            {
                OpenCalendar(ToTop(field), value, apply);
            }
            GUILayout.Space(8f);
        }

        private static string WeekDayName(System.DateTime date)
        {
            var days = new[] { SR.D("", 161), SR.D("", 245), SR.D("", 32), SR.D("", 220), SR.D("", 53), SR.D("", 174), SR.D("", 140) };
            // DayOfWeek puts Sunday at 0, so the array's first entry is used for Sundays.
            return days[(int)date.DayOfWeek];
        }

        /// <summary>The flat input box: field chrome, truncating value, trailing disclosure mark.</summary>
        private bool PickerBox(UnityEngine.Rect field, string text, bool placeholder, string mark)
        {
            // An empty button in the text-field style gives the field its look along with the
            // usual tooltip, glow and click handling. The label and mark are drawn over it.
            bool pressed = ButtonAt(field, GUIContent.none, skin.textField);
            var body = new UnityEngine.GUIStyle(placeholder ? placeholderStyle : bodyStyle)
            {
                alignment = UnityEngine.TextAnchor.MiddleLeft, wordWrap = false, clipping = UnityEngine.TextClipping.Clip,
                fontSize = 15, padding = new UnityEngine.RectOffset()
            };
            // The text ends 48 units before the right edge, which leaves room for the mark drawn
            // 34 units in from that edge.
            GUI.Label(new UnityEngine.Rect(field.x + 12f, field.y, field.width - 48f, field.height), text, body);
            DrawIcon(new UnityEngine.Rect(field.xMax - 34f, field.center.y - 10f, 20f, 20f), mark, Theme.Section);
            // A press clears keyboard focus so keystrokes don't keep going to a text field behind
            // the popup.
            if (pressed) UnityEngine.GUIUtility.keyboardControl = 0;
            return pressed;
        }

        private void OpenChoice(UnityEngine.Rect anchor, string title, string[] options, string current, System.Action<string> apply)
        {
            popupKind = PopupKind.Choice;
            popupAnchor = anchor;
            popupTitle = title;
            popupOptions = options;
            popupCurrent = current ?? "";
            popupMenu = false;
            popupFilter = "";
            popupFirst = 0;
            popupApply = apply;
            UnityEngine.GUIUtility.keyboardControl = 0;
            // When the current option sits beyond the first eight rows, the list opens scrolled so
            // it shows as the fourth row. Index 12 gives a first row of 9. LayoutPopup clamps this
            // start later.
            int at = System.Array.IndexOf(options, popupCurrent);
            if (at > 7)
            {
                popupFirst = at - 3;
            }
        }

        private void OpenCalendar(UnityEngine.Rect anchor, string current, System.Action<string> apply)
        {
            System.DateTime parsed;
            // An unparsable or empty value opens the calendar on today's month; the month is
            // always set to its first day.
            if (!TryRegistryDate(current, out parsed))
            {
                parsed = System.DateTime.Today;
            }
            popupKind = PopupKind.Calendar;
            popupAnchor = anchor;
            popupCurrent = current ?? "";
            popupApply = apply;
            popupMonth = new System.DateTime(parsed.Year, parsed.Month, 1);
            UnityEngine.GUIUtility.keyboardControl = 0;
        }

        /// <summary>A choice list without the header strip.</summary>
        private void OpenMenu(UnityEngine.Rect anchor, string[] options, string current, System.Action<string> apply)
        {
            // popupMenu is set after OpenChoice because OpenChoice resets it to false.
            OpenChoice(anchor, "", options, current, apply);
            popupMenu = true;
        }

        private void ClosePopup()
        {
            popupKind = PopupKind.None;
            popupApply = null;
        }

        private void PickChoice(string value)
        {
            // The callback is taken before closing, because ClosePopup clears it. Closing first
            // also means a popup opened by the callback stays open.
            System.Action<string> apply = popupApply;
            ClosePopup();
            if (apply != null)
            {
                apply(value);
            }
        }

        private void PickDate(System.DateTime date)
        {
            System.Action<string> apply = popupApply;
            ClosePopup();
            if (apply != null)
            {
                // The picked date is passed to the callback as text, in a fixed format string.
                apply(date.ToString(SR.D("", 42)));
            }
        }

        private void FilterChoice()
        {
            popupShown.Clear();
            // Matching is a case-insensitive substring test against both the raw option and its
            // Lang.T form. The filter " Ab " becomes "ab". Empty options are always left out, and
            // an empty filter keeps every other option.
            string needle = popupFilter.Trim().ToLowerInvariant();
            foreach (string option in popupOptions)
            {
                if (string.IsNullOrEmpty(option))
                {
                    continue;
                }
                if (needle.Length == 0 || option.ToLowerInvariant().Contains(needle)
                    || Lang.T(option).ToLowerInvariant().Contains(needle))
                {
                    popupShown.Add(option);
                }
            }
        }

        private void LayoutPopup()
        {
            float width, height;
            if (popupKind == PopupKind.Choice)
            {
                FilterChoice();
                width = UnityEngine.Mathf.Max(popupAnchor.width, popupMenu ? 240f : 300f);
                // Between one and eight rows are shown, so a filter that matches nothing still
                // leaves one row of height. popupFirst is clamped so the last page stays full:
                // with 20 matches it can be at most 12.
                int rows = UnityEngine.Mathf.Clamp(popupShown.Count, 1, 8);
                height = 12f + PopupTop + rows * PopupRow + (popupMenu ? 4f : 10f);
                popupFirst = UnityEngine.Mathf.Clamp(popupFirst, 0, UnityEngine.Mathf.Max(0, popupShown.Count - 8));
            }
            else
            {
                width = 294f;
                height = 366f;
            }
            // The popup is capped at the window width minus 16 and kept at least 8 units from each
            // side.
            width = UnityEngine.Mathf.Min(width, W - 16f);
            float left = UnityEngine.Mathf.Clamp(popupAnchor.x, 8f, W - width - 8f);
            float below = popupAnchor.yMax + 6f;
            // The popup opens 6 units below its anchor. If it would reach within 8 units of the
            // status bar, it opens 6 units above the anchor instead, but never higher than y = 68.
            if (below + height > H - StatusBar - 8f)
            {
                below = UnityEngine.Mathf.Max(68f, popupAnchor.y - height - 6f);
            }
            popupRect = new UnityEngine.Rect(left, below, width, height);
        }

        private void PopupInput()
        {
            if (popupKind == PopupKind.None)
            {
                return;
            }
            UnityEngine.Event current = UnityEngine.Event.current;
            // The layout is recomputed for every event, so hit tests always match the current
            // filter and window size.
            LayoutPopup();
            if (current.type == UnityEngine.EventType.MouseDown)
            {
                // A press outside the popup closes it and consumes the press, so the control
                // underneath doesn't also react.
                if (!popupRect.Contains(current.mousePosition))
                {
                    ClosePopup();
                    current.Use();
                    return;
                }
                if (popupKind == PopupKind.Choice)
                {
                    // Rows are counted below an 8-unit top pad and the header strip. The checks
                    // reject presses in the padding and rows past the eighth or past the end of
                    // the list.
                    int row = UnityEngine.Mathf.FloorToInt((current.mousePosition.y - popupRect.y - 8f - PopupTop) / PopupRow);
                    int index = popupFirst + row;
                    if (row >= 0 && index < popupShown.Count && index >= popupFirst && row < 8)
                    {
                        PickChoice(popupShown[index]);
                    }
                }
                else
                {
                    CalendarClick(current.mousePosition);
                }
                current.Use();
            }
            else if (current.type == UnityEngine.EventType.ScrollWheel && popupRect.Contains(current.mousePosition))
            {
                if (popupKind == PopupKind.Choice)
                {
                    // Each wheel notch moves one row, or one month in the calendar, following the
                    // sign of the scroll.
                    popupFirst = UnityEngine.Mathf.Clamp(popupFirst + (current.delta.y > 0f ? 1 : -1), 0, UnityEngine.Mathf.Max(0, popupShown.Count - 8));
                }
                else
                {
                    popupMonth = popupMonth.AddMonths(current.delta.y > 0f ? 1 : -1);
                }
                current.Use();
            }
            else if (current.type == UnityEngine.EventType.KeyDown)
            {
                // Escape closes any kind of popup.
                if (current.keyCode == UnityEngine.KeyCode.Escape)
                {
                    ClosePopup();
                    current.Use();
                }
                else if (popupKind == PopupKind.Choice && !popupMenu)
                {
                    // Typing edits the filter only in choice lists that have a header. Filter text
                    // is capped at 60 characters, and each key resets the list to the top.
                    if (current.keyCode == UnityEngine.KeyCode.Backspace && popupFilter.Length > 0)
                    {
                        popupFilter = popupFilter.Substring(0, popupFilter.Length - 1);
                    }
                    else if ((current.keyCode == UnityEngine.KeyCode.Return || current.keyCode == UnityEngine.KeyCode.KeypadEnter)
                        && popupShown.Count > 0)
                    {
                        // Enter picks the first visible match.
                        PickChoice(popupShown[0]);
                        current.Use();
                        return;
                    }
                    else if (current.character != '\0' && !char.IsControl(current.character) && popupFilter.Length < 60)
                    {
                        popupFilter += current.character;
                    }
                    popupFirst = 0;
                    current.Use();
                }
                else
                {
                    // Menus and the calendar consume other keys so they don't reach controls
                    // behind the popup.
                    current.Use();
                }
            }
            else if (current.type == UnityEngine.EventType.MouseUp || current.type == UnityEngine.EventType.MouseDrag)
            {
                // Releases and drags inside the popup are consumed; outside it they pass through
                // to the controls underneath.
                if (popupRect.Contains(current.mousePosition))
                {
                    current.Use();
                }
            }
        }
    }
}
