using System;
using BriraDor.Unity.Elements.Runtime.Course;
using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Interactions
{
    /// <summary>What a hold interaction does when the learner holds the target.</summary>
    public enum TriggerAction
    {
        None,
        MediaAttachmentTooltip,
        AnimAttachmentTooltip
    }

    /// <summary>A collider the learner must interact with in a step.</summary>
    [Serializable]
    public class InteractableObject
    {
        public Collider interactable;
        public string hint = string.Empty;
    }

    /// <summary>Holding the target collider starts the media or animation attachment.</summary>
    [Serializable]
    public class HoldInteraction
    {
        public Collider target;
        public TriggerAction Action;
        public ObjectiveAttachment ActionStartMedia;
        public CourseAnimationEvent ActionStartAnim;
    }

    /// <summary>Media shown on a VR panel when its object is held.</summary>
    [Serializable]
    public class ObjectiveAttachment
    {
        public string title = string.Empty;
        [TextArea(2, 6)]
        public string description = string.Empty;
        public UnityEngine.Object media;
        public VRPanelTransform VRPaneltransform = new VRPanelTransform();
    }

    /// <summary>An animation played, with its VR panel, when its object is held.</summary>
    [Serializable]
    public class CourseAnimationEvent
    {
        public string title = string.Empty;
        public GameObject animatedObject;
        public AnimationClip animationClip;
        public VRPanelTransform VRPaneltransform = new VRPanelTransform();
    }

    /// <summary>An object outlined in 3D during a step.</summary>
    [Serializable]
    public class CourseHighlight3D
    {
        public GameObject target;
        public Color color = Color.yellow;
    }
}
