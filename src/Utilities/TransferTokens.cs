/*
 * Stores a transfer token in a file beside a given file, named by appending "_token~" to its path.
 * Unity's importer ignores files whose names end in "~". Reading returns null on any error, and
 * deleting does nothing when no token file exists. Saves go through one static semaphore, so at
 * most one save writes at a time across all paths.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor.Utilities
{
    public static class TransferTokens
    {
        /// <summary>
        /// One slot shared by every save, whatever the path.
        /// </summary>
        private static readonly SemaphoreSlim TokenSemaphore = new SemaphoreSlim(1, 1);

        public static string GetTransferToken(string filePath)
        {
            var tokenPath = GetTransferTokenPath(filePath);
            try
            {
                // Any failure, such as a missing or unreadable file, yields null, so null means no
                // readable token.
                return File.ReadAllText(tokenPath);
            }
            catch
            {
                return null;
            }
        }

        public static string GetTransferTokenPath(string filePath)
        {
            // Example: "Assets/a.bin" maps to "Assets/a.bin_token~".
            return filePath + "_token~";
        }

        public static void DeleteTransferToken(string filePath)
        {
            var tokenPath = GetTransferTokenPath(filePath);

            if(File.Exists(tokenPath))
            {
                File.Delete(tokenPath);
            }
        }

        public static async Task SaveTransferToken(string token, string filePath)
        {
            var tokenPath = GetTransferTokenPath(filePath);

            // The wait is outside the try, so the finally releases only a slot that was actually
            // acquired.
            await TokenSemaphore.WaitAsync();

            try
            {
                await Runtime.Caching.FileIO.WriteStringToPathAsync(token, tokenPath, CancellationToken.None);
            }
            catch (Exception e)
            {
                Debug.Log($"Transfer token failed to save with exception: {e}");
                // The failure is logged, then thrown again as a new Exception whose message
                // includes the original; the finally still releases the semaphore.
                throw new Exception($"Failed to save transfer token with exception {e}.");
            }
            finally
            {
                TokenSemaphore.Release();
            }
        }

    }
}
