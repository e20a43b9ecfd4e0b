using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
    /// <summary>
    /// The primitive box is a Houdini-Lite node used to generate a mesh cube with a specified size (in all 3 dimensions), center point and number of segments for more complex primitives subdividing the cube.
    /// </summary>
    [Node(false, "Primitive/Box", new Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Creates a 3D box mesh with a size, center and segments.")]
    public class NodePrimitiveBox : BaseNode
    {
        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData)), SerializeField]
        private ValueConnectionKnob m_DataOut;
        
        /// <summary>
        /// The size of the box (accessible as a serializable field for quick changes).
        /// </summary>
        [SerializeField, RegisterParameter("Size", "The size of the box in each axis direction.")]
        private Vector3Parameter m_Size;        
        
        /// <summary>
        /// The center position of the box (accessible as a serializable field for quick changes).
        /// </summary>
        [RegisterParameter("Center", "The offset from the origin."), SerializeField]
        private Vector3Parameter m_Center;       
        
        /// <summary>
        /// The number of segments per side (accessible as a serializable field for quick changes).
        /// A segment value of (1, 2, 4) for example would result in 1 segment on the side normal to the X-Axis, 2 segments on the side normal to the Y-Axis and 4 segments on the sude normal to the Z-Axis
        /// </summary>
        [RegisterParameter("Segments", "The number of segments for each axis direction."), SerializeField]
        private Vector3IntParameter m_Segments;      

        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Box"; } }

        protected override void Initialize()
        {
            base.Initialize();

            m_Size = m_Size ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.one);
            m_Center = m_Center ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
            m_Segments = m_Segments ?? ScriptableObject.CreateInstance<Vector3IntParameter>().Initialize(this).SetInitialValue(Vector3Int.one);
            // GetVertices divides by each segment count, so every axis needs at least one segment.
            m_Segments.SetMinValue(Vector3Int.one);
        }

        /// <summary>
        /// Resets the <see cref="MeshData"/> every frame in
        /// the <see cref="GUIScene"/> and it's geometry
        /// by calling the appropriate functions in the
        /// respective objects.
        /// </summary>
        /// <returns>
        /// A boolean signifying whether or not the node
        /// was calculated. This is mainly used internally,
        /// but can be used to see if the node was not calculated.
        /// </returns>
        public override bool Calculate()
        {
            Vector3[] verts = GetVertices();
            List<int> indices = new List<int>();
            Polygon[] quads = GetQuads(indices);
            // Faces share edge and corner positions. Those duplicates are merged, and the polygon
            // indices are remapped.
            CleanupDoubleVerts(ref verts, ref quads);

            // Every polygon refers to a 4-entry range in the shared indices list built by
            // GetQuads.
            MeshData meshData = new MeshData(Array.ConvertAll(verts, v => new Vertex(v)), quads, indices.ToArray());

            m_DataOut.SetValue(meshData);
            SetResult(meshData);
            return true;
        }

        //Creates the actual geometry
        private Vector3[] GetVertices()
        {
            Vector3Int segments = m_Segments;
            Vector3 size = m_Size;
            Vector3 offset = m_Center;

            Vector3Int vertexSegs = segments + Vector3Int.one;
            // Each face pair has (a+1)(b+1) vertices per face, times 2 faces. Segments (1,1,1)
            // give (4+4+4)*2 = 24 vertices, which merge to 8 corners.
            Vector3[] verts = new Vector3[(vertexSegs.x * vertexSegs.y + vertexSegs.x * vertexSegs.z + vertexSegs.y*vertexSegs.z) * 2];

            //Loop through each plane (X/Y/Z-Axis) and generate vertices
            for (int xAxis = 0; xAxis < vertexSegs.x; xAxis++)
            {
                for (int zAxis = 0; zAxis < vertexSegs.z; zAxis++)
                {
                    // Grid positions run from -0.5 to 0.5. With segments.x = 2 they are -0.5, 0
                    // and 0.5, scaled by size and shifted by the center.
                    float xPos = ((float)xAxis / segments.x) - 0.5f;
                    float zPos = ((float)zAxis / segments.z) - 0.5f;

                    // Row-major with stride vertexSegs.z. This must match the stride segments2 + 1
                    // used in GetSidePolygons.
                    verts[(xAxis * vertexSegs.z) + zAxis] = new Vector3(xPos * size.x, size.y / 2, zPos * size.z) + offset;
                }
            }

            int numSideVerts = vertexSegs.x * vertexSegs.z;
            for (int i = 0; i < numSideVerts; i++)
            {
                int offsetIndex = numSideVerts + i;
                // The second face is a copy of the first, moved across the box by the full size on
                // that axis.
                verts[offsetIndex] = verts[i];
                verts[offsetIndex].y -= size.y;
            }

            // The next face pair starts after both faces of the previous one.
            int lastIndexOffset = numSideVerts * 2;
            // Y-Axis
            for (int yAxis = 0; yAxis < vertexSegs.y; yAxis++)
            {
                for (int zAxis = 0; zAxis < vertexSegs.z; zAxis++)
                {
                    float yPos = ((float)yAxis / segments.y) - 0.5f;
                    float zPos = ((float)zAxis / segments.z) - 0.5f;

                    verts[(yAxis * vertexSegs.z) + zAxis + lastIndexOffset] = new Vector3(-size.x / 2, yPos * size.y, zPos * size.z) + offset;
                }
            }

            numSideVerts = vertexSegs.y * vertexSegs.z;
            for (int i = 0; i < numSideVerts; i++)
            {
                int offsetIndex = numSideVerts + i;
                verts[offsetIndex + lastIndexOffset] = verts[i + lastIndexOffset];
                verts[offsetIndex + lastIndexOffset].x += size.x;
            }

            lastIndexOffset += numSideVerts * 2;
            // Z-Axis
            for (int xAxis = 0; xAxis < vertexSegs.x; xAxis++)
            {
                for (int yAxis = 0; yAxis < vertexSegs.y; yAxis++)
                {
                    float xPos = ((float)xAxis / segments.x) - 0.5f;
                    float yPos = ((float)yAxis / segments.y) - 0.5f;

                    verts[(xAxis * vertexSegs.y) + yAxis + lastIndexOffset] = new Vector3(xPos * size.x, yPos * size.y, -size.z / 2) + offset;
                }
            }

            numSideVerts = vertexSegs.x * vertexSegs.y;
            for (int i = 0; i < numSideVerts; i++)
            {
                int offsetIndex = numSideVerts + i;
                verts[offsetIndex + lastIndexOffset] = verts[i + lastIndexOffset];
                verts[offsetIndex + lastIndexOffset].z += size.z;
            }

            return verts;
        }

        // Creates the actual geometry.
        private Polygon[] GetQuads(List<int> indices)
        {
            Vector3Int segments = m_Segments;
            Polygon[][] polys = new Polygon[3][] {
                GetSidePolygons(segments.x, segments.z, 0, indices),
                null, null
            };

            // These start offsets must follow the same block order and sizes as GetVertices: X/Z
            // faces, then Y/Z, then X/Y.
            int startIndex = (segments.x + 1) * (segments.z + 1) * 2;
            polys[1] = GetSidePolygons(segments.y, segments.z, startIndex, indices);

            startIndex += (segments.y + 1) * (segments.z + 1) * 2;
            polys[2] = GetSidePolygons(segments.x, segments.y, startIndex, indices);

            return polys.SelectMany(inner => inner).ToArray();
        }

        //Create 2 sides (inside and outside) of a plane mesh with the specified number of segments
        private Polygon[] GetSidePolygons(int segments1, int segments2, int offset, List<int> indices)
        {
            Polygon[] polys = new Polygon[segments1 * segments2 * 2];
            int[] tempInds = new int[4];

            int index = 0;
            int numVerts = (segments1 + 1) * (segments2 + 1);
            for (int j = 0; j < 2; j++)
            {
                int sideStartIndex = (numVerts * j) + offset;
                for (int i = 0; i < segments1; i++)
                    for (int k = 0; k < segments2; k++)
                    {
                        // Corners (i,k), (i,k+1), (i+1,k+1), (i+1,k). With segments2 = 1 the first
                        // quad is 0, 1, 3, 2.
                        tempInds[0] = i * (segments2 + 1) + k + sideStartIndex;
                        tempInds[1] = i * (segments2 + 1) + k + 1 + sideStartIndex;
                        tempInds[2] = i * (segments2 + 1) + k + (segments2 + 2) + sideStartIndex;
                        tempInds[3] = i * (segments2 + 1) + k + (segments2 + 1) + sideStartIndex;

                        // The polygon's range begins at indices.Count, which is read before
                        // AddRange appends its four entries.
                        Polygon poly = new Polygon(PolygonType.Quad, indices, indices.Count, 4);
                        indices.AddRange(tempInds);
                        polys[index++] = poly;

                        // The second face of each pair looks the opposite way, so its winding is
                        // reversed.
                        if (j % 2 == 1)
                            poly.FlipTriangles();
                    }
            }

            return polys;
        }

        //Finds indices pointing to the same point in space and removes them, while updating the pointing indices
        private void CleanupDoubleVerts(ref Vector3[] verts, ref Polygon[] polys)
        {
            var verticesList = new List<Vector3>(verts);
            // Positions merge only on exact equality. Positions that differ by float noise stay
            // separate.
            Dictionary<Vector3, int> existingVerts = new Dictionary<Vector3, int>();
            int[] indToCleanedInd = new int[verts.Length];
            int ind = 0;
            // i walks the shrinking list while ind walks the original array. [A,B,A,C] becomes
            // [A,B,C] with the map [0,1,0,2].
            for (int i = 0; i < verticesList.Count; i++)
            {
                if (!existingVerts.ContainsKey(verts[ind]))
                {
                    existingVerts.Add(verts[ind], i);
                    indToCleanedInd[ind] = i;
                }
                else
                {
                    indToCleanedInd[ind] = existingVerts[verts[ind]];
                    verticesList.RemoveAt(i--);
                }

                ind++;
            }
            verts = verticesList.ToArray();
            foreach (Polygon poly in polys)
            {
                for (int i = 0; i < poly.Indices.Count; i++)
                    poly.SetIndex(i, indToCleanedInd[poly.Indices[i]]);
            }
        }

        /// <summary>
        /// Override this to draw a node inspector inside the input/output fields.
        /// </summary>
        protected override void DrawNodeInspector()
        {
            m_Size.Field("Size");
            m_Center.Field("Center");
            m_Segments.Field("Segments");
        }
    }
}
