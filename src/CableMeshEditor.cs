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
        private CableMesh cable;
        private Vector3 currentHandle;
        private bool updateMesh;
        private bool canAddPoints;
        private bool editing;
        int polygonCount;

        Vector3 upControl;
        Vector3 pos;
        Quaternion rot;
        Vector3 scale;


        SerializedProperty loopRadius;
        SerializedProperty loops;
        SerializedProperty pointsperloop;

        private bool restartUpVector = true;

        private void OnEnable()
        {
            cable = (CableMesh)target;

            ((Component)cable).GetComponent<MeshFilter>().sharedMesh = null;
            cable.tubeMesh = null;
            UpdateTransformPoints();
            cable.RecreateMesh();

            // Draws the toolbar overlay in every scene view; OnDisable removes it again so it does
            // not pile up each time the editor is enabled.
            SceneView.duringSceneGui += CustomOnSceneGUI;
            // Undo changes the point lists directly, so the mesh is rebuilt after each undo or
            // redo.
            Undo.undoRedoPerformed += cable.RecreateMesh;
            editing = true;

            loopRadius = serializedObject.FindProperty("loopRadius");
            loops = serializedObject.FindProperty("loops");
            pointsperloop = serializedObject.FindProperty("pointsperloop");

            polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);

            pos = ((Component)cable).transform.position;
            rot = ((Component)cable).transform.rotation;
            scale = ((Component)cable).transform.localScale;
        }

        private void CustomOnSceneGUI(SceneView scene)
        {
            serializedObject.Update();

            // Anchored 30 pixels above the bottom of the scene view camera so the toolbar stays at
            // the lower edge when the view is resized.
            GUILayout.BeginArea(new Rect(20f, (float)(SceneView.currentDrawingSceneView.camera.pixelHeight - 30), 320f, 220f));
            EditorGUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
            GUI.Box(new Rect(0f, 0f, 360f, 25f), "");
            GUILayout.Space(2f);
            if (GUILayout.Button("E", Array.Empty<GUILayoutOption>()))
            {
                editing = !editing;

                if (!editing)
                {
                    ((Component)cable).transform.position = (cable.points[0] + cable.points[cable.points.Count - 1]) / 2f;
                    cable.UpdateMesh();
                }
            }

            GUILayout.Space(2f);
            if (GUILayout.Button("<+", Array.Empty<GUILayoutOption>()) && canAddPoints)
            {
                AddPointLeft();
            }

            GUILayout.Space(2f);
            if (GUILayout.Button("+>", Array.Empty<GUILayoutOption>()) && canAddPoints)
            {
                AddPointRight();
            }

            GUILayout.Space(2f);
            // At least three points are kept; fewer would leave no interior point to select.
            if (GUILayout.Button("-", Array.Empty<GUILayoutOption>()) && canAddPoints && cable.points.Count > 3)
            {
                RemovePoint();
                currentHandle = cable.points[0];
            }

            if (GUILayout.Button("R+", Array.Empty<GUILayoutOption>()))
            {
                // Scales by 10% each click; repeated R+ then R- does not return exactly to the
                // start (1.1 * 0.9 = 0.99).
                cable.radius *= 1.1f;
                cable.UpdateMesh();
            }

            if (GUILayout.Button("R-", Array.Empty<GUILayoutOption>()))
            {
                cable.radius *= 0.9f;
                cable.UpdateMesh();
            }

            GUILayout.Space(2f);
            GUILayout.Label("Polygons: " + polygonCount.ToString(), Array.Empty<GUILayoutOption>());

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

            if (GUILayout.Button("Create", Array.Empty<GUILayoutOption>()))
            {
                cable.InitializeCable();
                polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);

            }

            if (GUILayout.Button("Create Loop", Array.Empty<GUILayoutOption>()))
            {
                cable.InitializeLoop();
                polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);

            }

            if (GUILayout.Button("Higher Quality", Array.Empty<GUILayoutOption>()))
            {
                Undo.RecordObject(target, "Quality");
                cable.stacks++;
                cable.slices++;
                cable.RecreateMesh();
                polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);
                currentHandle = cable.points[0];
            }

            if (GUILayout.Button("Lower Quality", Array.Empty<GUILayoutOption>()))
            {
                Undo.RecordObject(target, "Quality");
                // Nothing here stops stacks or slices from dropping to zero or below.
                cable.stacks--;
                cable.slices--;
                cable.RecreateMesh();
                polygonCount = TubeMath.getTriangleIndexCount(cable.points.Count, cable.stacks, cable.slices, false);
                currentHandle = cable.points[0];
            }

            if (GUILayout.Button("Export", Array.Empty<GUILayoutOption>()))
            {
                ExportObj();
            }

            serializedObject.ApplyModifiedProperties();
        }

        private void OnSceneGUI()
        {
            serializedObject.Update();

            // The transform was changed outside this editor, for example from the inspector or by
            // undo, so world points are rebuilt before anything is drawn.
            if (pos != ((Component)cable).transform.position || rot != ((Component)cable).transform.rotation || scale != ((Component)cable).transform.localScale)
            {
                Undo.RecordObject(cable, "Moving transform");
                UpdateTransformPoints();
            }

            if (cable.tubeMesh == null)
            {
                return;
            }

            // Cached after the change check, so the next frame compares against the values handled
            // here.
            pos = ((Component)cable).transform.position;
            rot = ((Component)cable).transform.rotation;
            scale = ((Component)cable).transform.localScale;

            updateMesh = false;
            // Hides Unity's own tool gizmo so it does not compete with the cable handles.
            Tools.current = Tool.None;

            if (editing)
            {
                DrawEditHandles();
            }
            else
            {
                EditorGUI.BeginChangeCheck();
                // Whole-cable move mode: the transform changes first and the points are then
                // recomputed from local data, keeping their shape.
                Handles.TransformHandle(ref pos, ref rot, ref scale);
                if (EditorGUI.EndChangeCheck())
                {
                    Undo.RecordObject(((Component)cable).transform, "Moving transform");
                    ((Component)cable).transform.position = pos;
                    ((Component)cable).transform.rotation = rot;
                    ((Component)cable).transform.localScale = scale;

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
            if (!cable.points.Any((Vector3 v) => v.Equals(currentHandle)))
            {
                return;
            }

            int num = cable.points.IndexOf(cable.points.First(delegate (Vector3 v)
            {
                return v.Equals(currentHandle);
            }));

            // End points have no neighbour on one side, so no point is inserted next to them.
            if (num == cable.points.Count - 1 || num == 0)
            {
                return;
            }

            // Screen-space x decides which side is "left" from the current camera view, so the
            // button acts on what the user sees rather than on list order.
            if (SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(cable.points[num + 1]).x > SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(cable.points[num - 1]).x)
            {
                InsertPoint(num - 1);
                // After inserting at num - 1 the new point lands at index num and the selected
                // point shifts to num + 1; selection follows the new point.
                currentHandle = cable.points[num];
            }
            else
            {
                InsertPoint(num);
                currentHandle = cable.points[num + 1];
            }

            cable.CreateMesh();
        }

        private void AddPointRight()
        {
            if (!cable.points.Any((Vector3 v) => v.Equals(currentHandle)))
            {
                return;
            }

            int num = cable.points.IndexOf(cable.points.First(delegate (Vector3 v)
            {
                return v.Equals(currentHandle);
            }));

            if (num == cable.points.Count - 1 || num == 0)
            {
                return;
            }

            if (SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(cable.points[num - 1]).x < SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(cable.points[num + 1]).x)
            {
                InsertPoint(num);
                currentHandle = cable.points[num + 1];
            }
            else
            {
                InsertPoint(num - 1);
                currentHandle = cable.points[num];
            }

            cable.CreateMesh();
        }

        private void RemovePoint()
        {
            if (!cable.points.Any((Vector3 v) => v.Equals(currentHandle)))
            {
                return;
            }

            Undo.RecordObject(target, "Modifying points");

            int num = cable.points.IndexOf(cable.points.First(delegate (Vector3 v)
            {
                return v.Equals(currentHandle);
            }));

            cable.points.RemoveAt(num);
            cable.controlPoints.RemoveAt(num);
            // The point after the removed one takes its index. Removing the last point would leave
            // num out of range, which the caller's canAddPoints check prevents by excluding both
            // ends.
            currentHandle = cable.points[num];
            cable.CreateMesh();
        }

        private void DrawEditHandles()
        {
            // Marks which point is selected; only that point gets position and rotation handles in
            // the later loops.
            bool[] array = new bool[cable.points.Count];
            Handles.color = Color.yellow;

            for (int i = 0; i < cable.points.Count; i++)
            {
                float handleSize = HandleUtility.GetHandleSize(cable.points[i]) * 0.2f;
                // The selected point is skipped here so its button does not cover the position
                // handle drawn for it below.
                if (!currentHandle.Equals(cable.points[i]) && Handles.Button(cable.points[i], Quaternion.identity, handleSize, handleSize, Handles.CubeHandleCap))
                {
                    currentHandle = cable.points[i];
                }

                if (currentHandle.Equals(cable.points[i]))
                {
                    array[i] = true;
                }
            }

            for (int j = 0; j < cable.points.Count; j++)
            {
                _ = cable.points[j];
                if (!array[j])
                {
                    continue;
                }

                Vector3 vector = cable.points[j];
                HandleUtility.GetHandleSize(vector);
                // Offset of the control point from its point, kept so that moving a point drags
                // its control point with it.
                Vector3 vector2 = cable.controlPoints[j] - vector;
                EditorGUI.BeginChangeCheck();
                Vector3 vector3 = Handles.PositionHandle(vector, Quaternion.identity);
                if (EditorGUI.EndChangeCheck())
                {
                    Undo.RecordObject(target, "Bezier point");
                    updateMesh = true;
                    cable.points[j] = vector3;
                    // Selection is matched by value, so currentHandle must follow the moved point
                    // or the selection would be lost on the next frame.
                    currentHandle = vector3;
                    cable.controlPoints[j] = vector3 + vector2;
                }
            }

            Handles.color = Color.blue;
            for (int k = 0; k < cable.controlPoints.Count; k++)
            {
                _ = cable.controlPoints[k];
                if (!array[k])
                {
                    continue;
                }

                // While no handle is held, the up reference is re-read each frame; during a drag
                // it is frozen so LookRotation does not flip as the handle moves.
                if (restartUpVector)
                {
                    upControl = ((Component)cable).transform.rotation * cable.upVectors[k];
                }

                Vector3 vector4 = cable.controlPoints[k];
                HandleUtility.GetHandleSize(vector4);
                EditorGUI.BeginChangeCheck();
                Quaternion quaternion = Handles.RotationHandle(Quaternion.LookRotation(vector4 - cable.points[k], upControl), cable.points[k]);
                // Distance from the point to the dragged control point, at least 0.01 so the
                // control point never sits on its point; the rotation handle supplies the
                // direction and this supplies the length.
                float num = (Handles.FreeMoveHandle(vector4, Quaternion.identity, 0.2f * HandleUtility.GetHandleSize(vector4), Vector3.one * 0.1f, Handles.CubeHandleCap) - cable.points[k]).magnitude;
                num = Mathf.Max(num, 0.01f);
                if (num < 0f)
                {
                    return;
                }

                Vector3 vector5 = quaternion * Vector3.forward * num;
                Vector3 vector6 = cable.points[k] + vector5;
                if (EditorGUI.EndChangeCheck())
                {
                    if (restartUpVector)
                    {
                        upControl = ((Component)cable).transform.rotation * cable.upVectors[k];
                        restartUpVector = false;
                    }

                    Undo.RecordObject(target, "Control point");
                    updateMesh = true;
                    cable.controlPoints[k] = vector6;
                    currentHandle = cable.points[k];
                }
            }

            Handles.color = Color.white;
            for (int l = 0; l < cable.points.Count; l++)
            {
                Handles.DrawLine(cable.points[l], cable.controlPoints[l]);
            }

            Handles.color = Color.red;
            // Points may only be added or removed when an interior point is selected, because
            // insertion needs neighbours on both sides.
            canAddPoints = !currentHandle.Equals(cable.points[0]) && !currentHandle.Equals(cable.points[cable.points.Count - 1]);
            // hotControl is 0 once no handle is being dragged, which ends the frozen-up-vector
            // drag.
            if (GUIUtility.hotControl == 0)
            {
                restartUpVector = true;
            }
        }

        /// <summary>
        /// Rebuilds world-space points and control points from the local ep and cp arrays, so they
        /// follow the transform after it moves, rotates or scales.
        /// </summary>
        private void UpdateTransformPoints()
        {
            for (int i = 0; i < cable.points.Count; i++)
            {
                cable.points[i] = ((Component)cable).transform.TransformPoint(cable.ep[i]);
                cable.controlPoints[i] = ((Component)cable).transform.TransformPoint(cable.cp[i]);
                cable.upVectors[i] = cable.upVectors[i];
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
            // Index into the sampled curve arrays: each segment contributes stacks - 1 samples, so
            // this picks the middle sample of segment index. With stacks = 8 and index = 2 this is
            // 2 * 7 + 4 = 18.
            int index2 = index * (cable.stacks - 1) + (int)Mathf.Ceil((float)cable.stacks / 2f);
            // The curve sample is in local space and is moved to world space to match points,
            // which are kept in world coordinates.
            Vector3 vector = ((Component)cable).transform.TransformPoint(cable.curveOrigins[index2]);
            cable.points.Insert(index + 1, vector);
            // The new control point sits one radius back along the curve tangent at the insertion
            // spot, so the new point starts with a short handle aligned to the existing curve.
            cable.controlPoints.Insert(index + 1, vector - cable.curveTangents[index2].normalized * cable.radius);
        }

        private void ExportObj()
        {
            Renderer component = ((Component)cable).GetComponent<Renderer>();
            Material sharedMaterial = component.sharedMaterial;
            // The renderer is given a plain Standard material only for the export and the original
            // is restored afterwards, so the scene keeps its own look.
            component.sharedMaterial = new Material(Shader.Find("Standard"));
            string text = EditorUtility.SaveFilePanel("Export .obj file", "", ((Component)cable).gameObject.name, "obj");
            ScriptableObject.CreateInstance<ObjExporterSO>().DoExport(makeSubmeshes: true, ((Component)cable).transform, text);
            component.sharedMaterial = sharedMaterial;
        }

        [MenuItem("GameObject/Cable", false, -10)]
        public static void CreateCable()
        {
            GameObject gameObject = new GameObject("Cable");
            CableMesh cableMesh = gameObject.AddComponent<CableMesh>();
            cableMesh.InitializeCable();
        }
    }
}
