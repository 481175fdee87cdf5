/*
 * Drives the course menu and the editor's start and quit through the shared editor host, then
 * checks the results on disk, in PlayerPrefs and in the live scene. Each test makes its own course
 * through NewCourse with a Unique name, so choosing a course by name in a list finds only that
 * one. The helpers map a course GUID to its folder, scene file and node file, and Saved reads a
 * scene file back as JSON to see what was actually written. Tests run one at a time against one
 * editor, so the open course and the stored PlayerPrefs left by one test are what the next test
 * starts from.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BriraDor.Host;
using BriraDor.Unity.Elements.Runtime.Course;
using BriraDor.Unity.Elements.Runtime.Tools;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static BriraDor.Tests.Editor;

namespace BriraDor.Tests
{
    /// <summary>Course menu (New, Load, Save, Duplicate), editor start and quit, the hierarchy watcher and the course inspector.</summary>
    public class CourseFilesTests
    {
        /// <summary>
        /// The GUID of the course most recently made, loaded or duplicated, as stored by the
        /// editor; tests read it after a menu action to find that course.
        /// </summary>
        static string CourseGuid => PlayerPrefs.GetString("CourseGUID");

        /// <summary>
        /// With the default empty file name this is the course folder itself; the node file sits
        /// beside that folder rather than inside it, as the course folder path plus ".node_data~".
        /// </summary>
        static string CoursePath(string guid, string file = "") => Path.Combine(Project, "Assets", "Resources", "Courses", guid, file);

        /// <summary>
        /// A course's scene is named after its GUID and stored in its Prefabs folder.
        /// </summary>
        static string ScenePath(string guid) => CoursePath(guid, Path.Combine("Prefabs", guid + ".unity"));

        /// <summary>
        /// Selects the course by its name, so callers pass a Unique name; the final wait lets the
        /// load finish before the output is returned.
        /// </summary>
        static string LoadCourse(string name) => Run("menu BriraDor/Course/File/Load", "frame", "click Courses", "frame", $"choose #2 \"{name}\"",
            "frame", "frame", "click Load", "frame", "wait");

        /// <summary>The saved object with that name in a scene file.</summary>
        static JObject Saved(string file, string name) =>
            JObject.Parse(File.ReadAllText(file)).Descendants().OfType<JObject>().FirstOrDefault(o => (string)o["name"] == name);

        [Fact]
        public void NewMakesTheFoldersNodeFileAndStarterScene()
        {
            // The saved files and the new scene are checked to confirm that New builds the full
            // course layout, not only the node data.
            var name = Unique("Pump");
            var guid = NewCourse(name);

            Assert.True(Directory.Exists(CoursePath(guid, "Prefabs")) && Directory.Exists(CoursePath(guid, "Media")));
            // The node file records the course name, the data type and the editor version that
            // wrote it.
            var node = JObject.Parse(File.ReadAllText(CoursePath(guid).TrimEnd('/', '\\') + ".node_data~"));
            Assert.Equal(name, (string)node["Name"]);
            Assert.Equal("COURSE", (string)node["MetaData"]["DataType"]);
            Assert.Equal("1.0.1", (string)node["MetaData"]["EditorVersion"]);

            var hierarchy = Run("hierarchy");
            Assert.Contains($"Scene {guid} (Assets/Resources/Courses/{guid}/Prefabs/{guid}.unity)", hierarchy);
            // Carriage returns are removed so the indented child list matches on any line-ending
            // style.
            Assert.Contains("\n  Module [CourseModule]\n    Course [CachedStateSystem, Course]\n    Models [ModelManager, CachedState]\n    Room [BoxCollider, CourseRoom]", hierarchy.Replace("\r", ""));
            Assert.Contains("    Lighting", hierarchy);
            var room = GameObject.Find("Room").GetComponent<CourseRoom>();
            // The room exists with its BoxCollider turned off.
            Assert.False(room.GetComponent<BoxCollider>().enabled);
            // The four panel instances must be the room's children in exactly this order.
            Assert.Equal(new[] { "StepInformationPanel(Clone)", "AttachmentPanel(Clone)", "ProctoringPanel(Clone)", "VRPosition(Clone)" },
                Enumerable.Range(0, room.transform.childCount).Select(i => room.transform.GetChild(i).name));
            Assert.Equal("ProctoringPanel(Clone)", room.proctoringAnchorObj.name);
            // The starter panel must reach the scene file on disk, not only the live scene.
            Assert.NotNull(Saved(ScenePath(guid), "MainStepPanel"));
        }

        [Fact]
        public void AnEmptyCourseNameIsRefused()
        {
            // A name made only of spaces counts as empty.
            var output = Run("menu BriraDor/Course/File/New", "frame", "type \"Course Name\" \"  \"", "click OK", "frame");
            Assert.Contains("[Dialog] Unable to save Course: Please specify a valid course name.", output);
            // After the refusal the New Course window is still drawn, so the user can type a name
            // again.
            Assert.Contains("Course Name:", Window(output, "Course"));
        }

        [Fact]
        public void LoadOpensTheChosenCourseAndLoadsItsData()
        {
            var name = Unique("Valve");
            // Two more courses are made afterwards so that the course being loaded is no longer
            // the open one and Load must really switch scenes.
            var guid = NewCourse(name);
            var other = Unique("Other");
            NewCourse(other);
            NewCourse(other);

            var output = LoadCourse(name);
            Assert.Contains("[Dialog] Success: Your course has been loaded", output);
            Assert.Equal(ScenePath(guid), Path.GetFullPath(SceneManager.GetActiveScene().path));
            // Load stores the name, GUID, editor version and a loaded flag of 1 in PlayerPrefs;
            // all four are compared at once.
            Assert.Equal((name, guid, "1.0.1", 1), (PlayerPrefs.GetString("CourseName"), CourseGuid, PlayerPrefs.GetString("EditorVersion"), PlayerPrefs.GetInt("CourseLoaded")));
        }

        [Fact]
        public void LoadRebuildsAMissingSceneFromTheModulePrefab()
        {
            var name = Unique("Legacy");
            var guid = NewCourse(name);
            // Writes a Module.prefab from the live Module and then deletes the scene, leaving the
            // course in the older prefab-only layout.
            File.WriteAllText(CoursePath(guid, Path.Combine("Prefabs", "Module.prefab")), UnitySerializer.Write(new[] { GameObject.Find("Module") }));
            File.Delete(ScenePath(guid));
            // Another course is opened so the one with the deleted scene is not the open one when
            // it is loaded.
            NewCourse(Unique("Other"));

            LoadCourse(name);
            Assert.True(File.Exists(ScenePath(guid)));
            Assert.NotNull(Saved(ScenePath(guid), "StepInformationPanel(Clone)"));
            // The rebuilt scene holds the Module from the prefab as its first root.
            Assert.Contains($"Scene {guid} (Assets/Resources/Courses/{guid}/Prefabs/{guid}.unity)\n  Module [CourseModule]", Run("hierarchy").Replace("\r", ""));
        }

        [Fact]
        public void SaveDoesTheSavingTimeWork()
        {
            var guid = NewCourse(Unique("Crane"));
            // Helper is tagged EditorOnly at the root of Module, and Wall goes under Room, so a
            // single save exercises both of the save-time rules checked below.
            Run("cube Module Helper", "choose Tag EditorOnly", "inspector", "cube Module/Room Wall");

            var output = Run("menu BriraDor/Course/File/Save");
            Assert.Contains("[Dialog] Success: Your course has been saved.", output);
            var scene = ScenePath(guid);
            // Objects tagged EditorOnly are left out of the saved scene.
            Assert.Null(Saved(scene, "Helper"));
            // Wall under Room and the MainStepPanel are saved as static, while the panel clone is
            // not.
            Assert.True((bool)Saved(scene, "Wall")["isStatic"]);
            Assert.True((bool)Saved(scene, "MainStepPanel")["isStatic"]);
            Assert.False((bool)Saved(scene, "StepInformationPanel(Clone)")["isStatic"]);

            // A course of editor version 1.0.0 with its Overview prefab: saving adds the Overview once, and again adds none.
            var nodeFile = CoursePath(guid).TrimEnd('/', '\\') + ".node_data~";
            var node = JObject.Parse(File.ReadAllText(nodeFile));
            node["MetaData"]["EditorVersion"] = "1.0.0";
            File.WriteAllText(nodeFile, node.ToString());
            // The Lighting object stands as the prefab content; what matters is that an
            // Overview.prefab exists for a 1.0.0 course.
            File.WriteAllText(CoursePath(guid, Path.Combine("Prefabs", "Overview.prefab")), UnitySerializer.Write(new[] { GameObject.Find("Lighting") }));
            Assert.Contains("[Dialog] Success: Your course has been saved.", Run("menu BriraDor/Course/File/Save", "menu BriraDor/Course/File/Save"));
            // Two saves in a row still leave one Overview root, so the second save adds nothing.
            Assert.Single(SceneManager.GetActiveScene().GetRootGameObjects(), g => g.name == "Overview");
        }

        [Fact]
        public void SaveWithoutNodeDataShowsTheError()
        {
            var guid = NewCourse(Unique("Lost"));
            // Removing the node file leaves the course folder and scene in place, so only the node
            // data is missing when Save runs.
            File.Delete(CoursePath(guid).TrimEnd('/', '\\') + ".node_data~");

            var output = Run("menu BriraDor/Course/File/Save");
            // Two dialogs appear: one for the failed node read and one for the failed save.
            Assert.Contains("[Dialog] Error!: Unable to load node data, appears to be missing or is damaged.", output);
            Assert.Contains("[Dialog] Error: Unable to save course. Check logs for further information.", output);
            // The broken course folder is removed so later tests do not come across it.
            Directory.Delete(CoursePath(guid), true);
        }

        [Fact]
        public void DuplicateCopiesTheOpenCourseIntoANewOne()
        {
            var guid = NewCourse(Unique("Pipe"));
            var name = Unique("Pipe copy");

            // A first OK with an empty name is refused and leaves the dialog open, so the next Run
            // types the name into that same dialog.
            Assert.Contains("[Dialog] Unable to save Course: Please specify a valid course name.", Run("menu BriraDor/Course/Utilities/Duplicate Current Course", "frame", "click OK", "frame"));
            var output = Run($"type \"Course Name\" \"{name}\"", "click OK", "frame", "wait");
            // After a successful duplicate the stored GUID is the copy's, so the copy is the open
            // course.
            var copy = CourseGuid;
            Assert.NotEqual(guid, copy);
            Assert.Contains("Please remember to run BriraDor/Course/Utilities/Correct Asset References!", output);
            Assert.Equal(name, (string)JObject.Parse(File.ReadAllText(CoursePath(copy).TrimEnd('/', '\\') + ".node_data~"))["Name"]);
            Assert.Equal(ScenePath(copy), Path.GetFullPath(SceneManager.GetActiveScene().path));
            static string[] Names(string file) => JObject.Parse(File.ReadAllText(file)).Descendants().OfType<JObject>().Select(o => (string)o["name"]).Where(n => n != null).ToArray();
            // The copy's scene holds the same named objects, in the same order, as the source
            // scene.
            Assert.Equal(Names(ScenePath(guid)), Names(ScenePath(copy)));
        }

        [Fact]
        public void DuplicateWithoutALoadedCourseIsRefused()
        {
            var guid = NewCourse(Unique("Gone"));
            // Deleting the folder leaves the stored GUID pointing at a course that no longer
            // exists.
            Directory.Delete(CoursePath(guid), true);

            var output = Run("menu BriraDor/Course/Utilities/Duplicate Current Course", "frame");
            Assert.Contains("[Dialog] Failed: Please load a valid course before attempting to duplicate.", output);
            // No Duplicate Course window is drawn when the refusal is shown.
            Assert.Equal(string.Empty, Window(output, "Duplicate Course"));

            // As in a project where no course was ever made: no course GUID stored.
            PlayerPrefs.SetString("CourseGUID", "");
            output = Run("menu BriraDor/Course/Utilities/Duplicate Current Course", "frame");
            Assert.Contains("[Dialog] Failed: Please load a valid course before attempting to duplicate.", output);
            Assert.Equal(string.Empty, Window(output, "Duplicate Course"));
        }

        [Fact]
        public void QuitClearsTheFlagsAndTheNextStartPreparesTheOpenScene()
        {
            // The Courses folder exists in the project before any course is made there.
            Assert.True(Directory.Exists(Path.Combine(Project, "Assets", "Resources", "Courses")));
            var guid = NewCourse(Unique("Start"));
            // The duplication flag is set by hand so the test can check that quitting resets it.
            PlayerPrefs.SetInt("CourseDuplication", 1);
            Assert.Contains("=== BriraDor ===", Run("menu BriraDor/Editor", "frame"));

            Run("quit");
            // Quitting sets both the loaded flag and the duplication flag back to 0.
            Assert.Equal((0, 0), (PlayerPrefs.GetInt("CourseLoaded"), PlayerPrefs.GetInt("CourseDuplication")));
            // After the quit, a frame no longer draws the main window.
            Assert.DoesNotContain("=== BriraDor ===", Run("frame"));

            // The next start: a second editor process on a copy of the project as the quit left it.
            var copy = Path.Combine(Path.GetTempPath(), "brirador-" + Guid.NewGuid().ToString("N"));
            // Every file in the project is copied, keeping its relative path, so the new process
            // sees the project just as the quit left it.
            foreach (var file in Directory.GetFiles(Project, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(Project, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Input and output are redirected so the test can send commands and read everything
            // the second editor prints.
            var start = new ProcessStartInfo(EditorHost.DefaultApplicationPath()) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add("--project");
            start.ArgumentList.Add(copy);
            using var editor = Process.Start(start);
            editor.StandardInput.WriteLine("hierarchy");
            // Closing input tells the second editor that no more commands are coming, so it can
            // exit and ReadToEnd returns.
            editor.StandardInput.Close();
            var output = editor.StandardOutput.ReadToEnd();
            editor.WaitForExit();
            // On start the second editor loads the open course by itself, without any menu
            // command.
            Assert.Contains("[Dialog] Success: Your course has been loaded", output);
            Assert.Contains($"Scene {guid} (Assets/Resources/Courses/{guid}/Prefabs/{guid}.unity)", output);
        }

        [Fact]
        public void AnObjectAddedUnderModelsGetsACachedState()
        {
            NewCourse(Unique("Watch"));
            // The cube is created directly under Module/Models; the test adds no component to it
            // itself.
            Assert.Contains("Created Module/Models/Box", Run("cube Module/Models Box"));
            Assert.NotNull(GameObject.Find("Box").GetComponent<CachedState>());
        }
    }
}
