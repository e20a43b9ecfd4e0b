/*
 * Subdivides the segments of incoming lines by an integer parameter. Calculate clones the first
 * input's LineData and calls SubdivideLines on the clone with the parameter object. The clone is
 * then published to the output and the result. A missing input clears the stored result and the
 * output.
 */
using NodeEditorFramework;
using System;

namespace HoudiniLite
{
    [Node(false, "Line/Subdivide Line", new Type[] { typeof(Procedural3DCanvas) })]
    public class NodeSubdivideLine : BaseNode
    {
        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(LineData))]
        protected ValueConnectionKnob m_DataIn;

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(LineData))]
        protected ValueConnectionKnob m_DataOut;

        // Registered as a parameter, so it can be edited in the inspector and driven by data
        // rather than being a fixed number.
        [UnityEngine.SerializeField]
        [RegisterParameter("NumSubdiv", "The number of divisions between 2 points\nThe data of the first point of the line segment can be used to change the number of divisions.")]
        private IntParameter m_NumSubdivisions;
        
        public override string GetID { get { return "Subdivide Line"; } }

        protected override void Initialize()
        {
            base.Initialize();

            // A restored parameter is kept. A new one starts at 1 division.
            m_NumSubdivisions = m_NumSubdivisions ?? CreateInstance<IntParameter>().Initialize(this).SetInitialValue(1);
        }

        public override bool Calculate()
        {
            LineData geom = null;
            if (m_DataIn.connections.Count != 0)
            {
                geom = m_DataIn.connections[0].GetValue<LineData>();
            }

            if (geom == null)
            {
                // The null path assigns m_Result directly rather than going through SetResult.
                m_Result = null;
                m_DataOut.SetValue(null);
                return true;
            }

            // Don't modify the incoming value
            geom = geom.Clone() as LineData;
            // The parameter object itself is passed to SubdivideLines, which reads the count from
            // it.
            geom.SubdivideLines(m_NumSubdivisions);

            if (m_DataOut)
            {
                m_DataOut.SetValue(geom);
            }

            SetResult(geom);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_NumSubdivisions.Field("Num Subdivisions");
        }
    }
}
