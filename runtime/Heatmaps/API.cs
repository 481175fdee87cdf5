using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Core.Auth;
using Http = BriraDor.Unity.Elements.Runtime.Core.Utilities.API;
using Cfg = BriraDor.Unity.Elements.Runtime.Core.Config.Config;

namespace BriraDor.Unity.Elements.Runtime.Heatmaps
{
    /// <summary>
    /// The heatmap service: scenes and their OBJ geometry.
    /// </summary>
    public static class API
    {
        /// <summary>
        /// Registers the scene; the answer carries the server's id.
        /// </summary>
        public static Task<Scene> CreateSceneAsync(Scene scene)
        {
            return Http.PostAsync<Scene>(Cfg.URIs.HeatmapURI + "/scene", scene);
        }

        /// <summary>
        /// Uploads the OBJ file as the scene's geometry.
        /// </summary>
        public static async Task PutObjWithPathForScene(string objFilePath, Scene scene)
        {
            var content = new ByteArrayContent(await File.ReadAllBytesAsync(objFilePath).ConfigureAwait(false));
            content.Headers.ContentType = new MediaTypeHeaderValue("model/obj");
            var request = new HttpRequestMessage(HttpMethod.Put, $"{Cfg.URIs.HeatmapURI}/scene/{scene.Id}/obj") { Content = content };
            Http.Authorize(request, JwtFile.JwtToken?.Token);
            await Http.SendAsync<object>(request).ConfigureAwait(false);
        }
    }
}
