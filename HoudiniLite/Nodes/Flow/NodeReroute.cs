/*
 * Forwards incoming geometry unchanged and retypes its output knob to the runtime type of that
 * geometry. When the types differ, the current output connections are saved, the output port is
 * deleted and a new knob typed to the geometry is created, and the saved connections are applied
 * to it again. It derives from Node rather than BaseNode and sets no result, only the knob value.
 */
using NodeEditorFramework;
using System;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Flow/Reroute", new Type[] { typeof(Procedural3DCanvas) })]
    public class NodeReroute : Node
    {
        [UnityEngine.SerializeField]
        [ValueConnectionKnob("", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataIn;

        // Has no knob attribute; Calculate creates this knob at runtime with the incoming
        // geometry's type.
        [UnityEngine.SerializeField]
        protected ValueConnectionKnob m_DataOut;

        // Holds the connections of the last deleted output knob so they can be reattached to its
        // replacement; it is not cleared after reuse.
        ValueConnectionKnob[] m_Connections;
        // Set only while the old output port is being deleted, so a Calculate call arriving in
        // that window returns at once.
        bool m_PreventRecalculate = false;

        public override string GetID { get { return "R"; } }
        // A small 20 by 40 node.
        public override Vector2 DefaultSize { get { return new Vector2(20, 40); } }

        public override bool Calculate()
        {
            if (m_PreventRecalculate)
            {
                // The output is already set, and we don't want to
                // backtrack the changes
                return true;
            }

            GeometryData geom = null;
            if (m_DataIn.connections.Count != 0)
            {
                geom = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if (geom == null)
            {
                // With no input, the output is cleared only if a knob exists, and its type is left
                // as it was.
                if (m_DataOut)
                {
                    m_DataOut.SetValue(null);
                }
                return true;
            }

            // Check if the input type is the same as the output type
            if (m_DataOut)
            {
                // Example: the input switches from LineData to MeshData, so the knob typed
                // LineData no longer matches and is replaced.
                if (m_DataOut.valueType != geom.GetType())
                {
                    m_PreventRecalculate = true;
                    m_Connections = m_DataOut.connections.ToArray();
                    DeleteConnectionPort(m_DataOut);
                    m_PreventRecalculate = false;
                }
            }

            // Reached when m_DataOut tests false, which covers the first run and the replacement
            // of a mismatched knob.
            if (!m_DataOut)
            {
                m_DataOut = CreateConnectionKnob(new ValueConnectionKnobAttribute("", Direction.Out, geom.GetType())) as ValueConnectionKnob;
                // Reapply the connections
                if (m_Connections != null)
                {
                    for (int i = 0; i < m_Connections.Length; i++)
                    {
                        // `?.` skips null entries in the saved array.
                        m_Connections[i]?.TryApplyConnection(m_DataOut);
                    }
                }
            }

            m_DataOut.SetValue((object)geom);
            return true;
        }

    }
}
