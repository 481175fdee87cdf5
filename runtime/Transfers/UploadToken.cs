using System;
using System.Collections.Generic;

namespace BriraDor.Unity.Elements.Runtime.Transfers
{
    /// <summary>
    /// The state of a chunked upload, saved after every chunk so it can be resumed.
    /// </summary>
    [Serializable]
    public class UploadToken
    {
        public const string Expired = "Token is expired";

        public string UploadId;
        public string Key;
        public string FilePath;
        /// <summary>
        /// The file's length in bytes.
        /// </summary>
        public long Length;
        public int ChunkSize;
        public int PartCount;
        public List<int> CompletedParts = new List<int>();
        /// <summary>
        /// The server has joined the parts and holds the file.
        /// </summary>
        public bool Completed;

        public bool Complete()
        {
            return Completed;
        }

        public long PartLength(int part)
        {
            return Math.Min(ChunkSize, Length - (long)part * ChunkSize);
        }
    }
}
