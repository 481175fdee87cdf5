/*
 * Provides the Unity inspector and scene-view editor for CableMesh, which edits a cable built from
 * world-space points with one control point each. OnEnable rebuilds the world points from the
 * local ep and cp lists through the transform, rebuilds the mesh, and hooks a scene-view toolbar
 * and an undo callback. OnSceneGUI either draws per-point handles (edit mode) or one transform
 * handle that moves the whole cable. DrawEditHandles sets updateMesh and canAddPoints, which
 * OnSceneGUI and the toolbar read afterwards. The selected point is tracked by its exact position
 * in currentHandle, not by its index.
 */
using BriraDor.Unity.Elements.Editor.Heatmaps;
using System;
using System.Linq;
using UnityEditor;
using UnityEngine;
using BriraDor.Unity.Elements.Runtime.Tools;

namespace BriraDor.Unity.Elements.Editor
{
    [CustomEditor(typeof(CableMesh))]
    public class CableMeshEditor : UnityEditor.Editor
    {
        /// <summary>
        /// Cached target, cast once in OnEnable and used by every method and the toolbar callback.
        /// </summary>
        private CableMesh cable;
        /// <summary>
        /// Position of the selected point, compared with Vector3.Equals, so moving a point must
        /// also update this value or the selection is lost.
        /// </summary>
        private Vector3 currentHandle;
        /// <summary>
        /// Set by DrawEditHandles when a handle moved, so OnSceneGUI rebuilds the mesh once after
        /// all handles are processed.
        /// </summary>
        private bool updateMesh;
        /// <summary>
        /// Recomputed in DrawEditHandles as false when an end point is selected, so only interior
        /// points can be split or removed.
        /// </summary>
        private bool canAddPoints;
        private bool editing;
        int polygonCount;

        /// <summary>
        /// World-space up vector used to orient the control point's rotation handle.
        /// </summary>
        Vector3 upControl;
        /// <summary>
        /// Last known transform values: OnSceneGUI compares them to detect changes made outside
        /// this editor, and they also serve as the ref state of the transform handle.
        /// </summary>
        Vector3 pos;
        Quaternion rot;
        Vector3 scale;


        SerializedProperty loopRadius;
        SerializedProperty loops;
        SerializedProperty pointsperloop;

        /// <summary>
        /// While true, upControl is refreshed from the stored up vector each pass. A control-point
        /// drag sets it false so the handle's frame stays fixed mid-drag, and it returns to true
        /// once no control is hot.
        /// </summary>
        private bool restartUpVector = true;

        private void OnEnable()
        {
            cable = (CableMesh)target;

            // Clears both mesh references so the following RecreateMesh builds a fresh mesh for
            // this editor session.
            cable.GetComponent<MeshFilter>().sharedMesh = null;
            cable.tubeMesh = null;
            // Brings points and controlPoints in line with the current transform before the mesh
            // is rebuilt from them.
            UpdateTransformPoints();
            cable.RecreateMesh();

            SceneView.duringSceneGui += CustomOnSceneGUI;
            // Rebuilds the mesh after undo or redo restores point data. OnDisable removes this
            // subscription and the toolbar one.
            Undo.undoRedoPerformed += cable.RecreateMesh;
            editing = true;

            loopRadius = serializedObject.FindProperty("loopRadius");
            loops = serializedObject.FindProperty("loops");
            pointsperloop = serializedObject.FindProperty("pointsperloop");

            // Label value for the toolbar, computed from point count, stacks and slices, and
            // refreshed wherever those change.
            polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);

            pos = cable.transform.position;
            rot = cable.transform.rotation;
            scale = cable.transform.localScale;
        }

        private void CustomOnSceneGUI(SceneView scene)
        {
            serializedObject.Update();

            // A 320 by 220 area whose top sits 30 pixels above the bottom of the scene camera, so
            // the 25-pixel bar hugs the bottom edge.
            GUILayout.BeginArea(new Rect(20f, SceneView.currentDrawingSceneView.camera.pixelHeight - 30, 320f, 220f));
            EditorGUILayout.BeginHorizontal();
            GUI.Box(new Rect(0f, 0f, 360f, 25f), "");
            GUILayout.Space(2f);
            if (GUILayout.Button("E"))
            {
                editing = !editing;

                if (!editing)
                {
                    // Leaving edit mode moves the pivot to the midpoint of the two ends, e.g.
                    // (0,0,0) and (4,0,2) give (2,0,1).
                    cable.transform.position = (cable.points[0] + cable.points[cable.points.Count - 1]) / 2f;
                    cable.UpdateMesh();
                }
            }

            GUILayout.Space(2f);
            // The button is evaluated first, so it is always drawn; canAddPoints only gates the
            // action.
            if (GUILayout.Button("<+") && canAddPoints)
            {
                AddPointLeft();
            }

            GUILayout.Space(2f);
            if (GUILayout.Button("+>") && canAddPoints)
            {
                AddPointRight();
            }

            GUILayout.Space(2f);
            // Removal also requires more than three points, so the cable keeps at least three.
            if (GUILayout.Button("-") && canAddPoints && cable.points.Count > 3)
            {
                RemovePoint();
                // Overrides the next-point selection made in RemovePoint with the first point, an
                // end, so add and remove stay off until another point is picked.
                currentHandle = cable.points[0];
            }

            if (GUILayout.Button("R+"))
            {
                // Scales by 10 percent per click: 1.0 becomes 1.1, then 1.21. R+ followed by R-
                // gives 0.99, not 1.0.
                cable.radius *= 1.1f;
                cable.UpdateMesh();
            }

            if (GUILayout.Button("R-"))
            {
                cable.radius *= 0.9f;
                cable.UpdateMesh();
            }

            GUILayout.Space(2f);
            GUILayout.Label("Polygons: " + polygonCount);

            EditorGUILayout.EndHorizontal();
            GUILayout.EndArea();

            serializedObject.ApplyModifiedProperties();
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();

            EditorGUILayout.LabelField("Use the following parameters to adjust loops");
            EditorGUILayout.PropertyField(loops);
            EditorGUILayout.PropertyField(loopRadius);
            EditorGUILayout.PropertyField(pointsperloop);

            if (GUILayout.Button("Create"))
            {
                cable.InitializeCable();
                // Reinitialising replaces the points, so the polygon count is recomputed.
                polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);

            }

            if (GUILayout.Button("Create Loop"))
            {
                cable.InitializeLoop();
                polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);

            }

            if (GUILayout.Button("Higher Quality"))
            {
                // Stacks and slices always change together, and the change is recorded for undo
                // before the rebuild.
                Undo.RecordObject(target, "Quality");
                cable.stacks++;
                cable.slices++;
                cable.RecreateMesh();
                polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);
                currentHandle = cable.points[0];
            }

            if (GUILayout.Button("Lower Quality"))
            {
                Undo.RecordObject(target, "Quality");
                cable.stacks--;
                cable.slices--;
                cable.RecreateMesh();
                polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);
                currentHandle = cable.points[0];
            }

            if (GUILayout.Button("Export"))
            {
                ExportObj();
            }

            serializedObject.ApplyModifiedProperties();
        }

        private void OnSceneGUI()
        {
            serializedObject.Update();

            // Any transform change not made through this editor is folded back into the world
            // points from the local ep and cp lists.
            if (pos != cable.transform.position || rot != cable.transform.rotation || scale != cable.transform.localScale)
            {
                Undo.RecordObject(cable, "Moving transform");
                UpdateTransformPoints();
            }

            // Without a mesh, no handles are drawn and the cached transform stays stale, so the
            // check above repeats next pass.
            if (cable.tubeMesh == null)
            {
                return;
            }

            pos = cable.transform.position;
            rot = cable.transform.rotation;
            scale = cable.transform.localScale;

            updateMesh = false;
            // Hides Unity's built-in tool so only this editor's handles act on the cable.
            Tools.current = Tool.None;

            if (editing)
            {
                DrawEditHandles();
            }
            else
            {
                EditorGUI.BeginChangeCheck();
                Handles.TransformHandle(ref pos, ref rot, ref scale);
                if (EditorGUI.EndChangeCheck())
                {
                    Undo.RecordObject(cable.transform, "Moving transform");
                    cable.transform.position = pos;
                    cable.transform.rotation = rot;
                    cable.transform.localScale = scale;

                    Undo.RecordObject(cable, "Moving cable");
                    UpdateTransformPoints();
                }
            }

            if (updateMesh)
            {
                cable.UpdateMesh();
            }

            serializedObject.ApplyModifiedProperties();
        }

        private void AddPointLeft()
        {
            // Returns when no point exactly equals the stored position. With duplicate positions,
            // the first match is used.
            if (!cable.points.Any(v => v.Equals(currentHandle)))
            {
                return;
            }

            int index = cable.points.IndexOf(cable.points.First(v => v.Equals(currentHandle)));

            // End points cannot be split from.
            if (index == cable.points.Count - 1 || index == 0)
            {
                return;
            }

            // Decides which neighbour lies to the left on screen. For [A,B,C] with B selected and
            // C drawn right of A, InsertPoint(0) yields [A,N,B,C]; otherwise InsertPoint(1) yields
            // [A,B,N,C].
            if (SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(cable.points[index + 1]).x > SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(cable.points[index - 1]).x)
            {
                InsertPoint(index - 1);
                // After inserting at index - 1 the new point lands at index index and the selected
                // point shifts to index + 1; selection follows the new point.
                currentHandle = cable.points[index];
            }
            else
            {
                InsertPoint(index);
                currentHandle = cable.points[index + 1];
            }

            cable.CreateMesh();
        }

        private void AddPointRight()
        {
            if (!cable.points.Any(v => v.Equals(currentHandle)))
            {
                return;
            }

            int index = cable.points.IndexOf(cable.points.First(v => v.Equals(currentHandle)));

            if (index == cable.points.Count - 1 || index == 0)
            {
                return;
            }

            // Mirror of AddPointLeft. With C drawn right of A, InsertPoint(1) yields [A,B,N,C] and
            // selects N at index 2.
            if (SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(cable.points[index - 1]).x < SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(cable.points[index + 1]).x)
            {
                InsertPoint(index);
                currentHandle = cable.points[index + 1];
            }
            else
            {
                InsertPoint(index - 1);
                currentHandle = cable.points[index];
            }

            cable.CreateMesh();
        }

        private void RemovePoint()
        {
            if (!cable.points.Any(v => v.Equals(currentHandle)))
            {
                return;
            }

            // Records before both parallel lists are shortened, keeping points and controlPoints
            // the same length for undo.
            Undo.RecordObject(target, "Modifying points");

            int index = cable.points.IndexOf(cable.points.First(v => v.Equals(currentHandle)));

            cable.points.RemoveAt(index);
            cable.controlPoints.RemoveAt(index);
            // The point after the removed one takes its index. Removing the last point would leave
            // index out of range, which the caller's canAddPoints check prevents by excluding both
            // ends.
            currentHandle = cable.points[index];
            cable.CreateMesh();
        }

        private void DrawEditHandles()
        {
            // Marks every point equal to currentHandle, so duplicate positions all get handles.
            bool[] selected = new bool[cable.points.Count];
            Handles.color = Color.yellow;

            for (int i = 0; i < cable.points.Count; i++)
            {
                float handleSize = HandleUtility.GetHandleSize(cable.points[i]) * 0.2f;
                // Only unselected points get a clickable cube. Clicking one stores its position as
                // the new selection.
                if (!currentHandle.Equals(cable.points[i]) && Handles.Button(cable.points[i], Quaternion.identity, handleSize, handleSize, Handles.CubeHandleCap))
                {
                    currentHandle = cable.points[i];
                }

                if (currentHandle.Equals(cable.points[i]))
                {
                    selected[i] = true;
                }
            }

            for (int j = 0; j < cable.points.Count; j++)
            {
                if (!selected[j])
                {
                    continue;
                }

                Vector3 point = cable.points[j];
                Vector3 controlOffset = cable.controlPoints[j] - point;
                EditorGUI.BeginChangeCheck();
                Vector3 newPoint = Handles.PositionHandle(point, Quaternion.identity);
                if (EditorGUI.EndChangeCheck())
                {
                    Undo.RecordObject(target, "Bezier point");
                    updateMesh = true;
                    cable.points[j] = newPoint;
                    currentHandle = newPoint;
                    // The control point moves with its point, keeping its offset. A point at
                    // (0,0,0) with control at (1,0,0) dragged to (0,2,0) puts the control at
                    // (1,2,0).
                    cable.controlPoints[j] = newPoint + controlOffset;
                }
            }

            Handles.color = Color.blue;
            for (int k = 0; k < cable.controlPoints.Count; k++)
            {
                if (!selected[k])
                {
                    continue;
                }

                if (restartUpVector)
                {
                    upControl = cable.transform.rotation * cable.upVectors[k];
                }

                Vector3 controlPoint = cable.controlPoints[k];
                EditorGUI.BeginChangeCheck();
                // The rotation handle is centred on the point and faces the control point, using
                // upControl as its up axis.
                Quaternion rotation = Handles.RotationHandle(Quaternion.LookRotation(controlPoint - cable.points[k], upControl), cable.points[k]);
                // Distance from the point to the dragged control point, at least 0.01 so the
                // control point never sits on its point; the rotation handle supplies the
                // direction and this supplies the length.
                float distance = (Handles.FreeMoveHandle(controlPoint, Quaternion.identity, 0.2f * HandleUtility.GetHandleSize(controlPoint), Vector3.one * 0.1f, Handles.CubeHandleCap) - cable.points[k]).magnitude;
                distance = Mathf.Max(distance, 0.01f);
                if (distance < 0f)
                {
                    return;
                }

                // Rebuilds the control point from the handle's rotation and the dragged length.
                // One change check covers both handles, so either one commits it.
                Vector3 offset = rotation * Vector3.forward * distance;
                Vector3 newControlPoint = cable.points[k] + offset;
                if (EditorGUI.EndChangeCheck())
                {
                    if (restartUpVector)
                    {
                        upControl = cable.transform.rotation * cable.upVectors[k];
                        restartUpVector = false;
                    }

                    Undo.RecordObject(target, "Control point");
                    updateMesh = true;
                    cable.controlPoints[k] = newControlPoint;
                    currentHandle = cable.points[k];
                }
            }

            Handles.color = Color.white;
            // Draws a white line from each point to its control point, selected or not.
            for (int l = 0; l < cable.points.Count; l++)
            {
                Handles.DrawLine(cable.points[l], cable.controlPoints[l]);
            }

            Handles.color = Color.red;
            // Computed after the handles move, so the toolbar sees the latest selection. It is
            // only updated in edit mode.
            canAddPoints = !currentHandle.Equals(cable.points[0]) && !currentHandle.Equals(cable.points[cable.points.Count - 1]);
            // A hotControl of zero means no handle is being dragged, so the next pass refreshes
            // upControl.
            if (GUIUtility.hotControl == 0)
            {
                restartUpVector = true;
            }
        }

        /// <summary>
        /// Treats ep and cp as local-space copies of the points, indexed like points, and converts
        /// each into world space.
        /// </summary>
        private void UpdateTransformPoints()
        {
            for (int i = 0; i < cable.points.Count; i++)
            {
                cable.points[i] = cable.transform.TransformPoint(cable.ep[i]);
                cable.controlPoints[i] = cable.transform.TransformPoint(cable.cp[i]);
            }
        }

        private void TranslatePoints(Vector3 offset)
        {
            for (int i = 0; i < cable.points.Count; i++)
            {
                cable.points[i] += offset;
                cable.controlPoints[i] += offset;
            }
        }

        private void OnDisable()
        {
            SceneView.duringSceneGui -= CustomOnSceneGUI;
            Undo.undoRedoPerformed -= cable.RecreateMesh;
        }

        private void InsertPoint(int index)
        {
            Undo.RecordObject(target, "Modifying points");
            // Picks a curve sample from the segment after index. With stacks = 5 and index = 2,
            // this gives 2*4 + ceil(2.5) = 11.
            int sampleIndex = index * (cable.stacks - 1) + (int)Mathf.Ceil(cable.stacks / 2f);
            Vector3 newPoint = cable.transform.TransformPoint(cable.curveOrigins[sampleIndex]);
            // The new point goes after index, and its control point sits cable.radius back along
            // the normalized tangent at that sample.
            cable.points.Insert(index + 1, newPoint);
            cable.controlPoints.Insert(index + 1, newPoint - cable.curveTangents[sampleIndex].normalized * cable.radius);
        }

        private void ExportObj()
        {
            Renderer meshRenderer = cable.GetComponent<Renderer>();
            // Swaps in a new Standard-shader material only for the export, then restores the
            // original shared material.
            Material originalMaterial = meshRenderer.sharedMaterial;
            meshRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
            string path = EditorUtility.SaveFilePanel("Export .obj file", "", cable.gameObject.name, "obj");
            ScriptableObject.CreateInstance<ObjExporterSO>().DoExport(makeSubmeshes: true, cable.transform, path);
            meshRenderer.sharedMaterial = originalMaterial;
        }

        /// <summary>
        /// Adds a Cable entry to the GameObject menu at priority -10. It creates a new object with
        /// a CableMesh and initialises it.
        /// </summary>
        [MenuItem("GameObject/Cable", false, -10)]
        public static void CreateCable()
        {
            GameObject gameObject = new GameObject("Cable");
            CableMesh cableMesh = gameObject.AddComponent<CableMesh>();
            cableMesh.InitializeCable();
        }
    }
}
