using System;

namespace BriraDor.Unity.Elements.Editor.CustomAttributes
{
    /// <summary>
    /// Indicates that a string field should be drawn as a password field in the editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class PasswordAttribute : Attribute
    {
        public string Password;
        /// <summary>
        /// The drawer applies only to string members, because PasswordDrawer is typed to string.
        /// </summary>
        public PasswordAttribute(string value)
        {
            Password = value;
        }
    }
}
