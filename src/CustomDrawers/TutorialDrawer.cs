using Sirenix.OdinInspector.Editor;
using Sirenix.Utilities.Editor;
using UnityEngine;
using BriraDor.Unity.Elements.Editor.Tutorials;
using BriraDor.Unity.Elements.Runtime.Attributes;
using UnityEditor;

namespace BriraDor.Unity.Elements.Editor.CustomDrawers
{
    public class TutorialDrawer : OdinAttributeDrawer<TutorialAttribute>
    {

        protected override void DrawPropertyLayout(GUIContent label)
        {
            TutorialAttribute attr = Attribute;

            // Shows the popup at the last drawn rect while a tutorial runs and its step matches
            // this attribute.
            if (TelraFen_Tutorial.tutorialOngoing && TelraFen_Tutorial.step == attr.stepTutorial)
                TutorialPopUp.Init(GUILayoutUtility.GetLastRect());
            // Marks the matching step red until the tutorial is finished; the colour is put back
            // after the field so later controls are not tinted.
            Color color = GUI.color;
            if (!TelraFen_Tutorial.tutorialFinished && TelraFen_Tutorial.step == attr.stepTutorial)
                GUI.color = Color.red;

            this.CallNextDrawer(label);
            GUI.color = color;

        }

    }
}
