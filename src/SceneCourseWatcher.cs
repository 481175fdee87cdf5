/*
 * Watches editor scene events to prepare course scenes. Opening a scene marks the course unloaded
 * and loads its course data. Once opened, a scene with a course path and a Course component gets a
 * heatmap check, a preview camera and a success dialog. Saving first normalizes the scene (cached
 * step states, editor-only objects, step index, model pivots, module component, room bounds and
 * static flags). After the save, it ensures the preview camera and, for editor version 1.0.0, an
 * Overview prefab. _course holds the Course found in the last opened scene, and a delayed call at
 * startup replays the open handlers for the scene already open.
 */
using UnityEngine;
using UnityEditor;
using UnityEngine.SceneManagement;
using System.IO;
using System;
using BriraDor.Unity.Elements.Runtime.Tools;
using BriraDor.Unity.Elements.Runtime.Course;
using UnityEditor.SceneManagement;
using System.Linq;

namespace BriraDor.Unity.Elements.Editor
{
    [InitializeOnLoad]
    public static class SceneCourseWatcher
    {
        static Course _course;

        /// <summary>
        /// Removing the handlers before adding them keeps each one registered only once.
        /// </summary>
        static SceneCourseWatcher()
        {
            UnsetEventCallBacks();
            SetEventCallBacks();
        }

        private static void SetEventCallBacks()
        {
            EditorSceneManager.sceneOpening += SceneIsOpening;
            EditorSceneManager.sceneOpened += SceneIsOpened;
            EditorSceneManager.sceneSaved += SceneIsSaved;
            EditorSceneManager.sceneSaving += SceneIsSaving;

            EditorApplication.quitting += UnityIsClosing;

            // Runs once after the current editor update, for a scene that was already open when
            // these handlers were registered. It is skipped when the scene has no course path or a
            // course is already building or loaded.
            EditorApplication.delayCall += () =>
            {
                var scene = EditorSceneManager.GetSceneManagerSetup().FirstOrDefault();
                if (scene == null) { return; }

                string coursePath = CoursePathHelper.CoursePath(Path.GetFileNameWithoutExtension(scene.path));

                bool isCourseBuilding = CourseHelper.IsCourseBuilding();
                bool isCourseLoaded = CourseHelper.IsCourseLoaded();

                if (string.IsNullOrEmpty(coursePath) || isCourseBuilding || isCourseLoaded) { return; }

                // Replays both handlers by hand; Additive is passed only as the mode argument,
                // which SceneIsOpened does not read.
                SceneIsOpening(scene.path, OpenSceneMode.Single);
                var activeScene = SceneManager.GetSceneByPath(scene.path);

                // A scene that is not loaded yet is not prepared here: waiting for it would block
                // the main thread that loads it.
                if (!activeScene.isLoaded) { return; }

                SceneIsOpened(activeScene, OpenSceneMode.Additive);
            };

        }

        private static void UnsetEventCallBacks()
        {
            EditorSceneManager.sceneOpening -= SceneIsOpening;
            EditorSceneManager.sceneOpened -= SceneIsOpened;
            EditorSceneManager.sceneSaved -= SceneIsSaved;
            EditorSceneManager.sceneSaving -= SceneIsSaving;

            EditorApplication.quitting -= UnityIsClosing;
        }

        private static void SceneIsOpening(string path, OpenSceneMode mode)
        {
            CourseHelper.SetCourseUnloaded();
            CourseHelper.LoadCourseData(Path.GetFileNameWithoutExtension(path));
            // Opens or focuses the Game view, looked up by type name from the UnityEditor
            // assembly.
            EditorWindow.GetWindow(System.Type.GetType("UnityEditor.GameView,UnityEditor"));
        }

        private static void SceneIsOpened(Scene scene, OpenSceneMode mode)
        {
            if (string.IsNullOrEmpty(CoursePathHelper.CoursePath(scene.name)) || !scene.IsValid()) { return; }

            CachedStateSystem cachedStateSystem = null;
            _course = null;

            // Scans each root, including inactive children, until both a Course and a
            // CachedStateSystem are found; a later root's Course replaces an earlier one.
            foreach (var root in scene.GetRootGameObjects())
            {
                var comp = root.GetComponentInChildren<Course>(true);
                var css = root.GetComponentInChildren<CachedStateSystem>(true);
                if (comp != null)
                {
                    _course = comp;
                }

                if (css != null)
                {
                    cachedStateSystem = css;
                }

                if (_course != null && cachedStateSystem != null) { break; }
            }

            // A scene with no Course of its own is not prepared.
            if (_course == null)
            {
                return;
            }

            _course.HeatmapCheck();

            AddPreviewCameraIfMissing(scene);

            // The success dialog is skipped when CourseHelper reports load dialogs as suppressed.
            if (!CourseHelper.IsLoadDialogueSuppressed())
            {
                EditorUtility.DisplayDialog("Success", "Your course has been loaded", "Close");
            }
        }

        private static void SceneIsSaved(Scene scene)
        {
            AddPreviewCameraIfMissing(scene);

            // The course GUID and editor version come from PlayerPrefs, not from the saved scene
            // itself.
            string courseGuid = PlayerPrefs.GetString(PlayerPrefKeys.COURSE_GUID);
            string relativeDirectory = "Courses/" + courseGuid + "/Prefabs/Overview";
            string editorVersion = PlayerPrefs.GetString(PlayerPrefKeys.COURSE_EDITOR_VERSION);

            // Only editor version "1.0.0" gets the Overview prefab added, once: a scene that has it
            // saves clean.
            if (VersionCheck(editorVersion))
            {
                // For a GUID "abc", this checks that
                // Assets/Resources/Courses/abc/Prefabs/Overview.prefab exists, then loads it by
                // its Resources-relative path without the extension.
                if (File.Exists("Assets/Resources/" + relativeDirectory + ".prefab") && !scene.GetRootGameObjects().Any(x => x.name == "Overview"))
                {
                    var instance = UnityEngine.Object.Instantiate(Resources.Load(relativeDirectory)) as GameObject;
                    if (instance != null)
                    {
                        instance.name = "Overview";
                        SceneManager.MoveGameObjectToScene(instance, scene);
                    }
                }
            }

            // Adding the Overview dirties the active scene, so it is saved again. That second save
            // re-enters this handler, finds Overview present and reaches the dialog.
            if (SceneManager.GetActiveScene().isDirty)
            {
                EditorSceneManager.SaveScene(SceneManager.GetActiveScene());
                return;
            }

            if (!CourseHelper.IsSaveDialogueSuppressed())
            {
                EditorUtility.DisplayDialog("Success", "Your course has been saved.", "Close");
            }
        }

        private static void SceneIsSaving(Scene scene, string path)
        {
            if (!scene.IsValid()) { return; }

            // Modify all cached values to appropriate values  
            var cachedStateSystem = UnityEngine.GameObject.FindObjectOfType<CachedStateSystem>();
            // Empty steps are dropped and the current step is re-cached before saving, so the
            // stored step data matches the scene.
            if (cachedStateSystem != null)
            {
                cachedStateSystem.RemoveEmptySteps();
                var course = cachedStateSystem.GetComponent<Course>();
                course.OnValidate();
                cachedStateSystem.CacheStep(CachedStateSystem.currentStepId);
            }

            // Objects tagged EditorOnly are destroyed, so they are removed from the open scene and
            // not just left out of the file.
            foreach (var go in GameObject.FindGameObjectsWithTag("EditorOnly"))
            {
                GameObject.DestroyImmediate(go);
            }

            var courseComponent = GameObject.FindObjectOfType<Course>();
            if (courseComponent != null)
            {
                courseComponent.SetStepIndex();
            }

            var modelManager = GameObject.FindObjectOfType<ModelManager>();
            if (modelManager != null)
            {
                modelManager.UpdateCalculatedPivotPositionsWith(modelManager.gameObject);
            }

            // If CourseModule component is nowhere to be found within the scene move forward !
            // This will only ever trigger if someone attempts to manually remove the CourseModule component from the scene.
            if (GameObject.FindObjectOfType<CourseModule>() == null)
            {
                foreach (var root in scene.GetRootGameObjects())
                {
                    // The name match ignores case, so a root called "Module" or "MODULE" also gets
                    // the component.
                    if (root.transform.name.ToLower() == "module")
                    {
                        root.AddComponent<CourseModule>();
                    }
                }
            }

            var courseRoomComponent = GameObject.FindObjectOfType<CourseRoom>();

            if (courseRoomComponent == null)
            {
                return;
            }

            // Without a ModelManager the room keeps its bounds; the static flags below still apply.
            var bounds = modelManager != null ? ModelManager.GetCollectedModelsBounds(modelManager.gameObject) : courseRoomComponent.modelsBounds;
            courseRoomComponent.modelsBounds = bounds;

            // The room root and every descendant except those with the three UI anchor tags are
            // marked static.
            courseRoomComponent.gameObject.isStatic = true;

            foreach (var t in courseRoomComponent.gameObject.GetComponentsInChildren<Transform>(true))
            {
                if (
                    !t.CompareTag("ui_attachments_anchor") &&
                    !t.CompareTag("ui_steps_anchor") &&
                    !t.CompareTag("ui_proctoring_anchor") &&
                    t.gameObject != null
                )
                {
                    t.gameObject.isStatic = true;
                }
            }
        }
        public static PreviewCamera AddPreviewCameraIfMissing(Scene scene)
        {
            // Returns null for an invalid scene; otherwise it searches all roots, including
            // inactive children, for an existing PreviewCamera.
            if (!scene.IsValid()) return null;

            PreviewCamera previewCam = null;

            foreach (var root in scene.GetRootGameObjects())
            {
                var comp = root.GetComponentInChildren<PreviewCamera>(true);
                if (comp != null)
                {
                    previewCam = comp;
                    break;
                }
            }

            if (previewCam != null)
            {
                return previewCam;
            }

            // When none is found, the DoNotTouch prefab is loaded from Resources and moved into
            // this scene.
            var asset = Resources.Load("EditorAssets/DoNotTouch");
            if (asset == null)
            {
                return previewCam;
            }

            var instance = UnityEngine.Object.Instantiate(asset) as GameObject;
            if (instance == null)
            {
                return null;
            }

            instance.transform.name = "DoNotTouch";
            SceneManager.MoveGameObjectToScene(instance, scene);

            return previewCam;
        }

        private static bool VersionCheck(string version)
        {
            // Only the exact string "1.0.0" passes; "1.0.1", an empty string or any other version
            // returns false.
            switch (version)
            {
                case "1.0.0":
                    return true;
                case "1.0.1":
                    return false;
                default:
                    return false;
            }
        }

        private static void UnityIsClosing()
        {
            // On editor quit, the duplicating and loaded flags are cleared and the ElriVan windows
            // are closed, so the next session starts without a loaded course.
            CourseHelper.SetCourseNotDuplicating();
            CourseHelper.SetCourseUnloaded();
            CourseHelper.CloseElriVanWindows();
        }
    }
}
