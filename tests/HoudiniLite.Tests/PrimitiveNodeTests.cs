/*
 * Checks each primitive node's output: counts of positions and polygons, and exact corner
 * positions worked out from size, center, radius and segment parameters. For meshes it also checks
 * that every face points away from the shape's center. FacesOut does that check with each
 * polygon's first triangle and its corner average. The line test also reads each vertex's lineDist
 * float attribute after toggles in the node's inspector.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static HoudiniLite.Tests.Graph;

namespace HoudiniLite.Tests
{
    public class PrimitiveNodeTests
    {
        /// <summary>
        /// Passes when each polygon's first-triangle normal has a positive dot product with the
        /// vector from c to the polygon's corner average, meaning the face points away from c. For
        /// the plane at height 1, c at the origin means facing up.
        /// </summary>
        static void FacesOut(MeshData m, Vector3 c)
        {
            var v = m.GetPositions();
            Assert.All(m.GetPolygons(), p =>
            {
                var t = p.GetFirstTriangle();
                var mid = Enumerable.Range(0, p.Indices.Count).Aggregate(Vector3.zero, (s, i) => s + v[p.Indices[i]]) / p.Indices.Count;
                Assert.True(Vector3.Dot(Vector3.Cross(v[t[1]] - v[t[0]], v[t[2]] - v[t[0]]), mid - c) > 0);
            });
        }

        [Fact]
        public void BoxFusesSharedCornersAndFacesOutAtAnySegments()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            box.Set("Size", "2;4;6");
            box.Set("Center", "1;2;3");
            var m = Assert.IsType<MeshData>(c.View(box));
            // Half sizes are (1,2,3), so each of the 8 distinct corners sits at the center ±
            // (1,2,3) on 6 faces.
            Assert.Equal(8, m.GetPositions().Distinct().Count());
            Assert.Equal(6, m.GetPolygons().Length);
            Assert.All(m.GetPositions(), p => Near(V(1, 2, 3), V(Mathf.Abs(p.x - 1), Mathf.Abs(p.y - 2), Mathf.Abs(p.z - 3))));
            FacesOut(m, V(1, 2, 3));

            box.Set("Segments", "2;3;4");
            m = Assert.IsType<MeshData>(c.View(box));
            // Segments 2;3;4 make a 3 × 4 × 5 grid whose 1 × 2 × 3 inner points are off the
            // surface, so 60 − 6 = 54. The vertex count also being 54 means no point is
            // duplicated. The faces number 2 × (8 + 12 + 6) = 52 quads.
            Assert.Equal(3 * 4 * 5 - 1 * 2 * 3, m.GetPositions().Distinct().Count());
            Assert.Equal(54, m.GetVertices().Length);
            Assert.Equal(2 * (2 * 4 + 3 * 4 + 2 * 3), m.GetPolygons().Length);
            Assert.All(m.GetPolygons(), p => Assert.Equal(4, p.Indices.Count));
            Assert.All(m.GetPositions(), p => Assert.True(Mathf.Abs(p.x - 1) <= 1 && Mathf.Abs(p.y - 2) <= 2 && Mathf.Abs(p.z - 3) <= 3));
            FacesOut(m, V(1, 2, 3));
        }

        [Fact]
        public void SphereRevolvesAHalfCircleOfTheRadiusAroundTheCenter()
        {
            var c = Graph.NewCanvas();
            var s = c.Add<NodePrimitiveSphere>();
            s.Set("Radius", "2");
            s.Set("Center", "0;1;0");
            s.Set("Divisions", "4;3");
            var m = Assert.IsType<MeshData>(c.View(s));
            var v = m.GetPositions();
            // Divisions 4;3 give 4 levels of 4 points, 16 in all, and 12 polygons. The 8 polygons
            // touching the poles are triangles.
            Assert.Equal(4 * 4, v.Length);
            Assert.Equal(4 * 3, m.GetPolygons().Length);
            Assert.Equal(8, m.GetPolygons().Count(p => p.Indices.Count == 3));
            Assert.All(v, p => Assert.Equal(2f, (p - V(0, 1, 0)).magnitude, 4));
            // Vertex 0 is the bottom pole at 1 − 2 = −1, and vertex 3 the top at 1 + 2 = 3. Vertex
            // 5 sits at y = 0, one below the center, so z = √(4 − 1) = √3.
            Near(V(0, -1, 0), v[0]);
            Near(V(0, 3, 0), v[3]);
            Near(V(0, 0, Mathf.Sqrt(3)), v[5]);
            FacesOut(m, V(0, 1, 0));
        }

        [Fact]
        public void PlaneSpansItsSizeInSegmentsFacingUp()
        {
            var c = Graph.NewCanvas();
            var p = c.Add<NodePrimitivePlane>();
            p.Set("Size", "2;4");
            p.Set("Segments", "2;1");
            p.Set("Center", "0;1;0");
            var m = Assert.IsType<MeshData>(c.View(p));
            var v = m.GetPositions();
            // Segments 2;1 give 3 × 2 = 6 points, with x from −1 to 1 and z from −2 to 2, at
            // height 1.
            Assert.Equal(6, v.Length);
            Assert.Equal(2, m.GetPolygons().Length);
            Near(V(-1, 1, -2), v[0]);
            Near(V(-1, 1, 2), v[1]);
            Near(V(0, 1, -2), v[2]);
            Near(V(1, 1, 2), v[5]);
            FacesOut(m, Vector3.zero);
        }

        [Fact]
        public void CircleIsAClosedLineOfItsSegments()
        {
            var c = Graph.NewCanvas();
            var ci = c.Add<NodePrimitiveCircle>();
            ci.Set("Segments", "4");
            ci.Set("Radius", "2;4");
            ci.Set("Center", "1;0;0");
            var l = Assert.IsType<LineData>(c.View(ci));
            var line = Assert.Single(l.Lines);
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, line.Indices);
            Assert.True(line.Closed);
            var v = l.GetPositions();
            Assert.Equal(4, v.Length);
            // Radius 2 in x and 4 in z around (1,0,0) put x at 1 ± 2 and z at ±4. The index list
            // repeats 0 to close the loop.
            Near(V(3, 0, 0), v[0]);
            Near(V(1, 0, 4), v[1]);
            Near(V(-1, 0, 0), v[2]);
            Near(V(1, 0, -4), v[3]);
        }

        [Fact]
        public void LineRunsAlongItsDirectionWithLineDistNormalizedOrNot()
        {
            var c = Graph.NewCanvas();
            var ln = c.Add<NodePrimitiveLine>();
            ln.Set("Direction", "3;0;4");
            ln.Set("Height", "10");
            ln.Set("Segments", "2");
            ln.Set("Center", "0;1;0");
            float[] Dist() => c.View(ln).GetVertices().Select(x => x.GetFloat("lineDist".GetHashCode())).ToArray();

            var l = Assert.IsType<LineData>(c.View(ln));
            Assert.Equal(new[] { 0, 1, 2 }, Assert.Single(l.Lines).Indices);
            var v = l.GetPositions();
            // Direction (3,0,4) has length 5, and height 10 in 2 segments steps 5 units along it,
            // to (3,1,4) and then (6,1,8).
            Near(V(0, 1, 0), v[0]);
            Near(V(3, 1, 4), v[1]);
            Near(V(6, 1, 8), v[2]);
            Assert.Equal(new[] { 0f, 0, 0 }, Dist());

            // lineDist reads 0 on every vertex until the first toggle sets it to fractions 0, 0.5
            // and 1 of the length. The second toggle turns these into the distances 0, 5 and 10.
            Host.Queue("line Distance");
            Host.RunGUI(ln.RootDrawNodeInspector);
            Assert.Equal(new[] { 0f, 0.5f, 1 }, Dist());

            Host.Queue("Normalize");
            Host.RunGUI(ln.RootDrawNodeInspector);
            Assert.Equal(new[] { 0f, 5, 10 }, Dist());
        }

        [Fact]
        public void PointIsOneVertexAtTheCenter()
        {
            var c = Graph.NewCanvas();
            var p = c.Add<NodePrimitivePoint>();
            p.Set("Center", "1;2;3");
            var d = Assert.IsType<PointData>(c.View(p));
            Near(V(1, 2, 3), Assert.Single(d.GetPositions()));
        }
    }
}
