using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriraDor.Unity.Elements.Runtime.Course;
using BriraDor.Unity.Elements.Runtime.Tools;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor.Heatmaps
{
    /// <summary>
    /// Joins the heatmap parts of publishing: a checked course's steps reach the Publish page, the
    /// chosen flags are written into the scene's steps, and each chosen step is exported as OBJ.
    /// </summary>
    [InitializeOnLoad]
    public static class HeatmapPublishHooks
    {
        static HeatmapPublishHooks()
        {
            Course.HeatmapStepsChecked += StepsChecked;
            HeatmapObjStepsRetriever.HeatmapObjectRecordHandle += RecordSteps;
        }

        private static void StepsChecked(List<HeatmapStepInfo> steps)
        {
            var data = steps.Select(s => new HeatmapStepData { stepIdString = s.id, stepIndex = s.index, stepName = s.name, heatmapEnabled = s.heatmapEnabled }).ToList();
            foreach (var window in Resources.FindObjectsOfTypeAll<TELRAFENWindow>())
                window.PublishUI.BasicStepInfoOnLoad(data);
        }

        /// <summary>HeatmapScene's HeatmapStepsValueChanged: the flags go into the scene's course, saved so the package carries them.</summary>
        public static void WriteStepFlags(object sender, HeatmapScene.StepHeatmapArgs args)
        {
            var course = Object.FindObjectOfType<Course>();
            foreach (var step in args.HeatmapStepData)
                course.SetHeatmapEnabled(step.stepIdString, step.heatmapEnabled);
            EditorSceneManager.SaveScene(course.gameObject.scene);
            args.OnCompletion.SetResult(true);
        }

        /// <summary>Each step's visible models, as that step shows them, into the course's .Heatmaps folder.</summary>
        private static void RecordSteps(object sender, HeatmapObjStepsRetriever.StepObjHeatmapArgs args)
        {
            var system = Object.FindObjectOfType<CachedStateSystem>();
            var models = Object.FindObjectOfType<ModelManager>().transform;
            var folder = Directory.CreateDirectory(CoursePathHelper.CourseHeatmapsPath(null, true)).FullName;
            foreach (var step in args.data)
            {
                system.LoadStep(step.stepGuid);
                step.objFilePath = folder + "/" + step.stepGuid + ".obj";
                ScriptableObject.CreateInstance<ObjExporterSO>().DoExport(true, models, step.objFilePath);
            }
            system.LoadStep(CachedStateSystem.currentStepId);
            args.onCompletion.SetResult(args.data);
        }
    }
}
