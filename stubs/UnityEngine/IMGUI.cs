// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI (GUI, GUILayout) that draws
// nothing and records each control as a line of text (GUIRecorder).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What OnGUI drew, one line per control; Press makes the next Button with that label answer true.</summary>
    public static class GUIRecorder
    {
        private static readonly Stack<List<string>> s_Rows = new Stack<List<string>>();
        private static string s_Pending;

        /// <summary>e.g. "Window: Title", "Label: text", "Button: Force Turn", "Toggle: x = True"; a horizontal group joins its controls with " | ".</summary>
        public static List<string> Lines { get; } = new List<string>();

        /// <summary>True once the pending press was consumed.</summary>
        public static bool Pressed { get; private set; }

        /// <summary>The text of the label drawn last, which names the buttons drawn after it.</summary>
        internal static string LastLabel { get; set; }

        /// <summary>The next GUILayout.Button (or Toggle) with exactly this text answers as clicked, once.</summary>
        public static void Press(string label) => (s_Pending, Pressed) = (label, false);

        public static void Clear()
        {
            Lines.Clear();
            s_Rows.Clear();
            (s_Pending, Pressed, LastLabel) = (null, false, null);
        }

        internal static void Record(string line) => (s_Rows.Count > 0 ? s_Rows.Peek() : Lines).Add(line);

        /// <summary>True if this control is the one pressed (the press is consumed).
        /// "Row/Button" presses the button of that text in the horizontal group that has a label "Row"
        /// (or, for a group without a label, a button "Row" drawn before it), or the button of that text
        /// drawn after the label "Row" with no other label between them.</summary>
        internal static bool Consume(string label)
        {
            bool pressed = s_Pending != null && (s_Pending == label || s_Pending == LastLabel + "/" + label || IsInRow(label));
            (s_Pending, Pressed) = pressed ? (null, true) : (s_Pending, Pressed);
            return pressed;
        }

        private static bool IsInRow(string label)
        {
            int slash = s_Pending.LastIndexOf('/');
            return slash > 0 && s_Pending.Substring(slash + 1) == label && s_Rows.Count > 0
                && (s_Rows.Peek().Contains("Label: " + s_Pending.Substring(0, slash))
                    || s_Rows.Peek().Contains("Button: " + s_Pending.Substring(0, slash)));
        }

        internal static void BeginRow() => s_Rows.Push(new List<string>());

        internal static void EndRow()
        {
            List<string> row = s_Rows.Count > 0 ? s_Rows.Pop() : new List<string>();
            if (row.Count > 0)
            {
                Record(string.Join(" | ", row));
            }
        }

        internal static void BeginPass() => s_Rows.Clear();

        internal static void EndPass()
        {
            while (s_Rows.Count > 0)
            {
                EndRow();
            }
        }
    }

    public sealed class GUIStyle;

    public sealed class GUISkin
    {
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public sealed class GUILayoutOption;

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; set; } = new GUISkin();

        /// <summary>Records "Window: title" and calls the window's function at once.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            GUIRecorder.Record("Window: " + text);
            func?.Invoke(id);
            return clientRect;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => GUIRecorder.Record("Label: " + (GUIRecorder.LastLabel = text));
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(text);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Toggle(value, text);

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            bool pressed = GUIRecorder.Consume(text);
            GUIRecorder.Record("Button: " + text + (pressed ? " (pressed)" : string.Empty));
            return pressed;
        }

        /// <summary>Recorded as "Toggle: text = value"; GUIRecorder.Press(text) flips it once.</summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            bool pressed = GUIRecorder.Consume(text);
            GUIRecorder.Record($"Toggle: {text} = {value ^ pressed}" + (pressed ? " (pressed)" : string.Empty));
            return value ^ pressed;
        }

        public static void Space(float pixels)
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUIRecorder.BeginRow();
        public static void EndHorizontal() => GUIRecorder.EndRow();

        public class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options) => BeginHorizontal(options);
            public void Dispose() => EndHorizontal();
        }
    }
}
