/*
 * Records a snapshot of this object's active flag and local transform for each step, and edits the
 * course step data that points at this object. SaveStepCache and LoadStepCache find a StepCache by
 * step id in stepCaches; saving creates the entry when it is missing. RemoveStepsNotIn drops
 * entries for ids outside a given set. The Add methods reach the step through FindStep, then
 * return the item already tied to this object or its collider, adding a new one only when none
 * exists. The Remove methods change nothing right away: each returns an Action that looks the step
 * up again and removes the item when it is invoked.
 */
using System;
using System.Collections.Generic;
using BriraDor.Unity.Elements.Runtime.Course;
using BriraDor.Unity.Elements.Runtime.Interactions;
using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Tools
{
    /// <summary>
    /// Keeps an object's active state and local transform per course step, and adds or removes
    /// the object's step items (label, interactable, media and animation attachments, 3D highlight).
    /// </summary>
    [DisallowMultipleComponent]
    public class CachedState : MonoBehaviour
    {
        [Serializable]
        public class StepCache
        {
            public string stepId;
            public bool active;
            public Vector3 localPosition;
            public Quaternion localRotation;
            public Vector3 localScale;
        }

        [HideInInspector]
        public List<StepCache> stepCaches = new List<StepCache>();

        /// <summary>Stores the object's current state for the step.</summary>
        public void SaveStepCache(string stepId)
        {
            // The lookup by id keeps at most one cache per step from this method, so saving the
            // same step again overwrites its values.
            var cache = stepCaches.Find(c => c.stepId == stepId);
            if (cache == null)
            {
                cache = new StepCache { stepId = stepId };
                stepCaches.Add(cache);
            }
            // activeSelf is this object's own flag, so an inactive parent does not get written
            // into the cache as inactive.
            cache.active = gameObject.activeSelf;
            cache.localPosition = transform.localPosition;
            cache.localRotation = transform.localRotation;
            cache.localScale = transform.localScale;
        }

        /// <summary>Restores the object's state for the step; a step never cached leaves it as it is.</summary>
        public void LoadStepCache(string stepId)
        {
            var cache = stepCaches.Find(c => c.stepId == stepId);
            // A step that was never saved returns early, leaving both the transform and the active
            // flag untouched.
            if (cache == null)
            {
                return;
            }
            transform.localPosition = cache.localPosition;
            transform.localRotation = cache.localRotation;
            transform.localScale = cache.localScale;
            gameObject.SetActive(cache.active);
        }

        public void RemoveStepsNotIn(ICollection<string> stepIds)
        {
            // Every cache whose id is not in stepIds is removed; an empty collection clears all of
            // them.
            stepCaches.RemoveAll(c => !stepIds.Contains(c.stepId));
        }

        public CourseLabel AddLabel(string stepId)
        {
            var step = FindStep(stepId);
            if (step == null) return null;
            // Matching on gameObject keeps one label per object per step, and a new label's text
            // starts as the object's name.
            var label = step.labels.Find(l => l.target == gameObject);
            if (label == null)
            {
                label = new CourseLabel { target = gameObject, text = name };
                step.labels.Add(label);
            }
            return label;
        }

        public Action RemoveLabel(CourseLabel label, string stepId)
        {
            // The action finds the step only when invoked; if the step is gone by then, FindStep
            // returns null and nothing is removed.
            return () => FindStep(stepId)?.labels.Remove(label);
        }

        public InteractableObject AddInteractable(string stepId)
        {
            var step = FindStep(stepId);
            if (step == null) return null;
            // Without a Collider on the object this is null, so the lookup matches an entry whose
            // interactable is null.
            var collider = GetComponent<Collider>();
            var interactable = step.interactables.Find(i => i.interactable == collider);
            if (interactable == null)
            {
                interactable = new InteractableObject { interactable = collider };
                step.interactables.Add(interactable);
            }
            return interactable;
        }

        public Action RemoveInteractible(InteractableObject interactable, string stepId)
        {
            return () => FindStep(stepId)?.interactables.Remove(interactable);
        }

        public ObjectiveAttachment AddMediaAttachment(string stepId)
        {
            // Media and animation attachments live in separate hold interactions keyed by collider
            // and action, so one object can have one of each in a step.
            var hold = FindOrAddHold(stepId, TriggerAction.MediaAttachmentTooltip);
            if (hold == null) return null;
            if (hold.ActionStartMedia == null)
            {
                hold.ActionStartMedia = new ObjectiveAttachment { title = name, VRPaneltransform = PanelAtObject() };
            }
            return hold.ActionStartMedia;
        }

        public Action RemoveMediaAttachment(ObjectiveAttachment attachment, string stepId)
        {
            // This removes every media hold whose attachment is this instance, whichever collider
            // that hold targets.
            return () => FindStep(stepId)?.holdInteractions.RemoveAll(h => h.Action == TriggerAction.MediaAttachmentTooltip && h.ActionStartMedia == attachment);
        }

        public CourseAnimationEvent AddAnimAttachment(string stepId)
        {
            var hold = FindOrAddHold(stepId, TriggerAction.AnimAttachmentTooltip);
            if (hold == null) return null;
            if (hold.ActionStartAnim == null)
            {
                hold.ActionStartAnim = new CourseAnimationEvent { title = name, animatedObject = gameObject, VRPaneltransform = PanelAtObject() };
            }
            return hold.ActionStartAnim;
        }

        public Action RemoveAnimAttachment(CourseAnimationEvent attachment, string stepId)
        {
            // As with media, only holds of the animation action whose ActionStartAnim is this
            // instance are removed.
            return () => FindStep(stepId)?.holdInteractions.RemoveAll(h => h.Action == TriggerAction.AnimAttachmentTooltip && h.ActionStartAnim == attachment);
        }

        public CourseHighlight3D Add3DHighlight(string stepId)
        {
            var step = FindStep(stepId);
            if (step == null) return null;
            var highlight = step.highLights.Find(h => h.target == gameObject);
            if (highlight == null)
            {
                highlight = new CourseHighlight3D { target = gameObject };
                step.highLights.Add(highlight);
            }
            return highlight;
        }

        public Action Remove3DHighlight(CourseHighlight3D highlight, string stepId)
        {
            return () => FindStep(stepId)?.highLights.Remove(highlight);
        }

        /// <summary>The hold interaction of this object's collider with the action, added when missing.</summary>
        HoldInteraction FindOrAddHold(string stepId, TriggerAction action)
        {
            var step = FindStep(stepId);
            if (step == null) return null;
            var collider = GetComponent<Collider>();
            // Both collider and action must match; a hold of the other action on the same collider
            // is not reused.
            var hold = step.holdInteractions.Find(h => h.target == collider && h.Action == action);
            if (hold == null)
            {
                hold = new HoldInteraction { target = collider, Action = action };
                step.holdInteractions.Add(hold);
            }
            return hold;
        }

        /// <summary>A panel placed just above the object, facing the same way.</summary>
        VRPanelTransform PanelAtObject()
        {
            // The panel sits 0.5 world units above the object's world position, e.g. an object at
            // (1, 2, 3) gives (1, 2.5, 3), with the object's rotation and unit scale.
            return new VRPanelTransform { position = transform.position + Vector3.up * 0.5f, rotation = transform.rotation, scale = Vector3.one };
        }

        Step FindStep(string stepId)
        {
            // The Course comes from FindObjectOfType over the loaded scenes; with none, or with no
            // step list, every Add returns null.
            var course = FindObjectOfType<Course.Course>();
            if (course == null || course.steps == null) return null;
            var step = course.steps.Find(s => s != null && s.idString == stepId);
            if (step == null) return null;
            // Missing lists are replaced with empty ones in the step itself, so the callers above
            // can Find and Add without null checks.
            step.labels ??= new List<CourseLabel>();
            step.interactables ??= new List<InteractableObject>();
            step.holdInteractions ??= new List<HoldInteraction>();
            step.highLights ??= new List<CourseHighlight3D>();
            return step;
        }
    }
}
