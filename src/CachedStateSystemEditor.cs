/*
 * A custom inspector for CachedStateSystem adds a Scene view overlay for moving between course
 * steps. From that overlay the user can record the scene camera pose and VR panel poses into the
 * current step, change the scene field of view, and open preview windows. The static loaded flag
 * lets Init hook the Scene view callback once across inspector instances, until the system's
 * destroy event clears it. Step changes go through GoToStep: Save caches the state of the step
 * being left, then the new step is loaded and its camera and details panel are applied.
 * AnimationWindowHelper resolves an editor type by reflection, and CategoriesUI is an Odin table
 * of category nodes fetched asynchronously.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BriraDor.Unity.Elements.Runtime.Tools;
using BriraDor.Unity.Elements.Runtime.Course;
using UnityEditor;
using UnityEditor.SceneManagement;
using BriraDor.Unity.Elements.Runtime.Settings;

using TMPro;

namespace BriraDor.Unity.Elements.Editor
{
    [CustomEditor(typeof(CachedStateSystem))]
    public class CachedStateSystemEditor : UnityEditor.Editor
    {
        /// <summary>
        /// Popup selection. GoToStep uses it directly as a key into system.stepIds, so the popup
        /// position and the key agree when keys run from zero with no gaps.
        /// </summary>
        private int index;
        public Texture backgroundTexture;
        public Texture2D settingsWheelImage;
        public AuthoringSettings TelraFenSettings;

        /// <summary>
        /// Slider value in the range 5 to 80, pushed into the drawing Scene view on every GUI pass.
        /// SceneCameraSetup overwrites it from the step, and RecordCameraFrame converts it back
        /// into a camera FOV.
        /// </summary>
        float sceneFOV = 60;

        private Course course;
        private CachedStateSystem system;
        
        /// <summary>
        /// Static, so it is shared by every instance of this editor. A second inspector opening
        /// does not rerun Init until UnregisterSceneUI resets it.
        /// </summary>
        public static bool loaded = false;
        public GUISkin cameraSkin;
        public GUISkin copySkin;

        private StepDetailsEditor infoPanel;

        void OnEnable()
        {
            if (!loaded)
            {
                Init();
            }
           
            
        }

        public void Init()
        {
            // Removing before adding keeps exactly one subscription even if Init runs again while
            // one is still attached.
            SceneView.duringSceneGui -= CustomOnSceneGUI;
            SceneView.RepaintAll();
            SceneView.duringSceneGui += CustomOnSceneGUI;
            loaded = true;


            // Requires a CachedStateSystem in the open scenes; otherwise system is null and the
            // GetComponent call below throws.
            system = FindObjectOfType<CachedStateSystem>();
            course = system.GetComponent<Course>();
            infoPanel = FindObjectOfType<StepDetailsEditor>();
            // When the system is destroyed, the overlay is detached and loaded is cleared, so the
            // next OnEnable reinitialises against the new system.
            system.OnDestroyEvent += UnregisterSceneUI;
            ReloadCase();
        }

        private void UnregisterSceneUI()
        {
            SceneView.duringSceneGui -= CustomOnSceneGUI;
            loaded = false;
        }


        /// <summary>
        /// Runs on every Scene view GUI pass. It first resyncs to the first step if the static
        /// current id is empty or no longer names a step in the course, then draws the overlay in a
        /// 150 by 220 area at (20, 20).
        /// </summary>
        void CustomOnSceneGUI(SceneView scene)
        {
            if (string.IsNullOrEmpty(CachedStateSystem.currentStepId))
            {
                ReloadCase();
            }

            if (!course.steps.Any(x => x.idString == CachedStateSystem.currentStepId))
            {
                ReloadCase();
            }

            Handles.BeginGUI();
            GUILayout.BeginArea(new Rect(20, 20, 150, 220));
            EditorGUILayout.BeginVertical();

            GUI.Box(new Rect(0, 0, 220, 220), backgroundTexture);
            GUILayout.Space(10);
            GUI.color = Color.black;

            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            // Reverse lookup from step id to key, shown one-based. If no value matches, the
            // default pair has key 0, so the label reads 1.
            GUILayout.Label("Current Step: " + (system.stepIds.FirstOrDefault(x => x.Value == CachedStateSystem.currentStepId).Key + 1));
            GUILayout.FlexibleSpace();

            GUI.color = Color.white;
            if (GUILayout.Button(settingsWheelImage, GUIStyle.none, GUILayout.Height(20), GUILayout.Width(20)))
            {
                Selection.activeObject = TelraFenSettings;
            }
            GUI.color = Color.black;
            GUILayout.Space(10);
            GUILayout.EndHorizontal();
          
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            // The two resync checks at the top of this method are what make a matching step
            // expected here.
            GUILayout.Label("Title: " + course.steps.FirstOrDefault(x => x.idString == CachedStateSystem.currentStepId).slideText);
            GUILayout.EndHorizontal();
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            GUILayout.FlexibleSpace();
            GUILayout.Label("Choose Step");
            GUI.color = Color.white;
            GUILayout.FlexibleSpace();
            // Options are the keys plus one as strings; for example, keys 0, 1, 2 show as "1",
            // "2", "3".
            index = EditorGUILayout.Popup(index, system.stepIds.Keys.Select(x => (x + 1).ToString()).ToArray());
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            if (GUILayout.Button("Go to Step"))
            {
                GoToStep(index);
            }
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            GUI.color = Color.black;
            GUILayout.Label("FoV");
            GUI.color = Color.white;
            sceneFOV = EditorGUILayout.Slider(sceneFOV, 5, 80);
            GUILayout.EndHorizontal();
            // Applied on every pass, so while the overlay is active the slider value replaces any
            // FOV set on this Scene view by other means.
            SceneView.currentDrawingSceneView.cameraSettings.fieldOfView = sceneFOV;
            GUILayout.Space(10);


            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            if (GUILayout.Button("Prev"))
            {
                // With currentStepIndex at 0, Prev does nothing.
                if (CachedStateSystem.currentStepIndex > 0)
                {
                    GoToStep(CachedStateSystem.currentStepIndex - 1);
                }
            }
            GUILayout.FlexibleSpace();

            var recordButton = new GUIStyle(cameraSkin.button);
            if (GUILayout.Button("", recordButton))
            {
                // Stores the scene camera pose and projection into the step whose id sits at the
                // current index.
                RecordCameraFrame(system.stepIds[CachedStateSystem.currentStepIndex]);
            }
           GUILayout.FlexibleSpace();

            if (GUILayout.Button("Next"))
            {
                // Example: with 5 step ids and index 4, the condition 4 < 4 fails and Next is
                // ignored.
                if (CachedStateSystem.currentStepIndex < system.stepIds.Count - 1)
                {
                    GoToStep(CachedStateSystem.currentStepIndex + 1);
                }
            }
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            if (GUILayout.Button("M"))
            {
                // The "M" button opens the mobile preview and the "D" button opens the desktop
                // preview; both first apply the step's camera through SceneCameraSetup.
                PreviewCamera(true);
            }
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("VR"))
            {
                RecordVRPanels(CachedStateSystem.currentStepId);
            }
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("D"))
            {
                PreviewCamera(false);
            }
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            EditorGUILayout.EndVertical();
            GUILayout.EndArea();


            // Anchored 50 pixels in from the bottom-right corner of the Scene camera's pixel
            // rectangle.
            GUILayout.BeginArea(new Rect(SceneView.currentDrawingSceneView.camera.pixelWidth - 50, SceneView.currentDrawingSceneView.camera.pixelHeight - 50, 150, 220));
            var copyButton = new GUIStyle(copySkin.button);
            if (GUILayout.Button("", copyButton))
            {
                CopyCachedStateWindow.ShowWindow(system);
            }
            GUILayout.EndArea();
            Handles.EndGUI();
            // Forcing a repaint on each pass keeps the overlay and the slider-driven FOV updating
            // continuously.
            SceneView.RepaintAll();
        }

        /// <summary>
        /// Applies a step's stored camera to the preview camera and the last active Scene view,
        /// then poses the VR panels. It returns at once if the id matches no step.
        /// </summary>
        void SceneCameraSetup(string currentStepId)
        {
            var step = course.steps.FirstOrDefault(x => x.idString == currentStepId);
            

            if (step == null) return;

            PreviewCamera previewCamera = FindObjectOfType<PreviewCamera>();
            if (previewCamera == null)//fixes an error when previewcamera missing from room
            {
                previewCamera = SceneCourseWatcher.AddPreviewCameraIfMissing(SceneManager.GetActiveScene());
            }

            SceneView sceneView = SceneView.lastActiveSceneView;
            // Built fresh with fixed speed and clip planes; it is only assigned to the Scene view
            // in the non-focus branch below.
            SceneView.CameraSettings settings = new SceneView.CameraSettings
            {
                speed = .5f,
                nearClip = .1f,
                farClip = 1000
            };

            sceneView.orthographic = step.cameraSettings.orthographic;
            sceneView.camera.orthographicSize = step.cameraSettings.orthographicSize;

            // If no preview camera could be found or added, only the Scene view's orthographic
            // state has been changed at this point.
            if (previewCamera == null) return;
            previewCamera.targetCamera.orthographic = step.cameraSettings.orthographic;
            previewCamera.targetCamera.orthographicSize = step.cameraSettings.orthographicSize;
            previewCamera.targetCamera.nearClipPlane = .1f;
            previewCamera.targetCamera.farClipPlane = 1000;

            //Check if animated
            if (step.cameraSettings.cameraClip == null)
            {
                Transform cameraTransform = previewCamera.transform;
                cameraTransform.position = step.cameraSettings.position;
                cameraTransform.rotation = step.cameraSettings.rotation;
                previewCamera.targetCamera.fieldOfView = step.cameraSettings.fov;
                // The stored FOV is a camera value, so it is converted to the Scene view
                // convention before it is placed in the settings and the slider.
                settings.fieldOfView = CameraToSceneViewFOV(previewCamera.targetCamera.fieldOfView);

                sceneFOV = settings.fieldOfView;
            }
            else
            {
                // Sampling at the clip's length puts both the preview camera and the Scene camera
                // at the clip's final pose.
                step.cameraSettings.cameraClip.SampleAnimation(previewCamera.gameObject, step.cameraSettings.cameraClip.length);
                step.cameraSettings.cameraClip.SampleAnimation(sceneView.camera.gameObject, step.cameraSettings.cameraClip.length);
            }

            //Look at the orientation of the camera and not the forward vector to also carry the roll at 0 to make it look upright
            if (sceneView != null && !step._CameraFocus)
            {
                if (!step.cameraSettings.orthographic)
                {
                    // The pivot is placed ahead of the camera so the Scene view eye lands near the
                    // preview camera. Example: at a field of view of 60, sin(30°) is 0.5, so the
                    // multiplier is 2 and the pivot sits 20 units along forward, with a size of
                    // 10.
                    var sceneViewDistanceMultiplier = 1 / Mathf.Sin(Mathf.Deg2Rad * settings.fieldOfView * 0.5f);
                    sceneView.LookAt(previewCamera.transform.position + (previewCamera.transform.forward * 10 * sceneViewDistanceMultiplier),
                        previewCamera.transform.rotation,
                        10);
                }
                else
                {
                    // The orthographic size is passed through the inverse conversion to get
                    // LookAt's size argument. Example: at aspect 1 and size 5, tan(2.5°) ≈ 0.0437;
                    // divided by 0.7071 this gives ≈ 0.0618, and the result is ≈ 7.07.
                    var invertedGetWeirdUnityFov = GetWeirdUnityFOVInverse(step.cameraSettings.orthographicSize);
                    sceneView.LookAt(previewCamera.transform.position, previewCamera.transform.rotation, invertedGetWeirdUnityFov, step.cameraSettings.orthographic, true);
                }


                sceneView.cameraSettings = settings;
            }
            else
            {
                // Steps with _CameraFocus keep the current Scene view camera; only the FOV values
                // reset to 60, and the settings are not applied.
                settings.fieldOfView = 60;
                sceneFOV = 60;
            }


            var courseRoom = FindObjectOfType<CourseRoom>();

            // Panel posing is skipped when there is no CourseRoom or when the step uses camera
            // focus.
            if (courseRoom == null || step._CameraFocus) return;

            // Preview VR panels if they exist in the scene
            LayoutElement mainStepPanelLayout = null;
            // Picks the first LayoutElement under the info anchor whose name contains
            // "mainsteppanel" in any letter case. It is passed only with the info panel, so only
            // that panel's height is updated.
            foreach (LayoutElement uiLayout in courseRoom.stepInformationAnchorObj.GetComponentsInChildren<LayoutElement>())
            {
                if (uiLayout.transform.name.ToLower().Contains("mainsteppanel"))
                {
                    mainStepPanelLayout = uiLayout;
                    break;
                }
            }

            PreviewVRPanel(step.cameraSettings.infoPanelTransform, courseRoom.stepInformationAnchorObj, step, mainStepPanelLayout);

            PreviewVRPanel(step.cameraSettings.attachmentPanelTransform, courseRoom.stepAttachmentsAnchorObj, step, null);

            PreviewVRPanel(step.cameraSettings.proctorPanelTransform, courseRoom.proctoringAnchorObj, step, null);
        }

        /// <summary>
        /// Copies the current anchor transforms back into the step's stored panel transforms.
        /// Panels targeted by a step object setting are skipped because their pose comes from a
        /// clip.
        /// </summary>
        void RecordVRPanels(string currentStepId)
        {
            var step = this.course.steps.FirstOrDefault(x => x.idString == currentStepId);

            var courseRoom = FindObjectOfType<CourseRoom>();

            if (courseRoom != null)
            {
                // Get the main layout element if it exists before updating transforms
                LayoutElement mainStepPanelLayout = null;
                foreach (LayoutElement uiLayout in courseRoom.stepInformationAnchorObj.GetComponentsInChildren<LayoutElement>())
                {
                    if (uiLayout.transform.name.ToLower().Contains("mainsteppanel"))
                    {
                        mainStepPanelLayout = uiLayout;
                        break;
                    }
                }

                // Record the VR panel transforms

                // Info Panel
                if (!IsPanelAnimated(courseRoom.stepInformationAnchorObj, step))
                {
                    step.cameraSettings.infoPanelTransform.CopyTransform(courseRoom.stepInformationAnchorObj.transform, mainStepPanelLayout);
                }

                // Attachments Panel
                if (!IsPanelAnimated(courseRoom.stepAttachmentsAnchorObj, step))
                {
                    step.cameraSettings.attachmentPanelTransform.CopyTransform(courseRoom.stepAttachmentsAnchorObj.transform, null);
                }

                // Proctor Panel
                if (!IsPanelAnimated(courseRoom.proctoringAnchorObj, step))
                {
                    step.cameraSettings.proctorPanelTransform.CopyTransform(courseRoom.proctoringAnchorObj.transform, null);
                }


            }
            // Marks the scenes dirty so the changed step data is saved with the scene.
            EditorSceneManager.MarkAllScenesDirty();
        }

        void RecordCameraFrame(string currentStepId)
        {
            var step = course.steps.FirstOrDefault(x => x.idString == currentStepId);
            var sceneView = SceneView.lastActiveSceneView;

            if (sceneView != null && step != null)
            {
                Transform cameraTransform = sceneView.camera.transform;
                // Clearing _CameraFocus makes SceneCameraSetup use this recorded pose instead of
                // leaving the Scene view alone.
                step._CameraFocus = false;
                step.cameraSettings.position = cameraTransform.position;
                step.cameraSettings.rotation = cameraTransform.rotation;
                // The slider holds a Scene view FOV, so it is converted back to a camera FOV
                // before storing.
                step.cameraSettings.fov = SceneViewtoCameraFOV(sceneFOV);
                step.cameraSettings.orthographic = sceneView.orthographic;
                step.cameraSettings.orthographicSize = sceneView.camera.orthographicSize;

            }
            EditorSceneManager.MarkAllScenesDirty();
        }

        void PreviewCamera(bool mobile)
        {
            // Reads TelraFenSettings, so that field must be assigned before either preview button
            // is used.
            var title = mobile ? "Mobile Preview: " + TelraFenSettings.phonePreview.ToString() : "Desktop Preview: " + TelraFenSettings.desktopPreview.ToString();

            var camera = FindObjectOfType<PreviewCamera>();
            if (camera == null)
            {
                camera = SceneCourseWatcher.AddPreviewCameraIfMissing(SceneManager.GetActiveScene());
            }

            // Runs after the preview camera is ensured, so the window shows the step's framing.
            SceneCameraSetup(CachedStateSystem.currentStepId);

            if (camera == null) return;

            PreviewWindow.ShowWindow(title, camera.targetCamera, mobile);
        }

        /// <summary>
        /// Writes the step title and instructions into the scene's StepDetailsEditor. It returns
        /// quietly if the panel, the step, or either text field is missing.
        /// </summary>
        void SetUpPanel(string currentStepId)
        {
            var courseDetailsPanel = FindObjectOfType<StepDetailsEditor>();

            if (courseDetailsPanel == null)
                return;
            var step = course.steps.FirstOrDefault(x => x.idString == currentStepId);

            if (step == null) return;

            if (courseDetailsPanel.TitleStep == null || courseDetailsPanel.StepText == null)
                return;

            courseDetailsPanel.TitleStep.text = step.titleText;
            courseDetailsPanel.StepText.text = step.stepInstructions;

        }

        void GoToStep(int stepIndex)
        {
            // Save caches the scene under the current id, so it must run before that id changes;
            // otherwise the old scene state would be cached under the new step.
            Save();

            // stepIndex is used as a key; a value that is not in stepIds throws here before any
            // state changes.
            CachedStateSystem.currentStepId = system.stepIds[stepIndex];
            CachedStateSystem.currentStepIndex = stepIndex;
            system.LoadStep(CachedStateSystem.currentStepId);
            
            SceneCameraSetup(CachedStateSystem.currentStepId);
            SetUpPanel(CachedStateSystem.currentStepId);
            // infoPanel is found once in Init, so a StepDetailsEditor added later stays unseen;
            // without one there is no height to update.
            if (infoPanel != null) infoPanel.UpdateHeight();
            EditorApplication.RepaintHierarchyWindow();
            EditorApplication.DirtyHierarchyWindowSorting();

            EditorSceneManager.MarkAllScenesDirty();
        }
        
        /// <summary>
        /// Lighter than GoToStep: there is no Save, camera setup or panel update. The caller
        /// supplies both the index and the id, and they are stored as given without checking that
        /// they match.
        /// </summary>
        public void QuickGoToStep(int stepIndex, string stepIdString)
        {
            if (string.IsNullOrEmpty(stepIdString) || !IndexInBounds(stepIndex))
            {
                return;
            }
            
            try
            {
                CachedStateSystem.currentStepId = stepIdString;
                CachedStateSystem.currentStepIndex = stepIndex;
                system.LoadStep(stepIdString);
            }
            catch (Exception ex)
            {
                // The exception is written with Console.WriteLine and then rethrown, so the caller
                // still receives it.
                Console.WriteLine(ex);
                throw;
            }
        }

        bool IndexInBounds(int stepIndex)
        {
            int steps = system.stepIds.Count;
            // Example: with 3 ids, indices 0 to 2 pass and 3 or -1 are rejected.
            return stepIndex >= 0 && stepIndex < steps;
        }
        /// <summary>
        /// Replaces the editor selection with the target objects of the current step's labels;
        /// nothing happens if the current id matches no step.
        /// </summary>
        void SelectLabelObjects()
        {
            var step = system.GetComponent<Course>().steps.FirstOrDefault(x => x.idString == CachedStateSystem.currentStepId);
            if (step == null)
                return;

            List<GameObject> objs = new List<GameObject>();
            foreach (CourseLabel label in step.labels)
            {
                objs.Add(label.target);
            }
            Selection.objects = objs.ToArray();
        }

        /// <summary>
        /// For a portrait Scene view (aspect below 1), the slider value is treated as horizontal
        /// and converted to vertical; landscape values pass through. Example: at aspect 0.5, 60
        /// becomes about 98.2. It reads currentDrawingSceneView, which the callers here reach from
        /// the Scene GUI callback.
        /// </summary>
        float SceneViewtoCameraFOV(float sceneFOV)
        {
            if (SceneView.currentDrawingSceneView.camera.aspect < 1)
            {
                return Camera.HorizontalToVerticalFieldOfView(sceneFOV, SceneView.currentDrawingSceneView.camera.aspect);
            }
            else return sceneFOV;
        }

        float CameraToSceneViewFOV(float cameraFOV)
        {
            if (SceneView.currentDrawingSceneView.camera.aspect < 1)
            {
                // The inverse of SceneViewtoCameraFOV; at aspect 0.5, about 98.2 returns to 60.
                return Camera.VerticalToHorizontalFieldOfView(cameraFOV, SceneView.currentDrawingSceneView.camera.aspect);
            }
            else return cameraFOV;
        }

        float GetVerticalFOV(float aspectNeutralFOV)
        {
            float aspect = 1;
            if (SceneView.currentDrawingSceneView.camera.aspect < 1)
            {
                aspect /= SceneView.currentDrawingSceneView.camera.aspect;
            }

            // The half-angle tangent is scaled by 1 over aspect in portrait only. Example: at
            // aspect 0.5, tan(30°) × 2 ≈ 1.155, which gives about 98.2 degrees.
            return Mathf.Atan(Mathf.Tan(aspectNeutralFOV * 0.5f * Mathf.Deg2Rad) * aspect) * 2 * Mathf.Rad2Deg;
        }

        float GetWeirdUnityFOV(float aspectNeutralFOV)
        {
            //Factor (sqrt(2)/2) deals with corners by splitting the diff between the sensor diagonal 
            //     and the sensor width or height (whichever is greater)
            float sensorFactor = Mathf.Sqrt(2f) / 2f;

            // Example: at aspect 1 and 90 degrees, tan(45°) × 0.7071 = 0.7071, which gives about
            // 70.53 degrees.
            return Mathf.Atan(Mathf.Tan(aspectNeutralFOV * 0.5f * Mathf.Deg2Rad) * sensorFactor / Mathf.Sqrt(SceneView.currentDrawingSceneView.camera.aspect)) * 2 * Mathf.Rad2Deg;
        }

        float GetWeirdUnityFOVInverse(float aspectNeutralFOV)
        {
            //Factor (sqrt(2)/2) deals with corners by splitting the diff between the sensor diagonal 
            //     and the sensor width or height (whichever is greater)
            float sensorFactor = Mathf.Sqrt(2f) / 2f;

            // Undoes GetWeirdUnityFOV; at aspect 1, 70.53 maps back to 90.
            return Mathf.Atan(Mathf.Tan(aspectNeutralFOV * 0.5f * Mathf.Deg2Rad) * Mathf.Sqrt(SceneView.currentDrawingSceneView.camera.aspect)/sensorFactor) * 2 * Mathf.Rad2Deg;
        }

        /// <summary>
        /// True when any of the step's object settings targets this panel; a null settings list
        /// counts as not animated.
        /// </summary>
        private bool IsPanelAnimated(GameObject panel, Step step)
        {
            bool result = false;

            if (step.objectSettings == null) return result;

            foreach (StepObjectSetting tool in step.objectSettings)
            {
                if (tool.target == panel)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Preview VR panel transformation in the scene view
        /// </summary>
        private void PreviewVRPanel(VRPanelTransform panelData, GameObject panel, Step step, LayoutElement infoLayoutElement)
        {
            // Update Main Panel height if needed
            if (infoLayoutElement != null)
            {
                // Always reads the info panel's stored height, which is correct because the layout
                // element is passed only together with the info panel.
                infoLayoutElement.minHeight = step.cameraSettings.infoPanelTransform.layoutElementPrefHeight;
            }

            // A static panel takes its stored position, rotation and scale directly.
            if (!IsPanelAnimated(panel, step))
            {
                Transform panelTransform = panel.transform;
                panelTransform.position = panelData.position;
                panelTransform.rotation = panelData.rotation;
                panelTransform.localScale = panelData.scale;
                return;
            }

            foreach (StepObjectSetting tool in step.objectSettings)
            {
                if (tool.target == panel)
                {
                    // An animated panel is posed at the end of the first matching clip instead.
                    tool.objectClip.SampleAnimation(panel, tool.objectClip.length);
                    return;
                }
            }
        }

        /// <summary>
        /// Order matters: empty steps are pruned and the course is validated before the current
        /// step's scene state is cached under the current id.
        /// </summary>
        public void Save()
        {
            system.RemoveEmptySteps();
            system.GetComponent<Course>().OnValidate();
            system.CacheStep(CachedStateSystem.currentStepId);
        }

        public void ReloadCase()
        {
            // Rebuilds the id map and returns to the first step. This needs a key 0 in stepIds,
            // otherwise the lookup below throws.
            system.UpdateSteps();
            CachedStateSystem.currentStepIndex = 0;
            index = 0;
            CachedStateSystem.currentStepId = system.stepIds[index];
            system.LoadStep(CachedStateSystem.currentStepId);
        }
    }

    /// <summary>
    /// Resolves the editor's AnimationWindow type through its assembly-qualified name and caches it
    /// in a static field. A null result is not cached, so the lookup is tried again on the next
    /// call.
    /// </summary>
    public class AnimationWindowHelper
    {
        static Type animationWindowType;


        private static Type GetAnimationWindowType()
        {
            if (animationWindowType == null)
            {
                animationWindowType = Type.GetType("UnityEditor.AnimationWindow,UnityEditor");
            }
            return animationWindowType;
        }
    }
    
    
    
    /// <summary>
    /// Odin draws the list as a read-only table. OnInspectorInit calls ResetState, which replaces
    /// the list once the asynchronous node fetch finishes.
    /// </summary>
    [HideLabel]
    [HideReferenceObjectPicker]
    public class CategoriesUI
    {
        [ShowInInspector]
        [TableList(AlwaysExpanded = true, IsReadOnly = true)]
        [OnInspectorInit("ResetState")]
        [LabelText("Categories")]
        public List<CategoryTableItem> CategoryTableList = new List<CategoryTableItem>();

        public async Task ResetState()
        {
            try
            {
                    List<Runtime.Core.Models.Node> list = await BriraDor.Unity.Elements.Runtime.Core.Models.Node.GetNodesByMetaDataAsync(Runtime.Core.Models.CategoryMetaData.DataType);
                    // A null result gives an empty table. Each row receives Remove so it can take
                    // itself out of this list.
                    CategoryTableList = list == null
                        ? new List<CategoryTableItem>()
                        : list.Select(i => new CategoryTableItem(this, i, Remove)).ToList();
            }
            catch
            {
                // On any failure the dialog is shown and the previous list is kept.
                EditorUtility.DisplayDialog("Error", "Error getting categories", "Ok");
            }
        }

        private void Remove(CategoryTableItem category)
        {
            CategoryTableList.Remove(category);
        }

        [ShowInInspector]
        [Button("Add Category", ButtonSizes.Large, DrawResult = false), GUIColor(0.0f, 1f, 0.0f, 1f)]
        [PropertySpace(10, 10)]
        public void AddCategory()
        {
            if (CategoryTableList == null)
            {
                CategoryTableList = new List<CategoryTableItem>();
            }

            // The new node starts with Id 0 and a placeholder name and is added only to this
            // in-memory list.
            Runtime.Core.Models.Node node = new Runtime.Core.Models.Node() { Id = 0, Name = "NEW CATEGORY" };

            CategoryTableList.Add(new CategoryTableItem(this, node, Remove));
        }
    }
}
