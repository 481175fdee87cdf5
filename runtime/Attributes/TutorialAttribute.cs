using System;

namespace BriraDor.Unity.Elements.Runtime.Attributes
{
    /// <summary>Marks the member the tutorial points at in its step stepTutorial.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TutorialAttribute : Attribute
    {
        public int stepTutorial;

        public TutorialAttribute(int stepTutorial)
        {
            this.stepTutorial = stepTutorial;
        }
    }
}
