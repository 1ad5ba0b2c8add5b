// Stands in for the Unity engine: automatic GUI layout from a plain cursor (rows and columns, no second pass).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal const int Width = 0, Height = 1, MinWidth = 2, MaxWidth = 3, MinHeight = 4, Expand = 5;
        internal readonly int kind;
        internal readonly float value;
        internal GUILayoutOption(int kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUILayoutUtility
    {
        class Group
        {
            public bool horizontal, clip;
            public Vector2 origin, used;
            public float room;
            public GUILayoutOption[] options;
        }
        static readonly List<Group> groups = new List<Group>();
        static Group root;
        static Rect last;

        static Group Top { get { return groups.Count > 0 ? groups[groups.Count - 1] : root ?? (root = new Group { room = Screen.width }); } }
        static float Room(Group g) { return g.room - (g.horizontal ? g.used.x : 0); }
        static float Get(GUILayoutOption[] options, int kind, float otherwise)
        {
            if (options != null) foreach (GUILayoutOption o in options) if (o.kind == kind) otherwise = o.value;
            return otherwise;
        }

        /// <summary>A new event between OnGUI calls starts the layout afresh; a Layout event also drops groups left open.</summary>
        internal static void Restart(Event e)
        {
            if (e != null && e.type == EventType.Layout) { groups.Clear(); GUIUtility.clips.Clear(); }
            if (groups.Count == 0 && GUIUtility.clips.Count == 0) root = null;
        }

        /// <summary>The next rect at the cursor: the asked size, then the options; wrapping text takes the room left.</summary>
        static Rect Place(float width, float height, GUILayoutOption[] options, GUIStyle style, GUIContent content)
        {
            Group g = Top;
            // ExpandWidth(true) widens a control only in a vertical group and is ignored in a
            // horizontal row. Unity shares a row's free width among its expanding controls.
            if (Get(options, GUILayoutOption.Expand, 0) != 0 && !g.horizontal) width = Room(g);
            else if (style != null && style.wordWrap) width = Math.Min(width, Math.Max(Room(g), 1));
            width = Math.Min(Math.Max(Get(options, GUILayoutOption.Width, width), Get(options, GUILayoutOption.MinWidth, 0)), Get(options, GUILayoutOption.MaxWidth, float.MaxValue));
            if (style != null && style.wordWrap) height = style.CalcHeight(content, width);
            height = Math.Max(Get(options, GUILayoutOption.Height, height), Get(options, GUILayoutOption.MinHeight, 0));
            // Rects are laid edge to edge; Unity also leaves the styles' margins between controls.
            last = new Rect(g.origin.x + (g.horizontal ? g.used.x : 0), g.origin.y + (g.horizontal ? 0 : g.used.y), width, height);
            Advance(g, width, height);
            return last;
        }

        static void Advance(Group g, float width, float height)
        {
            if (g.horizontal) g.used = new Vector2(g.used.x + width, Math.Max(g.used.y, height));
            else g.used = new Vector2(Math.Max(g.used.x, width), g.used.y + height);
        }

        internal static void Space(float pixels) { Group g = Top; Advance(g, g.horizontal ? pixels : 0, g.horizontal ? 0 : pixels); }

        internal static void Begin(bool horizontal, GUILayoutOption[] options)
        {
            Group g = Top;
            Vector2 at = g.origin + (g.horizontal ? new Vector2(g.used.x, 0) : new Vector2(0, g.used.y));
            groups.Add(new Group { horizontal = horizontal, origin = at, room = Get(options, GUILayoutOption.Width, Room(g)), options = options });
        }

        internal static void End()
        {
            if (groups.Count == 0) return;
            Group g = groups[groups.Count - 1];
            groups.RemoveAt(groups.Count - 1);
            if (g.clip) GUIUtility.PopClip();
            else Place(g.used.x, g.used.y, g.options, null, null);
        }

        /// <summary>An area, window or scroll view: a column of the given width whose rects are local to an offset.</summary>
        internal static void BeginClip(Vector2 offset, float width)
        {
            GUIUtility.PushClip(offset);
            groups.Add(new Group { clip = true, room = width });
        }

        internal static Rect Reserve(GUILayoutOption[] options) { return Place(Room(Top), 0, options, null, null); }

        public static Rect GetRect(float width, float height) { return Place(width, height, null, null, null); }
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) { return Place(width, height, options, null, null); }
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Vector2 size = style.CalcSize(content);
            return Place(size.x, size.y, options, style, content);
        }
        public static Rect GetLastRect() { return last; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Width, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Height, height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.MinWidth, minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.MaxWidth, maxWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.MinHeight, minHeight); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Expand, expand ? 1 : 0); }

        public static void BeginArea(Rect screenRect) { GUILayoutUtility.BeginClip(screenRect.position, screenRect.width); }
        /// <summary>
        /// The style is ignored; Unity draws the area's background with it.
        /// </summary>
        public static void BeginArea(Rect screenRect, GUIStyle style) { BeginArea(screenRect); }
        public static void EndArea() { GUILayoutUtility.End(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { GUILayoutUtility.Begin(true, options); }
        /// <summary>
        /// The style is ignored here; Unity uses it for the group's background and padding.
        /// </summary>
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.Begin(true, options); }
        public static void EndHorizontal() { GUILayoutUtility.End(); }
        public static void BeginVertical(params GUILayoutOption[] options) { GUILayoutUtility.Begin(false, options); }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.Begin(false, options); }
        public static void EndVertical() { GUILayoutUtility.End(); }

        /// <summary>The view takes the room left (or its options); its content is shifted by the scroll position.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            // No scrollbars exist and no input moves the view, so the position comes back as
            // given. Unity's view returns the position as changed by dragging or the mouse wheel.
            Rect view = GUILayoutUtility.Reserve(options);
            GUILayoutUtility.BeginClip(view.position - scrollPosition, view.width);
            return scrollPosition;
        }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return BeginScrollView(scrollPosition, options); }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) { return BeginScrollView(scrollPosition, options); }
        public static void EndScrollView() { GUILayoutUtility.End(); }

        public static void Space(float pixels) { GUILayoutUtility.Space(pixels); }
        /// <summary>
        /// Takes no room here; in Unity it grows to fill the space left in its group.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) { Label(text, GUI.skin.label, options); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.GetRect(new GUIContent(text), style, options); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIContent content = new GUIContent(text);
            return GUI.Button(GUILayoutUtility.GetRect(content, style, options), content, style);
        }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Toggle(value, text, GUI.skin.toggle, options); }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Clicked(GUILayoutUtility.GetRect(new GUIContent(text), style, options)) ? !value : value;
        }
        public static string TextField(string text, params GUILayoutOption[] options) { return TextField(text, -1, options); }
        /// <summary>
        /// maxLength is ignored and the text comes back unchanged. Unity's field edits the text
        /// from the keyboard and cuts it to maxLength.
        /// </summary>
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return Field(text, text, GUI.skin.textField, options); }
        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return Field(text, text, GUI.skin.textArea, options); }
        public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return PasswordField(password, maskChar, -1, options); }
        public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options)
        {
            return Field(password, new string(maskChar, (password ?? "").Length), GUI.skin.textField, options);
        }
        static string Field(string text, string shown, GUIStyle style, GUILayoutOption[] options)
        {
            GUI.Named(GUILayoutUtility.GetRect(new GUIContent(shown), style, options));
            return text;
        }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return GUI.HorizontalSlider(GUILayoutUtility.GetRect(GUIContent.none, GUI.skin.horizontalSlider, options), value, leftValue, rightValue);
        }

        /// <summary>A click inside a cell selects it.</summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            int columns = Math.Max(1, xCount), rows = Math.Max(1, (texts.Length + columns - 1) / columns);
            GUIStyle style = GUI.skin.button;
            Vector2 cell = style.CalcSize(new GUIContent(texts.Length > 0 ? texts[0] : ""));
            Rect r = GUILayoutUtility.GetRect(cell.x * columns, cell.y * rows, options);
            if (!GUI.Clicked(r)) return selected;
            Vector2 p = Event.current.mousePosition - r.position;
            int index = (int)(p.y * rows / r.height) * columns + (int)(p.x * columns / r.width);
            return index < texts.Length ? index : selected;
        }
    }
}
