using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Course
{
    /// <summary>
    /// The room around the models: the anchors of the step information, attachments and
    /// proctoring panels, and the bounds of the models, recorded when the course is saved.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(BoxCollider))]
    public class CourseRoom : MonoBehaviour
    {
        public GameObject stepInformationAnchorObj;
        public GameObject stepAttachmentsAnchorObj;
        public GameObject proctoringAnchorObj;

        /// <summary>World bounds of every model under the ModelManager.</summary>
        public Bounds modelsBounds;
    }
}
