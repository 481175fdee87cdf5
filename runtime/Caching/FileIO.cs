using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BriraDor.Unity.Elements.Runtime.Caching
{
    public static class FileIO
    {
        /// <summary>
        /// Writes the text through a temporary file that replaces the target, so a reader never
        /// sees a half-written file; the folder is created when missing.
        /// </summary>
        public static async Task WriteStringToPathAsync(string text, string path, CancellationToken cancellationToken)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            var temp = path + ".tmp";
            await File.WriteAllTextAsync(temp, text, cancellationToken).ConfigureAwait(false);
            File.Move(temp, path, true);
        }
    }
}
