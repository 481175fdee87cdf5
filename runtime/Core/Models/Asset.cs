using System;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;

namespace BriraDor.Unity.Elements.Runtime.Core.Models
{
    /// <summary>
    /// A file held by the server for a node; its content is moved by the transfer service under Key.
    /// </summary>
    [Serializable]
    public class Asset
    {
        public int Id;
        public int NodeID;
        public string Name;
        public string Key;
        public long Length;
        public AssetMetaData MetaData;

        /// <summary>
        /// Records the asset beside the uploaded file, as "path.asset_data~".
        /// </summary>
        public async Task WriteLocalAssetAsync(string path)
        {
            await Serialize.WriteAsync(this, path + ".asset_data~").ConfigureAwait(false);
        }
    }

    [Serializable]
    public class AssetMetaData
    {
        /// <summary>
        /// What the file is: THUMBNAIL, SCENE_ZIP, COURSE_PREFABS, COURSE_MEDIA, ANDROID_CONTENT, ...
        /// </summary>
        public string DataType;
    }

    [Serializable]
    public class AssetCreate
    {
        public int NodeID;
        public string Name;
        public long Length;
        public AssetMetaData MetaData;
    }
}
