using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Http = BriraDor.Unity.Elements.Runtime.Core.Utilities.API;

namespace BriraDor.Unity.Elements.Runtime.Transfers
{
    /// <summary>
    /// Downloads a (presigned) address into a file. The bytes go to "file.download~" first and a
    /// stopped or failed download resumes from there; the file appears only when complete.
    /// </summary>
    public class Download : TransferBase
    {
        public string Url { get; }
        public string FilePath { get; }

        public Download(string url, string filePath)
        {
            Url = url;
            FilePath = filePath;
        }

        public Task Start(Action<string> onChunk) => Start(Upload.Wrap(onChunk));

        /// <summary>
        /// The callback gets the state after each chunk as JSON (Url, FilePath, Received, Length).
        /// </summary>
        public async Task Start(Func<string, Task> onChunk)
        {
            try
            {
                var partial = FilePath + ".download~";
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                long received = File.Exists(partial) ? new FileInfo(partial).Length : 0;

                var request = new HttpRequestMessage(HttpMethod.Get, Url);
                if (received > 0)
                {
                    request.Headers.Range = new RangeHeaderValue(received, null);
                }

                using (request)
                using (var response = await Http.Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    long total = received;
                    if (response.StatusCode != HttpStatusCode.RequestedRangeNotSatisfiable)
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new Exception(Http.ErrorMessage(response, text));
                        }

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            received = 0;
                        }

                        total = response.Content.Headers.ContentRange?.Length ?? received + (response.Content.Headers.ContentLength ?? 0);
                        received = await Receive(response, partial, received, total, onChunk).ConfigureAwait(false);
                    }

                    File.Move(partial, FilePath, true);
                    ReportProgress(total, total);
                }
            }
            catch (Exception e)
            {
                ReportError(e);
                throw;
            }
        }

        private async Task<long> Receive(HttpResponseMessage response, string partial, long received, long total, Func<string, Task> onChunk)
        {
            var buffer = new byte[ChunkSize];
            using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var file = new FileStream(partial, received > 0 ? FileMode.Append : FileMode.Create))
            {
                ReportProgress(received, total);
                while (true)
                {
                    var count = await stream.ReadAtLeastAsync(buffer, buffer.Length, false).ConfigureAwait(false);
                    if (count == 0)
                    {
                        break;
                    }

                    await file.WriteAsync(buffer, 0, count).ConfigureAwait(false);
                    received += count;
                    ReportProgress(received, total);
                    await onChunk(JsonConvert.SerializeObject(new { Url, FilePath, Received = received, Length = total })).ConfigureAwait(false);
                }
            }

            return received;
        }
    }
}
