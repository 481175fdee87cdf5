using System;
using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Settings
{
    /// <summary>Authoring preferences: the screen sizes the step preview imitates.</summary>
    public class AuthoringSettings : ScriptableObject
    {
        /// <summary>A named screen size.</summary>
        [Serializable]
        public class PreviewSize
        {
            public string name;
            public int width;
            public int height;

            /// <summary>Width over height; 1 for a size without a height.</summary>
            public float Ratio => height > 0 && width > 0 ? (float)width / height : 1f;

            public override string ToString() => $"{name} ({width}x{height})";
        }

        public PreviewSize phonePreview = new PreviewSize { name = "Phone", width = 390, height = 844 };
        public PreviewSize desktopPreview = new PreviewSize { name = "Desktop", width = 1920, height = 1080 };

        public float PhoneRatio() => phonePreview.Ratio;
        public float DesktopRatio() => desktopPreview.Ratio;
    }
}
