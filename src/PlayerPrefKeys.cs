/*
 * Constant key strings for course state and for flags that suppress dialogs. Code that stores a
 * value and code that later reads it must use the same key, because a misspelt key would read as a
 * separate, unset entry.
 */
namespace BriraDor.Unity.Elements.Editor
{
    public static class PlayerPrefKeys
    {
        public const string COURSE_NAME = "CourseName";
        public const string COURSE_GUID = "CourseGUID";
        public const string COURSE_LOADED = "CourseLoaded";
        public const string COURSE_EDITOR_VERSION = "EditorVersion";
        public const string COURSE_IS_BUILDING = "CourseBuilding";
        public const string COURSE_ORGANIZATION_ID = "OrganizationID";
        public const string COURSE_IS_DUPLICATING = "CourseDuplication";
        public const string COURSE_NEW_SKIP_SAVE_CHECK = "SaveSkip";
        public const string COURSE_SUPRESS_LOAD_DIALOGUE = "SupressLoadDialogue";
        public const string COURSE_SUPRESS_SAVE_DIALOGUE = "SupressSaveDialogue";
    }
}
