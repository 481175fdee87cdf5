/*
 * Odin drawer for ButtonColorIfAttribute. It resolves the attribute's condition and colour strings
 * once against the property. On each draw it tints the GUI while the condition holds and hands the
 * actual drawing to the next drawer.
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
    public class ButtonColorIfDrawer : OdinAttributeDrawer<ButtonColorIfAttribute>
    {

        private ValueResolver<bool> conditionResolver;
        private ValueResolver<Color> colorResolver;

        protected override void Initialize()
        {

            // The resolvers are built once here rather than on every draw; each string may name a
            // member or an expression that Odin can evaluate on the property.
            conditionResolver = ValueResolver.Get<bool>(this.Property, this.Attribute.Condition);
            colorResolver = ValueResolver.Get<Color>(this.Property, this.Attribute.SelectedColor);

        }
        protected override void DrawPropertyLayout(GUIContent label)
        {

            // The condition is read once and reused, so the push and the pop stay paired even if
            // the value changes while the next drawer runs.
            bool condition = conditionResolver.GetValue(0);
            if(condition)
                GUIHelper.PushColor(colorResolver.GetValue(0));

            this.CallNextDrawer(label);

            if (condition)
                GUIHelper.PopColor();
        }

    }
}
