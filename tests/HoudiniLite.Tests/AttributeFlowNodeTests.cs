/*
 * Tests attribute and flow nodes by building small graphs on a canvas, viewing one node and
 * reading per-vertex attributes, positions or port types from its result. Most tests feed the node
 * from a primitive line whose height equals its segment count, so vertex i sits at y = i. Values a
 * user would type are passed to View as label and value pairs, and a type option such as Int is
 * chosen by a pair with a null value. One test captures standard error to check what the node
 * logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NodeEditorFramework;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;

namespace HoudiniLite.Tests
{
    public class AttributeFlowNodeTests
    {
        /// <summary>
        /// Attributes are looked up by the hash of their name, and string hashes are stable only
        /// within one process, so the key is computed at run time and not stored.
        /// </summary>
        static readonly int s_Hash = "attribute".GetHashCode();

        /// <summary>
        /// Reads one attribute from every vertex of the geometry, in vertex order, with the given
        /// typed getter.
        /// </summary>
        static T[] Att<T>(GeometryData g, Func<Vertex, int, T> get) => g.GetVertices().Select(v => get(v, s_Hash)).ToArray();

        /// <summary>
        /// With segments 2 and height 2 the line has vertices at y = 0, 1 and 2, so each index
        /// equals its y value.
        /// </summary>
        static (Procedural3DCanvas, T) OnLine<T>(int segments) where T : BaseNode
        {
            var canvas = Graph.NewCanvas();
            var node = canvas.Add<T>();
            // Before any input is connected, the node must show nothing and output nothing.
            Assert.Null(canvas.View(node));
            Assert.Null(Out(node));
            var line = canvas.Add<NodePrimitiveLine>();
            line.Set("Height", segments.ToString());
            line.Set("Segments", segments.ToString());
            Graph.Connect(line, node);
            return (canvas, node);
        }

        [Fact]
        public void AttributeCreateSetsItsValuePerVertexForIntFloatAndVector3AndLogsForOtherTypes()
        {
            var (canvas, node) = OnLine<NodeAttributeCreate>(2);

            // With y = 0, 1, 2, the expression P.y * 2 gives 0, 2 and 4.
            var g = canvas.View(node, ("Value", "P.y * 2"));
            Assert.Equal(new[] { 0f, 2, 4 }, Att(g, (v, h) => v.GetFloat(h)));

            // The press switches the attribute's type first, so the next expression is read as an
            // int: Idx + 1 over indices 0 to 2 gives 1, 2 and 3.
            canvas.View(node, ("Int", null));
            g = canvas.View(node, ("Value", "Idx + 1"));
            Assert.Equal(new[] { 1, 2, 3 }, Att(g, (v, h) => v.GetInt(h)));

            canvas.View(node, ("Vector 3", null));
            // Only x and z are set, so y stays 0: x takes the index and z takes y + 1.
            g = canvas.View(node, ("x", "Idx"), ("z", "P.y + 1"));
            Assert.Equal(new[] { new Vector3(0, 0, 1), new Vector3(1, 0, 2), new Vector3(2, 0, 3) }, Att(g, (v, h) => v.GetVector(h)));

            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                g = canvas.View(node, ("Bool", null));
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.Contains("Setting attribute is not implemented for type BoolParameter", log.ToString());
            // After the Bool choice, the vector attribute reads as zero on all three vertices.
            Assert.Equal(new Vector3[3], Att(g, (v, h) => v.GetVector(h)));
        }

        [Fact]
        public void AttributeRandomGivesRepeatableValuesBetweenMinAndMaxForIntFloatAndVector3()
        {
            // Nine segments give ten vertices, so ten random draws.
            var (canvas, node) = OnLine<NodeAttributeRandom>(9);

            var f = Att(canvas.View(node, ("Min", 2f), ("Max", 4f)), (v, h) => v.GetFloat(h));
            Assert.All(f, x => Assert.InRange(x, 2f, 4f));
            // More than five distinct values out of ten rules out a constant or a near-constant
            // result.
            Assert.True(f.Distinct().Count() > 5);
            // Loaded back, as Unity enables a saved node: still the float type
            typeof(BaseNode).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(node, null);
            Assert.Equal(f, Att(canvas.View(node), (v, h) => v.GetFloat(h)));
            // Changing the seed must change the sequence of values.
            node.Set("Seed", "1");
            Assert.NotEqual(f, Att(canvas.View(node), (v, h) => v.GetFloat(h)));

            canvas.View(node, ("int", null));
            // Over ten draws with Min 5 and Max 7, only 5 and 6 may appear, and both must, so the
            // int upper bound is excluded.
            var n = Att(canvas.View(node, ("Min", 5), ("Max", 7)), (v, h) => v.GetInt(h));
            Assert.Equal(new[] { 5, 6 }, n.Distinct().OrderBy(x => x));

            canvas.View(node, ("vector 3", null));
            // Min and Max each have x, y and z fields; the first three values go to Min and the
            // next three to Max, so each component lies between 0 and its Max, as the checks below
            // require.
            var g = canvas.View(node, ("x", "(0)"), ("y", "(0)"), ("z", "(0)"), ("x", "(1)"), ("y", "(2)"), ("z", "(3)"));
            Assert.All(Att(g, (v, h) => v.GetVector(h)), p =>
            {
                Assert.InRange(p.x, 0, 1);
                Assert.InRange(p.y, 0, 2);
                Assert.InRange(p.z, 0, 3);
            });
            // All ten vectors must differ from each other.
            Assert.Equal(10, Att(g, (v, h) => v.GetVector(h)).Distinct().Count());
        }

        [Fact]
        public void RerouteTakesItsInputsTypeAndKeepsItsConnectionsWhenRetyped()
        {
            var canvas = Graph.NewCanvas();
            var reroute = canvas.Add<NodeReroute>();
            var after = canvas.Add<NodeTestFlee>();
            Graph.Connect(canvas.Add<NodePrimitiveBox>(), reroute);
            canvas.TraverseAll();
            // After traversal, the reroute's single output takes the connected box's MeshData
            // type.
            Assert.Equal(typeof(MeshData), Assert.Single(reroute.outputPorts).valueType);

            Graph.Connect(reroute, after);
            // The box's eight corners pass through the reroute to the next node.
            Assert.Equal(8, Assert.IsType<MeshData>(canvas.View(after)).GetVertices().Length);

            // The reroute's input takes a single connection, so the line replaces the box; the
            // output becomes LineData and the line's two vertices reach the next node.
            Graph.Connect(canvas.Add<NodePrimitiveLine>(), reroute);
            Assert.Equal(2, Assert.IsType<LineData>(canvas.View(after)).GetVertices().Length);
            Assert.Equal(typeof(LineData), Assert.Single(reroute.outputPorts).valueType);

            // With the input cleared, nothing reaches the node after the reroute.
            reroute.inputPorts[0].ClearConnections();
            Assert.Null(canvas.View(after));
        }

        [Fact]
        public void TestFleePassesGeometryThroughAndOtherExpressionsReadItsFieldsByValF()
        {
            var canvas = Graph.NewCanvas();
            var flee = canvas.Add<NodeTestFlee>();
            Assert.Null(canvas.View(flee));
            Assert.Null(Out(flee));

            var point = canvas.Add<NodePrimitivePoint>();
            point.Set("Centerx", "3");
            Graph.Connect(point, flee);
            var line = canvas.Add<NodePrimitiveLine>();
            line.Set("Height", "ValF(\"../Test Flee/Param1\") + ValF(\"../Test Flee/Param2\")");
            var g = canvas.View(flee);
            // Test Flee must output a copy, not the point node's own result object.
            Assert.NotSame(point.GetResult(), g);
            Assert.Equal(new[] { new Vector3(3, 0, 0) }, Assert.IsType<PointData>(g).GetPositions());
            // The line's top vertex sits at Param1 + Param2, which is 15 with the defaults.
            Assert.Equal(15, line.GetResult().GetPositions()[1].y);

            // Setting Param 1 to 1 through the inspector gives 11, so Param2 is 10 and Param1 was
            // 5; the line updates only after OnNodeChange recalculates the graph.
            Host.Queue("Param 1", 1f);
            Host.RunGUI(flee.RootDrawNodeInspector);
            canvas.OnNodeChange(flee);
            Assert.Equal(11, line.GetResult().GetPositions()[1].y);
        }
    }
}
