// Stand-in part, not in Unity: Object.Instantiate as a serializer round trip (references inside the copy remapped, others kept).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original is Component c ? c.gameObject : original;
            var live = new Dictionary<int, Object>();
            var writer = new UnitySerializer.Writer(o => { live[o.GetInstanceID()] = o; return new JObject { ["live"] = o.GetInstanceID() }; }, false);
            var file = writer.WriteAll(new[] { source });
            var reader = new UnitySerializer.Reader(j => live.TryGetValue((int?)j["live"] ?? 0, out var o) ? o : null);
            var sceneHandle = parent != null ? parent.gameObject.scene.handle : SceneStore.ActiveHandle;
            var objects = SceneStore.CreatingIn(sceneHandle, () => reader.ReadAll(file));
            var copy = objects[0];
            copy.name = source.name + "(Clone)";
            if (copy is GameObject go)
            {
                SceneStore.MarkDirty(sceneHandle);
                if (parent != null)
                    go.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue)
                    go.transform.position = position.Value;
                if (rotation.HasValue)
                    go.transform.rotation = rotation.Value;
            }
            Messages.Loaded(objects);
            return reader.ById[writer.Ids[original]];
        }
    }
}
