// Stand-in for Unity's EditorWindow, PopupWindow(Content) and the built-in windows the code opens by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityEditor
{
    /// <summary>An editor window: open ones are drawn by the host's <c>frame</c> command (OnGUI called by name).</summary>
    public class EditorWindow : ScriptableObject
    {
        internal static readonly List<EditorWindow> s_Open = new List<EditorWindow>();
        static EditorWindow s_Focused;
        GUIContent m_Title;

        public EditorWindow()
        {
            hideFlags = HideFlags.DontSave;
            DefaultReferences.Apply(this);
        }

        public GUIContent titleContent
        {
            get => m_Title ?? (m_Title = new GUIContent(GetType().Name));
            set => m_Title = value;
        }

        public Rect position { get; set; } = new Rect(200, 150, 500, 400);
        public Vector2 minSize { get; set; } = new Vector2(100, 100);
        public Vector2 maxSize { get; set; } = new Vector2(4000, 4000);
        public static EditorWindow focusedWindow => s_Focused;

        public void Show()
        {
            Open();
            Focus();
        }

        public void ShowPopup() => Open();

        internal void Open()
        {
            if (s_Open.Contains(this) || this == null)
                return;
            s_Open.Add(this);
            EditorHooks.Call(this, "OnBecameVisible");
        }

        public void Focus()
        {
            if (s_Focused == this)
                return;
            var old = s_Focused;
            s_Focused = this;
            if (old != null)
                EditorHooks.Call(old, "OnLostFocus");
            if (s_Focused == this && this != null)
                EditorHooks.Call(this, "OnFocus");
        }

        /// <summary>
        /// Unity queues a redraw of the window here. This stub does nothing, because open windows
        /// are drawn only when the host's frame command calls OnGUI.
        /// </summary>
        public void Repaint() { }

        internal virtual void Closing() { }

        public void Close()
        {
            if (s_Focused == this)
                s_Focused = null;
            if (s_Open.Remove(this))
            {
                Closing();
                EditorHooks.Call(this, "OnBecameInvisible");
            }
            DestroyImmediate(this);
        }

        public static T GetWindow<T>() where T : EditorWindow => (T)GetWindow(typeof(T));
        public static T GetWindow<T>(string title) where T : EditorWindow => (T)GetWindow(typeof(T), false, title);
        public static T GetWindow<T>(string title, bool focus) where T : EditorWindow => (T)GetWindow(typeof(T), false, title, focus);
        public static T GetWindow<T>(bool utility, string title = null, bool focus = true) where T : EditorWindow => (T)GetWindow(typeof(T), utility, title, focus);

        public static EditorWindow GetWindow(Type t, bool utility = false, string title = null, bool focus = true)
        {
            var window = s_Open.FirstOrDefault(w => t.IsInstanceOfType(w) && w != null);
            bool fresh = window == null;
            if (fresh)
                window = (EditorWindow)CreateInstance(t);
            if (title != null)
                window.titleContent = new GUIContent(title);
            window.Open();
            if (focus || fresh)
                window.Focus();
            return window;
        }

        public static T GetWindowWithRect<T>(Rect rect) where T : EditorWindow => (T)GetWindowWithRect(typeof(T), rect);
        public static EditorWindow GetWindowWithRect(Type t, Rect rect, bool utility = false, string title = null)
        {
            var window = GetWindow(t, utility, title);
            window.position = rect;
            window.minSize = window.maxSize = rect.size;
            return window;
        }

        /// <summary>
        /// Unity docks the new window next to an open window of one of the desiredDockNextTo types.
        /// This stub ignores them and just shows the window at its default position.
        /// </summary>
        public static T CreateWindow<T>(string title = null, params Type[] desiredDockNextTo) where T : EditorWindow
        {
            var window = CreateInstance<T>();
            if (title != null)
                window.titleContent = new GUIContent(title);
            window.Show();
            return window;
        }
    }

    /// <summary>What a popup window shows (Unity calls OnOpen, OnGUI each frame, OnClose).</summary>
    public abstract class PopupWindowContent
    {
        public EditorWindow editorWindow { get; internal set; }
        public abstract void OnGUI(Rect rect);
        public virtual Vector2 GetWindowSize() => new Vector2(200, 200);
        public virtual void OnOpen() { }
        public virtual void OnClose() { }
    }

    public class PopupWindow : EditorWindow
    {
        PopupWindowContent m_Content;

        public static void Show(Rect activatorRect, PopupWindowContent windowContent)
        {
            var window = CreateInstance<PopupWindow>();
            window.m_Content = windowContent;
            window.titleContent = new GUIContent(windowContent.GetType().Name);
            var size = windowContent.GetWindowSize();
            window.position = new Rect(activatorRect.x, activatorRect.yMax, size.x, size.y);
            windowContent.editorWindow = window;
            windowContent.OnOpen();
            window.ShowPopup();
        }

        void OnGUI() => m_Content?.OnGUI(new Rect(0, 0, position.width, position.height));

        internal override void Closing() => m_Content?.OnClose();
    }

    /// <summary>
    /// These imitate Unity's built-in Hierarchy, Project and Game windows. Their OnGUI writes text
    /// lines to the host output instead of drawing anything.
    /// </summary>
    internal class SceneHierarchyWindow : EditorWindow
    {
        public SceneHierarchyWindow() { position = new Rect(0, 80, 300, 600); titleContent = new GUIContent("Hierarchy"); }
        void OnGUI()
        {
            foreach (var line in EditorHooks.HierarchyLines())
                HostIO.Line(line);
        }
    }

    internal class ProjectBrowser : EditorWindow
    {
        public ProjectBrowser() { position = new Rect(0, 700, 1200, 300); titleContent = new GUIContent("Project"); }
        void OnGUI() => HostIO.Line("(project: Assets/)");
    }

    internal class GameView : EditorWindow
    {
        public GameView() { position = new Rect(300, 80, 900, 600); titleContent = new GUIContent("Game"); }
        void OnGUI() => HostIO.Line("(game view: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ")");
    }
}
