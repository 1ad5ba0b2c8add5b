/*
 * Keeps the colour scheme and draws the UI textures from it. Palette holds twenty named colours,
 * and Get and Set reach them by index so that Load can walk all of them. Theme holds the palette
 * in use (Current), builds the presets, and saves Current to PlayerPrefs as JSON through Save and
 * Load. Its static accessors read Current each time they are called, so a new palette shows up at
 * the next read. The texture builders bake colours into pixels when they are called and pass every
 * texture through Finish. Textures that already exist keep their old colours when Current changes,
 * and they stay alive until Release destroys them.
 */
using System.Collections.Generic;
using System.Globalization;
using OfficePlanner;
using UnityEngine;

namespace OfficePlanner
{
    // Appearance as data: every colour the panels draw with.
    [System.Serializable]
    public class Palette
    {
        /// <summary>
        /// Load compares this name with the names of retired themes and presets, so a preset's name
        /// also identifies it after a save and reload.
        /// </summary>
        public string name = "";
        public Color background;      // page
        public Color backgroundDeep;
        public Color scene;
        public Color surface;
        public Color card;            // raised surface
        public Color cardBorder;
        public Color line;
        public Color field;           // sunken input
        public Color fieldBorder;     // input rim
        public Color accent;          // action
        public Color accentHover;
        public Color accentActive;
        public Color ghost;           // secondary button
        public Color ghostHover;
        public Color ghostBorder;
        public Color text;
        public Color textMuted;
        public Color textDim;
        public Color section;         // section header
        public Color danger;

        /// <summary>
        /// MemberwiseClone copies every field. Color is a struct, so the copy's colours can change
        /// without touching the source, and the name string is shared but immutable.
        /// </summary>
        public Palette Clone()
        {
            return (Palette)MemberwiseClone();
        }

        /// <summary>
        /// Index order is accent first, then the background group, then text, section and danger.
        /// Any index outside 0 to 18, including negatives, falls through to danger, which makes 19
        /// the last real slot.
        /// </summary>
        public Color Get(int index)
        {
            switch (index)
            {
                case 0: return accent;
                case 1: return accentHover;
                case 2: return accentActive;
                case 3: return background;
                case 4: return backgroundDeep;
                case 5: return scene;
                case 6: return surface;
                case 7: return card;
                case 8: return cardBorder;
                case 9: return line;
                case 10: return field;
                case 11: return fieldBorder;
                case 12: return ghost;
                case 13: return ghostHover;
                case 14: return ghostBorder;
                case 15: return text;
                case 16: return textMuted;
                case 17: return textDim;
                case 18: return section;
                default: return danger;
            }
        }

        /// <summary>
        /// Uses the same index order as Get, so Set(i, Get(i)) writes back to the same field, and
        /// any unknown index writes danger.
        /// </summary>
        public void Set(int index, Color value)
        {
            // Every stored colour ends up fully opaque, whatever alpha the caller passed in.
            value.a = 1f;
            switch (index)
            {
                case 0: accent = value; break;
                case 1: accentHover = value; break;
                case 2: accentActive = value; break;
                case 3: background = value; break;
                case 4: backgroundDeep = value; break;
                case 5: scene = value; break;
                case 6: surface = value; break;
                case 7: card = value; break;
                case 8: cardBorder = value; break;
                case 9: line = value; break;
                case 10: field = value; break;
                case 11: fieldBorder = value; break;
                case 12: ghost = value; break;
                case 13: ghostHover = value; break;
                case 14: ghostBorder = value; break;
                case 15: text = value; break;
                case 16: textMuted = value; break;
                case 17: textDim = value; break;
                case 18: section = value; break;
                default: danger = value; break;
            }
        }
    }

    internal static class Theme
    {
        /// <summary>
        /// Holds twenty entries, one per colour index 0 to 19 of Palette.Get and Set. Load uses
        /// Names.Length as the number of colours to walk.
        /// </summary>
        public static readonly string[] Names =
        {
            SR.D("MWFNUlVXIPVfB0RIF4rLYEJGXEhWQ00pNTcSXERWB0RIF4zjYExGVUNCQkBSR0ZMFa2qCUNWRVVZRVYYa1JJWE4k9lUddF4QPUdQWF5KFWZebEhrcW44PGoNSHZkEGs0Zx5TV0tBRRetpnxtZXhvamgwfmdcY0xIFUNGVUJUKmVJRWQ0bh0pWFZXTkUXOjY6bx8SXEZWB0RIF6ekonlkfGthcTBjb2BNSBVDRlVCVCpmS0dzM3sVLENBXVFMR1VVUlVVdystfCgPe1hEFVdLVVhYVhFuYTo2PjUt2oXCkqlfA1FEVFxKQVVeR0Q1YWtFRk8XO2FoXVxdFU4=", 201),
            SR.D("KXlYICVIQ15PVR89UUFMXBuIq6fQodLgvL+pkZVdR1QMVUFSSxekq5uW71hFGD9CRkhHRlVVXERXCFhHRBdbXEJfWxf642tiYmhkYGQbh8Ssht/SmpWRiOJYREkTCVRBCllXVUlIWVdMGDlXSVdFVh8mHD0wfhE/W1lEGVVERhdaRFUXWF9SXBdTVEhJREkXU0IaGVYLGCRWWFVSEkJHXhc7H0IBSGhwcHp+Hw==", 60),
            SR.D("L1VcTjZDQkNWU1VFVxcqRFRDQwpDVVcdEVVWXVZKBkFKQBhbV0IbO0AffRRhfWFldmQ5FBeGlaTJ0qi7E11CVUxBG05TRlYXf2NFYGtqaXMxLnM0Mzg6MRaCvru+1qfSmqaRZH9CGBhES0NMDEVXSVYRaGBBZnYfnqy2oc7RgoqgFxZFV0NEVBdSXEZTRkwXdnhYQkRDR1JFWUYKW0IBGRdAaGFlZ21jZ2kZTUdIQUYXZHxqZ2R7f2J6FxpsVEJHQ00FQk8=", 216),
            SR.D("IVZLEG2ErqGlpqSlpKURE0JFQUJWU0sDX1VVSwREGrm6r72wuxNGUUtSG0hAQ0cOAwtAS1ZWQ0ReRgoDER8YaFJLBBBOR1JMG7dXU4e2rdPVorO4TRdUVAxHGEhWQQFJRVZXXF8WACpbVBVTXBc+SVBXTxNVVxdMVUpHUkoWKx0tL3oof1tKVVVHEQcPFQoXCT8XXkFZShhcShdWU0wSEQMR", 176),
            SR.D("", 78),
            SR.D("", 254),
            SR.D("", 67),
            SR.D("", 227),
            SR.D("", 17),
            SR.D("", 254),
            SR.D("", 13),
            SR.D("", 15),
            SR.D("", 223),
            SR.D("", 129),
            SR.D("", 203),
            SR.D("", 255),
            SR.D("", 91),
            SR.D("", 126),
            SR.D("", 228),
            SR.D("", 61)
        };

        /// <summary>
        /// Starts as a fresh Dark palette and stays that way unless Load finds a saved palette or
        /// the caller assigns another one.
        /// </summary>
        public static Palette Current = Dark();

        /// <summary>
        /// Load checks a saved palette's name against this list, and a match is replaced by a
        /// preset.
        /// </summary>
        private static readonly string[] RetiredThemes =
        {
            SR.D("", 173),
            SR.D("", 235)
        };

        /// <summary>
        /// Returns a new instance on each call, so a caller can edit the result without changing
        /// the preset that Presets() later returns.
        /// </summary>
        public static Palette Dark()
        {
            return new Palette
            {
                name = SR.D("HBs3ETN5ChEKOiUGJ2IWBE8d", 220),
                background = Hex(0x0B1222),
                backgroundDeep = Hex(0x070C18),
                scene = Hex(0x090F1D),
                surface = Hex(0x121B2F),
                card = Hex(0x18233B),
                cardBorder = Hex(0x273654),
                line = Hex(0x1F2C47),
                field = Hex(0x0D1424),
                fieldBorder = Hex(0x2B3A5A),
                accent = Hex(0x3D6FE0),
                accentHover = Hex(0x5285F2),
                accentActive = Hex(0x2B51A8),
                ghost = Hex(0x1A2440),
                ghostHover = Hex(0x223055),
                ghostBorder = Hex(0x2E3E63),
                text = Hex(0xE2E9F7),
                textMuted = Hex(0x9BAAC8),
                textDim = Hex(0x8797B7),
                section = Hex(0x7FA6FF),
                danger = Hex(0xFF8A8A)
            };
        }

        /// <summary>
        /// Builds four new palettes on each call, with Dark first. Editing one of them never
        /// changes the next call's results.
        /// </summary>
        public static Palette[] Presets()
        {
            return new[]
            {
                Dark(),
                new Palette
                {
                    name = SR.D("NAo5RTNxAREHIyUNNjZE", 40),
                    background = Hex(0x14161A),
                    backgroundDeep = Hex(0x0E1013),
                    scene = Hex(0x101317),
                    surface = Hex(0x1B1F25),
                    card = Hex(0x21262D),
                    cardBorder = Hex(0x30363D),
                    line = Hex(0x2A2F36),
                    field = Hex(0x14181D),
                    fieldBorder = Hex(0x363C44),
                    accent = Hex(0xE0813C),
                    accentHover = Hex(0xF2974F),
                    accentActive = Hex(0xB2642A),
                    ghost = Hex(0x242A31),
                    ghostHover = Hex(0x2F363F),
                    ghostBorder = Hex(0x3C434C),
                    text = Hex(0xE6E9ED),
                    textMuted = Hex(0xA3ABB5),
                    textDim = Hex(0x8E97A2),
                    section = Hex(0xF0A469),
                    danger = Hex(0xFF8368)
                },
                new Palette
                {
                    name = SR.D("JxU3FThLAQ8VCCpOOltE", 204),
                    background = Hex(0xF4F7FA),
                    backgroundDeep = Hex(0xE8EEF4),
                    scene = Hex(0xDCE5EC),
                    surface = Hex(0xFFFFFF),
                    card = Hex(0xFFFFFF),
                    cardBorder = Hex(0xD3DEE8),
                    line = Hex(0xDCE4EC),
                    field = Hex(0xF7FAFC),
                    fieldBorder = Hex(0xC2D0DC),
                    accent = Hex(0x2563D9),
                    accentHover = Hex(0x3B76E6),
                    accentActive = Hex(0x1D4FB0),
                    ghost = Hex(0xEDF2F7),
                    ghostHover = Hex(0xE0E9F1),
                    ghostBorder = Hex(0xC9D6E2),
                    text = Hex(0x17222E),
                    textMuted = Hex(0x4D6273),
                    textDim = Hex(0x5E7488),
                    section = Hex(0x1F57C3),
                    danger = Hex(0xC0392B)
                },
                new Palette
                {
                    name = SR.D("HCswKSB1SAQVRjU1Lh0y", 245),
                    background = Hex(0x000000),
                    backgroundDeep = Hex(0x000000),
                    scene = Hex(0x000000),
                    surface = Hex(0x0A0A0A),
                    card = Hex(0x121212),
                    cardBorder = Hex(0x4D4D4D),
                    line = Hex(0x3A3A3A),
                    field = Hex(0x000000),
                    fieldBorder = Hex(0x6E6E6E),
                    accent = Hex(0x4C8DFF),
                    accentHover = Hex(0x75A8FF),
                    accentActive = Hex(0x2F6AD6),
                    ghost = Hex(0x151515),
                    ghostHover = Hex(0x242424),
                    ghostBorder = Hex(0x5A5A5A),
                    text = Hex(0xFFFFFF),
                    textMuted = Hex(0xD0D0D0),
                    textDim = Hex(0xBDBDBD),
                    section = Hex(0x8CB6FF),
                    danger = Hex(0xFF6B5B)
                }
            };
        }

        // Restores the saved palette: every colour is forced opaque, and a
        // palette saved under a retired or renamed theme is replaced by the
        // matching preset.
        public static void Load()
        {
            // Any failure (bad JSON, a PlayerPrefs error) is swallowed by the empty catch, and
            // Current keeps its old value.
            try
            {
                // With nothing saved, Current stays as it is, which is Dark at startup.
                if (!PlayerPrefs.HasKey(PrefsKey))
                    return;
                // JsonUtility fills the public fields of the serializable Palette. A field missing
                // from the JSON keeps the value it had on the new object.
                var loaded = JsonUtility.FromJson<Palette>(PlayerPrefs.GetString(PrefsKey));
                if (loaded == null)
                    return;
                // Reads and writes all twenty indices. Set already forces alpha to 1, so every
                // colour comes back opaque even if the stored JSON held a lower alpha.
                for (int i = 0; i < Names.Length; i++)
                {
                    var color = loaded.Get(i);
                    color.a = 1f;
                    loaded.Set(i, color);
                }
                string renamed = null;
                // Works out the preset name that a saved name now maps to. A name that matches
                // nothing leaves renamed null, and the loaded palette is kept as saved.
                if (System.Array.IndexOf(RetiredThemes, loaded.name) >= 0)
                    renamed = SR.D("FCYzYmJhfQ8aRylQaUhsWg==", 42);
                else if (loaded.name == SR.D("IHQ3MDFhCg8HIypQcyk5c8mT0bfTsaw=", 249))
                    renamed = SR.D("PykPETJEYiG61unT8bDpvvLg", 197);
                else if (loaded.name == SR.D("BAIpB3B2WWVqYBVxYD4=", 139))
                    renamed = SR.D("PykPETJEYiC/1OPL4Kzsvvzn", 213);
                else if (loaded.name == SR.D("NFMlCjl2bztkWn9vBh8=", 62))
                    renamed = SR.D("PykPETJEYiG72/nm77ns", 128);
                // When renamed is set, the saved colours are thrown away and replaced by a fresh
                // preset. If no preset carries that name, the loaded palette is kept.
                if (renamed != null)
                    foreach (var preset in Presets())
                        if (preset.name == renamed)
                            loaded = preset;
                // Only reached when reading and parsing succeeded, so a failure part way through
                // never leaves Current half-updated.
                Current = loaded;
            }
            catch { }
        }

        /// <summary>
        /// The PlayerPrefs key that both Save and Load use. Changing it orphans palettes saved
        /// under the old key.
        /// </summary>
        public const string PrefsKey = "mirevio.palette";

        /// <summary>
        /// Writes Current as JSON and flushes PlayerPrefs to storage. Errors are swallowed, so a
        /// failed save leaves no trace.
        /// </summary>
        public static void Save()
        {
            try
            {
                PlayerPrefs.SetString(PrefsKey, JsonUtility.ToJson(Current));
                PlayerPrefs.Save();
            }
            catch { }
        }

        /// <summary>
        /// Each accessor reads Current on every call, so code that reads colours each frame follows
        /// a palette swap without any other step.
        /// </summary>
        public static Color Background => Current.background;
        public static Color BackgroundDeep => Current.backgroundDeep;
        public static Color Scene => Current.scene;
        public static Color Surface => Current.surface;
        public static Color Card => Current.card;
        public static Color CardBorder => Current.cardBorder;
        public static Color Line => Current.line;
        public static Color Field => Current.field;
        public static Color FieldBorder => Current.fieldBorder;
        public static Color Accent => Current.accent;
        public static Color AccentHover => Current.accentHover;
        public static Color AccentActive => Current.accentActive;
        public static Color Ghost => Current.ghost;
        public static Color GhostHover => Current.ghostHover;
        public static Color GhostBorder => Current.ghostBorder;
        public static Color Text => Current.text;
        public static Color TextMuted => Current.textMuted;
        public static Color TextDim => Current.textDim;
        public static Color Section => Current.section;
        public static Color Danger => Current.danger;
        /// <summary>
        /// Fixed and not part of Palette, so no theme or saved palette changes it.
        /// </summary>
        public static readonly Color Warning =
            new Color(0.89f, 0.64f, 0.24f);

        /// <summary>
        /// Unpacks 0xRRGGBB into 0 to 1 channels with alpha 1. For example, 0x3D6FE0 gives r =
        /// 61/255 ≈ 0.239, g = 111/255 ≈ 0.435 and b = 224/255 ≈ 0.878. Bits above the low 24 are
        /// ignored.
        /// </summary>
        public static Color Hex(int rgb)
        {
            return new Color(((rgb >> 16) & 0xff) / 255f,
                             ((rgb >> 8) & 0xff) / 255f,
                             (rgb & 0xff) / 255f);
        }

        /// <summary>
        /// Produces six lowercase hex digits with no '#' and drops alpha. Adding 0.5 before
        /// truncating rounds to the nearest step, so 0.5 becomes 128, or "80". Any colour made by
        /// Hex converts back to the same digits.
        /// </summary>
        public static string ToHex(Color color)
        {
            string r = ((int)(Mathf.Clamp01(color.r) * 255f + 0.5f)).ToString("x2");
            string g = ((int)(Mathf.Clamp01(color.g) * 255f + 0.5f)).ToString("x2");
            string b = ((int)(Mathf.Clamp01(color.b) * 255f + 0.5f)).ToString("x2");
            return r + g + b;
        }

        /// <summary>
        /// Returns false and black for null, for anything that is not exactly six hex digits after
        /// trimming, or for text that does not parse.
        /// </summary>
        public static bool TryHex(string value, out Color color)
        {
            color = Color.black;
            if (value == null)
                return false;
            // Whitespace goes first, then every leading '#', so " #1a2b3c " and "##1a2b3c" both
            // become "1a2b3c". Six hex digits never exceed 0xFFFFFF, so the result always fits in
            // an int.
            value = value.Trim().TrimStart('#');
            if (value.Length != 6)
                return false;
            int rgb;
            if (!int.TryParse(value, NumberStyles.HexNumber,
                             CultureInfo.InvariantCulture, out rgb))
                return false;
            color = Hex(rgb);
            return true;
        }

        // Every texture this component allocates goes through here, so Release()
        // can return them. Nothing may leak: under Mono a leaked Texture2D is
        // not even garbage, because Unity keeps a native reference to it.
        public static readonly List<Texture2D> Created = new List<Texture2D>();

        /// <summary>
        /// Apply uploads the pixels to the GPU, so it must come after every SetPixel or SetPixels
        /// call. Clamp stops bilinear sampling from bleeding the opposite edge into the border
        /// pixels.
        /// </summary>
        public static Texture2D Finish(Texture2D texture)
        {
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.Apply();
            Created.Add(texture);
            return texture;
        }

        /// <summary>
        /// Destroys each texture Finish registered through the callback the caller supplies, then
        /// empties the list, so a second call does nothing. The null test skips textures Unity has
        /// already destroyed.
        /// </summary>
        public static void Release(System.Action<Object> destroy)
        {
            foreach (Texture2D texture in Created)
                if (texture != null)
                    destroy(texture);
            Created.Clear();
        }

        /// <summary>
        /// A 1×1 texture. With clamp wrapping it stretches to any rectangle as a flat colour.
        /// </summary>
        public static Texture2D Solid(Color color)
        {
            var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.SetPixel(0, 0, color);
            return Finish(texture);
        }

        /// <summary>
        /// Row 0 is the bottom row, so it takes `bottom`, and dividing by 63 makes row 63 exactly
        /// `top`. The 1-pixel width is stretched across by clamp wrapping.
        /// </summary>
        public static Texture2D Gradient(Color top, Color bottom)
        {
            var texture = new Texture2D(1, 64, TextureFormat.RGBA32, false);
            for (int y = 0; y < 64; y++)
                texture.SetPixel(0, y, Color.Lerp(bottom, top, y / 63f));
            return Finish(texture);
        }

        // Anti-aliased rounded rectangle with an optional border band.
        public static Texture2D Rounded(Color fill, Color border, int radius, float width)
        {
            // Two corner radii plus 8 pixels leaves a straight stretch of edge between the
            // corners. For example, radius 6 gives a 20×20 texture.
            int side = radius * 2 + 8;
            return Rounded(side, side, fill, border, radius, width);
        }

        /// <summary>
        /// Each pixel measures its signed distance to a rounded rectangle: negative inside,
        /// positive outside. Coverage then gives a one-pixel soft edge.
        /// </summary>
        public static Texture2D Rounded(int w, int h, Color fill, Color border, int radius, float width)
        {
            var texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Folds the pixel into one quadrant by taking the absolute value and measures
                    // it from the rectangle inset by radius. For radius 6 and a width of 20, pixel
                    // x=0 gets |0.5 − 10| − 4 = 5.5.
                    float dx = Mathf.Abs(x + 0.5f - w * 0.5f) - (w * 0.5f - radius);
                    float dy = Mathf.Abs(y + 0.5f - h * 0.5f) - (h * 0.5f - radius);
                    float outside = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude
                                  + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
                    // A pixel centre exactly on the edge gets 0.5 and one half a pixel inside gets
                    // 1. For radius 6 at 20×20, pixel (0,10) has outside −0.5 and coverage 1,
                    // while corner pixel (0,0) has outside ≈ 1.78 and is transparent.
                    float coverage = Mathf.Clamp01(0.5f - outside);
                    // With width > 0, inner is the coverage of the shape shrunk by width, so a
                    // band width pixels wide along the edge blends to border. With width 1, pixel
                    // (0,10) above is pure border and (1,10) is pure fill. With width <= 0, only
                    // partly covered edge pixels pick up some border colour.
                    float inner = width <= 0f ? coverage : Mathf.Clamp01(0.5f - (outside + width));
                    Color color = Color.Lerp(border, fill, inner);
                    // Colour and alpha are mixed separately, then alpha is scaled by coverage, so
                    // the result is straight (not premultiplied) alpha.
                    color.a = Mathf.Lerp(border.a, fill.a, inner) * coverage;
                    pixels[x + y * w] = color;
                }
            }
            texture.SetPixels(pixels);
            return Finish(texture);
        }

        /// <summary>
        /// Distance from point P to segment AB: t is P's projection onto AB clamped to 0..1, so
        /// points past either end measure to that endpoint.
        /// </summary>
        private static float Segment(float px, float py, float ax, float ay, float bx, float by)
        {
            float ex = bx - ax, ey = by - ay;
            float t = Mathf.Clamp01(((px - ax) * ex + (py - ay) * ey) / (ex * ex + ey * ey));
            return new Vector2(px - ax - ex * t, py - ay - ey * t).magnitude;
        }

        // A checkbox worked at double size, with an optional tick drawn as two
        // line segments. Y is flipped at the end: Texture2D rows start at the
        // bottom.
        public static Texture2D Checkbox(Color fill, Color border, Color tick, bool on)
        {
            const int W = 24, H = 28;    // 12 x 14 at double size
            var pixels = new Color[W * H];
            for (int hy = 0; hy < H; hy++)
            {
                for (int hx = 0; hx < W; hx++)
                {
                    // Shifts the pixel grid so the box's own coordinates start 3 pixels in from
                    // the left and 4 from the top.
                    float dx = hx + 0.5f - 3f, dy = hy + 0.5f - 4f;
                    Color color = new Color(0f, 0f, 0f, 0f);
                    // Pixels outside the box's area, widened by one pixel, stay fully transparent
                    // and skip the distance work.
                    if (dx >= -1f && dx <= 19f &&
                        dy >= -1f && dy <= 19f)
                    {
                        float ex = Mathf.Abs(dx - 9f) - 4f;
                        float ey = Mathf.Abs(dy - 9f) - 4f;
                        float outside = new Vector2(Mathf.Max(ex, 0f), Mathf.Max(ey, 0f)).magnitude
                                      + Mathf.Min(Mathf.Max(ex, ey), 0f) - 5f;
                        float coverage = Mathf.Clamp01(0.5f - outside);
                        // The border band is 1.4 pixels wide, measured in the double-size grid.
                        float inner = Mathf.Clamp01(0.5f - (outside + 1.4f));
                        color = Color.Lerp(border, fill, inner);
                        color.a = Mathf.Lerp(border.a, fill.a, inner) * coverage;
                        if (on)
                        {
                            // Tick at half size: (2.5,4.75) -> (3.9,6.5) -> (6.75,2.75).
                            float distance = Mathf.Min(Segment(dx, dy, 5f, 9.5f, 7.8f, 13.0f),
                                                       Segment(dx, dy, 7.8f, 13.0f, 13.5f, 5.5f));
                            // The stroke is solid within 0.7 pixels of either segment and fades
                            // out by 1.7. It is multiplied by the box coverage so the tick never
                            // shows beyond the rounded edge.
                            color = Color.Lerp(color, tick, Mathf.Clamp01(1.7f - distance) * coverage);
                        }
                    }
                    // Row hy is stored as H−1−hy, so the first row drawn, the top of the box,
                    // lands in the texture's top row.
                    pixels[hx + (H - 1 - hy) * W] = color;
                }
            }
            var texture = new Texture2D(W, H, TextureFormat.RGBA32, false);
            texture.SetPixels(pixels);
            return Finish(texture);
        }

        // The hue strip: every hue at full saturation and value.
        public static Texture2D HueStrip(int width)
        {
            // Dividing by width−1 puts hue 0 in the first column and hue 1 in the last. Both ends
            // are red, so the strip wraps around the colour wheel.
            var texture = new Texture2D(width, 1, TextureFormat.RGBA32, false);
            for (int x = 0; x < width; x++)
                texture.SetPixel(x, 0, Color.HSVToRGB((float)x / (width - 1), 1f, 1f));
            return Finish(texture);
        }

        // The square of the picker: saturation across, value up.
        public static void FillSaturationValue(Texture2D texture, float hue)
        {
            // Takes its size from width alone, so the texture must be square for the pixel array
            // to match. Row 0 is the bottom, so value runs from black at the bottom to full at the
            // top.
            int size = texture.width;
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[x + y * size] = Color.HSVToRGB(hue, (float)x / (size - 1), (float)y / (size - 1));
            texture.SetPixels(pixels);
            texture.Apply();
        }

        // An unfilled square texture for the caller to fill.
        public static Texture2D Square(int size)
        {
            // Registered through Finish so Release destroys it. FillSaturationValue can then
            // refill it and calls Apply itself without adding it to the list again.
            return Finish(new Texture2D(size, size, TextureFormat.RGBA32, false));
        }

        // The picker circle: a soft antialiased ring, white so it takes any tint.
        public static Texture2D Ring(int size, float thickness)
        {
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var pixels = new Color[size * size];
            // Places the circle's centre line so the ring's outer edge sits half a pixel inside
            // the texture. For size 16 and thickness 2, the radius is 8 − 1 − 0.5 = 6.5.
            float radius = size * 0.5f - thickness * 0.5f - 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = Mathf.Abs(new Vector2(x + 0.5f - size * 0.5f,
                                                           y + 0.5f - size * 0.5f).magnitude - radius);
                    // Alpha is 1 within half the thickness of the circle and drops to 0 one pixel
                    // beyond that. In the example above, a pixel 1.5 from radius 6.5 is fully
                    // transparent.
                    pixels[x + y * size] = new Color(1f, 1f, 1f,
                                                    Mathf.Clamp01(thickness * 0.5f + 0.5f - distance));
                }
            }
            texture.SetPixels(pixels);
            return Finish(texture);
        }

        // A rounded control with a soft shadow around it.
        public static Texture2D Elevated(Color fill, Color border, int radius, int shadow, float shadowAlpha)
        {
            // The body has the same size as Rounded(radius) produces, and the canvas adds `shadow`
            // pixels on every side for the shadow to fade into.
            int bodyWidth = radius * 2 + 8, bodyHeight = radius * 2 + 8;
            int w = bodyWidth + shadow * 2, h = bodyHeight + shadow * 2;
            var pixels = new Color[w * h];
            float half = bodyWidth * 0.5f;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float fx = x + 0.5f - w * 0.5f, fy = y + 0.5f - h * 0.5f;
                    // Crisp silhouette.
                    float dx = Mathf.Abs(fx) - (half - radius), dy = Mathf.Abs(fy) - (half - radius);
                    float outside = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude
                                  + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
                    // Shadow: cast 3px down, fading to nothing `shadow` pixels beyond its edge
                    float sx = Mathf.Abs(fx) - (half - radius), sy = Mathf.Abs(fy + 3f) - (half - radius);
                    float shadowDist = new Vector2(Mathf.Max(sx, 0f), Mathf.Max(sy, 0f)).magnitude
                                     + Mathf.Min(Mathf.Max(sx, sy), 0f) - radius;
                    // Shadow strength falls from full at the shadow's edge to zero `shadow` pixels
                    // away. Squaring t makes the falloff ease out softly rather than in a straight
                    // line.
                    float t = Mathf.Clamp01(1f - Mathf.Max(0f, shadowDist) / shadow);
                    float shadowA = shadowAlpha * t * t;
                    float coverage = Mathf.Clamp01(0.5f - outside);
                    float inner = Mathf.Clamp01(0.5f - (outside + 1f));           // 1px border band
                    Color surface = Color.Lerp(border, fill, inner);
                    float a = Mathf.Lerp(border.a, fill.a, inner) * coverage;
                    // Composite shadow (black, shadowA) under surface (colour, a), straight alpha
                    float combinedAlpha = a + shadowA * (1f - a);
                    // Standard "over" compositing with straight alpha. The black shadow adds no
                    // colour, so the surface colour is scaled by a over the combined alpha.
                    // Outside the body (a=0, shadowA=0.3) this gives black at alpha 0.3, and
                    // inside (a=1) it gives the surface colour at alpha 1. Fully empty pixels
                    // avoid dividing by zero.
                    pixels[x + y * w] = combinedAlpha <= 0f
                        ? new Color(0f, 0f, 0f, 0f)
                        : new Color(surface.r * a / combinedAlpha, surface.g * a / combinedAlpha, surface.b * a / combinedAlpha, combinedAlpha);
                }
            }
            var texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
            texture.SetPixels(pixels);
            return Finish(texture);
        }

        public static Texture2D Glow(Color top, Color bottom, Color glow)
        {
            // A fixed 256×256 texture. Its glow centre is at (0.18·256, 0.92·256) ≈ (46, 236),
            // near the top left, since rows count up from the bottom.
            const int Size = 256;
            var pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    Color color = Color.Lerp(bottom, top, y / 255f);
                    // Offsets are measured as fractions of the texture size, so the glow's shape
                    // is stated independently of Size.
                    float gx = (x - Size * 0.18f) / Size;
                    float gy = (y - Size * 0.92f) / Size;
                    float distance = Mathf.Sqrt(gx * gx * 1.4f + gy * gy * 2.2f);
                    // The stretched distance makes the glow an ellipse that reaches zero at 0.62.
                    // Squaring and scaling by 0.16 caps the blend toward `glow` at 16% at the
                    // centre.
                    float intensity = Mathf.Clamp01(1f - distance / 0.62f);
                    color = Color.Lerp(color, glow, intensity * intensity * 0.16f);
                    color.a = 1f;
                    pixels[x + y * Size] = color;
                }
            }
            var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
            texture.SetPixels(pixels);
            return Finish(texture);
        }

        /// <summary>
        /// Color is a struct, so the caller's value is not changed. Only the returned copy carries
        /// the new alpha.
        /// </summary>
        public static Color Tint(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        // A pill-ended bar, `height` tall, `thickness` of it visible.
        public static Texture2D Bar(Color fill, int height, int thickness, int radius)
        {
            // Uses the same width rule as Rounded: two radii plus 8 straight pixels.
            int width = radius * 2 + 8;
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - width * 0.5f) - (width * 0.5f - radius);
                    // Only `thickness` rows around the vertical centre are drawn, and the rest of
                    // `height` stays transparent. For example, height 12, thickness 4 and radius 2
                    // give opaque rows 4 to 7, while row 3 gets outside 0.5 and coverage 0.
                    float dy = Mathf.Abs(y + 0.5f - height * 0.5f) - (thickness * 0.5f - radius);
                    float outside = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude
                                  + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
                    Color color = fill;
                    color.a = fill.a * Mathf.Clamp01(0.5f - outside);
                    pixels[x + y * width] = color;
                }
            }
            texture.SetPixels(pixels);
            return Finish(texture);
        }
    }
}
