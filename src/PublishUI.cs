/*
 * Runs the editor's course publishing panel. A course picked from the local list must have its
 * scene on disk; that scene is opened, and Build, Export and HeatmapScene assets are loaded or
 * created under the course path and bound to the selected node. Publishing awaits each stage in a
 * fixed order, creating the remote course node first when the course has no parent, and Reset
 * removes those assets and clears both selections. Two extension classes post and put Asset
 * records to the content service. A settings base class loads access types and updates or deletes
 * a course node.
 */
using BriraDor.Unity.Elements.Editor.Core.Auth;
using BriraDor.Unity.Elements.Editor.Heatmaps;
using BriraDor.Unity.Elements.Editor.Models;
using BriraDor.Unity.Elements.Editor.Utilities;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using static BriraDor.Unity.Elements.Runtime.Core.Auth.JwtFile;

namespace BriraDor.Unity.Elements.Editor
{
    /// <summary>
    /// The Odin inspector draws this class, and attribute expressions over _courseNode, the work
    /// objects and the heatmap flag decide what is shown or enabled.
    /// </summary>
    [HideReferenceObjectPicker, HideLabel]
    public class PublishUI
    {
        /// <summary>
        /// The remote category the course is created under. It comes from the course's parent when
        /// the course has one, or from the category list's callback otherwise.
        /// </summary>
        [SerializeField, HideInInspector]
        private Node _categoryNode;

        /// <summary>
        /// The selected course, or null when nothing is selected; null hides the action buttons and
        /// disables the category list. CreateRemoteNode can replace it with the server-created
        /// node.
        /// </summary>
        [SerializeField, HideInInspector]
        private Node _courseNode;
        /// <summary>
        /// Built from the data path and the course at selection; its FullCourseDirPath is where
        /// local node copies are written.
        /// </summary>
        [SerializeField, HideInInspector]
        private ConfigPaths _configPaths;

        /// <summary>
        /// Static, so every instance shares it; it is shown only until a course is chosen.
        /// </summary>
        [ShowInInspector,DisplayAsString,HideLabel,PropertySpace(SpaceBefore = 0, SpaceAfter = 5),HideIf("@_courseNode != null")]
        private static string CourseSelectionText = PublishConst.kFirstStepMessage;

        [SerializeField, ShowInInspector, BoxGroup(PublishConst.kFirstBoxGroup, false), PropertyOrder(1), PropertySpace(SpaceBefore = 5)]
        public SelectLocalCourselist SelectLocalCourse = new SelectLocalCourselist();

        /// <summary>
        /// Disabled until a course is selected; CourseIsSelected also locks it when the course
        /// already has a parent.
        /// </summary>
        [ShowInInspector, BoxGroup(PublishConst.kFirstBoxGroup), DisableIf("@_courseNode == null"), PropertyOrder(2), PropertySpace(SpaceBefore = 0, SpaceAfter = 5)]
        public SelectRemoteCategoryList SelectRemoteCategory = new SelectRemoteCategoryList();

        /// <summary>
        /// Each work object is a ScriptableObject asset stored under the course path and stays
        /// hidden until a Check method assigns it.
        /// </summary>
        [InlineEditor(InlineEditorModes.GUIOnly,ObjectFieldMode = InlineEditorObjectFieldModes.Hidden, Expanded = true), ShowInInspector, BoxGroup(PublishConst.kFirstBoxGroup), PropertyOrder(5), HideIf("@Build == null")]
        public Build Build;

        /// <summary>
        /// Unlike the other work objects, Publish is not made at selection; CheckPublish creates it
        /// during StartPublish, after the builds finish.
        /// </summary>
        [InlineEditor(InlineEditorModes.GUIOnly,ObjectFieldMode = InlineEditorObjectFieldModes.Hidden, Expanded = true), ShowInInspector, BoxGroup(PublishConst.kFirstBoxGroup), PropertyOrder(6), HideIf("@Publish == null")]
        public Publish Publish;

        [InlineEditor(InlineEditorModes.GUIOnly,ObjectFieldMode = InlineEditorObjectFieldModes.Hidden, Expanded = true), ShowInInspector, BoxGroup(PublishConst.kFirstBoxGroup), PropertyOrder(7), HideIf("@Export == null")]
        public Export Export;

        [InlineEditor(InlineEditorModes.GUIOnly, ObjectFieldMode = InlineEditorObjectFieldModes.Hidden, Expanded = true), ShowInInspector, BoxGroup(PublishConst.kFirstBoxGroup), PropertyOrder(8), HideIf("@HeatmapScene == null")]
        public HeatmapScene HeatmapScene;

        /// <summary>
        /// Shown while the heatmap feature is on and the heatmap scene has not yet reported its
        /// steps synced.
        /// </summary>
        [ShowInInspector, BoxGroup(PublishConst.kFirstBoxGroup), DisplayAsString, HideLabel, PropertyOrder(3), ShowIf("@_courseNode != null && _heatmapEnabled == true && !HeatmapScene._stepsSyncd"),PropertySpace(SpaceBefore = 5, SpaceAfter = 5)]
        private static string HeatmapTitle = PublishConst.kHeatmapInfo;

        /// <summary>
        /// A read-only list filled by BasicStepInfoOnLoad and passed to SyncStepHeatmapData during
        /// publishing; it is locked once the steps are synced.
        /// </summary>
        [ShowInInspector, BoxGroup(PublishConst.kFirstBoxGroup), PropertyOrder(4), ShowIf("@Steps != null && Steps.Count > 0 && _courseNode != null && _heatmapEnabled == true"),
         ListDrawerSettings(HideAddButton = true, HideRemoveButton = true, DraggableItems = false, IsReadOnly = true, ShowIndexLabels = true, ListElementLabelName = "stepName"), 
         HideReferenceObjectPicker, DisableIf("@HeatmapScene != null && HeatmapScene._stepsSyncd"), LabelText("Heatmap")]
        public List<HeatmapStepData> Steps = new List<HeatmapStepData>();

        /// <summary>
        /// Removing the handler before adding it keeps exactly one CourseIsSelected subscription,
        /// even if inspector initialisation runs more than once.
        /// </summary>
        [OnInspectorInit]
        private void CourseInit()
        {
            SelectLocalCourse.CourseSelected -= CourseIsSelected;
            SelectLocalCourse.CourseSelected += CourseIsSelected;
        }

        /// <summary>
        /// Evaluated again on each draw, so the buttons turn off while any work object is busy.
        /// </summary>
        private bool _isWorking => WorkCheck();

        /// <summary>
        /// Reads the JWT claims on every access; the result is not cached.
        /// </summary>
        private bool _heatmapEnabled => HeatmapEnabled();

        /// <summary>
        /// Each stage is awaited before the next, so the archive is ready before the builds and
        /// publishing starts only after the builds end. Heatmap scene generation is skipped if step
        /// syncing reported an error. If export or publish reports an error, the panel keeps its
        /// state; otherwise closing the success dialog resets it.
        /// </summary>
        [DisableIf("@_isWorking == true"), HideIf("@_courseNode == null"), ShowInInspector, HorizontalGroup(PublishConst.kPublishSettingsGroup), Button("Publish", ButtonSizes.Large, DrawResult = false), GUIColor(0, 1, 0), PropertyOrder(9), PropertySpace(10, 10)]
        public async void StartPublish()
        {
            // A ParentId of zero or less marks a course not yet on the server, so it is first
            // created under the chosen category.
            if (_courseNode.ParentId <= 0) await CreateRemoteNode();
            // Export must exist before step data is synced and the archive is made; Publish may
            // still be missing here and is resolved later.
            CheckExport();
            // Steps are synced before the archive is made and before the heatmap scene object is
            // generated from them.
            if (HeatmapEnabled())  await HeatmapScene.SyncStepHeatmapData(Steps);
            await Export.ArchiveForExport();
            if (HeatmapEnabled() && !HeatmapScene.DidError()) await HeatmapScene.GenerateHeatmapSceneObj();
            await Build.StartBuilds();
            // Called after the builds so the Publish asset binds to the node present after any
            // remote creation above.
            CheckPublish();
            await Publish.StartPublish();
            await Export.StartArchiveExport();
            await HeatmapScene.SubmitHeatmapSceneData();

            // Only export and publish errors are reported here; build and heatmap errors do not
            // change which dialog appears.
            if (Export.DidError() || Publish.DidError())
            {
                EditorUtility.DisplayDialog("Finished", "Course " + _courseNode.Name + " has finished with errors!", "Close ");
                return;
            }
            // Reset runs when DisplayDialog returns true for its Close button.
            if (EditorUtility.DisplayDialog("Finished", "Course " + _courseNode.Name + " has finished publishing.", "Close")) Reset();
        }

        /// <summary>
        /// The asset path is computed before anything is cleared, because clearing _courseNode
        /// first would lose the course id. Each existing work object deletes its asset through a
        /// cleanup callback, and then the steps, both lists and both nodes are cleared.
        /// </summary>
        [DisableIf("@_isWorking == true"), HideIf("@_courseNode == null"), ShowInInspector, HorizontalGroup(PublishConst.kPublishSettingsGroup), Button("Reset", ButtonSizes.Large, DrawResult = false), GUIColor(1, 0, 0), PropertyOrder(10), PropertySpace(10, 10)]
        public void Reset()
        {
            var buildAssetPath = CoursePathHelper.CoursePath(_courseNode.MetaData?.IdString);

            if (Build != null) Build.Cleanup(() =>
            {
                AssetDatabase.DeleteAsset(buildAssetPath + "/Build.asset");
                AssetDatabase.Refresh();
            });

            if (Export != null) Export.CleanUp(() =>
            {
                AssetDatabase.DeleteAsset(buildAssetPath + "/Export.asset");
                AssetDatabase.Refresh();
            });

            if (Publish != null) Publish.CleanUp(() =>
            {
                AssetDatabase.DeleteAsset(buildAssetPath + "/Publish.asset");
                AssetDatabase.Refresh();
            });

            // Unlike the other three callbacks, this one does not refresh the asset database after
            // deleting.
            if (HeatmapScene != null) HeatmapScene.CleanUp(() =>
            {
                AssetDatabase.DeleteAsset(buildAssetPath + "/HeatmapScene.asset");
            });
            Steps = null;
            SelectLocalCourse.Clear();
            _courseNode = null;
            SelectRemoteCategory.Clear();
            _categoryNode = null;
        }

        /// <summary>
        /// Requests a repaint on every inspector draw, so busy states from async work update
        /// without user input.
        /// </summary>
        [OnInspectorGUI]
        private void OnGUIUpdate()
        {
            Sirenix.Utilities.Editor.GUIHelper.RequestRepaint();
        }

        /// <summary>
        /// True while any existing work object is busy; a null object counts as idle.
        /// </summary>
        private bool WorkCheck()
        {
            if (Build != null && Build.IsBuilding) return true;
            if (Export != null && Export.IsWorking) return true;
            if (Publish != null && Publish.IsWorking) return true;
            return HeatmapScene != null && HeatmapScene.IsWorking;
        }

        /// <summary>
        /// Sets up the heatmap scene, then the build, then the export; Publish is left to
        /// StartPublish.
        /// </summary>
        private void CheckObjects()
        {
            CheckHeatmapScene();
            CheckBuild();
            CheckExport();
        }

        /// <summary>
        /// Clears the chosen category too, as Reset does, so a later course is not created under it.
        /// </summary>
        private void EncounteredErrorReset()
        {
            SelectRemoteCategory.Clear();
            _categoryNode = null;
            SelectLocalCourse.Clear();
            _courseNode = null;
            _configPaths = null;
        }

        /// <summary>
        /// Handles a pick from the local course list; a null or unnamed node is ignored. The scene
        /// must exist and is opened before any work object is made; if it is missing, the selection
        /// is cleared. A parented course takes its category from the remote list, which is then
        /// locked. An unparented course leaves the list enabled and records whichever category is
        /// picked.
        /// </summary>
        private void CourseIsSelected(Node selectedNode)
        {
            if (selectedNode == null || string.IsNullOrEmpty(selectedNode.Name)) return;

            _courseNode = selectedNode;
            _configPaths = new ConfigPaths(Config.DataPath, _courseNode);

            if (!CheckCourseNodeForLocalCourse())
            {
                EditorUtility.DisplayDialog("Failure", "Unable to locate your course scene locally.", "ok");
                EncounteredErrorReset();
                return;
            }

            CheckObjects();

            if (_courseNode.ParentId > 0)
            {
                _categoryNode = SelectRemoteCategory.GetCategory(_courseNode);
                // If the parent category cannot be found, the list is left as it was and the local
                // node is not refreshed.
                if (_categoryNode == null || string.IsNullOrEmpty(_categoryNode.Name)) return;

                // This call is not awaited, so the category list is set while the fetch and write
                // are still running.
                UpdateLocalNode();

                SelectRemoteCategory.SelectedCategoryNode = _categoryNode;
                SelectRemoteCategory.IsDisabled = true;

                return;
            }
            SelectRemoteCategory.IsDisabled = false;
            // Assigned, not added, so selecting unparented courses again keeps a single handler.
            SelectRemoteCategory.CategorySelected = (node) =>
            {
                _categoryNode = node;
            };
        }

        /// <summary>
        /// Fetches the current node from the server and writes that copy into the course directory.
        /// </summary>
        private async Task UpdateLocalNode()
        {
            await (await _courseNode.GetNodeAsync()).WriteLocalNodeAsync(_configPaths.FullCourseDirPath);
        }

        /// <summary>
        /// Replaces _courseNode with the server-created node, then stamps export user, time and the
        /// COURSE type and writes it locally. If creation returns null, _courseNode stays the local
        /// node.
        /// </summary>
        private async Task CreateRemoteNode()
        {
            // Without a named category nothing is created, and publishing continues with the local
            // node.
            if (_categoryNode == null || string.IsNullOrEmpty(_categoryNode.Name)) return;

            var created = await new NodeCreate
            {
                ParentID = _categoryNode.Id,
                Name = _courseNode.Name,
                MetaData = _courseNode.MetaData
            }.CreateAsync();

            if (created == null) return;
            _courseNode = created;

            _courseNode.MetaData.LastExportBy = CurrentUser.Auth.Email;
            _courseNode.MetaData.LastExportOn = DateTime.UtcNow;
            _courseNode.MetaData.DataType = "COURSE";
            // The node returned by the server update replaces the local one before it is written
            // to disk.
            _courseNode = await _courseNode.UpdateNodeAsync();
            await _courseNode.WriteLocalNodeAsync(_configPaths.FullCourseDirPath);
            // The work objects made at selection hold the pre-publish node; they take the created one.
            Build._node = Export._node = HeatmapScene._node = _courseNode;
        }

        /// <summary>
        /// The comparison is by reference: a separate node object with the same data still causes
        /// the Build to be loaded again and rebound.
        /// </summary>
        private void CheckBuild()
        {
            if (Build != null && Build._node == _courseNode) return;

            // Null MetaData gives a null id. If CoursePath returns an empty path, the method stops
            // and Build stays unchanged.
            var assetPath = CoursePathHelper.CoursePath(_courseNode.MetaData?.IdString);
            if (string.IsNullOrEmpty(assetPath)) return;

            assetPath += "/Build.asset";

            // An existing asset on disk is loaded instead of created, keeping its state between
            // sessions; it is initialised again, since its node may be an earlier session's.
            if (File.Exists(assetPath))
            {
                Build = AssetDatabase.LoadAssetAtPath<Build>(assetPath);
                Build.Init(ref _courseNode);
                return;
            }

            if (string.IsNullOrEmpty(assetPath)) return;

            // A new instance is initialised before CreateAsset, so the saved asset already holds
            // its node.
            Build = ScriptableObject.CreateInstance<Build>();
            Build.Init(ref _courseNode);
            AssetDatabase.CreateAsset(Build, assetPath);
            AssetDatabase.SaveAssets();
        }

        /// <summary>
        /// Uses the same load-or-create pattern as CheckBuild, for Publish.asset.
        /// </summary>
        private void CheckPublish()
        {
            if (Publish != null && Publish._node == _courseNode) return;

            var assetPath = CoursePathHelper.CoursePath(_courseNode.MetaData?.IdString);
            if (string.IsNullOrEmpty(assetPath)) return;

            assetPath += "/Publish.asset";

            if (File.Exists(assetPath))
            {
                Publish = AssetDatabase.LoadAssetAtPath<Publish>(assetPath);
                Publish.Init(ref _courseNode);
                return;
            }

            if (string.IsNullOrEmpty(assetPath)) return;

            Publish = ScriptableObject.CreateInstance<Publish>();
            Publish.Init(ref _courseNode);
            AssetDatabase.CreateAsset(Publish, assetPath);
            AssetDatabase.SaveAssets();
        }

        /// <summary>
        /// Uses the same load-or-create pattern, for Export.asset. StartPublish also calls it
        /// before step syncing.
        /// </summary>
        private void CheckExport()
        {
            if (Export != null && Export._node == _courseNode) return;

            string assetPath = CoursePathHelper.CoursePath(_courseNode.MetaData?.IdString);
            if (string.IsNullOrEmpty(assetPath)) return;

            assetPath += "/Export.asset";

            if (File.Exists(assetPath))
            {
                Export = AssetDatabase.LoadAssetAtPath<Export>(assetPath);
                Export.Init(ref _courseNode);
                return;
            }

            if (string.IsNullOrEmpty(assetPath)) return;

            Export = ScriptableObject.CreateInstance<Export>();
            Export.Init(ref _courseNode);
            AssetDatabase.CreateAsset(Export, assetPath);
            AssetDatabase.SaveAssets();
        }


        /// <summary>
        /// Uses the same load-or-create pattern, for HeatmapScene.asset.
        /// </summary>
        private void CheckHeatmapScene()
        {
            if (HeatmapScene != null && HeatmapScene._node == _courseNode) return;

            var assetPath = CoursePathHelper.CoursePath(_courseNode.MetaData?.IdString);
            if (string.IsNullOrEmpty(assetPath)) return;

            assetPath += "/HeatmapScene.asset";

            if (File.Exists(assetPath))
            {
                HeatmapScene = AssetDatabase.LoadAssetAtPath<HeatmapScene>(assetPath);
                HeatmapScene.Init(ref _courseNode);
                return;
            }

            if (string.IsNullOrEmpty(assetPath)) return;

            HeatmapScene = ScriptableObject.CreateInstance<HeatmapScene>();
            HeatmapScene.Init(ref _courseNode);
            AssetDatabase.CreateAsset(HeatmapScene, assetPath);
            AssetDatabase.SaveAssets();
        }

        /// <summary>
        /// Requires a named course and a scene file at
        /// Assets/Resources/Courses/id/Prefabs/id.unity; for id 7 that is
        /// Assets/Resources/Courses/7/Prefabs/7.unity. It then opens that scene in the editor. Each
        /// failure shows its own dialog, which is followed by the dialog in CourseIsSelected.
        /// </summary>
        private bool CheckCourseNodeForLocalCourse()
        {
            if (string.IsNullOrEmpty(_courseNode.Name))
            {
                EditorUtility.DisplayDialog("Failure", "Unable to locate a valid course file locally. Try relaunching Unity.", "Close");
                return false;
            }

            var courseId = _courseNode.MetaData?.IdString;
            // With null MetaData the id concatenates as empty, giving a path with empty segments
            // that the next check fails.
            var path = "Assets/Resources/Courses/" + courseId + "/Prefabs/" + courseId + ".unity";

             if (!File.Exists(path))
            {
                EditorUtility.DisplayDialog("Failure", "Unable to locate scene file for " + _courseNode.Name + ". Try reimporting the case or relaunching Unity.", "Close");
                return false;
            }

             EditorSceneManager.OpenScene(path);
             return true;
        }

        /// <summary>
        /// True only when claims exist, FeatureHeatmap is non-null and its value is true; a missing
        /// claims object or flag counts as disabled.
        /// </summary>
        private bool HeatmapEnabled()
        {
            return JwtClaims is {FeatureHeatmap: { } featureHeatmap} && featureHeatmap;
        }

        /// <summary>
        /// Copies the list, so later changes to the caller's list do not reach Steps; null input
        /// leaves Steps unchanged.
        /// </summary>
        public void BasicStepInfoOnLoad(List<HeatmapStepData> stepsForHeatmap)
        {
            if (stepsForHeatmap == null) return;
            Steps = new List<HeatmapStepData>(stepsForHeatmap);
        }
    }

    public static class ElriVanAssetCreateExt
    {
        /// <summary>
        /// Posts the AssetCreate to the content URI's asset endpoint and returns the created Asset.
        /// A failure is logged, then thrown again as a new Exception with the same message and the
        /// caught exception's inner exception.
        /// </summary>
        public static async Task<Asset> CreateAssetAsync(this AssetCreate assetCreate)
        {
            try
            {
                return await BriraDor.Unity.Elements.Runtime.Core.Utilities.API.PostAsync<Asset>(Config.URIs.ContentURI + "/asset", assetCreate);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                throw new Exception(e.Message, e.InnerException);
            }
        }
    }

    public static class ElriVanAssetExt
    {
        /// <summary>
        /// Puts the asset to asset/Id under the content URI; for example, Id 42 gives
        /// ContentURI/asset/42. Failures are logged and thrown again as in CreateAssetAsync.
        /// </summary>
        public static async Task<Asset> UpdateAssetAsync(this Asset asset)
        {
            try
            {
                return await BriraDor.Unity.Elements.Runtime.Core.Utilities.API.PutAsync<Asset>(string.Format("{0}/asset/{1}", Config.URIs.ContentURI, asset 
                    .Id), asset);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                throw new Exception(e.Message, e.InnerException);
            }
        }

    }
    
    /// <summary>
    /// A base for course settings screens. InitCourse binds a course and loads the access types
    /// that GetAccessTypeForNode searches. The update and delete methods act on the server node and
    /// report failures with a dialog.
    /// </summary>
    public class ElriVanCourseSettings
    {
        [SerializeField, HideInInspector] protected ConfigPaths ConfigPaths;
        [SerializeField, HideInInspector] protected Node CourseNode;
        [SerializeField, HideInInspector] protected Node CategoryNode;
        
        /// <summary>
        /// Filled by InitCourse with AccessType items, which are cast back when looked up.
        /// </summary>
        protected IEnumerable AccessTypes;

        private bool _overviewMetaSupport;
        /// <summary>
        /// Reads false while no course is bound, whatever value was last set.
        /// </summary>
        protected bool overviewMetaSupport
        {
            get => CourseNode != null && _overviewMetaSupport;
            set => _overviewMetaSupport = value;
        }

        /// <summary>
        /// Must finish before GetAccessTypeForNode, which enumerates AccessTypes. Overview support
        /// is reset to false, then turned on only for one exact EditorVersion string.
        /// </summary>
        protected async Task InitCourse(Node courseNode)
        {
            CourseNode = courseNode;
            ConfigPaths = new ConfigPaths(Config.DataPath, CourseNode);

            overviewMetaSupport = false;
            // GetAccessTypes returns an empty list on failure, so no access type is found.
            AccessTypes = await GetAccessTypes();

            if (CourseNode.MetaData != null && !string.IsNullOrEmpty(CourseNode.MetaData.EditorVersion) &&
                CourseNode.MetaData.EditorVersion == "1.0.1")
            {
                overviewMetaSupport = true;
            }
        }

        /// <summary>
        /// Searches in order for the access type whose id equals the node's AccessID; a null
        /// AccessID or no match gives null.
        /// </summary>
        protected AccessType GetAccessTypeForNode(Node courseNode)
        {
            if (courseNode.AccessID == null) return null;

            foreach (var e in AccessTypes.Cast<AccessType>().ToList())
            {
                if (e.id == courseNode.AccessID) return e;
            }
            
            return null;
        }
        
        public async static Task<List<AccessType>> GetAccessTypes()
        {
            try
            {
                return await BriraDor.Unity.Elements.Runtime.Core.Utilities.API.GetAsync<List<AccessType>>(Config.URIs.ContentURI + "/access");
            }
            catch (Exception e)
            {
                // Failures are written to the Unity log, and the caller receives an empty list.
                Debug.Log("Exception: " + e.Message);
            }

            return new List<AccessType>();
        }
        
        /// <summary>
        /// Sets the node fields, saves them to the server and writes the returned node locally. The
        /// overview image is uploaded as a thumbnail only if the file exists. Any exception,
        /// including one from the upload, shows a single error dialog.
        /// </summary>
        public async Task UpdateCourseAsync(AccessType accessType, string overviewImagePath, string overviewText, List<string> overviewObjectives)
        {
            try
            {
                // An access type with id 0 is stored as a null AccessID, so choosing id 0 clears
                // the course's access.
                CourseNode.AccessID = accessType.id == 0 ? (int?)null : accessType.id;
                CourseNode.MetaData.OverviewString = overviewText;
                CourseNode.MetaData.ObjectivesStringList = overviewObjectives;

                await (await CourseNode.UpdateNodeAsync()).WriteLocalNodeAsync(ConfigPaths.FullCourseDirPath);

                if (File.Exists(overviewImagePath))
                {
                    const string dataType = "THUMBNAIL";
                    await CourseNode.UploadAssetImage(dataType, overviewImagePath);
                }
            }
            catch
            {
                EditorUtility.DisplayDialog("Error", "Error updating course", "Ok");
            }
        }

        /// <summary>
        /// Deletes only after the user confirms; Cancel does nothing, and a failed delete shows an
        /// error dialog.
        /// </summary>
        public async Task DeleteCourseAsync(Node courseNode)
        {
            if (EditorUtility.DisplayDialog("Message", "Are you sure you want to delete course?", "Yes", "Cancel"))
            {
                try
                {
                    await courseNode.DeleteNodeAsync();
                }
                catch
                {
                    EditorUtility.DisplayDialog("Error", "Error deleting course", "Ok");
                }
            }
        }
    }
}
