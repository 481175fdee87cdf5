/*
 * Sends JSON requests to back-end URLs and turns the answers into typed objects. The four verb
 * helpers build a request, serialize any body as UTF-8 JSON and attach the bearer token JwtFile
 * currently holds. They then share one send path that disposes the request and response, throws
 * with a message taken from the error body on a non-success status, and otherwise deserializes the
 * text. One HttpClient with a ten-minute timeout is shared by every call.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Core.Auth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BriraDor.Unity.Elements.Runtime.Core.Utilities
{
    /// <summary>
    /// JSON calls to the back end with the signed-in user's bearer token. An error answer becomes
    /// an exception carrying the server's message.
    /// </summary>
    public static class API
    {
        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        public static Task<T> GetAsync<T>(string url) => SendAsync<T>(HttpMethod.Get, url, null);

        public static Task<T> PostAsync<T>(string url, object body) => SendAsync<T>(HttpMethod.Post, url, body);

        public static Task<T> PutAsync<T>(string url, object body) => SendAsync<T>(HttpMethod.Put, url, body);

        public static Task<T> DeleteAsync<T>(string url) => SendAsync<T>(HttpMethod.Delete, url, null);

        private static Task<T> SendAsync<T>(HttpMethod method, string url, object body)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = JsonContent(body);
            }

            // The token is read at send time, so a token that JwtFile saves or deletes applies to
            // the next call; when signed out, no Authorization header is added.
            Authorize(request, JwtFile.JwtToken?.Token);
            return SendAsync<T>(request);
        }

        internal static HttpContent JsonContent(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        internal static void Authorize(HttpRequestMessage request, string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
        }

        /// <summary>
        /// Sends the request and reads the JSON answer as T (default for an empty answer).
        /// </summary>
        internal static async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            using (request)
            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(ErrorMessage(response, text));
                }

                // An empty or whitespace-only answer yields default(T), for example null for
                // List<Node>, instead of a deserialization error.
                return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text);
            }
        }

        /// <summary>
        /// The "message" of a JSON error answer, else its text, else the status.
        /// </summary>
        internal static string ErrorMessage(HttpResponseMessage response, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    var error = JObject.Parse(text);
                    // The first key present wins, in the order message, Message, title; a present
                    // but empty value does not fall through to the next key but leads to the
                    // status line instead.
                    var message = (string)(error["message"] ?? error["Message"] ?? error["title"]);
                    if (!string.IsNullOrEmpty(message))
                    {
                        return message;
                    }
                }
                catch (JsonException)
                {
                    return text;
                }
            }

            // For example, "404 Not Found" when the body is empty or has none of those keys.
            return $"{(int)response.StatusCode} {response.ReasonPhrase}";
        }
    }
}
