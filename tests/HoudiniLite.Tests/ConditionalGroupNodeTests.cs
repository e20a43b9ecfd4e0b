/*
 * Exercises the nodes that choose or filter geometry by a condition: a switch, point removal and
 * two grouping nodes. Each test builds a fresh canvas, wires primitives into the node, sets
 * parameters as expression text and reads the viewed result. The helpers read each vertex's
 * membership in "Group 1" and check that an unconnected node yields null both from the view and on
 * its output port.
 */
using System.Linq;
using NodeEditorFramework;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;

namespace HoudiniLite.Tests
{
    public class ConditionalGroupNodeTests
    {
        /// <summary>
        /// Membership of each vertex in the group keyed by the hash of "Group 1", in vertex order.
        /// </summary>
        static bool[] Group1(GeometryData g) => g.GetVertices().Select(v => v.GetGroup("Group 1".GetHashCode())).ToArray();

        static void AssertNullWithoutInput(Procedural3DCanvas canvas, BaseNode node)
        {
            // Clearing the first input's connections leaves the node with no geometry, so both the
            // canvas and the port must report null.
            node.inputPorts[0].ClearConnections();
            Assert.Null(canvas.View(node));
            Assert.Null(Out(node));
        }

        /// <summary>
        /// Height and Segments get the same value, so the segments+1 points lie one unit apart
        /// along y; for example, 4 gives y = 0, 1, 2, 3, 4.
        /// </summary>
        static NodePrimitiveLine Line(Procedural3DCanvas canvas, int segments)
        {
            var line = canvas.Add<NodePrimitiveLine>();
            line.Set("Height", segments.ToString());
            line.Set("Segments", segments.ToString());
            return line;
        }

        [Fact]
        public void SwitchFollowsTheInputItsBoolPicksAndComputesOnlyThatBranch()
        {
            var canvas = Graph.NewCanvas();
            var box = canvas.Add<NodePrimitiveBox>();
            var line = canvas.Add<NodePrimitiveLine>();
            var sw = canvas.Add<NodeSwitch>();
            Graph.Connect(box, sw, 0, 0);
            Graph.Connect(line, sw, 0, 1);

            // Clearing and then traversing only up to the switch shows it is lazy: with Switch
            // false the second input (the line) is taken, and the box on the unchosen input is
            // never computed.
            canvas.ClearAllCalculations();
            canvas.TraverseToNode(sw);
            Assert.Equal(2, Assert.IsType<LineData>(Out(sw)).GetVertices().Length);
            Assert.False(box.calculated);
            Assert.Null(box.GetResult());

            sw.Set("Switch", "true");
            canvas.ClearAllCalculations();
            canvas.TraverseToNode(sw);
            Assert.Equal(8, Assert.IsType<MeshData>(sw.GetResult()).GetVertices().Length);
            Assert.False(line.calculated);

            AssertNullWithoutInput(canvas, sw);
        }

        [Fact]
        public void RemovePointSplitsLinesDropsPolygonsThatLoseAPointAndThinsPoints()
        {
            var canvas = Graph.NewCanvas();
            var rp = canvas.Add<NodeRemovePoint>();
            Graph.Connect(Line(canvas, 4), rp);
            rp.Set("Predicate", "Idx = 2");
            var lines = Assert.IsType<LineData>(canvas.View(rp));
            Assert.Equal(new[] { 0f, 1, 3, 4 }, lines.GetPositions().Select(p => p.y));
            Assert.Equal(new[] { new[] { 0, 1 }, new[] { 2, 3 } }, lines.Lines.Select(l => l.Indices));

            var circle = canvas.Add<NodePrimitiveCircle>();
            circle.Set("Segments", "4");
            Graph.Connect(circle, rp);
            // Removing point 2 of a closed four-segment circle opens the loop; the remaining
            // points, renumbered, are joined starting after the gap, which gives 2, 0, 1.
            Assert.Equal(new[] { 2, 0, 1 }, Assert.Single(((LineData)canvas.View(rp)).Lines).Indices);

            var plane = canvas.Add<NodePrimitivePlane>();
            plane.Set("Segmentsx", "2");
            Graph.Connect(plane, rp);
            // P.x < 0 removes the left column of the two-segment plane; every polygon that loses a
            // point is dropped, so one quad survives over the four points with x 0 and 0.5.
            rp.Set("Predicate", "P.x < 0");
            var mesh = Assert.IsType<MeshData>(canvas.View(rp));
            Assert.Equal(new[] { 0f, 0, 0.5f, 0.5f }, mesh.GetPositions().Select(p => p.x));
            Assert.Single(mesh.GetPolygons());
            Assert.Equal(new[] { 0, 1, 3, 2 }, mesh.Indices);

            var point = canvas.Add<NodePrimitivePoint>();
            point.Set("Centerx", "-1");
            Graph.Connect(point, rp);
            // A single point at x = -1 matches the same predicate, so the point data keeps no
            // vertices.
            Assert.Empty(Assert.IsType<PointData>(canvas.View(rp)).GetVertices());

            AssertNullWithoutInput(canvas, rp);
        }

        [Fact]
        public void GroupCompareGroupsTheVerticesWhereItsExpressionIsTrue()
        {
            var canvas = Graph.NewCanvas();
            var gc = canvas.Add<NodeGroupCompare>();
            Graph.Connect(Line(canvas, 3), gc);
            // On a three-segment line with y 0 to 3, only the points at 2 and 3 exceed 1.5.
            gc.Set("Compare", "P.y > 1.5");
            Assert.Equal(new[] { false, false, true, true }, Group1(canvas.View(gc)));

            AssertNullWithoutInput(canvas, gc);
        }

        [Fact]
        public void GroupRangeGroupsFromStartToEndOrTheRestWhenInverted()
        {
            var canvas = Graph.NewCanvas();
            var gr = canvas.Add<NodeGroupRange>();
            Graph.Connect(Line(canvas, 4), gr);
            gr.Set("Start", "1");
            gr.Set("End", "1");
            // On five points, Start 1 and End 1 mark indices 1 to 3, leaving one point unmarked at
            // each end.
            Assert.Equal(new[] { false, true, true, true, false }, Group1(canvas.View(gr)));

            // Toggling Invert Selection through the node's inspector marks the complement of the
            // same range.
            Host.Queue("Invert Selection", true);
            Host.RunGUI(gr.RootDrawNodeInspector);
            Assert.Equal(new[] { true, false, false, false, true }, Group1(canvas.View(gr)));

            AssertNullWithoutInput(canvas, gr);
        }
    }
}
