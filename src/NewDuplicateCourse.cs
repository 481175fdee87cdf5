/*
 * Creates a new course folder, identity and node, then moves the open scene's contents into a new
 * course scene. New_Course routes the request: with no stored course name and no pending trigger
 * it opens the name window. Otherwise it asks for confirmation and calls CreateNewCase. The static
 * hasTriggered flag decides whether CreateNewCase builds the course or clears the name and opens
 * the duplicate-course window.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Editor.Core;
using BriraDor.Unity.Elements.Editor.Utilities;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace BriraDor.Unity.Elements.Editor
{
    public class NewDuplicateCourse : UnityEditor.Editor
    {
        /// <summary>
        /// Static and shared across calls. CreateNewCase clears it before building, so the next
        /// New_Course call starts without a pending trigger.
        /// </summary>
        public static bool hasTriggered = false;
        public static void New_Course()
        {
            
            string courseName = PlayerPrefs.GetString(PlayerPrefKeys.COURSE_NAME);
            //Check whether the course has a name
            if (string.IsNullOrEmpty(courseName) && !hasTriggered)
            {
                CourseNameWindow.Init();
            }
            //Check point if the function was triggered because of the bool value
            else if (EditorUtility.DisplayDialog("Warning!", "Creating a new case will empty the current scene. Create new case?", "Yes", "No"))
            {
                CreateNewCase(hasTriggered, courseName);
            }
        }
        
        public static  void CreateNewCase(bool triggered, string courseName)
        {
            // Without a trigger, the stored course name is cleared and the duplicate-course window
            // opens instead of building a course.
            if (!triggered)
            {
                PlayerPrefs.SetString(PlayerPrefKeys.COURSE_NAME, null);
                DuplicateCourse.Init();
                return;
            }
            hasTriggered = false;

            Stopwatch stopwatch = Stopwatch.StartNew();
            Guid guid = Guid.NewGuid();
            // A fresh GUID is substituted for the "[GUID]" token in the course path, so each new
            // course gets its own folder.
            var coursePath = CoursePathHelper.COURSE_PATH.Replace("[GUID]", guid.ToString());
            CourseHelper.CreateCourseDirectories(coursePath);
            CourseHelper.SetCourseGUID(guid.ToString());
            CourseHelper.SetCourseEditorVersion(CourseHelper.LatestEditorVersion());
            CourseHelper.SetName(courseName);
            CourseHelper.SetCourseLoaded();

            var courseNode = new Runtime.Core.Models.Node()
            {
                Name = courseName,
                MetaData = new Runtime.Core.Models.NodeMetaData()
                {
                    DataType = "COURSE",
                    IdString = guid.ToString(),
                    EditorVersion = CourseHelper.LatestEditorVersion(),
                },
            };
            
            // Runs the async write on the thread pool and blocks until the node file exists,
            // before the scene is copied.
            Task.Run(() => WriteLocalNode(courseNode, coursePath)).GetAwaiter().GetResult();

            Scene scene = SceneManager.GetActiveScene();

            // Scene contents are copied only from a valid, loaded active scene; otherwise the
            // course exists without a scene.
            if (scene.IsValid() && scene.isLoaded)
            {
                CourseHelper.CreateNewCourseSceneWithContentsOfScene(guid.ToString(), scene, stopwatch);
            }
        }

        private static async Task WriteLocalNode(Runtime.Core.Models.Node node, string path)
        {
            await node.WriteLocalNodeAsync(path);
        }
    }
}
