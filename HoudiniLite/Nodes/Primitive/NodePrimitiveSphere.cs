using System.Linq;
using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
	/// <summary>
    /// The primitive sphere node is a Houdini-Lite node used to generate a sphere with a specified center point, subdivisions and radius.
	/// </summary>
	[Node(false, "Primitive/Sphere", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Creates a 3D sphere at an offset from the origin.")]
    public class NodePrimitiveSphere : BaseNode
    {
        [SerializeField, ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        protected ValueConnectionKnob m_DataOut;        
        
        /// <summary>
        /// The radius of a sphere (accessible as a serializable field for quick changes).
        /// </summary>
        [SerializeField, RegisterParameter("Radius", "The radius of the sphere.")] 
		private FloatParameter m_Radius;       
         
        /// <summary>
        /// The center of a sphere (accessible as a serializable field for quick changes).
        /// </summary>
        [SerializeField, RegisterParameter("Center", "The offset from the origin.")]
		private Vector3Parameter m_Center;     
		
        /// <summary>
        /// The subdivisions of a sphere. Define the smoothing round the equator and smoothing along its profile (accessible as a serializable field for quick changes).
        /// </summary>
        [SerializeField, RegisterParameter("Divisions", "The number of divisions on the surface of the sphere.")]
		private Vector2IntParameter m_Divisions;

        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Sphere"; } }

        protected override void Initialize()
        {
            base.Initialize();

            m_Radius = m_Radius ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(0.5f);
			m_Center = m_Center ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
			m_Divisions = m_Divisions ?? ScriptableObject.CreateInstance<Vector2IntParameter>().Initialize(this).SetInitialValue(new Vector2Int(12, 12));
            // The minimum is 3 steps around the revolve axis and 2 along the profile, which is
            // pole, equator and pole.
            m_Divisions.SetMinValue(new Vector2Int(3, 2));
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
            Vector2Int divs = m_Divisions;
            // The divisions are used in order: y divides the half-circle profile and x sets the
            // revolve steps.
            MeshData sphere = GetHalfCircle(divs.y).Revolve(divs.x, false);
            // Center is added only after revolving, so the revolve takes place around the origin.
            sphere.TransformVertices(Matrix4x4.Translate(m_Center), "");

			if (m_DataOut)
                m_DataOut.SetValue(sphere);
            SetResult(sphere);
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
			m_Divisions.Field("Divisions");
        }
        
        //Create a half circle geomtry (part of a line mesh)
        private LineData GetHalfCircle(int divisions)
        {
            float radius = m_Radius;
            Vertex[] verts = new Vertex[divisions + 1];
            int[] vertInds = new int[divisions + 1];

            //Loop through all divisions
            for (int i = 0; i < verts.Length; i++)
            {
                // The angle runs from -π/2 to π/2 inclusive, from pole to pole. For example, 2
                // divisions give -90°, 0° and 90°.
                float angle = -Mathf.PI / 2 + Mathf.PI * ((float)i / divisions);
                // The cosine is never negative over this range, so the profile stays on the +X
                // side with both poles on the axis.
                float xPos = Mathf.Cos(angle) * radius;
                float yPos = Mathf.Sin(angle) * radius;
                verts[i] = new Vertex(new Vector2(xPos, yPos));
                vertInds[i] = i;
            }

            return new LineData(verts, new[] { vertInds });
        }
    }
}
