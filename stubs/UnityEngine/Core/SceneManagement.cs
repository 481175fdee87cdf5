// Stand-in for Unity's UnityEngine.SceneManagement: scenes are handles into StandIn.SceneStore.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneStore.Data Data => SceneStore.Get(m_Handle);
        public int handle => m_Handle;
        public string name { get => Data?.name ?? ""; set { if (Data != null) Data.name = value ?? ""; } }
        public string path => Data?.path ?? "";
        public bool isLoaded => Data != null;
        public bool isDirty => Data?.dirty ?? false;
        /// <summary>
        /// buildIndex is always -1 in this stub, unlike Unity, which gives the scene's index in the
        /// build settings and -1 only for scenes not in them.
        /// </summary>
        public int buildIndex => -1;
        public bool IsValid() => Data != null;

        public GameObject[] GetRootGameObjects()
        {
            var h = m_Handle;
            return Data == null ? new GameObject[0] : Object.Snapshot().OfType<GameObject>()
                .Where(g => !g.m_Destroyed && g.transform.parent == null && g.m_SceneHandle == h).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        public static int sceneCount => SceneStore.Loaded.Count;
        public static Scene GetActiveScene() => new Scene(SceneStore.ActiveHandle);
        public static Scene GetSceneAt(int index) => new Scene(SceneStore.Loaded[index].handle);
        public static Scene GetSceneByPath(string path) =>
            new Scene(SceneStore.Loaded.FirstOrDefault(d => SamePath(d.path, path))?.handle ?? 0);
        static bool SamePath(string a, string b) =>
            !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) && string.Equals(a, ProjectPaths.Relative(b), StringComparison.OrdinalIgnoreCase);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
                return false;
            var old = GetActiveScene();
            SceneStore.ActiveHandle = scene.handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A null or non-root GameObject or an invalid scene silently does nothing here,
            // whereas Unity reports such calls as errors.
            if (go == null || !scene.IsValid() || go.transform.parent != null)
                return;
            SceneStore.MarkDirty(go.m_SceneHandle);
            go.m_SceneHandle = scene.handle;
            SceneStore.MarkDirty(scene.handle);
        }

        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
    }
}
