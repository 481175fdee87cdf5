/*
 * Exports the scene objects currently selected in the editor to a Wavefront OBJ text file. The
 * menu command copies each selected object under one temporary parent, calls DoExport on a new
 * instance, deletes the parent and shows a result dialog. DoExport writes a header and moves the
 * root to the origin. It then walks the hierarchy through ProcessTransform, writes the text with
 * WriteToFile and restores the root's position, with all of this work between ObjExporter.Start
 * and ObjExporter.End.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor.Heatmaps
{
    public class ObjExporterSO : ScriptableObject
    {
        [MenuItem("BriraDor/Export/Selected To OBJ")]
        public static void ExportSelectedObjects()
        {
            //Add all selected objects to a new temporary game object
            GameObject temp = new GameObject("OBJ->Export->Temp");
            // Each selection is copied as a child of the temp root, so moving the root during
            // export leaves the originals in place.
            foreach (GameObject g in Selection.gameObjects)
                if (g.transform != null)
                    Instantiate(g, temp.transform);

            //The string name of the file path
            bool success = false;
            Directory.CreateDirectory(Application.dataPath + "/.Temp");
            // The file goes in a dot-prefixed folder under Assets, which Unity does not import,
            // and is named from Time.time; a Time.time of 12.5 gives .Temp/12.5.obj.
            string filePath = Application.dataPath + "/.Temp/" + Time.time + ".obj";
            try
            {
                //Create the export script on the fly and export
                success = CreateInstance<ObjExporterSO>().DoExport(true, temp.transform, filePath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // The exception is logged and rethrown, but the finally block still removes the
                // temp root and, on a foreground thread, shows the failure dialog, because success
                // is still false.
                throw;
            }
            finally
            {
                //Destroy the temporary object, not really needed
                DestroyImmediate(temp);

                //Show success dialog 
                if (!System.Threading.Thread.CurrentThread.IsBackground)
                {
                    if (success)
                    {
                        string successMessage = "Your selection/s were exported to - \n \"" + filePath + "\"";
                        EditorUtility.DisplayDialog("OBJ Exporter", successMessage, "OK");
                    }
                    else
                    {
                        EditorUtility.DisplayDialog("OBJ Exporter", "Failed to export selections, try restarting Unity.", "OK");
                    }
                }
            }
        }

        /*
         * Main export function
         */
        public bool DoExport(bool makeSubmeshes, Transform t, string suggestedFilePath)
        {
            if (t == null)
                return false;

            // A path with no file name, such as one that ends in a directory separator, stops the
            // export before any file is written and returns false.
            String fileName = Path.GetFileNameWithoutExtension(suggestedFilePath);
            if (string.IsNullOrEmpty(fileName))
                return false;

            ObjExporter.Start();

            StringBuilder meshString = new StringBuilder();
            // Header lines start with #, which is OBJ's comment marker, and hold the file name and
            // the current date and time.
            meshString.Append("#" + fileName + ".obj"
                    + "\n#" + System.DateTime.Now.ToLongDateString()
                    + "\n#" + System.DateTime.Now.ToLongTimeString()
                    + "\n#-------"
                    + "\n\n");

            // The root sits at the world origin while the hierarchy is walked and written; its old
            // position is restored after the write.
            Vector3 originalPosition = t.position;
            t.position = Vector3.zero;

            // Without submeshes, the whole file is one OBJ group named after the root; with them,
            // ProcessTransform opens a separate group for each transform it visits.
            if (!makeSubmeshes)
            {
                meshString.Append("g ").Append(t.name).Append("\n");
            }
            meshString.Append(ProcessTransform(t, makeSubmeshes));

            WriteToFile(meshString.ToString(), suggestedFilePath);

            t.position = originalPosition;

            ObjExporter.End();
            return true;
        }

        private static string ProcessTransform(Transform t, bool makeSubmeshes)
        {
            StringBuilder meshString = new StringBuilder();

            meshString.Append("#" + t.name + "\n#-------\n");
            if (makeSubmeshes)
            {
                meshString.Append("g ").Append(t.name).Append("\n");
            }

            MeshFilter mf = t.GetComponent<MeshFilter>();
            Runtime.Heatmaps.Utils.HideFromHeatmap h = t.GetComponent<Runtime.Heatmaps.Utils.HideFromHeatmap>();
            // A HideFromHeatmap component skips this transform's own MeshFilter and
            // SkinnedMeshRenderer meshes, but its children are still visited below.
            if (mf && h == null)
            {
                meshString.Append(ObjExporter.MeshToString(mf, t));
            }

            SkinnedMeshRenderer smf = t.GetComponent<SkinnedMeshRenderer>();
            if (smf && smf.sharedMesh != null && h == null)
            {
                meshString.Append(ObjExporter.MeshToString(smf.sharedMesh, t));
            }


            for (int i = 0; i < t.childCount; i++)
            {
                // A child is entered only when both this object and that child are active in their
                // own right; activeSelf ignores the state of parents.
                if (t.gameObject.activeSelf && t.GetChild(i).gameObject.activeSelf)
                {
                    meshString.Append(ProcessTransform(t.GetChild(i), makeSubmeshes));
                }
            }

            return meshString.ToString();
        }

        /// <summary>
        /// Returns false after a successful write; a write error is logged and rethrown rather than
        /// returned.
        /// </summary>
        private static bool WriteToFile(string s, string filename)
        {
            var errorWriting = false;
            try
            {
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    sw.Write(s);
                }
            }
            catch (Exception e)
            {
                errorWriting = true;
                Console.WriteLine(e);
                throw;
            }

            return errorWriting;
        }
    }
}
