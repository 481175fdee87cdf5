// Stand-in for the product's back end: the in-memory state (users, nodes, assets, uploads,
// heatmap scenes) with the files kept in a temporary folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ContentServer
{
    internal class Account
    {
        public int OrganizationID { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
    }

    internal class User
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool FeatureHeatmap { get; set; }
        public int LastOrganizationID { get; set; }
        public List<Account> Accounts { get; set; } = new List<Account>();
    }

    internal class AccessType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
    }

    internal class Node
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public int? OrganizationId { get; set; }
        public int? AccessID { get; set; }
        public JsonObject MetaData { get; set; }
    }

    internal class Asset
    {
        public int Id { get; set; }
        public int NodeID { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public long Length { get; set; }
        public JsonObject MetaData { get; set; }
    }

    /// <summary>
    /// An open chunked upload; its JSON is the client's upload token.
    /// </summary>
    internal class UploadState
    {
        public string UploadId { get; set; }
        public string Key { get; set; }
        public long Length { get; set; }
        public int ChunkSize { get; set; }
        public int PartCount { get; set; }
        public List<int> CompletedParts { get; set; } = new List<int>();
        public bool Completed { get; set; }
        internal int OrganizationId;
    }

    internal class HeatmapMetaData
    {
        public int NodeId { get; set; }
        public int UserId { get; set; }
    }

    internal class HeatmapScene
    {
        public int Id { get; set; }
        public string SceneID { get; set; }
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public string SceneVersion { get; set; }
        public HeatmapMetaData MetaData { get; set; }
        public long ObjLength { get; set; }
        internal int OrganizationId;
    }

    internal class Store
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public readonly string Root;
        public readonly List<User> Users;
        public readonly List<AccessType> AccessTypes;
        public readonly Dictionary<int, Node> Nodes = new Dictionary<int, Node>();
        public readonly Dictionary<int, Asset> Assets = new Dictionary<int, Asset>();
        public readonly Dictionary<string, UploadState> Uploads = new Dictionary<string, UploadState>();
        public readonly Dictionary<int, HeatmapScene> Scenes = new Dictionary<int, HeatmapScene>();
        int _nextId = 1;

        public Store(string root)
        {
            Root = root;
            Directory.CreateDirectory(ObjectsDir);
            Directory.CreateDirectory(UploadsDir);
            Directory.CreateDirectory(HeatmapsDir);
            Users = Load<List<User>>("users.json");
            AccessTypes = Load<List<AccessType>>("access.json");
            foreach (var seed in Load<List<Node>>("content.json"))
            {
                seed.Id = NextId();
                Nodes[seed.Id] = seed;
            }
        }

        public string ObjectsDir => Path.Combine(Root, "objects");
        public string UploadsDir => Path.Combine(Root, "uploads");
        public string HeatmapsDir => Path.Combine(Root, "heatmaps");

        public int NextId() => _nextId++;

        public string ObjectPath(string key) => Path.Combine(ObjectsDir, key);

        public Node NodeInOrg(int id, int org) => Nodes.TryGetValue(id, out var node) && node.OrganizationId == org ? node : null;

        public Asset AssetByKey(string key, int org) =>
            Assets.Values.FirstOrDefault(a => a.Key == key && NodeInOrg(a.NodeID, org) != null);

        /// <summary>
        /// The upload if it is known in the organisation.
        /// </summary>
        public UploadState Upload(string id, int org) =>
            Uploads.TryGetValue(id, out var upload) && upload.OrganizationId == org ? upload : null;

        public void RemoveUpload(string id)
        {
            Uploads.Remove(id);
            var dir = Path.Combine(UploadsDir, id);
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The node and everything under it, with their assets and files.
        /// </summary>
        public void DeleteTree(Node node)
        {
            foreach (var child in Nodes.Values.Where(n => n.ParentId == node.Id).ToList())
            {
                DeleteTree(child);
            }

            foreach (var asset in Assets.Values.Where(a => a.NodeID == node.Id).ToList())
            {
                Assets.Remove(asset.Id);
                File.Delete(ObjectPath(asset.Key));
            }

            Nodes.Remove(node.Id);
        }

        /// <summary>
        /// A metadata value, whatever the letter case of its name.
        /// </summary>
        public static string Meta(JsonObject metaData, string name)
        {
            var value = metaData?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
            return value is JsonValue v && v.TryGetValue<string>(out var s) ? s : value?.ToJsonString();
        }

        static T Load<T>(string name)
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)
                ?? throw new FileNotFoundException("Shipped data missing: " + name);
            return JsonSerializer.Deserialize<T>(stream, Json);
        }
    }
}
