using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Heatmaps.Utils
{
    /// <summary>Leaves this object's own meshes out of the heatmap scene (its children stay in).</summary>
    [DisallowMultipleComponent]
    public class HideFromHeatmap : MonoBehaviour
    {
    }
}
