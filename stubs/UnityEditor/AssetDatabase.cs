// Stand-in for Unity's AssetDatabase (project-relative "Assets/..." paths, JSON asset files, packages as zips), FileUtil,
// and Unity's default references of editor scripts (read from Assets/Editor/DefaultReferences.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        public delegate void ImportPackageCallback(string packageName);
        public static event ImportPackageCallback importPackageCompleted;

        static readonly Dictionary<string, Object> s_ByPath = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<Object, string> s_PathOf = new Dictionary<Object, string>(ReferenceEqualityComparer.Instance);
        internal static readonly HashSet<Object> s_Dirty = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly Regex AssetRef = new Regex("\"(Assets/[^\"\\\\]+)\"");

        /// <summary>The Unity serializer resolves and names asset references through this registry.</summary>
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Hook()
        {
            UnitySerializer.ResolveAsset = path => LoadAssetAtPath(path, typeof(Object));
            UnitySerializer.AssetPathOf = obj => Contains(obj) ? GetAssetPath(obj) : null;
        }

        static string Rel(string path)
        {
            path = (path ?? "").Replace('\\', '/').TrimEnd('/');
            return Path.IsPathRooted(path) ? ProjectPaths.Relative(path) : path;
        }

        static void Register(string path, Object obj)
        {
            if (s_ByPath.TryGetValue(path, out var old))
                s_PathOf.Remove(old);
            s_ByPath[path] = obj;
            s_PathOf[obj] = path;
        }

        static void Unregister(string path)
        {
            foreach (var key in s_ByPath.Keys.Where(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                s_PathOf.Remove(s_ByPath[key]);
                s_ByPath.Remove(key);
                AssetFiles.Forget(key);
            }
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => (T)LoadAssetAtPath(assetPath, typeof(T));

        /// <summary>The live instance for the path if there is one, else the file read (and kept) as that path's asset.</summary>
        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            if (string.IsNullOrEmpty(assetPath))
                return null;
            var path = Rel(assetPath);
            if (!s_ByPath.TryGetValue(path, out var obj) || obj == null)
            {
                obj = AssetFiles.Load(path);
                if (obj == null)
                    return null;
                Register(path, obj);
            }
            if (type == null || type.IsInstanceOfType(obj))
                return obj;
            return obj is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        public static bool Contains(Object obj) => obj != null && GetAssetPath(obj) != "";

        /// <summary>The asset path of an asset (or of a prefab's part), "" for anything else.</summary>
        public static string GetAssetPath(Object assetObject)
        {
            if (assetObject == null)
                return "";
            if (s_PathOf.TryGetValue(assetObject, out var path))
                return path;
            var go = assetObject as GameObject ?? (assetObject as Component)?.gameObject;
            return go != null && !go.scene.IsValid() && s_PathOf.TryGetValue(go.transform.root.gameObject, out path) ? path : "";
        }

        /// <summary>
        /// Unity's CreateAsset rejects a path whose folder does not exist. This stub instead
        /// creates any missing folders (in Write) and stores the asset as JSON text. Any asset
        /// already at that path is dropped first, along with anything registered beneath it.
        /// </summary>
        public static void CreateAsset(Object asset, string path)
        {
            path = Rel(path);
            Unregister(path);
            asset.name = Path.GetFileNameWithoutExtension(path);
            Write(asset, path);
            Register(path, asset);
        }

        static void Write(Object asset, string path)
        {
            var full = ProjectPaths.Full(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, UnitySerializer.Write(new[] { asset }));
            AssetFiles.Forget(path);
        }

        public static void SaveAssets()
        {
            foreach (var asset in s_Dirty.ToList())
                if (asset != null && s_PathOf.TryGetValue(asset, out var path))
                    Write(asset, path);
            s_Dirty.Clear();
        }

        /// <summary>
        /// Unity's Refresh imports new and changed files. This stub only forgets registered assets
        /// whose files no longer exist.
        /// </summary>
        public static void Refresh()
        {
            foreach (var path in s_ByPath.Keys.Where(p => !File.Exists(ProjectPaths.Full(p))).ToList())
                Unregister(path);
        }

        public static bool DeleteAsset(string path)
        {
            path = Rel(path);
            var full = ProjectPaths.Full(path);
            bool found = File.Exists(full) || Directory.Exists(full);
            if (Directory.Exists(full))
                Directory.Delete(full, true);
            else if (File.Exists(full))
                File.Delete(full);
            if (File.Exists(full + ".meta"))
                File.Delete(full + ".meta");
            Unregister(path);
            return found;
        }

        public static string[] GetDependencies(string pathName) => GetDependencies(new[] { pathName }, true);
        public static string[] GetDependencies(string pathName, bool recursive) => GetDependencies(new[] { pathName }, recursive);

        /// <summary>The given paths plus the asset files their JSON references ("Assets/..." strings), recursively if asked.</summary>
        public static string[] GetDependencies(string[] pathNames, bool recursive)
        {
            var result = new List<string>();
            var queue = new Queue<(string path, int depth)>(pathNames.Select(p => (Rel(p), 0)));
            while (queue.Count > 0)
            {
                var (path, depth) = queue.Dequeue();
                if (result.Contains(path, StringComparer.OrdinalIgnoreCase))
                    continue;
                result.Add(path);
                var full = ProjectPaths.Full(path);
                // Unity follows the GUID references of any asset. This stub scans only scene,
                // prefab, asset, GUI skin and material files, and only for quoted "Assets/..."
                // paths that exist on disk.
                if ((depth > 0 && !recursive) || !File.Exists(full) || !".unity.prefab.asset.guiskin.mat.".Contains(Path.GetExtension(full).ToLowerInvariant() + "."))
                    continue;
                foreach (Match m in AssetRef.Matches(File.ReadAllText(full)))
                    if (File.Exists(ProjectPaths.Full(m.Groups[1].Value)))
                        queue.Enqueue((m.Groups[1].Value, depth + 1));
            }
            return result.ToArray();
        }



        /// <summary>
        /// Unity writes a .unitypackage (a gzipped tar keyed by GUID) and honours Recurse and
        /// Interactive. This stub writes a plain zip of project-relative paths, always takes
        /// folders with all their contents, and acts on IncludeDependencies alone.
        /// </summary>
        public static void ExportPackage(string[] assetPathNames, string fileName, ExportPackageOptions flags)
        {
            var paths = assetPathNames.Select(Rel).ToList();
            if ((flags & ExportPackageOptions.IncludeDependencies) != 0)
                paths = GetDependencies(paths.ToArray(), true).ToList();
            var files = new List<string>();
            foreach (var path in paths)
            {
                var full = ProjectPaths.Full(path);
                if (Directory.Exists(full))
                    files.AddRange(Directory.GetFiles(full, "*", SearchOption.AllDirectories).Select(f => ProjectPaths.Relative(f)));
                else if (File.Exists(full))
                    files.Add(path);
            }
            var target = ProjectPaths.Full(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(target))
                File.Delete(target);
            using (var zip = ZipFile.Open(target, ZipArchiveMode.Create))
                foreach (var file in files.Distinct(StringComparer.OrdinalIgnoreCase))
                    zip.CreateEntryFromFile(ProjectPaths.Full(file), file);
            HostIO.Print($"[Export Package] {Path.GetFileName(target)}: {files.Distinct(StringComparer.OrdinalIgnoreCase).Count()} files");
        }

        /// <summary>Extracts a package zip into the project and raises importPackageCompleted with the package name.</summary>
        public static void ImportPackage(string packagePath, bool interactive)
        {
            // The interactive flag is ignored here. Unity shows its import window when it is true,
            // but this stub extracts every entry inside the project root at once and overwrites
            // existing files.
            var name = Path.GetFileNameWithoutExtension(packagePath);
            var root = ProjectPaths.Root;
            int count = 0;
            using (var zip = ZipFile.OpenRead(ProjectPaths.Full(packagePath)))
                foreach (var entry in zip.Entries.Where(e => e.Name != ""))
                {
                    var dest = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (!dest.StartsWith(root))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    entry.ExtractToFile(dest, true);
                    Unregister(ProjectPaths.Relative(dest));
                    count++;
                }
            HostIO.Print($"[Import Package] {name}: {count} files");
            importPackageCompleted?.Invoke(name);
        }
    }

    public static class FileUtil
    {
        /// <summary>Deletes a file or a folder (with its contents); false if there was nothing.</summary>
        public static bool DeleteFileOrDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else if (File.Exists(path))
                File.Delete(path);
            else
                return false;
            return true;
        }
    }

    /// <summary>Unity's default references: an editor script's asset fields set from Assets/Editor/DefaultReferences.json
    /// (array of {"class","field","asset"}) when an Editor or EditorWindow is created.</summary>
    internal static class DefaultReferences
    {
        static string s_File;
        static DateTime s_Time;
        static List<(string cls, string field, string asset)> s_Entries = new List<(string, string, string)>();

        public static void Apply(object target)
        {
            try
            {
                Load();
                var type = target.GetType();
                foreach (var (cls, field, asset) in s_Entries)
                {
                    if (type.Name != cls && type.FullName != cls)
                        continue;
                    var f = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f != null && f.GetValue(target) as Object == null)
                        f.SetValue(target, AssetDatabase.LoadAssetAtPath(asset, f.FieldType));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void Load()
        {
            var file = ProjectPaths.Full("Assets/Editor/DefaultReferences.json");
            var time = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
            if (file == s_File && time == s_Time)
                return;
            s_File = file;
            s_Time = time;
            s_Entries = new List<(string, string, string)>();
            if (time == DateTime.MinValue)
                return;
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            foreach (var e in doc.RootElement.EnumerateArray())
                s_Entries.Add((e.GetProperty("class").GetString(), e.GetProperty("field").GetString(), e.GetProperty("asset").GetString()));
        }
    }
}
