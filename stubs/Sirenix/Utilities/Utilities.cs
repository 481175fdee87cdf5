// Stand-in for Odin Inspector's general utilities (Sirenix.Utilities): GUILayoutOptions and Rect extensions.
using UnityEngine;

namespace Sirenix.Utilities
{
    public static class GUILayoutOptions
    {
        public static GUILayoutOption Width(float width) => GUILayout.Width(width);
        public static GUILayoutOption ExpandHeight(bool expand = true) => GUILayout.ExpandHeight(expand);
    }

    public static class RectExtensions
    {
        /// <summary>A rect of the given height centred vertically in this one.</summary>
        public static Rect AlignCenterY(this Rect rect, float height) => new Rect(rect.x, rect.y + (rect.height - height) * 0.5f, rect.width, height);
    }
}
