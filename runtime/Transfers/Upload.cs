using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BriraDor.Unity.Elements.Runtime.Transfers
{
    /// <summary>
    /// Uploads a file to an asset key in chunks. After each chunk the token (JSON of UploadToken)
    /// goes to the caller's callback, so an interrupted upload can be continued from it.
    /// </summary>
    public class Upload : TransferBase
    {
        private readonly API _api;

        public string Key { get; }
        public string FilePath { get; }
        public UploadToken Token { get; private set; }

        public Upload(API api, string key, string filePath)
        {
            _api = api;
            Key = key;
            FilePath = filePath;
        }

        public Task Start(Action<string> onToken) => Start(Wrap(onToken));

        public async Task Start(Func<string, Task> onToken)
        {
            try
            {
                Token = await _api.CreateUploadAsync(Key, new FileInfo(FilePath).Length, ChunkSize).ConfigureAwait(false);
                Token.FilePath = FilePath;
                await onToken(JsonConvert.SerializeObject(Token)).ConfigureAwait(false);
                await SendParts(onToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                ReportError(e);
                throw;
            }
        }

        public Task Continue(string token, Action<string> onToken) => Continue(token, Wrap(onToken));

        /// <summary>
        /// Sends the parts the server is missing. Fails with "Token is expired" when the server no
        /// longer knows the upload or the file has changed since.
        /// </summary>
        public async Task Continue(string token, Func<string, Task> onToken)
        {
            try
            {
                var saved = JsonConvert.DeserializeObject<UploadToken>(token);
                if (saved?.UploadId == null || saved.Key != Key || saved.Length != new FileInfo(FilePath).Length)
                {
                    throw new Exception(UploadToken.Expired);
                }

                Token = await _api.GetUploadAsync(saved.UploadId).ConfigureAwait(false);
                Token.FilePath = FilePath;
                await SendParts(onToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                ReportError(e);
                throw;
            }
        }

        private async Task SendParts(Func<string, Task> onToken)
        {
            var buffer = new byte[Token.ChunkSize];
            using (var file = File.OpenRead(FilePath))
            {
                ReportProgress(Sent(), Token.Length);
                for (var part = 0; part < Token.PartCount; part++)
                {
                    if (Token.CompletedParts.Contains(part))
                    {
                        continue;
                    }

                    file.Position = (long)part * Token.ChunkSize;
                    var count = (int)Token.PartLength(part);
                    await file.ReadExactlyAsync(buffer, 0, count).ConfigureAwait(false);
                    await _api.PutPartAsync(Token.UploadId, part, buffer, count).ConfigureAwait(false);
                    Token.CompletedParts.Add(part);
                    ReportProgress(Sent(), Token.Length);
                    await onToken(JsonConvert.SerializeObject(Token)).ConfigureAwait(false);
                }
            }

            await _api.CompleteUploadAsync(Token.UploadId).ConfigureAwait(false);
            Token.Completed = true;
            ReportProgress(Token.Length, Token.Length);
            await onToken(JsonConvert.SerializeObject(Token)).ConfigureAwait(false);
        }

        private long Sent() => Token.CompletedParts.Sum(part => Token.PartLength(part));

        internal static Func<string, Task> Wrap(Action<string> callback)
        {
            return value =>
            {
                callback?.Invoke(value);
                return Task.CompletedTask;
            };
        }
    }
}
