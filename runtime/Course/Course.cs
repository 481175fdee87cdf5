using System;
using System.Collections.Generic;
using BriraDor.Unity.Elements.Runtime.Attributes;
using BriraDor.Unity.Elements.Runtime.Tools;
using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Course
{
    /// <summary>
    /// A course: its id and its ordered steps. Sits with the CachedStateSystem that keeps each
    /// object's state per step.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CachedStateSystem))]
    public class Course : MonoBehaviour
    {
        [SerializeField]
        private string idString;

        [Tutorial(1)]
        public List<Step> steps = new List<Step> { new Step() };

        /// <summary>Raised by HeatmapCheck with the course's steps (id, index, name, heatmap flag).</summary>
        public static event Action<List<HeatmapStepInfo>> HeatmapStepsChecked;

        /// <summary>The course GUID (kept as text so the scene keeps it).</summary>
        public Guid id
        {
            get { return Guid.TryParse(idString, out var guid) ? guid : Guid.Empty; }
            set { idString = value.ToString(); }
        }

        /// <summary>
        /// Keeps at least one step and gives every step a unique GUID id.
        /// </summary>
        public void OnValidate()
        {
            if (steps == null)
            {
                steps = new List<Step>();
            }
            steps.RemoveAll(s => s == null);
            if (steps.Count == 0)
            {
                steps.Add(new Step());
            }

            var seen = new HashSet<string>();
            foreach (var step in steps)
            {
                if (string.IsNullOrEmpty(step.idString) || !seen.Add(step.idString))
                {
                    step.idString = Guid.NewGuid().ToString();
                    seen.Add(step.idString);
                }
            }
        }

        /// <summary>Writes each step's position in the list into its index.</summary>
        public void SetStepIndex()
        {
            for (int i = 0; i < steps.Count; i++)
            {
                steps[i].index = i;
            }
        }

        /// <summary>
        /// Hands the course's steps to the heatmap publisher by raising HeatmapStepsChecked.
        /// </summary>
        public void HeatmapCheck()
        {
            OnValidate();
            SetStepIndex();
            var list = new List<HeatmapStepInfo>();
            foreach (var step in steps)
            {
                list.Add(new HeatmapStepInfo
                {
                    id = step.idString,
                    index = step.index,
                    name = step.DisplayName,
                    heatmapEnabled = step.heatmapEnabled
                });
            }
            HeatmapStepsChecked?.Invoke(list);
        }

        /// <summary>Sets a step's heatmap flag; false when no step has that id.</summary>
        public bool SetHeatmapEnabled(string stepId, bool enabled)
        {
            var step = steps.Find(s => s != null && s.idString == stepId);
            if (step == null)
            {
                return false;
            }
            step.heatmapEnabled = enabled;
            return true;
        }
    }

    /// <summary>A course step as the heatmap publisher sees it.</summary>
    public class HeatmapStepInfo
    {
        public string id;
        public int index;
        public string name;
        public bool heatmapEnabled;
    }
}
