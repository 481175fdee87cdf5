/*
 * Makes sure Assets/Resources/Courses exists each time the editor loads scripts, then refreshes so
 * Unity sees it.
 */
using System.IO;
using UnityEditor;

namespace BriraDor.Unity.Elements.Editor
{
    [InitializeOnLoad]
    public class CourseDirectorySetup : UnityEditor.Editor
    {
        static CourseDirectorySetup()
        {
            Directory.CreateDirectory("Assets/Resources");
            Directory.CreateDirectory("Assets/Resources/Courses");
			AssetDatabase.Refresh();
        }
    }
}
