// Stand-in for Unity's SceneView, Handles and HandleUtility: no drawing; handles return what they are given and
// a handle button is clicked from the host's input queue ("click Handle N").
using System;
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityEditor
{
    public class SceneView : EditorWindow
    {
        public class CameraSettings
        {
            public float speed = 1f, fieldOfView = 60f, nearClip = 0.03f, farClip = 10000f;
        }

        static SceneView s_Last;
        CameraSettings m_Settings = new CameraSettings();
        Camera m_Camera;

        public static SceneView currentDrawingSceneView { get; set; }

        /// <summary>
        /// Unity returns null here when no scene view has been active. This stub instead creates a
        /// hidden SceneView on first access, so callers and GetHandleSize always get a camera to
        /// work with.
        /// </summary>
        public static SceneView lastActiveSceneView
        {
            get
            {
                if (s_Last == null)
                {
                    s_Last = CreateInstance<SceneView>();
                    s_Last.hideFlags = HideFlags.HideAndDontSave;
                }
                return s_Last;
            }
            set => s_Last = value;
        }

        public static event Action<SceneView> duringSceneGui;

        public static void RaiseDuringSceneGui(SceneView view) => duringSceneGui?.Invoke(view);

        public SceneView()
        {
            position = new Rect(300, 80, 1000, 600);
            titleContent = new GUIContent("Scene");
        }

        public Camera camera
        {
            get
            {
                if (m_Camera == null)
                {
                    var go = SceneStore.CreatingIn(0, () => new GameObject("SceneCamera", typeof(Camera)));
                    go.hideFlags = HideFlags.HideAndDontSave;
                    m_Camera = go.GetComponent<Camera>();
                    m_Camera.fieldOfView = m_Settings.fieldOfView;
                    go.transform.position = new Vector3(0, 5, -10);
                    go.transform.rotation = Quaternion.Euler(30, 0, 0);
                }
                return m_Camera;
            }
        }

        public CameraSettings cameraSettings
        {
            get => m_Settings;
            set
            {
                m_Settings = value ?? new CameraSettings();
                camera.fieldOfView = m_Settings.fieldOfView;
                camera.nearClipPlane = m_Settings.nearClip;
                camera.farClipPlane = m_Settings.farClip;
                Place();
            }
        }

        public bool orthographic { get => camera.orthographic; set => camera.orthographic = value; }
        public float size { get; set; } = 10f;
        public Vector3 pivot { get; set; }
        public Quaternion rotation { get => camera.transform.rotation; set { camera.transform.rotation = value; Place(); } }

        public void LookAt(Vector3 point, Quaternion direction, float newSize) => LookAt(point, direction, newSize, orthographic, false);

        /// <summary>
        /// Unity animates the view toward the new pivot, rotation and size unless instant is true.
        /// Here the change is always applied at once, and instant is ignored.
        /// </summary>
        public void LookAt(Vector3 point, Quaternion direction, float newSize, bool ortho, bool instant)
        {
            pivot = point;
            size = newSize;
            camera.orthographic = ortho;
            camera.transform.rotation = direction;
            Place();
        }

        /// <summary>Backs the camera off the pivot so that size fits: size / sin(fov / 2) in perspective, with the current fov.</summary>
        void Place()
        {
            var distance = orthographic ? size * 2f : size / Mathf.Sin(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            camera.transform.position = pivot - camera.transform.rotation * Vector3.forward * distance;
        }

        /// <summary>
        /// In Unity this queues a repaint of every open scene view. Here it does nothing.
        /// </summary>
        public static void RepaintAll() { }
    }

    public static class Handles
    {
        public delegate void CapFunction(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType);

        static object s_Frame;
        static int s_Buttons;

        public static Color color { get; set; } = Color.white;

        public static void BeginGUI() { }
        public static void EndGUI() { }

        public static void DrawLine(Vector3 p1, Vector3 p2) { }
        public static void DrawDottedLine(Vector3 p1, Vector3 p2, float screenSpaceSize) { }
        public static void DrawSolidArc(Vector3 center, Vector3 normal, Vector3 from, float angle, float radius) { }
        public static void CubeHandleCap(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType) { }

        public static Vector3 PositionHandle(Vector3 position, Quaternion rotation) => position;
        public static Quaternion RotationHandle(Quaternion rotation, Vector3 position) => rotation;
        public static float ScaleSlider(float scale, Vector3 position, Vector3 direction, Quaternion rotation, float size, float snap) => scale;
        public static void TransformHandle(ref Vector3 position, ref Quaternion rotation, ref Vector3 scale) { }
        public static Vector3 FreeMoveHandle(Vector3 position, Quaternion rotation, float size, Vector3 snap, CapFunction capFunction) => position;

        /// <summary>Prints "[Handle N] (x, y, z)" into the frame; true once for a queued "click Handle N".</summary>
        public static bool Button(Vector3 position, Quaternion direction, float size, float pickSize, CapFunction capFunction)
        {
            if (!ReferenceEquals(s_Frame, HostIO.Frame))
            {
                s_Frame = HostIO.Frame;
                s_Buttons = 0;
            }
            var name = "Handle " + ++s_Buttons;
            HostIO.Line($"[{name}] {position}");
            return HostIO.TakeClick(name);
        }
    }

    public static class HandleUtility
    {
        /// <summary>A size that stays constant on screen: a tenth of the distance to the drawing scene view's camera.</summary>
        public static float GetHandleSize(Vector3 position)
        {
            var cam = (SceneView.currentDrawingSceneView ?? SceneView.lastActiveSceneView).camera;
            return Mathf.Max(0.01f, (position - cam.transform.position).magnitude * 0.1f);
        }
    }
}
