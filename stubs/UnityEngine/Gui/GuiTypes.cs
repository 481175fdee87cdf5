// Stand-in for Unity's IMGUI data types: GUIStyle, GUIStyleState, GUISkin, GUIContent, Event, KeyCode and the style enums.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public RectOffset margin = new RectOffset(), padding = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public float fixedWidth, fixedHeight;
        public bool stretchHeight;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null)
                return;
            foreach (var f in typeof(GUIStyle).GetFields())
                f.SetValue(this, f.GetValue(other));
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            margin = Copy(other.margin); padding = Copy(other.padding);
        }

        static GUIStyleState Copy(GUIStyleState s) => s == null ? new GUIStyleState() : new GUIStyleState { background = s.background, textColor = s.textColor };
        static RectOffset Copy(RectOffset r) => r == null ? new RectOffset() : new RectOffset(r.left, r.right, r.top, r.bottom);

        public static GUIStyle none => new GUIStyle { name = "none" };
        /// <summary>A style by name; Unity's built-in editor styles are not in the stand-in's skin, so an unknown name gives a plain style of that name.</summary>
        public static implicit operator GUIStyle(string str) => GUI.skin.FindStyle(str) ?? new GUIStyle { name = str };
        /// <summary>
        /// lineHeight is derived here from fontSize alone, e.g. fontSize 10 gives 13 and fontSize 0
        /// gives 16, whereas Unity measures it from the font.
        /// </summary>
        public float lineHeight => fontSize > 0 ? fontSize * 1.3f : 16;

        /// <summary>Drawing is not shown in the text frame.</summary>
        public void Draw(Rect position, GUIContent content, int controlID) { }
        /// <summary>
        /// Both Draw overloads draw nothing in this stub; Unity renders the style's background and
        /// content in the given rect.
        /// </summary>
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public override string ToString() => $"GUIStyle '{name}'";
    }

    /// <summary>
    /// The default skin's styles carry only their names and field defaults here; Unity's built-in
    /// skin gives them fonts, background textures and spacing.
    /// </summary>
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle textArea = new GUIStyle { name = "textarea" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };
        public GUIStyle window = new GUIStyle { name = "window" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        internal static GUISkin CreateDefault()
        {
            var skin = CreateInstance<GUISkin>();
            skin.name = "DefaultSkin";
            skin.hideFlags = HideFlags.HideAndDontSave;
            return skin;
        }

        GUIStyle[] All => new[] { box, label, textField, textArea, button, toggle, window }
            .Concat(customStyles ?? new GUIStyle[0]).Where(s => s != null).ToArray();

        public GUIStyle FindStyle(string styleName) => All.FirstOrDefault(s => string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase));
    }

    [Serializable]
    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, string tooltip) : this(text) { this.tooltip = tooltip ?? ""; }
        public GUIContent(string text, Texture image) : this(text) { this.image = image; }
        public GUIContent(string text, Texture image, string tooltip) : this(text, image) { this.tooltip = tooltip ?? ""; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(Texture image, string tooltip) : this(image) { this.tooltip = tooltip ?? ""; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
        public static GUIContent none => new GUIContent("");
        public override string ToString() => text;
    }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14,
        ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, LeftCommand = 310, RightCommand = 309,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    /// <summary>Event.current is never null: a Repaint event unless the host set another (e.g. KeyDown for one frame).</summary>
    public class Event
    {
        static Event s_Current;
        public static Event current { get => s_Current ??= new Event(); set => s_Current = value; }

        public Event() { }
        public Event(Event other)
        {
            type = other.type; keyCode = other.keyCode; character = other.character; mousePosition = other.mousePosition; button = other.button;
        }

        public EventType type { get; set; } = EventType.Repaint;
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }
        public void Use() => type = EventType.Used;
    }
}
