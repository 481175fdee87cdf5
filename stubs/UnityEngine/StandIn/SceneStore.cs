// Stand-in part, not in Unity: the loaded scenes, their files (JSON by UnitySerializer) and which scene new objects go to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class SceneStore
    {
        internal class Data
        {
            public int handle;
            public string name = "", path = "";
            public bool dirty;
        }

        internal static readonly List<Data> Loaded = new List<Data>();
        static int s_NextHandle;
        static int s_Active;
        /// <summary>While set, new GameObjects go to this scene (0: no scene, i.e. an asset).</summary>
        [ThreadStatic] internal static int? s_CreationTarget;

        internal static int ActiveHandle
        {
            get
            {
                if (Get(s_Active) == null)
                    s_Active = Loaded.Count > 0 ? Loaded[0].handle : NewScene(false).handle;
                return s_Active;
            }
            set => s_Active = value;
        }

        internal static Data Get(int handle) => handle == 0 ? null : Loaded.FirstOrDefault(d => d.handle == handle);
        internal static int CreationHandle() => s_CreationTarget ?? ActiveHandle;
        internal static void MarkDirty(int handle) { var d = Get(handle); if (d != null && s_CreationTarget == null) d.dirty = true; }

        /// <summary>Runs <paramref name="action"/> with new GameObjects going to the given scene handle (0: none).</summary>
        public static T CreatingIn<T>(int sceneHandle, Func<T> action)
        {
            var old = s_CreationTarget;
            s_CreationTarget = sceneHandle;
            try { return action(); }
            finally { s_CreationTarget = old; }
        }

        /// <summary>A new empty scene (name and path empty, as Unity's "Untitled"); not additive closes the others.</summary>
        public static Scene NewScene(bool additive)
        {
            if (!additive)
                foreach (var d in Loaded.ToList())
                    Close(new Scene(d.handle));
            var data = new Data { handle = ++s_NextHandle };
            Loaded.Add(data);
            if (!additive || Get(s_Active) == null)
                s_Active = data.handle;
            return new Scene(data.handle);
        }

        /// <summary>Reads a scene file (path relative to the project folder, or absolute) into a fresh scene and sends the load messages.</summary>
        public static Scene Open(string path, bool additive)
        {
            var full = ProjectPaths.Full(path);
            if (!File.Exists(full))
                throw new ArgumentException($"Scene file not found: '{path}'.");
            var scene = NewScene(additive);
            var data = Get(scene.handle);
            data.path = ProjectPaths.Relative(full);
            data.name = Path.GetFileNameWithoutExtension(full);
            if (!additive)
                s_Active = data.handle;
            var objects = CreatingIn(scene.handle, () => UnitySerializer.ReadObjects(File.ReadAllText(full)));
            data.dirty = false;
            Messages.Loaded(objects);
            data.dirty = false;
            SceneManager.RaiseLoaded(scene, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            return scene;
        }

        /// <summary>Writes the scene's root objects to <paramref name="path"/> (empty: its own path) and takes that path and name.</summary>
        public static void Save(Scene scene, string path)
        {
            var data = Get(scene.handle) ?? throw new ArgumentException("Scene is not valid.");
            path = string.IsNullOrEmpty(path) ? data.path : path;
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("The scene has no path to save to.");
            var full = ProjectPaths.Full(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, UnitySerializer.Write(scene.GetRootGameObjects()));
            data.path = ProjectPaths.Relative(full);
            data.name = Path.GetFileNameWithoutExtension(full);
            data.dirty = false;
        }

        /// <summary>Destroys the scene's objects (OnDisable/OnDestroy) and unloads it.</summary>
        public static void Close(Scene scene)
        {
            var data = Get(scene.handle);
            if (data == null)
                return;
            foreach (var go in scene.GetRootGameObjects())
                Object.DestroyImmediate(go);
            Loaded.Remove(data);
            SceneManager.RaiseUnloaded(scene);
        }

        public static void SetDirty(Scene scene, bool dirty)
        {
            var data = Get(scene.handle);
            if (data != null)
                data.dirty = dirty;
        }
    }
}
