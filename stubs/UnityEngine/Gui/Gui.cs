// Stand-in for Unity's IMGUI (GUI, GUILayout, GUILayoutUtility, GUIUtility): controls print as text lines (StandIn.Controls).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class GUI
    {
        static GUISkin s_Skin;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = "";
        public static GUISkin skin { get => s_Skin ??= GUISkin.CreateDefault(); set => s_Skin = value; }

        /// <summary>
        /// Label and Box ignore the rect and the style and only print their text, whereas Unity
        /// draws them in that rect with that style.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle style = null) => Controls.Label(text);
        public static void Label(Rect r, GUIContent content, GUIStyle style = null) => Controls.Label(Controls.Text(content));
        /// <summary>
        /// The image is printed only as text taken from the content; Unity draws the texture.
        /// </summary>
        public static void Label(Rect r, Texture image) => Controls.Label(Controls.Text(new GUIContent(image)));
        public static bool Button(Rect r, string text, GUIStyle style = null) => Controls.Button(text, style ?? skin.button);
        public static bool Button(Rect r, GUIContent content, GUIStyle style = null) => Controls.Button(Controls.Name(content), style ?? skin.button);
        public static bool Button(Rect r, Texture image, GUIStyle style = null) => Controls.Button(image?.name, style ?? skin.button);
        public static void Box(Rect r, string text, GUIStyle style = null) => Controls.Label(text);
        public static void Box(Rect r, GUIContent content, GUIStyle style = null) => Controls.Label(content?.text);
        /// <summary>
        /// Box with an image and DrawTexture draw nothing in this stub; Unity draws the texture in
        /// the rect.
        /// </summary>
        public static void Box(Rect r, Texture image) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill, bool alphaBlend = true, float imageAspect = 0) { }
        public static bool Toggle(Rect r, bool value, string text) => Controls.Toggle(text, value);
        public static string TextField(Rect r, string text) => Controls.TextField(null, text);
        /// <summary>
        /// BeginGroup and EndGroup do nothing here; Unity clips controls to the group and makes
        /// their rects relative to its corner.
        /// </summary>
        public static void BeginGroup(Rect r, GUIStyle style = null) { }
        public static void EndGroup() { }

        public abstract class Scope : IDisposable
        {
            bool m_Disposed;
            protected abstract void CloseScope();
            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                CloseScope();
            }
        }

        public class GroupScope : Scope
        {
            public GroupScope(Rect position, GUIStyle style = null) { BeginGroup(position, style); }
            protected override void CloseScope() => EndGroup();
        }
    }

    public sealed class GUILayoutOption
    {
        public readonly string kind;
        public readonly object value;
        internal GUILayoutOption(string kind, object value) { this.kind = kind; this.value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) => new GUILayoutOption("Width", w);
        public static GUILayoutOption Height(float h) => new GUILayoutOption("Height", h);
        public static GUILayoutOption MaxWidth(float w) => new GUILayoutOption("MaxWidth", w);
        public static GUILayoutOption ExpandHeight(bool e) => new GUILayoutOption("ExpandHeight", e);

        public static void Label(string text, params GUILayoutOption[] options) => Controls.Label(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Controls.Label(text);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Controls.Label(Controls.Text(content));
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Controls.Label(Controls.Text(content));
        public static void Label(Texture image, params GUILayoutOption[] options) => Controls.Label(Controls.Text(new GUIContent(image)));
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) => Controls.Label(Controls.Text(new GUIContent(image)));
        public static bool Button(string text, params GUILayoutOption[] options) => Controls.Button(text, GUI.skin.button);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Controls.Button(text, style);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Controls.Button(Controls.Name(content), GUI.skin.button);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Controls.Button(Controls.Name(content), style);
        public static bool Button(Texture image, params GUILayoutOption[] options) => Controls.Button(image?.name, GUI.skin.button);
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) => Controls.Button(image?.name, style);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Controls.Toggle(text, value);
        public static string TextField(string text, params GUILayoutOption[] options) => Controls.TextField(null, text);
        /// <summary>
        /// maskChar is ignored here; Unity shows each typed character as maskChar.
        /// </summary>
        public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) => Controls.TextField(null, password, true);
        public static void Box(string text, params GUILayoutOption[] options) => Controls.Label(text);

        /// <summary>
        /// Spaces, horizontal and vertical groups and areas do nothing here, so no control gets a
        /// layout position as it would in Unity.
        /// </summary>
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        /// <summary>
        /// The scroll position is returned unchanged, whereas Unity returns the position after the
        /// user has scrolled.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }

    /// <summary>Plausible rects only: one 20-pixel row per control drawn so far.</summary>
    public static class GUILayoutUtility
    {
        const float Row = 20, RowWidth = 400;
        static float Y => HostIO.ControlIndex * Row;
        public static Rect GetLastRect() => new Rect(0, Math.Max(0, Y - Row), RowWidth, Row);
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0, Y, Math.Max(width, RowWidth), height);
        public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options) => GetRect(width, height);
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GetRect(0, style?.lineHeight ?? Row);
        public static Rect GetRect(float minWidth, float maxWidth, float minHeight, float maxHeight, params GUILayoutOption[] options) => GetRect(maxWidth, minHeight);
        public static Rect GetRect(float minWidth, float maxWidth, float minHeight, float maxHeight, GUIStyle style, params GUILayoutOption[] options) => GetRect(maxWidth, minHeight);
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }

        /// <summary>Leaves the current OnGUI at once, as Unity does (the host catches ExitGUIException).</summary>
        public static void ExitGUI() => throw new ExitGUIException();
        /// <summary>
        /// The rect comes back unchanged; Unity adds the offset of the enclosing groups and windows
        /// to give screen coordinates.
        /// </summary>
        public static Rect GUIToScreenRect(Rect r) => r;
    }
}
