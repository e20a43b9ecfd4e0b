/*
 * Assigns vertices to a named group by their index. After cloning the first input's geometry,
 * every vertex gets the group set to true or false depending on whether its index falls between
 * Start and the count minus End. The invert flag flips that membership. A missing input clears
 * both the result and the output.
 */
using NodeEditorFramework;
using RapidGUI;
using System;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Group/Group Range", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("Tests the index of each vertex to add them to the group.")]
    public class NodeGroupRange : BaseNode
    {
        [SerializeField]
        private string m_GroupName = "Group 1";

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataIn;

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataOut;

        [RegisterParameter("Start", "Exclude each vertex with an index lower than start.")]
        [UnityEngine.SerializeField]
        private IntParameter m_Start;

        [UnityEngine.SerializeField]
        [RegisterParameter("End", "Exclude each vertex with an index lower than end counting from the end.")]
        private IntParameter m_End;

        // A plain bool rather than a registered parameter, so it is the same for every vertex.
        [SerializeField]
        private bool m_InvertSelection;

        public override string GetID { get { return "Group Range"; } }

        protected override void Initialize()
        {
            base.Initialize();

            // A restored parameter is kept. A new one starts at 0, as does End on the next line,
            // so the default range covers every vertex.
            m_Start = m_Start ?? CreateInstance<IntParameter>().Initialize(this).SetInitialValue(0);
            m_End = m_End ?? CreateInstance<IntParameter>().Initialize(this).SetInitialValue(0);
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

            Vertex[] verts = geom.GetVertices();
            // The group is identified by the string hash of its name, so two nodes using the same
            // name write the same group.
            int group = m_GroupName.GetHashCode();
            for (int i = 0; i < verts.Length; i++)
            {
                // Example: with 10 vertices, Start 2 and End 3, inRange holds for i from 2 to 6.
                // If Start plus End is 10 or more, no index is in range.
                bool inRange = i >= m_Start && i < verts.Length - m_End;
                // Every vertex is set explicitly, true or false, so earlier membership in this
                // group is overwritten. With inversion off membership equals inRange; with it on,
                // the out-of-range vertices join.
                verts[i].SetGroup(group, inRange == !m_InvertSelection);
            }

            if (m_DataOut)
            {
                m_DataOut.SetValue(geom);
            }

            SetResult(geom);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_GroupName = RGUI.Field(m_GroupName, "Group Name");
            m_Start.Field("Start");
            m_End.Field("End");
            m_InvertSelection = RGUI.Field(m_InvertSelection, "Invert Selection");
        }
    }
}
