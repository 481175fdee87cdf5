using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace BriraDor.Unity.Elements.Runtime.Core.Utilities
{
    /// <summary>
    /// Packs a folder into a zip archive on a worker thread; Progress runs from 0 to 100.
    /// </summary>
    public class ZipFile
    {
        public string SourceDirectory { get; }
        public string DestinationFile { get; }
        public double Progress { get; private set; }

        public ZipFile(string sourceDirectory, string destinationFile)
        {
            SourceDirectory = sourceDirectory;
            DestinationFile = destinationFile;
        }

        /// <summary>
        /// The returned task is the finished work: check it for faults instead of catching.
        /// </summary>
        public Task<Task> StartAsync() => ZipTasks.Run(Pack);

        private void Pack()
        {
            Progress = 0;
            var files = Directory.GetFiles(SourceDirectory, "*", SearchOption.AllDirectories);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DestinationFile)));
            using (var archive = System.IO.Compression.ZipFile.Open(DestinationFile, ZipArchiveMode.Create))
            {
                for (var i = 0; i < files.Length; i++)
                {
                    var entry = Path.GetRelativePath(SourceDirectory, files[i]).Replace('\\', '/');
                    archive.CreateEntryFromFile(files[i], entry);
                    Progress = 100.0 * (i + 1) / files.Length;
                }
            }

            Progress = 100;
        }
    }

    /// <summary>
    /// Unpacks a zip archive on a worker thread, by default into the folder that holds it;
    /// Progress runs from 0 to 100.
    /// </summary>
    public class UnzipFile
    {
        public string ArchiveFile { get; }
        public string DestinationDirectory { get; }
        public double Progress { get; private set; }

        public UnzipFile(string archiveFile, string destinationDirectory = null)
        {
            ArchiveFile = archiveFile;
            DestinationDirectory = destinationDirectory ?? Path.GetDirectoryName(Path.GetFullPath(archiveFile));
        }

        /// <summary>
        /// The returned task is the finished work: check it for faults instead of catching.
        /// </summary>
        public Task<Task> StartAsync() => ZipTasks.Run(Extract);

        private void Extract()
        {
            Progress = 0;
            var root = Path.GetFullPath(DestinationDirectory);
            using (var archive = System.IO.Compression.ZipFile.OpenRead(ArchiveFile))
            {
                var count = archive.Entries.Count;
                for (var i = 0; i < count; i++)
                {
                    var entry = archive.Entries[i];
                    var target = Path.Combine(root, entry.FullName);
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }

                    Progress = 100.0 * (i + 1) / count;
                }
            }

            Progress = 100;
        }
    }

    internal static class ZipTasks
    {
        /// <summary>
        /// Runs the work and hands back its task once it has ended, faulted or not.
        /// </summary>
        public static async Task<Task> Run(Action work)
        {
            var task = Task.Run(work);
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Console.WriteLine("Zip failed: " + e.Message);
            }

            return task;
        }
    }
}
