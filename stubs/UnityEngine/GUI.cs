// Stand-in for the Unity engine (a host, not rebuilt): immediate-mode GUI. Nothing is drawn: each
// control returns the value it was handed and a button returns false, except where the run queued the
// user's input for the control's label (Host.Queue): a press for a button or toggle, a value for a
// field. A text field's label is its control name, else the label drawn before it, else its text.
// Layout controls stack 20 pixels high from the top of the pass or area.
using System;
using System.Globalization;

namespace UnityEngine
{
    public class ExitGUIException : Exception { }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        KeyUp = 5,
        Repaint = 7,
    }

    public enum TextAnchor
    {
        UpperLeft,
    }

    /// <summary>The GUI event being handled; a repaint unless the run set another.</summary>
    public class Event
    {
        public static Event current { get; set; } = new Event();

        public EventType type = EventType.Repaint;
        public int button;
        public int clickCount;
        public Vector2 mousePosition;
        public Vector2 delta;
        public KeyCode keyCode;

        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp;
    }

    public class GUIContent
    {
        public string text;
        public string tooltip = "";

        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float m_Width;
        internal GUILayoutOption(float width) { m_Width = width; }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        /// <summary>
        /// Only alignment and fontSize are copied, and normal gets a fresh state whose textColor is
        /// all zeros. Unity's copy constructor takes every setting of the other style.
        /// </summary>
        public GUIStyle(GUIStyle other) { alignment = other.alignment; fontSize = other.fontSize; }

        /// <summary>
        /// Width is 8 plus 7 pixels per character, and height is the 20-pixel line, so "abc"
        /// measures 29 by 20. Unity measures the text with the style's font, padding and border.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) => new Vector2(8 + 7 * (content.text ?? "").Length, GUI.LineHeight);
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
    }

    public static class GUIUtility
    {
        public static void ExitGUI() => throw new ExitGUIException();
    }

    public static class GUI
    {
        internal const float LineHeight = 20f;
        private static float s_CursorY;
        private static string s_NextControlName;
        private static string s_FocusedControl = "";
        internal static string s_LastLabel;
        internal static Rect s_LastRect;

        public delegate void WindowFunction(int id);

        public static bool changed { get; set; }
        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        internal static void BeginPass()
        {
            s_CursorY = 0;
            s_NextControlName = null;
            s_LastLabel = null;
            s_LastRect = new Rect();
            changed = false;
            enabled = true;
            color = Color.white;
        }

        internal static Rect NextRect(GUILayoutOption[] options = null)
        {
            // Every layout control is 200 wide unless an option is narrower: MaxWidth(80) gives 80
            // and MaxWidth(300) keeps 200. Unity's layout fits controls to their content and the
            // space available.
            float width = 200;
            if (options != null)
                foreach (var o in options)
                    if (o != null && o.m_Width < width) width = o.m_Width;
            s_LastRect = new Rect(0, s_CursorY, width, LineHeight);
            s_CursorY += LineHeight;
            return s_LastRect;
        }

        internal static void ResetCursor() => s_CursorY = 0;
        internal static void Space(float pixels) => s_CursorY += pixels;

        /// <summary>Takes a queued value for a label if it converts to T.</summary>
        internal static bool TryTakeValue<T>(string label, ref T value)
        {
            object taken = value;
            if (!TryTakeValue(label, typeof(T), ref taken))
                return false;
            value = (T)taken;
            return true;
        }

        /// <summary>Takes a queued value for a label if it converts to the type.</summary>
        internal static bool TryTakeValue(string label, Type type, ref object value)
        {
            if (!Host.TryTake(label, v => TryConvert(v, type, out _), out object taken))
                return false;
            TryConvert(taken, type, out value);
            return true;
        }

        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null) return false;
            if (type.IsInstanceOfType(value)) { result = value; return true; }
            try
            {
                if (value is string s && type != typeof(string))
                    result = Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
                else if (value is IConvertible && (type.IsPrimitive || type == typeof(string)))
                    result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return result != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string TakeNextControlName()
        {
            string name = s_NextControlName;
            s_NextControlName = null;
            return name;
        }

        internal static bool Press(string label)
        {
            TakeNextControlName();
            return Host.TryTake(label, v => v == null, out _);
        }

        internal static string Text(string text)
        {
            string controlName = TakeNextControlName();
            foreach (var label in new[] { controlName, s_LastLabel, text })
                if (TryTakeValue(label, ref text))
                    return text;
            return text;
        }

        internal static bool Toggle(bool value, string label)
        {
            TakeNextControlName();
            s_LastLabel = label;
            if (Host.TryTake(label, v => v == null || v is bool, out object taken))
                return taken == null ? !value : (bool)taken;
            return value;
        }

        public static bool Button(Rect position, string text) { s_LastRect = position; return Press(text); }
        public static string TextField(Rect position, string text) { s_LastRect = position; return Text(text); }
        public static void Label(Rect position, string text, GUIStyle style) { s_LastRect = position; s_LastLabel = text; }

        public static void SetNextControlName(string name) => s_NextControlName = name;
        public static void FocusControl(string name) => s_FocusedControl = name ?? "";
        public static string GetNameOfFocusedControl() => s_FocusedControl;

        /// <summary>
        /// Groups and DragWindow do nothing here. In Unity, groups clip and offset the controls
        /// inside them, and DragWindow lets the user move the window.
        /// </summary>
        public static void BeginGroup(Rect position) { }
        public static void BeginGroup(Rect position, GUIStyle style) { }
        public static void EndGroup() { }
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        public class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options) { }
            public void Dispose() { }
        }

        public class ScrollViewScope : IDisposable
        {
            public Vector2 scrollPosition { get; }
            public ScrollViewScope(Vector2 scrollPosition, params GUILayoutOption[] options) { this.scrollPosition = scrollPosition; }
            public void Dispose() { }
        }

        public static GUILayoutOption MaxWidth(float width) => new GUILayoutOption(width);
        /// <summary>
        /// The width argument is ignored and the option holds float.MaxValue, so it never narrows a
        /// control. Unity uses the width as the control's minimum.
        /// </summary>
        public static GUILayoutOption MinWidth(float width) => new GUILayoutOption(float.MaxValue);

        public static bool Button(string text, params GUILayoutOption[] options) { GUI.NextRect(options); return GUI.Press(text); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Button(content.text, options);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { GUI.NextRect(options); return GUI.Toggle(value, text); }
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) => Toggle(value, content.text, options);

        public static string TextField(string text, params GUILayoutOption[] options) { GUI.NextRect(options); return GUI.Text(text); }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.NextRect(options); GUI.s_LastLabel = text; }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(text, options);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Label(content.text, options);

        public static void Space(float pixels) => GUI.Space(pixels);

        /// <summary>
        /// Horizontal groups do nothing, so their controls still stack 20 pixels apart, unlike
        /// Unity, which places them side by side.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        /// <summary>
        /// Only the cursor resets; controls are not offset into screenRect as they are in Unity's
        /// areas.
        /// </summary>
        public static void BeginArea(Rect screenRect, GUIStyle style) => GUI.ResetCursor();
        public static void EndArea() { }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.NextRect(options);
        public static Rect GetLastRect() => GUI.s_LastRect;
    }
}
