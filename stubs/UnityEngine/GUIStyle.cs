// Stands in for the Unity engine: GUIStyle, GUIContent and fonts (nothing is drawn; sizes are estimated).
using System;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleLeft = 3, MiddleCenter, MiddleRight, LowerLeft }
    public enum TextClipping { Overflow, Clip, Ellipsis }
    public enum ScaleMode { StretchToFill, ScaleToFit = 2 }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public static GUIStyle none { get; } = new GUIStyle();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState(),
            onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
        public TextAnchor alignment;
        public TextClipping clipping;
        public float fixedWidth, fixedHeight;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive); onFocused = Copy(other.onFocused);
            border = Copy(other.border); margin = Copy(other.margin); padding = Copy(other.padding); overflow = Copy(other.overflow);
            alignment = other.alignment; clipping = other.clipping; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap;
        }
        static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }
        static RectOffset Copy(RectOffset r) { return new RectOffset(r.left, r.right, r.top, r.bottom); }

        // Size estimate: a character is about 0.55 of the font size wide, a line 1.3 of it high (0 = default size 13).
        float Size { get { return fontSize > 0 ? fontSize : 13; } }
        static string[] Lines(GUIContent content) { return (content == null || content.text == null ? "" : content.text).Split('\n'); }

        /// <summary>
        /// Unity measures content with the style's font, but this stub only estimates from the
        /// longest line's character count and the line count: a 10-character line at the default
        /// size 13 with no padding gives about 71.5 wide and 16.9 high.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = Lines(content);
            float w = lines.Max(l => l.Length) * 0.55f * Size + padding.left + padding.right;
            float h = lines.Length * 1.3f * Size + padding.top + padding.bottom;
            return new Vector2(fixedWidth > 0 ? fixedWidth : w, fixedHeight > 0 ? fixedHeight : h);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            int perLine = Math.Max(1, (int)((width - padding.left - padding.right) / (0.55f * Size)));
            int count = Lines(content).Sum(l => wordWrap ? Math.Max(1, (l.Length + perLine - 1) / perLine) : 1);
            return count * 1.3f * Size + padding.top + padding.bottom;
        }

        /// <summary>
        /// Both Draw overloads have empty bodies and paint nothing, unlike Unity, which renders the
        /// style.
        /// </summary>
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
    }

    /// <summary>A placeholder font (there is no text rendering); it keeps its name.</summary>
    public class Font : Object
    {
        /// <summary>
        /// The size argument is ignored and no OS font is loaded, only the name is kept, unlike
        /// Unity, which creates a font from the OS.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font { name = fontname }; }

        /// <summary>Family names from fc-list where there is one, else none.</summary>
        public static string[] GetOSInstalledFontNames()
        {
            try
            {
                var info = new ProcessStartInfo("fc-list", ": family") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                using (Process p = Process.Start(info))
                {
                    string text = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return text.Split('\n', ',').Select(s => s.Trim()).Where(s => s != "").Distinct().ToArray();
                }
            }
            catch (Exception) { return new string[0]; }
        }
    }
}
