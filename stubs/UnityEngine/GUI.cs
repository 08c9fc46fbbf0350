// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUILayoutOption, GUIStyle, GUIStyleState,
// Event): the state the code sets (colour, depth, enabled, styles) is kept and controls return what they were
// given; nothing is drawn and no GUI events occur.
namespace UnityEngine
{
    public static partial class GUI
    {
        public static Color color = Color.white;
        public static int depth;
        public static bool enabled = true;

        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public static partial class GUILayout
    {
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>No scrolling happens, so the position comes back as given.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        /// <summary>No typing happens, so the text comes back as given.</summary>
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        readonly GUIStyleState m_normal = new GUIStyleState();
        public bool wordWrap;
        public bool richText = true;
        public GUIStyleState normal { get { return m_normal; } }
    }

    /// <summary>A GUI event. None occur here.</summary>
    public sealed class Event { }
}
