/*
 * Passes the first input's geometry through as a clone, so other nodes can refer to it under this
 * node's name. A missing or null input sets the output and the result to null. It has no settings,
 * so its inspector is empty.
 */
using UnityEngine;
using NodeEditorFramework;
using System.ComponentModel;

namespace HoudiniLite
{
    [Node(false, "Utility/Null", typeof(Procedural3DCanvas))]
    [Description("A node without any special functionality, can be used for variables.")]
    public class NodeNull : BaseNode
    {
        // Inputs
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;
        // Outputs
        [SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataOut;

        public override string GetID { get { return "Null"; } }

        public override bool Calculate()
        {
            GeometryData geo = null;

            if (m_DataIn.connections.Count != 0)
            {
                geo = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if (geo == null)
            {
                SetResult(null);

                m_DataOut.SetValue(null);
                return true;
            }

            // The output and the node's result receive the same clone, so neither shares an object
            // with the upstream node.
            geo = geo.Clone();

            if (m_DataOut)
                m_DataOut.SetValue(geo); // We can not just set the geometry here because it is a referencetype.

            SetResult(geo);

            return true;
        }

        protected override void DrawNodeInspector()
        {
        }
    }
}
