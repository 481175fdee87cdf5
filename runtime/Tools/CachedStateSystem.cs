using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Tools
{
    /// <summary>
    /// Switches the scene between the course's steps: caches every CachedState and VRStepPosition
    /// of the scene for a step and restores them when the step is loaded.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class CachedStateSystem : MonoBehaviour
    {
        /// <summary>The step being edited (shared by the editor tools).</summary>
        public static string currentStepId;
        public static int currentStepIndex;

        /// <summary>The step whose state the scene's objects show (kept with the scene).</summary>
        [SerializeField, HideInInspector]
        private string sceneStepId;

        /// <summary>Step position to step id, rebuilt from the course by UpdateSteps.</summary>
        public Dictionary<int, string> stepIds { get; } = new Dictionary<int, string>();

        public event Action OnDestroyEvent;

        Course.Course CourseComponent => GetComponent<Course.Course>();

        void OnEnable()
        {
            // A current id from another scene is dropped by the first pass; the second then takes
            // the step this scene shows.
            UpdateSteps();
            if (currentStepId == null)
            {
                UpdateSteps();
            }
        }

        void OnDestroy()
        {
            OnDestroyEvent?.Invoke();
        }

        /// <summary>
        /// Gives the course's steps ids and rebuilds stepIds. The current step keeps its id (its
        /// index follows it); an unset one becomes the step the scene shows, a removed one is unset.
        /// </summary>
        public void UpdateSteps()
        {
            stepIds.Clear();
            var course = CourseComponent;
            if (course == null)
            {
                return;
            }
            course.OnValidate();
            for (int i = 0; i < course.steps.Count; i++)
            {
                stepIds[i] = course.steps[i].idString;
            }

            if (string.IsNullOrEmpty(currentStepId))
            {
                currentStepId = stepIds.ContainsValue(sceneStepId ?? string.Empty) ? sceneStepId : stepIds[0];
            }
            else if (!stepIds.ContainsValue(currentStepId))
            {
                currentStepId = null;
                currentStepIndex = 0;
                return;
            }
            currentStepIndex = stepIds.First(x => x.Value == currentStepId).Key;
        }

        /// <summary>Stores the state of every cached object of the scene under the step.</summary>
        public void CacheStep(string stepId)
        {
            if (string.IsNullOrEmpty(stepId))
            {
                return;
            }
            foreach (var state in SceneComponents<CachedState>())
            {
                state.SaveStepCache(stepId);
            }
            foreach (var position in SceneComponents<VRStepPosition>())
            {
                position.SaveStepCache(stepId);
            }
            sceneStepId = stepId;
        }

        /// <summary>Restores every cached object of the scene to its state for the step.</summary>
        public void LoadStep(string stepId)
        {
            if (string.IsNullOrEmpty(stepId))
            {
                return;
            }
            foreach (var state in SceneComponents<CachedState>())
            {
                state.LoadStepCache(stepId);
            }
            foreach (var position in SceneComponents<VRStepPosition>())
            {
                position.LoadStepCache(stepId);
            }
            sceneStepId = stepId;
        }

        /// <summary>
        /// Drops missing (null) steps from the course and the cached data of steps that no longer
        /// exist, then rebuilds stepIds.
        /// </summary>
        public void RemoveEmptySteps()
        {
            var course = CourseComponent;
            if (course == null)
            {
                return;
            }
            course.OnValidate();
            var ids = new HashSet<string>(course.steps.Select(s => s.idString));
            foreach (var state in SceneComponents<CachedState>())
            {
                state.RemoveStepsNotIn(ids);
            }
            foreach (var position in SceneComponents<VRStepPosition>())
            {
                position.RemoveStepsNotIn(ids);
            }
            UpdateSteps();
        }

        /// <summary>The components of this object's scene, inactive ones included.</summary>
        List<T> SceneComponents<T>() where T : Component
        {
            var found = new List<T>();
            foreach (var root in gameObject.scene.GetRootGameObjects())
            {
                found.AddRange(root.GetComponentsInChildren<T>(true));
            }
            return found;
        }
    }
}
