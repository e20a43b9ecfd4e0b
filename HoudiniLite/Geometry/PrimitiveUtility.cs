using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HoudiniLite
{
    /// <summary>
    /// A struct holding a reference to its index array. Copies share the array, so Reverse on one
    /// shows in all of them; clone() gives an independent copy.
    /// </summary>
    public struct LineStrip
    {
        private int[] m_Indices;

        public int[] Indices
        {
            get { return m_Indices; }
        }

        public int Count
        {
            get { return m_Indices.Length; }
        }

        public bool Closed
        {
            // First() throws on an empty strip.
            get { return m_Indices.First() == m_Indices.Last(); }
        }

        /// <summary>
        /// Stores the given array itself, not a copy.
        /// </summary>
        public LineStrip(params int[] indices)
        {
            m_Indices = indices;
        }

        public LineStrip clone()
        {
            var indices = new int[m_Indices.Length];
            System.Array.Copy(m_Indices, indices, m_Indices.Length);
            return new LineStrip(indices);
        }

        /// <summary>
        /// n indices give n−1 segments written as pairs: [0, 1, 2] yields [0, 1, 1, 2].
        /// </summary>
        public int[] GetLineSegments()
        {
            int[] lineSegments = new int[(m_Indices.Length - 1) * 2];
            for (int i = 0; i < m_Indices.Length - 1; i++)
            {
                lineSegments[i * 2] = m_Indices[i];
                lineSegments[i * 2 + 1] = m_Indices[i + 1];
            }

            return lineSegments;
        }

        public void Reverse()
        {
            System.Array.Reverse(m_Indices);
        }
    }

    /// <summary>
    /// A segment of an array of ints.
    /// 
    /// All the indices of the different polygons are stored in one single array. This way we can easily reorder them for optimization without screwing up when having
    /// polygons with a different number of points
    /// </summary>
    public struct IndexSegment
    {
        /// <summary>
        /// Reads and writes go to IndexArray when it is set, otherwise to the temporary list; with
        /// neither set, the indexer throws. Offset is added to every index, and Count is not
        /// checked.
        /// </summary>
        private int[] m_IndexArray;
        private List<int> m_TempIndexArray;

        /// <summary>
        /// The index array this segment represents.
        /// 
        /// This gets automatically set when the Polygon's index attribute is set.
        /// </summary>
        public int[] IndexArray
        {
            get { return m_IndexArray; }
            set
            {
                // Attaching the final array drops the temporary list, so later access never falls
                // back to it.
                m_TempIndexArray = null;
                m_IndexArray = value;
            }
        }

        /// <summary>
        /// At what index in the original array does this segment start?
        /// </summary>
        public int Offset;

        /// <summary>
        /// How many indices from the original array are in this segment?
        /// </summary>
        public int Count;

        /// <summary>
        /// Gets / Sets an index at a specific index in this segment, not the original array!
        /// </summary>
        public int this[int index]
        {
            get
            {
                if (IndexArray != null)
                    return IndexArray[index + Offset];

                return m_TempIndexArray[index + Offset];
            }
            set
            {
                if (IndexArray != null)
                {
                    IndexArray[index + Offset] = value;
                    return;
                }

                m_TempIndexArray[index + Offset] = value;
            }
        }

        public IndexSegment(int offset, int count)
        {
            m_IndexArray = null;
            m_TempIndexArray = null;
            Offset = offset;
            Count = count;
        }

        public IndexSegment(List<int> incompleteIndexList, int offset, int count)
        {
            m_IndexArray = null;
            m_TempIndexArray = incompleteIndexList;
            Offset = offset;
            Count = count;
        }
    }

    /// <summary>
    /// A polygon has indices that relate to a segment of an array containing this polygon's
    /// points. Includes functions for calculating the triangles for this poly.
    /// </summary>
    public struct Polygon
    {
        [SerializeField] private IndexSegment m_Indices;
        public IndexSegment Indices { get { return m_Indices; } }

        public int NumTriangles
        {
            // Counts triangle indices, not triangles: 5 points give 3 triangles and 9 indices.
            get { return (m_Indices.Count - 2) * 3; }
        }

        [SerializeField] private int m_SmoothingGroup;

        [SerializeField] private PolygonType m_PolygonType;
        public PolygonType PolyType { get { return m_PolygonType; } }

        public int SmoothingGroup
        {
            get { return m_SmoothingGroup; }
        }

        /// <summary>
        /// Build a new polygon with a polygon type, the amount of indices this polygon has and at what index of a list of indices its at
        /// </summary>
        public Polygon(PolygonType type, int startIndex, int count)
        {
            m_Indices = new IndexSegment(startIndex, count);
            m_SmoothingGroup = 0;
            m_PolygonType = type;

            // Only triangles and quads are checked, and a wrong count only logs a warning.
            CheckIndices(m_Indices);
        }

        /// <summary>
        /// Build a new polygon in case we don't know how many indices a polygon has at build time but know the index its at.
        /// 
        /// This allows us to generate all polygons before inserting the vertex indices
        /// </summary>
        public Polygon(PolygonType type, List<int> incompleteIndexList, int startIndex, int count)
        {
            m_Indices = new IndexSegment(incompleteIndexList, startIndex, count);
            m_SmoothingGroup = 0;
            m_PolygonType = type;

            CheckIndices(m_Indices);
        }

        private void CheckIndices(IndexSegment indices)
        {
            switch (m_PolygonType)
            {
                case PolygonType.Triangle:
                    CheckIndicesTriangle(indices);
                    break;
                case PolygonType.Quad:
                    CheckIndicesQuad(indices);
                    break;
            }
        }

        /// <summary>
        /// Attach the final index array to this Polygon
        /// </summary>
        public Polygon Initialize(int[] meshIndices)
        {
            // Returns a copy because Polygon is a struct. A polygon read from a List is a copy, so
            // the result must be stored back.
            m_Indices.IndexArray = meshIndices;
            return this;
        }

        /// <summary>
        /// Increase all this polygon's indices by a certain amount
        /// </summary>
        public void AddOffset(int offset)
        {
            // Changes the index values themselves, whereas AddSegmentOffset moves where the
            // segment starts in the array.
            var count = Indices.Count;
            for (int i = 0; i < count; i++)
            {
                m_Indices[i] += offset;
            }
        }

        /// <summary>
        /// Increase this poly's index offset by a certain amount
        /// </summary>
        public void AddSegmentOffset(int offset)
        {
            m_Indices.Offset += offset;
        }

        /// <summary>
        /// Set the index value in this poly's segment
        /// </summary>
        public void SetIndex(int index, int newValue)
        {
            m_Indices[index] = newValue;
        }

        public int[] GetTriangles()
        {
            switch (m_PolygonType)
            {
                case PolygonType.Triangle:
                    return GetTrianglesTriangle();
                case PolygonType.Quad:
                    return GetTrianglesQuad();
                case PolygonType.TriangleStrip:
                case PolygonType.QuadStrip:
                    return GetTrianglesStrip();
                case PolygonType.TriangleFan:
                // Unknown types are triangulated as fans.
                default:
                    return GetTrianglesFan();
            }
        }

        /// <summary>
        /// Only return the indices for the first triangle.
        /// 
        /// Quads and triangle only have one triangle, so we will return both of them here.
        /// Strips and fans have multiple, so we will return the first one.
        /// </summary>
        public int[] GetFirstTriangle()
        {
            if (m_PolygonType == PolygonType.Triangle)
                return GetFirstTriangleTriangle();
            // Quads, strips and fans all begin with indices 0, 1, 2 in GetTriangles.
            return new int[] {m_Indices[0], m_Indices[1], m_Indices[2]};
        }
        public void FlipTriangles()
        {
            switch (m_PolygonType)
            {
                case PolygonType.Quad:
                    FlipTrianglesQuad();
                    break;
                case PolygonType.TriangleStrip:
                case PolygonType.QuadStrip:
                    FlipTrianglesStrip();
                    break;
                case PolygonType.TriangleFan:
                    FlipTrianglesFan();
                    break;
                case PolygonType.Triangle:
                // Unknown types get the triangle flip, which only swaps the first and third index.
                default:
                    FlipTrianglesTriangle();
                    break;
            }
        }

        public LineStrip GetEdge()
        {
            switch (m_PolygonType)
            {
                case PolygonType.Triangle:
                    return GetEdgeTriangle();
                case PolygonType.Quad:
                    return GetEdgeQuad();
                case PolygonType.TriangleStrip:
                case PolygonType.QuadStrip:
                    return GetEdgeStrip();
                case PolygonType.TriangleFan:
                default:
                    return GetEdgeFan();
            }
        }

        public void SetSmoothingGroup(int group, bool turnOn)
        {
            // Uses one bit per group in a 32-bit int, so group 33 sets bit 1 and group 31 sets the
            // sign bit.
            group = group % 32;
            if (turnOn)
            {
                m_SmoothingGroup = m_SmoothingGroup | (1 << group);
            }
            else
            {
                m_SmoothingGroup = m_SmoothingGroup & ~(1 << group);
            }
        }

        //
        // Quad
        //
        private void CheckIndicesQuad(IndexSegment indices)
        {
            if (indices.Count != 4)
            {
                Debug.LogWarning("Quad created with " + indices.Count + " points");
            }
        }

        private int[] GetTrianglesQuad()
        {
            // Splits the quad along the 0–2 diagonal.
            return new int[]
            {
                m_Indices[0], m_Indices[1], m_Indices[2],
                m_Indices[0], m_Indices[2], m_Indices[3]
            };
        }

        private void FlipTrianglesQuad()
        {
            // Reverses the order, so [a, b, c, d] becomes [d, c, b, a]. This also moves the split
            // to the other diagonal.
            int temp = m_Indices[0];
            m_Indices[0] = m_Indices[3];
            m_Indices[3] = temp;

            temp = m_Indices[1];
            m_Indices[1] = m_Indices[2];
            m_Indices[2] = temp;
        }

        private LineStrip GetEdgeQuad()
        {
            return new LineStrip(new int[] { m_Indices[0], m_Indices[1], m_Indices[2], m_Indices[3], m_Indices[0] });
        }

        //
        // Triangle
        //
        private void CheckIndicesTriangle(IndexSegment indices)
        {
            if (indices.Count != 3)
            {
                Debug.LogWarning("Triangle created with " + indices.Count + " points");
            }
        }

        private int[] GetTrianglesTriangle()
        {
            return new int[] { m_Indices[0], m_Indices[1], m_Indices[2] };
        }

        private int[] GetFirstTriangleTriangle()
        {
            return GetTriangles();
        }

        private void FlipTrianglesTriangle()
        {
            int temp = m_Indices[0];
            m_Indices[0] = m_Indices[2];
            m_Indices[2] = temp;
        }

        private LineStrip GetEdgeTriangle()
        {
            return new LineStrip(new int[] { m_Indices[0], m_Indices[1], m_Indices[2], m_Indices[0] });
        }

        //
        // Strips
        //
        private int[] GetTrianglesStrip()
        {
            int count = Indices.Count;
            int[] indices = new int[(count - 2) * 3];
            int index = 0;

            // Every odd triangle swaps its last two corners so all triangles keep one winding. For
            // example, [a, b, c, d] gives (a, b, c) and (b, d, c).
            for (int i = 0; i < count - 2; i++)
            {
                indices[index++] = m_Indices[i];
                indices[index++] = m_Indices[i + (i % 2 == 0 ? 1 : 2)];
                indices[index++] = m_Indices[i + (i % 2 == 0 ? 2 : 1)];
            }

            return indices;
        }

        private void FlipTrianglesStrip()
        {
            int count = Indices.Count;
            if (count % 2 == 0)
            {
                // Reversing an even strip keeps each triangle's winding: swap each pair instead (each quad's other diagonal)
                for (int i = 0; i < count - 1; i += 2)
                {
                    int pairValue = m_Indices[i];
                    m_Indices[i] = m_Indices[i + 1];
                    m_Indices[i + 1] = pairValue;
                }
                return;
            }
            // Odd strips are reversed end to end, which flips every triangle.
            for (int i = 0; i < count - 1 - i; i++)
            {
                int newValue = m_Indices[i];
                m_Indices[i] = m_Indices[count - 1 - i];
                m_Indices[count - 1 - i] = newValue;
            }
        }

        private LineStrip GetEdgeStrip()
        {
            int count = Indices.Count;
            int[] indices = new int[count + 1];

            // The outline walks the even indices forward, then the odd ones back, then closes at
            // the first. Five indices give [0, 2, 4, 3, 1, 0].
            int index = 0;
            int i = 0;
            for (; i < count; i += 2)
            {
                indices[index++] = m_Indices[i];
            }

            i = count % 2 == 0 ? count - 1 : count - 2;
            for (; i > 0; i -= 2)
            {
                indices[index++] = m_Indices[i];
            }

            indices[index++] = m_Indices[0];
            return new LineStrip(indices);
        }

        //
        // Fans
        //
        private int[] GetTrianglesFan()
        {
            int count = Indices.Count;
            int[] indices = new int[(count - 2) * 3];

            int index = 0;
            for (int i = 1; i < count - 1; i++)
            {
                indices[index++] = m_Indices[0];
                indices[index++] = m_Indices[i];
                indices[index++] = m_Indices[i + 1];
            }

            return indices;
        }

        private void FlipTrianglesFan()
        {
            int count = Indices.Count;
            // Index 0 is the shared hub and stays in place; the rim 1..count−1 is reversed. [h, a,
            // b, c, d] becomes [h, d, c, b, a].
            for (int i = 1; i < count - i; i++)
            {
                int newValue = m_Indices[i];
                m_Indices[i] = m_Indices[count - i];
                m_Indices[count - i] = newValue;
            }
        }

        private LineStrip GetEdgeFan()
        {
            // Reads IndexArray directly, so this works only after Initialize has attached the
            // final array. A segment backed by the temporary list has no array.
            var inds = Indices.IndexArray;
            int offset = Indices.Offset;
            int[] indices = new int[Indices.Count + 1];
            System.Array.Copy(inds, offset, indices, 0, Indices.Count);
            indices[Indices.Count] = indices[0];
            return new LineStrip(indices);
        }

    }
}
