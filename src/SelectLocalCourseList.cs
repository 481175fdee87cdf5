/*
 * Provides an inspector dropdown for picking a course stored on disk. Each folder under the
 * configured courses directory is turned into a Node by reading its node data file, and the list
 * is sorted by name. Choosing an entry passes the node to the CourseSelected subscriber, and
 * IsDisabled greys the field out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriraDor.Unity.Elements.Editor.Core;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;
using Sirenix.OdinInspector;
using UnityEngine;
using Debug = System.Diagnostics.Debug;
#pragma warning disable 67

namespace BriraDor.Unity.Elements.Editor
{
    [Serializable]
    [HideReferenceObjectPicker, HideLabel]
    public class SelectLocalCourselist
    {
        [HideInInspector]
        public bool IsDisabled;
        [ShowInInspector, DisableIf("IsDisabled")] [LabelText("Course")] [ValueDropdown("GetLocalCourses")]
        [OnValueChanged("OnCourseChange")]
        public Node SelectedLocalCourse;

        [HideInInspector]
        public Action<Node> CourseSelected;

        public void Clear()
        {
            // Clear leaves an empty Node rather than null.
            SelectedLocalCourse = new Node();
        }

        private void OnCourseChange()
        {
            // Only null is filtered here, so an unnamed node would still be passed to subscribers.
            if (SelectedLocalCourse is not null)
            {
                CourseSelected?.Invoke(SelectedLocalCourse);
            }
        }

        private ValueDropdownList<Node> GetLocalCourses()
        {
            var coursePath = ConfigPaths.GetFullCouresDirPath();
            // A missing courses directory gives an empty dropdown instead of an exception.
            if (!Directory.Exists(coursePath))
            {
                return new ValueDropdownList<Node>();
            }

            // The data file is a sibling of each folder, not inside it. For example, the folder
            // ".../Courses/Intro" is read from ".../Courses/Intro.node_data~". Each entry is
            // labelled and sorted by the node's Name.
            var courses = Directory.GetDirectories(coursePath).Select(i => new DirectoryInfo(i)).Select(directoryInfo => JsonFileSerializer.Read<Node>(directoryInfo.FullName + ".node_data~")).OrderBy(i => i.Name).Select(i => new ValueDropdownItem<Node>(i.Name, i)).ToList();
            var collection = new ValueDropdownList<Node>();
            collection.AddRange(courses);
            return collection;
        }
    }
}
