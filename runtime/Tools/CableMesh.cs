using System;
using System.Collections.Generic;
using UnityEngine;

namespace BriraDor.Unity.Elements.Runtime.Tools
{
    /// <summary>
    /// A cable: a chain of cubic Bezier segments through its points, drawn as a tube mesh on the
    /// object's MeshFilter. Each point has one control point, the handle on its incoming side;
    /// the outgoing handle is its mirror. points, controlPoints are in world space (the editor
    /// moves them); ep, cp are the same in local space (they follow the transform).
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class CableMesh : MonoBehaviour
    {
        public List<Vector3> points = new List<Vector3>();
        public List<Vector3> controlPoints = new List<Vector3>();
        /// <summary>The tube's up direction at each point, in local space.</summary>
        public List<Vector3> upVectors = new List<Vector3>();
        public List<Vector3> ep = new List<Vector3>();
        public List<Vector3> cp = new List<Vector3>();

        /// <summary>Curve samples in local space: stacks - 1 per segment, then the last point.</summary>
        [NonSerialized]
        public List<Vector3> curveOrigins = new List<Vector3>();
        [NonSerialized]
        public List<Vector3> curveTangents = new List<Vector3>();

        public float radius = 0.02f;
        public int stacks = 8;
        public int slices = 8;
        [NonSerialized]
        public Mesh tubeMesh;

        public int loops = 3;
        public float loopRadius = 0.2f;
        public int pointsperloop = 6;

        void OnEnable()
        {
            // A loaded scene keeps the local points; the mesh is rebuilt from them.
            if (tubeMesh == null && ep.Count >= 2 && cp.Count >= ep.Count)
            {
                points = new List<Vector3>();
                controlPoints = new List<Vector3>();
                for (int i = 0; i < ep.Count; i++)
                {
                    points.Add(transform.TransformPoint(ep[i]));
                    controlPoints.Add(transform.TransformPoint(cp[i]));
                }
                RecreateMesh();
            }
        }

        /// <summary>A new cable: four points sagging along the local x axis.</summary>
        public void InitializeCable()
        {
            SetLocalPoints(new List<Vector3>
            {
                new Vector3(-1f, 0f, 0f), new Vector3(-0.35f, -0.2f, 0f),
                new Vector3(0.35f, -0.2f, 0f), new Vector3(1f, 0f, 0f)
            });
        }

        /// <summary>A coil of loops turns of loopRadius about the local x axis, pointsperloop points a turn.</summary>
        public void InitializeLoop()
        {
            loops = Mathf.Max(loops, 1);
            pointsperloop = Mathf.Max(pointsperloop, 3);
            if (loopRadius <= 0f) loopRadius = 0.2f;
            // Turns sit two cable diameters apart so they do not touch.
            float pitch = 4f * radius;
            int count = loops * pointsperloop + 1;
            float length = pitch * loops;
            var local = new List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                float angle = 2f * Mathf.PI * i / pointsperloop;
                local.Add(new Vector3(pitch * i / pointsperloop - length / 2f, Mathf.Cos(angle) * loopRadius, Mathf.Sin(angle) * loopRadius));
            }
            SetLocalPoints(local);
        }

        /// <summary>Rebuilds the mesh for a changed number of points.</summary>
        public void CreateMesh()
        {
            Build(true);
        }

        /// <summary>Moves the mesh's vertices after points, control points or radius changed.</summary>
        public void UpdateMesh()
        {
            Build(false);
        }

        /// <summary>Makes a new mesh (after stacks or slices changed, or when it was lost).</summary>
        public void RecreateMesh()
        {
            tubeMesh = null;
            Build(true);
        }

        /// <summary>Sets the points with smooth handles and builds a new mesh.</summary>
        void SetLocalPoints(List<Vector3> local)
        {
            ep = local;
            cp = new List<Vector3>();
            upVectors = new List<Vector3>();
            points = new List<Vector3>();
            controlPoints = new List<Vector3>();
            int n = local.Count;
            for (int i = 0; i < n; i++)
            {
                Vector3 prev = local[Mathf.Max(i - 1, 0)];
                Vector3 next = local[Mathf.Min(i + 1, n - 1)];
                // A third of the neighbour spacing approximates the curve through the points.
                float spacing = (i == 0 || i == n - 1) ? 1f : 2f;
                cp.Add(local[i] - (next - prev) / (3f * spacing));
                upVectors.Add(Vector3.up);
                points.Add(transform.TransformPoint(ep[i]));
                controlPoints.Add(transform.TransformPoint(cp[i]));
            }
            RecreateMesh();
        }

        void Build(bool topology)
        {
            stacks = Mathf.Max(stacks, 2);
            slices = Mathf.Max(slices, 3);
            int n = Mathf.Min(points.Count, controlPoints.Count);
            ep = new List<Vector3>();
            cp = new List<Vector3>();
            for (int i = 0; i < n; i++)
            {
                ep.Add(transform.InverseTransformPoint(points[i]));
                cp.Add(transform.InverseTransformPoint(controlPoints[i]));
            }
            SampleCurve();

            int rings = curveOrigins.Count;
            int ringSize = slices + 1;
            var vertices = new Vector3[TubeMath.getVertexCount(n, stacks, slices)];
            var normals = new Vector3[vertices.Length];
            var uv = new Vector2[vertices.Length];
            var ups = new List<Vector3>();
            Vector3 normal = upVectors.Count > 0 ? upVectors[0] : Vector3.up;
            float distance = 0f;
            for (int r = 0; r < rings; r++)
            {
                Vector3 tangent = curveTangents[r].normalized;
                // Parallel transport: the previous ring's normal, made perpendicular to this tangent.
                normal -= tangent * Vector3.Dot(normal, tangent);
                if (normal.sqrMagnitude < 1e-8f)
                {
                    normal = Vector3.Cross(tangent, Mathf.Abs(tangent.y) < 0.9f ? Vector3.up : Vector3.right);
                }
                normal = normal.normalized;
                Vector3 binormal = Vector3.Cross(tangent, normal);
                if (r > 0) distance += (curveOrigins[r] - curveOrigins[r - 1]).magnitude;
                if (r % (stacks - 1) == 0) ups.Add(normal);
                for (int j = 0; j <= slices; j++)
                {
                    float angle = 2f * Mathf.PI * j / slices;
                    Vector3 dir = normal * Mathf.Cos(angle) + binormal * Mathf.Sin(angle);
                    vertices[r * ringSize + j] = curveOrigins[r] + dir * radius;
                    normals[r * ringSize + j] = dir;
                    uv[r * ringSize + j] = new Vector2((float)j / slices, distance / (2f * Mathf.PI * Mathf.Max(radius, 1e-4f)));
                }
            }
            while (ups.Count < n) ups.Add(Vector3.up);
            upVectors = ups;

            if (tubeMesh == null)
            {
                tubeMesh = new Mesh { name = name + " Tube" };
                topology = true;
            }
            if (!topology && tubeMesh.vertexCount == vertices.Length)
            {
                tubeMesh.vertices = vertices;
                tubeMesh.normals = normals;
                tubeMesh.uv = uv;
            }
            else
            {
                tubeMesh.Clear();
                tubeMesh.vertices = vertices;
                tubeMesh.normals = normals;
                tubeMesh.uv = uv;
                tubeMesh.triangles = Triangles(rings, ringSize);
            }
            tubeMesh.RecalculateBounds();
            GetComponent<MeshFilter>().sharedMesh = tubeMesh;
        }

        /// <summary>Two outward-facing triangles (clockwise seen from outside) per side between rings.</summary>
        int[] Triangles(int rings, int ringSize)
        {
            var triangles = new int[TubeMath.getTriangleIndexCount(ep.Count, stacks, slices, false)];
            int t = 0;
            for (int r = 0; r < rings - 1; r++)
            {
                for (int j = 0; j < slices; j++)
                {
                    int a = r * ringSize + j;
                    int b = a + ringSize;
                    triangles[t++] = a;
                    triangles[t++] = a + 1;
                    triangles[t++] = b;
                    triangles[t++] = a + 1;
                    triangles[t++] = b + 1;
                    triangles[t++] = b;
                }
            }
            return triangles;
        }

        /// <summary>Samples every segment at stacks - 1 even steps of its parameter, then the last point.</summary>
        void SampleCurve()
        {
            curveOrigins = new List<Vector3>();
            curveTangents = new List<Vector3>();
            int n = ep.Count;
            for (int s = 0; s < n - 1; s++)
            {
                Vector3 p0 = ep[s];
                Vector3 p1 = 2f * ep[s] - cp[s];
                Vector3 p2 = cp[s + 1];
                Vector3 p3 = ep[s + 1];
                int last = s == n - 2 ? stacks - 1 : stacks - 2;
                for (int k = 0; k <= last; k++)
                {
                    float t = (float)k / (stacks - 1);
                    float u = 1f - t;
                    curveOrigins.Add(u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3);
                    Vector3 tangent = 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
                    if (tangent.sqrMagnitude < 1e-10f) tangent = p3 - p0;
                    if (tangent.sqrMagnitude < 1e-10f) tangent = Vector3.right;
                    curveTangents.Add(tangent);
                }
            }
        }
    }
}
