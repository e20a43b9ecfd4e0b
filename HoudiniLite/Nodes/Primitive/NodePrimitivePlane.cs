using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
	/// <summary>
    /// The primitive plane node is a Houdini-Lite node used to generate a mesh plane with a specified size, center point and number of segments.
	/// </summary>
    [Node(false, "Primitive/Plane", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Creates a 2D plane mesh.")]
    public class NodePrimitivePlane : BaseNode
    {
        [SerializeField, ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        private ValueConnectionKnob m_DataOut;
        
        /// <summary>
        /// The size of the plane (accessible as a serializable field for quick changes). 
        /// </summary>
        [SerializeField, RegisterParameter("Size", "The size of the plane in each direction.")]
        private Vector2Parameter m_Size;      
        
        /// <summary>
        /// The center position of the plane (accessible as a serializable field for quick changes).  
        /// </summary>
        [SerializeField, RegisterParameter("Center", "The offset from the origin.")]
        private Vector3Parameter m_Center;      
        
        /// <summary>
        /// The number of segments per side of the plane. A segment value of (4, 8) for example would result in 2 triangles (a quad consists of 2 triangles) on the axis normal
        /// to the X-Axis and 4 triangles on the axis normal to the Z-Axis in total. (accessible as a serializable field for quick changes)
        /// </summary>
        [SerializeField, RegisterParameter("Segments", "The number of divisions in each direciton.")]
        private Vector2IntParameter m_Segments;
        
        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Plane"; } }

        protected override void Initialize()
        {
            base.Initialize();

            m_Size = m_Size ?? ScriptableObject.CreateInstance<Vector2Parameter>().Initialize(this).SetInitialValue(Vector2.one);
            m_Center = m_Center ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
            m_Segments = m_Segments ?? ScriptableObject.CreateInstance<Vector2IntParameter>().Initialize(this).SetInitialValue(Vector2Int.one);
            // The minimum of (1, 1) keeps GetVertices from dividing by zero and GetQuads from
            // producing no polygons.
            m_Segments.SetMinValue(Vector2Int.one);
            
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
            Vertex[] verts = GetVertices();
            List<int> indices = new List<int>();
            // GetQuads fills the shared index list, so the list must be converted to an array only
            // after this call.
            Polygon[] quads = GetQuads(indices);
            MeshData meshData = new MeshData(verts, quads, indices.ToArray());

            m_DataOut.SetValue(meshData);
            SetResult(meshData);

            return true;
        }

        private Vertex[] GetVertices()
        {
            Vector2Int segments = m_Segments;
            Vector3 offset = m_Center;
            Vector2 size = m_Size;
            
            // There is one more vertex per side than segments. For example, segments (2, 3) give a
            // 3 × 4 grid, which is 12 vertices.
            Vector2Int vertexSegs = segments + Vector2Int.one;
            Vertex[] verts = new Vertex[vertexSegs.x * vertexSegs.y];

            for (int x = 0; x < vertexSegs.x; x++)
            {
                for (int z = 0; z < vertexSegs.y; z++)
                {
                    // The fraction runs from 0 to 1, and subtracting 0.5 centers the plane on the
                    // offset. For example, a size of 2 spans -1 to 1.
                    float xPos = ((float)x / segments.x) - 0.5f;
                    float zPos = ((float)z / segments.y) - 0.5f;
                    // Vertices are stored by x row with (segments.y + 1) per row. GetQuads
                    // computes its corner indices from this layout.
                    verts[(x * vertexSegs.y) + z] = new Vertex(new Vector3(xPos * size.x, 0, zPos * size.y) + offset);
                }
            }

            return verts;
        }

        private Polygon[] GetQuads(List<int> indices)
        {
            Vector2IntParameter segments = m_Segments;
            Polygon[] polygons = new Polygon[segments.x * segments.y];
            int[] tempQuadInds = new int[4];
            int polygonIndex = 0;

            for (int x = 0; x < segments.x; x++)
                for (int z = 0; z < segments.y; z++)
                {
                    // With n = segments.y + 1 vertices per row, the corners are (x, z), (x, z+1),
                    // (x+1, z+1) and (x+1, z). For segments (1, 1) that is 0, 1, 3, 2.
                    tempQuadInds[0] = (x * (segments.y + 1)) + z;
                    tempQuadInds[1] = (x * (segments.y + 1)) + z + 1;
                    tempQuadInds[2] = (x * (segments.y + 1)) + z + (segments.y + 2);
                    tempQuadInds[3] = (x * (segments.y + 1)) + z + (segments.y + 1);
                    // Each polygon stores its start offset in the shared list, so the count has to
                    // be read before the four indices are appended.
                    int indicesIndex = indices.Count;
                    polygons[polygonIndex++] = new Polygon(PolygonType.Quad, indicesIndex, 4);
                    // AddRange copies the values, so the same temporary array can be reused for
                    // every quad.
                    indices.AddRange(tempQuadInds);
                }

            return polygons;
        }

        /// <summary >
        /// Override this to draw a node inspector inside
        /// the input/output fields.
        /// </summary >
        protected override void DrawNodeInspector()
        {
            m_Size.Field("Size");
            m_Center.Field("Center");
            m_Segments.Field("Segments");
        }
    }
}
