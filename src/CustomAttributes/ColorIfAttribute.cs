/*
 * Holds one string that ColorIfDrawer resolves to an int that picks the field's tint.
 */
using System;
namespace BriraDor.Unity.Elements.Editor.CustomAttributes
{
    public class ColorIfAttribute : Attribute
    {
        public string Condition;
        public ColorIfAttribute(string condition)
        {
            Condition = condition;
        }


    }
}
