/*
 * Turns objects into indented JSON and back. WriteAsync passes the text to FileIO to write, while
 * JsonFileSerializer.Read reads a whole file synchronously and deserializes it as T, so a file
 * written by WriteAsync reads back with the same type.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Caching;
using Newtonsoft.Json;

namespace BriraDor.Unity.Elements.Runtime.Core.Utilities
{
    public static class Serialize
    {
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        /// <summary>
        /// Writes the object as indented JSON.
        /// </summary>
        public static async Task WriteAsync(object value, string path)
        {
            await FileIO.WriteStringToPathAsync(ToJson(value), path, CancellationToken.None).ConfigureAwait(false);
        }
    }

    public static class JsonFileSerializer
    {
        public static T Read<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }
    }
}
