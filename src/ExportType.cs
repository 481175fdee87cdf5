/*
 * Enumerations naming what can be exported and the target platforms.
 */
namespace BriraDor.Unity.Elements.Editor {
    public enum ExportType { Prefab, Media, Scene };
    public enum ExportPlatform { Android, iOS, Mac, Win };
}
