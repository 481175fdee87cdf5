/*
 * Main editor window built on the tabbed header. It lays out the header buttons (order 0), then
 * the organization account picker (order 1, hidden offline), then one panel (order 2) chosen by
 * the selected tab: user auth, which shows regardless of connection; import, publish and settings,
 * each also requiring IsOnline; and categories, which checks only its flag. Selecting a different
 * account resets the categories panel. A static accessor and a menu item give access to the
 * window, and CloseAllWindows shuts every instance.
 */
using BriraDor.Unity.Elements.Editor.CustomAttributes;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;
using Sirenix.OdinInspector;
using Sirenix.Utilities.Editor;
using System;
using BriraDor.Unity.Elements.Runtime.Auth;
using BriraDor.Unity.Elements.Runtime.Core;
using UnityEditor;
using UnityEditor.Callbacks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BriraDor.Unity.Elements.Editor
{
    /// <summary>
    /// Primary BriraDor window
    /// </summary>

    public class TELRAFENWindow : TELRAFENBase
    {
        #region   singleTon navigation
        
                [SerializeReference]
                private static TELRAFENWindow _instance;
                //Reference for static MenuItem reactions
                public static TELRAFENWindow Instance
                {
                    // A null or destroyed cached window converts to false, and GetWindow is used
                    // instead, which returns an open window of this type or creates one.
                    get
                    {
                        if (!_instance) 
                        {
                            return GetWindow<TELRAFENWindow>(); 
                        }
                        else
                        {
                            return _instance;
                        }
                    }
                }
        
                /// <summary>
                /// The menu item attribute applies to NewBriraDorWindow below, not to the property
                /// above it.
                /// </summary>
                [MenuItem("BriraDor/Editor")]
                #endregion
        
        #region Named Window
                public static void NewBriraDorWindow()
                {
                    // Opens or focuses the window with the "BriraDor" title and shows it.
                    var window = GetWindow<TELRAFENWindow>("BriraDor");
                    window.Show();
                }
        #endregion

        /// <summary>
        /// Invoked by OnInspectorInit on the account picker. Removing the handler before adding it
        /// leaves a single subscription however often the picker is initialized.
        /// </summary>
        private void OrgHook()
        {
            if (Organizations == null)
                return;

            Organizations.AccountSelected -= OrgChanged;
            Organizations.AccountSelected += OrgChanged;
        }

        private void OrgChanged(Account selectedAccount)
        {
            // A null selection is ignored, so the categories state is kept.
            if (selectedAccount == null)
            {
                return;
            }
            
            // The null-conditional skips the reset when the categories panel has not been created.
            Categories?.ResetState();
        }

        public static void CloseAllWindows()
        {
            // Closes every open instance, not only the cached one. Editor windows are DontSave,
            // which FindObjectsOfType skips, so they are looked up with FindObjectsOfTypeAll.
            var windows = Resources.FindObjectsOfTypeAll<TELRAFENWindow>();
            foreach (var window in windows)
            {
                window.Close();
            } 
        }

        /// <summary>
        /// Organization account selection.
        /// </summary>

        #region  OrgAccounts
        [PropertyOrder(1), HideLabel, HideReferenceObjectPicker]
        [HideIf("IsOffline"), PropertySpace(5, 5), OnInspectorInit("OrgHook")]
        public SelectRemoteAccountList Organizations = new SelectRemoteAccountList();
      

        #endregion

        /// <summary>
        /// User Authentication
        /// </summary>
        #region  Auth

        [PropertyOrder(2), SerializeField, HideLabel, HideReferenceObjectPicker, ShowIf("@AuthSelected"), PropertySpace(SpaceBefore = 10)]
        public UserAuth UserAuth = new UserAuth();

        #endregion


        /// <summary>
        /// Import dashboard is selected
        /// </summary>
        
        #region  Import
        [PropertyOrder(2), SerializeField, HideLabel, HideReferenceObjectPicker, ShowIf("@ImportSelected && IsOnline"),PropertySpace(SpaceBefore = 10)]
        public Import Import = new Import();
        
        #endregion

        /// <summary>
        /// Export functionality.
        /// </summary>

        #region  Export
        [PropertyOrder(2), SerializeField, HideLabel, HideReferenceObjectPicker, ShowIf("@PublishSelected && IsOnline"), PropertySpace(SpaceBefore = 10)]
        public PublishUI PublishUI = new PublishUI();

        #endregion

        /// <summary>
        /// Config and course settings
        /// </summary>
        
        #region Config & Course Settings
        [PropertyOrder(2), SerializeField, HideLabel, HideReferenceObjectPicker, ShowIf("@SettingsSelected && IsOnline"), PropertySpace(SpaceBefore = 10)]
        public ElriVanCourseSettingsUI Settings = new ElriVanCourseSettingsUI();

        #endregion

        /// <summary>
        /// Categories functionality.
        /// </summary>

        #region Categories
        [PropertyOrder(2), SerializeField, HideLabel, HideReferenceObjectPicker, ShowIf("CategoriesSelected"), PropertySpace(SpaceBefore = 10)]
        public CategoriesUI Categories = new CategoriesUI();
        
        #endregion
    }
}
