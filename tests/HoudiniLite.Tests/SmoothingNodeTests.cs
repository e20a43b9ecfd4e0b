/*
 * Checks that the smoothing nodes write bit-flag smoothing groups on each polygon and leave their
 * input mesh untouched. Groups reads every polygon's group, so the viewed result must be a mesh.
 */
using System.Linq;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;
using Xunit;

namespace HoudiniLite.Tests
{
    public class SmoothingNodeTests
    {
        static int[] Groups(GeometryData m) => ((MeshData)m).GetPolygons().Select(p => p.SmoothingGroup).ToArray();

        [Fact]
        public void SmoothShapePutsEveryPolygonInTheChosenGroup()
        {
            var c = Graph.NewCanvas();
            var smooth = c.Add<NodeSmoothShape>();
            Assert.Null(c.View(smooth));
            var box = c.Add<NodePrimitiveBox>();
            Graph.Connect(box, smooth);
            // The default group gives flag 1 on all 6 box faces, while the box's own result keeps
            // 0.
            Assert.Equal(Enumerable.Repeat(1, 6), Groups(c.View(smooth)));
            Assert.All(Groups(box.GetResult()), g => Assert.Equal(0, g));

            NodeEditor.curEditorState.selectedNode = smooth;
            Host.Queue("The smoothing group used for complete smoothing", 3);
            for (int k = 0; k < 2; k++) Host.RunGUI(() => c.DrawNodeInspector(new Rect(0, 0, 300, 600)));
            Assert.Equal(0, Host.QueuedCount);
            // Group number 3 is stored as the flag 1 << 3 = 8.
            Assert.Equal(Enumerable.Repeat(8, 6), Groups(c.View(smooth)));
        }

        [Fact]
        public void SmoothAngleGroupsPolygonsMeetingUnderTheAngle()
        {
            var c = Graph.NewCanvas();
            var smooth = c.Add<NodeSmoothAngle>();
            Assert.Null(c.View(smooth));
            Graph.Connect(c.Add<NodePrimitiveBox>(), smooth);
            // Box faces meet at 90 degrees, above the default angle, so each face gets its own
            // flag from 1, 2, 4 up to 32. At 100 degrees all six join group 1.
            Assert.Equal(new[] { 1, 2, 4, 8, 16, 32 }, Groups(c.View(smooth)).OrderBy(g => g));
            smooth.Set("Angle", "100");
            Assert.Equal(Enumerable.Repeat(1, 6), Groups(c.View(smooth)));

            // Two apart triangles of a large mesh, whose edges (1, 2) and (0, 65538) share a hash, are no neighbours
            var v = new Vertex[65539];
            // The array size of 65539 makes index 65538 valid. Entries that are never set keep
            // zero positions and go unused.
            v[1].Position = new Vector3(0, 0, 0); v[2].Position = new Vector3(0, 0, 1); v[3].Position = new Vector3(1, 0, 0);
            v[0].Position = new Vector3(5, 0, 0); v[65538].Position = new Vector3(5, 0, 1); v[4].Position = new Vector3(6, 0, 0);
            var m = new MeshData(v, new[] { new Polygon(PolygonType.Triangle, 0, 3), new Polygon(PolygonType.Triangle, 3, 3) }, new[] { 1, 2, 3, 0, 65538, 4 });
            m.SmoothMesh(30);
            // Separate groups 1 and 2 show that no edge was treated as shared.
            Assert.Equal(new[] { 1, 2 }, Groups(m));
        }
    }
}
