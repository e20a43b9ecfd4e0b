/*
 * Sweeps incoming line geometry around an axis into a mesh by calling Revolve on the first input's
 * LineData. The number of divisions and whether caps are added come from the node's settings. The
 * returned MeshData is published to the output and the result. A missing input clears both.
 */
using NodeEditorFramework;
using RapidGUI;
using System;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Manipulate/Revolve", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("Rotates a line around an axis and leaves a mesh where it was rotated.")]
    public class NodeRevolve : BaseNode
    {
        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(LineData))]
        protected ValueConnectionKnob m_DataIn;

        [SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        protected ValueConnectionKnob m_DataOut;


        [SerializeField]
        [RegisterParameter("Divisions", "The number of segments in the revolve motion.")]
        private IntParameter m_NumDivisions;

        // A plain bool edited in the inspector, passed straight to Revolve.
        [SerializeField]
        private bool m_Caps;

        public override string GetID { get { return "Revolve"; } }

        protected override void Initialize()
        {
            base.Initialize();

            // A restored parameter is kept. A new one starts at 10 divisions.
            m_NumDivisions = m_NumDivisions ?? CreateInstance<IntParameter>().Initialize(this).SetInitialValue(10);
            // The minimum of 2 is set again on every Initialize, including for a restored
            // parameter.
            m_NumDivisions.SetMinValue(2);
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
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }

            // No clone is made first. The MeshData returned by Revolve is what gets published.
            MeshData rev = geom.Revolve(m_NumDivisions, m_Caps);

            if (m_DataOut)
            {
                m_DataOut.SetValue(rev);
            }

            SetResult(rev);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_NumDivisions.Field("Divisions");

            m_Caps = RGUI.Field(m_Caps, "Caps");
        }
    }
}
