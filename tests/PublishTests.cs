/*
 * Drives the editor's main window through host commands to publish courses to the back end and
 * import them again, then checks the results on the server, in the transfer service and on disk.
 * Command lists are assembled by PublishPage and ClickPublish, run by OnMain with the thread
 * marked foreground, and async client calls are blocked on through Sync. Uploaded content is read
 * back through a presigned URL from a fresh transfer API each time. The tests share the signed-in
 * session, the course folders under Assets/Resources/Courses and Config.URIs, which one test swaps
 * and restores around a failing publish.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Editor;
using BriraDor.Unity.Elements.Runtime.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Auth;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Transfers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static BriraDor.Tests.Editor;
using Course = BriraDor.Unity.Elements.Runtime.Course.Course;

namespace BriraDor.Tests
{
    /// <summary>Main window: the Publish and Import pages against the back-end stand-in and the builder stand-in.</summary>
    public class PublishTests
    {
        /// <summary>Host commands with the thread in the foreground, as Unity's main thread is (SceneZip packs nothing on a background one).</summary>
        static string OnMain(params string[] commands)
        {
            // The flag is saved before it is changed so the finally block can put it back; the
            // test runner may call in on a background thread, where the scene packing step does
            // nothing.
            var thread = Thread.CurrentThread;
            var background = thread.IsBackground;
            thread.IsBackground = false;
            try
            {
                // Run executes the commands in order and returns everything they printed, which
                // the tests search for dialog texts and window dumps.
                var output = Run(commands);
                return output;
            }
            finally
            {
                // Restored even when Run throws, so a failed test leaves the thread as it found
                // it.
                thread.IsBackground = background;
            }
        }

        /// <summary>
        /// Starts the async work on a pool thread and blocks until it ends, so tests read as
        /// straight-line code; GetResult rethrows the task's own exception rather than an
        /// AggregateException.
        /// </summary>
        static T Sync<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();

        /// <summary>
        /// Takes the first node the server tags as a category; First throws if the server returns
        /// none, which fails the test early.
        /// </summary>
        static Node Category() => Sync(() => Node.GetNodesByMetaDataAsync("CATEGORY")).First();

        /// <summary>
        /// Course folders are named by the course id, not by the name shown in the window, so every
        /// path check starts from the id.
        /// </summary>
        static string CourseDir(string id) => Path.Combine(Project, "Assets/Resources/Courses", id);

        /// <summary>A course made with New and saved; its id.</summary>
        static string NewCourse(string name)
        {
            var id = Editor.NewCourse(name);
            // Save writes the new course to disk; "wait" lets the pending editor work finish
            // before the id is handed back.
            OnMain("menu BriraDor/Course/File/Save", "wait");
            return id;
        }

        /// <summary>
        /// Opens the editor window, switches to its Publish tab and picks the course; the category
        /// is chosen only when one is given, so passing null leaves the page's own selection as it
        /// is, then the caller's commands follow.
        /// </summary>
        static string PublishPage(string course, string category, params string[] commands) =>
            OnMain(new[] { "menu BriraDor/Editor", "click Publish", "frame", "wait", $"choose Course {course}", "frame", "wait" }
                .Concat(category == null ? new string[0] : new[] { $"choose Category \"{category}\"", "frame" }).Concat(commands).ToArray());

        /// <summary>The page's Publish button (the first click goes to the page's own tab of that name).</summary>
        static readonly string[] ClickPublish = { "click Publish", "click Publish", "frame", "wait", "frame" };

        /// <summary>
        /// Sends the token from the signed-in session as a bearer header, for reading the heatmap
        /// service directly.
        /// </summary>
        static string Get(string url)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", JwtFile.JwtToken.Token);
            return http.GetStringAsync(url).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A new API on every call, authenticated from the JWT file in Unity's temporary cache
        /// folder.
        /// </summary>
        static API Transfers() => new API(new ApiAuth(Config.URIs.TransferURI, UnityEngine.Application.temporaryCachePath + "/Jwt.json"), Config.URIs.TransferURI);

        static byte[] Download(string key)
        {
            using var http = new HttpClient();
            // Asks the transfer service for a presigned URL for the key, then fetches that URL
            // with a plain client carrying no auth header.
            return http.GetByteArrayAsync(Sync(() => Transfers().GetPresignedDownload(key)).url).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Registers an empty asset record of the given type under the node; its content is sent
        /// separately through the transfer service.
        /// </summary>
        static Asset NewAsset(Node node, string type, string name) =>
            Sync(() => new AssetCreate { NodeID = node.Id, Name = name, Length = 0, MetaData = new AssetMetaData { DataType = type } }.CreateAssetAsync());

        [Fact]
        public void PublishWithoutTheHeatmapFeatureCreatesBuildsUploadsStampsAndResets()
        {
            // The address signed in here is the one the publish must stamp as LastExportBy on the
            // server node and in the local node file.
            SignIn("editor@brirador.test", "editor123");
            var category = Category();
            var id = NewCourse("Boiler");
            var dir = CourseDir(id);

            // "dialog no" answers in advance the question shown during this publish; ClickPublish
            // then presses the page's button.
            var output = PublishPage("Boiler", category.Name, new[] { "dialog no" }.Concat(ClickPublish).ToArray());
            Assert.Contains("[Dialog] Finished: Course Boiler has finished publishing.", output);
            var page = Window(output, "BriraDor");
            Assert.DoesNotContain("Heatmap", page);
            // Each of the four platform rows must be checked and drawn green after a successful
            // publish.
            Assert.Equal(4, page.Split('\n').Count(l => l.Contains("[x] Build For") && l.Contains("(color green)")));

            var course = Sync(() => category.GetChildNodesAsync()).Single(n => n.Name == "Boiler");
            Assert.Equal("editor@brirador.test", course.MetaData.LastExportBy);
            var assets = Sync(() => course.GetNodeAssets());
            // One asset per platform bundle plus the scene archive, five types in all; sorting
            // makes the comparison independent of server order.
            Assert.Equal(new[] { "ANDROID_CONTENT", "IOS_CONTENT", "SCENE_ZIP", "STANDALONE_CONTENT", "STANDALONE_MAC_CONTENT" }, assets.Select(a => a.MetaData.DataType).OrderBy(t => t));
            var package = Path.Combine(dir, "Prefabs/.temp", id + ".unitypackage");
            // The scene archive on the server must be byte-for-byte the .unitypackage that
            // publishing left in Prefabs/.temp.
            Assert.Equal(File.ReadAllBytes(package), Download(assets.Single(a => a.MetaData.DataType == "SCENE_ZIP").Key));
            Assert.StartsWith($"bundle {id} for StandaloneWindows64", File.ReadAllText(Path.Combine(dir, id + "_standalonewindows64.bundle")));
            // The node file sits beside the course folder, its path being the folder path plus the
            // suffix, not inside it.
            var local = JsonConvert.DeserializeObject<Node>(File.ReadAllText(dir + ".node_data~"));
            Assert.Equal((category.Id, "editor@brirador.test"), (local.ParentId, local.MetaData.LastExportBy));
            // One upload token and one asset data file per uploaded asset, so both counts match
            // the five assets above.
            Assert.Equal(5, Directory.GetFiles(dir, "*_token~", SearchOption.AllDirectories).Length);
            Assert.Equal(5, Directory.GetFiles(dir, "*.asset_data~", SearchOption.AllDirectories).Length);

            // Publishing again: the platforms can be changed, building over the course's bundles succeeds, and so does the
            // scene package's upload, though its saved token is one the server has forgotten.
            Assert.Equal(4, page.Split('\n').Count(l => l.Contains("[x] Build For") && !l.Contains("(disabled)")));
            // Replaces the scene package's token with an upload id the server does not know, so
            // the next publish must find it expired, drop it and start that upload again.
            File.WriteAllText(package + "_token~", JsonConvert.SerializeObject(new UploadToken { UploadId = "forgotten" }));
            // The window is still open from the first publish, so only the dialog answer and the
            // button clicks are needed.
            output = OnMain(new[] { "dialog no" }.Concat(ClickPublish).ToArray());
            Assert.Contains("Transfer token is expired, clearing upload for retry", output);
            Assert.Contains("[Dialog] Finished: Course Boiler has finished publishing.", output);
            Assert.Equal(4, Window(output, "BriraDor").Split('\n').Count(l => l.Contains("[x] Build For") && l.Contains("(color green)")));

            // Reset must remove everything a publish made: built assets, bundles, the temp package
            // and the tilde-suffixed metadata files.
            OnMain("click Reset", "frame", "wait");
            Assert.Empty(Directory.GetFiles(dir, "*.asset", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(dir, "*.bundle*"));
            // The pattern covers every tilde-suffixed file inside the folder, upload tokens and
            // asset data included.
            Assert.Empty(Directory.GetFiles(dir, "*~", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Prefabs/.temp")));
        }

        [Fact]
        public void AnInterruptedUploadResumesFromItsTokenAndAnExpiredOneStartsOver()
        {
            SignIn("editor@brirador.test", "editor123");
            var category = Category();
            var id = NewCourse("Winch");
            var dir = CourseDir(id);
            // The course is created on the server from the metadata New saved locally, then
            // written back, so the project sees it as already published under the category and
            // PublishPage can pass null for it.
            var local = JsonConvert.DeserializeObject<Node>(File.ReadAllText(dir + ".node_data~"));
            var course = Sync(() => new NodeCreate { ParentID = category.Id, Name = "Winch", MetaData = local.MetaData }.CreateAsync());
            Sync(async () => { await course.WriteLocalNodeAsync(dir); return 0; });

            // An earlier publish left two bundles half sent: Android's upload the server still holds, iOS's one it has forgotten.
            UploadToken Interrupted(string target, string type, bool known)
            {
                // Each interrupted bundle is 250 bytes counting 0..249, written where a build
                // would leave it.
                var bundle = Path.Combine(dir, $"{id}_{target}.bundle");
                File.WriteAllBytes(bundle, Enumerable.Range(0, 250).Select(i => (byte)i).ToArray());
                var token = Sync(() => Transfers().CreateUploadAsync(NewAsset(course, type, target).Key, 250, 100));
                // Only part 0 is sent and then listed in CompletedParts, so the saved token
                // describes an upload that has started and not finished.
                Sync(async () => { await Transfers().PutPartAsync(token.UploadId, 0, File.ReadAllBytes(bundle), 100); return 0; });
                token.CompletedParts.Add(0);
                // For the forgotten case the real upload id is swapped out before saving, so the
                // server rejects the token on the next publish.
                token.UploadId = known ? token.UploadId : "forgotten";
                File.WriteAllText(bundle + "_token~", JsonConvert.SerializeObject(token));
                return token;
            }
            var android = Interrupted("android", "ANDROID_CONTENT", true);
            var ios = Interrupted("ios", "IOS_CONTENT", false);

            // The first try fails: the transfer service is out of reach and the scene cannot be packed (a file holds its folder's name).
            var temp = Path.Combine(dir, "Prefabs/.temp");
            // A file put at the Prefabs/.temp path blocks the folder the scene is packed into, so
            // packing fails on this first try.
            File.WriteAllText(temp, "");
            var transfers = Config.URIs.TransferURI;
            // Points the transfer service at a closed local port; the finally below restores the
            // real URI even if PublishPage throws, so later tests are unaffected.
            Config.URIs.TransferURI = "http://127.0.0.1:1";
            string output;
            // Each of the four platform checkboxes is toggled before the page's Publish button is
            // pressed.
            try { output = PublishPage("Winch", null, new[] { "toggle \"Build For Windows\"", "toggle \"Build For Mac\"", "toggle \"Build For IOS\"", "toggle \"Build For Android\"", "frame" }.Concat(ClickPublish).ToArray()); }
            finally { Config.URIs.TransferURI = transfers; }
            // The failed try ends with an error dialog rather than an exception, and leaves the
            // tokens in place for the retry.
            Assert.Contains("Course Winch has finished with errors!", output);

            // The second try succeeds.
            File.Delete(temp);
            // With the blocking file deleted, the same window publishes again and packing can
            // create its folder.
            output = OnMain(new[] { "dialog no" }.Concat(ClickPublish).ToArray());
            // This message comes from the iOS token, whose upload id the server has forgotten.
            Assert.Contains("Transfer token is expired, clearing upload for retry", output);
            Assert.Contains("Course Winch has finished publishing.", output);
            Assert.Equal(File.ReadAllBytes(Path.Combine(temp, id + ".unitypackage")), Download(Sync(() => course.GetNodeAssets()).Single(a => a.MetaData.DataType == "SCENE_ZIP").Key));
            // Both bundles must end complete and equal their local files; Android keeps its saved
            // upload id because it resumed, while iOS gets a new one because it started over.
            foreach (var (target, sent, resumed) in new[] { ("android", android, true), ("ios", ios, false) })
            {
                var bundle = Path.Combine(dir, $"{id}_{target}.bundle");
                Assert.Equal(File.ReadAllBytes(bundle), Download(sent.Key));
                var token = JsonConvert.DeserializeObject<UploadToken>(File.ReadAllText(bundle + "_token~"));
                Assert.True(token.Completed);
                Assert.Equal(resumed, token.UploadId == sent.UploadId);
            }
            // Reset clears this course's outputs so they do not count in other tests.
            OnMain("click Reset", "frame", "wait");
        }

        [Fact]
        public void APublishedCourseIsImportedIntoAProjectWithoutItAndLoads()
        {
            SignIn();
            var category = Category();
            var id = NewCourse("Gauge");
            Assert.Contains("has finished publishing.", PublishPage("Gauge", category.Name, ClickPublish));
            var dir = CourseDir(id);
            // Deleting the folder and its node file leaves the project without the course, so the
            // import must fetch everything from the server.
            Directory.Delete(dir, true);
            File.Delete(dir + ".node_data~");

            // The first "click Import" switches tab, the second presses the page's button, as with
            // ClickPublish.
            var output = OnMain("menu BriraDor/Editor", "click Import", "frame", "wait", $"choose Category \"{category.Name}\"", "frame", "wait",
                "choose Course Gauge", "frame", "wait", "click Import", "click Import", "frame", "wait", "frame");
            Assert.Contains("[Dialog] Complete: Course Gauge import complete", output);
            Assert.Equal(category.Id, JsonConvert.DeserializeObject<Node>(File.ReadAllText(dir + ".node_data~")).ParentId);
            Assert.True(File.Exists(Path.Combine(dir, "Prefabs", id + ".unity")));
            // The downloaded package is removed after it is imported; only the unpacked scene
            // remains.
            Assert.False(File.Exists(Path.Combine(dir, "." + id + ".unitypackage")));

            // The course is then opened through the Load window to prove the imported scene loads.
            output = OnMain("menu BriraDor/Course/File/Load", "frame", "click Courses", "frame", "choose #2 Gauge", "frame", "frame", "click Load", "frame", "wait", "hierarchy");
            Assert.Contains($"Scene {id} (", output);
            Assert.Contains("Course [CachedStateSystem, Course]", output);
        }

        [Fact]
        public void ACourseWithPrefabAndMediaArchivesIsDownloadedAndUnzipped()
        {
            SignIn();
            var category = Category();
            // A fresh id and a node created straight on the server: nothing of this course exists
            // in the project before the import.
            var id = Guid.NewGuid().ToString();
            var course = Sync(() => new NodeCreate { ParentID = category.Id, Name = "Crane", MetaData = new NodeMetaData { DataType = "COURSE", IdString = id, EditorVersion = "1.0.1" } }.CreateAsync());
            // Each archive holds one entry whose text is its own asset type, so after import each
            // file shows which archive it came from.
            foreach (var (type, entry) in new[] { ("COURSE_PREFABS", "Prefabs/Hook.prefab"), ("COURSE_MEDIA", "Media/hook.txt") })
            {
                var zip = Path.Combine(Project, type + ".zip");
                // Removes a zip left by an earlier run; File.Delete does not throw when the file
                // is missing, and Create mode would fail on an existing file.
                File.Delete(zip);
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
                    writer.Write(type);
                var upload = new Upload(Transfers(), NewAsset(course, type, type + ".zip").Key, zip);
                // The upload sends the whole archive under the new asset's key; the progress
                // callback is ignored.
                Sync(async () => { await upload.Start(_ => { }); return 0; });
            }

            var output = OnMain("menu BriraDor/Editor", "click Import", "frame", "wait", $"choose Category \"{category.Name}\"", "frame", "wait",
                "choose Course Crane", "frame", "wait", "click Import", "click Import", "frame", "wait");
            Assert.Contains("[Dialog] Complete: Course Crane import complete", output);
            var dir = CourseDir(id);
            Assert.Equal("COURSE_PREFABS", File.ReadAllText(Path.Combine(dir, "Prefabs/Hook.prefab")));
            Assert.Equal("COURSE_MEDIA", File.ReadAllText(Path.Combine(dir, "Media/hook.txt")));
            // The archives are deleted once their entries are unpacked into the course folder.
            Assert.Empty(Directory.GetFiles(dir, "*.zip"));
        }

        [Fact]
        public void HeatmapStepsArePublishedAsScenesWithTheirObj()
        {
            SignIn();
            var category = Category();
            var id = NewCourse("Valve");
            // Adds a second step, titles the steps Open and Close, puts a cube named Pump under
            // Models, and saves.
            OnMain("select Module/Course", "inspector", "click \"+ Steps\"", "inspector", "type \"Title Text [0]\" Open", "type \"Title Text [1]\" Close", "inspector",
                "cube Module/Models Pump", "menu BriraDor/Course/File/Save", "wait");

            // The Publish page lists one heatmap row per step, labelled with the step's index and
            // title.
            var page = Window(PublishPage("Valve", category.Name, "frame"), "BriraDor");
            Assert.Contains("Heatmap [0]: Open", page);
            Assert.Contains("Heatmap [1]: Close", page);

            // Only step 1's heatmap is switched on, so only that step must be published as a
            // heatmap scene.
            var output = OnMain(new[] { "toggle \"Heatmap Enabled [1]\"" }.Concat(ClickPublish).ToArray());
            Assert.Contains("[Dialog] Finished: Course Valve has finished publishing.", output);
            var steps = UnityEngine.Object.FindObjectOfType<Course>().steps;
            // The toggle is written to the Course component's steps, leaving step 0 off.
            Assert.Equal(new[] { false, true }, steps.Select(s => s.heatmapEnabled));
            // Splitting on the marker gives one more piece than there are matches, so after
            // Skip(1) exactly one piece means one step was packed with its heatmap on.
            var packed = File.ReadAllText(Path.Combine(Project, "BuildProject/telrafen-unity-builder/Assets/Resources/Courses", id, "Prefabs", id + ".unity"));
            Assert.Single(packed.Split("\"heatmapEnabled\": true").Skip(1));

            // The exported mesh is named by the enabled step's idString and holds a group for the
            // Pump cube.
            var obj = Assert.Single(Directory.GetFiles(Path.Combine(CourseDir(id), ".Heatmaps")));
            Assert.Equal(steps[1].idString + ".obj", Path.GetFileName(obj));
            Assert.Contains("g Pump", File.ReadAllText(obj));
            var node = Sync(() => category.GetChildNodesAsync()).Single(n => n.Name == "Valve");
            // The heatmap service must list one scene for the node, carrying the step's id, its
            // title, the obj file name, version "0" and the user id stored in its metadata.
            var scene = Assert.Single(JArray.Parse(Get($"{Config.URIs.HeatmapURI}/scene?nodeId={node.Id}")));
            Assert.Equal((steps[1].idString, "Close", Path.GetFileName(obj), "0", 1), ((string)scene["sceneID"], (string)scene["displayName"], (string)scene["fileName"], (string)scene["sceneVersion"], (int)scene["metaData"]["userId"]));
            // The obj served by the heatmap service must match the exported file exactly.
            Assert.Equal(File.ReadAllText(obj), Get($"{Config.URIs.HeatmapURI}/scene/{scene["id"]}/obj"));
        }
    }
}
