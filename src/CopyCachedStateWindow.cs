using System.Linq;
using UnityEditor;
using UnityEngine;
using BriraDor.Unity.Elements.Runtime.Tools;
using BriraDor.Unity.Elements.Runtime.Course;
using UnityEngine.UI;

namespace BriraDor.Unity.Elements.Editor
{
	/// <summary>
	/// Window for copying cached state information. Used to create persistency between
	/// Steps. If an object has persisted cache state, this allows the state information
	/// to be transferred to other steps.
	/// </summary>
	public class CopyCachedStateWindow : EditorWindow
	{
		/// <summary>
		/// The cached state system. Manages cached states. 
		/// </summary>
		CachedStateSystem system;

		/// <summary>
		/// Dropdown index.
		/// </summary>
		int index = 0;
		
		/// <summary>
		/// Opens the copy cached state window. 
		/// </summary>
		/// <param name="currentSystem">System.</param>
		public static void ShowWindow(CachedStateSystem currentSystem)
		{
			// Opens a fixed 300 by 90 window centred on the scene view, since the minimum and
			// maximum sizes are the same.
			var window = EditorWindow.CreateWindow<CopyCachedStateWindow>("Copy Objects properties");
			window.system = currentSystem;
			// This reads the scene view that is currently drawing, so the window is expected to be
			// opened from scene view code.
			window.position = new Rect(SceneView.currentDrawingSceneView.position.center.x - 150f,
				SceneView.currentDrawingSceneView.position.center.y - 100f, 300, 90);
			window.minSize = new Vector2(300, 90);
			window.maxSize = new Vector2(300, 90);
		}

		/// <summary>
		/// Rendering the GUI
		/// </summary>
		void OnGUI()
		{
			GUILayout.Space(10);

			//Dropdown
			EditorGUILayout.BeginHorizontal();
			EditorGUILayout.LabelField("Choose a step to transfer the state of the currently selected object to: ");

			// The popup shows each step key plus one, so a step with key 0 is listed as 1; the
			// chosen popup position is then used as a key.
			index = EditorGUILayout.Popup(index, system.stepIds.Keys.Select(x => (x + 1).ToString()).ToArray());

			EditorGUILayout.EndHorizontal();

			GUILayout.Space(10);

			//Save button
			EditorGUILayout.BeginHorizontal();

			if (GUILayout.Button("Accept"))
			{
				// The window closes after one copy, so each selection needs the window opened
				// again.
				CopyCachedState(index);
				Close();
			}
			EditorGUILayout.EndHorizontal();

			GUILayout.Space(10);

			EditorGUILayout.BeginHorizontal();
			if (GUILayout.Button("Apply to all steps"))
			{
				// Copies the selection's state into every step in the system, one step after
				// another.
				foreach (var stepIndex in system.stepIds.Keys)
				{
					CopyCachedState(stepIndex);
				}
				Close();
			}
			EditorGUILayout.EndHorizontal();
		}

		/// <summary>
		/// Copies the cached state from the selected game object 
		/// to the given step. 
		/// </summary>
		/// <param name="stepIndex">Step index.</param>
		public void CopyCachedState(int stepIndex)
		{
			// The step index is turned into the step id string that the cached states and course
			// steps are keyed by.
			var stepId = system.stepIds[stepIndex];

			// Course room and course may be absent from the scene; in that case SavePanels saves
			// no panel transforms.
			var courseRoom = GameObject.FindObjectOfType<CourseRoom>();
			var course = GameObject.FindObjectOfType<Course>();

			/*
			 * For all selected game objects, have their current state
			 * be cached for the selected step index by the editor. 
			 * 
			 * First and foremost, save the active state of the selected game object
			 * itself, then get all of it's children and save theirs states as well. 
			 * 
			 * Lastly cache the general GameObject information on the object. 
			 */ 
			foreach (var obj in Selection.gameObjects)
			{
				//Get the root game object	
				var cachedState = obj.GetComponent<CachedState>();
				if (cachedState != null)
				{
					// The object's own cached state is saved first, then those of all its
					// children, including inactive ones.
					cachedState.SaveStepCache(stepId);
				}

				//Get children of the game object
				var children = obj.GetComponentsInChildren<CachedState>(true);
				foreach (var child in children)
				{
					child.SaveStepCache(stepId);
				}
				
				// Panel transforms are written into the course step data, separate from the
				// CachedState components.
				SavePanels(obj, courseRoom, course, stepId);

				//Cache the transform last. 
				var vrStepPosition = obj.GetComponentInChildren<VRStepPosition>(true);
				if (vrStepPosition != null)
				{
					vrStepPosition.SaveStepCache(stepId);
				}
			}
		}

		/// <summary>
		/// Saves UI panels in their current states to the associated step in the course
		/// that the state was copied to. This is useful in case the panels were moved
		/// around while copying states to steps.
		/// </summary>
		/// <param name="rootGameObject">Root game object.</param>
		/// <param name="courseRoom">Course room.</param>
		/// <param name="course">Course.</param>
		/// <param name="stepId">Step identifier.</param>
		private void SavePanels(GameObject rootGameObject, CourseRoom courseRoom, Course course, string stepId)
		{
			//Get all transforms of all children of root game object
			var transforms = rootGameObject.GetComponentsInChildren<Transform>(true);

		
			// Every transform under the root is checked, so a panel anchor is saved wherever it is
			// nested inside the selection.
			foreach (var transform in transforms)
			{
				//Get the game object from the transform
				var gameObject = transform.gameObject;
				
				/*
				 * Is this gameObject the step info panel anchor object? 
				 */
				if (courseRoom != null && course != null && gameObject == courseRoom.stepInformationAnchorObj)
				{
					//Find the target step to save the state to.
					var step = course.steps.FirstOrDefault(x => x.idString == stepId);

					/*
					 * Find the layout element component for the current
					 * gameobject. Note that here we can not use 
					 * GetComponent<LayoutElement> because it will return the one
					 * on the attachments panel even if there is actually a layout
					 * element component on this object. So it retrieves the
					 * wrong panel, so it's easier to interate through all components (on both panels)
					 * and use the one that starts with "mainStepPanel".
					 */ 
					LayoutElement element = null; 
					var children = courseRoom.stepInformationAnchorObj.GetComponentsInChildren<LayoutElement>();

					foreach(var child in children)
					{
						// The match ignores case and only needs the name to contain
						// "mainsteppanel"; if nothing matches, element stays null.
						if (child.transform.name.ToLower().Contains("mainsteppanel"))
						{
							element = child; 
							break;
						}
					}

					//Copy the transform without caring which one it is.
					step.cameraSettings.infoPanelTransform.CopyTransform(courseRoom.stepInformationAnchorObj.transform, element);

				}

				/*
				 * Is this gameObject the step attachments anchor object? 
				 */
				if (courseRoom != null && course != null && gameObject == courseRoom.stepAttachmentsAnchorObj)
				{
					//Find the target step to save the state to.
					var step = course.steps.FirstOrDefault(x => x.idString == stepId);

					//Copy the transform without caring which one it is.
					step.cameraSettings.attachmentPanelTransform.CopyTransform(courseRoom.stepAttachmentsAnchorObj.transform, null);

				}

				/*
				 * Is this gameObject the proctoring anchor object? 
				 */
				if (courseRoom != null && course != null && gameObject == courseRoom.proctoringAnchorObj)
				{
					//Find the target step to save the state to.
					var step = course.steps.FirstOrDefault(x => x.idString == stepId);

					//Copy the transform without caring which one it is.
					step.cameraSettings.proctorPanelTransform.CopyTransform(courseRoom.proctoringAnchorObj.transform, null);


				}
			}
		}
	}
}
