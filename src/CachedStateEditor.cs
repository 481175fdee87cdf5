/*
 * Provides a custom Unity editor for CachedState objects. It draws joint gizmos, movable handles
 * for a media or animation panel preview, and a toolbar of six image buttons in the Scene view.
 * The buttons attach labels, interactables, joints, media, animations or 3D highlights for the
 * current course step. OnEnable and each button click call LoadCourseDataOnObject, which rebuilds
 * the button styles from the Has* queries. A button whose item already exists for the current step
 * is shown with its normal and hover backgrounds swapped. Button clicks set VRPanelSelected and
 * VRPaneltransform, which DrawVRPanelHandles reads on later Scene GUI passes.
 */
namespace BriraDor.Unity.Elements.Editor
{
	using BriraDor.Unity.Elements.Runtime.Core;
	using BriraDor.Unity.Elements.Runtime.Course;
	using BriraDor.Unity.Elements.Runtime.Interactions;
	using BriraDor.Unity.Elements.Runtime.Tools;
	using System;
	using System.Linq;
	using UnityEditor;
	using UnityEngine;

	[CustomEditor(typeof(CachedState))]
	public class CachedStateEditor : UnityEditor.Editor
	{
		/// <summary>
		/// Source skins for the six toolbar buttons. Only their button sizes and hover, normal and
		/// active backgrounds are copied into the matching GUIStyle fields.
		/// </summary>
		public GUISkin labelSkin;
		public GUISkin interactorSkin;
		public GUISkin jointSkin;
		public GUISkin mediaSkin;
		public GUISkin animSkin;
		public GUISkin highlightSkin;

		/// <summary>
		/// Prefab instantiated as a scene preview of an attachment panel while VRPanelSelected is
		/// set.
		/// </summary>
		public GameObject AttachmentPanelPrefab;

		/// <summary>
		/// Preview instance created from AttachmentPanelPrefab. It is destroyed in OnDisable and by
		/// the close callbacks of the media and animation windows.
		/// </summary>
		GameObject attachmentPanelInstance;
		/// <summary>
		/// Set after a media or animation attachment is created, and cleared by that window's close
		/// callback. While it is true, the panel handles are drawn.
		/// </summary>
		bool VRPanelSelected;
		/// <summary>
		/// Placement of the panel belonging to the last media or animation attachment created here.
		/// The handles edit its position, rotation and scale.
		/// </summary>
		VRPanelTransform VRPaneltransform;

		/// <summary>
		/// Per-button styles built by LoadCourseDataOnObject. They are not recomputed each frame,
		/// so they show the step state from the last rebuild.
		/// </summary>
		GUIStyle labelStyle;
		GUIStyle interactorStyle;
		GUIStyle jointStyle;
		GUIStyle mediaStyle;
		GUIStyle animStyle;
		GUIStyle highlightStyle;

		void OnEnable() {
			// Builds the button styles before the first Scene GUI pass uses them.
			LoadCourseDataOnObject();
		}

		void OnDisable() {
			// Removes the preview panel so it does not stay in the scene after the editor goes
			// away.
			DestroyImmediate(attachmentPanelInstance);
		}

		public override void OnInspectorGUI() {
			DrawDefaultInspector();
		}
		
		void OnSceneGUI() {
			DrawGizmos();
			DrawVRPanelHandles();
			// Centers a 240 by 130 pixel area near the top of the scene view. For a camera 1000
			// pixels wide, the area starts at x = 500 - 120 = 380.
			GUILayout.BeginArea(new Rect(SceneView.currentDrawingSceneView.camera.pixelWidth / 2 - 120, 20, 240, 130));
			Rect r = EditorGUILayout.BeginHorizontal();
			GUI.color = Color.yellow;
			// The yellow box fills the horizontal group's rect as a background behind the buttons.
			// The color is reset to white afterwards so the buttons are not tinted.
			GUI.Box(r, GUIContent.none);
			GUI.color = Color.white;
			GUILayout.Space(5);
			// Label Button
			if (GUILayout.Button("", labelStyle)) {
				// Each new item is registered under the step id that is current at the moment of
				// the click.
				string currentStep = CachedStateSystem.currentStepId;
				CourseLabel label = (target as CachedState).AddLabel(currentStep);
				ObjectDataWindow.ShowWindow("Label: " + target.name, label, (target as CachedState).RemoveLabel(label, currentStep),
					()=> { }, true);
				// Rebuilds the styles so the button immediately shows that the label now exists
				// for this step.
				LoadCourseDataOnObject();
			}
			// Interactor Button
			GUILayout.Space(BaseConst.kButtonSpace);
			if (GUILayout.Button("", interactorStyle)) {
				// Interactables need a collider. The horizontal group and area are closed before
				// the early return so the GUILayout begin and end calls stay balanced. After the
				// dialog adds a collider, the user has to click again to create the interactable.
				if ((target as CachedState).gameObject.GetComponent<Collider>() == null) {
					AddCollider((target as CachedState).gameObject);
					EditorGUILayout.EndHorizontal();
					GUILayout.EndArea();
					return;
				}
				string currentStep = CachedStateSystem.currentStepId;
				InteractableObject interactable = (target as CachedState).AddInteractable(currentStep);
				ObjectDataWindow.ShowWindow("Interactable: " + (target as CachedState).name, interactable, 
					(target as CachedState).RemoveInteractible(interactable, currentStep),
					() => { }, true);
				LoadCourseDataOnObject();
			}

			// Joint Button
			GUILayout.Space(BaseConst.kButtonSpace);
			if (GUILayout.Button("", jointStyle)) {
				string currentStep = CachedStateSystem.currentStepId;
				// Reuses an existing MovableJoint, so repeated clicks open the same joint instead
				// of adding more.
				MovableJoint newJoint = (target as CachedState).gameObject.GetComponent<MovableJoint>();
				if (newJoint == null) {
					newJoint = (target as CachedState).gameObject.AddComponent<MovableJoint>();
				}
				// Destroys the joint component when the window's first callback runs.
				ObjectDataWindow.ShowWindow("Joint: " + (target as CachedState).name, newJoint,
					() => { DestroyImmediate(newJoint); },
					() => { }, true);
				LoadCourseDataOnObject();
			}

			// Media Button
			GUILayout.Space(BaseConst.kButtonSpace);
			if (GUILayout.Button("", mediaStyle)) {
				// Applies the same collider precondition and balanced early return as the
				// interactor button.
				if ((target as CachedState).gameObject.GetComponent<Collider>() == null) {
					AddCollider((target as CachedState).gameObject);
					EditorGUILayout.EndHorizontal();
					GUILayout.EndArea();
					return;
				}
				string currentStep = CachedStateSystem.currentStepId;
				ObjectiveAttachment attachment = (target as CachedState).AddMediaAttachment(currentStep);
				ObjectDataWindow.ShowWindow("Media Attachment: " + (target as CachedState).name, attachment,
					(target as CachedState).RemoveMediaAttachment(attachment, currentStep),
					() => { DestroyImmediate(attachmentPanelInstance); VRPanelSelected = false; }, false);
				LoadCourseDataOnObject();
				// Lets DrawVRPanelHandles edit this attachment's panel placement on the following
				// Scene GUI passes.
				VRPanelSelected = true;
				VRPaneltransform = attachment.VRPaneltransform;
			}

			// Anim Button
			GUILayout.Space(BaseConst.kButtonSpace);
			if (GUILayout.Button("", animStyle)) {
				// Applies the same collider precondition and balanced early return as the
				// interactor button.
				if ((target as CachedState).gameObject.GetComponent<Collider>() == null) {
					AddCollider((target as CachedState).gameObject);
					EditorGUILayout.EndHorizontal();
					GUILayout.EndArea();
					return;
				}
				string currentStep = CachedStateSystem.currentStepId;
				CourseAnimationEvent attachment = (target as CachedState).AddAnimAttachment(currentStep);
				ObjectDataWindow.ShowWindow("Animation Attachment: " + (target as CachedState).name, attachment,
					(target as CachedState).RemoveAnimAttachment(attachment, currentStep),
					() => { DestroyImmediate(attachmentPanelInstance); VRPanelSelected = false; }, false);
				LoadCourseDataOnObject();
				// Shares the panel preview with the media button. The last attachment created
				// decides which transform the handles move.
				VRPanelSelected = true;
				VRPaneltransform = attachment.VRPaneltransform;
			}

			// Highlight Button
			GUILayout.Space(BaseConst.kButtonSpace);
			if (GUILayout.Button("", highlightStyle)) {
				string currentStep = CachedStateSystem.currentStepId;
				CourseHighlight3D highlight = (target as CachedState).Add3DHighlight(currentStep);
				ObjectDataWindow.ShowWindow("3D Highlight: " + (target as CachedState).name, highlight,
					(target as CachedState).Remove3DHighlight(highlight, currentStep),
					() => { }, false);
				LoadCourseDataOnObject();
			}

			// Closes the group and area opened at the top of this method. This matches the early
			// returns, which close them too.
			GUILayout.Space(5);
			EditorGUILayout.EndHorizontal();
			GUILayout.EndArea();
		}

		void AddCollider(GameObject gObject) {
			// Adds a BoxCollider only if the user confirms. If they decline, nothing changes and
			// the calling button stops without creating its item.
			if (EditorUtility.DisplayDialog("Missing Collider", "The GameObject is missing a collider, do you want to add a box collider?", "Yes", "No")) {
				gObject.AddComponent<BoxCollider>();
				return;
			}
		}

		/// <summary>
		/// For each of the six buttons, copies the skin's fixed size and three backgrounds into a
		/// new GUIStyle. When the object already has that item for the current step, the normal and
		/// hover backgrounds are swapped, so the idle button shows the hover image. The active
		/// background is never swapped.
		/// </summary>
		void LoadCourseDataOnObject() {
			if (HasLabel()) {
				Texture2D hoverBackground = labelSkin.button.hover.background;
				Texture2D normalBackground = labelSkin.button.normal.background;
				Texture2D activeBackground = labelSkin.button.active.background;
				labelStyle = new GUIStyle();
				labelStyle.fixedHeight = labelSkin.button.fixedHeight;
				labelStyle.fixedWidth = labelSkin.button.fixedWidth;
				labelStyle.hover.background = normalBackground;
				labelStyle.normal.background = hoverBackground;
				labelStyle.active.background = activeBackground;
			} else {
				Texture2D hoverBackground = labelSkin.button.hover.background;
				Texture2D normalBackground = labelSkin.button.normal.background;
				Texture2D activeBackground = labelSkin.button.active.background;
				labelStyle = new GUIStyle();
				labelStyle.fixedHeight = labelSkin.button.fixedHeight;
				labelStyle.fixedWidth = labelSkin.button.fixedWidth;
				labelStyle.hover.background = hoverBackground;
				labelStyle.normal.background = normalBackground;
				labelStyle.active.background = activeBackground;
			}
			if (HasInteractable()) {
				Texture2D hoverBackground = interactorSkin.button.hover.background;
				Texture2D normalBackground = interactorSkin.button.normal.background;
				Texture2D activeBackground = interactorSkin.button.active.background;
				interactorStyle = new GUIStyle();
				interactorStyle.fixedHeight = interactorSkin.button.fixedHeight;
				interactorStyle.fixedWidth = interactorSkin.button.fixedWidth;
				interactorStyle.hover.background = normalBackground;
				interactorStyle.normal.background = hoverBackground;
				interactorStyle.active.background = activeBackground;
			} else {
				Texture2D hoverBackground = interactorSkin.button.hover.background;
				Texture2D normalBackground = interactorSkin.button.normal.background;
				Texture2D activeBackground = interactorSkin.button.active.background;
				interactorStyle = new GUIStyle();
				interactorStyle.fixedHeight = interactorSkin.button.fixedHeight;
				interactorStyle.fixedWidth = interactorSkin.button.fixedWidth;
				interactorStyle.hover.background = hoverBackground;
				interactorStyle.normal.background = normalBackground;
				interactorStyle.active.background = activeBackground;
			}
			if (HasJoint()) {
				Texture2D hoverBackground = jointSkin.button.hover.background;
				Texture2D normalBackground = jointSkin.button.normal.background;
				Texture2D activeBackground = jointSkin.button.active.background;
				jointStyle = new GUIStyle();
				jointStyle.fixedHeight = jointSkin.button.fixedHeight;
				jointStyle.fixedWidth = jointSkin.button.fixedWidth;
				jointStyle.hover.background = normalBackground;
				jointStyle.normal.background = hoverBackground;
				jointStyle.active.background = activeBackground;
			} else {
				Texture2D hoverBackground = jointSkin.button.hover.background;
				Texture2D normalBackground = jointSkin.button.normal.background;
				Texture2D activeBackground = jointSkin.button.active.background;
				jointStyle = new GUIStyle();
				jointStyle.fixedHeight = jointSkin.button.fixedHeight;
				jointStyle.fixedWidth = jointSkin.button.fixedWidth;
				jointStyle.hover.background = hoverBackground;
				jointStyle.normal.background = normalBackground;
				jointStyle.active.background = activeBackground;
			}
			if (HasMediaAttachment()) {
				Texture2D hoverBackground = mediaSkin.button.hover.background;
				Texture2D normalBackground = mediaSkin.button.normal.background;
				Texture2D activeBackground = mediaSkin.button.active.background;
				mediaStyle = new GUIStyle();
				mediaStyle.fixedHeight = mediaSkin.button.fixedHeight;
				mediaStyle.fixedWidth = mediaSkin.button.fixedWidth;
				mediaStyle.hover.background = normalBackground;
				mediaStyle.normal.background = hoverBackground;
				mediaStyle.active.background = activeBackground;
			} else {
				Texture2D hoverBackground = mediaSkin.button.hover.background;
				Texture2D normalBackground = mediaSkin.button.normal.background;
				Texture2D activeBackground = mediaSkin.button.active.background;
				mediaStyle = new GUIStyle();
				mediaStyle.fixedHeight = mediaSkin.button.fixedHeight;
				mediaStyle.fixedWidth = mediaSkin.button.fixedWidth;
				mediaStyle.hover.background = hoverBackground;
				mediaStyle.normal.background = normalBackground;
				mediaStyle.active.background = activeBackground;
			}
			if (HasAnimAttachment()) {
				Texture2D hoverBackground = animSkin.button.hover.background;
				Texture2D normalBackground = animSkin.button.normal.background;
				Texture2D activeBackground = animSkin.button.active.background;
				animStyle = new GUIStyle();
				animStyle.fixedHeight = animSkin.button.fixedHeight;
				animStyle.fixedWidth = animSkin.button.fixedWidth;
				animStyle.hover.background = normalBackground;
				animStyle.normal.background = hoverBackground;
				animStyle.active.background = activeBackground;
			} else {
				Texture2D hoverBackground = animSkin.button.hover.background;
				Texture2D normalBackground = animSkin.button.normal.background;
				Texture2D activeBackground = animSkin.button.active.background;
				animStyle = new GUIStyle();
				animStyle.fixedHeight = animSkin.button.fixedHeight;
				animStyle.fixedWidth = animSkin.button.fixedWidth;
				animStyle.hover.background = hoverBackground;
				animStyle.normal.background = normalBackground;
				animStyle.active.background = activeBackground;
			}
			if (Has3Dhighlight()) {
				Texture2D hoverBackground = highlightSkin.button.hover.background;
				Texture2D normalBackground = highlightSkin.button.normal.background;
				Texture2D activeBackground = highlightSkin.button.active.background;
				highlightStyle = new GUIStyle();
				highlightStyle.fixedHeight = highlightSkin.button.fixedHeight;
				highlightStyle.fixedWidth = highlightSkin.button.fixedWidth;
				highlightStyle.hover.background = normalBackground;
				highlightStyle.normal.background = hoverBackground;
				highlightStyle.active.background = activeBackground;
			} else {
				Texture2D hoverBackground = highlightSkin.button.hover.background;
				Texture2D normalBackground = highlightSkin.button.normal.background;
				Texture2D activeBackground = highlightSkin.button.active.background;
				highlightStyle = new GUIStyle();
				highlightStyle.fixedHeight = highlightSkin.button.fixedHeight;
				highlightStyle.fixedWidth = highlightSkin.button.fixedWidth;
				highlightStyle.hover.background = hoverBackground;
				highlightStyle.normal.background = normalBackground;
				highlightStyle.active.background = activeBackground;
			}
		}

		void DrawGizmos() {
			// Draws gizmos only when a MovableJoint is present.
			if ((target as CachedState).GetComponent<MovableJoint>() != null) {
				MovableJoint joint = (target as CachedState).GetComponent<MovableJoint>();
				// Builds the rotation axis in world space by weighting the joint's local right, up
				// and forward vectors. For axisofRotation (0, 1, 0), the axis is transform.up.
				Vector3 x = joint.axisofRotation.x * joint.transform.right;
				Vector3 y = joint.axisofRotation.y * joint.transform.up;
				Vector3 z = joint.axisofRotation.z * joint.transform.forward;
				Vector3 axis = x + y + z;	//Axis of rotation
				// Gets a reference direction perpendicular to the axis by crossing it with a fixed
				// vector. That vector is tilted between up and right, so an axis along up or along
				// right still gives a non-zero result.
				Vector3 startVector = Vector3.Cross(axis, Vector3.up + 0.97432f * Vector3.right).normalized;
				// Turns the reference by joint.origin degrees around the axis. This gives the zero
				// direction, drawn as the red dotted line.
				startVector = Quaternion.AngleAxis(joint.origin, axis) * startVector;
				// The arc starts at the lower limit measured from the origin direction. With a
				// lower limit of -30 and a higher limit of 60, it starts 30 degrees back and
				// sweeps 90 degrees.
				Vector3 endVector = Quaternion.AngleAxis(joint.axisLowerAngularLimit, axis) * startVector;
				Handles.color = Color.red;
				// The line length and arc radius scale with HandleUtility.GetHandleSize, so the
				// gizmo keeps a similar on-screen size at any zoom.
				Handles.DrawDottedLine(joint.transform.position, joint.transform.position + startVector * 2f * HandleUtility.GetHandleSize(joint.transform.position), 4f);
				Handles.color = new Color(0f, 1f, 0f, 0.2f);
				Handles.DrawSolidArc(joint.transform.position, axis, endVector, joint.axisHigherAngularLimit - joint.axisLowerAngularLimit, 1.5f * HandleUtility.GetHandleSize(joint.transform.position));
			}
		}

		void DrawVRPanelHandles() {
			if (!VRPanelSelected)
				return;

			// Creates the preview lazily, and only once, while the instance exists. With no prefab
			// assigned, only the handles are drawn.
			if (attachmentPanelInstance == null &&  AttachmentPanelPrefab != null) attachmentPanelInstance = Instantiate(AttachmentPanelPrefab);

			EditorGUI.BeginChangeCheck();
			// All three handles share one change check. Any drag writes position, rotation and
			// scale back together.
			Vector3 position = Handles.PositionHandle(VRPaneltransform.position, VRPaneltransform.rotation);
			Quaternion rotation = Handles.RotationHandle(VRPaneltransform.rotation, VRPaneltransform.position);
			// The slider reads only scale.x. On write-back the scale becomes uniform, so a stored
			// (2, 1, 1) becomes (2, 2, 2) after any handle edit.
			float scale = Handles.ScaleSlider(VRPaneltransform.scale.x, VRPaneltransform.position, VRPaneltransform.rotation * Vector3.left, VRPaneltransform.rotation, 1f, 0.5f);
			if (EditorGUI.EndChangeCheck()) {
				// Records the CachedState before the assignments so the edit can be undone.
				Undo.RecordObject(target as CachedState, "stuff");
				VRPaneltransform.position = position;
				VRPaneltransform.rotation = rotation;
				VRPaneltransform.scale = Vector3.one * scale;
			}

			if (attachmentPanelInstance == null) return;

			// The preview follows the handle values every pass, including when nothing changed.
			attachmentPanelInstance.transform.position = position;
			attachmentPanelInstance.transform.rotation = rotation;
			attachmentPanelInstance.transform.localScale = Vector3.one * scale;
		}

		/// <summary>
		/// The step is looked up by the current step id. No such step, or a step with no label list,
		/// counts as having no label.
		/// </summary>
		public bool HasLabel() {
			// Looks up the step whose idString equals the current step id. If no step matches,
			// FirstOrDefault gives null and the null-conditional check returns false.
			Course course = FindObjectOfType<Course>();
			string stepID = CachedStateSystem.currentStepId;
			Step step = course.steps.FirstOrDefault(x => x.idString == stepID);
			if (step?.labels == null) {
				return false;
			}
			foreach (var item in step.labels) {
				if (item.target == (target as CachedState).gameObject) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts as true when an interactable entry references this object's collider. Without a
		/// collider, no entry can match and the result is false.
		/// </summary>
		public bool HasInteractable() {
			Course course = FindObjectOfType<Course>();
			string stepID = CachedStateSystem.currentStepId;
			Step step = course.steps.FirstOrDefault(x => x.idString == stepID);
			if (step?.interactables == null) {
				return false;
			}
			foreach (var item in step.interactables) {
				if ((target as CachedState).gameObject.GetComponent<Collider>() != null) {
					if (item.interactable == (target as CachedState).gameObject.GetComponent<Collider>())
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike the other queries, this one ignores the current step. Any MovableJoint on the
		/// object counts.
		/// </summary>
		public bool HasJoint() {
			if ((target as CachedState).gameObject.GetComponent<MovableJoint>() != null) {
					return true;
			}
			return false;
		}

		/// <summary>
		/// An entry matches only if its target is this object's collider, its action is
		/// MediaAttachmentTooltip and its ActionStartMedia is set. Without a collider, the local is
		/// null and never equals a non-null target.
		/// </summary>
		public bool HasMediaAttachment() {
			Course course = FindObjectOfType<Course>();
			string stepID = CachedStateSystem.currentStepId;
			Step step = course.steps.FirstOrDefault(x => x.idString == stepID);
			if (step?.holdInteractions == null) {
				return false;
			}
			Collider collider = (target as CachedState).gameObject.GetComponent<Collider>();
			foreach (var item in step.holdInteractions) {
				if (item.target != null) {
					if (item.target == collider && item.Action == TriggerAction.MediaAttachmentTooltip) {
						if (item.ActionStartMedia != null)
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Follows the same matching as HasMediaAttachment, but with AnimAttachmentTooltip and
		/// ActionStartAnim.
		/// </summary>
		public bool HasAnimAttachment() {
			Course course = FindObjectOfType<Course>();
			string stepID = CachedStateSystem.currentStepId;
			Step step = course.steps.FirstOrDefault(x => x.idString == stepID);
			if (step?.holdInteractions == null) {
				return false;
			}
			Collider collider = (target as CachedState).gameObject.GetComponent<Collider>();
			foreach (var item in step.holdInteractions) {
				if (item.target != null) {
					if (item.target == collider && item.Action == TriggerAction.AnimAttachmentTooltip) {
						if (item.ActionStartAnim != null)
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when a highlight entry in the current step targets this GameObject. Entries with a
		/// null target are skipped.
		/// </summary>
		public bool Has3Dhighlight() {
			Course course = FindObjectOfType<Course>();
			string stepID = CachedStateSystem.currentStepId;
			Step step = course.steps.FirstOrDefault(x => x.idString == stepID);
			if (step?.highLights == null) {
				return false;
			}
			foreach (var item in step.highLights) {
				if (item.target != null) {
					if (item.target == (target as CachedState).gameObject) {
						return true;
					}
				}
			}
			return false;
		}
	}
}
