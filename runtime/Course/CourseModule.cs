using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Course
{
    /// <summary>
    /// Marks the root object of a course scene (Module), which holds the Course, the Models,
    /// the Room and the Lighting; the player loads a course by this component.
    /// </summary>
    [DisallowMultipleComponent]
    public class CourseModule : MonoBehaviour
    {
    }
}
