// Stand-in part, not in Unity: the bridge between the editor host (example/) and the Unity and
// Odin stand-ins. IMGUI controls print one line each into the frame being drawn and take their
// input from the queue that the host fills; dialogs and logs print straight to the host's output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.StandIn
{
    public enum InputKind { Type, Click, Choose, Toggle, Key }

    public class HostInput
    {
        public InputKind Kind;
        public string Label;
        public string Value;
        public override string ToString() => $"{Kind.ToString().ToLowerInvariant()} {Label} {Value}".TrimEnd();
    }

    public static class HostIO
    {
        static readonly object Gate = new object();

        /// <summary>Where prints go (the host's stdout; a test may swap it).</summary>
        public static TextWriter Out = Console.Out;

        /// <summary>Input queued by the host, matched by control label during the next frames.</summary>
        public static readonly List<HostInput> Inputs = new List<HostInput>();

        /// <summary>Answers for the next dialogs ("yes", "no", or a button's text); empty: first button.</summary>
        public static readonly Queue<string> DialogAnswers = new Queue<string>();

        /// <summary>The frame being drawn, or null outside a draw.</summary>
        public static StringBuilder Frame;

        /// <summary>Indentation of the lines of the frame (groups, foldouts, nested objects).</summary>
        public static int Indent;

        /// <summary>Counts the controls of the frame, to name unlabelled ones by position.</summary>
        public static int ControlIndex;

        public static void Print(string text)
        {
            lock (Gate)
            {
                Out.WriteLine(text);
                Out.Flush();
            }
        }

        /// <summary>A control's line: into the frame being drawn (indented, with a non-white GUI.color), else printed.</summary>
        public static void Line(string text)
        {
            ControlIndex++;
            var color = GUI.color;
            if (color != Color.white)
                text += $"   (color {ColorName(color)})";
            if (Frame == null)
            {
                Print(text);
                return;
            }
            Frame.Append(new string(' ', Math.Max(0, Indent) * 2)).AppendLine(text);
        }

        public static string ColorName(Color c)
        {
            if (c == Color.green) return "green";
            if (c == Color.red) return "red";
            if (c == Color.yellow) return "yellow";
            if (c == Color.grey) return "grey";
            if (c == Color.cyan) return "cyan";
            if (c == Color.blue) return "blue";
            if (c == Color.black) return "black";
            return $"{c.r:0.##},{c.g:0.##},{c.b:0.##},{c.a:0.##}";
        }

        public static void BeginFrame(string title)
        {
            Frame = new StringBuilder();
            Indent = 0;
            ControlIndex = 0;
            Frame.AppendLine($"=== {title} ===");
        }

        public static string EndFrame()
        {
            var text = Frame?.ToString() ?? string.Empty;
            Frame = null;
            return text;
        }

        /// <summary>A control's name: its label, else its style's background texture name, else its place in the frame.</summary>
        public static string ControlName(string label, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(label))
                return label;
            var texture = style?.normal?.background;
            if (texture != null && !string.IsNullOrEmpty(texture.name))
                return texture.name;
            return "#" + (ControlIndex + 1);
        }

        static HostInput Take(InputKind kind, string label)
        {
            lock (Gate)
            {
                var input = Inputs.Find(i => i.Kind == kind && string.Equals(i.Label, label, StringComparison.OrdinalIgnoreCase));
                if (input != null)
                    Inputs.Remove(input);
                return input;
            }
        }

        public static void Queue(InputKind kind, string label, string value = null)
        {
            lock (Gate)
                Inputs.Add(new HostInput { Kind = kind, Label = label, Value = value });
        }

        /// <summary>True once for a queued click on this label.</summary>
        public static bool TakeClick(string label) => label != null && Take(InputKind.Click, label) != null;

        /// <summary>True once for a queued toggle on this label.</summary>
        public static bool TakeToggle(string label) => label != null && Take(InputKind.Toggle, label) != null;

        /// <summary>The text typed into the field with this label, once.</summary>
        public static bool TakeText(string label, out string text)
        {
            var input = label == null ? null : Take(InputKind.Type, label);
            text = input?.Value;
            return input != null;
        }

        /// <summary>The option chosen in the popup with this label, once.</summary>
        public static bool TakeChoice(string label, out string option)
        {
            var input = label == null ? null : Take(InputKind.Choose, label);
            option = input?.Value;
            return input != null;
        }

        /// <summary>The next queued key press (its KeyCode name), once.</summary>
        public static bool TakeKey(out string key)
        {
            lock (Gate)
            {
                var input = Inputs.Find(i => i.Kind == InputKind.Key);
                if (input != null)
                    Inputs.Remove(input);
                key = input?.Label;
                return input != null;
            }
        }

        /// <summary>The answer for the next dialog, or null for its first button.</summary>
        public static string NextDialogAnswer()
        {
            lock (Gate)
                return DialogAnswers.Count > 0 ? DialogAnswers.Dequeue() : null;
        }
    }
}
