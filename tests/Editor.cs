using System;
using System.IO;
using System.Linq;
using BriraDor.Host;
using ContentServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriraDor.Tests
{
    /// <summary>
    /// One editor per test run, as in Unity: the host on a fresh project folder holding a copy of
    /// the repo's Assets/, whose server settings point at the back-end stand-in started in process.
    /// </summary>
    public static class Editor
    {
        static readonly Lazy<EditorHost> host = new Lazy<EditorHost>(StartHost);

        public static EditorHost Host => host.Value;
        public static string Project => Host.ProjectDir;
        public const string Author = "author@brirador.test";
        public static string Server { get; private set; }

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "BriraDor.sln")))
                    dir = dir.Parent;
                return dir?.FullName;
            }
        }

        /// <summary>A new project folder with a copy of the repo's Assets/ and the server settings pointed at the stand-in.</summary>
        public static string NewProject()
        {
            var dir = Path.Combine(Path.GetTempPath(), "brirador-" + Guid.NewGuid().ToString("N"));
            var source = Path.Combine(RepoRoot, "Assets");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dir, "Assets", Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var settings = Path.Combine(dir, "Assets", "Settings", "ServerConfig.json");
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("http://127.0.0.1:5080", Server));
            return dir;
        }

        static EditorHost StartHost()
        {
            var app = ContentServerApp.StartAsync().GetAwaiter().GetResult();
            Server = ContentServerApp.Address(app);
            return EditorHost.Start(NewProject());
        }

        /// <summary>Runs host commands in order and returns what they printed.</summary>
        public static string Run(params string[] commands) => string.Concat(commands.Select(Host.Run));

        public static string SignIn(string email = Author, string password = "author123")
        {
            SignOut();
            return Run("menu BriraDor/Editor", $"type E-Mail {email}", $"type Password {password}", "click Login", "frame", "wait", "frame");
        }

        /// <summary>A course name no other test uses (so choosing it by name in a list finds that one course).</summary>
        public static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>Makes a course through BriraDor/Course/File/New and returns its GUID.</summary>
        public static string NewCourse(string name)
        {
            Run("menu BriraDor/Course/File/New", "frame", $"type \"Course Name\" \"{name}\"", "click OK", "frame", "wait");
            return UnityEngine.PlayerPrefs.GetString("CourseGUID");
        }

        public static void SignOut() => Run("menu BriraDor/Editor", "click User", "frame", "click Logout", "frame", "wait");

        /// <summary>The last drawn frame of the window with that title.</summary>
        public static string Window(string output, string title)
        {
            var start = output.LastIndexOf("=== " + title + " ===", StringComparison.Ordinal);
            if (start < 0)
                return string.Empty;
            var end = output.IndexOf("\n=== ", start + 1, StringComparison.Ordinal);
            var next = output.IndexOf("\n> ", start + 1, StringComparison.Ordinal);
            if (end < 0 || (next >= 0 && next < end))
                end = next;
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }
    }
}
