// Stand-in for Unity's Object model: tracked live objects with Unity's fake null, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        /// <summary>Every live object, in creation order.</summary>
        internal static readonly List<Object> Live = new List<Object>();
        static int s_NextId;
        readonly int m_InstanceID;
        internal bool m_Destroyed;
        string m_Name = "";

        public Object()
        {
            m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
            lock (Live) Live.Add(this);
        }

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;

        internal static bool IsDead(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aDead = IsDead(a), bDead = IsDead(b);
            return aDead || bDead ? aDead && bDead : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsDead(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDead(this);
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => IsDead(this) ? "null" : $"{name} ({GetType().FullName})";

        internal static List<Object> Snapshot() { lock (Live) return Live.ToList(); }

        /// <summary>Unity's FindObjectsOfType test: assets, inactive and DontSave objects (editor windows among them) are left out.</summary>
        internal static bool InLoadedScene(Object o, bool includeInactive)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null)
                return !(o is Component) && (o.hideFlags & HideFlags.DontSaveInEditor) == 0;
            return go.scene.isLoaded && (includeInactive || go.activeInHierarchy) && (go.hideFlags & HideFlags.DontSaveInEditor) == 0;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) =>
            Snapshot().Where(o => !o.m_Destroyed && type.IsInstanceOfType(o) && InLoadedScene(o, includeInactive)).ToArray();

        /// <summary>
        /// Unity defers Destroy until after the current Update loop. This stub destroys at once, so
        /// the object already reads as null right after the call.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        /// <summary>
        /// The delay t is ignored. Unity waits t seconds before destroying, while this stub
        /// destroys immediately.
        /// </summary>
        public static void Destroy(Object obj, float t) => DestroyImmediate(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored here. Unity refuses to destroy an asset unless it is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);
        public static void DestroyImmediate(Object obj)
        {
            if (IsDead(obj))
                return;
            switch (obj)
            {
                case GameObject go:
                    go.DestroyHierarchy();
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                case Component c:
                    c.gameObject?.RemoveComponent(c);
                    break;
                case ScriptableObject so:
                    Messages.Destroying(so);
                    so.MarkDead();
                    break;
                default:
                    obj.MarkDead();
                    break;
            }
        }

        internal void MarkDead()
        {
            m_Destroyed = true;
            lock (Live) Live.Remove(this);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, true, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
    }

    /// <summary>Unity's GUIUtility.ExitGUI exception; the host catches it around OnGUI.</summary>
    public sealed class ExitGUIException : Exception { }
}
