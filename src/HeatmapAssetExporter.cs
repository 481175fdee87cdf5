/*
 * Registers each step's OBJ file as a heatmap scene for a course node and uploads the file. Scenes
 * are tied to the node's id, the signed-in user's id and the course version. The method returns
 * false if any exception occurs; scenes created before that point are kept.
 */
using BriraDor.Unity.Elements.Editor.Heatmaps;
using BriraDor.Unity.Elements.Runtime.Core.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace BriraDor.Unity.Elements.Editor
{
    public static class HeatmapAssetExporter
    {

        /// <summary>
        /// Steps whose OBJ file is missing on disk are skipped without error. The first exception
        /// stops the remaining steps.
        /// </summary>
        public async static Task<bool> CreateAssetsAndSubmitForPathsForNode(
            IEnumerable<HeatmapObjStepsRetriever.StepObjPath> stepObjPaths, 
            Node courseNode, 
            double progress)
        {

            try
            {
                var nodeMetaData = new Runtime.Heatmaps.MetaData
                {
                    NodeId = courseNode.Id,
                    UserId = JwtFile.JwtClaims.UserID
                };

                foreach (var stepObjPath in stepObjPaths)
                {
                    if (File.Exists(stepObjPath.objFilePath) == false)
                    {
                        continue;
                    }

                    // The step's GUID becomes the scene id, and only the file name, not its path,
                    // is sent.
                    var heatMapScene = await Runtime.Heatmaps.API.CreateSceneAsync(
                        new Runtime.Heatmaps.Scene
                        {
                            SceneID = stepObjPath.stepGuid,
                            DisplayName = stepObjPath.displayName,
                            FileName = Path.GetFileName(stepObjPath.objFilePath),
                            SceneVersion = courseNode.MetaData.Version.ToString(),
                            MetaData = nodeMetaData
                        });

                    // The OBJ file is uploaded only when a scene came back, checked by both
                    // reference and Equals(null).
                    if (heatMapScene != null && heatMapScene.Equals(null) == false)
                    {
                        await Runtime.Heatmaps.API.PutObjWithPathForScene(stepObjPath.objFilePath, heatMapScene);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is written to the console and reported to the caller only as
                // false.
                Console.WriteLine(e);
                return false;
            }

            return true;
        }
    }
}
