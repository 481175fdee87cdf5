using System;

namespace BriraDor.Unity.Elements.Runtime.Auth
{
    /// <summary>
    /// The user's membership of one organisation, with the role held there.
    /// </summary>
    [Serializable]
    public class Account
    {
        public int OrganizationID;
        public string Name;
        public string Role;

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
