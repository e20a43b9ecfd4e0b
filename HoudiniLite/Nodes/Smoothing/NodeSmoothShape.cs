using NodeEditorFramework;
using RapidGUI;
using UnityEngine;

namespace HoudiniLite
{
	/// <summary>
    /// The Smoothing Shape Node is a Houdini-Lite node that will ensure the display of the mesh doesn't have hard edges (smoothing out the angles).
	/// </summary>
    [Node(false, "Smoothing/Smooth Shape", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Smooths the mesh so when it is converted to a unity mesh, it comes out without hard edges.")]
    public class NodeSmoothShape : BaseNode
    {
		[ValueConnectionKnob("In", Direction.In, typeof(MeshData)), SerializeField] 
		protected ValueConnectionKnob m_DataIn;
		[ValueConnectionKnob("Out", Direction.Out, typeof(MeshData)), SerializeField]
		protected ValueConnectionKnob m_DataOut;
		
        /// <summary>
        /// The smoothing group applied to every polygon (accessible as a serializable field for quick changes).
        /// </summary>
        [SerializeField]
		private int m_SmoothingGroup;

        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Smooth Shape"; } }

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
			MeshData meshData = null;

			//Get mesh data
			if (m_DataIn.connections.Count != 0)
				meshData = m_DataIn.connections[0].GetValue<MeshData>();
            // No connection, or a connection that yields null, clears both the stored result and
            // the output but still counts as calculated.
            if (meshData == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }
            // Work on a clone, because the smoothing groups are set on this mesh's polygons and
            // the upstream node's mesh must keep its own groups.
            meshData = meshData.Clone() as MeshData;

			Polygon[] polys = meshData.GetPolygons();
			
			// Every polygon gets the same group value, so all faces are in one shared group; an
			// empty polygon array just passes the clone through unchanged.
			for (int i = 0; i < polys.Length; i++)
				polys[i].SetSmoothingGroup(m_SmoothingGroup, true);
			
			//Send mesh data
			if (m_DataOut)
				m_DataOut.SetValue(meshData);
			SetResult(meshData);
            return true;
		}

        /// <summary>
        /// Override this to draw a node inspector inside
        /// the input/output fields.
        /// </summary>
        protected override void DrawNodeInspector()
        {
			// The new value takes effect on the next Calculate.
			m_SmoothingGroup = RGUI.Field(m_SmoothingGroup, "The smoothing group used for complete smoothing");
        }
    }
}
