using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BriraDor.Unity.Elements.Editor
{
    public class SaveCourse : UnityEditor.Editor
    {
        /// <summary>
        /// Saves the open scenes without preview camera setup.
        /// </summary>
        [MenuItem("BriraDor/Course/File/Save", false, 2)]
        public static void Save_Current_Course()
        {
            Save_Course(false, true);
        }

        /// <summary>
        /// Handles logic for when courses needs to be saved
        /// </summary>
        /// <param name="newCase">If time for this course to be saved happens to be during the creation of a new course, this will properly set up what doesn't yet exist in our course. (such as spawn camera)
        /// <para>Can be triggered simply by SceneManager's SaveCurrentModifiedScenesIfUserWantsTo which will trigger SceneSavedCallback when the scene has ACTUALLY been saved.</para></param>
        public static void Save_Course(bool newCase, bool saveScene)
        {
            var scene = SceneManager.GetActiveScene();

            // The scene name identifies the course; saving stops if its data cannot be loaded.
            if (!CourseHelper.LoadCourseData(scene.name))
            {
                Debug.Log("Failed to save course. Unable to load node data..");
                EditorUtility.DisplayDialog("Error", "Unable to save course. Check logs for further information.", "Close");

                return;
            }

            if (string.IsNullOrEmpty(CoursePathHelper.CoursePrefabsPath(null)))
            {
                Debug.Log("Failed to save course. Either the course isn't loaded or file structure has been altered.");
                EditorUtility.DisplayDialog("Error", "Unable to save course. Check logs for further information.", "Close");

                return;
            }

            if (saveScene)
            {
                EditorSceneManager.SaveOpenScenes();
            }

            // Only a newly created course gets the preview camera below.
            if (!newCase)
            {
                return;
            }

            var asset = Resources.Load("EditorAssets/PreviewCamera");
            if (asset == null)
            {
                return;
            }

            var instance = Instantiate(asset) as GameObject;
            if (instance != null)
            {
                instance.transform.name = "DoNotTouch";
                // DontSave keeps the camera out of the saved scene file.
                instance.hideFlags = HideFlags.DontSave;
            }
        }
    }
}
