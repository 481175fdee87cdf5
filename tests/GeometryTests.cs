/*
 * Drives the cable tool and the OBJ exporter through the shared editor and checks the results
 * against the live CableMesh and the written .obj files. Because every test shares one editor, a
 * new cable is found as the CableMesh that did not exist before the menu ran. Scene-view buttons
 * change the cable's points and radius, and each change is checked by comparing the rebuilt
 * tubeMesh with the polygon count, the point count or TubeMath.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BriraDor.Unity.Elements.Runtime.Tools;
using Xunit;
using static BriraDor.Tests.Editor;
using Object = UnityEngine.Object;

namespace BriraDor.Tests
{
    /// <summary>The cable tool (GameObject/Cable) and OBJ export of the selection.</summary>
    public class GeometryTests
    {
        /// <summary>
        /// Only lines that start with the key and a space are counted, so "v" does not also count
        /// "vn" or "vt" lines.
        /// </summary>
        static int Lines(string file, string key) => File.ReadLines(file).Count(l => l.StartsWith(key + " "));

        [Fact]
        public void CableInspectorAndSceneToolbarChangeTheCable()
        {
            var before = Object.FindObjectsOfType<CableMesh>();
            Run("menu GameObject/Cable");
            // The set difference leaves only the cable made by this menu call, even if earlier
            // tests left cables in the scene.
            var cable = Object.FindObjectsOfType<CableMesh>().Except(before).Single();
            // A unique name lets the select command find this one cable.
            cable.gameObject.name = Unique("Cable");
            Assert.Contains("Polygons: 1008", Run($"select {cable.gameObject.name}", "sceneview"));

            Assert.Contains("Polygons: 6048", Run("click \"Create Loop\"", "inspector", "sceneview"));
            // Create Loop leaves the cable with 19 points.
            Assert.Equal(3 * 6 + 1, cable.points.Count);
            Assert.Contains("Polygons: 7776", Run("click \"Higher Quality\"", "inspector", "sceneview"));
            Assert.Contains("Polygons: 6048", Run("click \"Lower Quality\"", "inspector", "sceneview"));
            // Create brings the polygon count back to its first value.
            Assert.Contains("Polygons: 1008", Run("click Create", "inspector", "sceneview"));

            var obj = Path.Combine(Project, cable.gameObject.name + ".obj");
            Run($"type \"Export .obj file\" {obj}", "click Export", "inspector");
            // The exported file has one vertex line per mesh vertex and one face line per
            // triangle.
            Assert.Equal(cable.tubeMesh.vertexCount, Lines(obj, "v"));
            Assert.Equal(cable.tubeMesh.triangles.Length / 3, Lines(obj, "f"));

            // A point handle chosen, <+ and +> insert a point beside it and - removes it.
            Run("click \"Handle 2\"", "sceneview");
            Run("click \"<+\"", "sceneview");
            // Create left four points, so inserting before the chosen handle gives five.
            Assert.Equal(5, cable.points.Count);
            Run("click \"+>\"", "sceneview");
            Assert.Equal(6, cable.points.Count);
            Run("click -", "sceneview");
            Assert.Equal(5, cable.points.Count);
            // After the insert and removal, the mesh is rebuilt with the vertex count TubeMath
            // gives for five points.
            Assert.Equal(cable.tubeMesh.vertexCount, TubeMath.getVertexCount(5, cable.stacks, cable.slices));

            Run("click R+", "sceneview");
            // Radius values are compared to five decimals.
            Assert.Equal(0.022f, cable.radius, 5);
            Run("click R-", "sceneview");
            Assert.Equal(0.0198f, cable.radius, 5);
            // The first tube vertex lies at the new radius from the first curve origin, so the
            // mesh was rebuilt with that radius.
            Assert.Equal(0.0198f, (cable.tubeMesh.vertices[0] - cable.curveOrigins[0]).magnitude, 4);

            // E leaves point editing: no point handles are drawn.
            Assert.DoesNotContain("[Handle", Run("click E", "sceneview", "sceneview"));
        }

        [Fact]
        public void SelectionExportsToOneObjWithoutHiddenMeshes()
        {
            string a = Unique("A"), b = Unique("B");
            // Hidden is a child cube under b and gets HideFromHeatmap, then a and b are selected
            // together.
            Run($"cube / {a}", $"cube / {b}", $"cube \"{b}\" Hidden", "add HideFromHeatmap", $"select {a}, {b}");
            // The exporter shows its dialog only on a foreground thread (the editor's own); test threads are background ones.
            var output = "";
            var editorThread = new Thread(() => output = Run("menu BriraDor/Export/Selected To OBJ"));
            editorThread.Start();
            // Join waits for the menu call to finish, so output is set before it is parsed.
            editorThread.Join();

            // Captures the quoted path that the exporter prints after "exported to -".
            var file = Regex.Match(output, "exported to - \\s*\"([^\"]+)\"").Groups[1].Value;
            Assert.StartsWith(Path.Combine(Project, "Assets", ".Temp"), file);
            var text = File.ReadAllText(file);
            Assert.Contains($"g {a}(Clone)", text);
            Assert.Contains($"g {b}(Clone)", text);
            // Hidden still gets its group line in the file.
            Assert.Contains("g Hidden", text);
            // Only two objects are written, and the vertex and face counts are two times the
            // per-cube figures, so the hidden child's mesh is left out.
            Assert.Equal(2, Lines(file, "o"));
            Assert.Equal(2 * 24, Lines(file, "v"));
            Assert.Equal(2 * 12, Lines(file, "f"));
        }
    }
}
