// The editor host's entry: the interactive editor (commands on stdin) or the Unity builder stand-in (-batchmode).
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine.StandIn;

namespace BriraDor.Host
{
    public static class Program
    {
        /// <summary>
        /// -batchmode anywhere in args runs the builder and returns its exit code; otherwise the
        /// value after --project picks the project, defaulting to the current directory.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Contains("-batchmode"))
                return Builder(args);
            var projectIndex = Array.IndexOf(args, "--project");
            var host = EditorHost.Start(projectIndex >= 0 && projectIndex + 1 < args.Length ? args[projectIndex + 1] : ".");
            string line;
            // One command per line until quit or end of input; blank lines and lines starting with
            // # are skipped.
            while (!host.HasQuit && (line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "" || line.TrimStart().StartsWith("#"))
                    continue;
                // With piped input each command is echoed, so the transcript shows it before its
                // output.
                if (Console.IsInputRedirected)
                    host.Echo("> " + line);
                host.Run(line);
            }
            // Input that ends without quit still runs it, so quitting hooks, PlayerPrefs and the
            // last scene are saved.
            if (!host.HasQuit)
                host.Run("quit");
            return 0;
        }

        /// <summary>The Unity builder: imports the package into the project and writes
        /// Assets/Builds/&lt;package name&gt;_&lt;target lower case&gt;.bundle (a list of what went in).</summary>
        static int Builder(string[] args)
        {
            // The value after the flag with outer quotes trimmed; null when the flag is missing or
            // comes last.
            string Arg(string name)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1].Trim('"') : null;
            }
            var project = Arg("-projectPath");
            var target = Arg("-buildTarget");
            var package = Arg("-importPackage");
            if (project == null || target == null || package == null || !File.Exists(package))
            {
                Console.Error.WriteLine("usage: -batchmode -projectPath P -buildTarget T -importPackage F (F must exist)");
                return 1;
            }
            package = Path.GetFullPath(package);
            // The package path is already absolute here, so changing into the project below does
            // not change which file is imported.
            Directory.CreateDirectory(Path.Combine(project, "Assets"));
            Directory.SetCurrentDirectory(project);
            ProjectPaths.DataPath = Path.Combine(Path.GetFullPath(project), "Assets");
            AssetDatabase.ImportPackage(package, false);
            // Tools.unitypackage built for Android gives Assets/Builds/Tools_android.bundle.
            var id = Path.GetFileNameWithoutExtension(package);
            var builds = Directory.CreateDirectory(Path.Combine("Assets", "Builds")).FullName;
            System.Collections.Generic.List<string> files;
            using (var zip = System.IO.Compression.ZipFile.OpenRead(package))
                files = zip.Entries.Where(e => e.Name != "").Select(e => e.FullName).ToList();
            var bundle = Path.Combine(builds, $"{id}_{target.ToLowerInvariant()}.bundle");
            File.WriteAllLines(bundle, new[] { $"bundle {id} for {target}" }.Concat(files));
            Console.WriteLine($"Built {bundle} ({files.Count} files)");
            return 0;
        }
    }
}
