/*
 * Reverses incoming lines. The first input's LineData is cloned and Reverse is called on the
 * clone, which is published to the output and the result. A missing input clears both.
 */
using NodeEditorFramework;
using System;

namespace HoudiniLite
{
    [Node(false, "Line/Reverse Line", new Type[] { typeof(Procedural3DCanvas) })]
    public class NodeReverseLine : BaseNode
    {
        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(LineData))]
        protected ValueConnectionKnob m_DataIn;

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(LineData))]
        protected ValueConnectionKnob m_DataOut;

        public override string GetID { get { return "Reverse Line"; } }

        public override bool Calculate()
        {
            LineData geom = null;
            if (m_DataIn.connections.Count != 0)
            {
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
            // Reversal acts on the clone only, leaving the upstream line unchanged.
            geom.Reverse();

            if (m_DataOut)
            {
                m_DataOut.SetValue(geom);
            }

            SetResult(geom);
            return true;
        }
    }

}
