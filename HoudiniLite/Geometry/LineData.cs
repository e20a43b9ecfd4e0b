/*
 * Holds curve geometry as a shared vertex array (m_Vertices, inherited) plus LineStrip index lists
 * into it (m_Lines), and turns that data into other forms. Editing methods (RemovePoints,
 * SubdivideLines, FusePoints, CalculateForward, Reverse) rewrite those two arrays or the vertex
 * attributes in place. The builders (Revolve, Extrude, Loft, SweepShape, TriangulatePolygon) only
 * read them and return a new MeshData of quads, triangles or fans over a flat index list.
 * GetLineMesh builds a line-topology Mesh from the same arrays on first use and then keeps
 * returning that cached instance. RenderData draws that cached mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Habrador_Computational_Geometry;
using HoudiniLite;
using UnityEngine;
using UnityEngine.Rendering;

namespace HoudiniLite
{
    /// <summary>
    /// Geometry consisting of lines (curves) going through points.
    /// </summary>
    public class LineData : GeometryData
    {
        /// <summary>
        /// The line's mesh.
        /// </summary>
        private Mesh m_LineMesh;

        /// <summary>
        /// The list of lines.
        /// </summary>
        [SerializeField] private LineStrip[] m_Lines;

        /// <summary>
        /// Gets the line's mesh.
        /// Returns the cached one if it exists.
        /// </summary>
        public Mesh GetLineMesh()
        {
            // The first call builds the mesh; every later call returns that same instance,
            // whatever has happened to m_Vertices or m_Lines since.
            if (m_LineMesh != null)
            {
                return m_LineMesh;
            }

            // Each strip's GetLineSegments output is appended in order, so tris is one flat index
            // list that MeshTopology.Lines reads two at a time as segments.
            List<int> tris = new List<int>();
            for (int i = 0; i < m_Lines.Length; i++)
            {
                tris.AddRange(m_Lines[i].GetLineSegments());
            }

            m_LineMesh = new Mesh {name = "Line mesh"};
            // A 16-bit index buffer tops out at 65535, so the 32-bit format is picked once the
            // index count passes that.
            m_LineMesh.indexFormat = tris.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            m_LineMesh.vertices = GetPositions();
            m_LineMesh.SetIndices(tris, MeshTopology.Lines, 0);
            return m_LineMesh;
        }

        /// <inheritdoc />
        public override bool GetGeometryMesh(out Mesh mesh)
        {
            mesh = GetLineMesh();
            return false; // We're not actually using the copy, just the mesh
        }

        /// <summary>
        /// This returns the live array rather than a copy, so callers that edit strip indices
        /// through it change this geometry.
        /// </summary>
        public LineStrip[] Lines => m_Lines;

        /// <summary>
        /// Construct line data from its points and a 2D array that
        /// describes which points belong to which line.
        /// </summary>
        /// <param name="vertices">The points.</param>
        /// <param name="lines">The 2D array of lines.</param>
        public LineData(Vertex[] vertices, int[][] lines)
            : this(vertices, Array.ConvertAll(lines, line => new LineStrip(line)))
        {
        }

        /// <summary>
        /// Construct line data from its points and a 2D array that
        /// describes which points belong to which line.
        /// </summary>
        /// <param name="vertices">The points.</param>
        /// <param name="lines">The array of line lists.</param>
        public LineData(Vertex[] vertices, LineStrip[] lines)
        {
            // Both arrays are stored as given, without copying, so the caller and this object
            // share them.
            m_Vertices = vertices;
            m_Lines = lines;
        }

        /// <summary>
        /// Clones the geometry.
        /// </summary>
        /// <returns>A clone of the geometry data.</returns>
        public override GeometryData Clone()
        {
            // Each strip is cloned through its own clone() call instead of sharing the array
            // reference. MergeData and Revolve then change the vertices and indices of clones.
            LineStrip[] newLines = new LineStrip[m_Lines.Length];

            for (int i = 0; i < m_Lines.Length; i++)
            {
                newLines[i] = m_Lines[i].clone();
            }

            return new LineData(CloneVertices(), newLines);
        }

        /// <summary>
        /// Reverses every line.
        /// </summary>
        public void Reverse()
        {
            /*
             * NOTES ABOUT REVERSING
             * The forwards or other line vertex attributes will
             * not be reversed.
             */

            Array.ForEach(m_Lines, l => l.Reverse());
        }

        /// <summary>
        /// Removes points matched by the predicate.
        /// </summary>
        /// <param name="predicate">The predicate that determines what to remove.</param>
        public override void RemovePoints(BoolParameter predicate)
        {
            // mapping is indexed by old vertex index and holds the new index, or -1 for a removed
            // vertex, as the checks below read it.
            int[] mapping = RemoveVertices(predicate);
            List<LineStrip> newLines = new List<LineStrip>();

            // Removing a point in the middle of the line splits it into 2 seperate lines!
            bool newLine = true;

            for (int i = 0; i < m_Lines.Length; i++)
            {
                List<int> tempLine = null;
                var indices = m_Lines[i].Indices;
                // Every strip starts outside a run, so a run never continues from the previous
                // strip.
                newLine = true;

                // Try to check for the first removed vertex
                // in this line, if the line is closed
                int start = 0;

                // For a closed strip the scan starts at the last removed position. Surviving
                // points that wrap past the end are then gathered into one run instead of being
                // split at index 0.
                if (m_Lines[i].Closed)
                {
                    for (int j = indices.Length - 1; j >= 0; j--)
                    {
                        if (mapping[indices[j]] == -1)
                        {
                            start = j;
                            break;
                        }
                    }
                }

                // Example: a closed strip [0,1,2,3,0] with vertex 2 removed gives start 2.
                // Positions 3 and 4 add vertices 3 and 0, position 5 is skipped, and position 6
                // adds vertex 1, so the result is one run 3,0,1.
                for (int j = start; j < indices.Length + start; j++)
                {
                    int index = j % indices.Length;
                    if (j == indices.Length && m_Lines[i].Closed) continue; // A closed line's last index is its first

                    // A removed point ends the current run, if any, and the next surviving point
                    // opens a new one. A run with a single surviving point still becomes its own
                    // strip.
                    if (mapping[indices[index]] == -1)
                    {
                        if (!newLine && tempLine != null)
                        {
                            newLines.Add(new LineStrip(tempLine.ToArray()));
                            tempLine = null;
                        }

                        newLine = true;
                        continue;
                    }

                    if (newLine)
                    {
                        tempLine = new List<int>();
                        newLine = false;
                    }

                    tempLine.Add(mapping[indices[index]]);
                }

                // This flushes the run that was still open when the scan reached the end of the
                // strip.
                if (tempLine != null)
                {
                    newLines.Add(new LineStrip(tempLine.ToArray()));
                }
            }

            // Reassign lines since list build-up is probably faster than resizing a lot
            m_Lines = newLines.ToArray();
        }

        /// <summary>
        /// Calculate forward direction for each line, based on
        /// each line's points.
        /// </summary>
        /// <param name="normalize">If true, normalize directions.</param>
        public void CalculateForward(bool normalize)
        {
            // The attribute key is the hash of "forw", so any reader has to look up the same
            // string's hash.
            int forwAttrib = "forw".GetHashCode();

            foreach (LineStrip l in m_Lines)
            {
                var vi = l.Indices;

                // An empty strip is skipped, because the open-strip branch below would index
                // position -1.
                if (vi.Length == 0)
                {
                    continue;
                }

                Vector3 dir = Vector3.zero;

                // Each point gets the vector to the next point in the strip. Example with
                // normalize on, for (0,0,0), (2,0,0), (2,3,0): the first point gets (1,0,0) and
                // the second gets (0,1,0).
                for (int i = 0; i < l.Count - 1; i++)
                {
                    dir = m_Vertices[vi[i + 1]].Position - m_Vertices[vi[i]].Position;

                    if (normalize)
                    {
                        dir.Normalize();
                    }

                    m_Vertices[vi[i]].SetVector(forwAttrib, dir);
                }

                // The last point of an open strip has no successor, so it reuses the previous
                // segment's direction, or zero for a one-point strip. A closed strip's last index
                // repeats its first, which was already written in the loop.
                if (!l.Closed)
                {
                    int last = vi.Length - 1;
                    m_Vertices[vi[last]].SetVector(forwAttrib, dir);
                }
            }
        }

        /// <summary>
        /// Subdivides each line segments adding new points along the way.
        /// </summary>
        /// <param name="numDivisions">The number of subdivisions.</param>
        public void SubdivideLines(IntParameter numDivisions)
        {
            // The new vertex list starts with every existing vertex, so all old indices stay valid
            // and new points are appended after them.
            List<Vertex> newVertices = new List<Vertex>(m_Vertices);
            LineStrip[] newLines = new LineStrip[m_Lines.Length];

            var nd = numDivisions.DataForwarder;
            // The forwarder gets this geometry's vertices, and below it is pointed at each
            // segment's start point before the parameter is converted.
            nd.SetVertexList(m_Vertices);

            for (int i = 0; i < m_Lines.Length; i++)
            {
                var pointIndices = m_Lines[i].Indices;
                List<int> newLine = new List<int>();

                for (int j = 0; j < pointIndices.Length - 1; j++)
                {
                    int from = pointIndices[j];
                    int to = pointIndices[j + 1];

                    newLine.Add(from);

                    nd.SetIndex(from);
                    // divCount is numDivisions + 1, so each segment gets numDivisions interior
                    // points. Example: 2 divisions put points at t = 1/3 and 2/3.
                    int divCount = (int) numDivisions + 1;

                    for (int d = 1; d < divCount; d++)
                    {
                        Vector3 position = Vector3.Lerp(newVertices[from].Position, newVertices[to].Position,
                            (float) d / divCount);

                        // Each interpolated point is a new Vertex carrying only a position. Its
                        // index is the list count just before the add.
                        newLine.Add(newVertices.Count);
                        newVertices.Add(new Vertex(position));
                    }
                }

                // The loop adds only segment start points, so the strip's final index is appended
                // here. Last() throws on a strip with no indices.
                newLine.Add(pointIndices.Last());
                newLines[i] = new LineStrip(newLine.ToArray());
            }

            m_Vertices = newVertices.ToArray();
            m_Lines = newLines;
        }

        /// <summary>
        /// Will revolve the line around the y-axis.
        /// </summary>
        /// <param name="numDivisions">The number of divisions.</param>
        /// <param name="caps">If true, generate the top and bottom sides.</param>
        public MeshData Revolve(int numDivisions, bool caps)
        {
            // Each copy is rotated about Y by -360 * i / numDivisions degrees. Example: 4
            // divisions give 0, -90, -180 and -270.
            GeometryData[] geos = new GeometryData[numDivisions];

            for (int i = 0; i < numDivisions; i++)
            {
                float angle = (float) i / numDivisions * -360;
                geos[i] = Clone();
                geos[i].TransformVertices(Matrix4x4.Rotate(Quaternion.Euler(0, angle, 0)), "");
            }

            // The index arithmetic below assumes copy j's vertices begin at j * vertexCount in the
            // merged array.
            Vertex[] vertices = ((LineData) Merge(geos)).m_Vertices;
            int totalPoints = vertices.Length;

            // Construct polygons and line indices
            Polygon[] polys = new Polygon[m_Lines.Sum(list => list.Count - 1) * numDivisions + (caps
                ? m_Lines.Length * 2 // top/bottom caps
                : 0)];
            // Example: one 3-point strip with 8 divisions needs 2 * 8 = 16 side polygons, plus 2
            // caps if requested.
            int vertexCount = m_Vertices.Length;

            List<int> points = new List<int>();
            int offset = 0;

            foreach (LineStrip list in m_Lines)
            {
                // The shared points list collects the side indices of every strip, and each
                // Polygon records where its range starts in it.
                Polygon[] range = CreateLineStripGeometry(list, vertexCount, numDivisions, totalPoints, points);
                Array.Copy(range, 0, polys, offset, range.Length);
                offset += range.Length;
            }

            if (caps)
            {
                foreach (LineStrip list in m_Lines)
                {
                    // The first and last points of the strip are swept around the axis to form the
                    // two cap rings.
                    int firstPointIndex = list.Indices[0];
                    int lastPointIndex = list.Indices.Last();

                    int[] allFirstPointsIndices = new int[numDivisions];
                    int[] allLastPointsIndices = new int[numDivisions];

                    for (int j = 0; j < numDivisions; j++)
                    {
                        // Copy j of a point sits vertexCount * j further along in the merged
                        // vertex array.
                        allFirstPointsIndices[j] = firstPointIndex + vertexCount * j;
                        allLastPointsIndices[j] = lastPointIndex + vertexCount * j;
                    }

                    // Side 1
                    Polygon poly1 = new Polygon(PolygonType.TriangleFan, points, points.Count, allFirstPointsIndices.Length);
                    // Each fan's start was read from points.Count before its ring was appended, so
                    // the polygon covers exactly those indices.
                    points.AddRange(allFirstPointsIndices);

                    // Side 2
                    Polygon poly2 = new Polygon(PolygonType.TriangleFan, points, points.Count, allLastPointsIndices.Length);
                    points.AddRange(allLastPointsIndices);
                    // Flipping the end cap's triangles makes it face the opposite way from the
                    // start cap.
                    poly2.FlipTriangles(); // Flip the triangles

                    polys[offset++] = poly1;
                    polys[offset++] = poly2;
                }
            }

            return new MeshData(vertices, polys, points.ToArray());
        }

        /// <summary>
        /// offset is the per-copy vertex count, and numVerts is the merged total.
        /// </summary>
        private Polygon[] CreateLineStripGeometry(LineStrip line, int offset, int numDivisions, int numVerts,
            List<int> indices)
        {
            int[] lineIndices = line.Indices;
            // One polygon is made per segment per division.
            Polygon[] polys = new Polygon[(lineIndices.Length - 1) * numDivisions];

            // Collapsed positions (outer)
            Vector3 outerStart, outerEnd;

            int c = 0;

            for (int i = 0; i < lineIndices.Length - 1; i++)
            {
                for (int j = 0; j < numDivisions; j++)
                {
                    int lower1 = lineIndices[i] + offset * j;
                    int lower2 = lineIndices[i + 1] + offset * j;
                    // The modulo sends the last copy's upper edge back onto copy 0, which closes
                    // the revolution. Example: 5 vertices and 4 divisions make the total 20, and
                    // index 3 + 5 * 4 = 23 wraps to 3.
                    int upper2 = (lineIndices[i + 1] + offset * (j + 1)) % numVerts;
                    int upper1 = (lineIndices[i] + offset * (j + 1)) % numVerts;

                    outerStart = m_Vertices[lineIndices[i]].Position;
                    outerEnd = m_Vertices[lineIndices[i + 1]].Position;

                    // A segment end lying on the Y axis (|x| and |z| below 1e-5) stays in the same
                    // place in every copy. That corner is dropped and a triangle is emitted
                    // instead of a quad.
                    if (Mathf.Abs(outerStart.x) < 0.00001f && Mathf.Abs(outerStart.z) < 0.00001f)
                    {
                        polys[c++] = new Polygon(PolygonType.Triangle, indices.Count, 3);
                        indices.Add(lower1);
                        indices.Add(lower2);
                        indices.Add(upper2);
                    }
                    else if (Mathf.Abs(outerEnd.x) < 0.00001f && Mathf.Abs(outerEnd.z) < 0.00001f)
                    {
                        polys[c++] = new Polygon(PolygonType.Triangle, indices.Count, 3);
                        indices.Add(lower1);
                        indices.Add(lower2);
                        indices.Add(upper1);
                    }
                    else
                    {
                        polys[c++] = new Polygon(PolygonType.Quad, indices.Count, 4);
                        indices.Add(lower1);
                        indices.Add(lower2);
                        indices.Add(upper2);
                        indices.Add(upper1);
                    }
                }
            }

            return polys;
        }

        /// <inheritdoc />
        protected override Vertex[] GetRandomPointsInternal(int numPoints)
        {
            // Calculate weights
            CalculateLineSizes(out float[][] lineSegmentSizes, out float[] lineSizes);
            // Line lengths and each line's segment lengths go through RandomHelper.CombineWeight
            // before GetWeightedRandom samples from them.
            lineSizes = RandomHelper.CombineWeight(lineSizes);

            for (int i = 0; i < lineSegmentSizes.Length; i++)
            {
                lineSegmentSizes[i] = RandomHelper.CombineWeight(lineSegmentSizes[i]);
            }

            // With no strips there is nothing to sample, so the result is empty whatever numPoints
            // asks for.
            Vertex[] points = new Vertex[lineSizes.Length == 0 ? 0 : numPoints];

            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new Vertex(GetRandomPoint(lineSegmentSizes, lineSizes));
            }

            return points;
        }

        /// <summary>
        /// Gets a random point along all the lines.
        /// </summary>
        /// <param name="lineSegmentSizes">The line segment sizes.</param>
        /// <param name="lineSizes">The line sizes.</param>
        private Vector3 GetRandomPoint(float[][] lineSegmentSizes, float[] lineSizes)
        {
            // Sampling has two stages. A strip is picked using the line weights, then a segment
            // within it using that strip's segment weights, then a uniform position along the
            // segment.
            int line = RandomHelper.GetWeightedRandom(lineSizes);
            int segment = RandomHelper.GetWeightedRandom(lineSegmentSizes[line]);

            LineStrip temp = m_Lines[line];
            Vector3 from = m_Vertices[temp.Indices[segment]].Position;
            // segment + 1 is always a valid position, because each strip has Indices.Length - 1
            // segment weights.
            Vector3 to = m_Vertices[temp.Indices[segment + 1]].Position;

            return Vector3.Lerp(from, to, UnityEngine.Random.value);
        }

        /// <summary>
        /// Calculates the lengths for all lines and line segments.
        /// </summary>
        /// <param name="lineSegmentSizes">The line segment sizes.</param>
        /// <param name="lineSizes">The line sizes.</param>
        private void CalculateLineSizes(out float[][] lineSegmentSizes, out float[] lineSizes)
        {
            lineSegmentSizes = new float[m_Lines.Length][];
            lineSizes = new float[m_Lines.Length];

            // Construct arrays
            for (int i = 0; i < m_Lines.Length; i++)
            {
                // A strip with n indices has n - 1 segments. A one-point strip gets an empty array
                // and a length of 0.
                lineSegmentSizes[i] = new float[m_Lines[i].Indices.Length - 1];

                for (int j = 0; j < lineSegmentSizes[i].Length; j++)
                {
                    Vector3 from = m_Vertices[m_Lines[i].Indices[j]].Position;
                    Vector3 to = m_Vertices[m_Lines[i].Indices[j + 1]].Position;
                    // Segment weights are Euclidean distances between consecutive points, and the
                    // line weight at 448 is their sum.
                    lineSegmentSizes[i][j] = Vector3.Distance(from, to);
                }

                lineSizes[i] = lineSegmentSizes[i].Sum();
            }
        }

        /// <summary>
        /// Extrude line data to 2D mesh data.
        /// </summary>
        /// <param name="groupName">The group to use..</param>
        /// <param name="distance">The distance to extrude.</param>
        /// <param name="useNormals">If true, each line's normals will describe the direction.</param>
        /// <param name="direction">Direction to extrude (if normals are disabled).</param>
        /// <param name="divisions">Number of subdivisions for smooth extrusions.</param>
        /// <param name="extrudeIndividual">If true, extrude each line separately.</param>
        /// <param name="flipPolygons">If true, flip the extruded polygons normals.</param>
        /// <param name="keepBack">Keep back sides?</param>
        public override GeometryData Extrude(string groupName, FloatParameter distance, bool useNormals, Vector3Parameter direction, int divisions,
            bool extrudeIndividual, bool flipPolygons, bool keepBack)
        {
            List<Vertex> newVertices = new List<Vertex>();
            List<Polygon> newPolygons = new List<Polygon>();
            List<int> newIndices = new List<int>();

            // nc is the number of vertices stacked per source point, the original position plus
            // one per division.
            int nc = divisions + 1;

            var d = direction.DataForwarder;
            // Both forwarders are pointed at each source point before direction and distance are
            // converted, so the converted values are taken for that point.
            d.SetVertexList(m_Vertices);
            var fd = distance.DataForwarder;
            fd.SetVertexList(m_Vertices);

            foreach (LineStrip line in m_Lines)
            {
                int[] pointIndices = line.Indices;

                // Generate vertices
                int start = newVertices.Count;

                // Every strip gets its own vertices, so a point shared by two strips is duplicated
                // in the output.
                for (int i = 0; i < line.Count; i++)
                {
                    d.SetIndex(pointIndices[i]);
                    fd.SetIndex(pointIndices[i]);

                    // With useNormals set, the direction is always Vector3.up. Otherwise it is the
                    // converted direction, normalized.
                    Vector3 dir = useNormals
                        ? Vector3.up
                        : ((Vector3) direction).normalized;

                    for (int j = 0; j <= divisions; j++)
                    {
                        // Step j is moved by j / divisions of the distance. Example: distance 2
                        // with divisions 4 places steps at 0, 0.5, 1, 1.5 and 2.
                        var pos = m_Vertices[pointIndices[i]].Position + (float) j / divisions * (float) distance *
                                    dir;
                        newVertices.Add(new Vertex(pos));
                    }
                }

                // Generate polygons
                for (int i = 0; i < line.Count - 1; i++)
                {
                    for (int j = 0; j < divisions; j++)
                    {
                        // i - current line
                        // j - current extruded subdivision
                        int currV = i * nc + j + start, currN = i * nc + j + start + 1;
                        // Vertices are laid out per point, so point i at step j is at start + i *
                        // nc + j. Each quad joins steps j and j + 1 of points i and i + 1.
                        int nextN = (i + 1) * nc + j + start + 1, nextV = (i + 1) * nc + j + start;

                        newPolygons.Add(new Polygon(PolygonType.Quad, newIndices.Count, 4));

                        // The flipped order has the opposite winding and so the opposite face
                        // direction.
                        if (flipPolygons)
                        {
                            newIndices.Add(currN);
                            newIndices.Add(currV);
                            newIndices.Add(nextV);
                            newIndices.Add(nextN);
                        }
                        else
                        {
                            newIndices.Add(currV);
                            newIndices.Add(currN);
                            newIndices.Add(nextN);
                            newIndices.Add(nextV);
                        }
                    }
                }
            }

            return new MeshData(newVertices.ToArray(), newPolygons.ToArray(), newIndices.ToArray());
        }

        /// <summary>
        /// Fuses points closer than snapDist together.
        /// </summary>
        /// <param name="snapDist">The distance to fuse.</param>
        /// <param name="useFastFuse">If true, use the fast approach to point fusing</param>
        public override int[] FusePoints(float snapDist, bool useFastFuse)
        {
            // mapping comes from the chosen base-class fuse routine and sends each old vertex
            // index to its fused index.
            int[] mapping = useFastFuse ? FastFusePoints(snapDist) : ReliableFusePoints(snapDist);

            // Update point indices for lines
            foreach (LineStrip t in m_Lines)
            {
                var indices = t.Indices;

                for (int j = 0; j < indices.Length; j++)
                {
                    // Strip indices are rewritten in place through the mapping. A segment whose
                    // two ends fused stays in the strip with two equal indices.
                    indices[j] = mapping[indices[j]];
                }
            }

            return mapping;
        }

        /// <summary>
        /// Connect all lines to create a mesh.
        /// <para>You're recommended to use an Sort node before
        /// if each line doesn't have the same amount of points.
        /// This only loops through each line with a size equal to
        /// the 1st line.</para>
        /// </summary>
        public MeshData Loft(bool closed)
        {
            // Polygons to create
            List<Polygon> polys = new List<Polygon>();

            // Triangle indices
            List<int> points = new List<int>();

            // Generate tris
            for (int i = 0, numLines = m_Lines.Length - (closed ? 0 : 1); i < numLines; i++)
            {
                // Each strip is lofted to the next one. When closed is set, the last strip also
                // wraps to the first.
                LineStrip line1 = m_Lines[i];
                LineStrip line2 = m_Lines[(i + 1) % m_Lines.Length];

                // A pair with different point counts is skipped, so no polygons are made between
                // those two strips.
                if (line1.Count != line2.Count)
                {
                    continue;
                }

                // Example: three open 4-point strips give 2 pairs of 3 quads each, 6 in all. With
                // closed set the last-to-first pair adds 3 more.
                for (int j = 0; j < line1.Count - 1; j++)
                {
                    int lineIndex1 = line1.Indices[j];
                    int lineIndex2 = line1.Indices[j + 1];
                    int lineIndex3 = line2.Indices[j + 1];
                    int lineIndex4 = line2.Indices[j];

                    polys.Add(new Polygon(PolygonType.Quad, points.Count, 4));

                    // Front face
                    points.Add(lineIndex1);
                    points.Add(lineIndex2);
                    points.Add(lineIndex3);
                    points.Add(lineIndex4);
                }
            }

            // The mesh keeps this geometry's indices over a vertex array taken from CloneVertices.
            MeshData mesh = new MeshData(
                CloneVertices(),
                polys.ToArray(),
                points.ToArray()
            );

            return mesh;
        }

        /// <summary>
        /// Converts the line to a surface by sweping a 2d shape along it.
        /// To achieve smooth results rebuild the shape using the uniform node.
        /// </summary>
        /// <param name="shape">The shape to sweep.</param>
        /// <param name="continuous">If true create a continuous mesh (requires shapes to have the same swept vertex counts).</param>
        /// <param name="upVector">The orientation used to sweep the shape.</param>
        public MeshData SweepShape(LineData shape, bool continuous, Vector3 upVector)
        {
            // Two oriented copies of the shape are made per segment, one at its start point and
            // one at its end point.
            var shapes = GetTransformedSweepShape(shape, upVector.normalized, out Matrix4x4[][] orientedPlanes,
                out bool[] closed);
            var connectAlternated = true;

            // Without continuous mode, each segment's start and end copies are joined on their
            // own, giving one separate tube piece per segment. Continuous mode first merges the
            // copies at each joint into one mitred copy, then joins consecutive copies.
            if (continuous)
            {
                shapes = ConnectSweepShapesContinuous(shapes, orientedPlanes, closed);
                connectAlternated = false;
            }

            return ConnectSweepShapes(shapes, closed, connectAlternated);
        }

        /// <summary>
        /// Translates and orients the swept shape to the lines.
        /// </summary>
        /// <param name="orientedPlanes">Matrices that represent the oriented plane for each line strip.</param>
        /// <param name="closed">Is each line strip closed?</param>
        private LineData[][] GetTransformedSweepShape(LineData shape, Vector3 upVector, out Matrix4x4[][] orientedPlanes,
            out bool[] closed)
        {
            var shapes = new LineData[m_Lines.Length][];
            closed = new bool[m_Lines.Length];
            var planes = new Matrix4x4[m_Lines.Length][];

            for (var l = 0; l < m_Lines.Length; l++)
            {
                var pointIndices = m_Lines[l].Indices;

                // Entry 2p is placed at point p and entry 2p + 1 at point p + 1, both using
                // segment p's orientation.
                shapes[l] = new LineData[(pointIndices.Length - 1) * 2];
                closed[l] = m_Lines[l].Closed;
                planes[l] = new Matrix4x4[shapes[l].Length];

                for (var p = 0; p < pointIndices.Length - 1; p++)
                {
                    var v = p * 2;
                    // LookRotation maps the shape's local +Z onto the segment direction, so the
                    // profile is expected to lie in its local XY plane.
                    var rotation = Quaternion.LookRotation(
                        (m_Vertices[pointIndices[p + 1]].Position - m_Vertices[pointIndices[p]].Position).normalized,
                        upVector);
                    var m = Matrix4x4.TRS(m_Vertices[pointIndices[p]].Position,
                        rotation, Vector3.one);

                    var s = shape.Clone() as LineData;
                    s.TransformVertices(m, "");

                    shapes[l][v] = s;
                    // The matrix is kept next to each copy because the continuous mode needs its
                    // forward axis and origin.
                    planes[l][v] = m;

                    m = Matrix4x4.TRS(m_Vertices[pointIndices[p + 1]].Position,
                        rotation, Vector3.one);
                    s = shape.Clone() as LineData;
                    s.TransformVertices(m, "");

                    shapes[l][v + 1] = s;
                    planes[l][v + 1] = m;
                }
            }

            orientedPlanes = planes;
            return shapes;
        }

        private int GetNumEndVerts(LineData[][] shapes, bool connectAlternated = true)
        {
            int numEndVerts = 0;

            for (int l = 0; l < shapes.Length; l++)
            {
                if (shapes[l].Length == 0)
                {
                    continue;
                }

                // Every copy in a strip is assumed to have the same vertex count as the first.
                var numVerts = shapes[l][0].GetVertices().Length;
                numEndVerts += numVerts * shapes[l].Length;
            }

            return numEndVerts;
        }

        private int GetNumQuads(LineData[][] shapes, bool[] closed, bool connectAlternated = true)
        {
            var step = connectAlternated ? 2 : 1;

            var numQuads = 0;

            for (int l = 0; l < shapes.Length; l++)
            {
                if (shapes[l].Length == 0)
                {
                    continue;
                }

                var numEdges = shapes[l][0].Lines.Sum(line => line.Count - 1);

                // Open sequential mode joins n copies with n - 1 gaps. Closed strips, and
                // alternated mode, count all n.
                var loopLen = shapes[l].Length - (closed[l] | connectAlternated ? 0 : 1);

                // Example: a 3-point strip makes 4 copies. With a shape of 4 edges, alternated
                // mode gives 4 * 4 / 2 = 8 quads, and continuous mode (3 copies, 2 gaps) also
                // gives 8.
                numQuads += numEdges * loopLen / step;
            }

            return numQuads;
        }

        private MeshData ConnectSweepShapes(LineData[][] shapes, bool[] closed, bool connectAlternated = true)
        {
            if (shapes.Length == 0)
            {
                // With no strips there is nothing to build, and the caller receives null.
                return null;
            }

            var step = connectAlternated ? 2 : 1;

            var numEndVerts = GetNumEndVerts(shapes, connectAlternated);
            var numQuads = GetNumQuads(shapes, closed, connectAlternated);

            var verts = new Vertex[numEndVerts];
            var polys = new Polygon[numQuads];
            var pointIndices = new List<int>(numQuads * 4);

            var offset = 0;
            var polyIndex = 0;

            var shapeIndex = 0;

            var vStart = 0;

            foreach (var shapeLines in shapes)
            {
                if (shapeLines == null || shapeLines.Length == 0)
                {
                    ++shapeIndex;
                    continue;
                }

                var lines = shapeLines[0].Lines;
                var numVerts = shapeLines[0].GetVertices().Length;

                // Alternated mode steps two copies at a time and writes both. Sequential mode
                // writes one copy per step.
                for (var si = 0; si < shapeLines.Length; si += step)
                {
                    var s = shapeLines[si].GetVertices();

                    Array.Copy(s, 0, verts, vStart, s.Length);
                    vStart += s.Length;

                    if (connectAlternated)
                    {
                        s = shapeLines[si + 1].GetVertices();
                        Array.Copy(s, 0, verts, vStart, s.Length);
                        vStart += s.Length;
                    }

                    // Only sequential mode on an open strip reaches this skip, for the last copy,
                    // which has no following copy to join to.
                    if (si >= shapeLines.Length - (closed[shapeIndex] ? 0 : 1))
                    {
                        continue;
                    }

                    foreach (LineStrip line in lines)
                    {
                        var lineIndices = line.Indices;

                        for (int i = 0; i < line.Count - 1; i++)
                        {
                            // The next copy's block starts at (si + 1) modulo the copy count,
                            // which joins a closed strip's last copy back to its first.
                            var start = numVerts * ((si + 1) % shapeLines.Length);

                            var ai = lineIndices[i] + numVerts * si + offset;
                            var bi = lineIndices[i + 1] + numVerts * si + offset;
                            var ci = lineIndices[i + 1] + start + offset;
                            var di = lineIndices[i] + start + offset;

                            polys[polyIndex++] = new Polygon(PolygonType.Quad, pointIndices.Count, 4);

                            // Front face
                            pointIndices.Add(ai);
                            pointIndices.Add(bi);
                            pointIndices.Add(ci);
                            pointIndices.Add(di);
                        }
                    }
                }

                // offset moves past all vertices written for this strip, so the next strip's
                // indices point into its own block.
                offset = vStart;

                ++shapeIndex;
            }

            return new MeshData(verts, polys, pointIndices.ToArray());
        }

        /// <summary>
        /// Orients all outermost line points in each shape to the first matching point
        /// of its neighbor.
        /// </summary>
        /// <param name="shapes">Shapes to be oriented. Lines are executed in pairs of 2.</param>
        /// <param name="orientedPlanes">Matrices that represent the oriented plane for each shapeline.</param>
        /// <param name="closed">Is each line strip closed?</param>
        private LineData[][] ConnectSweepShapesContinuous(LineData[][] shapes, Matrix4x4[][] orientedPlanes,
            bool[] closed)
        {
            if (shapes.Length == 0)
            {
                return null;
            }

            var res = new LineData[shapes.Length][];

            for (var s = 0; s < shapes.Length; s++)
            {
                var shapeLines = shapes[s];
                var planes = orientedPlanes[s];

                // Closed strips get one copy per joint. Open strips get one per interior joint
                // plus the untouched first and last copies.
                res[s] = new LineData[shapeLines.Length / 2 + (closed[s] ? 0 : 1)];

                // Odd entries are segment end copies. A closed strip starts at -1 so that its
                // first joint pairs the last segment's end copy with segment 0's start copy.
                for (var i = closed[s] ? -1 : 1; i < shapeLines.Length - 1; i += 2)
                {
                    var a = i;

                    if (a < 0)
                    {
                        a += shapeLines.Length;
                    }

                    var shape = shapeLines[a];

                    var forwLocalA = planes[a].MultiplyVector(Vector3.forward);
                    var forwLocalB = planes[i + 1].MultiplyVector(Vector3.forward);
                    // The joint plane's normal halfway between the incoming and outgoing
                    // directions gives a mitre through the joint point.
                    var forwLocal = Vector3.Slerp(forwLocalA, forwLocalB, 0.5f).normalized;
                    var p = new Plane(forwLocal, planes[a].MultiplyPoint(Vector3.zero));

                    var ray = forwLocalA;
                    var verts = shape.GetVertices();

                    for (var j = 0; j < verts.Length; j++)
                    {
                        // Each vertex is cast along the incoming direction toward the plane from
                        // whichever side it is on. If the raycast misses, the vertex is left where
                        // it is.
                        var dir = p.GetSide(verts[j].Position) ? -1 : 1;

                        if (!p.Raycast(new Ray(verts[j].Position, dir * ray), out float dist))
                        {
                            continue;
                        }

                        var offset = dir * ray * dist;
                        verts[j].Position += offset;
                    }

                    // Example: an open 3-point strip has 4 copies. At i = 1 the joint copy goes to
                    // res[1], and res[0] and res[2] take the first and last original copies.
                    res[s][(i + 1) / 2] = shape;
                }

                if (!closed[s])
                {
                    res[s][0] = shapes[s][0];
                    res[s][res[s].Length - 1] = shapes[s].Last();
                }
            }

            return res;
        }

        public MeshData TriangulatePolygon(LineData holes)
        {
            // Polygons to create
            List<Polygon> polys = new List<Polygon>();

            // Vertices to create
            List<Vertex> verts = new List<Vertex>();

            // Triangle indices
            List<int> points = new List<int>();

            // Holes
            var holeBoundaries = new HashSet<List<Vector3>>();

            if (holes != null)
            {
                foreach (LineStrip line in holes.Lines)
                {
                    // Generate outer and inner edges
                    var boundary = new List<Vector3>();
                    // A closed strip's repeated last index is left out, so the boundary does not
                    // list its first point twice.
                    int numPoints = line.Count - (line.Closed ? 1 : 0);
                    var indices = line.Indices;

                    for (int j = 0; j < numPoints; j++)
                    {
                        boundary.Add(holes.m_Vertices[indices[j]].Position);
                    }

                    holeBoundaries.Add(boundary);
                }
            }

            for (int i = 0; i < m_Lines.Length; i++)
            {
                LineStrip line = m_Lines[i];
                var lineIndices = line.Indices;
                int numPoints = line.Count - (line.Closed ? 1 : 0);
                var vertexBoundary = new List<Vector3>();

                for (int j = 0; j < numPoints; j++)
                {
                    vertexBoundary.Add(m_Vertices[lineIndices[j]].Position);
                }

                // Normalize points
                var restoreTransform = NormalizePolygon(vertexBoundary, holeBoundaries);

                HashSet<List<MyVector2>> normalizedHoleBoundaries = new HashSet<List<MyVector2>>();

                var boundary = vertexBoundary.ConvertAll(point => new MyVector2(point.x, point.y));
                // The normalizer is built from the outer boundary and also used for the holes, so
                // both share one 2D frame.
                var normalizerB = new Normalizer2(boundary);
                boundary = normalizerB.Normalize(boundary);

                foreach (var holeBoundary in holeBoundaries)
                {
                    var holeVertBoundary = holeBoundary.ConvertAll(point => new MyVector2(point.x, point.y));
                    normalizedHoleBoundaries.Add(normalizerB.Normalize(holeVertBoundary));
                    // Holes are moved back to their original positions right after use, so the
                    // next strip's NormalizePolygon starts from the real positions again.
                    UnNormalizePolygon(holeBoundary, restoreTransform);
                }

                // The Habrador constrained Delaunay routine triangulates the boundary with the
                // holes cut out. The result is then scaled back out of the normalized frame.
                var halfData = _Delaunay.ConstrainedBySloan(null, boundary, normalizedHoleBoundaries, true, new HalfEdgeData2());

                halfData = normalizerB.UnNormalize(halfData);

                var triangles = HelpMethods.OrientTrianglesClockwise(_TransformBetweenDataStructures
                    .HalfEdge2ToTriangle2(halfData));

                // Vertices -> (triangulated) vertices
                Dictionary<MyVector2, int> connectionDictionary = new Dictionary<MyVector2, int>();

                foreach (var t in triangles)
                {
                    polys.Add(new Polygon(PolygonType.Triangle, points.Count, 3));

                    if (connectionDictionary.ContainsKey(t.p1))
                    {
                        points.Add(connectionDictionary[t.p1]);
                    }
                    else
                    {
                        connectionDictionary[t.p1] = verts.Count;
                        points.Add(verts.Count);
                        var localP1 = (Vector3) t.p1.ToVector2();
                        // Triangulated 2D points get z = 0 and are carried back to their original
                        // 3D plane through restoreTransform.
                        verts.Add(new Vertex(restoreTransform.MultiplyPoint(localP1)));
                    }

                    if (connectionDictionary.ContainsKey(t.p2))
                    {
                        points.Add(connectionDictionary[t.p2]);
                    }
                    else
                    {
                        connectionDictionary[t.p2] = verts.Count;
                        points.Add(verts.Count);
                        var localP2 = (Vector3) t.p2.ToVector2();
                        verts.Add(new Vertex(restoreTransform.MultiplyPoint(localP2)));
                    }

                    if (connectionDictionary.ContainsKey(t.p3))
                    {
                        points.Add(connectionDictionary[t.p3]);
                    }
                    else
                    {
                        connectionDictionary[t.p3] = verts.Count;
                        points.Add(verts.Count);
                        var localP3 = (Vector3) t.p3.ToVector2();
                        verts.Add(new Vertex(restoreTransform.MultiplyPoint(localP3)));
                    }
                }
            }

            MeshData mesh = new MeshData(verts.ToArray(), polys.ToArray(), points.ToArray());
            return mesh;
        }

        private Matrix4x4 NormalizePolygon(List<Vector3> points, HashSet<List<Vector3>> holes)
        {
            // Make sure the plane is normalized so it work properly in 2D
            Vector3 normal = Vector3.Cross(points[1] - points[0], points[2] - points[0]);
            normal.Normalize();
            Quaternion rotation;

            if (normal == Vector3.forward)
            {
                rotation = Quaternion.identity;
            }
            else
            {
                rotation = Quaternion.FromToRotation(normal, Vector3.forward);
            }

            // After the rotation, subtracting the first point's z moves the whole plane onto z =
            // 0.
            var worldTransform = Matrix4x4.TRS(
                -new Vector3(0, 0, (rotation * points[0]).z),
                rotation,
                Vector3.one
            );

            for (int i = 0; i < points.Count; i++)
            {
                points[i] = worldTransform.MultiplyPoint(points[i]);
            }

            foreach (var hole in holes)
            {
                for (int i = 0; i < hole.Count; i++)
                {
                    hole[i] = worldTransform.MultiplyPoint(hole[i]);
                }
            }

            return worldTransform.inverse;
        }

        private void UnNormalizePolygon(List<Vector3> points, Matrix4x4 restoreTransform)
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = restoreTransform.MultiplyPoint(points[i]);
            }
        }

        /// <summary>
        /// Merges this one with many line datas.
        /// </summary>
        /// <param name="data">Line datas to merge.</param>
        /// <returns>Merged geometry.</returns>
        protected override GeometryData MergeData(IEnumerable<GeometryData> data)
        {
            List<Vertex> vertices = new List<Vertex>();
            List<LineStrip> lines = new List<LineStrip>();

            // This geometry is cloned before merging so that its own arrays are left untouched.
            LineData geo = Clone() as LineData; // Prevent corruption
            vertices.AddRange(geo.GetVertices());
            lines.AddRange(geo.m_Lines);

            int offset = vertices.Count;

            // Inputs that are not LineData are skipped. Each kept input is cloned, so its indices
            // can be shifted without changing the source.
            foreach (GeometryData g in data)
            {
                if (!(g is LineData))
                {
                    continue;
                }

                geo = g.Clone() as LineData;
                vertices.AddRange(geo.GetVertices());

                for (int i = 0; i < geo.m_Lines.Length; i++)
                {
                    int[] indices = geo.m_Lines[i].Indices;

                    for (int j = 0; j < indices.Length; j++)
                    {
                        // Example: when earlier data holds 7 vertices, an index of 2 in this input
                        // becomes 9.
                        indices[j] += offset;
                    }
                }

                lines.AddRange(geo.m_Lines);
                offset = vertices.Count;
            }

            return new LineData(vertices.ToArray(), lines.ToArray());
        }

        public override void RenderData(Transform t = null)
        {
            var material = VisualNodeSettings.Settings.LineMaterial;
            if (material)
            {
                // The shared line material is set to white before drawing.
                material.color = Color.white;
            }

            // DrawMesh queues the cached line mesh for this frame, using the transform's
            // local-to-world matrix or the identity when none is given.
            Graphics.DrawMesh(
                GetLineMesh(),
                t ? t.localToWorldMatrix : Matrix4x4.identity,
                material,
                0
            );

            RenderVertexData(t, false);
        }
    }
}
