/*
 * Holds two shared constants: a button height of 30 and spacing of 10.
 */
namespace BriraDor.Unity.Elements.Editor
{
    public class BaseConst
    {
        public const int kButtonHeight = 30;
        public const float kButtonSpace = 10;
    }
}
