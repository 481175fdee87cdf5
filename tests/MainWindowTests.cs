/*
 * Tests the main window's User page through the shared editor: signing in and out, sign-in by the
 * Return key, a wrong password, and switching organisations. SignIn signs out first, so each test
 * starts from the login form, and Window returns only the window's last frame for the checks.
 */
using System.IO;
using Xunit;
using static BriraDor.Tests.Editor;

namespace BriraDor.Tests
{
    /// <summary>Main window (BriraDor/Editor): User page, sign in and out, organisation.</summary>
    public class MainWindowTests
    {
        [Fact]
        public void SignInShowsTheUserAndThePagesAndLogoutReturnsToTheForm()
        {
            // The frame checked is the last one drawn after signing in.
            var page = Window(SignIn(), "BriraDor");

            Assert.Contains("Email: " + Author, page);
            Assert.Contains("First Name: Ada", page);
            Assert.Contains("Last Name: Author", page);
            foreach (var button in new[] { "[Import]", "[Publish]", "[Settings]", "[Categories]" })
                Assert.Contains(button, page);
            // Signing in writes exactly one Jwt.json somewhere under the project, and logging out
            // removes it.
            Assert.Single(Directory.GetFiles(Project, "Jwt.json", SearchOption.AllDirectories));

            page = Window(Run("click Logout", "frame", "wait", "frame"), "BriraDor");
            Assert.Contains("[Login]", page);
            // After logout the Import button is gone along with the other signed-in page buttons.
            Assert.DoesNotContain("[Import]", page);
            Assert.Empty(Directory.GetFiles(Project, "Jwt.json", SearchOption.AllDirectories));
        }

        [Fact]
        public void ReturnInAFieldSignsIn()
        {
            SignOut();
            // Pressing Return in a field signs in without clicking Login.
            var page = Window(Run("type E-Mail " + Author, "type Password author123", "key Return", "frame", "wait", "frame"), "BriraDor");

            Assert.Contains("First Name: Ada", page);
        }

        [Fact]
        public void AWrongPasswordShowsAnErrorAndKeepsTheForm()
        {
            var output = SignIn(password: "wrong");

            // The error dialog is shown and the login form stays on the page.
            Assert.Contains("[Dialog] Authentication Error: Invalid Login or Password", output);
            Assert.Contains("[Login]", Window(output, "BriraDor"));
        }

        [Fact]
        public void TheOrganizationDropdownSwitchesAccountAndResetsTheCategories()
        {
            SignIn();
            var page = Window(Run("click Categories", "frame", "wait", "frame"), "BriraDor");
            Assert.Contains("Organization: Harbor Works (Harbor Works | Ridge Labs)", page);
            Assert.Contains("Safety", page);

            // Choosing the other organisation reloads the Categories list for that account.
            page = Window(Run("choose Organization \"Ridge Labs\"", "frame", "wait", "frame"), "BriraDor");

            Assert.Contains("Organization: Ridge Labs (Harbor Works | Ridge Labs)", page);
            Assert.Contains("Lab Procedures", page);
            Assert.DoesNotContain("Safety", page);
            // Neither the first organisation's categories nor Fen Academy appear after the switch.
            Assert.DoesNotContain("Fen Academy", page);
        }
    }
}
