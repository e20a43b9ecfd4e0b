/*
 * Tests the nodes that bring outside data into the graph and the nodes that filter geometry by
 * type, each null with no input. Mesh import turns a Unity mesh into triangles and can fuse close
 * points either by distance or by a faster rounding to cells. The data line builds a line from
 * given points or from a root object's children, and can close it. Each convert node passes
 * geometry of its own type and outputs null for any other type.
 */
using System;
using System.Linq;
using NodeEditorFramework;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;

namespace HoudiniLite.Tests
{
    public class ImportConvertNodeTests
    {
        [Fact]
        public void MeshImportMakesTrianglesOfTheInspectorsMeshFusedReliablyOrFast()
        {
            var canvas = Graph.NewCanvas();
            var node = canvas.Add<NodeMesh>();
            Assert.Null(canvas.View(node));
            Assert.Null(Out(node));

            // Points 2 and 3 differ by 0.00002 in z, and points 1 and 4 are identical, which sets
            // up the two fusing cases below.
            var mesh = new Mesh
            {
                vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0.00004f), new Vector3(1, 0, 0.00006f), new Vector3(0, 0, 1), new Vector3(1, 0, 1) },
                triangles = new[] { 0, 1, 2, 3, 4, 5 },
            };
            // Without fusing, every triangle corner stays its own vertex, so the indices run 0 to
            // 5.
            var data = Assert.IsType<MeshData>(canvas.View(node, ("Mesh", mesh)));
            Assert.Equal(6, data.GetVertices().Length);
            Assert.Equal(2, data.GetPolygons().Length);
            Assert.All(data.GetPolygons(), p => Assert.Equal(PolygonType.Triangle, p.PolyType));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, data.Indices);

            // Reliable: within 0.0001 merges, so 0.00004 and 0.00006 become one point at 0.00005.
            data = (MeshData)canvas.View(node, ("Fuse nearby points", null));
            Assert.Equal(4, data.GetVertices().Length);
            Assert.Equal(0.00005f, data.GetVertices()[2].Position.z, 7);
            // Points 1 and 4 also merge, so the second triangle reads 2, 1, 3 over the four
            // remaining points.
            Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, data.Indices);

            // Fast: 0.00004 and 0.00006 round into different 0.0001 cells.
            data = (MeshData)canvas.View(node, ("Fast fuse", null));
            Assert.Equal(5, data.GetVertices().Length);
            // Only the identical points 1 and 4 merge, which leaves five vertices.
            Assert.Equal(new[] { 0, 1, 2, 3, 1, 4 }, data.Indices);
        }

        [Fact]
        public void DataLineMakesALineOfItsPointsOrOfARootsChildrenAndClosesIt()
        {
            var canvas = Graph.NewCanvas();
            var node = canvas.Add<NodeDataLine>();
            Assert.Null(canvas.View(node));
            Assert.Null(Out(node));

            // Points set directly become one open line through them, in order.
            node.SetPoints(new[] { Vector3.zero, Vector3.right, Vector3.up });
            var line = Assert.IsType<LineData>(canvas.View(node));
            Assert.Equal(new[] { Vector3.zero, Vector3.right, Vector3.up }, line.GetPositions());
            Assert.Equal(new[] { 0, 1, 2 }, Assert.Single(line.Lines).Indices);

            var root = new GameObject("Root");
            foreach (var x in new[] { 2f, 3f })
            {
                var child = new GameObject("Child");
                child.transform.position = new Vector3(x, 0, 1);
                child.transform.SetParent(root.transform);
            }
            // Assigning a root in the inspector and pressing Update Positions replaces the points
            // with the children's world positions in child order, and updates the output without a
            // View call.
            Host.Queue("Root Point", root.transform);
            Host.Queue("Update Positions");
            Host.RunGUI(node.RootDrawNodeInspector);
            line = Assert.IsType<LineData>(Out(node));
            Assert.Equal(new[] { new Vector3(2, 0, 1), new Vector3(3, 0, 1) }, line.GetPositions());
            Assert.Equal(new[] { 0, 1 }, Assert.Single(line.Lines).Indices);

            // Close Line repeats the first index at the end of the line.
            line = (LineData)canvas.View(node, ("Close Line", null));
            Assert.Equal(new[] { 0, 1, 0 }, Assert.Single(line.Lines).Indices);
        }

        /// <summary>
        /// Shared check for a convert node: null with no input, the same positions as a source of
        /// type TData, and null once the input is connected to a source of another type.
        /// </summary>
        static void PassesItsTypeAndNullsAnother<T, TData>(Func<Procedural3DCanvas, BaseNode> right, Func<Procedural3DCanvas, BaseNode> wrong) where T : BaseNode where TData : GeometryData
        {
            var canvas = Graph.NewCanvas();
            var node = canvas.Add<T>();
            Assert.Null(canvas.View(node));
            Assert.Null(Out(node));

            var source = right(canvas);
            Graph.Connect(source, node);
            canvas.View(node);
            Assert.Equal(source.GetResult().GetPositions(), Assert.IsType<TData>(Out(node)).GetPositions());

            Graph.Connect(wrong(canvas), node);
            canvas.View(node);
            Assert.Null(Out(node));
        }

        [Fact]
        public void ToMeshPassesAMeshAndNullsALine() =>
            PassesItsTypeAndNullsAnother<NodeConvertToMesh, MeshData>(c => c.Add<NodePrimitiveBox>(), c => c.Add<NodePrimitiveLine>());

        [Fact]
        public void ToLinePassesALineAndNullsPoints() =>
            PassesItsTypeAndNullsAnother<NodeConvertToLine, LineData>(c => c.Add<NodePrimitiveLine>(), c => c.Add<NodePrimitivePoint>());

        [Fact]
        public void ToPointPassesPointsAndNullsAMesh() =>
            PassesItsTypeAndNullsAnother<NodeConvertToPoint, PointData>(c => c.Add<NodePrimitivePoint>(), c => c.Add<NodePrimitiveBox>());
    }
}
