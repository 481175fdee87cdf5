using System;
using System.Collections.Generic;
using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Course
{
    /// <summary>
    /// Root of the course's models. Keeps each model's visual centre (its pivot for turning it
    /// around) and gives the bounds of all models.
    /// </summary>
    [DisallowMultipleComponent]
    public class ModelManager : MonoBehaviour
    {
        /// <summary>A model and the centre of its meshes, in the model's local space.</summary>
        [Serializable]
        public class ModelPivot
        {
            public Transform model;
            public Vector3 localPivot;
        }

        public List<ModelPivot> calculatedPivots = new List<ModelPivot>();

        /// <summary>
        /// Recomputes the pivot of every direct child of root: the centre of the bounds of the
        /// meshes under it (the child's own position when it has none).
        /// </summary>
        public void UpdateCalculatedPivotPositionsWith(GameObject root)
        {
            calculatedPivots.Clear();
            for (int i = 0; i < root.transform.childCount; i++)
            {
                Transform child = root.transform.GetChild(i);
                Vector3 centre = TryGetBounds(child.gameObject, out var bounds) ? bounds.center : child.position;
                calculatedPivots.Add(new ModelPivot { model = child, localPivot = child.InverseTransformPoint(centre) });
            }
        }

        /// <summary>
        /// World bounds of every mesh under root, hidden ones included since other steps show them
        /// (a zero-size box at root when there are none).
        /// </summary>
        public static Bounds GetCollectedModelsBounds(GameObject root)
        {
            return TryGetBounds(root, out var bounds) ? bounds : new Bounds(root.transform.position, Vector3.zero);
        }

        static bool TryGetBounds(GameObject root, out Bounds bounds)
        {
            bounds = default;
            bool found = false;
            foreach (var filter in root.GetComponentsInChildren<MeshFilter>(true))
            {
                Add(filter.sharedMesh, filter.transform, ref bounds, ref found);
            }
            foreach (var skinned in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Add(skinned.sharedMesh, skinned.transform, ref bounds, ref found);
            }
            return found;
        }

        /// <summary>Adds the eight corners of the mesh's local bounds, moved to world space.</summary>
        static void Add(Mesh mesh, Transform transform, ref Bounds bounds, ref bool found)
        {
            if (mesh == null || mesh.vertexCount == 0)
            {
                return;
            }
            Bounds local = mesh.bounds;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(
                    (i & 1) == 0 ? local.min.x : local.max.x,
                    (i & 2) == 0 ? local.min.y : local.max.y,
                    (i & 4) == 0 ? local.min.z : local.max.z);
                var world = transform.TransformPoint(corner);
                if (!found)
                {
                    bounds = new Bounds(world, Vector3.zero);
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(world);
                }
            }
        }
    }
}
