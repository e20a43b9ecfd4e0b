using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
	/// <summary>
    /// The Smooth Angle Node is a Houdini-Lite node that will smooth out the angle between 2 polygons if it's under a certain threshold, the threshold is specified in this node.
	/// </summary>
	[Node(false, "Smoothing/Smooth Angle", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Smooths the angle between polygons, if the angle is under the threshold angle, it is smoothed.")]
    public class NodeSmoothAngle : BaseNode
    {
		[ValueConnectionKnob("In", Direction.In, typeof(MeshData)), SerializeField] 
		protected ValueConnectionKnob m_DataIn;
		[SerializeField, ValueConnectionKnob("Out", Direction.Out,typeof(MeshData))]
		protected ValueConnectionKnob m_DataOut;
		
        /// <summary>
        /// The angle used for smoothing (serialized for quick changes).
        /// </summary>
		[SerializeField, RegisterParameter("Angle", "The angle used for smoothing, every angle under this is smoothed")]
		private FloatParameter m_Angle;


        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Smooth Angle"; } }

        protected override void Initialize()
        {
            base.Initialize();

            m_Angle = m_Angle ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(60);
            // The angle is limited to 0–180, with 0 meaning no smoothing threshold above zero.
            m_Angle.SetMinMaxValue(0, 180);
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
			MeshData meshData = null;

			//Get mesh data
			if (m_DataIn.connections.Count != 0)
				meshData = m_DataIn.connections[0].GetValue<MeshData>();
            // With no input, or a null value, both the output and the result are cleared. This
            // still counts as calculated.
            if (meshData == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }
            // The input is cloned so that smoothing does not change the mesh the upstream node
            // still holds and shares.
            meshData = meshData.Clone() as MeshData;
            
            //Smooth the mesh geometry
			meshData.SmoothMesh(m_Angle);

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
			m_Angle.Field("Angle");
        }
    }
}
