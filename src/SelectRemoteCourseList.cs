/*
 * Provides an inspector dropdown of the courses that are child nodes of a chosen category. The
 * field is enabled only once SetCategory has supplied CategoryNode. Until then, the dropdown and
 * SetCourse find no courses. A course chosen in the inspector or through SetCourse is passed to
 * OnCourseSelected, and CourseSelected reports whether a named course is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    [Serializable]
    [HideReferenceObjectPicker, HideLabel]
    public class SelectRemoteCourseList
    {
        [HideInInspector]
        public bool IsDisabled;
        /// <summary>
        /// EnableIf on CategoryNode keeps the field disabled while no category is set. DisableIf
        /// can still disable it through IsDisabled.
        /// </summary>
        [ShowInInspector, PropertyOrder(1)] [LabelText("Course")] [ValueDropdown("CourseNodes")][EnableIf("CategoryNode")]
        [DisableIf("IsDisabled")] [OnValueChanged("OnCourseChange")]
        public Node SelectedCourseNode = new();
        [HideInInspector]
        public Action<Node> OnCourseSelected;

        [SerializeField] [HideInInspector] public Node CategoryNode;
        [HideInInspector]
        public bool CourseSelected()
        {
            if (SelectedCourseNode is null)
            {
                return false;
            }

            // A fresh node (initial or after Clear) has no name and is not a chosen course.
            return !SelectedCourseNode.Equals(null) && !string.IsNullOrEmpty(SelectedCourseNode.Name);
        }

        public void Clear()
        {
            // Clearing the category also disables the dropdown until SetCategory is called again.
            CategoryNode = null;
            SelectedCourseNode = new Node();
        }

        public void SetCategory(Node categoryNode)
        {
            // Setting the category neither resets the selected course nor raises an event.
            CategoryNode = categoryNode;
        }

        private List<Node> GetCourses()
        {
            var courses = new List<Node>();

            if (CategoryNode is null)
            {
                return courses;
            }

            // The caller blocks on Wait while the child nodes are fetched on the thread pool. If
            // the fetch fails, Wait throws an AggregateException.
            Task.Run(async () =>
            {
                var result = await CategoryNode.GetChildNodesAsync().ConfigureAwait(true);
                courses = result;
            }).Wait();

            return courses;
        }

        public void SetCourse(int courseID)
        {
            var courses = GetCourses();
            if (courses == null || courses.Count <= 0)
            {
                // When the category has no courses, the current selection stays and no event is
                // raised.
                return;
            }

            // Courses are matched by Id. If none matches, SelectedCourseNode becomes null and null
            // is passed to subscribers.
            SelectedCourseNode = courses.FirstOrDefault(i => i.Id == courseID);
            OnCourseSelected?.Invoke(SelectedCourseNode);
        }

        private ValueDropdownList<Node> CourseNodes()
        {
            var courses = GetCourses();
            var courseList = new ValueDropdownList<Node>();
            if (courses == null || courses.Count <= 0)
            {
                return courseList;
            }

            var list = courses.Select(i => new ValueDropdownItem<Node>(i.Name, i));
            courseList.AddRange(list);
            return courseList;
        }

        private void OnCourseChange()
        {
            // Unnamed nodes, such as the empty one Clear sets, do not raise the event.
            if (SelectedCourseNode is null || string.IsNullOrEmpty(SelectedCourseNode.Name))
            {
                return;
            }

            OnCourseSelected?.Invoke(SelectedCourseNode);
        }
    }
}
