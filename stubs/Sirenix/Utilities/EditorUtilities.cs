// Stand-in for Odin Inspector's editor utilities (Sirenix.Utilities.Editor): GUIHelper, SirenixEditorGUI, SirenixGUIStyles, UnityEditorEventUtility.
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEngine.StandIn;

namespace Sirenix.Utilities.Editor
{
    /// <summary>
    /// Odin editor helpers drawn as layout rects or text lines: each GUIHelper Push saves the
    /// current GUI color, enabled flag or label width on its own stack, and the matching Pop
    /// restores it in last-in-first-out order. An unbalanced pop logs an error for color and
    /// enabled, but silently keeps the label width. Styles are built lazily once each.
    /// </summary>
    public static class GUIHelper
    {
        static readonly Stack<Color> Colors = new Stack<Color>();
        static readonly Stack<bool> Enabled = new Stack<bool>();
        static readonly Stack<float> LabelWidths = new Stack<float>();

        /// <summary>Set by RequestRepaint; the host may read and clear it.</summary>
        public static bool RepaintRequested { get; set; }

        /// <summary>The label width pushed last (layout only; the text output has no widths).</summary>
        public static float LabelWidth { get; private set; } = 150;

        public static void PushColor(Color color, bool blendAlpha = false)
        {
            Colors.Push(GUI.color);
            if (blendAlpha)
                color.a *= GUI.color.a;
            GUI.color = color;
        }

        public static void PopColor()
        {
            if (Colors.Count > 0)
                GUI.color = Colors.Pop();
            else
                Debug.LogError("GUIHelper.PopColor without a PushColor");
        }

        public static void PushGUIEnabled(bool enabled)
        {
            Enabled.Push(GUI.enabled);
            GUI.enabled = enabled;
        }

        public static void PopGUIEnabled()
        {
            if (Enabled.Count > 0)
                GUI.enabled = Enabled.Pop();
            else
                Debug.LogError("GUIHelper.PopGUIEnabled without a PushGUIEnabled");
        }

        public static void PushLabelWidth(float width)
        {
            LabelWidths.Push(LabelWidth);
            LabelWidth = width;
        }

        public static void PopLabelWidth()
        {
            if (LabelWidths.Count > 0)
                LabelWidth = LabelWidths.Pop();
        }

        public static void RequestRepaint()
        {
            RepaintRequested = true;
        }
    }

    public static class SirenixEditorGUI
    {
        /// <summary>Borders inside the rect (drawn as rects; nothing shows in the text output).</summary>
        public static void DrawBorders(Rect rect, int left, int right, int top, int bottom, Color color)
        {
            EditorGUI.DrawRect(new Rect(rect.x, rect.y, left, rect.height), color);
            EditorGUI.DrawRect(new Rect(rect.x + rect.width - right, rect.y, right, rect.height), color);
            EditorGUI.DrawRect(new Rect(rect.x, rect.y, rect.width, top), color);
            EditorGUI.DrawRect(new Rect(rect.x, rect.y + rect.height - bottom, rect.width, bottom), color);
        }

        public static void DrawHorizontalLineSeperator(float x, float y, float width, float lineWidth = 1f)
        {
            EditorGUI.DrawRect(new Rect(x, y, width, lineWidth), SirenixGUIStyles.BorderColor);
        }

        /// <summary>A separator line in the layout: printed as a rule.</summary>
        public static void DrawThickHorizontalSeparator(float topPadding = 0, float bottomPadding = 0)
        {
            // The topPadding and bottomPadding arguments are ignored in this stub, whereas Odin's
            // method adds that space around the line.
            HostIO.Line("----------");
        }
    }

    public static class SirenixGUIStyles
    {
        static GUIStyle sectionHeader, sectionHeaderCentered, multiLineLabel, button;

        public static Color DarkEditorBackground => new Color(0.192f, 0.192f, 0.192f, 1f);
        public static Color BoxBackgroundColor => EditorGUIUtility.isProSkin ? new Color(0.22f, 0.22f, 0.22f, 1f) : new Color(0.87f, 0.87f, 0.87f, 1f);
        public static Color BorderColor => EditorGUIUtility.isProSkin ? new Color(0.11f, 0.11f, 0.11f, 0.8f) : new Color(0.38f, 0.38f, 0.38f, 0.6f);

        public static GUIStyle SectionHeader => sectionHeader ??= new GUIStyle { fontSize = 15 };
        public static GUIStyle SectionHeaderCentered => sectionHeaderCentered ??= new GUIStyle(SectionHeader) { alignment = TextAnchor.MiddleCenter };
        public static GUIStyle MultiLineLabel => multiLineLabel ??= new GUIStyle { wordWrap = true };
        public static GUIStyle Button => button ??= new GUIStyle();
    }

    public static class UnityEditorEventUtility
    {
        /// <summary>Runs the action once, after the current GUI pass (EditorApplication.delayCall).</summary>
        public static void DelayAction(Action action)
        {
            EditorApplication.delayCall += () => action();
        }
    }
}
