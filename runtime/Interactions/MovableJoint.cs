using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Interactions
{
    /// <summary>
    /// Lets the learner turn the object about one of its local axes, between two angles measured
    /// from the origin angle.
    /// </summary>
    [DisallowMultipleComponent]
    public class MovableJoint : MonoBehaviour
    {
        /// <summary>The axis in the object's local space, e.g. (0, 1, 0) turns about transform.up.</summary>
        public Vector3 axisofRotation = Vector3.up;
        /// <summary>Degrees from the reference direction to the rest position.</summary>
        public float origin;
        [Range(-360f, 360f)]
        public float axisLowerAngularLimit = -45f;
        [Range(-360f, 360f)]
        public float axisHigherAngularLimit = 45f;

        void OnValidate()
        {
            if (axisofRotation == Vector3.zero)
            {
                axisofRotation = Vector3.up;
            }
            if (axisHigherAngularLimit < axisLowerAngularLimit)
            {
                axisHigherAngularLimit = axisLowerAngularLimit;
            }
        }
    }
}
