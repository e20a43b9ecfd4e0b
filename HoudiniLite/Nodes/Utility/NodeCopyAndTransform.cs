using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
	/// <summary>
    /// The copy and transform node is a Houdini-Lite node that will copy and transform the inputted geometry a specified amount of times.
	/// </summary>
	[Node(false, "Utility/Copy and Transform", new System.Type[] { typeof(Procedural3DCanvas) }), System.ComponentModel.Description("Create multiple instances of the same object and transform them as an array.")]
    public class NodeCopyAndTransform : NodeTransform
    {
		/// <summary>
        /// The amount of times to copy the object (accessible as a serializable field for quick changes).
        /// </summary>
        [SerializeField, RegisterParameter("Instances", "The number of clones of this object")]
		private IntParameter m_NumInstances;

        /// <summary>
        /// A string containing the unique type of node.
        /// </summary>
        public override string GetID { get { return "Copy and Transform"; } }

        protected override void Initialize()
        {
            base.Initialize();

            // A deserialized parameter keeps its saved value; only a missing one gets the default
            // of 2.
            m_NumInstances = m_NumInstances ?? ScriptableObject.CreateInstance<IntParameter>().Initialize(this).SetInitialValue(2);
            m_NumInstances.SetMinValue(1);
        }

        /// <summary>
        /// Resets the <see cref="GeometryData"/> every frame in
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
            GeometryData geometryData = null;

            //Get mesh data
            if (m_DataIn.connections.Count != 0)
                geometryData = m_DataIn.connections[0].GetValue<GeometryData>();
            // Without input, the previous result and output are cleared.
            if (geometryData == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }
			
			GeometryData[] transformedGeos = new GeometryData[m_NumInstances];
			// Zero instances would produce no geometry, so the output is cleared like a missing
			// input.
			if (transformedGeos.Length == 0)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }
			// The first instance keeps the input's original position.
			transformedGeos[0] = geometryData.Clone();
			
			Matrix4x4 matrix = Matrix4x4.TRS(m_Translate, Quaternion.Euler(m_Rotation), m_Scale);

			Matrix4x4 currentMatrix = matrix;
			for (int i = 1; i < transformedGeos.Length; i++)
			{
				// Each copy starts from the untransformed first copy, so the accumulated matrix
				// alone sets its placement.
				transformedGeos[i] = transformedGeos[0].Clone();
				transformedGeos[i].TransformVertices(currentMatrix);
				// Matrices accumulate, so copy i receives the base transform applied i times. With
				// a translate of (1,0,0) and 3 instances, the copies sit at offsets 0, 1 and 2.
				currentMatrix *= matrix;
			}
			
			geometryData = GeometryData.Merge(transformedGeos);

			//Send mesh data
			if (m_DataOut)
				m_DataOut.SetValue(geometryData);
			SetResult(geometryData);
            return true;
		}
		
        /// <summary>
        /// Override this to draw a node inspector inside
        /// the input/output fields.
        /// </summary>
        protected override void DrawNodeInspector()
        {
			base.DrawNodeInspector();
			m_NumInstances.Field("Instances");
        }
    }
}
