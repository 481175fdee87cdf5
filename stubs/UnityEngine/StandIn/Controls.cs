// Stand-in part, not in Unity: the IMGUI controls as text lines with input from the host's queue (shared by GUI, GUILayout and the editor stand-ins).
namespace UnityEngine.StandIn
{
    public static class Controls
    {
        static string Disabled => GUI.enabled ? "" : " (disabled)";

        /// <summary>The text of a content: its text, else "&lt;image name&gt;", else empty.</summary>
        public static string Text(GUIContent content)
        {
            if (content == null) return "";
            if (!string.IsNullOrEmpty(content.text)) return content.text;
            return content.image != null && !string.IsNullOrEmpty(content.image.name) ? $"<{content.image.name}>" : "";
        }

        /// <summary>A control's name from its content: its text, else its image's name.</summary>
        public static string Name(GUIContent content) => string.IsNullOrEmpty(content?.text) ? content?.image?.name : content.text;

        public static void Label(string text)
        {
            if (!string.IsNullOrEmpty(text))
                HostIO.Line(text);
        }

        /// <summary>"[Text]": true once when the host queued a click on its name (and GUI.enabled).</summary>
        public static bool Button(string text, GUIStyle style)
        {
            var name = HostIO.ControlName(text, style);
            HostIO.Line($"[{name}]{Disabled}");
            if (!GUI.enabled || !HostIO.TakeClick(name))
                return false;
            GUI.changed = true;
            return true;
        }

        /// <summary>"[x] Label" / "[ ] Label": flips once for a queued toggle.</summary>
        public static bool Toggle(string label, bool value, GUIStyle style = null)
        {
            var name = HostIO.ControlName(label, style);
            if (GUI.enabled && HostIO.TakeToggle(name))
            {
                value = !value;
                GUI.changed = true;
            }
            HostIO.Line($"[{(value ? "x" : " ")}] {name}{Disabled}");
            return value;
        }

        /// <summary>"Label: value": takes the text typed into this field, once; a null value comes back empty.</summary>
        public static string TextField(string label, string value, bool password = false, GUIStyle style = null)
        {
            value ??= "";
            var name = HostIO.ControlName(label, style);
            if (GUI.enabled && HostIO.TakeText(name, out var typed))
            {
                value = typed ?? "";
                GUI.changed = true;
            }
            var shown = password ? new string('*', value.Length) : value;
            HostIO.Line($"{name}: {shown}{Disabled}");
            return value;
        }
    }
}
