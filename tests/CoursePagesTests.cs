/*
 * Runs the main window's Categories and Settings pages against the in-process back end and checks
 * every change by querying that back end directly through Node. Each test signs in first and
 * drives the page with host commands; CategoriesPage returns only the last drawn frame of the
 * window, and Categories lists the category nodes the server holds. Category rows are addressed by
 * index, so the index of the next row is taken from how many rows the page already shows.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Editor;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using Xunit;
using static BriraDor.Tests.Editor;

namespace BriraDor.Tests
{
    /// <summary>Main window: the Categories and Settings pages against the back-end stand-in.</summary>
    public class CoursePagesTests
    {
        /// <summary>
        /// Opens the editor, goes to Categories and waits for the list, runs the given commands,
        /// then draws one more frame and returns the last BriraDor frame in the output.
        /// </summary>
        static string CategoriesPage(params string[] commands) =>
            Window(Run(new[] { "menu BriraDor/Editor", "click Categories", "frame", "wait" }.Concat(commands).Concat(new[] { "frame" }).ToArray()), "BriraDor");

        /// <summary>
        /// Blocks until the server's list of CATEGORY nodes arrives, so the test can compare the
        /// page with the server's data.
        /// </summary>
        static Node[] Categories() => Task.Run(() => Node.GetNodesByMetaDataAsync("CATEGORY")).GetAwaiter().GetResult().ToArray();

        [Fact]
        public void CategoriesAreCreatedWithTheirImageUpdatedAndDeleted()
        {
            SignIn();
            var image = Path.Combine(Project, "thumb.png");
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
            var page = CategoriesPage();
            // Counts the rows already shown; with three categories listed (rows 0 to 2), the row
            // added next is row 3.
            var row = page.Split('\n').Count(l => l.Contains("Categories ["));

            page = CategoriesPage("click \"Add Category\"", "frame", $"type \"Name [{row}]\" Welding", $"toggle \"Is Public [{row}]\"",
                $"type \"Category Image Path [{row}]\" {image}", "frame", $"click \"Create [{row}]\"", "frame", "wait");
            // After Create succeeds the row's button reads Update, which shows the row now has a
            // server Id.
            Assert.Contains($"[Update [{row}]]", page);
            var created = Categories().Single(c => c.Name == "Welding");
            Assert.True(created.MetaData.IsPublic);
            // The image file is uploaded as an asset of the new node with the data type THUMBNAIL.
            Assert.Contains(Task.Run(() => created.GetNodeAssets()).GetAwaiter().GetResult(), a => a.MetaData.DataType == "THUMBNAIL");

            CategoriesPage($"type \"Name [{row}]\" Welding2", $"click \"Update [{row}]\"", "frame", "wait");
            Assert.Contains(Categories(), c => c.Id == created.Id && c.Name == "Welding2");

            // The "dialog yes" command comes before the click so the confirmation that the click
            // raises is answered yes.
            var output = Run("dialog yes", $"click \"Delete [{row}]\"", "frame", "wait", "frame");
            Assert.Contains("[Dialog] Message: Are you sure you want to delete category?", output);
            Assert.DoesNotContain(Categories(), c => c.Id == created.Id);
            // The deleted row is also gone from the redrawn page.
            Assert.DoesNotContain("Welding2", Window(output, "BriraDor"));

            // A created category whose image upload fails keeps its Id: no second Create makes a duplicate.
            output = Run("click \"Add Category\"", "frame", $"type \"Name [{row}]\" Rigging", $"type \"Category Image Path [{row}]\" {image}.missing", "frame",
                $"click \"Create [{row}]\"", "frame", "wait", $"click \"Create [{row}]\"", "frame", "wait", "frame");
            // The image path does not exist, so the upload that follows the create fails and shows
            // this error.
            Assert.Contains("[Dialog] Error: Error updating category", output);
            Assert.Contains($"[Update [{row}]]", Window(output, "BriraDor"));
            // The second Create updates the node already made, so the server holds one Rigging
            // category.
            Assert.Single(Categories(), c => c.Name == "Rigging");
            // Deletes Rigging so later tests do not see it.
            Run("dialog yes", $"click \"Delete [{row}]\"", "frame", "wait");
        }

        [Fact]
        public void AnEmptyNameKeepsCreateDisabledAndCancelDropsTheRow()
        {
            SignIn();
            var page = CategoriesPage();
            var row = page.Split('\n').Count(l => l.Contains("Categories ["));

            // The name is set to an empty string, and then Create is clicked anyway.
            page = CategoriesPage("click \"Add Category\"", "frame", $"type \"Name [{row}]\" \"\"", "frame", $"click \"Create [{row}]\"");
            // The Create button is drawn disabled, and the server's category count does not
            // change.
            Assert.Contains($"[Create [{row}]] (disabled)", page);
            Assert.Equal(row, Categories().Length);

            page = CategoriesPage($"click \"Cancel [{row}]\"", "frame");
            // Cancel removes the unsaved row from the page.
            Assert.DoesNotContain($"Categories [{row}]", page);
        }

        [Fact]
        public void CourseSettingsAreShownUpdatedAndDeleted()
        {
            SignIn();
            var category = Categories().First();
            // The course is created straight on the server under the first category, so the
            // Settings page has something to show.
            var course = Task.Run(() => new NodeCreate
            {
                ParentID = category.Id,
                Name = "Pump Basics",
                MetaData = new NodeMetaData { DataType = "COURSE", IdString = "pump-1", EditorVersion = "1.0.1", OverviewString = "Learn pumps", ObjectivesStringList = new System.Collections.Generic.List<string> { "Open" } }
            }.CreateAsync()).GetAwaiter().GetResult();

            var page = Window(Run("menu BriraDor/Editor", "click Settings", "frame", "wait", $"choose Category \"{category.Name}\"", "frame", "wait",
                "choose Course \"Pump Basics\"", "frame", "wait", "frame"), "BriraDor");
            Assert.Contains("Course ID: pump-1", page);
            Assert.Contains("Editor Version: 1.0.1", page);
            // No access level is set on the new course, so the field is blank, followed by its
            // three choices.
            Assert.Contains("Access Level:  (Private | Organization | Public)", page);
            Assert.Contains("Overview Text: Learn pumps", page);

            var output = Run("type Name \"Pump Advanced\"", "choose \"Access Level\" Public", "type \"Overview Text\" \"Pumps in depth\"", "frame",
                "click \"Update Course\"", "frame", "wait", "frame");
            Assert.Contains("[Dialog] Complete: Course Pump Advanced update complete", output);
            var updated = Task.Run(() => course.GetNodeAsync()).GetAwaiter().GetResult();
            Assert.Equal("Pump Advanced", updated.Name);
            // Choosing Public is stored on the node as AccessID 3.
            Assert.Equal(3, updated.AccessID);
            Assert.Equal("Pumps in depth", updated.MetaData.OverviewString);
            // After the update the page goes back to asking for a course to be selected.
            Assert.Contains("Select a course in order to update settings.", Window(output, "BriraDor"));

            // The course has to be chosen again under its new name before it can be deleted.
            output = Run($"choose Category \"{category.Name}\"", "frame", "wait", "choose Course \"Pump Advanced\"", "frame", "wait",
                "click \"Delete Course\"", "frame", "wait");
            Assert.Contains("[Dialog] Warning: Delete Course Pump Advanced?", output);
            Assert.Contains("[Dialog] Message: Are you sure you want to delete course?", output);
            // The course no longer appears among the category's child nodes on the server.
            Assert.DoesNotContain(Task.Run(() => category.GetChildNodesAsync()).GetAwaiter().GetResult(), n => n.Id == course.Id);
        }
    }
}
