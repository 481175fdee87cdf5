// Stand-in for the product's back end: heatmap scenes (one per course step and version) and
// their OBJ geometry.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static ContentServer.ContentServerApp;

namespace ContentServer
{
    internal static class HeatmapRoutes
    {
        public static void Map(RouteGroupBuilder heatmap, Store store)
        {
            string ObjPath(int id) => Path.Combine(store.HeatmapsDir, id + ".obj");

            // Registers a step's scene; publishing the same step and version again replaces it.
            heatmap.MapPost("/scene", (HttpContext context, HeatmapScene scene) =>
            {
                var org = SessionOf(context).OrganizationId;
                lock (store)
                {
                    if (scene.MetaData == null || store.NodeInOrg(scene.MetaData.NodeId, org) == null)
                    {
                        return Fail(400, "A heatmap scene needs the node it belongs to");
                    }

                    if (string.IsNullOrEmpty(scene.SceneID))
                    {
                        return Fail(400, "A heatmap scene needs its step id");
                    }

                    var same = store.Scenes.Values.FirstOrDefault(s => s.OrganizationId == org && s.MetaData.NodeId == scene.MetaData.NodeId
                        && s.SceneID == scene.SceneID && s.SceneVersion == scene.SceneVersion);
                    scene.Id = same?.Id ?? store.NextId();
                    scene.ObjLength = same?.ObjLength ?? 0;
                    scene.OrganizationId = org;
                    store.Scenes[scene.Id] = scene;
                    return Results.Ok(scene);
                }
            });

            heatmap.MapGet("/scene", (HttpContext context, int? nodeId) =>
            {
                var org = SessionOf(context).OrganizationId;
                lock (store)
                {
                    return Results.Ok(store.Scenes.Values
                        .Where(s => s.OrganizationId == org && (nodeId == null || s.MetaData.NodeId == nodeId))
                        .OrderBy(s => s.Id).ToList());
                }
            });

            heatmap.MapPut("/scene/{id:int}/obj", async (HttpContext context, int id) =>
            {
                HeatmapScene scene;
                lock (store)
                {
                    store.Scenes.TryGetValue(id, out scene);
                }

                if (scene == null || scene.OrganizationId != SessionOf(context).OrganizationId)
                {
                    return Fail(404, "Heatmap scene " + id + " not found");
                }

                var temp = ObjPath(id) + "." + Guid.NewGuid().ToString("N");
                await using (var file = File.Create(temp))
                {
                    await context.Request.Body.CopyToAsync(file);
                }

                File.Move(temp, ObjPath(id), true);
                scene.ObjLength = new FileInfo(ObjPath(id)).Length;
                return Results.Ok(scene);
            });

            heatmap.MapGet("/scene/{id:int}/obj", (HttpContext context, int id) =>
            {
                lock (store)
                {
                    var found = store.Scenes.TryGetValue(id, out var scene) && scene.OrganizationId == SessionOf(context).OrganizationId;
                    return found && File.Exists(ObjPath(id))
                        ? Results.File(ObjPath(id), "model/obj", scene.FileName)
                        : Fail(404, "No OBJ file for heatmap scene " + id);
                }
            });
        }
    }
}
