// Stands in for the Unity engine: Event, Input and Screen (no device: they report what a caller sets, nothing by default).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, Ignore = 11, Used }
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Y = 121, Z = 122, KeypadEnter = 271, RightArrow = 275, LeftArrow = 276 }
    public enum TouchPhase { Began, Moved, Ended = 3, Canceled }
    public enum FullScreenMode { Windowed = 3 }

    public class Event
    {
        static Event now;
        public EventType type;
        public int button;
        public char character;
        public KeyCode keyCode;
        /// <summary>In GUI coordinates; GUI groups shift it while they are open, as in Unity.</summary>
        public Vector2 mousePosition, delta;
        public EventModifiers modifiers;
        public bool shift { get { return Has(EventModifiers.Shift); } set { Set(EventModifiers.Shift, value); } }
        public bool control { get { return Has(EventModifiers.Control); } set { Set(EventModifiers.Control, value); } }
        public bool alt { get { return Has(EventModifiers.Alt); } set { Set(EventModifiers.Alt, value); } }
        public bool command { get { return Has(EventModifiers.Command); } set { Set(EventModifiers.Command, value); } }
        bool Has(EventModifiers m) { return (modifiers & m) != 0; }
        void Set(EventModifiers m, bool on) { modifiers = on ? modifiers | m : modifiers & ~m; }
        /// <summary>Setting it between OnGUI calls (no group open) starts a fresh layout.</summary>
        public static Event current { get { return now; } set { now = value; GUILayoutUtility.Restart(value); } }
        public void Use() { type = EventType.Used; }
    }

    public struct Touch
    {
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Reads no device: no pointer, touch or key unless a caller sets them.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        /// <summary>Keys pressed this frame; buttons held, pressed and released this frame (0 left, 1 right, 2 middle).</summary>
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static readonly HashSet<int> buttonsHeld = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return buttonsHeld.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return buttonsUp.Contains(button); }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1600;
        public static int height { get; private set; } = 900;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode; }
    }
}
