/*
 * Exercises the editor's scene tools on a course made with New: the step navigator overlay,
 * copying object state between steps, the object toolbar and its attachment windows, and the joint
 * and VR position inspectors. Each test builds a fresh course through NewCourse, then drives the
 * scene through Run and reads the text of the Scene View or an inspector window back from its
 * output. Navigator always selects the Course first, since the overlay is drawn for it, and
 * Inspect selects a path and returns that object's inspector. Object state such as position and
 * active is stored per step, so most checks change a step, edit, switch back and compare.
 */
using System.Linq;
using BriraDor.Unity.Elements.Editor;
using BriraDor.Unity.Elements.Runtime.Course;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static BriraDor.Tests.Editor;

namespace BriraDor.Tests
{
    /// <summary>Scene tools on a course made with New (two steps, a Box model): step navigator, copy state,
    /// object toolbar, joint and VR position inspectors.</summary>
    public class SceneToolsTests
    {
        /// <summary>New course, a second step, slide texts, a Box under Models, saved; the Course selected and its overlay drawn.</summary>
        static void NewCourse()
        {
            // A unique name keeps this course apart from those made by other tests in the same
            // project.
            Editor.NewCourse(Unique("Tools"));
            Run("select Module/Course", "click \"+ Steps\"", "inspector", "type \"Slide Text [0]\" \"Slide one\"", "type \"Slide Text [1]\" \"Slide two\"",
                "inspector", "cube Module/Models Box", "menu BriraDor/Course/File/Save", "select Module/Course", "sceneview");
        }

        /// <summary>Clicks on the step navigator (the Course selected) and draws the scene view.</summary>
        static string Navigator(params string[] commands) =>
            Window(Run(new[] { "select Module/Course" }.Concat(commands).Concat(new[] { "sceneview" }).ToArray()), "Scene View");

        /// <summary>
        /// The window title uses only the last path segment, so "Module/Models/Box" is read from
        /// "Inspector: Box".
        /// </summary>
        static string Inspect(string path, params string[] commands) =>
            Window(Run(new[] { "select " + path }.Concat(commands).Concat(new[] { "inspector" }).ToArray()), "Inspector: " + path.Split('/').Last());

        [Fact]
        public void StepNavigatorSwitchesStepsRecordsAndPreviews()
        {
            NewCourse();
            Assert.Contains("Current Step: 1", Navigator());
            // RecordCamera stores the scene camera in the current step, here step one, after one
            // overlay field is edited.
            Navigator("type #8 45", "sceneview", "click RecordCamera");
            var recorded = Object.FindObjectOfType<Course>().steps[0].cameraSettings.position;
            Navigator("click Next", "sceneview", "click Prev", "sceneview", "click RecordCamera");
            // After going to step two and back, recording again must give the same position within
            // 1e-4, so switching steps restores the stored camera.
            Assert.True(Vector3.Distance(recorded, Object.FindObjectOfType<Course>().steps[0].cameraSettings.position) < 1e-4f);
            // The Box is placed at 1,2,3 while step one is current.
            Inspect("Module/Models/Box", "type position 1,2,3");

            var overlay = Navigator("click Next");
            Assert.Contains("Current Step: 2", overlay);
            Assert.Contains("Title: Slide two", overlay);
            // In step two the Box is deactivated and moved; these edits must belong to step two
            // only.
            Assert.Contains("Box  [ ] active", Inspect("Module/Models/Box", "toggle active", "type position 4,4,4"));

            Assert.Contains("Title: Slide one", Navigator("click Prev"));
            Assert.Contains("Box  [x] active", Inspect("Module/Models/Box"));
            // Back on step one the Box is active again and at its step-one position.
            Assert.Contains("position (1.00, 2.00, 3.00)", Inspect("Module/Models/Box"));
            // The step chooser picks step 2 and "Go to Step" jumps there, restoring the Box's
            // step-two position.
            Assert.Contains("Current Step: 2", Navigator("choose #5 2", "sceneview", "click \"Go to Step\""));
            Assert.Contains("position (4.00, 4.00, 4.00)", Inspect("Module/Models/Box"));

            Inspect("Module/Room/StepInformationPanel(Clone)", "type position 0,2,1");
            // A VR position typed for step one is shown by the Course inspector.
            Assert.Contains("Position [1]: 0,2,-5", Inspect("Module/Course", "type \"Position [1]\" 0,2,-5"));
            // RecordCamera with VR replaces the typed position and also records the info panel's
            // moved position 0,2,1 for the step.
            var course = Inspect("Module/Course", "click RecordCamera", "click VR", "sceneview");
            Assert.Contains("Position [1]: 0,1.6,-3", course);
            Assert.Matches(@"Info Panel Transform \[1\]\s+Position \[1\]: 0,2,1", course);

            // M and D open the mobile and desktop previews, each titled by its device and size.
            var output = Run("click M", "sceneview", "frame");
            Assert.Contains("[Preview PreviewMenuSpace 319x348]", Window(output, "Mobile Preview: Phone (390x844)"));
            output = Run("click D", "sceneview", "frame");
            Assert.Contains("[Preview PreviewMenuSpace", Window(output, "Desktop Preview: Desktop (1920x1080)"));
            Assert.Contains("[Apply to all steps]", Window(Run("click CopyState", "sceneview", "frame"), "Copy Objects properties"));
            // Accept closes the copy window opened above.
            Run("click Accept", "frame");

            // A course whose step panel has no StepDetailsEditor when it is loaded: Go to Step still ends by marking the scene modified.
            var bare = Unique("Bare");
            Editor.NewCourse(bare);
            // The course's StepDetailsEditor is destroyed before saving, so the loaded course has
            // none.
            Object.DestroyImmediate(Object.FindObjectOfType<StepDetailsEditor>());
            Run("menu BriraDor/Course/File/Save", "menu BriraDor/Course/File/Load", "frame", "click Courses", "frame", $"choose #2 \"{bare}\"", "frame", "frame", "click Load", "frame", "wait");
            Assert.DoesNotContain("[Error]", Run("select Module/Course", "sceneview", "click \"Go to Step\"", "sceneview"));
            // Go to Step still finishes without errors and leaves the active scene marked
            // modified.
            Assert.True(SceneManager.GetActiveScene().isDirty);
        }

        [Fact]
        public void CopyStateGoesToTheChosenStepOrToAll()
        {
            NewCourse();
            // Next then Prev leaves step one current before the Box is moved.
            Navigator("click Next", "sceneview", "click Prev");
            Inspect("Module/Models/Box", "type position 5,5,5");
            // The copy window's chooser picks step 2 as the target; Accept copies step one's
            // object state there and closes the window.
            var output = Run("click CopyState", "sceneview", "choose #2 2", "frame", "click Accept", "frame");
            Assert.Contains("(closed)", Window(output, "Copy Objects properties"));
            Navigator("click Next");
            // Step two now has the copied position; the Box is then deactivated in step two only.
            Assert.Contains("position (5.00, 5.00, 5.00)", Inspect("Module/Models/Box", "toggle active"));

            // "Apply to all steps" copies the current step's state, here step two with the Box
            // inactive, to every step, so step one shows it inactive too.
            Run("click CopyState", "sceneview", "frame", "click \"Apply to all steps\"", "frame");
            Navigator("click Prev");
            Assert.Contains("Box  [ ] active", Inspect("Module/Models/Box"));
        }

        [Fact]
        public void ObjectToolbarAddsShowsAndDeletesEachItem()
        {
            NewCourse();
            var buttons = new[] { "Label", "Interactable", "Joint", "Media", "Animation", "Highlight" };
            // With the Box selected the toolbar shows its buttons in their plain state.
            Assert.Contains("[LabelButton]", Window(Run("select Module/Models/Box", "sceneview"), "Scene View"));
            // Label, Interactable and Joint windows close when the next one takes the focus, so each is drawn before the next click.
            var output = Run(buttons.SelectMany(b => new[] { $"click {b}Button", "sceneview", "frame" }).Concat(new[] { "sceneview" }).ToArray());
            foreach (var b in buttons)
                Assert.Contains($"[{b}ButtonHover]", Window(output, "Scene View"));
            foreach (var title in new[] { "Label", "Interactable", "Joint", "Media Attachment", "Animation Attachment", "3D Highlight" })
                Assert.Contains("[DELETE]", Window(output, title + ": Box"));

            // After DELETE the Media Attachment window is closed and the Media button returns to
            // its plain state.
            Assert.Contains("(closed)", Window(Run("click DELETE", "frame"), "Media Attachment: Box"));
            Assert.Contains("[MediaButton]", Window(Run("select Module/Models/Box", "sceneview"), "Scene View"));

            // The current step removed from the course (the steps list's remove button): the toolbar draws and the navigator goes back to step one.
            Navigator("click Next");
            // The current step is removed straight from the list; selecting the Box must still
            // draw without errors and move the navigator to step one.
            Object.FindObjectOfType<Course>().steps.RemoveAt(1);
            output = Run("select Module/Models/Box", "sceneview");
            Assert.DoesNotContain("[Error]", output);
            Assert.Contains("Title: Slide one", Window(output, "Scene View"));
        }

        [Fact]
        public void ToolbarAsksForAColliderFirst()
        {
            NewCourse();
            // Models has no collider, so the toolbar asks to add one; the queued "no" declines and
            // no BoxCollider is added.
            var text = Run("select Module/Models", "dialog no", "click MediaButton", "sceneview");
            Assert.Contains("[Dialog] Missing Collider: The GameObject is missing a collider, do you want to add a box collider?", text);
            Assert.DoesNotContain("-- BoxCollider --", Inspect("Module/Models"));

            // This time no answer is queued, and afterwards the inspector shows a BoxCollider.
            Run("click InteractableButton", "sceneview");
            Assert.Contains("-- BoxCollider --", Inspect("Module/Models"));
            // The click that added the collider does not open the Interactable window; only the
            // next click shows the hover state.
            Assert.DoesNotContain("Interactable: Models", Run("frame"));
            Assert.Contains("[InteractableButtonHover]", Window(Run("click InteractableButton", "sceneview", "sceneview"), "Scene View"));
        }

        [Fact]
        public void JointAndVRPositionInspectorsEditTheCurrentStep()
        {
            NewCourse();
            // A MovableJoint added through the inspector starts with an upper angular limit of 45.
            var joint = Inspect("Module/Models/Box", "add MovableJoint");
            Assert.Contains("-- MovableJoint --", joint);
            Assert.Contains("Axis Higher Angular Limit: 45", joint);

            Assert.Contains("Element 0", Inspect("Module/Room/VRPosition(Clone)"));
            // In step one Fade is switched off and Fadein set to 0.8 on the VR position's element
            // 0.
            var vr = Inspect("Module/Room/VRPosition(Clone)", "toggle Fade", "type Fadein 0.8");
            Assert.Contains("[ ] Fade", vr);
            Assert.Contains("Fadein: 0.8", vr);
            // The step changes while this inspector stays open.
            Assert.DoesNotContain("[Error]", Run("click Next", "sceneview", "inspector"));

            // In step two the inspector shows element 1, whose Fade is still on, so the step-one
            // edits stay with element 0.
            Navigator("click Next");
            vr = Inspect("Module/Room/VRPosition(Clone)", "type Fadeout 2");
            Assert.Contains("Element 1", vr);
            Assert.Contains("[x] Fade", vr);
            Assert.Contains("Fadeout: 2", vr);

            Navigator("click Prev");
            // Back on step one, element 0 keeps its edits and its Fadeout remains 0.5.
            Assert.Matches(@"Element 0\s+\[ \] Fade\s+Fadein: 0.8\s+Fadeout: 0.5", Inspect("Module/Room/VRPosition(Clone)"));
        }
    }
}
