/*
 * Odin drawer for ColorIfAttribute that tints a property by an int resolved from the attribute's
 * condition string, then lets the next drawer draw it.
 */
using System;
using Sirenix.OdinInspector.Editor;
using Sirenix.OdinInspector.Editor.ValueResolvers;
using Sirenix.Utilities.Editor;
using UnityEngine;
using BriraDor.Unity.Elements.Editor.CustomAttributes;
using BriraDor.Unity.Elements.Runtime.Attributes;
using BriraDor.Unity.Elements.Editor.Tutorials;

namespace BriraDor.Unity.Elements.Editor.CustomDrawers
{
    public class ColorIfDrawer : OdinAttributeDrawer<ColorIfAttribute>
    {

        private ValueResolver<int> conditionResolver;

        protected override void Initialize()
        {

            // The condition string must resolve to an int; the resolver is created once and read
            // again on every draw.
            conditionResolver = ValueResolver.Get<int>(this.Property, this.Attribute.Condition);

        }
        protected override void DrawPropertyLayout(GUIContent label)
        {

            // 0 maps to white, 1 to green and 2 to red; any other value, for example -1 or 3,
            // falls through to grey.
            switch(conditionResolver.GetValue(0))
            {
                case 0:
                    GUIHelper.PushColor(Color.white);
                    break;
                case 1:
                    GUIHelper.PushColor(Color.green);
                    break;
                case 2:
                    GUIHelper.PushColor(Color.red);
                    break;
                default:
                    GUIHelper.PushColor(Color.grey);
                    break;
            }
            this.CallNextDrawer(label);
            // Every branch pushes exactly one colour, so this single pop always balances it and
            // later controls are not tinted.
            GUIHelper.PopColor();

        }

    }

}
