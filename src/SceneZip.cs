/*
 * Exports the active scene's asset dependencies, except C# scripts, as a .unitypackage into a
 * ".temp" folder beside the scene file. It records the package path in ZipDestination and the
 * folder in ZipCleanupPath so callers can find the package and remove the folder later.
 * ZipProgress reports the progress of _zip, or 0 while _zip is null.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BriraDor.Unity.Elements.Editor
{
    [Serializable]
    public class SceneZip
    {
        public string ZipDestination;
        public string ZipCleanupPath;
        private ZipFile _zip;

        public double ZipProgress
        {
            get { return _zip?.Progress ?? 0; }
        }

        public async Task ZipScene()
        {
            // Only a call from a non-background thread does any work, since SceneManager and
            // AssetDatabase are main-thread editor APIs. From a background thread the method
            // returns without packaging anything.
            if (!Thread.CurrentThread.IsBackground)
            {
                var scene = SceneManager.GetActiveScene();

                try
                {
                    // For example, a scene at "Assets/Scenes/Level.unity" gives the folder
                    // Assets/Scenes/.temp/ (as a full path) and the package Level.unitypackage
                    // inside it.
                    var assetsDir = Directory.GetParent(scene.path);
                    ZipCleanupPath = Directory.CreateDirectory(assetsDir.FullName + "/.temp/").FullName;

                    if (string.IsNullOrEmpty(ZipCleanupPath))
                    {
                        Debug.Log("Failed to create temporary directory for zip process.");
                        return;
                    }

                    ZipDestination = ZipCleanupPath + scene.name + ".unitypackage";

                    var dependencies = AssetDatabase.GetDependencies(scene.path);
                    // Dependencies whose path ends in ".cs" are left out, so scripts never go
                    // into the package.
                    AssetDatabase.ExportPackage(dependencies.Where(i => !i.EndsWith(".cs")).ToArray(), ZipDestination,ExportPackageOptions.Default);
                    // Refreshing lets the editor pick up the newly written package file.
                    AssetDatabase.Refresh();
                }
                catch (Exception)
                {
                    Debug.Log("Unable to package your scene. Try restarting Unity.");
                    // The hint is logged, then the original exception is rethrown so the caller
                    // still sees the failure.
                    throw;
                }
            }
        }
    }
}
