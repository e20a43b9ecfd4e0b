using System.Linq;
using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
	/// <summary>
    /// The primitive circle node is a Houdini-Lite node used to generate Line meshes (oval shape in 2 axes) with specified center points, sizes and segments.
	/// </summary>
    [Node(false, "Primitive/Circle", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Creates a 2D oval shape around a center point.")]
    public class NodePrimitiveCircle : BaseNode
    {
        [SerializeField, ValueConnectionKnob("Out", Direction.Out, typeof(LineData))]
        protected ValueConnectionKnob m_DataOut;

        /// <summary>
        /// The number of segments in the circle (accessible as a serializable field for quick changes).
        /// </summary>
        [RegisterParameter("Segments", "The number of segments in the circle, the more segments, the cleaner the end result."), SerializeField]
        IntParameter m_NumSegments;       
        
        /// <summary>
        /// The center position of the circle (accessible as a serializable field for quick changes).
        /// </summary>
        [RegisterParameter("Center", "Offset from the origin."), SerializeField]
        Vector3Parameter m_Center;     
        
        /// <summary>
        /// The radius of the circle (accessible as a serializable field for quick changes).
        /// </summary>
        [RegisterParameter("Radius", "The radius in 2 axes, setting 1 axis different from the other creates an oval shape."), SerializeField]
        Vector2Parameter m_Radius;

        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Circle"; } }

        protected override void Initialize()
        {
            base.Initialize();
				
			// The null-coalescing keeps a parameter restored from serialization; only a new node
			// gets the default of 16 segments.
			m_NumSegments = m_NumSegments ?? ScriptableObject.CreateInstance<IntParameter>().Initialize(this).SetInitialValue(16);
			// The minimum is applied on every initialize, including restored parameters. Fewer
			// than 3 points cannot enclose an area.
			m_NumSegments.SetMinValue(3);
			m_Center = m_Center ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
            m_Radius = m_Radius ?? ScriptableObject.CreateInstance<Vector2Parameter>().Initialize(this).SetInitialValue(Vector2.one);
        }

        /// <summary>
        /// Resets the <see cref="LineData"/> every frame in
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
			LineData circle = GetCircle();
			
			// The knob is checked before use, but the result is stored either way.
			if (m_DataOut)
				m_DataOut.SetValue(circle);
			SetResult(circle);
            return true;
        }

        /// <summary >
        /// Override this to draw a node inspector inside
        /// the input/output fields.
        /// </summary >
        protected override void DrawNodeInspector()
        {
            m_Radius.Field("Radius");
            m_Center.Field("Center");
            m_NumSegments.Field("Segments");
        }
		
		//Create the actual geometry here
		private LineData GetCircle()
		{
			Vector2 radius = m_Radius;
			Vector3 offset = m_Center;
            
            Vertex[] verts = new Vertex[m_NumSegments];
			// This holds one more index than there are vertices, so the last slot can point back
			// to the first vertex and close the loop.
			int[] vertIndices = new int[verts.Length + 1];
			for (int rawIndex = 0; rawIndex < verts.Length; rawIndex++)
			{
				// The angle runs from 0 up to, but not including, 2π. For example, 16 segments
				// step by 22.5° and the last vertex sits at 337.5°. No duplicate vertex is made at
				// 360°.
				float angle = Mathf.PI * 2 * ((float) rawIndex / verts.Length);

                float xPos = Mathf.Cos(angle) * radius.x;
                // radius.y scales Z, not Y, so the oval lies flat in the XZ plane at height 0
                // before the offset is added.
                float zPos = Mathf.Sin(angle) * radius.y;
                verts[rawIndex] = new Vertex(new Vector3(xPos, 0, zPos) + offset);
				vertIndices[rawIndex] = rawIndex;
			}
			// This repeats vertex 0 at the end so the line ends where it started.
			vertIndices[vertIndices.Length-1] = 0;

			return new LineData(verts, new[] { vertIndices });
		}
    }
}
