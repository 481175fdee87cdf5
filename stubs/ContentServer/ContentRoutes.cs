// Stand-in for the product's back end: nodes (categories, courses) and their assets, scoped to
// the caller's organisation, and the access types.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static ContentServer.ContentServerApp;

namespace ContentServer
{
    internal record NodeBody(int ParentId, string Name, int? AccessID, JsonObject MetaData);

    internal record AssetBody(int NodeID, string Name, long Length, JsonObject MetaData);

    internal static class ContentRoutes
    {
        public static void Map(RouteGroupBuilder content, Store store)
        {
            IResult NoNode(int id) => Fail(404, "Node " + id + " not found");

            // Nodes whose metadata has the data type, e.g. ?dataType=CATEGORY.
            content.MapGet("/node", (HttpContext context, string dataType = null) =>
            {
                var org = SessionOf(context).OrganizationId;
                lock (store)
                {
                    return Results.Ok(store.Nodes.Values
                        .Where(n => n.OrganizationId == org && (dataType == null || Store.Meta(n.MetaData, "DataType") == dataType))
                        .OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase).ToList());
                }
            });

            content.MapGet("/node/{id:int}", (HttpContext context, int id) =>
            {
                lock (store)
                {
                    var node = store.NodeInOrg(id, SessionOf(context).OrganizationId);
                    return node == null ? NoNode(id) : Results.Ok(node);
                }
            });

            content.MapGet("/node/{id:int}/children", (HttpContext context, int id) =>
            {
                var org = SessionOf(context).OrganizationId;
                lock (store)
                {
                    return store.NodeInOrg(id, org) == null
                        ? NoNode(id)
                        : Results.Ok(store.Nodes.Values.Where(n => n.ParentId == id && n.OrganizationId == org)
                            .OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase).ToList());
                }
            });

            content.MapPost("/node", (HttpContext context, NodeBody body) =>
            {
                var org = SessionOf(context).OrganizationId;
                lock (store)
                {
                    var node = new Node { Id = store.NextId(), OrganizationId = org };
                    Apply(node, body);
                    store.Nodes[node.Id] = node;
                    return Results.Ok(node);
                }
            });

            content.MapPut("/node/{id:int}", (HttpContext context, int id, NodeBody body) =>
            {
                var org = SessionOf(context).OrganizationId;
                lock (store)
                {
                    var node = store.NodeInOrg(id, org);
                    if (node == null)
                    {
                        return NoNode(id);
                    }

                    Apply(node, body);
                    return Results.Ok(node);
                }
            });

            // Removes the node with everything under it; answers the removed node.
            content.MapDelete("/node/{id:int}", (HttpContext context, int id) =>
            {
                lock (store)
                {
                    var node = store.NodeInOrg(id, SessionOf(context).OrganizationId);
                    if (node == null)
                    {
                        return NoNode(id);
                    }

                    store.DeleteTree(node);
                    return Results.Ok(node);
                }
            });

            content.MapGet("/asset/{id:int}/node", (HttpContext context, int id) =>
            {
                lock (store)
                {
                    return store.NodeInOrg(id, SessionOf(context).OrganizationId) == null
                        ? NoNode(id)
                        : Results.Ok(store.Assets.Values.Where(a => a.NodeID == id).OrderBy(a => a.Id).ToList());
                }
            });

            // A new asset gets the key its file is uploaded and downloaded under.
            content.MapPost("/asset", (HttpContext context, AssetBody body) =>
            {
                lock (store)
                {
                    if (store.NodeInOrg(body.NodeID, SessionOf(context).OrganizationId) == null)
                    {
                        return NoNode(body.NodeID);
                    }

                    var asset = new Asset { Id = store.NextId(), NodeID = body.NodeID, Key = Guid.NewGuid().ToString("N") };
                    Apply(asset, body);
                    store.Assets[asset.Id] = asset;
                    return Results.Ok(asset);
                }
            });

            content.MapPut("/asset/{id:int}", (HttpContext context, int id, AssetBody body) =>
            {
                lock (store)
                {
                    if (!store.Assets.TryGetValue(id, out var asset) || store.NodeInOrg(asset.NodeID, SessionOf(context).OrganizationId) == null)
                    {
                        return Fail(404, "Asset " + id + " not found");
                    }

                    Apply(asset, body);
                    return Results.Ok(asset);
                }
            });

            content.MapGet("/access", () => Results.Ok(store.AccessTypes.OrderBy(a => a.DisplayOrder)));
        }

        static void Apply(Node node, NodeBody body)
        {
            node.ParentId = body.ParentId;
            node.Name = body.Name.Trim();
            node.AccessID = body.AccessID;
            node.MetaData = body.MetaData ?? new JsonObject();
        }

        static void Apply(Asset asset, AssetBody body)
        {
            asset.Name = Path.GetFileName(body.Name ?? asset.Key);
            asset.Length = body.Length;
            asset.MetaData = body.MetaData ?? new JsonObject();
        }
    }
}
