/*
 * Checks the mirror, copy-to-points, merge, null, connect and sort nodes on small graphs. Each
 * test first views the unconnected node and expects null, then wires primitives in and compares
 * results as inspector settings change. Attribute chains an attribute-create node after another
 * node, and FacesOut checks quad winding against a centre point.
 */
using System;
using System.Linq;
using NodeEditorFramework;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;

namespace HoudiniLite.Tests
{
    public class UtilityNodeTests
    {
        /// <summary>
        /// Wires the new node after from, names the attribute, selects its type by pressing the
        /// control labelled with the type name and applies the value pairs. The node is returned so
        /// that calls can chain.
        /// </summary>
        static NodeAttributeCreate Attribute(Procedural3DCanvas c, Node from, string name, string type, params (string, object)[] value)
        {
            var a = c.Add<NodeAttributeCreate>();
            Graph.Connect(from, a);
            a.Inspect(("Attribute Name", name), (type, null));
            a.Inspect(value);
            return a;
        }

        /// <summary>
        /// Covers polygons from up to to, with the end exclusive. The first triangle's normal must
        /// point away from c, measured against the mean of the polygon's first four points, so each
        /// polygon must have at least four indices.
        /// </summary>
        static void FacesOut(MeshData m, Vector3 c, int from, int to)
        {
            var v = m.GetPositions();
            foreach (var p in m.GetPolygons()[from..to])
            {
                var t = p.GetFirstTriangle();
                var mid = Enumerable.Range(0, 4).Aggregate(Vector3.zero, (s, i) => s + v[p.Indices[i]]) / 4;
                Assert.True(Vector3.Dot(Vector3.Cross(v[t[1]] - v[t[0]], v[t[2]] - v[t[0]]), mid - c) > 0);
            }
        }

        [Fact]
        public void MirrorReflectsOverThePlaneFlipsTrianglesAndKeepsTheOriginalOrNot()
        {
            var c = Graph.NewCanvas();
            var mi = c.Add<NodeMirror>();
            Assert.Null(c.View(mi));
            var box = c.Add<NodePrimitiveBox>();
            box.Set("Center", "2;0;0");
            Graph.Connect(box, mi);
            // Mirroring over the plane at x 0.5 sends the box centred at x 2 to x -1 (2·0.5 − 2).
            // The corner at x 1.5 becomes -0.5 (2·0.5 − 1.5).
            mi.Set("Center", "0.5;0;0");
            mi.Set("Direction", "3;0;0");
            var m = Assert.IsType<MeshData>(c.View(mi));
            // The original and mirrored boxes together give 16 vertices and 12 faces. The mirrored
            // faces still point out from (-1,0,0), so their triangles were flipped.
            Assert.Equal(16, m.GetVertices().Length);
            Assert.Equal(12, m.GetPolygons().Length);
            Near(V(1.5f, 0.5f, -0.5f), m.GetPositions()[0]);
            Near(V(-0.5f, 0.5f, -0.5f), m.GetPositions()[8]);
            FacesOut(m, V(2, 0, 0), 0, 6);
            FacesOut(m, V(-1, 0, 0), 6, 12);

            mi.Inspect(("Keep Original", false));
            m = Assert.IsType<MeshData>(c.View(mi));
            Assert.Equal(8, m.GetVertices().Length);
            // Without the original only 8 vertices remain, all at x -1 ± 0.5, so |x + 1|·2 is 1.
            Assert.All(m.GetPositions(), p => Assert.Equal(1f, Mathf.Abs(p.x + 1) * 2, 4));
            FacesOut(m, V(-1, 0, 0), 0, 6);
        }

        [Fact]
        public void CopyToPointsPlacesACopyAtEachPointTurnedAndScaledByAttributesOnlyInTheGroup()
        {
            var c = Graph.NewCanvas();
            var ctp = c.Add<NodeCopyToPoints>();
            var obj = c.Add<NodePrimitivePoint>();
            obj.Set("Center", "1;0;0");
            Graph.Connect(obj, ctp);
            Assert.Null(c.View(ctp));

            var plane = c.Add<NodePrimitivePlane>();
            plane.Set("Size", "2;2");
            var group = c.Add<NodeGroupCompare>();
            Graph.Connect(plane, group);
            group.Set("Compare", "P.x > 0");
            var rot = Attribute(c, group, "rot", "Vector 3", ("y", "Idx * 90"));
            var scale = Attribute(c, rot, "scale", "Vector 3", ("x", "Idx + 1"), ("y", "1"), ("z", "1"));
            var points = c.Add<NodeExtractAllPoints>();
            Graph.Connect(scale, points);
            Graph.Connect(points, ctp, 0, 1);
            var r = c.View(ctp);
            Assert.IsType<PointData>(r);
            // Without attributes each copy is the point (1,0,0) offset to a plane corner; for
            // example, (-1,0,-1) gives (0,0,-1).
            Assert.Equal(new[] { V(0, 0, -1), V(0, 0, 1), V(2, 0, -1), V(2, 0, 1) }, r.GetPositions());

            // Trace for point 3 at (1,0,1): scale x 4 makes (4,0,0), a 270° turn about y gives
            // (0,0,4), and the offset gives (1,0,5).
            ctp.Inspect(("Rotation Attribute", "rot"), ("Scale Attribute", "scale"));
            var v = c.View(ctp).GetPositions();
            Near(V(0, 0, -1), v[0]);
            Near(V(-1, 0, -1), v[1]);
            Near(V(-2, 0, -1), v[2]);
            Near(V(1, 0, 5), v[3]);

            // Group 1 holds the points with x > 0, so only plane points 2 and 3 are copied.
            ctp.Inspect(("Group", "Group 1"));
            v = c.View(ctp).GetPositions();
            Assert.Equal(2, v.Length);
            Near(V(-2, 0, -1), v[0]);
            Near(V(1, 0, 5), v[1]);
        }

        [Fact]
        public void MergeJoinsInputsOfTheFirstTypeInTheOrderTheInspectorSets()
        {
            var c = Graph.NewCanvas();
            var mg = c.Add<NodeMerge>();
            Assert.Null(c.View(mg));
            var a = c.Add<NodePrimitiveBox>();
            var b = c.Add<NodePrimitiveBox>();
            b.Set("Center", "10;0;0");
            var ln = c.Add<NodePrimitiveLine>();
            Graph.Connect(a, mg);
            Graph.Connect(b, mg);
            Graph.Connect(ln, mg);
            // The line is not mesh data, so only the two boxes merge, giving 8 + 8 vertices. Faces
            // 6 onward have indices from 8 up, so the second box's indices were offset.
            var m = Assert.IsType<MeshData>(c.View(mg));
            Assert.Equal(16, m.GetVertices().Length);
            Assert.Equal(12, m.GetPolygons().Length);
            Assert.Equal(-0.5f, m.GetPositions()[0].x);
            Assert.Equal(9.5f, m.GetPositions()[8].x);
            Assert.All(m.GetPolygons()[6..], p => Assert.True(p.Indices[0] >= 8));

            // Pressing "^" reorders the inputs so the box at x 10 comes first.
            mg.Inspect(("^", null));
            m = Assert.IsType<MeshData>(c.View(mg));
            Assert.Equal(16, m.GetVertices().Length);
            Assert.Equal(9.5f, m.GetPositions()[0].x);
            Assert.Equal(-0.5f, m.GetPositions()[8].x);

            var pts = c.Add<NodeMerge>();
            var pt = c.Add<NodePrimitivePoint>();
            Graph.Connect(pt, pts);
            Graph.Connect(a, pts);
            Graph.Connect(ln, pts);
            // With a point as the first input the result is point data, and the box and line are
            // left out.
            Assert.Single(Assert.IsType<PointData>(c.View(pts)).GetVertices());
            var lines = c.Add<NodeMerge>();
            Graph.Connect(ln, lines);
            Graph.Connect(pt, lines);
            Assert.Equal(Out(ln).GetVertices().Length, Assert.IsType<LineData>(c.View(lines)).GetVertices().Length);
        }

        [Fact]
        public void NullPassesACopyOfItsInput()
        {
            var c = Graph.NewCanvas();
            var n = c.Add<NodeNull>();
            Assert.Null(c.View(n));
            var box = c.Add<NodePrimitiveBox>();
            Graph.Connect(box, n);
            var m = Assert.IsType<MeshData>(c.View(n));
            Assert.Equal(8, m.GetVertices().Length);
            Assert.Equal(6, m.GetPolygons().Length);
            // The result must not be the box's own result instance.
            Assert.NotSame(box.GetResult(), m);
        }

        [Fact]
        public void ConnectJoinsThePointsInOrderOpenOrClosed()
        {
            var c = Graph.NewCanvas();
            var cn = c.Add<NodeConnect>();
            Assert.Null(c.View(cn));
            var plane = c.Add<NodePrimitivePlane>();
            Graph.Connect(plane, cn);
            var l = Assert.IsType<LineData>(c.View(cn));
            Assert.Equal(4, l.GetVertices().Length);
            Assert.False(Assert.Single(l.Lines).Closed);
            // The plane's four points are joined in order into one open line.
            Assert.Equal(new[] { 0, 1, 2, 3 }, l.Lines[0].Indices);

            cn.Inspect(("Close", null));
            l = Assert.IsType<LineData>(c.View(cn));
            // Closing repeats the first index at the end.
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, Assert.Single(l.Lines).Indices);
        }

        [Fact]
        public void SortOrdersPointsByEachKeyAndReverses()
        {
            var c = Graph.NewCanvas();
            var s = c.Add<NodeSort>();
            Assert.Null(c.View(s));
            var ln = c.Add<NodePrimitiveLine>();
            ln.Set("Direction", "1;0;0");
            ln.Set("Height", "3");
            ln.Set("Segments", "3");
            var t = c.Add<NodeTransform>();
            Graph.Connect(ln, t);
            // The line has points at x 0 to 3. Translation adds Idx%2·2.5 to x, sets y to |x −
            // 1.2| and z to −x, so −z recovers each point's original index.
            t.Set("Translate", "Idx % 2 * 2.5;Abs(P.x - 1.2);-P.x");
            var f = Attribute(c, t, "f", "Float", ("Value", "Sin(Idx)"));
            var i = Attribute(c, f, "i", "Int", ("Value", "Idx * 3 % 4"));
            Graph.Connect(i, s);
            int[] Order() => Array.ConvertAll(Assert.IsType<PointData>(c.View(s)).GetPositions(), p => Mathf.RoundToInt(-p.z));

            // The default sort is by x. After translation x is 0, 3.5, 2 and 5.5, giving the order
            // 0, 2, 1, 3.
            Assert.Equal(new[] { 0, 2, 1, 3 }, Order());
            // Each step changes only the listed controls, so Reverse reverses the last key, the
            // int attribute order 0, 3, 2, 1. By Y sorts 1.2, 0.2, 0.8 and 1.8 into 1, 2, 0, 3.
            foreach (var (gui, order) in new[]
            {
                (new (string, object)[] { ("By Y", null) }, new[] { 1, 2, 0, 3 }),
                (new (string, object)[] { ("By Z", null) }, new[] { 3, 2, 1, 0 }),
                (new (string, object)[] { ("By Value", null), ("Value", "-P.y") }, new[] { 3, 0, 2, 1 }),
                (new (string, object)[] { ("By Float Attribute", null), ("Attribute", "f") }, new[] { 0, 3, 1, 2 }),
                (new (string, object)[] { ("By Int Attribute", null), ("Attribute", "i") }, new[] { 0, 3, 2, 1 }),
                (new (string, object)[] { ("Reverse", null) }, new[] { 1, 2, 3, 0 }),
            })
            {
                s.Inspect(gui);
                Assert.Equal(order, Order());
            }
        }
    }
}
