using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
	/// <summary>
    /// The primitive Point node is a Houdini-Lite node used to generate Houdini-Lite <see cref="PointData"/> meshes with a specified position.
	/// </summary>
    [Node(false, "Primitive/Point", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Creates a Single point at an offset.")]
    public class NodePrimitivePoint : BaseNode
    {
		[SerializeField, ValueConnectionKnob("Out", Direction.Out, typeof(PointData))]
		private ValueConnectionKnob m_DataOut;
		
		[SerializeField, RegisterParameter("Center", "The offset from the origin")] 
		private Vector3Parameter m_Center;

        protected override void Initialize()
        {
            base.Initialize();
			
			// A restored Center is kept, and a new node starts at the origin.
			m_Center = m_Center ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
        }
		
        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Point"; } }

        /// <summary>
        /// Resets the <see cref="PointData"/> every frame in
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
            // The output is always a single vertex placed directly at Center.
            PointData mesh = new PointData(new[] { new Vertex(m_Center) });

			m_DataOut.SetValue(mesh);
			SetResult(mesh);
            return true;
        }
        
        /// <summary>
        /// Override this to draw a node inspector inside
        /// the input/output fields.
        /// </summary>
        protected override void DrawNodeInspector()
        {
			m_Center.Field("Center");
        }
    }
}
