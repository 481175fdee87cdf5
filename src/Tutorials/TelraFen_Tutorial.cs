/*
 * Runs a three-step editor tutorial that points out editor windows with a small popup.
 * StartTutorial sets the step list and shared state, then runs step 0. Steps 0 and 2 store a
 * target window's screen rect and open the popup beside it, while step 1 only changes the
 * selection. The popup's Agree and Back buttons move the shared step index, invoke the matching
 * step action and pick the popup text by the same index. tutorialOngoing is cleared whenever a
 * popup opens and set again on a button press, and tutorialFinished is set once the index passes
 * the last step.
 */
using BriraDor.Unity.Elements.Runtime.Course;
using Sirenix.OdinInspector.Editor;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor.Tutorials
{
    public static class TelraFen_Tutorial
    {
        /// <summary>
        /// Indexes both stepActions and tutorialText, so the two lists are matched by position.
        /// </summary>
        public static int step = 0;
        public static bool tutorialOngoing = false;
        public static bool tutorialFinished = true;

        /// <summary>
        /// Screen rect of the window being pointed out, read by the parameterless
        /// TutorialPopUp.Init to place the popup.
        /// </summary>
        public static Rect displayRect;
        public static List<string> tutorialText = new List<string>()
        { 
            "This is the hierarchy",
            "This is where the steps appear",
            "This is the project window"
        };

        /// <summary>
        /// Null until StartTutorial fills it; the popup buttons index into it.
        /// </summary>
        public static List<System.Action> stepActions;

        [MenuItem("Tutorial/Show Odin")]
        public static void ShowOdinStartWindow()
        {
            OdinGettingStartedWindow.ShowWindow();
        }

        [MenuItem("Tutorial/Start Tutorial")]
        public static void StartTutorial()
        {
            // Rebuilt on every start; the list order defines the step numbers used by the popup's
            // buttons.
            stepActions = new List<Action>() { Step_0, Step_1, Step_2 };

            tutorialOngoing = true;
            tutorialFinished = false;
            step = 0;
            Step_Start();
        }

        private static void Step_Start()
        {
            Step_0();
        }

        private static void Step_0()
        {
            Debug.Log("Step 0 is cool, we show the hierarchy");
            // The type is looked up by name in the editor assembly; GetWindow opens or focuses
            // that window, and its position is in screen coordinates.
            displayRect = WindowRect("UnityEditor.SceneHierarchyWindow");
            TutorialPopUp.Init();
        }

        private static void Step_1()
        {
            Debug.Log("Step 1 is cool, we show the steps");
            // Step_1 opens no popup itself: TutorialDrawer opens it beside the course's steps
            // field when the inspector draws the selected course. With no course in the scene
            // nothing is selected.
            Selection.activeObject = UnityEngine.Object.FindObjectOfType<Course>()?.gameObject;
        }

        private static void Step_2()
        {
            Debug.Log("Step 2 is cool, we show the Project browser");
            displayRect = WindowRect("UnityEditor.ProjectBrowser");
            TutorialPopUp.Init();
        }


        static Rect WindowRect(string windowTypeName)
        {
            return EditorWindow.GetWindow(typeof(EditorWindow).Assembly.GetType(windowTypeName)).position;
        }
        static Rect WindowRect(Type T)
        {
            return EditorWindow.GetWindow(T).position;
        }
    }

    /// <summary>
    /// Small popup that shows the current step's text with Agree and Back buttons.
    /// </summary>
    public class TutorialPopUp : OdinEditorWindow
    {
        private static Texture2D backgroundTexture;

        public static void Init(Rect fieldRect)
        {
            // A one-pixel texture tinted once and stretched to fill the popup background; made
            // once and reused by later steps.
            if (backgroundTexture == null)
                backgroundTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            // Converts the field rect from GUI coordinates to screen coordinates, so this overload
            // must run during a GUI call.
            Rect screenR = GUIUtility.GUIToScreenRect(fieldRect);
            TutorialPopUp window = CreateInstance<TutorialPopUp>();
            // The popup is 250 by 100 pixels, 50 pixels right of and 10 pixels below the target's
            // corner.
            window.position = new Rect(screenR.x + 50, screenR.y + 10, 250, 100);
            window.ShowPopup();
            TelraFen_Tutorial.tutorialOngoing = false;
            backgroundTexture.SetPixel(0, 0, new Color(0.3f, 0.8f, 1f));
            backgroundTexture.Apply();
            
        }

        public static void Init()
        {
            if (backgroundTexture == null)
                backgroundTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            // GetWindow reuses an open popup, while the other overload always creates a new one.
            TutorialPopUp window = GetWindow<TutorialPopUp>();
            window.position = new Rect(TelraFen_Tutorial.displayRect.x + 50, TelraFen_Tutorial.displayRect.y + 10, 250, 100);
            window.ShowPopup();
            TelraFen_Tutorial.tutorialOngoing = false;
            // The colour is written and Apply uploads it on every Init, even when the texture
            // already exists.
            backgroundTexture.SetPixel(0, 0, new Color(0.3f, 0.8f, 1f));
            backgroundTexture.Apply();
        }



        protected override void OnGUI()
        {
            // The one-pixel texture is stretched over a rect the size of maxSize to fill the
            // background.
            GUI.DrawTexture(new Rect(0, 0, maxSize.x, maxSize.y), backgroundTexture, ScaleMode.StretchToFill);
            GUI.color = Color.black;
            GUI.backgroundColor = Color.yellow;
            EditorGUILayout.LabelField(TelraFen_Tutorial.tutorialText[TelraFen_Tutorial.step], EditorStyles.wordWrappedLabel);

            

            GUI.color = Color.white;
            if(GUILayout.Button("Agree!"))
            {
                // The popup closes before advancing; steps 0 and 2 open a new one through Init.
                Close();
                TelraFen_Tutorial.tutorialOngoing = true;
                TelraFen_Tutorial.step++;
                // Example: at step 2, Agree makes step 3, which is not below the 3 actions, so
                // nothing runs and tutorialFinished becomes true.
                if(TelraFen_Tutorial.step < TelraFen_Tutorial.stepActions.Count)
                {
                    TelraFen_Tutorial.stepActions[TelraFen_Tutorial.step].Invoke();
                }

                if(TelraFen_Tutorial.step >= TelraFen_Tutorial.stepActions.Count)
                {
                    TelraFen_Tutorial.tutorialFinished = true;
                }
            }

            EditorGUILayout.BeginHorizontal();
            // Back appears only after step 0; at step 1, Back sets step 0 and runs Step_0 again.
            if (TelraFen_Tutorial.step > 0)
            {
                if (GUILayout.Button("Back"))
                {
                    Close();
                    TelraFen_Tutorial.step--;
                    TelraFen_Tutorial.tutorialOngoing = true;
                    TelraFen_Tutorial.stepActions[TelraFen_Tutorial.step].Invoke();
                }
            }
            EditorGUILayout.EndHorizontal();
        }
    }
}
