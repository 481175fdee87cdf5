/*
 * Serializable per-step heatmap setting: a hidden ID and index identify the step, its name is
 * shown read-only, and heatmapEnabled is the one field left editable in the inspector.
 */
using BriraDor.Unity.Elements.Runtime.Heatmaps.Utils;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Utilities.Editor;
using System;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BriraDor.Unity.Elements.Editor.Heatmaps
{
    [System.Serializable]
    public class HeatmapStepData
    {
        [HideInInspector]
        public string stepIdString;

        [HideInInspector]
        public int stepIndex;

        [ReadOnly]
        public string stepName;
        public bool heatmapEnabled;
    }
}
