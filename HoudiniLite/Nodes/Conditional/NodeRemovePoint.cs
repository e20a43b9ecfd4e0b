/*
 * Removes points from incoming geometry according to a boolean predicate parameter, working on a
 * clone so the upstream value stays unchanged. Calculate reads the first input connection, clears
 * both the result and the output when nothing arrives, and otherwise publishes the filtered clone
 * to the output knob and the node result.
 */
using NodeEditorFramework;
using System;

namespace HoudiniLite
{
    [Node(false, "Conditional/Remove Point", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("Removes points that have a predicate that is true.")]
    public class NodeRemovePoint : BaseNode
    {
        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataIn;

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataOut;

        [UnityEngine.SerializeField]
        [RegisterParameter("Predicate", "The true/false statement used to determine if the point should be removed")]
        private BoolParameter m_Predicate;

        protected override void Initialize()
        {
            base.Initialize();

            // A predicate restored by serialization is kept; a fresh BoolParameter is created only
            // when the field is still null.
            m_Predicate = m_Predicate ?? CreateInstance<BoolParameter>().Initialize(this);
        }

        public override string GetID { get { return "Remove Point"; } }

        public override bool Calculate()
        {
            GeometryData geom = null;
            if (m_DataIn.connections.Count != 0)
            {
                // Only the first connection is read, even if more are attached.
                geom = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if (geom == null)
            {
                SetResult(null);
                // Both the result and the output are cleared, so downstream nodes see null instead
                // of geometry left over from an earlier calculation.
                m_DataOut.SetValue(null);
                return true;
            }

            // Don't modify the incoming value
            geom = geom.Clone();
            geom.RemovePoints(m_Predicate);

            if (m_DataOut)
            {
                m_DataOut.SetValue(geom);
            }

            SetResult(geom);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_Predicate.Field("Predicate");
        }
    }
}
