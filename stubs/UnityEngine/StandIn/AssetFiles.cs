// Stand-in part, not in Unity: project paths and the plain asset loader behind Resources.Load (cached per file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.StandIn
{
    public static class ProjectPaths
    {
        static string s_DataPath;

        /// <summary>Application.dataPath: the host sets it (default: ./Assets of the current folder).</summary>
        public static string DataPath
        {
            get => (s_DataPath ?? Path.GetFullPath("Assets")).Replace('\\', '/');
            set => s_DataPath = value == null ? null : Path.GetFullPath(value);
        }

        /// <summary>The project folder (the parent of Assets).</summary>
        public static string Root => Path.GetDirectoryName(Path.GetFullPath(DataPath));
        public static string Full(string path) => Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(Root, path));
        public static string Relative(string path) => Path.GetRelativePath(Root, Full(path)).Replace('\\', '/');

        public static string Folder(string relative)
        {
            var dir = Path.Combine(Root, relative);
            Directory.CreateDirectory(dir);
            return dir.Replace('\\', '/');
        }
    }

    public static class AssetFiles
    {
        static readonly Dictionary<string, (DateTime time, Object obj)> Cache = new Dictionary<string, (DateTime, Object)>();
        static readonly string[] Images = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".exr", ".tif", ".bmp", ".gif" };
        static readonly string[] Texts = { ".txt", ".json", ".xml", ".csv", ".bytes", ".md", ".html", ".htm", ".yaml", ".yml" };

        public static bool Loadable(string path)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".prefab" || ext == ".asset" || ext == ".guiskin" || ext == ".mat" || Images.Contains(ext) || Texts.Contains(ext);
        }

        /// <summary>The main object of an asset file (project-relative or absolute path), one live instance per file while it is unchanged.</summary>
        public static Object Load(string path)
        {
            var full = ProjectPaths.Full(path);
            if (!File.Exists(full) || !Loadable(full))
                return null;
            var time = File.GetLastWriteTimeUtc(full);
            lock (Cache)
                if (Cache.TryGetValue(full, out var hit) && hit.time == time && hit.obj != null)
                    return hit.obj;
            var obj = LoadUncached(full);
            lock (Cache)
                Cache[full] = (time, obj);
            return obj;
        }

        /// <summary>Reads an asset file afresh: serialized files through UnitySerializer, images as blank textures, text as TextAsset.</summary>
        public static Object LoadUncached(string full)
        {
            var ext = Path.GetExtension(full).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(full);
            Object obj;
            if (Images.Contains(ext))
            {
                var bytes = File.ReadAllBytes(full);
                var png = bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
                obj = png ? new Texture2D(BigEndian(bytes, 16), BigEndian(bytes, 20)) : new Texture2D(2, 2);
            }
            else if (Texts.Contains(ext))
                obj = new TextAsset(File.ReadAllBytes(full));
            else
            {
                var objects = UnitySerializer.Read(File.ReadAllText(full));
                obj = objects.OfType<GameObject>().FirstOrDefault() ?? objects.FirstOrDefault();
            }
            if (obj != null)
                obj.name = name;
            return obj;
        }

        static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

        /// <summary>Drops a cached file (after the editor rewrites or deletes it).</summary>
        public static void Forget(string path) { lock (Cache) Cache.Remove(ProjectPaths.Full(path)); }
    }
}
