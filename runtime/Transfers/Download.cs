using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Http = BriraDor.Unity.Elements.Runtime.Core.Utilities.API;

namespace BriraDor.Unity.Elements.Runtime.Transfers
{
    /// <summary>
    /// Downloads a (presigned) address into a file, reporting progress after each chunk.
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

        /// <summary>
        /// Streams the bytes to FilePath. Progress goes to the Progress event; onChunk is not called.
        /// </summary>
        public async Task Start(Action<string> onChunk)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                using (var response = await Http.Client.GetAsync(Url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new Exception(Http.ErrorMessage(response, text));
                    }

                    long total = response.Content.Headers.ContentLength ?? 0;
                    long received = 0;
                    var buffer = new byte[ChunkSize];
                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var file = File.Create(FilePath))
                    {
                        ReportProgress(received, total);
                        int count;
                        while ((count = await stream.ReadAtLeastAsync(buffer, buffer.Length, false).ConfigureAwait(false)) > 0)
                        {
                            await file.WriteAsync(buffer, 0, count).ConfigureAwait(false);
                            received += count;
                            ReportProgress(received, total);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ReportError(e);
                throw;
            }
        }
    }
}
