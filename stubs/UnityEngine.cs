// Stand-in for UnityEngine (engine and renderer): the IMGUI and Input members the mod uses, drawn as text.
// Each control prints one line in the repaint pass: a window "== title ==", a label its text, a button "[text]",
// a toggle "[x] text" or "[ ] text", a text field "<text>". A queued click, typing or key is taken by the next
// frame: the button or toggle with exactly that text is clicked, the first text field returns the typing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public bool Contains(Vector2 point) =>
            point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum KeyCode { None, F8 }
    public enum EventType { MouseDown, MouseUp, Repaint }

    public static class Screen
    {
        /// <summary>
        /// These sizes are fixed at 1920 by 1080 in this stub, whereas Unity reports the current
        /// screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        static KeyCode _queued, _down;

        public static void QueueKey(KeyCode key) => _queued = key;

        internal static void BeginFrame()
        {
            _down = _queued;
            _queued = KeyCode.None;
        }

        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == _down;
    }

    public class Event
    {
        public static Event current { get; } = new Event();

        public EventType type;
        public Vector2 mousePosition;

        /// <summary>
        /// Use does nothing here; in Unity it changes the event's type to Used, so later controls
        /// ignore it.
        /// </summary>
        public void Use() { }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), textField = new GUIStyle(), toggle = new GUIStyle();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public class WindowFunction
        {
            readonly Action<int> _action;

            WindowFunction(Action<int> action) { _action = action; }

            public static implicit operator WindowFunction(Action<int> action) => new WindowFunction(action);

            public void Invoke(int id) => _action(id);
        }

        static string _queuedClick, _queuedTyping, _click, _typing;

        public static GUISkin skin { get; } = new GUISkin();
        public static Color color = Color.white;

        public static void QueueClick(string text) => _queuedClick = text;
        public static void QueueTyping(string text) => _queuedTyping = text;

        /// <summary>The input pass takes the queued click and typing and draws nothing; the repaint pass draws.</summary>
        internal static void BeginPass(EventType type)
        {
            Event.current.type = type;
            if (type == EventType.Repaint) return;
            (_click, _typing, _queuedClick, _queuedTyping) = (_queuedClick, _queuedTyping, null, null);
        }

        internal static void Draw(string line)
        {
            if (Event.current.type == EventType.Repaint) Console.WriteLine(line);
        }

        internal static bool TakeClick(string text)
        {
            if (Event.current.type == EventType.Repaint || text != _click) return false;
            _click = null;
            return true;
        }

        internal static string TakeTyping(string text)
        {
            if (Event.current.type == EventType.Repaint || _typing == null) return text;
            (text, _typing) = (_typing, null);
            return text;
        }

        /// <summary>
        /// The rect comes back unchanged in this stub, while Unity's GUI.Window returns the rect as
        /// the user has dragged it.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Draw($"== {text} ==");
            func.Invoke(id);
            return clientRect;
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Draw($"[{text}]");
            return TakeClick(text);
        }

        /// <summary>
        /// Both overloads are empty here, so windows never move; in Unity they let the user drag
        /// the window.
        /// </summary>
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
    }

    public static class GUILayout
    {
        /// <summary>
        /// The size is ignored here; Unity's options carry it into the layout.
        /// </summary>
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// The scroll position is returned as given, unlike Unity, which returns it as changed by
        /// the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Draw(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Draw(text);

        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, null, options);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Draw($"[{text}]");
            return GUI.TakeClick(text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            text = GUI.TakeTyping(text);
            GUI.Draw($"<{text}>");
            return text;
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GUI.Draw($"[{(value ? "x" : " ")}] {text}");
            return GUI.TakeClick(text) ? !value : value;
        }
    }
}
