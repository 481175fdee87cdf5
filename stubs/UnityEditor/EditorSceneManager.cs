// Stand-in for Unity's UnityEditor.SceneManagement (EditorSceneManager over StandIn.SceneStore, with Unity's events).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEditor.SceneManagement
{
    public enum OpenSceneMode { Single, Additive, AdditiveWithoutLoading }
    public enum NewSceneSetup { EmptyScene, DefaultGameObjects }
    public enum NewSceneMode { Single, Additive }

    /// <summary>
    /// Unity's SceneSetup also records isLoaded and isActive. Here only the path is kept, so
    /// restoring a setup cannot bring back which scene was active or unloaded.
    /// </summary>
    [Serializable]
    public class SceneSetup
    {
        public string path;
    }

    public static class EditorSceneManager
    {
        public delegate void SceneOpeningCallback(string path, OpenSceneMode mode);
        public delegate void SceneOpenedCallback(Scene scene, OpenSceneMode mode);
        public delegate void SceneSavingCallback(Scene scene, string path);
        public delegate void SceneSavedCallback(Scene scene);

        public static event SceneOpeningCallback sceneOpening;
        public static event SceneOpenedCallback sceneOpened;
        public static event SceneSavingCallback sceneSaving;
        public static event SceneSavedCallback sceneSaved;

        public static Scene NewScene(NewSceneSetup setup, NewSceneMode mode = NewSceneMode.Single)
        {
            var scene = SceneStore.NewScene(mode == NewSceneMode.Additive);
            if (setup == NewSceneSetup.DefaultGameObjects)
            {
                // In Unity the default Main Camera also carries an AudioListener and the
                // Directional Light is given a rotation. Here the camera gets only a Camera
                // component, and the light keeps the default transform.
                var cam = SceneStore.CreatingIn(scene.handle, () => new GameObject("Main Camera", typeof(Camera)));
                cam.tag = "MainCamera";
                cam.transform.position = new Vector3(0, 1, -10);
                SceneStore.CreatingIn(scene.handle, () => new GameObject("Directional Light", typeof(Light)));
            }
            SceneStore.SetDirty(scene, false);
            return scene;
        }

        public static Scene OpenScene(string scenePath, OpenSceneMode mode = OpenSceneMode.Single)
        {
            sceneOpening?.Invoke(scenePath, mode);
            // Any mode other than Single opens additively here, so AdditiveWithoutLoading loads
            // the scene. In Unity that mode adds the scene to the hierarchy without loading it.
            var scene = SceneStore.Open(scenePath, mode != OpenSceneMode.Single);
            sceneOpened?.Invoke(scene, mode);
            return scene;
        }

        /// <summary>Raises sceneSaving, writes the scene (to its own path, or a new one; a copy keeps the scene's path), raises sceneSaved.</summary>
        public static bool SaveScene(Scene scene, string dstScenePath = "", bool saveAsCopy = false)
        {
            if (!scene.IsValid())
                return false;
            var path = string.IsNullOrEmpty(dstScenePath) ? scene.path : dstScenePath;
            // For a scene that has never been saved, Unity shows a save dialog. This stub logs an
            // error and returns false instead, so SaveOpenScenes also returns false while an
            // untitled scene is open.
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError("The scene has never been saved: give it a path.");
                return false;
            }
            sceneSaving?.Invoke(scene, path);
            if (saveAsCopy && !string.IsNullOrEmpty(scene.path))
            {
                var full = ProjectPaths.Full(path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllText(full, UnitySerializer.Write(scene.GetRootGameObjects()));
            }
            else
                SceneStore.Save(scene, path);
            sceneSaved?.Invoke(scene);
            return true;
        }

        public static bool SaveOpenScenes()
        {
            bool ok = true;
            foreach (var scene in LoadedScenes())
                ok &= SaveScene(scene);
            return ok;
        }

        /// <summary>Asks (Unity's dialog) to save the modified scenes; false if the user cancels.</summary>
        public static bool SaveCurrentModifiedScenesIfUserWantsTo()
        {
            var dirty = LoadedScenes().Where(s => s.isDirty).ToArray();
            if (dirty.Length == 0)
                return true;
            var names = string.Join("\n", dirty.Select(s => s.path == "" ? "Untitled" : s.path));
            switch (EditorUtility.DisplayDialogComplex("Scene(s) Have Been Modified",
                "Do you want to save the changes you made in the scenes:\n" + names + "\n\nYour changes will be lost if you don't save them.",
                "Save", "Cancel", "Don't Save"))
            {
                case 0: return dirty.All(s => SaveScene(s));
                case 1: return false;
                default: return true;
            }
        }

        public static void MarkAllScenesDirty()
        {
            foreach (var scene in LoadedScenes())
                SceneStore.SetDirty(scene, true);
        }

        public static SceneSetup[] GetSceneManagerSetup()
        {
            return LoadedScenes().Where(s => s.path != "").Select(s => new SceneSetup { path = s.path }).ToArray();
        }

        static Scene[] LoadedScenes() => Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).ToArray();
    }
}
