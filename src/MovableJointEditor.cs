/*
 * Draws the rotation limits of a MovableJoint in the scene view. A red dotted line marks the
 * joint's zero direction, and a translucent green arc spans from its lower to its higher angular
 * limit. Both are scaled by the handle size so they keep a steady on-screen size.
 */
using BriraDor.Unity.Elements.Runtime.Interactions;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
using UnityEditor.IMGUI.Controls;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    [CustomEditor(typeof(MovableJoint))]
    public class MovableJointEditor : OdinEditor
    {
        readonly JointAngularLimitHandle m_Handle = new JointAngularLimitHandle();
        MovableJoint joint;

        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();
        }

        protected virtual void OnSceneGUI()
        {
            joint = target as MovableJoint;

            if (joint == null)
            {
                return;
            }

            // Maps the local axisofRotation onto the object's right, up and forward, e.g. (0,1,0)
            // gives transform.up.
            var worldAxis = joint.axisofRotation.x * joint.transform.right +
                            joint.axisofRotation.y *
                            joint.transform.up + joint.axisofRotation.z *
                            joint.transform.forward;

            // Crossing with a fixed direction other than world up gives a vector perpendicular to
            // the axis even when the axis is vertical; origin then turns it by that many degrees.
            var orthoTan = Vector3
                .Cross(worldAxis, Vector3.up + 0.97432f * Vector3.right)
                .normalized;

            orthoTan = Quaternion.AngleAxis(joint.origin, worldAxis) * orthoTan;

            var tangent = Quaternion.AngleAxis(
                joint.axisLowerAngularLimit,
                worldAxis) * orthoTan;

            Handles.color = Color.red;
            Handles.DrawDottedLine(
                joint.transform.position,
                joint.transform.position + orthoTan * 2 *
                HandleUtility.GetHandleSize(joint.transform.position),
                4f);

            Handles.color = new Color(0, 1, 0, 0.2f);

            // The arc sweeps the higher limit minus the lower one, e.g. limits of -30 and 45 give
            // 75 degrees.
            Handles.DrawSolidArc(joint.transform.position, worldAxis,
                tangent, joint.axisHigherAngularLimit - joint.axisLowerAngularLimit,
                1.5f * HandleUtility.GetHandleSize(joint.transform.position));
        }
    }
}
