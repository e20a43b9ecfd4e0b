/*
 * Checks how node data becomes Unity meshes and draw calls. It covers the box's flat and smoothed
 * normals, the edge, line and point meshes built from plane, line and point data, and the draws
 * made by VisualizeNodeGraph and RenderData. Draws capture Console.Out while an action runs, and
 * the host reports each DrawMesh there as a line naming the mesh and its vertex count. The
 * expected string arrays therefore list draws in call order.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HoudiniLite;
using UnityEngine;
using Xunit;

namespace HoudiniLite.Tests
{
    public class UnityMeshTests
    {
        [Fact]
        public void SmoothShapeAveragesNormalsPerCornerAndWithoutItEachTriangleHasItsFaceNormal()
        {
            var canvas = Graph.NewCanvas();
            var box = canvas.Add<NodePrimitiveBox>();
            var smooth = canvas.Add<NodeSmoothShape>();
            Graph.Connect(box, smooth);

            Mesh mesh;
            // GetGeometryMesh returns true for face data. 36 vertices are the box's 12 triangles
            // with no shared corners.
            Assert.True(canvas.View(smooth).GetGeometryMesh(out mesh));
            Assert.Equal(36, mesh.vertexCount);
            // Grouping vertices by position gives the 8 box corners. Each corner must carry one
            // normal whose components have the same signs as the corner, so it points outward
            // along the diagonal.
            var corners = mesh.vertices.Zip(mesh.normals).GroupBy(c => c.First).ToArray();
            Assert.Equal(8, corners.Length);
            foreach (var corner in corners)
            {
                Assert.Single(corner.Select(c => c.Second).Distinct());
                var n = corner.First().Second;
                Assert.True(n.x * corner.Key.x > 0 && n.y * corner.Key.y > 0 && n.z * corner.Key.z > 0);
            }

            // Without smoothing there are 6 distinct unit normals, and each vertex's dot product
            // with its normal is 0.5, because every face lies half a unit from the centre.
            mesh = ((MeshData)canvas.View(box)).GetMesh();
            var normals = mesh.normals;
            var v = mesh.vertices;
            Assert.Equal(36, normals.Length);
            Assert.Equal(6, normals.Distinct().Count());
            for (int i = 0; i < 36; i++)
            {
                Assert.Equal(1f, normals[i].sqrMagnitude, 4);
                Assert.Equal(0.5f, Vector3.Dot(normals[i], v[i]), 4);
            }
        }

        [Fact]
        public void EdgeLineAndPointMeshesAndWhetherTheMeshIsFaces()
        {
            var canvas = Graph.NewCanvas();
            var plane = (MeshData)canvas.View(canvas.Add<NodePrimitivePlane>());
            var edges = plane.GetEdgeMesh();
            Assert.Equal(MeshTopology.Lines, edges.GetTopology(0));
            // The plane's four vertices are paired into segments around its outline, 0-1-3-2 and
            // back to 0.
            Assert.Equal(new[] { 0, 1, 1, 3, 3, 2, 2, 0 }, edges.GetIndices(0));
            Assert.Equal(4, edges.vertexCount);

            var line = canvas.Add<NodeDataLine>();
            line.SetPoints(new[] { Vector3.zero, Vector3.right, Vector3.up });
            // Line data is not faces, so the call returns false but still fills the mesh with
            // segment pairs 0-1 and 1-2.
            Assert.False(canvas.View(line).GetGeometryMesh(out Mesh mesh));
            Assert.Equal(new[] { 0, 1, 1, 2 }, mesh.GetIndices(0));
            Assert.Equal(MeshTopology.Lines, mesh.GetTopology(0));

            var points = new PointData(plane.GetVertices());
            Assert.False(points.GetGeometryMesh(out mesh));
            Assert.Equal(MeshTopology.Points, mesh.GetTopology(0));
            Assert.Equal(new[] { 0, 1, 2, 3 }, mesh.GetIndices(0));
        }

        [Fact]
        public void VisualizeNodeGraphMakesItsCanvasStartsItOnEnableAndDrawsItsViewEachFrame()
        {
            Graph.NewCanvas();
            var vis = new GameObject("Vis").AddComponent<VisualizeNodeGraph>();
            var canvas = vis.m_P3DCanvas;
            Assert.Equal("Procedural 3D", canvas.saveName);
            canvas.SetViewNode(canvas.Add<NodePrimitiveBox>());

            // Across three frames, with a clone made and the original destroyed between them,
            // exactly two 36-vertex draws are expected.
            var lines = Draws(() =>
            {
                Host.PlayFrame();
                UnityEngine.Object.Instantiate(vis.gameObject);
                UnityEngine.Object.DestroyImmediate(vis.gameObject);
                Host.PlayFrame();
                Host.PlayFrame();
            });
            Assert.Equal(new[] { "DrawMesh Mesh data: 36 vertices", "DrawMesh Mesh data: 36 vertices" }, lines);
        }

        [Fact]
        public void RenderDataDrawsEdgesAndPointsWhenTheSettingsSaySo()
        {
            var canvas = Graph.NewCanvas();
            var plane = canvas.View(canvas.Add<NodePrimitivePlane>());
            var line = canvas.Add<NodeDataLine>();
            line.SetPoints(new[] { Vector3.zero, Vector3.right, Vector3.up });
            var lineData = canvas.View(line);
            var points = new PointData(plane.GetVertices());
            var t = new GameObject("T").transform;
            // With default settings the plane draws its 6-vertex triangle mesh, the line draws its
            // line mesh, and the point data draws nothing.
            Assert.Equal(new[] { "DrawMesh Mesh data: 6 vertices", "DrawMesh Line mesh: 3 vertices" },
                Draws(() => { plane.RenderData(t); lineData.RenderData(t); points.RenderData(t); }));

            var settings = VisualNodeSettings.Settings;
            string[] names = { "m_DrawEdges", "m_DrawVertices", "m_PointMaterial" };
            try
            {
                // Turns on edge and vertex drawing and sets a point material on the shared
                // settings by reflection.
                foreach (var (name, value) in names.Zip(new object[] { true, true, new Material() }))
                    typeof(VisualNodeSettings).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, value);
                // Now the plane also draws its 4-edge mesh and its points, and the line draws its
                // 3 points. The point data, called here without a transform, draws its 4 points.
                Assert.Equal(new[] { "DrawMesh Mesh data: 6 vertices", "DrawMesh Edge mesh: 4 vertices", "DrawMesh Point data: 4 vertices",
                    "DrawMesh Line mesh: 3 vertices", "DrawMesh Point data: 3 vertices", "DrawMesh Point data: 4 vertices" },
                    Draws(() => { plane.RenderData(t); lineData.RenderData(t); points.RenderData(); }));
            }
            finally
            {
                // Resets the shared static settings to false and null so that other tests see
                // plain drawing again.
                foreach (var name in names)
                    typeof(VisualNodeSettings).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, name == names[2] ? null : false);
            }
        }

        /// <summary>
        /// Swaps Console.Out for a buffer while the action runs and restores it in finally even if
        /// the action throws. It returns the captured output split into non-empty lines.
        /// </summary>
        private static string[] Draws(Action draw)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                draw();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
