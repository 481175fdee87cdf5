/*
 * Inspector panel, drawn by Odin, for editing an existing remote course. Picking a category in
 * selectRemoteCategory fills selectRemoteCourse, and picking a course there loads it and fills the
 * detail and overview fields. Update Course copies the edited name and an optional new parent
 * category into CourseNode, then sends them along with the other fields. Delete Course asks for
 * confirmation first. After either one succeeds, ResetState clears the selection and fields, which
 * hides the detail groups again because their visibility depends on CourseNode. Errors from both
 * actions are shown in a dialog rather than thrown.
 */
using BriraDor.Unity.Elements.Editor.Models;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;

namespace BriraDor.Unity.Elements.Editor
{
    [HideReferenceObjectPicker, HideLabel]
    public class ElriVanCourseSettingsUI : ElriVanCourseSettings
    {
        /// <summary>
        /// Drives the EnableIf and ShowIfGroup conditions below, so every edit field stays inert
        /// until a course is loaded.
        /// </summary>
        private bool IsCourseSelected => CourseNode != null;

        [ShowInInspector, BoxGroup("Select Course", true, false, 0, ShowLabel = false), PropertySpace(10, 0), HideLabel]
        public SelectRemoteCategoryList selectRemoteCategory = new SelectRemoteCategoryList();

        /// <summary>
        /// Stays disabled until a category has been chosen, because the course list is filled from
        /// CategoryNode.
        /// </summary>
        [ShowInInspector, BoxGroup("Select Course"), PropertySpace(0, 10), HideLabel, DisableIf("@CategoryNode == null")]
        public SelectRemoteCourseList selectRemoteCourse = new SelectRemoteCourseList();

        [HideIf("@CourseNode == null", true), ShowInInspector, HorizontalGroup("Buttons", 0, 0, 0, 0), Button("Update Course", ButtonSizes.Large, DrawResult = false), GUIColor(0f, 1f, 0f, 1), EnableIf("IsCourseSelected"), PropertySpace(10, 10)]
        public async System.Threading.Tasks.Task UpdateCourse()
        {
            try
            {
                // SelectCategory is a second category picker used to move the course; when nothing
                // is picked there, the course keeps its current parent.
                if (SelectCategory.SelectedCategoryNode != null)
                {
                    CourseNode.ParentId = SelectCategory.SelectedCategoryNode.Id;
                }

                CourseNode.Name = CourseName;

                // Name and parent are set on CourseNode beforehand, while access, image path and
                // overview fields are passed as arguments.
                await UpdateCourseAsync(Access, OverviewImagePath, OverviewText, ObjectivesOverview).ConfigureAwait(true);

                UnityEditor.EditorUtility.DisplayDialog("Complete", "Course " + CourseNode.Name + " update complete", "Close");

                // Runs only when the update did not throw; after a failure the selection is kept
                // so the user can retry.
                ResetState();
            }
            catch (Exception e)
            {
                UnityEditor.EditorUtility.DisplayDialog("Error", e.Message, "Close");
            }
        }

        [HideIf("@CourseNode == null", true), ShowInInspector, HorizontalGroup("Buttons", 0, 0, 0, 0), Button("Delete Course", ButtonSizes.Large, DrawResult = false), GUIColor(1f, 0f, 0f, 1), EnableIf("IsCourseSelected"), PropertyOrder(8), PropertySpace(10, 10)]
        public async System.Threading.Tasks.Task DeleteCourse()
        {

            try
            {
                // Choosing Cancel returns without deleting or resetting anything.
                if (UnityEditor.EditorUtility.DisplayDialog("Warning", "Delete Course " + CourseNode.Name + "?", "Ok", "Cancel"))
                {
                    await DeleteCourseAsync(CourseNode).ConfigureAwait(true);

                    ResetState();
                }

            }
            catch (Exception e)
            {
                UnityEditor.EditorUtility.DisplayDialog("Error", e.Message, "Close");
            }
        }

        /// <summary>
        /// Also clears both pickers and the move-target picker, so the next selection starts from
        /// an empty category list.
        /// </summary>
        private void ResetState()
        {
            CategoryNode = null;
            CourseNode = null;
            OverviewImagePath = null;
            CourseName = string.Empty;
            IdString = string.Empty;
            selectRemoteCourse.Clear();
            selectRemoteCategory.Clear();
            SelectCategory.Clear();
        }

        [ShowInInspector, DisplayAsString, HideLabel, PropertySpace(SpaceBefore = 0, SpaceAfter = 5), HideIf("@CourseNode != null", true)]
        public static string SelectCourseText = "Select a course in order to update settings.";

        public ElriVanCourseSettingsUI()
        {

            // Selecting no category, or one with no name, is ignored and leaves the previous
            // CategoryNode in place.
            selectRemoteCategory.CategorySelected += categoryNode =>
            {
                if (categoryNode == null || string.IsNullOrEmpty(categoryNode.Name)) { return; }

                CategoryNode = categoryNode;
                selectRemoteCourse.SetCategory(CategoryNode);
            };

            selectRemoteCourse.OnCourseSelected += async courseNode =>
            {
                if (courseNode == null || string.IsNullOrEmpty(courseNode.Name))
                {
                    // A course with no name clears CourseNode, which hides the details and shows
                    // SelectCourseText instead.
                    CourseNode = null;
                    return;
                }

                await InitCourse(courseNode).ConfigureAwait(true);

                SelectCategory.SetCategory(CategoryNode);

                // The name is read from CourseNode after InitCourse, while the remaining fields
                // are copied from the selected node's metadata.
                CourseName = CourseNode.Name;
                IdString = courseNode.MetaData.IdString;

                EditorVersion = courseNode.MetaData.EditorVersion;
                OverviewText = courseNode.MetaData.OverviewString;
                ObjectivesOverview = courseNode.MetaData.ObjectivesStringList;
                // The image path is cleared rather than loaded, so a path typed for an earlier
                // course is not carried over.
                OverviewImagePath = null;

                Access = GetAccessTypeForNode(courseNode);
            };
        }

        [ShowInInspector, ShowIfGroup("Course Details", true, Condition = "IsCourseSelected"), BoxGroup("Course Details/Details"), LabelText("Course ID"), ReadOnly, PropertySpace(SpaceBefore = 10, SpaceAfter = 0)]
        public string IdString;

        [ShowInInspector, BoxGroup("Course Details/Details"), LabelText("Editor Version"), ReadOnly, PropertySpace(SpaceBefore = 0, SpaceAfter = 5)]
        public string EditorVersion;

        [ShowInInspector, BoxGroup("Course Details/Details"), LabelText("Name"), EnableIf("IsCourseSelected")]
        public string CourseName;

        /// <summary>
        /// The dropdown choices come from the member named AccessTypes; the initial value is set
        /// from the node when a course is selected.
        /// </summary>
        [ShowInInspector, BoxGroup("Course Details/Details"), HideLabel, LabelText("Access Level"), EnableIf("IsCourseSelected"), ValueDropdown("AccessTypes")]
        public AccessType Access;

        [ShowInInspector, ShowIfGroup("Course Overview", true, Condition = "overviewMetaSupport"), EnableIf("IsCourseSelected"), PropertySpace(10, 10), HideLabel, UnityEngine.TextArea(1, 10), BoxGroup("Course Overview/Overview")]
        public string OverviewText;

        [ShowInInspector, BoxGroup("Course Overview/Overview"), EnableIf("IsCourseSelected"), LabelText("Objectives")]
        public List<String> ObjectivesOverview;

        [ShowInInspector, FilePath, EnableIf("IsCourseSelected"), BoxGroup("Course Overview/Overview"), LabelText("Image Path"), PropertySpace(5, 10)]
        public string OverviewImagePath;

        [ShowInInspector, BoxGroup("Course Details/Details"), PropertySpace(0, 10), EnableIf("IsCourseSelected")]
        public SelectRemoteCategoryList SelectCategory = new SelectRemoteCategoryList();
    }
}
