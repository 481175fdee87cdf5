using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;

namespace BriraDor.Unity.Elements.Runtime.Core.Models
{
    /// <summary>
    /// A content node on the server: a category (root) or a course under a category. Public fields
    /// so Unity's serializer keeps it inside editor assets; the same JSON is the local ".node_data~" file.
    /// </summary>
    [Serializable]
    public class Node
    {
        /// <summary>
        /// 0 until the server has created the node.
        /// </summary>
        public int Id;
        public int ParentId;
        public string Name;
        public int? OrganizationId;
        public int? AccessID;
        public NodeMetaData MetaData;

        /// <summary>
        /// Every node of the signed-in organisation whose metadata has the given data type.
        /// </summary>
        public static async Task<List<Node>> GetNodesByMetaDataAsync(string dataType)
        {
            var url = Config.Config.URIs.ContentURI + "/node?dataType=" + Uri.EscapeDataString(dataType);
            return await API.GetAsync<List<Node>>(url).ConfigureAwait(false);
        }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }

    [Serializable]
    public class NodeMetaData
    {
        /// <summary>
        /// "COURSE" or "CATEGORY".
        /// </summary>
        public string DataType;
        public bool IsPublic;
        /// <summary>
        /// The course GUID: names its folder, scene and bundles.
        /// </summary>
        public string IdString;
        public string EditorVersion;
        public int Version;
        public string OverviewString;
        public List<string> ObjectivesStringList;
        public string LastExportBy;
        public DateTime? LastExportOn;
    }

    [Serializable]
    public class NodeCreate
    {
        public int ParentID;
        public string Name;
        public NodeMetaData MetaData;
    }

    public static class CategoryMetaData
    {
        public const string DataType = "CATEGORY";
    }
}
