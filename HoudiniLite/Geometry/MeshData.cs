/*
 * Holds polygon geometry in which each polygon views a segment of one shared index array,
 * m_Indices, over the base class's vertices, and turns it into Unity meshes and new geometry.
 * GetMesh builds a cached triangle mesh with one vertex per triangle corner. UpdateNormals then
 * averages those corner normals per original vertex, within matching smoothing-group bits, and
 * SmoothMesh assigns those bits by flooding across edge-adjacent polygons with similar face
 * normals. GetEdgeMesh builds a cached line mesh over the shared positions. RemovePoints, Extrude,
 * MergeData and Clone lay out a fresh index array, and every polygon's segment must then be bound
 * to it through Polygon.Initialize, which the constructor does.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace HoudiniLite
{
    public class MeshData : GeometryData
    {
        /// <summary>
        /// Each polygon selects Count entries of m_Indices starting at its Offset, and those
        /// entries are indices into m_Vertices.
        /// </summary>
        [SerializeField]
        private Polygon[] m_Polygons;
        /// <summary>
        /// Backing array for every polygon segment; code that replaces it must call Initialize on
        /// each polygon afterwards, or their segments keep reading the previous array.
        /// </summary>
        [SerializeField]
        private int[] m_Indices;

        /// <summary>
        /// Filled by the first GetMesh call; nothing in this class clears it, so later calls return
        /// that same mesh.
        /// </summary>
        private Mesh m_Mesh;
        /// <summary>
        /// Same caching for the line mesh from GetEdgeMesh.
        /// </summary>
        private Mesh m_EdgeMesh;

        /// <summary>
        /// Returns the Unity Mesh representation of the HoudiniLite mesh.
        /// Does not return edges.
        /// </summary>
        public Mesh GetMesh()
        {
            // The early return makes the build below run at most once per instance.
            if (m_Mesh)
                return m_Mesh;

            if (!m_Mesh)
            {
                m_Mesh = new Mesh { name = "Mesh data" };
            }

            Polygon[] polys = GetPolygons();

            // count is a number of triangle corners, not triangles: each polygon contributes
            // (Count - 2) * 3, so a quad gives 6 and a five-point fan gives 9.
            int count = GetNumTriangles();
            int[] indices = new int[count];
            // For each corner, the original vertex it was copied from; UpdateNormals uses this to
            // find corners that share a vertex.
            int[] remappingForNormals = new int[count];

            // Every corner gets its own position entry, so no two triangles share a mesh vertex
            // and each corner can carry its own normal.
            Vector3[] positions = new Vector3[count];

            // One smoothing-group bitmask per output triangle.
            int[] primToSmoothing = new int[count / 3];

            int triCount = 0;
            // Split up the vertices for all the triangles
            for (int i = 0; i < polys.Length; i++)
            {
                // Corner indices of this polygon's triangles, three per triangle, already pointing
                // into m_Vertices.
                int[] trisForThisPoly = polys[i].GetTriangles();
                for (int j = 0; j < trisForThisPoly.Length / 3; j++)
                {
                    int tri = triCount;                 // Index of this triangle
                    int j3 = tri * 3;                   // index of the first corner of this triangle
                    int j3Poly = j * 3;                 // index of the same triangle in thiss polygon's triangle list

                    // Update positions
                    {
                        int pt1Index = trisForThisPoly[j3Poly];
                        int pt2Index = trisForThisPoly[j3Poly + 1];
                        int pt3Index = trisForThisPoly[j3Poly + 2];

                        positions[j3] = m_Vertices[pt1Index].Position;
                        positions[j3 + 1] = m_Vertices[pt2Index].Position;
                        positions[j3 + 2] = m_Vertices[pt3Index].Position;
                    }

                    {
                        // Update triangle index
                        indices[j3] = j3;
                        // Because every corner has its own vertex, the index buffer is simply 0,
                        // 1, 2 up to count - 1.
                        indices[j3 + 1] = j3 + 1;
                        indices[j3 + 2] = j3 + 2;

                        // Update remapping
                        remappingForNormals[j3] = trisForThisPoly[j3Poly];
                        remappingForNormals[j3 + 1] = trisForThisPoly[j3Poly + 1];
                        remappingForNormals[j3 + 2] = trisForThisPoly[j3Poly + 2];
                    }

                    // All triangles of one polygon take that polygon's smoothing bitmask.
                    primToSmoothing[triCount] = polys[i].SmoothingGroup;

                    triCount++;
                }
            }

            // Update the mesh data
            m_Mesh.indexFormat = positions.Length > 65535 ? 
                IndexFormat.UInt32 : IndexFormat.UInt16;
            
            // UInt32 is chosen above when there are more than 65535 corners, because the indices
            // run up to count - 1 and 16-bit indices can't hold larger values; the format is set
            // before vertices and triangles are assigned.
            m_Mesh.vertices = positions;
            m_Mesh.triangles = indices;
            
            // Normals are computed after positions and triangles are in the mesh, since
            // UpdateNormals starts from Unity's recalculated normals.
            UpdateNormals(m_Mesh, primToSmoothing, remappingForNormals);
            
            return m_Mesh;
        }
        /// <summary>
        /// Turns the flat per-corner normals into smoothed ones: a corner's normal becomes the
        /// average of the normals of all corners copied from the same original vertex whose
        /// triangle shares at least one smoothing bit with its own.
        /// </summary>
        private void UpdateNormals(Mesh mesh, int[] smoothingGroups, int[] trisRemap)
        {
            // With no vertex shared between triangles, each corner's recalculated normal is its
            // own triangle's face normal.
            mesh.RecalculateNormals();
            Vector3[] normals = mesh.normals;

            // sometimes its 0, need to bail early if its 0.
            if (normals.Length == 0)
                return;

            Vector3[] newNormals = new Vector3[normals.Length];

            // maxIndex is the highest original vertex index used, and it sizes the buckets below.
            int maxIndex = 0;
            for (int i = 0; i < trisRemap.Length; i++)
            {
                if (trisRemap[i] > maxIndex)
                    maxIndex = trisRemap[i];
            }

            // Counting-sort style bucketing: count the corners per original vertex, allocate one
            // exact-sized array per vertex, then fill.
            int[] counts = new int[maxIndex + 1];
            for (int i = 0; i < trisRemap.Length; i++)
            {
                counts[trisRemap[i]]++;
            }

            int[][] sharedTris = new int[maxIndex + 1][];
            for (int i = 0; i < sharedTris.Length; i++)
            {
                sharedTris[i] = new int[counts[i]];
            }

            for (int i = 0; i < trisRemap.Length; i++)
            {
                int index = trisRemap[i];
                // The pre-decrement fills each bucket from its end down to slot 0, leaving every
                // count at zero; sharedTris[v] ends up listing all corners copied from vertex v.
                sharedTris[index][--counts[index]] = i;
            }

            Vector3 averageNormal = new Vector3();
            for (int i = 0; i < trisRemap.Length; i++)
            {
                // Corner i belongs to triangle i / 3, matching the per-triangle layout of the
                // smoothing array.
                int smoothingGroup = smoothingGroups[i / 3];
                int[] instancedIndices = sharedTris[trisRemap[i]];

                // The accumulator is reused across corners, so it is cleared for each one.
                averageNormal.x = averageNormal.y = averageNormal.z = 0f;
                int sharedCount = 0;

                if (smoothingGroup != 0)
                {
                    for (int j = 0; j < instancedIndices.Length; j++)
                    {
                        // Example: original vertex 5 is used by corners 2, 7 and 10, in triangles
                        // 0, 2 and 3 with bitmasks 1, 1 and 2. Corner 2 averages the normals of
                        // corners 2 and 7, while corner 10 matches only itself.
                        if ((smoothingGroup & smoothingGroups[instancedIndices[j] / 3]) != 0)
                        {
                            sharedCount++;
                            averageNormal += normals[instancedIndices[j]];
                        }
                    }

                    // sharedCount is at least 1, because a corner always matches its own nonzero
                    // group, so this never divides by zero.
                    averageNormal /= sharedCount;
                    newNormals[i] = averageNormal;
                }
                else
                {
                    // Group 0 means flat shading: the face normal is kept.
                    newNormals[i] = normals[i];
                }
            }

            mesh.normals = newNormals;
        }

        /// <summary>
        /// Builds a line-topology mesh of every polygon's outline, cached like GetMesh. Unlike
        /// GetMesh it uses the shared vertex positions, so polygon indices are used directly and an
        /// edge shared by two polygons is emitted once for each.
        /// </summary>
        public Mesh GetEdgeMesh()
        {
            if (m_EdgeMesh != null)
                return m_EdgeMesh;

            List<int> edgeSegments = new List<int>();

            for (int i = 0; i < m_Polygons.Length; i++)
            {
                // GetLineSegments expands a strip into index pairs: a triangle's closed outline a,
                // b, c, a becomes a, b, b, c, c, a.
                edgeSegments.AddRange(m_Polygons[i].GetEdge().GetLineSegments());
            }

            m_EdgeMesh = new Mesh { name = "Edge mesh" };
            m_EdgeMesh.indexFormat = edgeSegments.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            m_EdgeMesh.vertices = GetPositions();
            m_EdgeMesh.SetIndices(edgeSegments, MeshTopology.Lines, 0);

            return m_EdgeMesh;
        }

        /// <summary>
        /// Always reports success and hands out the cached face mesh from GetMesh.
        /// </summary>
        public override bool GetGeometryMesh(out Mesh mesh)
        {
            mesh = GetMesh();
            return true;
        }

        public int[] Indices
        {
            get { return m_Indices; }
        }

        /// <summary>
        /// The polygons array is stored, not copied. Initialize rewrites each element in place,
        /// because indexing an array of structs addresses the element itself. This binds each
        /// segment, including ones built over a temporary List, to the final index array.
        /// </summary>
        public MeshData(Vertex[] vertices, Polygon[] polygons, int[] indices)
        {
            m_Vertices = vertices;
            m_Polygons = polygons;
            m_Indices = indices;

            for (int i = 0; i < polygons.Length; i++)
            {
                polygons[i].Initialize(m_Indices);
            }
        }

        /// <summary>
        /// Copying the Polygon structs copies segments that still point at this instance's
        /// m_Indices; the constructor rebinds them to the new indices copy, so index edits on the
        /// clone don't reach this instance.
        /// </summary>
        public override GeometryData Clone()
        {
            int length = m_Polygons.Length;
            Polygon[] polygons = new Polygon[length];
            System.Array.Copy(m_Polygons, 0, polygons, 0, length);

            int[] indices = new int[m_Indices.Length];
            System.Array.Copy(m_Indices, indices, indices.Length);

            return new MeshData(CloneVertices(), polygons, indices);
        }

        /// <summary>
        /// Sums corner counts, three per triangle, not triangle counts.
        /// </summary>
        public int GetNumTriangles()
        {
            return m_Polygons.Sum(p => p.NumTriangles);
        }

        /// <summary>
        /// Flattens every polygon's triangle corners into one array in polygon order, the order
        /// GetMesh also walks, for GetRandomPointsInternal to sample from.
        /// </summary>
        private int[] GetTriangles()
        {
            var triArrays = System.Array.ConvertAll(m_Polygons, poly => poly.GetTriangles());
            int[] triangles = new int[GetNumTriangles()];
            int index = 0;
            for (int i = 0; i < triArrays.Length; i++)
            {
                for (int j = 0; j < triArrays[i].Length; j++)
                {
                    triangles[index++] = triArrays[i][j];
                }
            }

            return triangles;
        }

        public Polygon[] GetPolygons()
        {
            return m_Polygons;
        }

        public void FlipTriangles()
        {
            // p is a copy of the struct, but its swaps go through its segment into the shared
            // m_Indices, so the reversed winding sticks.
            foreach (var p in m_Polygons)
                p.FlipTriangles();
        }

        /// <summary>
        /// Removes the matching points through the base class, drops every polygon that used any
        /// removed point, and repacks the remaining polygons into a new contiguous index array.
        /// </summary>
        public override void RemovePoints(BoolParameter predicate)
        {
            // Maps each old vertex index to its new one; the check below treats -1 as a removed
            // vertex.
            int[] positionToVertex = RemoveVertices(predicate);

            List<Polygon> newPolyList = new List<Polygon>();
            List<int> newIndices = new List<int>();
            for (int i = 0; i < m_Polygons.Length; i++)
            {
                bool isInvalid = false;
                IndexSegment segment = m_Polygons[i].Indices;
                int segmentCount = segment.Count;
                for (int j = 0; j < segmentCount; j++)
                {
                    if (positionToVertex[segment[j]] == -1)
                    {
                        isInvalid = true;
                        break;
                    }
                }

                if (isInvalid)
                    continue;

                // The new segment starts where its indices are about to be appended; it has no
                // backing array until Initialize runs below, so it must not be indexed before
                // then.
                newPolyList.Add(new Polygon(m_Polygons[i].PolyType, newIndices.Count, segmentCount));
                for (int j = 0; j < segmentCount; j++)
                {
                    newIndices.Add(positionToVertex[segment[j]]);
                }
            }

            m_Polygons = newPolyList.ToArray();
            m_Indices = newIndices.ToArray();

            // Binds every rebuilt segment to the new m_Indices; without this their indexer would
            // have no array to read.
            for (int i = 0; i < m_Polygons.Length; i++)
            {
                m_Polygons[i].Initialize(m_Indices);
            }
        }

        /// <summary>
        /// Picks numPoints surface points, choosing triangles with probability weighted by their
        /// size and then a uniform point inside the chosen one.
        /// </summary>
        protected override Vertex[] GetRandomPointsInternal(int numPoints)
        {
            int[] tris = GetTriangles();
            float[] triangleSizes;
            // Sizes are cross-product magnitudes, which are twice each triangle's area; the
            // constant factor leaves relative weights unchanged.
            CalculateTriangleSizes(tris, out triangleSizes);
            triangleSizes = RandomHelper.CombineWeight(triangleSizes);

            // A mesh with no triangles yields an empty array whatever numPoints is.
            Vertex[] r = new Vertex[tris.Length == 0 ? 0 : numPoints];

            for (int i = 0; i < r.Length; i++)
            {
                // The weighted pick is a triangle number; multiplying by 3 gives the position of
                // its first corner in tris.
                int randIndex = RandomHelper.GetWeightedRandom(triangleSizes) * 3;
                r[i] = new Vertex(GetRandomPoint(tris, randIndex));
            }

            return r;
        }

        /// <summary>
        /// Returns a uniformly distributed point inside the triangle whose corners start at
        /// triIndex.
        /// </summary>
        private Vector3 GetRandomPoint(int[] triangles, int triIndex)
        {
            Vector3 pt1 = m_Vertices[triangles[triIndex]].Position;
            Vector3 pt2 = m_Vertices[triangles[triIndex + 1]].Position;
            Vector3 pt3 = m_Vertices[triangles[triIndex + 2]].Position;

            float r1 = Random.value;
            // The square root compensates for the triangle widening away from pt3; without it,
            // points would bunch up near pt3.
            float r2 = Mathf.Sqrt(Random.value);

            // a lies on edge pt1-pt2, and the result lies on the segment from pt3 to a.
            Vector3 a = Vector3.Lerp(pt1, pt2, r1);
            return Vector3.Lerp(pt3, a, r2);

        }

        private void CalculateTriangleSizes(int[] triangles, out float[] triangleSizes)
        {
            triangleSizes = new float[triangles.Length / 3];

            for (int i = 0; i < triangleSizes.Length; i++)
            {
                int index = i * 3;
                Vector3 edge1 = m_Vertices[triangles[index + 1]].Position - m_Vertices[triangles[index]].Position;
                Vector3 edge2 = m_Vertices[triangles[index + 2]].Position - m_Vertices[triangles[index]].Position;

                triangleSizes[i] = Vector3.Cross(edge1, edge2).magnitude;
            }
        }

        /// <summary>
        /// Moves polygon points along a normal by distance. The default path gives each polygon its
        /// own moved copy of its points; extrudeIndividual instead builds caps and side quads in
        /// GetIndividualExtrusion.
        /// </summary>
        public override GeometryData Extrude(string groupName, FloatParameter distance, bool useNormals, Vector3Parameter direction, int divisions, bool extrudeIndividual, bool flipPolygons, bool keepBack)
        {
            // A zero distance returns a copy, so the caller still receives separate geometry.
            if ((float)distance == 0f)
                return Clone();
            List<Vertex> newVertices = new List<Vertex>();
            List<Polygon> newPolys = new List<Polygon>();
            List<int> newIndices = new List<int>();

            int index = 0;

            foreach (var v in m_Polygons)
            {
                // Each polygon uses its own first-triangle normal, or else every polygon uses the
                // same normalized direction.
                var normal = useNormals ? GetNormal(v) : ((Vector3)direction).normalized;
                int[] indices = new int[v.Indices.Count];
                for (int i = 0; i < indices.Length; i++)
                {
                    int vIndex = v.Indices[i];
                    Vector3 pos = m_Vertices[vIndex].Position;
                    // Points shared by several polygons are copied once per polygon, so the moved
                    // polygons no longer share vertices.
                    newVertices.Add(new Vertex(pos + (float)distance * normal));
                    indices[i] = index++;
                }

                // The polygon keeps its old Offset and Count, and the constructor rebinds it to
                // newIndices, which is filled in polygon order; offsets line up when segments were
                // laid out back to back in that order.
                newPolys.Add(v);
                newIndices.AddRange(indices);
            }

            if (extrudeIndividual)
            {
                return GetIndividualExtrusion((float)distance, divisions, keepBack, useNormals, direction);
            }

            return new MeshData(newVertices.ToArray(), newPolys.ToArray(), newIndices.ToArray());
        }

        /// <summary>
        /// For each polygon, adds divisions rings of copied points, with ring d (from 0) moved by
        /// distance * (d + 1) / divisions along the polygon's normal. It then emits an optional
        /// back cap on the original points, a front cap on the last ring, and one quad per edge per
        /// division joining neighbouring rings.
        /// </summary>
        private MeshData GetIndividualExtrusion(float distance, int divisions, bool keepBack, bool useNormals, Vector3Parameter direction)
        {
            Polygon[] polys = m_Polygons;
            LineStrip[] edgeLines = new LineStrip[m_Polygons.Length];
            Vector3[] polyNormals = new Vector3[m_Polygons.Length];

            for (int j = 0; j < m_Polygons.Length; j++)
            {
                edgeLines[j] = m_Polygons[j].GetEdge();
                polyNormals[j] = useNormals ? GetNormal(m_Polygons[j]) : ((Vector3)direction).normalized;
            }

            // The result keeps every original vertex at its old index and appends the rings after
            // them.
            Vertex[] vertices = CloneVertices();
            var vertexList = new List<Vertex>();
            vertexList.AddRange(vertices);

            List<Polygon> allPolys = new List<Polygon>();
            List<int> newIndices = new List<int>();

            for (int i = 0; i < polys.Length; i++)
            {
                // numPts is where this polygon's first ring starts; point j of ring d sits at
                // numPts + j + d * segmentCount.
                int numPts = vertexList.Count;
                int segmentCount = polys[i].Indices.Count;

                int[] firstLine = new int[polys[i].Indices.Count];
                int[] newBackPts = new int[polys[i].Indices.Count];

                for (int div = 0; div < divisions; div++)
                {
                    for (int j = 0; j < segmentCount; j++)
                    {
                        // Overwritten in each division, so after the loop newBackPts holds the
                        // outermost ring for the front cap.
                        newBackPts[j] = vertexList.Count;
                        if (div == 0)
                            firstLine[j] = polys[i].Indices[j];
                        Vertex oldV = vertices[polys[i].Indices[j]].Clone();
                        oldV.Position += polyNormals[i] * distance * ((div + 1) / (float)divisions);
                        vertexList.Add(oldV);
                    }
                }

                if (keepBack)
                {
                    // The cap is built over the growing newIndices list before its entries are
                    // appended, then flipped. The flip reads and writes those list entries, so the
                    // AddRange must come first; flipping turns the back face away from the
                    // extrusion.
                    Polygon back = new Polygon(polys[i].PolyType, newIndices, newIndices.Count, segmentCount);
                    newIndices.AddRange(firstLine);
                    back.FlipTriangles();
                    allPolys.Add(back);
                }

                // Front cap on the outermost ring, wound like the source polygon.
                Polygon front = new Polygon(polys[i].PolyType, newIndices, newIndices.Count, segmentCount);
                newIndices.AddRange(newBackPts);
                allPolys.Add(front);
                Polygon[] newPolys = new Polygon[polys[i].Indices.Count * divisions];

                for (int div = 0; div < divisions; div++)
                {
                    for (int j = 0; j < polys[i].Indices.Count; j++)
                    {
                        // For division 0 the inner edge uses the polygon's original points, and
                        // later divisions use the previous ring; the modulo closes the loop from
                        // the last point back to the first.
                        int i0 = div < 1 ? polys[i].Indices[j] : numPts + j + (div - 1) * polys[i].Indices.Count;
                        int i1 = div < 1 ? polys[i].Indices[(j + 1) % polys[i].Indices.Count] :
                            numPts + ((j + 1) % segmentCount) + (div - 1) * polys[i].Indices.Count;
                        // Example: a triangle with numPts 10 and divisions 2 has rings 10-12 and
                        // 13-15. Div 1, j 0 gives the quad 10, 11, 14, 13, and div 0, j 2 gives
                        // original point 2, original point 0, 10, 12.
                        int i2 = numPts + ((j + 1) % segmentCount) + div * polys[i].Indices.Count;
                        int i3 = numPts + j + div * polys[i].Indices.Count;

                        newPolys[div * polys[i].Indices.Count + j] = new
                            Polygon(PolygonType.Quad, newIndices.Count, 4);
                        newIndices.Add(i0);
                        newIndices.Add(i1);
                        newIndices.Add(i2);
                        newIndices.Add(i3);
                    }
                }

                allPolys.AddRange(newPolys);
            }

            return new MeshData(vertexList.ToArray(), allPolys.ToArray(), newIndices.ToArray());
        }

        /// <summary>
        /// Unit normal of the polygon's first triangle; its direction follows that triangle's
        /// winding, and a degenerate triangle gives a zero vector.
        /// </summary>
        private Vector3 GetNormal(Polygon poly)
        {
            int[] indices = poly.GetFirstTriangle();
            Vector3 p1 = m_Vertices[indices[0]].Position;
            Vector3 p2 = m_Vertices[indices[1]].Position;
            Vector3 p3 = m_Vertices[indices[2]].Position;

            Vector3 normal = Vector3.Cross(p2 - p1, p3 - p1).normalized;
            return normal;
        }

        public override int[] FusePoints(float snapDist, bool useFastFuse)
        {
            int[] newIndexMap;
            if (useFastFuse)
                newIndexMap = FastFusePoints(snapDist);
            else
                newIndexMap = ReliableFusePoints(snapDist);

            // The fuse methods return a map from old vertex index to new, and every polygon index
            // is rewritten through it; p is a copy, but its segment writes into the shared
            // m_Indices.
            foreach (var p in m_Polygons)
            {
                IndexSegment indices = p.Indices;
                for (int i = 0; i < indices.Count; i++)
                {
                    indices[i] = newIndexMap[indices[i]];
                }
            }

            return newIndexMap;
        }

        /// <summary>
        /// Assigns smoothing-group bits so that connected polygons with similar face normals share
        /// a group. Group i sets bit i mod 32, added to whatever bits a polygon already has.
        /// </summary>
        public void SmoothMesh(float angleDeg)
        {
            Dictionary<EdgeSegment, int> polyEdgeDict = new Dictionary<EdgeSegment, int>();
            HashSet<int>[] polyNeighbors = new HashSet<int>[m_Polygons.Length];
            for (int i = 0; i < polyNeighbors.Length; i++)
            {
                polyNeighbors[i] = new HashSet<int>();
            }

            // Polygons are neighbours when their outlines contain the same undirected point pair.
            // Only the first polygon to claim an edge is stored, so later polygons on that edge
            // link to it but not to each other.
            for (int i = 0; i < m_Polygons.Length; i++)
            {
                LineStrip edge = m_Polygons[i].GetEdge();
                int[] indices = edge.Indices;
                for (int j = 0; j < edge.Count - 1; j++)
                {
                    EdgeSegment edgeSeg = new EdgeSegment(indices[j], indices[j + 1]);

                    if (polyEdgeDict.ContainsKey(edgeSeg))
                    {
                        int polyIndex = polyEdgeDict[edgeSeg];
                        polyNeighbors[i].Add(polyIndex);
                        polyNeighbors[polyIndex].Add(i);
                    }
                    else
                    {
                        polyEdgeDict.Add(edgeSeg, i);
                    }
                }
            }

            Vector3[] faceNormals = new Vector3[m_Polygons.Length];
            for (int i = 0; i < faceNormals.Length; i++)
            {
                int[] triangle = m_Polygons[i].GetFirstTriangle();
                var v1 = m_Vertices[triangle[1]].Position - m_Vertices[triangle[0]].Position;
                var v2 = m_Vertices[triangle[2]].Position - m_Vertices[triangle[1]].Position;
                // Equals the cross of (p1 - p0) and (p2 - p0), because the extra term is parallel
                // to p1 - p0.
                faceNormals[i] = Vector3.Cross(v1, v2).normalized;
            }

            HashSet<int> remainingPolygons = new HashSet<int>();
            for (int i = 0; i < m_Polygons.Length; i++)
            {
                remainingPolygons.Add(i);
            }

            List<HashSet<int>> smoothingGroups = new List<HashSet<int>>();
            // Face normals have unit length, so their dot product is the cosine of the angle
            // between them; for 30 degrees cosAngle is about 0.866.
            float cosAngle = Mathf.Cos(Mathf.Deg2Rad * angleDeg);

            // Each pass removes at least its start polygon from remainingPolygons, so the loop
            // ends with every polygon in exactly one group.
            while (remainingPolygons.Count > 0)
            {
                int start = remainingPolygons.First();
                HashSet<int> newSelection = new HashSet<int>();
                GrowSmoothingSelection(start, remainingPolygons, polyNeighbors, faceNormals, newSelection, cosAngle);
                smoothingGroups.Add(newSelection);
            }

            for (int i = 0; i < smoothingGroups.Count; i++)
            {
                foreach (int poly in smoothingGroups[i])
                {
                    m_Polygons[poly].SetSmoothingGroup(i, true);
                }
            }
        }

        /// <summary>
        /// Flood fill from startPolygon across neighbours whose normal is close to that of the
        /// polygon they were reached from, so a group can bend past the angle overall. Visited
        /// polygons are removed from polygons, which keeps any polygon from being taken twice.
        /// </summary>
        private void GrowSmoothingSelection(int startPolygon, HashSet<int> polygons, HashSet<int>[] neighbors,
            Vector3[] normals, HashSet<int> selection, float cosAngle)
        {
            // A set serves as the work list: duplicates collapse, and the visiting order is
            // whatever First returns.
            HashSet<int> stack = new HashSet<int>();
            stack.Add(startPolygon);
            while (stack.Count > 0)
            {
                int current = stack.First();
                stack.Remove(current);
                polygons.Remove(current);
                selection.Add(current);

                Vector3 currentNormal = normals[current];
                foreach (int other in neighbors[current])
                {
                    if (!polygons.Contains(other))
                        continue;
                    if (Vector3.Dot(currentNormal, normals[other]) > cosAngle)
                        stack.Add(other);
                }
            }
        }

        /// <summary>
        /// Concatenates this mesh with every MeshData in data, skipping other geometry types, into
        /// one new MeshData.
        /// </summary>
        protected override GeometryData MergeData(IEnumerable<GeometryData> data)
        {
            List<int> indices = new List<int>();
            List<Vertex> vertices = new List<Vertex>();
            List<Polygon> polys = new List<Polygon>();

            // Working on clones lets the offsets below be written without touching the source
            // meshes.
            MeshData cast = Clone() as MeshData;

            indices.AddRange(cast.Indices);
            vertices.AddRange(cast.GetVertices());
            polys.AddRange(cast.m_Polygons);

            // Example: if this mesh has 8 vertices and 24 indices, the next mesh's vertex 0
            // becomes 8 and its first segment's Offset becomes 24.
            int vertexOffset = vertices.Count;
            int indexOffset = indices.Count;

            foreach (var d in data)
            {
                if (d is MeshData)
                {
                    cast = d.Clone() as MeshData;
                    vertices.AddRange(cast.GetVertices());
                    for (int i = 0; i < cast.m_Polygons.Length; i++)
                    {
                        // AddOffset must run first: it reads through the segment's current Offset
                        // into the clone's own index array, which AddSegmentOffset would push
                        // past.
                        cast.m_Polygons[i].AddOffset(vertexOffset);
                        cast.m_Polygons[i].AddSegmentOffset(indexOffset);
                    }
                    polys.AddRange(cast.m_Polygons);

                    // These are the clone's indices, already shifted by AddOffset.
                    indices.AddRange(cast.Indices);

                    vertexOffset = vertices.Count;
                    indexOffset = indices.Count;
                }
            }

            // The constructor binds every polygon, original and appended, to the merged index
            // array.
            return new MeshData(vertices.ToArray(), polys.ToArray(), indices.ToArray());
        }

        public override void Mirror(Plane mirrorPlane)
        {
            // A reflection reverses winding, so the triangles are flipped to keep their facing.
            base.Mirror(mirrorPlane);
            FlipTriangles();
        }

        /// <summary>
        /// Draws the cached face mesh, optionally its edges, then the base class's vertex data,
        /// using the transform's local-to-world matrix, or identity when t is null.
        /// </summary>
        public override void RenderData(Transform t = null)
        {
            Material mat = VisualNodeSettings.Settings.MainMaterial;
            Graphics.DrawMesh(GetMesh(), t ? t.localToWorldMatrix : Matrix4x4.identity, mat, 0);
            if (VisualNodeSettings.Settings.DrawEdges)
                RenderEdges(t);
            RenderVertexData(t, false);
        }

        private void RenderEdges(Transform t = null)
        {
            Material lineMat = VisualNodeSettings.Settings.LineMaterial;
            // The color is set on the settings' material itself, so every draw using that material
            // turns black.
            if (lineMat)
                lineMat.color = Color.black;

            Graphics.DrawMesh(GetEdgeMesh(), t ? t.localToWorldMatrix : Matrix4x4.identity, lineMat, 0);
        }

        //
        // Internal structs
        //
        private struct EdgeSegment
        {
            /// <summary>
            /// Endpoints of an edge, in either order.
            /// </summary>
            public int a, b;

            public EdgeSegment(int segmentA, int segmentB)
            {
                a = segmentA;
                b = segmentB;
            }

            public override int GetHashCode()
            {
                // Orders the endpoints so both directions hash alike: (3, 7) and (7, 3) both give
                // (3 << 16) + 7 = 196615. Large indices can collide, which only slows lookups,
                // since Equals decides.
                if (a < b)
                    return (a << 16) + b;

                return (b << 16) + a;
            }

            public override bool Equals(object obj)
            {
                var other = (EdgeSegment)obj;
                // Direction-insensitive equality, matching GetHashCode.
                return (a == other.a && b == other.b) || (a == other.b && b == other.a);
            }
        }
    }
}
