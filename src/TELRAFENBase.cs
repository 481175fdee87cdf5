/*
 * Base editor window that draws a header row of tab buttons and keeps the window repainting while
 * visible. Each button clears all five selection flags and then sets its own, so after any click
 * exactly one tab is selected, starting with User. Derived windows use these flags and IsOnline to
 * decide which panel to show. Every tab except User is hidden while no user is authenticated.
 */
using BriraDor.Unity.Elements.Editor.Core;
using BriraDor.Unity.Elements.Editor.Core.Auth;
using BriraDor.Unity.Elements.Editor.CustomAttributes;
using Sirenix.OdinInspector.Editor;
using Sirenix.OdinInspector;
using Sirenix.Utilities.Editor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    /// <summary>
    /// Base window for BriraDor UI.
    /// Holds the logic for the default Header menu; inherited by the main window * TELRAFENWindow *
    /// </summary>
    public class TELRAFENBase : OdinEditorWindow
    {
        /// <summary>
        /// A missing Auth object counts as offline, and the two properties are always opposites.
        /// </summary>
        protected bool IsOffline => CurrentUser.Auth?.IsAuthenticated != true;
        protected bool IsOnline => CurrentUser.Auth?.IsAuthenticated == true;

        /// <summary>
        /// The selection flags are serialized, so the chosen tab survives editor reloads. The
        /// header buttons' ButtonColorIf expressions read them.
        /// </summary>
        [SerializeField, HideInInspector]
        protected bool AuthSelected = true;
        [SerializeField, HideInInspector]
        protected bool ImportSelected;
        [SerializeField, HideInInspector]
        protected bool PublishSelected;
        [SerializeField, HideInInspector]
        protected bool SettingsSelected;
        [SerializeField, HideInInspector]
        protected bool CategoriesSelected;

        /// <summary>
        /// Tint used for the header button whose flag is currently set.
        /// </summary>
        private Color SelectedColor = Color.green;

        [PropertyOrder(0)]
        [ResponsiveButtonGroup("Header Menu"), Button("User", ButtonHeight = BaseConst.kButtonHeight), ButtonColorIf("@AuthSelected", "@SelectedColor")]
        protected void AuthButton()
        {
            ResetButtonState();
            AuthSelected = true;
        }

        [PropertyOrder(0)]
        [ResponsiveButtonGroup("Header Menu"), Button("Import", ButtonHeight = BaseConst.kButtonHeight), HideIf("IsOffline", true), ButtonColorIf("@ImportSelected", "@SelectedColor")]
        protected void ImportButton()
        {
            ResetButtonState();
            ImportSelected = true;
        }

        [PropertyOrder(0)]
        [ResponsiveButtonGroup("Header Menu"), Button("Publish", ButtonHeight = BaseConst.kButtonHeight), HideIf("IsOffline", true), ButtonColorIf("@PublishSelected", "@SelectedColor")]
        protected void PublishButton()
        {
            ResetButtonState();
            PublishSelected = true;
        }

        [PropertyOrder(0)]
        [ResponsiveButtonGroup("Header Menu"), Button("Settings", ButtonHeight = BaseConst.kButtonHeight), HideIf("IsOffline", true), ButtonColorIf("@SettingsSelected", "@SelectedColor")]
        protected void SettingsButton()
        {
            ResetButtonState();
            SettingsSelected = true;
        }

        [PropertyOrder(0)]
        [ResponsiveButtonGroup("Header Menu"), Button("Categories", ButtonHeight = BaseConst.kButtonHeight), HideIf("IsOffline", true), ButtonColorIf("@CategoriesSelected", "@SelectedColor")]
        protected void CategoriesButton()
        {
            ResetButtonState();
            CategoriesSelected = true;
        }

        /// <summary>
        /// Starts false, so no repaint loop runs until Unity reports the window as visible.
        /// </summary>
        private bool _isVisible = false;

        private void OnBecameInvisible() => _isVisible = false;

        private void OnBecameVisible() => _isVisible = true;

        [OnInspectorGUI]
        private void DoRepaint()
        {
            if (!_isVisible)
            {
                return;
            }

            GUIHelper.RequestRepaint();
        }

        /// <summary>
        /// Clearing every flag before one is set keeps the tabs mutually exclusive.
        /// </summary>
        private void ResetButtonState()
        {
            AuthSelected = false;
            ImportSelected = false;
            PublishSelected = false;
            SettingsSelected = false;
            CategoriesSelected = false;
        }
    }
}
