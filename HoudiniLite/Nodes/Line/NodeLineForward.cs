/*
 * Computes a forward vector for each point of incoming lines, with normalization controlled by a
 * boolean parameter. Calculate clones the first input's LineData and calls CalculateForward on the
 * clone. A missing input clears both the result and the output.
 */
using NodeEditorFramework;
using System;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Line/Line Forward", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("Calculates the forward for each point on each line. If the same point is used by multiple lines, results might become inconsistent.\nThe forward vector is stored in vector attribute \"forw\"")]
    public class NodeLineForward : BaseNode
    {
        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(LineData))]
        protected ValueConnectionKnob m_DataIn;

        [SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(LineData))]
        protected ValueConnectionKnob m_DataOut;

        [SerializeField]
        [RegisterParameter("Normalize", "Should the forward vector be normalized.")]
        private BoolParameter m_Normalize;

        public override string GetID { get { return "Line Forward"; } }

        protected override void Initialize()
        {
            base.Initialize();

            // A restored parameter is kept; a new one is created only when the field is null.
            m_Normalize = m_Normalize ?? CreateInstance<BoolParameter>().Initialize(this);
            // Runs on every Initialize, including when m_Normalize was restored by serialization.
            m_Normalize.SetToggle(true);
        }

        public override bool Calculate()
        {
            LineData geom = null;
            if (m_DataIn.connections.Count != 0)
            {
                // The input is read as LineData, so only line geometry is accepted here.
                geom = m_DataIn.connections[0].GetValue<LineData>();
            }

            if (geom == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }

            // Don't modify the incoming value
            geom = geom.Clone() as LineData;
            // The forward vectors are written to the clone, leaving the upstream line unchanged.
            geom.CalculateForward(m_Normalize);

            if (m_DataOut)
            {
                m_DataOut.SetValue(geom);
            }

            SetResult(geom);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_Normalize.Field("Normalize");
        }
    }
}
