/*
 * Extension methods on Node for the content service: fetching a node, its children and its assets,
 * updating and deleting it, saving it to a local file, and uploading an image asset. Each remote
 * call builds its URL from Config.URIs.ContentURI and the node's Id. Failures are logged to the
 * Unity console and rethrown wrapped in a new Exception with the same message. UploadAssetImage
 * chains several of these steps: it reads the node's assets, creates or reuses one for the given
 * data type, uploads the file through the transfer service, and then saves the asset record.
 */
using BriraDor.Unity.Elements.Runtime.Core.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace BriraDor.Unity.Elements.Editor
{
    public static class ElriVanNodeExt
    {
        public static async System.Threading.Tasks.Task WriteLocalNodeAsync(this Node node, string path)
        {
            // A null node writes nothing and returns without error.
            if (node == null || node.Equals(null))
            {
                return;
            }

            //write node file
            string fileName = path + ".node_data~";
            // The file name is the path plus the ".node_data~" suffix; Unity's asset import skips
            // names ending in a tilde.
            await Serialize.WriteAsync(node, fileName).ConfigureAwait(true);
        }

        public static async System.Threading.Tasks.Task UploadAssetImage(this Node node, string dataType, string filePath)
        {
            try
            {
                var assets = await GetNodeAssets(node).ConfigureAwait(true);

                // SingleOrDefault throws if the node has more than one asset with this data type;
                // when there is none, it yields null and a new asset is created.
                var remoteAsset = assets.SingleOrDefault(i => i.MetaData.DataType == dataType);
                FileInfo fileInfo = new FileInfo(filePath);

                if (remoteAsset == null)
                {
                    // Takes the text after the last dot. For example, "C:/img/cover.png" gives
                    // "png", and a node named "My Course" then gets the asset name
                    // "My_Course.image.png".
                    string extension = filePath.Split('.').Last();
                    var metaData = new AssetMetaData { DataType = dataType };

                    remoteAsset = await new AssetCreate
                    {
                        NodeID = node.Id,
                        Name = (node.Name + ".image." + extension).Replace(' ', '_'),
                        Length = fileInfo.Length,
                        MetaData = metaData
                    }.CreateAssetAsync().ConfigureAwait(true);
                }
                else
                {
                    // A reused asset only gets its new length; the record itself is saved by
                    // UpdateAssetAsync after the upload.
                    remoteAsset.Length = fileInfo.Length;
                }

                // Uploads to the asset's Key using a JWT file in the temporary cache folder; the
                // progress callback does nothing.
                await new BriraDor.Unity.Elements.Runtime.Transfers.Upload(new BriraDor.Unity.Elements.Runtime.Transfers.API(new BriraDor.Unity.Elements.Runtime.Auth.ApiAuth(Config.URIs.TransferURI, (UnityEngine.Application.temporaryCachePath + "/Jwt.json")), Config.URIs.TransferURI), remoteAsset.Key, filePath).Start(t => { }).ConfigureAwait(true);

                await remoteAsset.UpdateAssetAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
                throw new Exception(e.Message, e);
            }
        }

        public static async System.Threading.Tasks.Task<List<Node>> GetChildNodesAsync(this Node node)
        {
            if (node == null || node.Equals(null))
            {
                // Unlike the other calls, a null node gives a null result here instead of an
                // exception.
                return null;
            }

            try
            {
                return await API.GetAsync<List<Node>>($"{Config.URIs.ContentURI}/node/{node.Id}/children").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
                throw new Exception(e.Message, e);
            }
        }

        public static async System.Threading.Tasks.Task<List<Asset>> GetNodeAssets(this Node node)
        {
            try
            {
                return await API.GetAsync<List<Asset>>($"{Config.URIs.ContentURI}/asset/{node.Id}/node").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
                throw new Exception(e.Message, e);
            }
        }

        public static async System.Threading.Tasks.Task<Node> GetNodeAsync(this Node node)
        {
            try
            {
                return await API.GetAsync<Node>($"{Config.URIs.ContentURI}/node/{node.Id}").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
                throw new Exception(e.Message, e);
            }
        }

        public static async System.Threading.Tasks.Task<Node> UpdateNodeAsync(this Node node)
        {
            try
            {
                return await API.PutAsync<Node>($"{Config.URIs.ContentURI}/node/{node.Id}", node).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
                throw new Exception(e.Message, e);
            }
        }

        public static async System.Threading.Tasks.Task<Node> DeleteNodeAsync(this Node node)
        {
            try
            {
                return await API.DeleteAsync<Node>($"{Config.URIs.ContentURI}/node/{node.Id}").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
                throw new Exception(e.Message, e);
            }
        }
    }
}
