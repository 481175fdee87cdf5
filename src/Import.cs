/*
 * Provides an Odin Inspector panel for choosing a remote category and course and importing that
 * course into the project. Picking a category resets the import state and hands the category to
 * the course list; picking a course builds the local config paths. The Import button runs
 * StartImport, which writes the node locally, fetches its assets, and then either downloads a
 * scene package and imports it into the AssetDatabase, or downloads prefab and media archives in
 * parallel and unzips both in parallel. Download callbacks update progress fields in ImportBase
 * that read-only properties display. Success or failure, the selections and state are reset and
 * the asset database refreshed afterwards.
 */
using BriraDor.Unity.Elements.Runtime.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;
using BriraDor.Unity.Elements.Runtime.Transfers;
using Sirenix.OdinInspector;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    public class Import: ImportBase
    {
        [HideInInspector]
        public bool Importing = false;

        [ShowInInspector]
        [BoxGroup("Importing", false)]
        [PropertyOrder(1)]
        [InfoBox(ImportConst.kImportTitle, InfoMessageType.Info)]
        public SelectRemoteCategoryList SelectRemoteCategory = new();

        [ShowInInspector]
        [BoxGroup("Importing")]
        [PropertyOrder(2)]
        public SelectRemoteCourseList SelectRemoteCourse = new();

        [OnInspectorInit]
        public void Init()
        {
            // Removing before adding keeps exactly one subscription even when the inspector
            // initializes this object more than once.
            SelectRemoteCategory.CategorySelected -= OnCategorySelected;
            SelectRemoteCategory.CategorySelected += OnCategorySelected;

            SelectRemoteCourse.OnCourseSelected -= OnCourseSelected;
            SelectRemoteCourse.OnCourseSelected += OnCourseSelected;
        }

        private void OnCategorySelected(Node categoryNode)
        {
            CourseNode = null;
            ClearImports();

            if (categoryNode != null)
            {
                SelectRemoteCourse.SetCategory(categoryNode);
            }
        }

        private void OnCourseSelected(Node courseNode)
        {
            CourseNode = courseNode;
            // ClearImports also nulls CourseNode, so the course is restored by InitCourse below; a
            // null selection leaves CourseNode null, which disables the Import button.
            ClearImports();
            if (courseNode != null)
            {
                InitCourse(courseNode);
            }
        }
        /// <summary>
        /// Drives the EnableIf on the Import button.
        /// </summary>
        private bool IsCourseSelected => CourseNode != null;

        [PropertySpace(10, 10)]
        [Button(ButtonSizes.Large, DrawResult = false)]
        [LabelText("Import")]
        [EnableIf("IsCourseSelected")]
        [DisableIf("Importing")]
        [HideIf("@SelectRemoteCourse == null")]
        [GUIColor(0, 1f, 0)]
        [PropertyOrder(1)]
        private async Task ImportButton()
        {
            try
            {
                Importing = true;
                SelectRemoteCategory.IsDisabled = true;
                await this.StartImport();
                // CourseNode is read here, before the finally block clears it.
                EditorUtility.DisplayDialog("Complete",
                    "Course " + CourseNode.Name + " import complete", "Close");
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the finally block always runs
                // the reset.
                EditorUtility.DisplayDialog("Error",
                    $"{ex.Message}", "Close");
            }
            finally
            {
                Importing = false;
                SelectRemoteCategory.IsDisabled = false;
                ResetState();
                // Refreshing lets Unity pick up the files written and extracted during the import.
                AssetDatabase.Refresh();
            }
        }

        public void ResetState()
        {
            this.ClearImports();
            SelectRemoteCategory.Clear();
            SelectRemoteCourse.Clear();
        }

        [ShowInInspector]
        [BoxGroup("Import Progress")]
        [LabelText("Scene Download")]
        [PropertyOrder(1)]
        [ShowIf("SceneIsDownloading")]
        [ProgressBar(0, 100, 0.15f, 0.47f, 0.74f)]
        public double SceneProgress => base.SceneZipProgress;

        [ShowInInspector]
        [BoxGroup("Import Progress")]
        [LabelText("Details")]
        [PropertyOrder(2)]
        [ShowIf("SceneIsDownloading")]
        public string ZipDetails => base.SceneZipImportProgressDetailsText;

        [ShowInInspector]
        [BoxGroup("Import Progress")]
        [LabelText("Prefab Download")]
        [PropertyOrder(1)]
        [ShowIf("IsDownloading")]
        [ProgressBar(0, 100, 0.15f, 0.47f, 0.74f)]
        public double PrefabProgress => base.PrefabImportProgress;

        [ShowInInspector]
        [BoxGroup("Import Progress")]
        [LabelText("Prefab Download Details")]
        [PropertyOrder(2)]
        [ShowIf("IsDownloading")]
        protected string PrefabImportProgressDetails => base.PrefabImportProgressDetailsText;

        [ShowInInspector]
        [BoxGroup("Import Progress")]
        [LabelText("Media Download")]
        [PropertyOrder(3)]
        [ShowIf("IsDownloading")]
        [ProgressBar(0, 100, 0.15f, 0.47f, 0.74f)]
        public double MediaProgress => base.MediaImportProgress;

        [ShowInInspector]
        [BoxGroup("Import Progress")]
        [LabelText("Media Download Details")]
        [PropertyOrder(4)]
        [ShowIf("IsDownloading")]
        protected string MediaImportProgressDetails => base.MediaImportProgressDetailsText;

        [ShowInInspector]
        [BoxGroup("Import Progress")]
        [LabelText("Extracting Prefab")]
        [PropertyOrder(5)]
        [ShowIf("IsExtracting")]
        [ProgressBar(0, 100, 0.15f, 0.47f, 0.74f)]
        public double PreparingPrefab => PrefabUnzipFile?.Progress ?? 0; 

        [ShowInInspector]
        [BoxGroup("Import Progress")]
        [LabelText("Extracting Media")]
        [PropertyOrder(6)]
        [ShowIf("IsExtracting")]
        [ProgressBar(0, 100, 0.15f, 0.47f, 0.74f)]
        public double PreparingMedia => MediaUnzipFile?.Progress ?? 0; 

    }

    public class ImportBase
    {
        /// <summary>
        /// Null until InitCourse runs; StartImport and the download and unzip helpers depend on it.
        /// </summary>
        private Runtime.Core.Config.ConfigPaths configPaths;

        protected Node CourseNode;

        protected double SceneZipProgress = 0;

        protected double PrefabImportProgress = 0;
        
        protected double MediaImportProgress = 0;

        protected string SceneZipImportProgressDetailsText;
        
        protected string PrefabImportProgressDetailsText;

        protected string MediaImportProgressDetailsText;
        
        protected UnzipFile SceneUnzipFile = null;

        protected UnzipFile PrefabUnzipFile = null;
        
        protected UnzipFile MediaUnzipFile = null;

        protected bool SceneIsDownloading = false;
        
        protected bool IsDownloading = false;

        protected bool IsExtracting = false;

        protected void InitCourse(Node courseNode)
        {
            if (courseNode == null) return;
            CourseNode = courseNode;
            configPaths = new Runtime.Core.Config.ConfigPaths(BriraDor.Unity.Elements.Runtime.Core.Config.Config.DataPath, CourseNode);
        }

        protected async Task StartImport()
        {
            // Clearing these first makes the extraction bars read 0 until new unzip objects exist.
            PrefabUnzipFile = null;
            MediaUnzipFile = null;
            // The course directory must exist before the node is written into it.
            var courseDir = new DirectoryInfo(configPaths.FullCourseDirPath);
            if (!courseDir.Exists)
                courseDir.Create();

            await CourseNode.WriteLocalNodeAsync(configPaths.FullCourseDirPath);
            
            var courseAssets = await CourseNode.GetNodeAssets();
            // With no assets only the node file is written.
            if (courseAssets.Count >= 1)
            {
                // A course with a scene package skips the prefab and media archives entirely.
                var sceneAsset = courseAssets.FirstOrDefault(a => a.MetaData.DataType.Contains("SCENE_ZIP"));
                if (sceneAsset != null)
                {
                    await DownloadSceneZip(courseAssets);
                    await ExtractSceneAsset();
                }
                else
                {
                    await DownloadAssets(courseAssets);
                    await ExtractAssets();
                } 
            }
        }

        protected void ClearImports()
        {
            CourseNode = null;
            PrefabUnzipFile = null;
            MediaUnzipFile = null;
            SceneZipProgress = 0;
            PrefabImportProgress = 0;
            MediaImportProgress = 0;
            IsDownloading = false;
            IsExtracting = false;
            SceneIsDownloading = false;
        }
        
        /// <summary>
        /// Both downloads start before the await, so they run concurrently; WhenAll faults if
        /// either of them does.
        /// </summary>
        private async Task DownloadAssets(System.Collections.Generic.List<Runtime.Core.Models.Asset> courseAssets)
        {
            IsDownloading = true;

            var prefabTask = DownloadPrefab(courseAssets);
            var mediaTask = DownloadMedia(courseAssets);

            await Task.WhenAll(prefabTask, mediaTask);
        }

        private async Task ExtractAssets()
        {
            // IsDownloading stays true from DownloadAssets until here, which keeps the download
            // bars visible for the whole transfer.
            IsDownloading = false;
            IsExtracting = true;
            
            var prefabTask = PrefabUnzipTask();
            var mediaTask = MediaUnzipTask();
            await Task.WhenAll(prefabTask, mediaTask);
        }

        private async Task ExtractSceneAsset()
        {
            var path = CoursePathHelper.CoursePath(CourseNode?.MetaData.IdString, false);
            // Rebuilds the same path DownloadSceneZip wrote to, for example
            // "<coursePath>/.abc.unitypackage" for a course id "abc".
            var extractedScenePath = path + "/." + CourseNode?.MetaData.IdString + ".unitypackage";
            if (string.IsNullOrEmpty(extractedScenePath) || !File.Exists(extractedScenePath))
            {
                Debug.Log("Unable to locate course zip file.");
                return;
            }
            if (File.Exists(extractedScenePath))
            {
                // The handler removes itself once it has run, so handlers do not pile up over
                // imports; it deletes the package only if it still exists.
                AssetDatabase.ImportPackageCallback onImported = null;
                // The package file is deleted in the completion callback rather than right after
                // ImportPackage, because the import finishes later through this event.
                onImported = (string name) =>
                {
                    AssetDatabase.importPackageCompleted -= onImported;
                    if (File.Exists(extractedScenePath))
                    {
                        File.Delete(extractedScenePath);
                    }
                };
                AssetDatabase.importPackageCompleted += onImported;
                // Passing true makes Unity show its interactive package import window.
                AssetDatabase.ImportPackage(extractedScenePath, true);
            }

        }

        private async Task PrefabUnzipTask()
        {
            // No archive on disk means nothing was downloaded for this kind, so extraction is
            // skipped.
            if (!configPaths.PrefabFileExists) return;
            PrefabUnzipFile = new UnzipFile(configPaths.FullPrefabsFilePath);
            var t = await PrefabUnzipFile.StartAsync();
            // The archive is deleted only when extraction finished without cancellation or fault;
            // otherwise it is kept on disk.
            if (t.IsCompleted && !t.IsCanceled && !t.IsFaulted)
            {
                File.Delete(configPaths.FullPrefabsFilePath);
            }
        }

        private async Task MediaUnzipTask()
        {
            if (!configPaths.MediaFileExists) return;
            MediaUnzipFile = new UnzipFile(configPaths.FullMediaFilePath);
            var t = await MediaUnzipFile.StartAsync();
            if (t.IsCompleted && !t.IsCanceled && !t.IsFaulted)
            {
                File.Delete(configPaths.FullMediaFilePath);
            }
        }

        private async Task DownloadPrefab(System.Collections.Generic.List<Runtime.Core.Models.Asset> courseAssets)
        {                       
            // This string has to equal the asset's DataType exactly for the download to find it.
            var type = "COURSE_PREFABS";
            await DownloadAssetAsync(ExportType.Prefab, courseAssets, type, configPaths.FullPrefabsFilePath);
        }

        private async Task DownloadMedia(System.Collections.Generic.List<Runtime.Core.Models.Asset> courseAssets)
        {
            var type = "COURSE_MEDIA";
            await DownloadAssetAsync(ExportType.Media, courseAssets, type, configPaths.FullMediaFilePath);
        }

        private async Task DownloadSceneZip(System.Collections.Generic.List<Runtime.Core.Models.Asset> courseAssets)
        {
            this.SceneIsDownloading = true;
            var dataType = "SCENE_ZIP";
            var path = CoursePathHelper.CoursePath(CourseNode?.MetaData.IdString, false);
            // Without a course path nothing is downloaded; ExtractSceneAsset then finds no file
            // and logs that instead.
            if (string.IsNullOrEmpty(path))
            {
                Debug.Log("Unable to locate course path for extraction.");
                return;
            }
            var sceneToExtractPath = path + "/." + CourseNode?.MetaData.IdString + ".unitypackage";
            await DownloadAssetAsync(ExportType.Scene, courseAssets, dataType, sceneToExtractPath);
        }

        private async Task DownloadAssetAsync(ExportType type, System.Collections.Generic.List<Runtime.Core.Models.Asset> nodeAssets, string dataType, string filePath)
        {
            // More than one asset of the requested type on the server is an error, while a missing
            // one is skipped quietly below.
            if (nodeAssets.Count(i => i.MetaData.DataType.Replace(" ", "") == dataType) > 1)
                throw new Exception("Multiple assets found on server: " + dataType);

            var asset = nodeAssets.SingleOrDefault(i => i.MetaData.DataType == dataType);
            if (asset == null) return;

           try
            {
                // Each download builds its own API client, authenticated with a token file in the
                // temporary cache folder, against the transfer endpoint.
                var api = new BriraDor.Unity.Elements.Runtime.Transfers.API(
                    new ApiAuth(Runtime.Core.Config.Config.URIs.TransferURI,
                        Application.temporaryCachePath + "/Jwt.json"),
                    Runtime.Core.Config.Config.URIs.TransferURI);
                // The asset key is exchanged for a presigned URL, which the Download object then
                // fetches into filePath.
                var presignedDownload = await api.GetPresignedDownload(asset.Key);

                var download = new BriraDor.Unity.Elements.Runtime.Transfers.Download(
                    presignedDownload.url, filePath);

                // Each export type sends its progress and statistics text to its own pair of
                // fields, which the matching inspector bars read.
                switch (type)
                {
                    case ExportType.Media:
                        download.Progress += (TransferBase upload, double progress) =>
                        {
                            this.MediaImportProgressDetailsText = upload.Statistics.PrettyFormattedDetails();
                            this.MediaImportProgress = progress;
                        };
                        break;
                    case ExportType.Prefab:
                        download.Progress += (TransferBase upload, double progress) =>
                        {
                            this.PrefabImportProgressDetailsText = upload.Statistics.PrettyFormattedDetails();
                            this.PrefabImportProgress = progress;
                        };
                        break;
                    case ExportType.Scene:
                        download.Progress += (TransferBase upload, double progress) =>
                        {
                            this.SceneZipImportProgressDetailsText = upload.Statistics.PrettyFormattedDetails();
                            this.SceneZipProgress = progress;
                        };
                        break;
                }

                // The completion callback does nothing; finishing is observed through the awaited
                // task alone.
                await download.Start(s => { });

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Rethrowing keeps the original stack, and the exception reaches ImportButton,
                // which shows its message in a dialog.
                throw;
            }
        }
    }
    
    public class ImportConst
    {
        /// <summary>
        /// Shown in the InfoBox above the category selector.
        /// </summary>
        public const string kImportTitle = "Please select a course you would like to import.";
    }
}
