using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Tools
{
    /// <summary>The camera that previews a step's view (the DoNotTouch object of a course scene).</summary>
    [DisallowMultipleComponent]
    public class PreviewCamera : MonoBehaviour
    {
        public Camera targetCamera;

        void OnValidate()
        {
            if (targetCamera == null)
            {
                targetCamera = GetComponent<Camera>();
            }
        }
    }
}
