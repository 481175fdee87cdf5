/*
 * Exposes one shared static Auth instance for the editor and reports login state by forwarding to
 * that instance's IsAuthenticated.
 */
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor.Core.Auth
{
    public static class CurrentUser
    {

        public static bool IsAuthenticated => Auth.IsAuthenticated;

        [OdinSerialize]
        public static Runtime.Core.Auth.Auth Auth = new Runtime.Core.Auth.Auth();
    }
}
