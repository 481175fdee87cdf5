/*
 * Title and instruction text for the user login section.
 */
namespace BriraDor.Unity.Elements.Editor
{
	public static class UserAuthConst
	{
		public const string kFirstBoxGroup = "User Login";
		public const string kInstructionText = "Please use your BriraDor E-Mail & Password";
		
	}
}
