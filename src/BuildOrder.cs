using System.Collections.Generic;
using Sirenix.OdinInspector;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine.SceneManagement;
using UnityEngine;


namespace BriraDor.Unity.Elements.Editor
{
    public class BuildOrder : ScriptableObject
    {
        [SerializeField] public List<BuildTarget> builtTargets;
        [SerializeField] public List<BuildTarget> suggestedBuildOrder;
        [SerializeField] public BuildTarget startingTarget;
        [SerializeField] public int buildIndex;
        [SerializeField] public bool freshBuild;
        [SerializeField] public bool buildFinished;
        
        public static BuildOrder BuildOrderForStartingTarget(BuildTarget startingTarget)
        {
            var order = CreateInstance<BuildOrder>();
            order.buildFinished = false;
            order.freshBuild = true;
            order.startingTarget = startingTarget;
            order.buildIndex = 0;
            order.builtTargets = new List<BuildTarget>();
            var suggestedBuildOrder = new List<BuildTarget> { startingTarget };
            var remainingTargets = new List<BuildTarget>(_buildTargetPool);
            remainingTargets.Remove(startingTarget);
            suggestedBuildOrder.AddRange(remainingTargets);
            order.suggestedBuildOrder = suggestedBuildOrder;
            return order;
        }

        private static List<BuildTarget> _buildTargetPool = new List<BuildTarget>
        {
            BuildTarget.Android,
            BuildTarget.iOS,
            BuildTarget.StandaloneWindows64,
            BuildTarget.StandaloneOSX,
        };

    }
}
