/*
 * Creates a new, empty course once a name is known and the user confirms. It makes a fresh GUID,
 * creates the course folder with Prefabs and Media subfolders, and opens an empty scene. It then
 * records the GUID, editor version and name through CourseHelper and writes the course node file.
 * Finally it builds a Module hierarchy with Course, Models, Room and Lighting children and saves
 * the scene to the course's scene path. CourseNameWindow starts this by storing the name in
 * PlayerPrefs and setting hasTriggered before calling New_Course.
 */
using BriraDor.Unity.Elements.Runtime.Core.Models;
using UnityEngine;
using UnityEditor;
using System;
using BriraDor.Unity.Elements.Runtime.Course;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BriraDor.Unity.Elements.Editor
{
    [ExecuteInEditMode]
    public class NewCourse : UnityEditor.Editor
    {
        /// <summary>
        /// Set by CourseNameWindow after a valid name is entered and cleared by CreateNewCase once
        /// it proceeds, so each name entry allows one build.
        /// </summary>
        public static bool hasTriggered = false;

        public static void New_Course()
        {
            string savedCaseName = PlayerPrefs.GetString(PlayerPrefKeys.COURSE_NAME);
            
            // With no saved name and no fresh entry, the name window opens; otherwise the user
            // must confirm before the scene is emptied.
            if (String.IsNullOrEmpty(savedCaseName) && !hasTriggered)
            {
                CourseNameWindow.Init();
            }
            else
            {
                bool choice = EditorUtility.DisplayDialog("Warning!", "Creating a new case will empty the current scene. Create new case?", "Yes", "No");

                if (choice == true)
                {
                    CreateNewCase(hasTriggered, savedCaseName);
                }
            }
        }

        public static void CreateNewCase(bool triggered, string courseName)
        {
            // A call that did not start from the name window clears the saved name and reopens
            // that window instead of building, so the course gets a newly entered name.
            if (triggered)
            {
                hasTriggered = false;
            }
            else
            {
                PlayerPrefs.SetString(PlayerPrefKeys.COURSE_NAME, null);
                CourseNameWindow.Init();
                
                return;
            }
            
            // The GUID fills the [GUID] placeholder in COURSE_PATH, names the scene, and becomes
            // the course id and metadata IdString, which ties the folder, scene and node file
            // together.
            Guid caseGuid = Guid.NewGuid();
            
            //create directories 
            CreateCourseDirectories(CoursePathHelper.COURSE_PATH.Replace("[GUID]", caseGuid.ToString()));
            
            // Create new scene
            CreateNewCourseScene(caseGuid.ToString());
            
            // Set loaded case GUID
            CourseHelper.SetCourseGUID(caseGuid.ToString());
            CourseHelper.SetCourseEditorVersion(CourseHelper.LatestEditorVersion());
            // Set loaded case name
            CourseHelper.SetName(courseName);

            CourseHelper.SetCourseLoaded();
            
            // Create properties 
            NodeMetaData metaData = new NodeMetaData
            {
                DataType = "COURSE",
                IdString = caseGuid.ToString(),
                EditorVersion = CourseHelper.LatestEditorVersion()
            };

            Node courseNode = new Node
            {
                Name = courseName,
                MetaData = metaData
            };

            // Save case properties to the course folder
            string coursePath = CoursePathHelper.COURSE_PATH.Replace("[GUID]", caseGuid.ToString());

            // Blocks until the node file is written, so the file exists before the scene is built
            // and saved.
            Task.Run(() => WriteLocalNode(courseNode, coursePath)).GetAwaiter().GetResult();

            var module = new GameObject("Module");
            module.AddComponent<CourseModule>();

            // Create the course prefab, automatically add script and set default values
            var courseGameObject = new GameObject("Course");
            courseGameObject.transform.parent = module.transform;
            // The course starts with one empty Step and the new GUID as its id.
            var course = courseGameObject.AddComponent<Course>();
            course.id = caseGuid;
            course.steps = new List<Step> { new Step() };

            // Create the model manager
            var modelGameObject = new GameObject("Models");
            modelGameObject.transform.parent = module.transform;
            modelGameObject.AddComponent<ModelManager>();

            // Create the anchors and room
            GameObject roomGameObject = new GameObject("Room");
            roomGameObject.transform.parent = module.transform;
            CourseRoom room = roomGameObject.AddComponent<CourseRoom>();
            // The room's BoxCollider is switched off; this relies on one being present once
            // CourseRoom is added.
            roomGameObject.GetComponent<BoxCollider>().enabled = false;

            GameObject stepInformationPanel = AssetDatabase.LoadAssetAtPath<GameObject>(
                "Assets/Resources/EditorAssets/StepInformationPanel.prefab");

            // Each editor prefab below is optional: a missing asset is skipped without a message,
            // and a spawned panel is parented to the room and linked to the matching anchor field.
            if (stepInformationPanel != null)
            {
                var spawnInformationPanel = Instantiate(stepInformationPanel, roomGameObject.transform);
                if (spawnInformationPanel != null)
                {
                    room.stepInformationAnchorObj = spawnInformationPanel;
                }
            }
            
            GameObject attachment = AssetDatabase.LoadAssetAtPath<GameObject>(
                "Assets/Resources/EditorAssets/AttachmentPanel.prefab");

            if (attachment != null)
            {
                var spawnAttachment = Instantiate(attachment, roomGameObject.transform);
                if (spawnAttachment != null)
                {
                    room.stepAttachmentsAnchorObj = spawnAttachment;
                }
            }

            var proctoringPanel = AssetDatabase.LoadAssetAtPath<GameObject>(
                "Assets/Resources/EditorAssets/ProctoringPanel.prefab");

            if (proctoringPanel != null)
            {
                var proctoringClone = Instantiate(proctoringPanel, roomGameObject.transform);
                if (proctoringClone != null)
                {
                    room.proctoringAnchorObj = proctoringClone;
                }
            }

            var vrPosition = AssetDatabase.LoadAssetAtPath<GameObject>(
                "Assets/Resources/EditorAssets/VRPosition.prefab");

            if (vrPosition != null)
            {
                // The VR position prefab is spawned under the room but is not stored on it.
                Instantiate(vrPosition, roomGameObject.transform);
            }

            // Create the lighting
            var lightingGameObject = new GameObject("Lighting");
            lightingGameObject.transform.parent = module.transform;

            // Set and save the scene
            EditorSceneManager.SaveScene(SceneManager.GetActiveScene(),
                CoursePathHelper.CourseScenePath(caseGuid.ToString(), true));

            // Select the course object in the editor
            Selection.activeGameObject = courseGameObject;
        }

        private static async Task WriteLocalNode(Node node, string path)
        {
            await node.WriteLocalNodeAsync(path);
        }

        private static void CreateCourseDirectories(string coursePath)
        {
            if (!Directory.Exists(coursePath))
            {
                Directory.CreateDirectory(coursePath);
            }

            if (!Directory.Exists(coursePath + "/Prefabs"))
            {
                Directory.CreateDirectory(coursePath + "/Prefabs");
            }

            if (!Directory.Exists(coursePath + "/Media"))
            {
                Directory.CreateDirectory(coursePath + "/Media");
            }
            
            // Refresh makes the asset database pick up the newly created folders.
            AssetDatabase.Refresh();
        }
        
        /// <summary>
        /// Removes every (Clone) occurrence, e.g. Panel(Clone) becomes Panel.
        /// </summary>
        public static string CleanNameOfClone(string name)
        {
            return name.Replace("(Clone)", "");
        }

        static void CreateNewCourseScene(string caseGuid)
        {
            var scene = EditorSceneManager.NewScene(NewSceneSetup.EmptyScene, NewSceneMode.Single);
            scene.name = caseGuid;
            // The empty scene becomes active, so the new GameObjects land in it and the SaveScene
            // call at the end saves it.
            SceneManager.SetActiveScene(scene);
        }
    }
}
