/*
 * Exports a course scene to the server in two phases that callers run in order. Init stores the
 * course node and its local folder. ArchiveForExport packages the scene through SceneZip.
 * StartArchiveExport then fetches the remote node, finds or creates its SCENE_ZIP asset, uploads
 * the package (resuming from a saved transfer token where possible), stamps the node and writes it
 * locally. Both phases catch their own exceptions and record them in flags that DidError and the
 * inspector read, and CleanUp removes the files SceneZip leaves behind.
 */
using BriraDor.Unity.Elements.Editor.Core;
using BriraDor.Unity.Elements.Editor.Core.Auth;
using BriraDor.Unity.Elements.Editor.Utilities;
using BriraDor.Unity.Elements.Runtime.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Transfers;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    public class Export : ScriptableObject
    {
        /// <summary>
        /// These hidden fields are serialized, so the export state survives editor reloads while
        /// only the progress fields below are drawn.
        /// </summary>
        [SerializeField, HideInInspector]
        public Node _node = new Node();
        [SerializeField, HideInInspector]
        private string _courseDirectoryPath = string.Empty;
        [SerializeField, HideInInspector]
        private string _archiveCleanup = string.Empty;
        /// <summary>
        /// Upload progress from 0 to 100, set by the upload progress callback and shown only while
        /// _isUploading is set.
        /// </summary>
        [ShowInInspector, BoxGroup("Exporting"), ShowIf("_isUploading")]
        [ProgressBar(0, 100, 0.15f, 0.47f, 0.74f), LabelText("Progress"), PropertySpace(SpaceBefore = 5f)]
        public double ZipProgress;
        [ShowInInspector, BoxGroup("Exporting"), ShowIf("_isUploading")]
        [LabelText("Progress Details"), PropertySpace(SpaceBefore = 0f, SpaceAfter = 15f)]
        public string ZipUploadProgressDetails;
        [ShowInInspector, BoxGroup("Packaging"), ShowIf("@_isArchiving")]
        public string ArchiveProgress;
        /// <summary>
        /// Not serialized, so it only lives for the editor session. BeginExport reads
        /// ZipDestination from it, so ArchiveForExport must have run first in the same session.
        /// </summary>
        private SceneZip _zip;
        [SerializeField, HideInInspector]
        private bool _isWorking;
        [SerializeField, HideInInspector]
        private bool _isArchiving;
        [SerializeField, HideInInspector]
        private bool _uploadError;
        [SerializeField, HideInInspector]
        private bool _archiveError;
        [SerializeField, HideInInspector]
        private bool _isUploading;

        /// <summary>
        /// True while either phase is running; each phase clears it again whether it succeeds or
        /// fails.
        /// </summary>
        public bool IsWorking
        {
            get { return _isWorking; }
        }

        /// <summary>
        /// Must be called before either phase, because BeginExport uses the stored node and the
        /// folder derived here.
        /// </summary>
        public void Init(ref Node node)
        {
            _node = node;
            _courseDirectoryPath = CoursePathHelper.CoursePath(node.MetaData.IdString, false);
        }

        /// <summary>
        /// Directory.GetFiles without a search option lists only top-level files, so subfolders and
        /// the folder itself are kept. The callback runs even when no cleanup path is set.
        /// </summary>
        public void CleanUp(Action onCompletion)
        {
            if (string.IsNullOrEmpty(_archiveCleanup) == false)
            {
                foreach (var file in Directory.GetFiles(_archiveCleanup))
                {
                    // Skips entries that are already gone by the time the loop reaches them.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }

            onCompletion?.Invoke();
        }

        public bool DidError() => _uploadError || _archiveError;

        /// <summary>
        /// Exceptions are swallowed and only set _archiveError. _archiveCleanup is updated only
        /// when ZipScene completes.
        /// </summary>
        public async Task ArchiveForExport()
        {
            try
            {
                _isWorking = true;
                _isArchiving = true;
                _archiveError = false;

                _zip = new SceneZip();
                await _zip.ZipScene();

                _archiveCleanup = _zip.ZipCleanupPath;

                _isWorking = false;
                _isArchiving = false;

            }
            catch
            {
                _archiveError = true;
                _isWorking = false;
                _isArchiving = false;
            }
        }

        // Final upload stage
        public async Task StartArchiveExport()
        {
            try
            {
                _isWorking = true;
                _isUploading = true;
                _uploadError = false;

                await BeginExport();

                _isWorking = false;
            }
            catch
            {
                _uploadError = true;
                _isWorking = false;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: reach the remote node, require the zip file, then
        /// upload. Only when all three succeed does the finally block stamp and save the node.
        /// </summary>
        private async Task BeginExport()
        {
            var faulted = false;
            Node remoteCourseNode = null;

            try
            {
                remoteCourseNode = await _node.GetNodeAsync();

                // A non-null reference must also fail Equals(null) to be treated as reachable.
                if (remoteCourseNode == null || remoteCourseNode.Equals(null))
                {
                    throw new Exception("Exception: Unable to reach remote Node");
                }

                // Without a zip file there is nothing to upload, so the node is not stamped below.
                if (!File.Exists(_zip.ZipDestination))
                {
                    throw new Exception("Exception: No scene package to upload");
                }
                await ZipExportTask(remoteCourseNode);
            }
            catch (Exception e)
            {
                Debug.Log($"Failed to export course with exception {e}.");
                faulted = true;
                // The full exception is logged above, but only its message is passed on to
                // StartArchiveExport. The finally block still runs, with faulted set so it skips
                // stamping.
                throw new Exception(e.Message);
            }
            finally
            {
                // Records the current user's email, the UTC time and the COURSE type, pushes the
                // node, then writes the returned node into the course folder. An exception here
                // also reaches StartArchiveExport.
                if (faulted == false && remoteCourseNode != null)
                {
                    remoteCourseNode.MetaData.LastExportBy = CurrentUser.Auth.Email;
                    remoteCourseNode.MetaData.LastExportOn = DateTime.UtcNow;
                    remoteCourseNode.MetaData.DataType = "COURSE";
                    _node = await remoteCourseNode.UpdateNodeAsync();

                    await _node.WriteLocalNodeAsync(_courseDirectoryPath);
                }
            }
        }

        private async Task ZipExportTask(Node parentNode)
        {

            // With no archive from this session, the method returns without uploading anything.
            if (_zip == null)
            {
                return;
            }

            // An empty prefix means a newly created asset is named with a leading dot. For
            // example, "Scene Pack.zip" becomes ".Scene_Pack.zip" in GetAsset.
            var namePrefix = "";
            var assetType = "SCENE_ZIP";
            var fileInfo = new FileInfo(_zip.ZipDestination);
            var asset = await GetAsset(assetType, parentNode, fileInfo.FullName, namePrefix);

            // Takes the length from the local file, because a reused server asset may still carry
            // the size of an earlier upload.
            asset.Length = fileInfo.Length;

            // upload it
            var progressCallback = new Action<TransferBase, double>((upload, progress)
                => {
                    // send progress up to the UI 
                    ZipUploadProgressDetails = upload.Statistics.PrettyFormattedDetails();
                    // These fields drive the progress bar and the details text in the Exporting
                    // box.
                    ZipProgress = progress;
                });

            await UploadAssetAsync(asset, fileInfo.FullName, progressCallback);

            // patch the asset after the upload to make sure remote file has correct length
            asset = await asset.UpdateAssetAsync();
            await asset.WriteLocalAssetAsync(fileInfo.FullName);
        }

        /// <summary>
        /// Filters the node's assets by DataType. Two or more matches throw, none creates a new
        /// asset with that type and the file's length, and exactly one is reused so that each
        /// export overwrites the same asset.
        /// </summary>
        private async Task<Asset> GetAsset(string assetType, Node parentNode, string filePath, string namePrefix)
        {
            var assets = (await parentNode.GetNodeAssets())
                .Where(i => (i.MetaData.DataType == assetType))
                .ToList();

            if (assets.Count() > 1)
            {
                throw new Exception("Multiple assets found on server for type " + assetType + " for " + _node.Name);
            }

            var asset = assets.FirstOrDefault();
            if (asset == null)
            {
                var fi = new FileInfo(filePath);
                var metaData = new AssetMetaData { DataType = assetType };

                asset = await new AssetCreate
                {
                    NodeID = parentNode.Id,
                    Name = (namePrefix + "." + fi.Name).Replace(' ', '_'),
                    Length = fi.Length,
                    MetaData = metaData
                }.CreateAssetAsync();
            }

            return asset;
        }

        private async Task UploadAssetAsync(Asset asset, string filePath, Action<TransferBase, double> progress)
        {
            // The transfer client is authenticated with the transfer URI and a Jwt.json path under
            // the temporary cache folder.
            var api = new API(new ApiAuth(Config.URIs.TransferURI, Application.temporaryCachePath + @"/Jwt.json"), Config.URIs.TransferURI);
            var upload = new Upload(api, asset.Key, filePath);

            upload.Progress += progress;
            // The Error event only sets the flag; the check at the end of the method turns it into
            // an exception.
            upload.Error += () => { _uploadError = true; };

            // Transfer tokens are stored per file path, which lets an interrupted upload of the
            // same file resume rather than restart.
            var transferToken = TransferTokens.GetTransferToken(filePath);
            if (transferToken != null)
            {
                try
                {
                    var uploadToken = JsonConvert.DeserializeObject<UploadToken>(transferToken);

                    // A token marked complete counts as already uploaded: the method reports 100
                    // and returns without transferring anything.
                    if (uploadToken.Complete())
                    {
                        progress?.Invoke(upload, 100);
                        return;
                    }
                    else
                    {
                        await upload.Continue(transferToken, async (token) =>
                        {
                            // A cancelled or stopped upload does not save its token, so no partial
                            // state is left for a later resume.
                            if (upload.IsCancelled || upload.IsStopped)
                            {
                                return;
                            }
                            await TransferTokens.SaveTransferToken(token, filePath);
                        });
                    }
                }
                catch (Exception e)
                {
                    // An expired token is deleted and cleared, so the fresh upload below runs
                    // instead.
                    if (e.Message == "Token is expired")
                    {
                        Debug.Log("Transfer token is expired, clearing upload for retry");
                        TransferTokens.DeleteTransferToken(filePath);
                        transferToken = null;
                    }

                    // An expired token is no error by itself (the upload's Error event has set the
                    // flag already): the fresh upload below decides.
                    _uploadError = transferToken != null;
                }
            }

            // Runs when no token was stored, or when an expired one was just cleared.
            if (transferToken == null)
            {
                try
                {
                    await upload.Start(async (token) =>
                    {
                        if (upload.IsCancelled || upload.IsStopped)
                        {
                            return;
                        }
                        await TransferTokens.SaveTransferToken(token, filePath);
                    });
                }
                catch (Exception e)
                {
                    if (e.Message == "Token is expired")
                    {
                        Debug.Log("Transfer token is expired, clearing upload for retry");
                        TransferTokens.DeleteTransferToken(filePath);
                        transferToken = null;
                    }

                    // Any failure of a fresh upload marks the export as failed, including an
                    // expired token, which is also cleared for the next attempt.
                    _uploadError = true;
                }
            }

            // Thrown to BeginExport, whose catch skips stamping the node.
            if (_uploadError) { throw new Exception("Failed to upload bundle."); }
        }
    }
}
