// Replacement for Habrador's computational geometry library (outside code that can't be had here):
// 2D points and triangles, normalizing to the unit box and back, and the constrained triangulation of
// a hull minus its holes, handed on to Clipper2's triangulation.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using UnityEngine;

namespace Habrador_Computational_Geometry
{
    public struct MyVector2 : IEquatable<MyVector2>
    {
        public float x;
        public float y;

        public MyVector2(float x, float y) { this.x = x; this.y = y; }

        public Vector2 ToVector2() => new Vector2(x, y);

        public bool Equals(MyVector2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is MyVector2 v && Equals(v);
        public override int GetHashCode() => System.HashCode.Combine(x, y);
    }

    public struct Triangle2
    {
        public MyVector2 p1;
        public MyVector2 p2;
        public MyVector2 p3;

        public Triangle2(MyVector2 p1, MyVector2 p2, MyVector2 p3) { this.p1 = p1; this.p2 = p2; this.p3 = p3; }

        /// <summary>Twice the signed area: positive when counter-clockwise.</summary>
        internal float SignedArea2() => (p2.x - p1.x) * (p3.y - p1.y) - (p3.x - p1.x) * (p2.y - p1.y);
    }

    /// <summary>The result of a triangulation; here it simply holds the triangles.</summary>
    public class HalfEdgeData2
    {
        public HashSet<Triangle2> triangles = new HashSet<Triangle2>();
    }

    /// <summary>Maps points into the unit box of the points it was made from, and back.</summary>
    public class Normalizer2
    {
        private readonly float m_MinX;
        private readonly float m_MinY;
        private readonly float m_DMax;

        public Normalizer2(List<MyVector2> points)
        {
            m_MinX = points.Min(p => p.x);
            m_MinY = points.Min(p => p.y);
            m_DMax = Math.Max(points.Max(p => p.x) - m_MinX, points.Max(p => p.y) - m_MinY);
            if (m_DMax <= 0) m_DMax = 1;
        }

        public List<MyVector2> Normalize(List<MyVector2> points) =>
            points.ConvertAll(p => new MyVector2((p.x - m_MinX) / m_DMax, (p.y - m_MinY) / m_DMax));

        private MyVector2 UnNormalize(MyVector2 p) => new MyVector2(p.x * m_DMax + m_MinX, p.y * m_DMax + m_MinY);

        public HalfEdgeData2 UnNormalize(HalfEdgeData2 data)
        {
            var result = new HalfEdgeData2();
            foreach (var t in data.triangles)
                result.triangles.Add(new Triangle2(UnNormalize(t.p1), UnNormalize(t.p2), UnNormalize(t.p3)));
            return result;
        }
    }

    public static class _Delaunay
    {
        private const int DecimalPlaces = 6;

        /// <summary>Triangulates the hull minus the holes (extra sites are not used).</summary>
        public static HalfEdgeData2 ConstrainedBySloan(HashSet<MyVector2> sites, List<MyVector2> hull,
            HashSet<List<MyVector2>> allConstraints, bool shouldRemoveTriangles, HalfEdgeData2 triangleData)
        {
            var subject = new PathsD { ToPath(hull) };
            var holes = new PathsD();
            if (allConstraints != null)
                foreach (var hole in allConstraints)
                    holes.Add(ToPath(hole));

            var region = shouldRemoveTriangles && holes.Count > 0
                ? Clipper.Difference(subject, holes, FillRule.NonZero, DecimalPlaces)
                : Clipper.Union(subject, new PathsD(), FillRule.NonZero, DecimalPlaces);

            Clipper.Triangulate(region, DecimalPlaces, out PathsD solution, true);
            foreach (var tri in solution)
            {
                if (tri.Count != 3) continue;
                triangleData.triangles.Add(new Triangle2(ToVector(tri[0]), ToVector(tri[1]), ToVector(tri[2])));
            }
            return triangleData;
        }

        private static PathD ToPath(List<MyVector2> points) => new PathD(points.Select(p => new PointD(p.x, p.y)));
        private static MyVector2 ToVector(PointD p) => new MyVector2((float)p.x, (float)p.y);
    }

    public static class HelpMethods
    {
        public static HashSet<Triangle2> OrientTrianglesClockwise(HashSet<Triangle2> triangles)
        {
            var result = new HashSet<Triangle2>();
            foreach (var t in triangles)
                result.Add(t.SignedArea2() > 0 ? new Triangle2(t.p1, t.p3, t.p2) : t);
            return result;
        }
    }

    public static class _TransformBetweenDataStructures
    {
        /// <summary>
        /// The library builds these triangles from the half-edge data's faces; this stub keeps
        /// triangles directly, so it only copies the stored set.
        /// </summary>
        public static HashSet<Triangle2> HalfEdge2ToTriangle2(HalfEdgeData2 data) => new HashSet<Triangle2>(data.triangles);
    }
}
