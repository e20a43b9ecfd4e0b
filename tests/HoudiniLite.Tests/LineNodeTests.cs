/*
 * Tests the line-processing nodes: reversing, subdividing and per-point forward vectors. Each is
 * null without input and is fed either a two-segment line with points at y 0, 0.5 and 1 or
 * explicit points.
 */
using System.Linq;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;

namespace HoudiniLite.Tests
{
    public class LineNodeTests
    {
        /// <summary>
        /// Two segments give three points along y from 0 to 1, which are wired into the node's
        /// first input.
        /// </summary>
        static NodePrimitiveLine Line(Procedural3DCanvas c, BaseNode to)
        {
            var line = c.Add<NodePrimitiveLine>();
            line.Set("Segments", "2");
            Graph.Connect(line, to);
            return line;
        }

        [Fact]
        public void ReverseLineReversesThePointOrder()
        {
            var c = Graph.NewCanvas();
            var rev = c.Add<NodeReverseLine>();
            Assert.Null(c.View(rev));
            var line = Line(c, rev);
            var l = (LineData)c.View(rev);
            Assert.Equal(new[] { 2, 1, 0 }, l.Lines.Single().Indices);
            Is(l.GetPositions(), V(0, 0, 0), V(0, .5f, 0), V(0, 1, 0));
            // Reversal changes only the output's index order; the upstream line's result keeps 0,
            // 1, 2.
            Assert.Equal(new[] { 0, 1, 2 }, ((LineData)line.GetResult()).Lines[0].Indices);
        }

        [Fact]
        public void SubdivideLineAddsTheExpressionsCountOfPointsPerSegment()
        {
            var c = Graph.NewCanvas();
            var sub = c.Add<NodeSubdivideLine>();
            Assert.Null(c.View(sub));
            Line(c, sub);
            // The count is evaluated per point: Idx*2 adds nothing after point 0 and two points
            // after point 1, appended as indices 3 and 4 at y 2/3 and 5/6.
            sub.Set("NumSubdiv", "Idx * 2");
            var l = (LineData)c.View(sub);
            Assert.Equal(new[] { 0, 1, 3, 4, 2 }, l.Lines.Single().Indices);
            Is(l.GetPositions(), V(0, 0, 0), V(0, .5f, 0), V(0, 1, 0), V(0, 2 / 3f, 0), V(0, 5 / 6f, 0));
        }

        [Fact]
        public void LineForwardStoresEachPointsDirectionToTheNext()
        {
            var c = Graph.NewCanvas();
            var fw = c.Add<NodeLineForward>();
            Assert.Null(c.View(fw));
            var data = c.Add<NodeDataLine>();
            data.SetPoints(new[] { V(0, 0, 0), V(2, 0, 0), V(2, 0, 1) });
            Graph.Connect(data, fw);
            int forw = "forw".GetHashCode();
            // Each vector is the raw difference to the next point, and the last point of an open
            // line repeats the previous direction.
            Is(c.View(fw).GetVertices().Select(v => v.GetVector(forw)).ToArray(), V(2, 0, 0), V(0, 0, 1), V(0, 0, 1));
            fw.Set("Normalize", "true");
            Is(c.View(fw).GetVertices().Select(v => v.GetVector(forw)).ToArray(), V(1, 0, 0), V(0, 0, 1), V(0, 0, 1));

            NodeEditor.curEditorState.selectedNode = data;
            Host.Queue("Close Line");
            // Close Line is queued once and the inspector drawn twice, and the empty queue shows
            // the press was used; the closed line's last point then faces back to the first, along
            // (0,0,0) - (2,0,1).
            for (int k = 0; k < 2; k++) Host.RunGUI(() => c.DrawNodeInspector(new Rect(0, 0, 300, 600)));
            Assert.Equal(0, Host.QueuedCount);
            Is(c.View(fw).GetVertices().Select(v => v.GetVector(forw)).ToArray(), V(1, 0, 0), V(0, 0, 1), V(-2, 0, -1).normalized);
        }
    }
}
