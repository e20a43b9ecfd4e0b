/*
 * Builds small node graphs on a fresh canvas and checks the geometry that each polygon-level node
 * produces when viewed. Parameters are set by name or through simulated presses in the node's
 * inspector. Each test first views the node with nothing connected and expects null. It then
 * connects primitive or data-line sources and compares positions, polygon counts and index orders
 * against hand-worked values. The static helpers turn polygon index lists into positions,
 * first-triangle normals and areas. Each test reuses one canvas, so later checks depend on
 * parameters set earlier in the same method.
 */
using System.Linq;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;

namespace HoudiniLite.Tests
{
    public class PolygonNodeTests
    {
        /// <summary>
        /// Looks up each index in the vertex array, so the result keeps the order and any repeats
        /// of idx.
        /// </summary>
        static Vector3[] At(GeometryData g, int[] idx) => idx.Select(i => g.GetVertices()[i].Position).ToArray();

        /// <summary>
        /// Gives the positions of one polygon's corners in winding order, copying its index list
        /// into an array for the other overload.
        /// </summary>
        static Vector3[] At(MeshData m, int poly)
        {
            var s = m.GetPolygons()[poly].Indices;
            return At(m, Enumerable.Range(0, s.Count).Select(i => s[i]).ToArray());
        }

        /// <summary>
        /// Gives the normal of the triangle through the polygon's first three corners. Its
        /// direction follows the winding, which is how the tests tell a flipped face from an
        /// unflipped one.
        /// </summary>
        static Vector3 Cross(MeshData m, int poly)
        {
            var p = At(m, poly);
            return Vector3.Cross(p[1] - p[0], p[2] - p[0]);
        }

        /// <summary>
        /// Sums half the first-triangle cross product of every polygon. This is the true surface
        /// area only when every polygon is a triangle, as in the triangulation test.
        /// </summary>
        static float Area(MeshData m) => Enumerable.Range(0, m.GetPolygons().Length).Sum(i => Cross(m, i).magnitude / 2);

        /// <summary>The user's press (or typed value) in the node's inspector.</summary>
        static void Ui(Procedural3DCanvas c, BaseNode n, string label, object value = null)
        {
            // The inspector draws for the selected node, so the node must be selected before the
            // queued press can reach its controls.
            NodeEditor.curEditorState.selectedNode = n;
            Host.Queue(label, value);
            c.Inspect();
            c.Inspect();
            // The queue must be empty after both passes, so a label that matches no control fails
            // here instead of silently changing nothing.
            Assert.Equal(0, Host.QueuedCount);
        }

        [Fact]
        public void ExtrudeMakesLinesFromPointsQuadsFromLinesAndMovesOrCapsFaces()
        {
            var c = Graph.NewCanvas();
            var ex = c.Add<NodeExtrude>();
            Assert.Null(c.View(ex));
            // Distance 2 in 2 divisions steps 1 unit at a time: the point at (1,0,0) below becomes
            // a line through y = 0, 1 and 2.
            ex.Set("Distance", "2");
            ex.Set("Divisions", "2");

            var pt = c.Add<NodePrimitivePoint>();
            pt.Set("Centerx", "1");
            Graph.Connect(pt, ex);
            // A point input turns into a single line, not a mesh.
            var l = Assert.IsType<LineData>(c.View(ex));
            Is(At(l, Assert.Single(l.Lines).Indices), V(1, 0, 0), V(1, 1, 0), V(1, 2, 0));

            var line = c.Add<NodePrimitiveLine>();
            line.Set("Directionx", "1");
            line.Set("Directiony", "0");
            Graph.Connect(line, ex);
            // Two line points at three levels give 6 vertices, and 2 divisions give 2 quads.
            var m = Assert.IsType<MeshData>(c.View(ex));
            Assert.Equal(6, m.GetVertices().Length);
            Assert.Equal(2, m.GetPolygons().Length);
            Is(At(m, 0), V(0, 0, 0), V(0, 1, 0), V(1, 1, 0), V(1, 0, 0));
            // Flipping reverses the first quad's winding, so the same four corners now start from
            // (0,1,0).
            Ui(c, ex, "Flip polygons");
            Is(At((MeshData)c.View(ex), 0), V(0, 1, 0), V(0, 0, 0), V(1, 0, 0), V(1, 1, 0));

            var plane = c.Add<NodePrimitivePlane>();
            plane.Set("Segmentsx", "2");
            Graph.Connect(plane, ex);
            m = (MeshData)c.View(ex);
            // Only two polygons come out for the two-segment plane: its faces are moved up to y =
            // 2 without side walls.
            Assert.Equal(8, m.GetVertices().Length);
            Assert.Equal(2, m.GetPolygons().Length);
            Is(At(m, 1), V(0, 2, -.5f), V(0, 2, .5f), V(.5f, 2, .5f), V(.5f, 2, -.5f));

            // The plane goes back to one segment, so the counts below are for a single quad.
            plane.Set("Segmentsx", "1");
            Ui(c, ex, "Extrude individual");
            Ui(c, ex, "Keep back polygon");
            m = (MeshData)c.View(ex);
            // Four corners at 3 levels give 12 vertices. Four sides times 2 divisions, plus the
            // kept back face and the moved front face, give 10 polygons.
            Assert.Equal(12, m.GetVertices().Length);
            Assert.Equal(10, m.GetPolygons().Length);
            // The kept back face runs opposite to the plane's own corner order.
            Is(At(m, 0), V(.5f, 0, -.5f), V(.5f, 0, .5f), V(-.5f, 0, .5f), V(-.5f, 0, -.5f));
            Is(At(m, 1), V(-.5f, 2, -.5f), V(-.5f, 2, .5f), V(.5f, 2, .5f), V(.5f, 2, -.5f));
            Is(At(m, 2), V(-.5f, 0, -.5f), V(-.5f, 0, .5f), V(-.5f, 1, .5f), V(-.5f, 1, -.5f));
            Is(At(m, 9), V(.5f, 1, -.5f), V(-.5f, 1, -.5f), V(-.5f, 2, -.5f), V(.5f, 2, -.5f));
            // The plane's own result keeps its original winding, so extruding leaves its input as
            // it was.
            Is(At((MeshData)plane.GetResult(), 0), V(-.5f, 0, -.5f), V(-.5f, 0, .5f), V(.5f, 0, .5f), V(.5f, 0, -.5f));
            Ui(c, ex, "Keep back polygon");
            m = (MeshData)c.View(ex);
            // Dropping the back face leaves 9 polygons, and the moved face becomes the first one.
            Assert.Equal(9, m.GetPolygons().Length);
            Is(At(m, 0), V(-.5f, 2, -.5f), V(-.5f, 2, .5f), V(.5f, 2, .5f), V(.5f, 2, -.5f));

            // Without normals the faces move along the direction, extruded individually or not
            Ui(c, ex, "Use Normal");
            // With normals off, Direction (1,0,0) and distance 2 shift the unit plane along x:
            // -0.5 + 2 = 1.5 and 0.5 + 2 = 2.5, still at y = 0.
            ex.Set("Direction", "1;0;0");
            var moved = new[] { V(1.5f, 0, -.5f), V(1.5f, 0, .5f), V(2.5f, 0, .5f), V(2.5f, 0, -.5f) };
            Is(At((MeshData)c.View(ex), 0), moved);
            // Turning individual extrusion back off gives the same first face.
            Ui(c, ex, "Extrude individual");
            Is(At((MeshData)c.View(ex), 0), moved);
        }

        [Fact]
        public void FuseJoinsPointsWithinTheSnapDistanceAndReindexes()
        {
            var c = Graph.NewCanvas();
            var fuse = c.Add<NodeFuse>();
            Assert.Null(c.View(fuse));

            var plane = c.Add<NodePrimitivePlane>();
            plane.Set("Segmentsx", "2");
            var ex = c.Add<NodeExtrude>();
            Graph.Connect(plane, ex);
            Graph.Connect(ex, fuse);
            // The Extrude defaults lift the plane's two faces to y = 0.1. Fast fuse brings them
            // down to 6 points, and the second face reuses indices 3 and 2 for the x = 0 edge it
            // shares with the first.
            fuse.Set("Fast Fuse", "true");
            var m = (MeshData)c.View(fuse);
            Assert.Equal(6, m.GetVertices().Length);
            Assert.Equal(new[] { 3, 2, 4, 5 }, Enumerable.Range(0, 4).Select(i => m.GetPolygons()[1].Indices[i]));
            Is(At(m, 1), V(0, .1f, -.5f), V(0, .1f, .5f), V(.5f, .1f, .5f), V(.5f, .1f, -.5f));

            var data = c.Add<NodeDataLine>();
            // Points 1 and 2 lie 0.0009 apart in z. The slower fuse joins them, but the fast fuse
            // keeps them apart.
            data.SetPoints(new[] { V(0, 0, 0), V(1, 0, .0004f), V(1, 0, .0013f), V(2, 0, 0) });
            Graph.Connect(data, fuse);
            var l = (LineData)c.View(fuse);
            Assert.Equal(new[] { 0, 1, 2, 3 }, l.Lines[0].Indices);
            fuse.Set("Fast Fuse", "false");
            l = (LineData)c.View(fuse);
            // Fused points take their mean position, z = (0.0004 + 0.0013) / 2 = 0.00085. Both
            // line entries that pointed at them now hold index 1, and the last point moves from
            // index 3 to 2.
            Assert.Equal(new[] { 0, 1, 1, 2 }, l.Lines[0].Indices);
            Is(l.GetPositions(), V(0, 0, 0), V(1, 0, .00085f), V(2, 0, 0));
        }

        [Fact]
        public void WireMakesATubeOfDivisionsTimesSegmentsQuads()
        {
            var c = Graph.NewCanvas();
            var wire = c.Add<NodeWire>();
            Assert.Null(c.View(wire));
            var data = c.Add<NodeDataLine>();
            data.SetPoints(new[] { V(0, 0, 0), V(0, 0, 1), V(1, 0, 1) });
            Graph.Connect(data, wire);
            // Four points go around each ring, and with radius 1 the ring points come out 0.5 from
            // the line.
            wire.Set("Divisions", "4");
            wire.Set("Radius", "1");

            var m = (MeshData)c.View(wire);
            // Unconnected, each of the 2 segments gets its own 4-point ring at both ends: 2 × 2 ×
            // 4 = 16 vertices and 2 × 4 = 8 quads.
            Assert.Equal(16, m.GetVertices().Length);
            Assert.Equal(8, m.GetPolygons().Length);
            Is(At(m, 0), V(.5f, 0, 0), V(0, .5f, 0), V(0, .5f, 1), V(.5f, 0, 1));
            // Vertices 4 to 7 are the first segment's end ring at (0,0,1). Vertices 8 to 11 are
            // the second segment's start ring there, lying in the x = 0 plane around the
            // x-directed segment.
            Is(m.GetPositions().Skip(4).Take(8).ToArray(), V(.5f, 0, 1), V(0, .5f, 1), V(-.5f, 0, 1), V(0, -.5f, 1),
                V(0, 0, .5f), V(0, .5f, 1), V(0, 0, 1.5f), V(0, -.5f, 1));

            // Continuous wiring shares one ring per line point: 3 × 4 = 12 vertices, still 8
            // quads.
            Ui(c, wire, "Connect continuous");
            m = (MeshData)c.View(wire);
            Assert.Equal(12, m.GetVertices().Length);
            Assert.Equal(8, m.GetPolygons().Length);
            // The ring at the corner (0,0,1) is tilted between both segment directions, so its x
            // and z offsets mix, as in (0.5,0,0.5) and (-0.5,0,1.5).
            Is(m.GetPositions().Skip(4).ToArray(), V(.5f, 0, .5f), V(0, .5f, 1), V(-.5f, 0, 1.5f), V(0, -.5f, 1),
                V(1, 0, .5f), V(1, .5f, 1), V(1, 0, 1.5f), V(1, -.5f, 1));
            // The fifth quad joins the tilted corner ring to the end ring at x = 1.
            Is(At(m, 4), V(.5f, 0, .5f), V(0, .5f, 1), V(1, .5f, 1), V(1, 0, .5f));
        }

        [Fact]
        public void SweepPlacesTheCrossSectionAlongTheLine()
        {
            var c = Graph.NewCanvas();
            var sweep = c.Add<NodeSweep>();
            var line = c.Add<NodePrimitiveLine>();
            line.Set("Directiony", "0");
            line.Set("Directionz", "1");
            line.Set("Height", "2");
            Graph.Connect(line, sweep);
            // The path alone is not enough: without a cross-section on input 1 the sweep views as
            // null.
            Assert.Null(c.View(sweep));
            var section = c.Add<NodePrimitiveLine>();
            section.Set("Directiony", "0");
            section.Set("Directionz", "1");
            Graph.Connect(section, sweep, 0, 1);

            var m = (MeshData)c.View(sweep);
            Assert.Equal(4, m.GetVertices().Length);
            Assert.Single(m.GetPolygons());
            // With default options the unit section lies across x and is carried 2 units along the
            // z path, giving one quad.
            Is(At(m, 0), V(0, 0, 0), V(1, 0, 0), V(1, 0, 2), V(0, 0, 2));
            // With z-axis the section stays along z, so its edge from z = 0 to 1 is swept to z = 2
            // to 3.
            Ui(c, sweep, "z-axis");
            Is(At((MeshData)c.View(sweep), 0), V(0, 0, 0), V(0, 0, 1), V(0, 0, 3), V(0, 0, 2));
            Ui(c, sweep, "y-axis");
            Is(At((MeshData)c.View(sweep), 0), V(0, 0, 0), V(0, 1, 0), V(0, 1, 2), V(0, 0, 2));
            // Rotating by 90 degrees turns the y-axis section to point along -x.
            sweep.Set("Rotation", "90");
            Is(At((MeshData)c.View(sweep), 0), V(0, 0, 0), V(-1, 0, 0), V(-1, 0, 2), V(0, 0, 2));
            // Reversing swaps the section's two points, so the quad starts at (-1,0,0).
            Ui(c, sweep, "Reverse Section");
            Is(At((MeshData)c.View(sweep), 0), V(-1, 0, 0), V(0, 0, 0), V(0, 0, 2), V(-1, 0, 2));
            // A two-point section along a two-point path still makes exactly one quad when
            // continuous.
            Ui(c, sweep, "Continuous");
            m = (MeshData)c.View(sweep);
            Assert.Single(m.GetPolygons());
            Is(At(m, 0), V(-1, 0, 0), V(0, 0, 0), V(0, 0, 2), V(-1, 0, 2));
        }

        [Fact]
        public void TriangulatePolygonFillsAClosedLineAndCutsOutHoles()
        {
            var c = Graph.NewCanvas();
            var tri = c.Add<NodeTriangulatePolygon>();
            var hole = c.Add<NodePrimitiveCircle>();
            hole.Set("Segments", "4");
            hole.Set("Radiusx", ".5");
            hole.Set("Radiusy", ".5");
            Graph.Connect(hole, tri, 0, 1);
            // The hole alone, on input 1, gives null.
            Assert.Null(c.View(tri));
            var square = c.Add<NodePrimitiveCircle>();
            square.Set("Segments", "4");
            // Four segments of the default circle make a diamond with |x| + |z| = 1 and area 2 × 2
            // / 2 = 2. The 0.5-radius hole has area 0.5, which leaves 1.5.
            Graph.Connect(square, tri);

            var m = (MeshData)c.View(tri);
            // Eight triangles span the 4 outer and 4 hole corners.
            Assert.Equal(8, m.GetPolygons().Length);
            Assert.Equal(1.5f, Area(m), 5);
            Assert.Equal(8, m.GetVertices().Length);
            Assert.All(m.GetPositions(), p => Assert.InRange(Mathf.Abs(p.x) + Mathf.Abs(p.z), .5f - 1e-5f, 1 + 1e-5f));
            Assert.All(m.GetPositions(), p => Assert.Equal(0, p.y, 5));
            // The filled face points up before any flag is set.
            Assert.True(Cross(m, 0).normalized == Vector3.up);
            // Reversing leaves the area unchanged, while Flip turns the first normal down.
            tri.Set("Reverse", "true");
            Assert.Equal(1.5f, Area((MeshData)c.View(tri)), 5);
            tri.Set("Flip", "true");
            Assert.True(Cross((MeshData)c.View(tri), 0).normalized == Vector3.down);

            // Disconnecting the hole leaves the plain diamond: 2 triangles over 4 corners with
            // area 2.
            hole.outputPorts[0].ClearConnections();
            m = (MeshData)c.View(tri);
            Assert.Equal(2, m.GetPolygons().Length);
            Assert.Equal(2f, Area(m), 5);
            Assert.Equal(4, m.GetVertices().Length);
        }

        [Fact]
        public void LoftJoinsLinesOfEqualPointCount()
        {
            var c = Graph.NewCanvas();
            var loft = c.Add<NodeLoft>();
            Assert.Null(c.View(loft));
            var merge = c.Add<NodeMerge>();
            var lines = new NodePrimitiveLine[3];
            for (int i = 0; i < 3; i++)
            {
                // These are lines at x = 0, 1 and 2, each running from y = 0 to 1 by default. They
                // are merged and turned into line data for the loft.
                lines[i] = c.Add<NodePrimitiveLine>();
                lines[i].Set("Centerx", i.ToString());
                Graph.Connect(lines[i], merge);
            }
            var toLine = c.Add<NodeConvertToLine>();
            Graph.Connect(merge, toLine);
            Graph.Connect(toLine, loft);

            var m = (MeshData)c.View(loft);
            // Three lines of 2 points give 6 vertices and 2 quads between neighbouring lines.
            Assert.Equal(6, m.GetVertices().Length);
            Assert.Equal(2, m.GetPolygons().Length);
            Is(At(m, 0), V(0, 0, 0), V(0, 1, 0), V(1, 1, 0), V(1, 0, 0));
            loft.Set("Closed", "true");
            m = (MeshData)c.View(loft);
            // Closing adds a third quad from the last line back to the first.
            Assert.Equal(3, m.GetPolygons().Length);
            Is(At(m, 2), V(2, 0, 0), V(2, 1, 0), V(0, 1, 0), V(0, 0, 0));
            loft.Set("FlipNormals", "true");
            Is(At((MeshData)c.View(loft), 0), V(1, 0, 0), V(1, 1, 0), V(0, 1, 0), V(0, 0, 0));
            // Three points on the last line no longer match the others, so only the quad between
            // the first two lines is left.
            lines[2].Set("Segments", "2");
            Assert.Single(((MeshData)c.View(loft)).GetPolygons());
        }

        [Fact]
        public void FlipPolygonsReversesWindingAndCanKeepTheOriginal()
        {
            var c = Graph.NewCanvas();
            var flip = c.Add<NodeFlipPolygons>();
            Assert.Null(c.View(flip));
            Graph.Connect(c.Add<NodePrimitivePlane>(), flip);
            var m = (MeshData)c.View(flip);
            Assert.Single(m.GetPolygons());
            // A flipped default plane lists its corners from (0.5,0,-0.5), the reverse of the
            // plane's own order.
            Is(At(m, 0), V(.5f, 0, -.5f), V(.5f, 0, .5f), V(-.5f, 0, .5f), V(-.5f, 0, -.5f));
            Ui(c, flip, "Keep original");
            m = (MeshData)c.View(flip);
            // Keeping the original doubles the 4 corners to 8. The original face comes first, and
            // the flipped copy second on the new indices 4 to 7.
            Assert.Equal(8, m.GetVertices().Length);
            Is(At(m, 0), V(-.5f, 0, -.5f), V(-.5f, 0, .5f), V(.5f, 0, .5f), V(.5f, 0, -.5f));
            Is(At(m, 1), V(.5f, 0, -.5f), V(.5f, 0, .5f), V(-.5f, 0, .5f), V(-.5f, 0, -.5f));
            Assert.Equal(new[] { 6, 7, 5, 4 }, Enumerable.Range(0, 4).Select(i => m.GetPolygons()[1].Indices[i]));

            // A quad strip (an even count) turns each of its triangles over too
            var p = new[] { V(0, 0, 0), V(0, 0, 1), V(1, 0, 0), V(1, 0, 1) };
            var strip = new MeshData(p.Select(v => new Vertex(v)).ToArray(), new[] { new Polygon(PolygonType.QuadStrip, 0, 4) }, new[] { 0, 1, 2, 3 });
            strip.FlipTriangles();
            var t = strip.GetPolygons()[0].GetTriangles();
            // Four strip points make 2 triangles and 6 indices, and each triangle must then face
            // down, with a negative y normal.
            Assert.Equal(6, t.Length);
            for (int i = 0; i < t.Length; i += 3)
                Assert.True(Vector3.Cross(p[t[i + 1]] - p[t[i]], p[t[i + 2]] - p[t[i]]).y < 0);
        }

        [Fact]
        public void ScatterPutsSeededPointsOnPointsLinesAndSurfaces()
        {
            var c = Graph.NewCanvas();
            var scatter = c.Add<NodeScatter>();
            Assert.Null(c.View(scatter));
            scatter.Set("NumPoints", "5");
            var pt = c.Add<NodePrimitivePoint>();
            pt.Set("Centerx", "1");
            pt.Set("Centery", "2");
            pt.Set("Centerz", "3");
            Graph.Connect(pt, scatter);
            var s = c.View(scatter);
            Assert.IsType<PointData>(s);
            // On a single point, every one of the 5 points lands on it.
            Is(s.GetPositions(), Enumerable.Repeat(V(1, 2, 3), 5).ToArray());

            Graph.Connect(c.Add<NodePrimitiveLine>(), scatter);
            // The default line runs up the y axis from 0 to 1, so every point stays on that
            // segment.
            Assert.All(c.View(scatter).GetPositions(), p => Assert.True(p.x == 0 && p.z == 0 && p.y >= 0 && p.y <= 1));

            Graph.Connect(c.Add<NodePrimitivePlane>(), scatter);
            var a = c.View(scatter).GetPositions();
            Assert.Equal(5, a.Length);
            // The points now lie within the default unit plane at y = 0.
            Assert.All(a, p => Assert.True(p.y == 0 && Mathf.Abs(p.x) <= .5f && Mathf.Abs(p.z) <= .5f));
            // Viewing again with the same seed repeats the positions, and seed 7 gives different
            // ones.
            Is(c.View(scatter).GetPositions(), a);
            Ui(c, scatter, "Seed", 7);
            Assert.False(a.SequenceEqual(c.View(scatter).GetPositions()));

            // Nothing left to scatter on gives no points
            var rp = c.Add<NodeRemovePoint>();
            // A predicate of true removes every point, so point, line and plane inputs all reach
            // the scatter empty.
            rp.Set("Predicate", "true");
            Graph.Connect(rp, scatter);
            foreach (var from in new BaseNode[] { pt, c.Add<NodePrimitiveLine>(), c.Add<NodePrimitivePlane>() })
            {
                Graph.Connect(from, rp);
                Assert.Empty(c.View(scatter).GetPositions());
            }
        }

        [Fact]
        public void ExtractAllPointsGivesEveryPointOrEachPositionOnce()
        {
            var c = Graph.NewCanvas();
            var ex = c.Add<NodeExtractAllPoints>();
            Assert.Null(c.View(ex));
            var data = c.Add<NodeDataLine>();
            data.SetPoints(new[] { V(0, 0, 0), V(1, 0, 0), V(0, 0, 0) });
            Graph.Connect(data, ex);
            var p = Assert.IsType<PointData>(c.View(ex));
            // Every point is returned in order, duplicates included.
            Is(p.GetPositions(), V(0, 0, 0), V(1, 0, 0), V(0, 0, 0));
            // Unique Points drops the repeated origin and keeps the first-seen order.
            Ui(c, ex, "Unique Points");
            Is(c.View(ex).GetPositions(), V(0, 0, 0), V(1, 0, 0));
        }
    }
}
