/*
 * Holds two strings that ButtonColorIfDrawer resolves on the property: a bool condition and the
 * Color used while it is true.
 */
using System;
namespace BriraDor.Unity.Elements.Editor.CustomAttributes
{
    public class ButtonColorIfAttribute : Attribute
    {

        public string SelectedColor;
        public string Condition;
        public ButtonColorIfAttribute(string condition, string color)
        {

            Condition = condition;
            SelectedColor = color;

        }


    }
}
