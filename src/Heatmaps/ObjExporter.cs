using System.Globalization;
using System.Text;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor.Heatmaps
{
    /// <summary>
    /// Writes meshes as OBJ text. Vertex indices run on across every mesh written between Start
    /// and End, so several meshes share one file.
    /// </summary>
    public static class ObjExporter
    {
        private static int vertexOffset;
        private static int normalOffset;
        private static int uvOffset;

        public static void Start()
        {
            vertexOffset = 0;
            normalOffset = 0;
            uvOffset = 0;
        }

        public static void End()
        {
            Start();
        }

        public static string MeshToString(MeshFilter mf, Transform t)
        {
            return MeshToString(mf.sharedMesh, t);
        }

        /// <summary>
        /// Vertices and normals are written in world space through the transform.
        /// </summary>
        public static string MeshToString(Mesh m, Transform t)
        {
            var sb = new StringBuilder();
            if (m == null)
                return string.Empty;

            sb.Append("o ").Append(m.name).Append("\n");
            foreach (var v in m.vertices)
                sb.Append(Line("v", t.TransformPoint(v)));
            foreach (var n in m.normals)
                sb.Append(Line("vn", t.TransformDirection(n)));
            foreach (var uv in m.uv)
                sb.Append(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}\n", uv.x, uv.y));

            bool hasNormals = m.normals.Length == m.vertexCount;
            bool hasUVs = m.uv.Length == m.vertexCount;
            for (int s = 0; s < m.subMeshCount; s++)
            {
                var triangles = m.GetTriangles(s);
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    sb.Append("f");
                    for (int k = 0; k < 3; k++)
                    {
                        int index = triangles[i + k];
                        sb.Append(' ').Append(index + 1 + vertexOffset);
                        if (hasUVs || hasNormals)
                            sb.Append('/').Append(hasUVs ? (index + 1 + uvOffset).ToString() : "");
                        if (hasNormals)
                            sb.Append('/').Append(index + 1 + normalOffset);
                    }
                    sb.Append("\n");
                }
            }

            vertexOffset += m.vertices.Length;
            normalOffset += m.normals.Length;
            uvOffset += m.uv.Length;
            return sb.ToString();
        }

        private static string Line(string key, Vector3 v)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}\n", key, v.x, v.y, v.z);
        }
    }
}
