/*
 * Keeps the editor-side state of a heatmap run for one course node and drives it through three
 * async stages that must be called in order. SyncStepHeatmapData hands the step list to event
 * subscribers and waits until one of them completes the supplied TaskCompletionSource; a true
 * result marks the steps as synced. GenerateHeatmapSceneObj then collects object paths for the
 * enabled steps, and SubmitHeatmapSceneData names those paths after their steps and passes them to
 * the asset exporter. Each stage raises _isProcessing while it runs and records failures in
 * _heatmapError instead of throwing, so callers poll IsWorking and DidError.
 */
using BriraDor.Unity.Elements.Editor.Heatmaps;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Transfers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    public class HeatmapScene : ScriptableObject
    {
        [SerializeField][HideInInspector] public Node _node = new Node();
        [SerializeField][HideInInspector] private string _courseDirectoryPath = string.Empty;
        /// <summary>
        /// Not serialized, unlike the fields around it, so a fresh retriever is built on each
        /// GenerateHeatmapSceneObj call.
        /// </summary>
        private HeatmapObjStepsRetriever _heatmapObjStepsRetriever = null;
        [SerializeField]
        [HideInInspector]
        private bool _heatmapError = false;

        /// <summary>
        /// Set only from the result of the sync handshake, and read by GenerateHeatmapSceneObj to
        /// decide whether it runs at all.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private bool _stepsSyncd = false;

        [SerializeField]
        [HideInInspector]
        private List<HeatmapStepData> _steps;
        
        [SerializeField]
        [HideInInspector]
        private List<HeatmapObjStepsRetriever.StepObjPath> _stepObjPaths;

        [SerializeField]
        [HideInInspector]
        private bool _isProcessing = false;

        public bool IsWorking => _isProcessing;

        public class StepHeatmapArgs : EventArgs
        {
            /// <summary>
            /// A subscriber completes this; its bool result becomes _stepsSyncd.
            /// </summary>
            public TaskCompletionSource<bool> OnCompletion;
            public List<HeatmapStepData> HeatmapStepData; 
        }
        public event EventHandler<StepHeatmapArgs> HeatmapStepsValueChanged;

        /// <summary>
        /// Subscribing here means the publish hook receives every sync request; SyncStepHeatmapData
        /// stays suspended until some subscriber gives the completion source a result.
        /// </summary>
        private void OnEnable() => HeatmapStepsValueChanged += HeatmapPublishHooks.WriteStepFlags;

        public void Init(ref Node node)
        {
            _node = node;
            _courseDirectoryPath = CoursePathHelper.CoursePath(node.MetaData.IdString, false);
        }

        public async Task SyncStepHeatmapData(List<HeatmapStepData> steps)
        {
            // A call made while a stage is running returns at once and leaves the error flag
            // untouched.
            if (_isProcessing) return;
            try
            {
                _isProcessing = true;
                _heatmapError = false;
                // With no subscribers nothing could complete the completion source, so the await
                // below would never finish; this case is reported as an error instead.
                if (steps == null || steps.Count <= 0 || this.HeatmapStepsValueChanged == null)
                {
                    _heatmapError = true;
                    _isProcessing = false;
                    return;
                }
                var completion = new TaskCompletionSource<bool>();
                var args = new StepHeatmapArgs() {
                    OnCompletion = completion,
                    HeatmapStepData = steps
                };
                HeatmapStepsValueChanged?.Invoke(this, args);
                await completion.Task;
                // The task has already finished here, so Result does not block; a faulted or
                // cancelled source throws at the await and lands in the catch.
                _stepsSyncd = completion.Task.Result;
                _steps = steps;
                _isProcessing = false;
            }
            catch (Exception e)
            {
                _heatmapError = true;
                _isProcessing = false;
            }
        }
         
        /// <summary>
        /// Needs a successful step sync first; otherwise it returns without doing anything.
        /// </summary>
        public async Task GenerateHeatmapSceneObj()
        {
            if (_stepsSyncd && _steps != null)
            {
                _isProcessing = true;
                _heatmapObjStepsRetriever = new HeatmapObjStepsRetriever();
                var context = System.Threading.SynchronizationContext.Current;
                // Only steps with heatmapEnabled contribute their id string; for example, three
                // steps of which one is disabled yield two ids.
                var steps = _steps.Where(s => s.heatmapEnabled).Select(hSd => hSd.stepIdString).ToList();
                try
                {
                    // The captured context is handed to the retriever, and ConfigureAwait(true)
                    // resumes on the captured context, so the fields below are written back there.
                    _stepObjPaths = await _heatmapObjStepsRetriever.CollectObjsForStepIDs(steps, context).ConfigureAwait(true);
                    _isProcessing = false;
                }
                catch (Exception e)
                {
                    _heatmapError = true;
                    _isProcessing = false;
                }
            }
        }

        public async Task SubmitHeatmapSceneData()
        {
            // Processing is raised before validation, so the early return below has to lower it
            // again.
            _isProcessing = true;
            if (_stepObjPaths == null || _stepObjPaths.Count <= 0 || _steps == null)
            {
                _heatmapError = true;
                _isProcessing = false;
                return;
            }
            foreach (var stepObjPath in _stepObjPaths)
            {
                // Paths are matched to steps by id; a path with no matching step keeps whatever
                // displayName it already had.
                var stepData = _steps.FirstOrDefault(hsd => hsd.stepIdString == stepObjPath.stepGuid);
                if (stepData != null && !stepData.Equals(null))
                {
                    stepObjPath.displayName = stepData.stepName;
                }
            }
            try
            {
                // The |= keeps any earlier error, and a false result from the exporter also counts
                // as an error.
                _heatmapError |= !await HeatmapAssetExporter
                    .CreateAssetsAndSubmitForPathsForNode(_stepObjPaths, this._node, 0d)
                    .ConfigureAwait(true);
                _isProcessing = false;
            }
            catch (Exception e)
            {
                _heatmapError = true;
                _isProcessing = false;
            }
        }

        public bool DidError()
        {
            return _heatmapError;
        }

        /// <summary>
        /// Does no cleanup of its own; it only invokes the callback when one is given.
        /// </summary>
        public void CleanUp(Action onCompletion)
        {
            onCompletion?.Invoke();
        }
    }
}
