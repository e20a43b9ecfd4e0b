/*
 * Marks vertices as members of a named group by evaluating a boolean comparison parameter.
 * Calculate clones the first input's geometry and passes the group name, the parameter and the
 * clone's vertices to the parameter's DataForwarder, which does the per-vertex work. A missing
 * input clears both the result and the output. The inspector edits the group name and the
 * comparison.
 */
using NodeEditorFramework;
using RapidGUI;
using System;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Group/Group Compare", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("Compares the properties of vertices to a given expression.\nIf the expression evaluates to true, the vertex is added to the group.")]
    public class NodeGroupCompare : BaseNode
    {
        // A plain serialized string rather than a parameter, so it cannot be driven by vertex
        // data.
        [SerializeField]
        private string m_GroupName = "Group 1";

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataIn;

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataOut;

        [SerializeField]
        [RegisterParameter("Compare", "The expression used to check if a vertex is part of a group.")]
        private BoolParameter m_CompareFunc;

        public override string GetID { get { return "Group Compare"; } }

        protected override void Initialize()
        {
            base.Initialize();

            // A restored parameter is kept. A new one starts with the value false.
            m_CompareFunc = m_CompareFunc ?? CreateInstance<BoolParameter>().Initialize(this).SetInitialValue(false);
        }

        public override bool Calculate()
        {
            GeometryData geom = null;
            if (m_DataIn.connections.Count != 0)
            {
                geom = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if (geom == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }

            // Don't modify the incoming value
            geom = geom.Clone();

            // The group is written on the clone's vertices, not on the upstream geometry.
            m_CompareFunc.DataForwarder.SetGroupForEach(m_GroupName, m_CompareFunc, geom.GetVertices());

            if (m_DataOut)
            {
                m_DataOut.SetValue(geom);
            }

            SetResult(geom);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            // A renamed group takes effect on the next calculation.
            m_GroupName = RGUI.Field(m_GroupName, "Group name");
            m_CompareFunc.Field("Compare");
        }
    }
}
