using System;
using System.Collections.Generic;
using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Tools
{
    /// <summary>How the learner is moved to a step's VR position.</summary>
    [Serializable]
    public class TeleportParameters
    {
        /// <summary>Fade the view out and in around the teleport.</summary>
        public bool fade = true;
        /// <summary>Seconds to fade back in after the teleport.</summary>
        public float fadein = 0.5f;
        /// <summary>Seconds to fade out before the teleport.</summary>
        public float fadeout = 0.5f;
    }

    /// <summary>
    /// Where the VR learner stands in each step, and how they get there. stepIDs, positions,
    /// rotations and teleportParameters are parallel lists.
    /// </summary>
    [DisallowMultipleComponent]
    public class VRStepPosition : MonoBehaviour
    {
        public List<string> stepIDs = new List<string>();
        public List<TeleportParameters> teleportParameters = new List<TeleportParameters>();
        [HideInInspector]
        public List<Vector3> positions = new List<Vector3>();
        [HideInInspector]
        public List<Quaternion> rotations = new List<Quaternion>();

        /// <summary>Stores the current pose for the step (a new step gets default teleport parameters).</summary>
        public void SaveStepCache(string stepId)
        {
            if (string.IsNullOrEmpty(stepId))
            {
                return;
            }
            int index = IndexOf(stepId);
            if (index < 0)
            {
                stepIDs.Add(stepId);
                Align();
                index = stepIDs.Count - 1;
            }
            positions[index] = transform.position;
            rotations[index] = transform.rotation;
        }

        /// <summary>Moves the object to its pose for the step, when one was stored.</summary>
        public void LoadStepCache(string stepId)
        {
            int index = IndexOf(stepId);
            if (index < 0)
            {
                return;
            }
            transform.position = positions[index];
            transform.rotation = rotations[index];
        }

        public void RemoveStepsNotIn(ICollection<string> ids)
        {
            for (int i = stepIDs.Count - 1; i >= 0; i--)
            {
                if (ids.Contains(stepIDs[i]))
                {
                    continue;
                }
                Align();
                stepIDs.RemoveAt(i);
                teleportParameters.RemoveAt(i);
                positions.RemoveAt(i);
                rotations.RemoveAt(i);
            }
        }

        int IndexOf(string stepId)
        {
            Align();
            return stepIDs.IndexOf(stepId);
        }

        /// <summary>Brings the parallel lists to the length of stepIDs.</summary>
        void Align()
        {
            while (teleportParameters.Count < stepIDs.Count) teleportParameters.Add(new TeleportParameters());
            while (positions.Count < stepIDs.Count) positions.Add(transform.position);
            while (rotations.Count < stepIDs.Count) rotations.Add(transform.rotation);
            if (teleportParameters.Count > stepIDs.Count) teleportParameters.RemoveRange(stepIDs.Count, teleportParameters.Count - stepIDs.Count);
            if (positions.Count > stepIDs.Count) positions.RemoveRange(stepIDs.Count, positions.Count - stepIDs.Count);
            if (rotations.Count > stepIDs.Count) rotations.RemoveRange(stepIDs.Count, rotations.Count - stepIDs.Count);
        }
    }
}
