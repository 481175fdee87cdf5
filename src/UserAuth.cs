/*
 * Provides a login panel drawn by the Odin inspector. While the user is not authenticated it shows
 * email and password fields, instructions and a Login button; once authenticated it shows
 * read-only email and name fields with a Logout button. Every visibility switch reads
 * IsAuthenticated from CurrentUser. Login awaits CurrentUser.Auth.LoginAsync and refreshes the
 * asset database on success, or shows an error dialog and logs out on failure. Pressing Return in
 * the inspector also starts a login.
 */
using System.Threading.Tasks;
using Sirenix.OdinInspector;
using BriraDor.Unity.Elements.Editor.CustomAttributes;
using BriraDor.Unity.Elements.Editor.Core.Auth;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    [System.Serializable]
    [HideReferenceObjectPicker]
    [HideMonoScript]
    public class UserAuth
    {
        [ShowInInspector]
        [HideIf("IsAuthenticated")]
        [BoxGroup(UserAuthConst.kFirstBoxGroup)]
        [LabelText("E-Mail")]
        [LabelWidth(100)]
        [PropertySpace(SpaceBefore = 10)]
        public string UserEmail;

        [ShowInInspector]
        [HideIf("IsAuthenticated")]
        [Password("UserPassword")]
        [BoxGroup(UserAuthConst.kFirstBoxGroup)]
        [LabelWidth(100)]
        [LabelText("Password")]
        [PropertySpace(SpaceBefore = 0, SpaceAfter = 10)]
        public string UserPassword;

        [ShowInInspector]
        [ShowIf("IsAuthenticated")]
        [DisplayAsString]
        [BoxGroup(UserAuthConst.kFirstBoxGroup, showLabel: false)]
        public string Email
        {
            // Returns an empty string before reaching CurrentUser.Auth when not authenticated.
            get
            {
                if (!IsAuthenticated)
                    return string.Empty;
                return CurrentUser.Auth.Email;
            }
        }

        [ShowInInspector]
        [ShowIf("IsAuthenticated")]
        [DisplayAsString]
        [BoxGroup(UserAuthConst.kFirstBoxGroup)]
        public string FirstName
        {
            get
            {
                if (!IsAuthenticated)
                    return string.Empty;
                return CurrentUser.Auth.FirstName;
            }
        }

        [ShowInInspector]
        [ShowIf("IsAuthenticated")]
        [DisplayAsString]
        [BoxGroup(UserAuthConst.kFirstBoxGroup)]
        public string LastName
        {
            get
            {
                if (!IsAuthenticated)
                    return string.Empty;
                return CurrentUser.Auth.LastName;
            }
        }

        [HideIf("IsAuthenticated")]
        [Button(ButtonSizes.Large, DrawResult = false)]
        [GUIColor(0f, 1f, 0f)]
        [PropertySpace(10, 10)]
        public async Task Login()
        {
            // The typed email and password are cleared only on success; after a failure they stay
            // in the fields.
            if(await UserLogin(UserEmail, UserPassword))
            {
                UserEmail = string.Empty;
                UserPassword = string.Empty;
                AssetDatabase.Refresh();
            }
            else
            {
                EditorUtility.DisplayDialog("Authentication Error", "Invalid Login or Password", "OK");
                // Logging out after a failed login also refreshes the asset database.
                Logout();
            }
        }

        [ShowIf("IsAuthenticated")]
        [Button(ButtonSizes.Large, DrawResult = false)]
        [GUIColor(1f, 0f, 0f)]
        [PropertySpace(10, 10)]
        public void Logout()
        {
            UserLogout();
        }

        bool IsAuthenticated => CurrentUser.IsAuthenticated;
        bool HasMultipleAccounts => Runtime.Core.Auth.JwtFile.JwtClaims.MultipleAccounts;

        [ShowInInspector]
        [BoxGroup(UserAuthConst.kFirstBoxGroup)]
        [HideLabel]
        [DisplayAsString]
        [GUIColor(1,1,1)]
        [HideIf("IsAuthenticated")]
        public string Instructions = UserAuthConst.kInstructionText;

        /// <summary>
        /// Runs on each inspector GUI event; only a Return key press while logged out starts a
        /// login, and the returned task is not awaited.
        /// </summary>
        [OnInspectorGUI]
        void SubmitCheck()
        {
            if (IsAuthenticated)
                return;

            Event e = Event.current;
            if(e.type == EventType.KeyDown && e.keyCode == KeyCode.Return)
                Login().ConfigureAwait(true);
        }

        // A login that throws (no auth object, a failed request) counts as failed, so Login shows
        // the error and logs out even where its task is not awaited.
        async Task<bool> UserLogin(string email, string password)
        {
            try
            {
                return await CurrentUser.Auth.LoginAsync(email, password);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        void UserLogout()
        {
            // When Auth is null the logout call is skipped, but the asset database is still
            // refreshed.
            CurrentUser.Auth?.Logout();

            AssetDatabase.Refresh();
        }
    }
}
