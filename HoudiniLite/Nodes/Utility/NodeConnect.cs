using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
    /// <summary>
    /// The connect node is a Houdini-Lite node that will create a line by connecting vertices in the order they are stored in.
    /// Used to connect points into a line, optionally close it if the start and the end point should connect.
    /// </summary>
	[Node(false, "Utility/Connect", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Connects vertices from any geometry type in the order the points are stored.\n(Use in combination with sort nodes to connect the points in the desired order)")]
    public class NodeConnect : BaseNode
    {
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData)), SerializeField]
        protected ValueConnectionKnob m_DataIn;
        [ValueConnectionKnob("Out", Direction.Out, typeof(LineData)), SerializeField]
        protected ValueConnectionKnob m_DataOut;

        /// <summary>
        /// Whether or not the line should connect the ends or not (accessible as a serialized variable for quick changes).        
        /// </summary>
        [SerializeField]
		private bool m_Closed;

        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Connect"; } }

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
			GeometryData geoData = null;

			//Get mesh data
			if (m_DataIn.connections.Count != 0)
				geoData = m_DataIn.connections[0].GetValue<GeometryData>();
            // Missing input clears the result and the output and still reports the node as
            // calculated.
            if (geoData == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }
            // The line is built from the cloned geometry's vertices rather than the input's.
            geoData = geoData.Clone();

			// Closing adds one slot for the return to the start: 4 vertices give indices [0,1,2,3]
			// when open and [0,1,2,3,0] when closed.
			int[][] inds = new int[1][] { new int[geoData.GetVertices().Length + (m_Closed ? 1 : 0)] };
			for (int i = 0; i < inds[0].Length; i++)
				inds[0][i] = i;

			// The loop filled the extra last slot with its own index; overwriting it with 0 joins
			// the end back to the first vertex.
			if (m_Closed)
				inds[0][inds[0].Length - 1] = 0;
			
			// All vertices go into a single index list, so the output is always one line.
			LineData line = new LineData(geoData.GetVertices(), inds);
			
			//Send mesh data
			if (m_DataOut)
				m_DataOut.SetValue(line);
			SetResult(line);
            return true;
		}
		
        /// <summary>
        /// Override this to draw a node inspector inside
        /// the input/output fields.
        /// </summary>
        protected override void DrawNodeInspector()
        {
			m_Closed = GUILayout.Toggle(m_Closed, "Close");
        }
    }
}
