/*
 * Tests the nodes that move or build geometry: Transform, Revolve, and Copy and Transform, each
 * null without input. Positions are compared within a small tolerance through Near, because
 * rotations give inexact floats.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;

namespace HoudiniLite.Tests
{
    public class ManipulateNodeTests
    {
        [Fact]
        public void TransformScalesRotatesThenTranslatesPerVertexAndOnlyTheGroup()
        {
            var c = Graph.NewCanvas();
            var t = c.Add<NodeTransform>();
            Assert.Null(c.View(t));
            var box = c.Add<NodePrimitiveBox>();
            Graph.Connect(box, t);
            // The order is scale, rotate, translate. Corner 0 (-0.5, 0.5, -0.5) scales to (-1,
            // 0.5, -0.5); 90° about y sends (x, z) to (z, -x), giving (-0.5, 0.5, 1); adding (1,
            // 2, 3) then gives (0.5, 2.5, 4).
            t.Set("Translate", "1;2;3");
            t.Set("Rotation", "0;90;0");
            t.Set("Scale", "2;1;1");
            var v = Assert.IsType<MeshData>(c.View(t)).GetPositions();
            Assert.Equal(8, v.Length);
            Near(V(0.5f, 2.5f, 4), v[0]);
            Near(V(1.5f, 1.5f, 2), v[7]);
            // The input box's own result is left unchanged by the transform.
            Near(V(-0.5f, 0.5f, -0.5f), box.GetResult().GetPositions()[0]);

            // Translate y is evaluated per vertex: corner 0 at x -0.5 drops from y 0.5 to 0, and
            // corner 3 at x 0.5 rises to 1.
            t.Set("Translate", "0;P.x;0");
            t.Set("Rotation", "0;0;0");
            t.Set("Scale", "1;1;1");
            v = c.View(t).GetPositions();
            Near(V(-0.5f, 0, -0.5f), v[0]);
            Near(V(0.5f, 1, 0.5f), v[3]);

            var range = c.Add<NodeGroupRange>();
            Graph.Connect(box, range);
            Graph.Connect(range, t);
            range.Set("Start", "4");
            t.Set("Translate", "0;-1;0");
            // Naming Group 1 in the inspector limits the transform to vertices 4 to 7, which the
            // range node marked from Start 4; the others keep y 0.5.
            Host.Queue("Group Name", "Group 1");
            Host.RunGUI(t.RootDrawNodeInspector);
            v = c.View(t).GetPositions();
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0.5f, -1.5f, -1.5f, -1.5f, -1.5f }, v.Select(p => p.y));
        }

        [Fact]
        public void RevolveTurnsALineIntoQuadsAroundYWithOptionalCaps()
        {
            var c = Graph.NewCanvas();
            var r = c.Add<NodeRevolve>();
            Assert.Null(c.View(r));
            var ln = c.Add<NodePrimitiveLine>();
            ln.Set("Center", "1;0;0");
            ln.Set("Height", "2");
            ln.Set("Segments", "2");
            Graph.Connect(ln, r);
            // Four divisions of a three-point line at x = 1 give 4 rings of 3 points (12) and 2
            // quads per step (8). Point 5 is the top point a quarter turn on, at (0, 2, 1), and
            // point 7 is the middle point half a turn on, at (-1, 1, 0).
            r.Set("Divisions", "4");
            var m = Assert.IsType<MeshData>(c.View(r));
            var v = m.GetPositions();
            Assert.Equal(12, v.Length);
            Assert.Equal(8, m.GetPolygons().Length);
            Assert.All(m.GetPolygons(), p => Assert.Equal(4, p.Indices.Count));
            Near(V(1, 0, 0), v[0]);
            Near(V(0, 2, 1), v[5]);
            Near(V(-1, 1, 0), v[7]);

            // Caps adds two polygons after the 8 quads, one through each line end's point on every
            // ring, in opposite orders, so the bottom cap faces -y and the top cap +y.
            Host.Queue("Caps", true);
            Host.RunGUI(r.RootDrawNodeInspector);
            m = Assert.IsType<MeshData>(c.View(r));
            var caps = m.GetPolygons().Skip(8).ToArray();
            Assert.Equal(2, caps.Length);
            Assert.Equal(new[] { 0, 3, 6, 9 }, Enumerable.Range(0, 4).Select(i => caps[0].Indices[i]));
            Assert.Equal(new[] { 2, 11, 8, 5 }, Enumerable.Range(0, 4).Select(i => caps[1].Indices[i]));
            foreach (var (cap, y) in new[] { (caps[0], -1f), (caps[1], 1f) })
            {
                var t = cap.GetTriangles();
                Assert.Equal(6, t.Length);
                var n = Vector3.Cross(m.GetPositions()[t[1]] - m.GetPositions()[t[0]], m.GetPositions()[t[2]] - m.GetPositions()[t[0]]);
                Assert.Equal(y, n.normalized.y, 4);
            }
        }

        [Fact]
        public void CopyAndTransformAppliesTheTransformOnceMorePerInstance()
        {
            var c = Graph.NewCanvas();
            var ct = c.Add<NodeCopyAndTransform>();
            Assert.Null(c.View(ct));
            var box = c.Add<NodePrimitiveBox>();
            Graph.Connect(box, ct);
            // Three instances of the 8-point, 6-face box give 24 points and 18 faces; instance k
            // has the transform applied k times. Corner 0 scaled by 2, rotated and raised by 1
            // gives (-1, 2, 1), and the same steps again give (2, 5, 2). Each face indexes only
            // its own instance's block of 8 points.
            ct.Set("Instances", "3");
            ct.Set("Translate", "0;1;0");
            ct.Set("Rotation", "0;90;0");
            ct.Set("Scale", "2;2;2");
            var m = Assert.IsType<MeshData>(c.View(ct));
            var v = m.GetPositions();
            Assert.Equal(24, v.Length);
            Assert.Equal(18, m.GetPolygons().Length);
            Near(V(-0.5f, 0.5f, -0.5f), v[0]);
            Near(V(-1, 2, 1), v[8]);
            Near(V(2, 5, 2), v[16]);
            for (int i = 0; i < 18; i++)
                Assert.All(Enumerable.Range(0, 4), k => Assert.Equal(i / 6, m.GetPolygons()[i].Indices[k] / 8));
        }
    }
}
