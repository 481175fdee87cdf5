using System;
using System.Collections.Generic;
using BriraDor.Unity.Elements.Runtime.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace BriraDor.Unity.Elements.Runtime.Course
{
    /// <summary>
    /// One step of a course: its texts, camera and VR panel placement, and what the learner sees
    /// and does in it (labels, interactables, hold interactions, highlights, animated objects).
    /// </summary>
    [Serializable]
    public class Step
    {
        [HideInInspector]
        public string idString;

        [HideInInspector]
        public int index;

        /// <summary>Whether Publish records a heatmap for this step.</summary>
        [HideInInspector]
        public bool heatmapEnabled;

        public string titleText = string.Empty;
        public string slideText = string.Empty;
        [TextArea(2, 8)]
        public string stepInstructions = string.Empty;

        /// <summary>When set, the camera and panels keep their placement for this step.</summary>
        public bool _CameraFocus;
        public StepCameraSettings cameraSettings = new StepCameraSettings();

        public List<StepObjectSetting> objectSettings = new List<StepObjectSetting>();
        public List<CourseLabel> labels = new List<CourseLabel>();
        public List<InteractableObject> interactables = new List<InteractableObject>();
        public List<HoldInteraction> holdInteractions = new List<HoldInteraction>();
        public List<CourseHighlight3D> highLights = new List<CourseHighlight3D>();

        /// <summary>The title, else the slide text, else "Step n".</summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(titleText)) return titleText;
                if (!string.IsNullOrEmpty(slideText)) return slideText;
                return "Step " + (index + 1);
            }
        }
    }

    /// <summary>The step's camera pose (or animated camera clip) and its three VR panel placements.</summary>
    [Serializable]
    public class StepCameraSettings
    {
        public Vector3 position = new Vector3(0f, 1.6f, -3f);
        public Quaternion rotation = Quaternion.identity;
        public float fov = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        /// <summary>When set, the camera is posed by this clip instead of position, rotation and fov.</summary>
        public AnimationClip cameraClip;

        public VRPanelTransform infoPanelTransform = new VRPanelTransform();
        public VRPanelTransform attachmentPanelTransform = new VRPanelTransform();
        public VRPanelTransform proctorPanelTransform = new VRPanelTransform();
    }

    /// <summary>A recorded placement of a VR panel, with the info panel's height.</summary>
    [Serializable]
    public class VRPanelTransform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 scale = Vector3.one;
        public float layoutElementPrefHeight = 600f;

        /// <summary>Records the panel's world pose and scale, and the layout's height when one is given.</summary>
        public void CopyTransform(Transform source, LayoutElement layout)
        {
            position = source.position;
            rotation = source.rotation;
            scale = source.localScale;
            if (layout != null)
            {
                layoutElementPrefHeight = layout.minHeight;
            }
        }
    }

    /// <summary>A text label shown on an object during a step.</summary>
    [Serializable]
    public class CourseLabel
    {
        public GameObject target;
        public string text = string.Empty;
    }

    /// <summary>An object posed by an animation clip during a step.</summary>
    [Serializable]
    public class StepObjectSetting
    {
        public GameObject target;
        public AnimationClip objectClip;
    }
}
