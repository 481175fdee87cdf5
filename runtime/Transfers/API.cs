using System.Net.Http;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Auth;
using Http = BriraDor.Unity.Elements.Runtime.Core.Utilities.API;

namespace BriraDor.Unity.Elements.Runtime.Transfers
{
    /// <summary>
    /// The transfer service: chunked uploads by asset key and presigned download addresses.
    /// </summary>
    public class API
    {
        public ApiAuth Auth { get; }
        public string URI { get; }

        public API(ApiAuth auth, string uri)
        {
            Auth = auth;
            URI = uri.TrimEnd('/');
        }

        /// <summary>
        /// A signed address from which the asset's file can be fetched without credentials.
        /// </summary>
        public Task<PresignedDownload> GetPresignedDownload(string key) => Send<PresignedDownload>(HttpMethod.Get, "/download/" + key);

        /// <summary>
        /// Opens an upload of a file of the given length for the asset key.
        /// </summary>
        public Task<UploadToken> CreateUploadAsync(string key, long length, int chunkSize) =>
            Send<UploadToken>(HttpMethod.Post, "/upload", Http.JsonContent(new { Key = key, Length = length, ChunkSize = chunkSize }));

        /// <summary>
        /// The server's state of an open upload; an upload it no longer knows fails with "Token is expired".
        /// </summary>
        public Task<UploadToken> GetUploadAsync(string uploadId) => Send<UploadToken>(HttpMethod.Get, "/upload/" + uploadId);

        public Task PutPartAsync(string uploadId, int part, byte[] buffer, int count) =>
            Send<object>(HttpMethod.Put, $"/upload/{uploadId}/{part}", new ByteArrayContent(buffer, 0, count));

        /// <summary>
        /// Joins the parts and stores the file under the upload's key.
        /// </summary>
        public Task CompleteUploadAsync(string uploadId) => Send<object>(HttpMethod.Post, $"/upload/{uploadId}/complete");

        private Task<T> Send<T>(HttpMethod method, string path, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, URI + path) { Content = content };
            Http.Authorize(request, Auth.Token);
            return Http.SendAsync<T>(request);
        }
    }

    public class PresignedDownload
    {
        public string key;
        public string url;
        public long length;
    }
}
