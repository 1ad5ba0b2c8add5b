// Stands in for the Unity engine: immediate-mode GUI that draws nothing; controls return their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUISettings
    {
        public Color cursorColor = Color.white, selectionColor = new Color(0.5f, 0.5f, 1f, 0.5f);
    }

    public class GUISkin : Object
    {
        public Font font;
        public GUISettings settings = new GUISettings();
        public GUIStyle box = new GUIStyle(), button = new GUIStyle(), label = new GUIStyle(), textField = new GUIStyle(), textArea = new GUIStyle(),
            toggle = new GUIStyle(), window = new GUIStyle(), horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle(),
            horizontalScrollbar = new GUIStyle(), horizontalScrollbarThumb = new GUIStyle(), horizontalScrollbarLeftButton = new GUIStyle(),
            horizontalScrollbarRightButton = new GUIStyle(), verticalScrollbar = new GUIStyle(), verticalScrollbarThumb = new GUIStyle(),
            verticalScrollbarUpButton = new GUIStyle(), verticalScrollbarDownButton = new GUIStyle();
    }

    public class TextEditor
    {
        public string text = "";
        public int cursorIndex, selectIndex;
    }

    public static class GUIUtility
    {
        static readonly Dictionary<int, object> states = new Dictionary<int, object>();
        /// <summary>Offsets of the open groups (BeginGroup, areas, windows, scroll views).</summary>
        internal static readonly List<Vector2> clips = new List<Vector2>();
        public static int hotControl, keyboardControl;
        public static string systemCopyBuffer = "";

        public static Vector2 GUIToScreenPoint(Vector2 guiPoint)
        {
            foreach (Vector2 offset in clips) guiPoint += offset;
            return GUI.matrix.MultiplyPoint3x4(guiPoint);
        }

        public static object GetStateObject(Type t, int controlID)
        {
            object state;
            if (!states.TryGetValue(controlID, out state) || state.GetType() != t) states[controlID] = state = Activator.CreateInstance(t);
            return state;
        }

        // Opening a group moves the current event's mouse position into the group, as Unity does.
        internal static void PushClip(Vector2 offset)
        {
            clips.Add(offset);
            if (Event.current != null) Event.current.mousePosition -= offset;
        }

        internal static void PopClip()
        {
            if (clips.Count == 0) return;
            Vector2 offset = clips[clips.Count - 1];
            clips.RemoveAt(clips.Count - 1);
            if (Event.current != null) Event.current.mousePosition += offset;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        static GUISkin currentSkin;
        static string nextName, focusedName = "";
        public static Color color = Color.white;
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin { get { return currentSkin ?? (currentSkin = new GUISkin()); } set { currentSkin = value; } }

        /// <summary>The control takes the name given by SetNextControlName, and the focus when pressed.</summary>
        internal static void Named(Rect position)
        {
            string name = nextName;
            nextName = null;
            Event e = Event.current;
            if (name != null && e != null && e.type == EventType.MouseDown && position.Contains(e.mousePosition)) focusedName = name;
        }

        /// <summary>True on a mouse-up inside the rect of an enabled control.</summary>
        internal static bool Clicked(Rect position)
        {
            Named(position);
            Event e = Event.current;
            // Any mouse-up inside counts, with no matching press needed. Unity's button fires only
            // when the press also started on it.
            return enabled && e != null && e.type == EventType.MouseUp && position.Contains(e.mousePosition);
        }

        public static void SetNextControlName(string name) { nextName = name; }
        public static void FocusControl(string name) { focusedName = name ?? ""; }
        public static string GetNameOfFocusedControl() { return focusedName; }

        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Clicked(position); }
        /// <summary>
        /// Returns the text as given, since no key events reach it; Unity's field edits the text
        /// from keyboard input.
        /// </summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { Named(position); return text; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { Named(position); return value; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }

        public static void BeginGroup(Rect position) { GUIUtility.PushClip(position.position); }
        public static void EndGroup() { GUIUtility.PopClip(); }

        /// <summary>Calls the window's function at once, inside the window's rect; the rect comes back unchanged.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return Window(id, clientRect, func, text, skin.window); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            GUILayout.BeginArea(clientRect, style);
            try { func(id); }
            finally { GUILayout.EndArea(); }
            return clientRect;
        }
        /// <summary>
        /// Does nothing, so a window never moves. In Unity, dragging inside this rect moves the
        /// window and Window returns the new rect.
        /// </summary>
        public static void DragWindow(Rect position) { }
        public static void BringWindowToFront(int windowID) { }
    }
}
