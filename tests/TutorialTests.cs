/*
 * Drives the tutorial popup, the welcome window and a getting-started window through menu
 * commands, then calls the build profile, build order and activity indicator helpers directly. The
 * tutorial test follows the popup's Agree and Back buttons and checks the selection and inspector
 * highlight each step leaves behind. The helper test swaps HostIO.Out to capture a dialog printed
 * outside Run.
 */
using System;
using System.IO;
using System.Linq;
using BriraDor.Unity.Elements.Editor;
using BriraDor.Unity.Elements.Editor.Tutorials;
using BriraDor.Unity.Elements.Runtime.Course;
using UnityEditor;
using UnityEngine.StandIn;
using Xunit;
using static BriraDor.Tests.Editor;

namespace BriraDor.Tests
{
    /// <summary>Tutorial, welcome and Odin windows, and the public build and indicator helpers.</summary>
    public class TutorialTests
    {
        /// <summary>
        /// A unique name per call; the returned value is the new course's id.
        /// </summary>
        static string NewCourse() => Editor.NewCourse(Unique("Tour"));

        static string Popup(params string[] commands) => Window(Run(commands), "TutorialPopUp");

        [Fact]
        public void TutorialWalksFromHierarchyToStepsToProjectAndBack()
        {
            NewCourse();
            Assert.Contains("This is the hierarchy", Popup("menu Tutorial/Start Tutorial", "frame"));
            // Agree on the first popup selects the Course object, whose inspector then marks the
            // Steps list in red.
            Run("click Agree!", "frame");
            Assert.IsType<Course>(Selection.activeGameObject.GetComponent<Course>());
            Assert.Contains("Steps (1)   (color red)", Window(Run("inspector"), "Inspector: Course"));
            Assert.Contains("This is where the steps appear", Popup("frame"));
            Assert.Contains("This is the project window", Popup("click Agree!", "frame"));
            // Back returns from the project window step to the steps step.
            Assert.Contains("This is where the steps appear", Popup("click Back", "frame", "inspector", "frame"));
            Popup("click Agree!", "frame");
            // The last Agree closes the popup and sets tutorialFinished, which removes the red
            // mark from the inspector.
            Assert.Contains("(closed)", Popup("click Agree!", "frame"));
            Assert.True(TelraFen_Tutorial.tutorialFinished);
            Assert.DoesNotContain("(color red)", Window(Run("inspector"), "Inspector: Course"));
        }

        [Fact]
        public void WelcomeWindowOpensLinksAndStartsTheTutorial()
        {
            var window = Window(Run("menu Tutorial/Show Start TelraFen", "wait", "frame"), "TelraFenWelcomeWindow");
            Assert.Contains(" BriraDor SDK", window);
            Assert.Contains("Getting Started", window);
            Assert.Contains("[OpenURL] https://app.sdk-docs.example/#/", Run("click \"Go to Online Docs\"", "frame", "wait"));
            Assert.Contains("[OpenURL] https://admin.sdk-docs.example", Run("click \"Go to Admin Panel\"", "frame", "wait"));

            // Starting the tutorial from the welcome window closes it (its dump is empty) and
            // opens the popup by the next frame.
            Run("click \"Start Tutorial\"", "frame", "wait");
            var output = Run("frame");
            Assert.Equal("", Window(output, "TelraFenWelcomeWindow"));
            Assert.Contains("This is the hierarchy", Window(output, "TutorialPopUp"));
        }

        [Fact]
        public void ShowOdinOpensItsGettingStartedWindow()
        {
            Assert.Contains("Odin Inspector - Getting Started", Window(Run("menu Tutorial/Show Odin", "frame"), "Getting Started"));
        }

        [Fact]
        public void PublicHelpersGiveTheirResults()
        {
            var id = NewCourse();
            // The profile's folders lie under the course's Bundles folder, and asking for the
            // profile creates that folder.
            var profile = BuildProfile.BuildProfileForStringID(id);
            Assert.Equal($"Assets/Resources/Courses/{id}/Bundles/iOS", profile.iosFolderPath);
            Assert.Equal($"Assets/Resources/Courses/{id}/Bundles/StandaloneWindows", profile.standaloneWinFolderPath);
            Assert.True(Directory.Exists(Path.Combine(Project, "Assets", "Resources", "Courses", id, "Bundles")));

            var printed = new StringWriter();
            var old = HostIO.Out;
            // The missing-course dialog is printed outside Run, so output is captured by swapping
            // HostIO.Out and restoring it in finally.
            HostIO.Out = printed;
            try { BuildProfile.BuildProfileForStringID("missing-course"); }
            finally { HostIO.Out = old; }
            Assert.Contains("[Dialog] Error: Course missing-course does not exist in Asset/Resources.", printed.ToString());

            // Starting from iOS, the suggested order is iOS, Android, 64-bit Windows, then macOS.
            Assert.Equal(new[] { BuildTarget.iOS, BuildTarget.Android, BuildTarget.StandaloneWindows64, BuildTarget.StandaloneOSX },
                BuildOrder.BuildOrderForStartingTarget(BuildTarget.iOS).suggestedBuildOrder);

            var indicator = ActivityIndicator.ShowIndicator();
            Assert.Contains("Testing a very long string", Window(Run("frame"), "ActivityIndicator"));
            // Closing the indicator keeps its window out of later frames.
            indicator.Close();
        }
    }
}
