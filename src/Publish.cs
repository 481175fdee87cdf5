/*
 * Uploads a course node's prebuilt asset bundles for Android, iOS, macOS and Windows to the
 * transfer server. Init stores the node, derives a per-course file prefix from the node's id and
 * records which platform bundle files exist on disk; StartPublish then uploads only those, one
 * after another, in that fixed order. For each platform, the server asset entry of the matching
 * data type is found or created, given the file's length, filled by an upload that can continue
 * from a saved transfer token, updated, and written beside the bundle. _isPublishing and
 * _uploadError are shared by all these steps and drive the inspector progress rows and DidError.
 */
#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously

using BriraDor.Unity.Elements.Editor.Utilities;
using BriraDor.Unity.Elements.Runtime.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Transfers;
using Sirenix.OdinInspector;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace BriraDor.Unity.Elements.Editor
{
    public class Publish : ScriptableObject
    {
        #region Serialized Data

        [SerializeField, HideInInspector]
        public Node _node = new Node();
        [SerializeField, HideInInspector]
        private string _courseDirectoryPath = string.Empty;
        /// <summary>
        /// Prefix to which a lowercased platform name plus ".bundle" is appended. For example, with
        /// a course folder "Assets/Courses/C" and id "abc", the Android file is dataPath +
        /// "/Courses/C/abc_android.bundle".
        /// </summary>
        [SerializeField, HideInInspector]
        private string _baseBuildPath;

        #endregion

        #region General

        /// <summary>
        /// Set by the catch blocks and by the upload's Error event, and read by DidError and
        /// UploadAssetAsync; StartPublish clears it at the start of each run.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool _uploadError;
        /// <summary>
        /// Guards StartPublish against overlapping runs and also gates the inspector's progress
        /// group.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool _isPublishing;

        /// <summary>
        /// These four flags are not serialized, so they are false until Init runs BuildCheck again.
        /// </summary>
        private bool _androidBuilt;
        private bool _iosBuilt;
        private bool _macBuilt;
        private bool _windowsBuilt;

        #endregion

        #region Building UI

        /// <summary>
        /// Progress values are on a 0 to 100 scale, and each platform's row pair is hidden unless
        /// that platform's bundle file was found.
        /// </summary>
        [PropertyOrder(3), ShowInInspector, ShowIfGroup("Build Upload Progress", Condition = "@_isPublishing"), BoxGroup("Build Upload Progress/Publishing"), LabelText("Android Upload"), ProgressBar(0, 100), HideIf("@_androidBuilt == false")]
        public double AndroidUploadContentProgress;

        [PropertyOrder(4), ShowInInspector, ShowIfGroup("Build Upload Progress", Condition = "@_isPublishing"), BoxGroup("Build Upload Progress/Publishing"), LabelText("Android Upload Details"), HideIf("@_androidBuilt == false")]
        public string AndroidProgressDetails;

        [PropertyOrder(5), ShowInInspector, ShowIfGroup("Build Upload Progress", Condition = "@_isPublishing"), BoxGroup("Build Upload Progress/Publishing"), LabelText("iOS Upload"), ProgressBar(0, 100), HideIf("@_iosBuilt == false")]
        public double IOSUploadContentProgres;

        [PropertyOrder(6), ShowInInspector, ShowIfGroup("Build Upload Progress", Condition = "@_isPublishing"), BoxGroup("Build Upload Progress/Publishing"), LabelText("iOS Upload Details"), HideIf("@_iosBuilt == false")]
        public string IOSProgressDetails;

        [PropertyOrder(7), ShowInInspector, ShowIfGroup("Build Upload Progress", Condition = "@_isPublishing"), BoxGroup("Build Upload Progress/Publishing"), LabelText("Mac Upload"), ProgressBar(0, 100), HideIf("@_macBuilt == false")]
        public double MacUploadContentProgress;

        [PropertyOrder(8), ShowInInspector, ShowIfGroup("Build Upload Progress", Condition = "@_isPublishing"), BoxGroup("Build Upload Progress/Publishing"), LabelText("Mac Upload Details"), HideIf("@_macBuilt == false")]
        public string MacUploadContentProgressDetails;

        /// <summary>
        /// Unlike the other platforms this one is a float, so the Windows progress callback casts
        /// the double it receives.
        /// </summary>
        [PropertyOrder(9), ShowInInspector, ShowIfGroup("Build Upload Progress", Condition = "@_isPublishing"), BoxGroup("Build Upload Progress/Publishing"), LabelText("Windows Upload"), ProgressBar(0, 100), HideIf("@_windowsBuilt == false")]
        public float WinUploadContentProgress;

        [PropertyOrder(10), ShowInInspector, ShowIfGroup("Build Upload Progress", Condition = "@_isPublishing"), BoxGroup("Build Upload Progress/Publishing"), LabelText("Windows Upload Details"), HideIf("@_windowsBuilt == false")]
        public string WinUploadContentProgressDetails;

        public bool IsWorking => _isPublishing;

        /// <summary>
        /// Must be called before StartPublish. The node is only read, even though it is passed by
        /// ref.
        /// </summary>
        public void Init(ref Node node)
        {
            _node = node;
            // Strips the leading "Assets" from the project-relative course path so that the
            // remainder can be appended to Application.dataPath, which already ends in the Assets
            // folder.
            _courseDirectoryPath = CoursePathHelper.CoursePath(node.MetaData.IdString, false)?.Substring("Assets".Length);
            _baseBuildPath = Application.dataPath + _courseDirectoryPath + "/" + _node?.MetaData?.IdString + "_";
            // Runs last because it depends on _baseBuildPath having just been set.
            BuildCheck();
        }

        #endregion

        #region General Publish/Upload

        /// <summary>
        /// StartPublish swallows its exceptions, so callers learn about a failed publish only
        /// through this flag.
        /// </summary>
        public bool DidError()
        {
            return _uploadError;
        }

        /// <summary>
        /// Removes leftover "*.asset_data~" and "*.bundle_token~" files from the course folder,
        /// then invokes the callback synchronously; a null callback is allowed.
        /// </summary>
        public void CleanUp(Action onCompletion)
        {
            string path = CoursePathHelper.CoursePath(_node?.MetaData?.IdString, false);
            foreach (string file in Directory.GetFiles(path ?? "", "*.asset_data~"))
            {
                // Checks that each listed file still exists before deleting it.
                if (File.Exists(file))
                    File.Delete(file);
            }

            foreach (string file in Directory.GetFiles(path ?? "", "*.bundle_token~"))
            {
                if (File.Exists(file))
                    File.Delete(file);
            }

            onCompletion?.Invoke();
        }

        /// <summary>
        /// The results decide both which uploads StartPublish performs and which progress rows the
        /// inspector shows.
        /// </summary>
        private void BuildCheck()
        {
            _androidBuilt = File.Exists(_baseBuildPath + BuildTarget.Android.ToString().ToLower() + ".bundle");
            _iosBuilt = File.Exists(_baseBuildPath + BuildTarget.iOS.ToString().ToLower() + ".bundle");
            _macBuilt = File.Exists(_baseBuildPath + BuildTarget.StandaloneOSX.ToString().ToLower() + ".bundle");
            _windowsBuilt = File.Exists(_baseBuildPath + BuildTarget.StandaloneWindows64.ToString().ToLower() + ".bundle");
        }

        /// <summary>
        /// A second call made while a run is in progress returns at once. Because the uploads run
        /// in sequence, an exception from one platform skips the platforms after it, and the catch
        /// block records the failure instead of rethrowing it.
        /// </summary>
        public async Task StartPublish()
        {
            if (_isPublishing)
                return;

            try
            {
                _isPublishing = true;
                _uploadError = false;

                if (_androidBuilt)
                    await UploadAndroidBundleAsset();

                if (_iosBuilt)
                    await UploadIOSBundleAsset();

                if (_macBuilt)
                    await UploadStandaloneMacBundleAsset();

                if (_windowsBuilt)
                    await UploadStandaloneWinBundleAsset();

                // Reached only when every attempted upload has completed without throwing.
                _isPublishing = false;
            }
            catch (Exception)
            {
                _uploadError = true;
                _isPublishing = false;
            }
        }

        /// <summary>
        /// Uses the same sequence as the other three platforms. It finds or creates the server
        /// asset, sets Length from the local file, uploads with a callback that mirrors progress
        /// into the inspector fields, refreshes the asset from UpdateAssetAsync and writes it
        /// locally, keyed by the bundle path.
        /// </summary>
        private async Task UploadAndroidBundleAsset()
        {
            string name = _node.Name + "_android";
            string dataType = "ANDROID_CONTENT";
            string filePath = _baseBuildPath + BuildTarget.Android.ToString().ToLower() + ".bundle";
            
            var fileInfo = new FileInfo(filePath);
            // Resolved before the upload because the upload is addressed by this asset's Key.
            var androidAsset = await GetAsset(dataType, _node, filePath, name);
            androidAsset.Length = fileInfo.Length;

            void progress(Runtime.Transfers.TransferBase upload, double progress)
            {
                AndroidProgressDetails = upload.Statistics.PrettyFormattedDetails();
                AndroidUploadContentProgress = progress;
            }
            
            await UploadAssetAsync(androidAsset, filePath, progress);
            androidAsset = await androidAsset.UpdateAssetAsync();

            // Saving asset in the course folder
            await androidAsset.WriteLocalAssetAsync(filePath);
        }

        /// <summary>
        /// Same flow as Android, with data type IOS_CONTENT and the "_ios" name suffix.
        /// </summary>
        private async Task UploadIOSBundleAsset()
        {
            string name = _node.Name + "_ios";
            string dataType = "IOS_CONTENT";
            string filePath = _baseBuildPath + BuildTarget.iOS.ToString().ToLower() + ".bundle";
            
            var fileInfo = new FileInfo(filePath);
            var iosAsset = await GetAsset(dataType, _node, filePath, name);
            iosAsset.Length = fileInfo.Length;

            void progress(Runtime.Transfers.TransferBase upload, double progress)
            {
                IOSProgressDetails = upload.Statistics.PrettyFormattedDetails();
                IOSUploadContentProgres = progress;
            }
            
            await UploadAssetAsync(iosAsset, filePath, progress);
            iosAsset = await iosAsset.UpdateAssetAsync();

            // Saving asset in the course folder
            await iosAsset.WriteLocalAssetAsync(filePath);
        }

        /// <summary>
        /// Same flow as Android, with data type STANDALONE_MAC_CONTENT and the "_standalone_mac"
        /// name suffix.
        /// </summary>
        private async Task UploadStandaloneMacBundleAsset()
        {
            string name = _node.Name + "_standalone_mac";
            string dataType = "STANDALONE_MAC_CONTENT";
            string filePath = _baseBuildPath + BuildTarget.StandaloneOSX.ToString().ToLower() + ".bundle";
            
            var fileInfo = new FileInfo(filePath);
            var macAsset = await GetAsset(dataType, _node, filePath, name);
            macAsset.Length = fileInfo.Length;

            void progress(Runtime.Transfers.TransferBase upload, double progress)
            {
                MacUploadContentProgressDetails = upload.Statistics.PrettyFormattedDetails();
                MacUploadContentProgress = progress;
            }
            
            await UploadAssetAsync(macAsset, filePath, progress);
            macAsset = await macAsset.UpdateAssetAsync();

            // Saving asset in the course folder
            await macAsset.WriteLocalAssetAsync(filePath);
        }

        /// <summary>
        /// Same flow as Android, except that the data type is STANDALONE_CONTENT rather than a
        /// Windows-specific name, and the progress value is cast to float.
        /// </summary>
        private async Task UploadStandaloneWinBundleAsset()
        {
            string name = _node.Name + "_standalone_win";
            string dataType = "STANDALONE_CONTENT";
            string filePath = _baseBuildPath + BuildTarget.StandaloneWindows64.ToString().ToLower() + ".bundle";
            
            var fileInfo = new FileInfo(filePath);
            var winAsset = await GetAsset(dataType, _node, filePath, name);
            winAsset.Length = fileInfo.Length;

            void progress(Runtime.Transfers.TransferBase upload, double progress)
            {
                WinUploadContentProgressDetails = upload.Statistics.PrettyFormattedDetails();
                WinUploadContentProgress = (float)progress;
            }
            
            await UploadAssetAsync(winAsset, filePath, progress);
            winAsset = await winAsset.UpdateAssetAsync();

            // Saving asset in the course folder
            await winAsset.WriteLocalAssetAsync(filePath);
        }

        /// <summary>
        /// Builds a transfer API client authenticated through a JWT file in the temporary cache
        /// folder. The transfer is resumed from a stored token when one exists; otherwise a fresh
        /// upload is started. Each new token the transfer reports is saved against the file path,
        /// so an interrupted upload can continue later.
        /// </summary>
        private async Task UploadAssetAsync(Asset asset, string filePath, Action<Runtime.Transfers.TransferBase, double> progress)
        {
            API api = new API(
                new ApiAuth(Config.URIs.TransferURI, Application.temporaryCachePath + "/Jwt.json"),
                Config.URIs.TransferURI);
            Upload upload = new Upload(api, asset.Key, filePath);
            upload.Progress += progress;
            // Failures reported through this event leave no exception, so the flag is checked
            // after both branches.
            upload.Error += () => _uploadError = true;
            
            // check for existing upload token
            var token = TransferTokens.GetTransferToken(filePath);
            
            // A stored token leads to one of three outcomes. It may already be complete, it may be
            // resumed, or, if it has expired, it may be discarded so that the block below starts
            // over.
            if (token != null)
            {
                try
                {
                    UploadToken transferToken = Newtonsoft.Json.JsonConvert.DeserializeObject<UploadToken>(token);
                    // A finished transfer is reported as 100 percent and the method returns early,
                    // so no bytes are sent and the error check at the end is skipped.
                    if (transferToken.Complete())
                    {
                        progress?.Invoke(upload, 100);
                        return;
                    }
                    else
                    {
                        await upload.Continue(token, async (str) => 
                        {
                            // After a cancel or stop, tokens are no longer saved, so a later run
                            // resumes from the last saved point.
                            if (upload.IsCancelled || upload.IsStopped) return;
                            await TransferTokens.SaveTransferToken(str, filePath);
                        });
                    }
                }
                catch (Exception e)
                {
                    // Only this exact message is treated as expiry. Any other exception leaves the
                    // token set, so the fresh upload is skipped and the error check below throws.
                    if (e.Message == "Token is expired")
                    {
                        Debug.Log("Transfer token is expired, clearing upload for retry");
                        TransferTokens.DeleteTransferToken(filePath);
                        token = null;
                    }
                    // An expired token is no error by itself (the upload's Error event has set the
                    // flag already): the fresh upload below decides.
                    _uploadError = token != null;
                }
            }

            // Reached when no token was stored or an expired one was just discarded.
            if (token == null)
            {
                try
                {
                    await upload.Start(async (str) => 
                    {
                        if (upload.IsCancelled || upload.IsStopped) return;
                        await TransferTokens.SaveTransferToken(str, filePath);
                    });
                }
                catch (Exception e)
                {
                    if (e.Message == "Token is expired")
                    {
                        Debug.Log("Transfer token is expired, clearing upload for retry");
                        TransferTokens.DeleteTransferToken(filePath);
                        token = null;
                    }
                    // Any exception in a fresh upload, including expiry, fails this attempt. The
                    // token file is still deleted on expiry, so a later publish starts from
                    // scratch.
                    _uploadError = true;
                }
            }
            
            // _uploadError is also set by the upload's Error event; StartPublish clears it for
            // each publish.
            if (_uploadError)
                throw new Exception("Failed to upload bundle.");
        }

        // Finds or creates an asset entry on the server
        private async Task<Asset> GetAsset(string assetType, Node parentNode, string filePath, string namePrefix)
        {
            // find type
            var nodeAssets = (await parentNode.GetNodeAssets()).Where(i =>
                i.MetaData.DataType == assetType).ToList();
            
            // Assets are matched to a platform only by data type, so two matches would be
            // ambiguous and are rejected.
            if (nodeAssets.Count() > 1)
                throw new Exception($"Multiple assets found on server for type {assetType} for {parentNode.Name}");
            
            // Null when the node has no asset of this type, which leads to creating one.
            Asset asset = nodeAssets.FirstOrDefault();
            
            if (asset != null)
                return asset;
            
            // doesn't exist, create one
            var info = new FileInfo(filePath);
            AssetMetaData meta = new AssetMetaData()
            {
                DataType = assetType
            };
            // The name joins the prefix and the bundle's file name, with spaces turned into
            // underscores. For example, prefix "My Course_ios" and file "abc_ios.bundle" give
            // "My_Course_ios.abc_ios.bundle".
            var assetCreate = new AssetCreate()
            {
                NodeID = parentNode.Id,
                Name = $"{namePrefix}.{info.Name}".Replace(' ', '_'),
                Length = info.Length,
                MetaData = meta
            };
            asset = await assetCreate.CreateAssetAsync();
            
            return asset; 
        }

        #endregion
    }
}
