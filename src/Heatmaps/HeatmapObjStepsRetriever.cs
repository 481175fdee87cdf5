/*
 * Asks listeners on another synchronization context to fill in heatmap OBJ data for a list of step
 * IDs, then awaits their answer. CollectObjsForStepIDs posts to the given context, builds
 * StepObjHeatmapArgs with one StepObjPath per ID, and raises the static HeatmapObjectRecordHandle
 * event. It then waits on the TaskCompletionSource carried in the args, which a subscriber must
 * complete with the filled list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BriraDor.Unity.Elements.Editor.Heatmaps
{
    public class HeatmapObjStepsRetriever
    {
        private const string _buildingTitle = "Generation";
        private const string _buildingMessage = "Please wait while we generate heatmap objects.";

        // Event definition
        public static event EventHandler<StepObjHeatmapArgs> HeatmapObjectRecordHandle;

        public async Task<List<StepObjPath>> CollectObjsForStepIDs(List<string> idStrings, SynchronizationContext context)
        {
            // A null list returns null at once, without touching the context or raising the event.
            if (idStrings == null)
            {
                return null;
            }

            TaskCompletionSource<List<StepObjPath>> completionTask = new TaskCompletionSource<List<StepObjPath>>();

            // Send runs the callback synchronously on the context, so the args are built and the
            // event is raised there before the await below begins.
            context.Send(_ =>
            {
                StepObjHeatmapArgs args = new StepObjHeatmapArgs
                {
                    data = new List<StepObjPath>(),
                    onCompletion = completionTask
                };

                foreach (string s in idStrings)
                {
                    // Only stepGuid is set here; displayName and objFilePath are left for the
                    // subscriber to fill.
                    args.data.Add(new StepObjPath
                    {
                        stepGuid = s,
                    });
                }

                // Notify observers.
                HeatmapObjectRecordHandle?.Invoke(this, args);
            }, null);

            // This completes only when a subscriber sets a result on onCompletion; if nothing is
            // subscribed, the task never finishes.
            await completionTask.Task;

            return completionTask.Task.Result;
        }

        #region Event Args
        public class StepObjHeatmapArgs : EventArgs
        {
            public TaskCompletionSource<List<StepObjPath>> onCompletion;
            public List<StepObjPath> data;
        }

        public class StepObjPath
        {
            public string stepGuid;
            public string displayName;
            public string objFilePath;
        }
        #endregion
    }
}
