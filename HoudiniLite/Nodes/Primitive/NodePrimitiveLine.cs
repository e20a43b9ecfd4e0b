using System.Linq;
using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
	/// <summary>
    /// The primitive line node is a Houdini-Lite node used to generate Houdini-Lite <see cref="LineData"/> meshes with a specified radius, from and to position and number of segments.
	/// </summary>
    [Node(false, "Primitive/Line", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Creates a line of a set length with a set distance in a set direction.")]
    public class NodePrimitiveLine : BaseNode
    {
        [NodeEditorFramework.ValueConnectionKnob("Out", Direction.Out, typeof(LineData)), SerializeField]
        private ValueConnectionKnob m_DataOut;

        [SerializeField, RegisterParameter("Direction", "The direction the line points to.")]
        private Vector3Parameter m_Direction;

        [SerializeField, RegisterParameter("Height", "The length of the line.")]
        private FloatParameter m_Height;

        [RegisterParameter("Segments", "The number of segments in the line."), SerializeField]
        private IntParameter m_Segments;

        [RegisterParameter("Center", "The offset from the origin."), SerializeField]
        private Vector3Parameter m_Center;

        // bool wheter or not to build the 'lineDist' attribute
        [SerializeField]
        private bool m_AddLineDist;

        // Hash for the 'lineDist' attribute
        private readonly int m_DistHash = "lineDist".GetHashCode();
        
        // bool wheter or not to normalize the line distance
        [SerializeField]
        private bool m_NormalizeLineDist = true;

        protected override void Initialize()
        {
            base.Initialize();
            
            m_Direction = m_Direction ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.up);
            m_Height = m_Height ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(1);
            m_Segments = m_Segments ?? ScriptableObject.CreateInstance<IntParameter>().Initialize(this).SetInitialValue(1);
            // The minimum of 1 keeps the per-vertex fraction in Calculate from dividing by zero.
            m_Segments.SetMinValue(1);
            m_Center = m_Center ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
            
        }

        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Line"; } }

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
            // There is one more vertex than segments. For example, 4 segments give 5 vertices.
            Vertex[] verts = new Vertex[m_Segments + 1];
            int[] vertInds = new int[verts.Length];
            
            // The direction is normalized so only Height sets the length. A zero direction
            // normalizes to zero, which puts every vertex at the origin.
            Vector3 dir = ((Vector3) m_Direction).normalized;
            for (int vert = 0; vert < verts.Length; vert++)
            {
                // This fraction runs from 0 to 1 inclusive. For example, with Segments 4 and
                // Height 2, vertex 1 gets 0.25 and raw 0.5.
                float vertNormalized = (float)vert / m_Segments;
                float raw = vertNormalized * m_Height;
                verts[vert] = new Vertex(dir * raw);
                vertInds[vert] = vert;
                if (m_AddLineDist)
                    verts[vert].SetFloat(m_DistHash, m_NormalizeLineDist ? vertNormalized : raw);
            }
            LineData lineMesh = new LineData(verts, new int[][] { vertInds });
            // Center is added afterwards by translation, so the line starts at Center rather than
            // being centered on it.
            lineMesh.TransformVertices(Matrix4x4.Translate(m_Center), "");

            m_DataOut.SetValue(lineMesh);
            SetResult(lineMesh);
            return true;
        }

        /// <summary>
        /// Override this to draw a node inspector inside
        /// the input/output fields.
        /// </summary>
        protected override void DrawNodeInspector()
        {
            m_Direction.Field("Direction");
            m_Center.Field("Center");
            m_Height.Field("Height");
            m_Segments.Field("Segments");

            m_AddLineDist = GUILayout.Toggle(m_AddLineDist, new GUIContent("line Distance", "Adds the attribute 'lineDist' storing the current distance over the line"));
            // The Normalize toggle is greyed out while lineDist is off, but its value is kept.
            RapidGUI.RGUI.BeginEnabled(m_AddLineDist);
            m_NormalizeLineDist = GUILayout.Toggle(m_NormalizeLineDist, new GUIContent("Normalize", "Normalizes the line distance"));
            RapidGUI.RGUI.EndEnabled();
        }
    }
}
