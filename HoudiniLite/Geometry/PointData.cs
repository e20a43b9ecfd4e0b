/*
 * Holds a vertex array and the operations on it that every geometry type shares: cloning, deleting
 * by predicate, transforming, random sampling, fusing nearby points, mirroring and drawing the
 * vertices as a point mesh. GeometryData keeps the shared vertex array and leaves cloning,
 * meshing, extruding, merging and full rendering to subclasses. PointData is the concrete type for
 * bare points; its extrusion turns points into line data. Per-vertex parameters are read through
 * their DataForwarder, which must be given the vertex list and the current index before the
 * parameter is converted to a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace HoudiniLite {

    /// <summary>Abstract class for the concrete geometry types</summary>
    [Serializable]
    public abstract class GeometryData {
        /// <summary>
        /// Serialized with the owning object; subclasses replace the whole array when vertices are
        /// removed or fused.
        /// </summary>
        [SerializeField]
        protected Vertex[] m_Vertices = new Vertex[0];
        /// <summary>
        /// Lazily built by GetPointMesh and reused on later calls.
        /// </summary>
        private Mesh m_PointMesh;

        /// <summary>
        /// Returns the live array itself, so changes a caller makes to it reach this geometry.
        /// </summary>
        public Vertex[] GetVertices() { return m_Vertices; }

        /// <summary>
        /// Each element is copied through CloneTo, so the clone can be edited without touching this
        /// geometry.
        /// </summary>
        public Vertex[] CloneVertices() {
            var clone = new Vertex[m_Vertices.Length];
            for (var i = 0; i < m_Vertices.Length; i++)
                m_Vertices[i].CloneTo(ref clone[i]);
            return clone;
        }

        public Vector3[] GetPositions() {
            return Array.ConvertAll(m_Vertices, v => v.Position);
        }

        /// <summary>
        /// After the first call the cached mesh is returned as it is, without being rebuilt from
        /// the current vertices.
        /// </summary>
        public Mesh GetPointMesh() {
            if (m_PointMesh)
                return m_PointMesh;

            m_PointMesh = new Mesh();
            m_PointMesh.name = "Point data";
            var vertices = Array.ConvertAll(m_Vertices, vert => vert.Position);
            // Each vertex is its own point primitive, so the index buffer is just 0..n-1.
            var indices = new int[vertices.Length];
            for (var i = 0; i < indices.Length; i++) indices[i] = i;
            // 16-bit indices only reach 65535, so a cloud of 70000 points needs the 32-bit format.
            m_PointMesh.indexFormat = vertices.Length > ushort.MaxValue
                ? UnityEngine.Rendering.IndexFormat.UInt32
                : UnityEngine.Rendering.IndexFormat.UInt16;
            m_PointMesh.vertices = vertices;
            m_PointMesh.SetIndices(indices, MeshTopology.Points, 0);
            return m_PointMesh;
        }

        /// <summary>Cloning the underlying data.</summary>
        public abstract GeometryData Clone();

        /// <summary>The geometry data as a <see cref="Mesh"/>.</summary>
        /// <param name="mesh">The resulting mesh.</param>
        /// <returns>true if the mesh represents faces, false if it only points/lines.</returns>
        public abstract bool GetGeometryMesh(out Mesh mesh);

        public abstract void RemovePoints(BoolParameter predicate);

        /// <summary>Delete vertices depending on some predicate.</summary>
        /// <returns>The mapping of old to new indices (-1 for deleted vertices).</returns>
        protected int[] RemoveVertices(BoolParameter predicate) {
            // Indexed by old vertex index. With four vertices and the predicate true only for
            // index 1, the mapping is [0, -1, 1, 2].
            var mapping = new int[m_Vertices.Length];
            var vertices = new List<Vertex>();
            // The predicate is evaluated per vertex, so its forwarder needs the source list and
            // then the index before each cast to bool.
            predicate.DataForwarder.SetVertexList(m_Vertices);
            for (var i = 0; i < m_Vertices.Length; i++) {
                predicate.DataForwarder.SetIndex(i);
                if ((bool)predicate) {
                    mapping[i] = -1;
                    continue;
                }
                mapping[i] = vertices.Count;
                vertices.Add(m_Vertices[i]);
            }

            m_Vertices = vertices.ToArray();
            return mapping;
        }

        public void TransformVertices(Matrix4x4 transform, string groupName = "") {
            // An empty group name means every vertex is transformed.
            var groupCheck = groupName != string.Empty;
            var groupHash = groupName.GetHashCode();
            for (var i = 0; i < m_Vertices.Length; i++)
                if (!groupCheck || m_Vertices[i].GetGroup(groupHash))
                    m_Vertices[i].Position = transform.MultiplyPoint(m_Vertices[i].Position);
        }

        /// <summary>
        /// Translate, rotation and scale may vary per vertex. Each is evaluated at the current
        /// index, and the matrix is rebuilt for each vertex.
        /// </summary>
        public void TransformVertices(Vector3Parameter translate, Vector3Parameter rotation,
                                      Vector3Parameter scale, string groupName = "") {
            var groupCheck = groupName != string.Empty;
            var groupHash = groupName.GetHashCode();
            var translateForwarder = translate.DataForwarder;
            var rotationForwarder = rotation.DataForwarder;
            var scaleForwarder = scale.DataForwarder;
            translateForwarder.SetVertexList(m_Vertices);
            rotationForwarder.SetVertexList(m_Vertices);
            scaleForwarder.SetVertexList(m_Vertices);
            // The forwarders advance in step with the loop, including for vertices skipped by the
            // group test, so index i always reads the values for vertex i.
            translateForwarder.ResetIndex();
            rotationForwarder.ResetIndex();
            scaleForwarder.ResetIndex();
            for (var i = 0; i < m_Vertices.Length; i++) {
                if (!groupCheck || m_Vertices[i].GetGroup(groupHash)) {
                    var m = Matrix4x4.TRS(translate, Quaternion.Euler(rotation), scale);
                    m_Vertices[i].Position = m.MultiplyPoint(m_Vertices[i].Position);
                }
                translateForwarder.NextIndex();
                rotationForwarder.NextIndex();
                scaleForwarder.NextIndex();
            }
        }

        public Vertex[] GetRandomPoints(int numPoints, int seed = 0) {
            // Unity's global random state is saved and restored, so a seeded sample is repeatable
            // for the same seed and does not disturb other users of Random.
            var oldState = Random.state;
            Random.InitState(seed);
            var points = GetRandomPointsInternal(numPoints);
            Random.state = oldState;
            return points;
        }
        protected abstract Vertex[] GetRandomPointsInternal(int numPoints);

        public abstract GeometryData Extrude(string groupName, FloatParameter distance, bool useNormals,
                                             Vector3Parameter direction, int divisions, bool extrudeIndividual,
                                             bool flipPolygons, bool keepBack);

        /// <summary>
        /// Runs in quadratic time. Each vertex joins the group of the first earlier vertex found
        /// within snapDist, which need not be the closest one. With snapDist 0.1 and x positions 0,
        /// 0.05 and 1, the mapping is [0, 0, 1] and the fused points sit at x = 0.025 and x = 1.
        /// </summary>
        protected int[] ReliableFusePoints(float snapDist) {
            var snapDistSqr = snapDist * snapDist;
            var mergedVertices = new List<Vector3>();
            var mergeCounter = new List<int>();
            var mergeMapping = new int[m_Vertices.Length];
            var vertexToIndex = new Dictionary<Vector3, int>();
            for (var vertIndex = 0; vertIndex < m_Vertices.Length; vertIndex++) {
                var mergeIndex = -1;
                for (var compareIndex = 0; compareIndex < vertIndex; compareIndex++) {
                    if (Vector3.SqrMagnitude(m_Vertices[compareIndex].Position
                                             - m_Vertices[vertIndex].Position) <= snapDistSqr) {
                        mergeIndex = mergeMapping[compareIndex];
                        break;
                    }
                }
                if (mergeIndex != -1) {
                    mergeMapping[vertIndex] = mergeIndex;
                    vertexToIndex[m_Vertices[vertIndex].Position] = mergeIndex;
                    // Positions are summed here and divided by the group count after the loop.
                    mergedVertices[mergeIndex] += m_Vertices[vertIndex].Position;
                    mergeCounter[mergeIndex]++;
                } else {
                    var newIndex = mergedVertices.Count;
                    mergeMapping[vertIndex] = newIndex;
                    vertexToIndex[m_Vertices[vertIndex].Position] = newIndex;
                    mergedVertices.Add(m_Vertices[vertIndex].Position);
                    mergeCounter.Add(1);
                }
            }
            // Average all vertices to get resulting position
            for (var i = 0; i < mergedVertices.Count; i++)
                mergedVertices[i] /= mergeCounter[i];

            // Assign the new vertices
            m_Vertices = mergedVertices.ConvertAll(v => new Vertex(v)).ToArray();

            return mergeMapping;
        }

        /// <summary>
        /// Rounds each position to a grid with cell size snapDist and fuses the points that share a
        /// cell. Points closer than snapDist can still stay apart: with snapDist 0.5, x = 0.2
        /// rounds to cell 0 while x = 0.3 rounds to cell 1.
        /// </summary>
        protected int[] FastFusePoints(float snapDist) {
            // Quantize all vertices
            var voxelToIndex = new Dictionary<Vector3, int>();
            var mergeMapping = new int[m_Vertices.Length];
            var snappedVertices = new Vector3[m_Vertices.Length];
            for (var i = 0; i < snappedVertices.Length; i++) {
                var pos = m_Vertices[i].Position;
                snappedVertices[i] = new Vector3(Mathf.Round(pos.x / snapDist),
                                                 Mathf.Round(pos.y / snapDist),
                                                 Mathf.Round(pos.z / snapDist));
            }
            // Find the actual merges
            var newIndex = 0;
            // New indices are handed out in the order in which cells are first met, so the mapping
            // from old to new index keeps the order of first occurrence.
            for (var i = 0; i < snappedVertices.Length; i++) {
                int mergedIndex;
                if (voxelToIndex.TryGetValue(snappedVertices[i], out mergedIndex))
                    mergeMapping[i] = mergedIndex;
                else {
                    voxelToIndex.Add(snappedVertices[i], newIndex);
                    mergeMapping[i] = newIndex++;
                }
            }
            // Merge the vertices by summing them up and storing the resulting count to get the average
            var mergedVertices = new Vertex[newIndex];
            var mergeCounter = new int[newIndex];
            for (var i = 0; i < m_Vertices.Length; i++) {
                mergedVertices[mergeMapping[i]].Position += m_Vertices[i].Position;
                mergeCounter[mergeMapping[i]]++;
            }
            // Average all vertices to get resulting position
            for (var i = 0; i < mergedVertices.Length; i++)
                mergedVertices[i].Position /= mergeCounter[i];

            m_Vertices = mergedVertices;

            return mergeMapping;
        }

        /// <returns>The mapping of new to old indices</returns>
        public abstract int[] FusePoints(float snapDist, bool useFastFuse);

        /// <summary>
        /// Returns null for no inputs. Otherwise the first element decides how the rest are
        /// combined and what type the result has.
        /// </summary>
        public static GeometryData Merge(params GeometryData[] data) {
            if (data.Length == 0)
                return null;
            return data.ElementAt(0).MergeData(data.Skip(1));
        }

        protected abstract GeometryData MergeData(IEnumerable<GeometryData> data);

        /// <summary>
        /// Reflects each point through the plane by removing twice its signed distance along the
        /// normal. For the plane y = 0 with normal up, a point at y = 3 has distance 3 and ends at
        /// y = -3.
        /// </summary>
        public virtual void Mirror(Plane mirrorPlane) {
            for (var i = 0; i < m_Vertices.Length; i++) {
                var dist = mirrorPlane.GetDistanceToPoint(m_Vertices[i].Position);
                m_Vertices[i].Position -= dist * 2 * mirrorPlane.normal;
            }
        }

        /// <summary>
        /// Draws the cached point mesh only if a point material is set and either the caller forces
        /// it or the vertex-drawing setting is on. Without a transform, the identity matrix is
        /// used.
        /// </summary>
        public virtual void RenderVertexData(Transform t = null, bool alwaysDrawPoints = false) {
            var mat = VisualNodeSettings.Settings.PointMaterial;
            if ((alwaysDrawPoints || VisualNodeSettings.Settings.DrawVertices) && (bool)mat)
                Graphics.DrawMesh(GetPointMesh(), t ? t.localToWorldMatrix : Matrix4x4.identity, mat, 0);
        }
        public abstract void RenderData(Transform t = null);

    }

    public class PointData : GeometryData {
        /// <summary>
        /// Points carry no faces, so the point mesh is returned and the result is false.
        /// </summary>
        public override bool GetGeometryMesh(out Mesh mesh) {
            mesh = GetPointMesh();
            return false;
        }

        /// <summary>
        /// Stores the given array without copying it, so the caller and this object share it.
        /// </summary>
        public PointData(Vertex[] vertices) { 
            m_Vertices = vertices;
        }

        public override GeometryData Clone() {
            return new PointData(CloneVertices());
        }
        
        public override void RemovePoints(BoolParameter predicate) {
            RemoveVertices(predicate);
        }

        /// <summary>
        /// Samples with replacement from the existing positions, since Random.Range with int
        /// arguments excludes the upper bound. A geometry with no vertices yields an empty array
        /// whatever numPoints is. Only positions are set on the sampled vertices.
        /// </summary>
        protected override Vertex[] GetRandomPointsInternal(int numPoints) {
            var points = new Vertex[m_Vertices.Length == 0 ? 0 : numPoints];
            for (var i = 0; i < points.Length; i++)
                points[i].Position = m_Vertices[Random.Range(0, m_Vertices.Length)].Position;
            return points;
        }

        public override GeometryData Extrude(string groupName, FloatParameter distance, bool useNormals,
                                             Vector3Parameter direction, int divisions, bool extrudeIndividual,
                                             bool flipPolygons, bool keepBack) {
            // Each extruded point becomes a separate line strip with divisions + 1 vertices in the
            // new LineData. currIndex tracks where each strip's vertices land in the combined
            // list.
            var verts = new List<Vertex>();
            var prims = new List<LineStrip>();
            var groupCheck = groupName != string.Empty;
            var groupHash = groupName.GetHashCode();
            var forwarder = direction.DataForwarder;
            forwarder.SetVertexList(m_Vertices);
            var currIndex = 0;

            for (var i = 0; i < m_Vertices.Length; i++) {
                // Setting the index makes the direction parameter and the group test read the
                // current vertex.
                forwarder.SetIndex(i);
                if (groupCheck && !forwarder.V.GetGroup(groupHash))
                    continue;
                // When normals are requested, bare points use the up axis.
                var dir = useNormals ? Vector3.up : ((Vector3)direction).normalized;
                var idx = new int[divisions + 1];
                for (var div = 0; div <= divisions; div++) {
                    idx[div] = currIndex++;
                    // Evenly spaces the strip from the point to the point plus distance times the
                    // direction. With divisions 2 and distance 1, the offsets are 0, 0.5 and 1.
                    verts.Add(new Vertex(m_Vertices[i].Position
                                         + ((float)div / divisions) * (float)distance * dir));
                }
                prims.Add(new LineStrip(idx));
            }

            return new LineData(verts.ToArray(), prims.ToArray());
        }

        public override int[] FusePoints(float snapDist, bool useFastFuse) {
            return useFastFuse ? FastFusePoints(snapDist) : ReliableFusePoints(snapDist);
        }

        /// <summary>
        /// Every input is cloned first, so the merged result shares no vertex arrays with its
        /// sources. Inputs that are not PointData are skipped.
        /// </summary>
        protected override GeometryData MergeData(IEnumerable<GeometryData> data) {
            var verts = new List<Vertex>();
            var clone = Clone();
            verts.AddRange(clone.GetVertices());
            foreach (var d in data) {
                if (!(d is PointData))
                    continue;
                clone = d.Clone();
                verts.AddRange(clone.GetVertices());
            }
            return new PointData(verts.ToArray());
        }

        /// <summary>
        /// Point geometry has nothing else to show, so its points are drawn even when the
        /// vertex-drawing setting is off.
        /// </summary>
        public override void RenderData(Transform t = null) {
            RenderVertexData(t, true);
        }
    }
}
