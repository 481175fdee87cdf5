// Stand-in for the product's back end: the transfer service. Chunked, resumable uploads by
// asset key, and presigned (signed, expiring) download addresses.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static ContentServer.ContentServerApp;

namespace ContentServer
{
    internal record UploadRequest(string Key, long Length, int ChunkSize);

    internal static class TransferRoutes
    {
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder signed, Store store, Jwt jwt)
        {
            var secret = RandomNumberGenerator.GetBytes(32);
            string Signature(string key, long expires) =>
                Convert.ToHexString(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(key + ":" + expires)));

            // The client turns this answer into its "Token is expired" error and starts over.
            IResult Expired() => Fail(404, "Token is expired");

            signed.MapPost("/upload", (HttpContext context, UploadRequest request) =>
            {
                var org = SessionOf(context).OrganizationId;
                lock (store)
                {
                    if (store.AssetByKey(request.Key, org) == null)
                    {
                        return Fail(404, "No asset with key " + request.Key);
                    }

                    var upload = new UploadState
                    {
                        UploadId = Guid.NewGuid().ToString("N"),
                        Key = request.Key,
                        Length = request.Length,
                        ChunkSize = request.ChunkSize,
                        PartCount = (int)((request.Length + request.ChunkSize - 1) / request.ChunkSize),
                        OrganizationId = org
                    };
                    store.Uploads[upload.UploadId] = upload;
                    Directory.CreateDirectory(Path.Combine(store.UploadsDir, upload.UploadId));
                    return Results.Ok(upload);
                }
            });

            signed.MapGet("/upload/{id}", (HttpContext context, string id) =>
            {
                lock (store)
                {
                    var upload = store.Upload(id, SessionOf(context).OrganizationId);
                    return upload == null ? Expired() : Results.Ok(upload);
                }
            });

            signed.MapPut("/upload/{id}/{part:int}", async (HttpContext context, string id, int part) =>
            {
                UploadState upload;
                lock (store)
                {
                    upload = store.Upload(id, SessionOf(context).OrganizationId);
                }

                if (upload == null)
                {
                    return Expired();
                }

                var path = Path.Combine(store.UploadsDir, id, part.ToString());
                var temp = path + "." + Guid.NewGuid().ToString("N");
                await using (var file = File.Create(temp))
                {
                    await context.Request.Body.CopyToAsync(file);
                }

                lock (store)
                {
                    if (store.Upload(id, upload.OrganizationId) == null)
                    {
                        File.Delete(temp);
                        return Expired();
                    }

                    File.Move(temp, path, true);
                    if (!upload.CompletedParts.Contains(part))
                    {
                        upload.CompletedParts.Add(part);
                        upload.CompletedParts.Sort();
                    }

                    return Results.Ok(upload);
                }
            });

            // Joins the parts into the key's file; the upload is then finished and forgotten.
            signed.MapPost("/upload/{id}/complete", (HttpContext context, string id) =>
            {
                lock (store)
                {
                    var upload = store.Upload(id, SessionOf(context).OrganizationId);
                    if (upload == null)
                    {
                        return Expired();
                    }

                    if (upload.CompletedParts.Count != upload.PartCount)
                    {
                        return Fail(409, $"Upload has {upload.CompletedParts.Count} of {upload.PartCount} parts");
                    }

                    var target = store.ObjectPath(upload.Key);
                    using (var file = File.Create(target + ".joining"))
                    {
                        for (var part = 0; part < upload.PartCount; part++)
                        {
                            using var source = File.OpenRead(Path.Combine(store.UploadsDir, id, part.ToString()));
                            source.CopyTo(file);
                        }
                    }

                    File.Move(target + ".joining", target, true);
                    store.RemoveUpload(id);
                    upload.Completed = true;
                    return Results.Ok(upload);
                }
            });

            // A presigned address for the key's file, valid for an hour.
            signed.MapGet("/download/{key}", (HttpContext context, string key) =>
            {
                lock (store)
                {
                    var path = store.ObjectPath(key);
                    if (store.AssetByKey(key, SessionOf(context).OrganizationId) == null || !File.Exists(path))
                    {
                        return Fail(404, "No file uploaded for key " + key);
                    }

                    var expires = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
                    var request = context.Request;
                    var url = $"{request.Scheme}://{request.Host}{request.PathBase}/transfer/object/{key}?expires={expires}&sig={Signature(key, expires)}";
                    return Results.Ok(new { key, url, length = new FileInfo(path).Length });
                }
            });

            open.MapGet("/object/{key}", (string key, long expires, string sig) =>
            {
                var valid = sig != null && CryptographicOperations.FixedTimeEquals(
                    Encoding.ASCII.GetBytes(Signature(key, expires)), Encoding.ASCII.GetBytes(sig));
                if (!valid || expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                {
                    return Fail(403, "Download address is not valid or has expired");
                }

                var path = store.ObjectPath(key);
                return File.Exists(path)
                    ? Results.File(path, "application/octet-stream")
                    : Fail(404, "No file uploaded for key " + key);
            });
        }
    }
}
