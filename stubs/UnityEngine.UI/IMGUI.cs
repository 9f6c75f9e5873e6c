// Stand-in for the Unity engine's immediate-mode GUI: nothing is drawn; each frame's captions are recorded for the host.
using System.Collections.Generic;

namespace UnityEngine
{
    // Not part of Unity's API: what the OnGUI passes of the last frame showed, and the host's clicks on IMGUI buttons.
    public static class GUIHost
    {
        static readonly List<string> shown = new List<string>();
        static readonly List<string> clicks = new List<string>();

        static GUIHost()
        {
            Engine.BeforeFrame += shown.Clear;
            Engine.AfterFrame += clicks.Clear;
        }

        public static IReadOnlyList<string> Shown => shown;

        // The next Button drawn this frame with this caption (or this first line of it) returns true, once.
        public static void Click(string caption) => clicks.Add(caption);

        internal static void Show(string text) => shown.Add(text);

        internal static bool Button(string caption)
        {
            Show(caption);
            int i = clicks.FindIndex(c => c == caption || c == caption.Split('\n')[0]);
            if (i < 0) return false;
            clicks.RemoveAt(i);
            return true;
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; fontStyle = other.fontStyle; fontSize = other.fontSize; }

        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) => GUIHost.Show(text);
    }

    public static class GUILayout
    {
        public static void Label(string text) => GUIHost.Show(text);
        public static bool Button(string text) => GUIHost.Button(text);
        public static string TextField(string text) { GUIHost.Show(text); return text; }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
        public static void EndScrollView() { }
    }
}
