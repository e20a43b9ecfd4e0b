using NodeEditorFramework;
using System;
using System.Collections.Generic;

namespace HoudiniLite
{
    [Node(false, "Conditional/Switch", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("Switches between 2 inputs depending on the setting")]
    public class NodeSwitch : BaseNode
    {
        [ValueConnectionKnob("In True", Direction.In, typeof(GeometryData))]
        [UnityEngine.SerializeField]
        protected ValueConnectionKnob m_DataInTrue;

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In False", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataInFalse;

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataOut;

        [UnityEngine.SerializeField]
        [RegisterParameter("Switch", "Switches between the input based on if it's true or false")]
        private BoolParameter m_SwitchStatement;

        public override string GetID => "Switch";

        // Lists only the input knob the switch currently selects; the other branch is left out of
        // this node's input ports.
        public override List<ConnectionPort> InputPorts
        {
            get
            {
                List<ConnectionPort> ports = new List<ConnectionPort>();
                ports.Add(m_SwitchStatement ? m_DataInTrue : m_DataInFalse);
                return ports;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            m_SwitchStatement = m_SwitchStatement ?? CreateInstance<BoolParameter>().Initialize(this);
            // Runs on every Initialize after any saved parameter is kept, so it applies to loaded
            // nodes as well as new ones.
            m_SwitchStatement.SetToggle(false);
        }

        public override bool Calculate()
        {
            GeometryData geom = null;
            // Must pick the same knob as InputPorts, or the node would read a branch it does not
            // list as an input.
            ValueConnectionKnob knob = m_SwitchStatement ? m_DataInTrue : m_DataInFalse;
            if (knob.connections.Count != 0)
            {
                geom = knob.connections[0].GetValue<GeometryData>();
            }

            // Nothing connected to the selected branch clears both the result and the output.
            if (geom == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }

            // Don't modify the incoming value
            geom = geom.Clone();

            if (m_DataOut)
            {
                m_DataOut.SetValue(geom);
            }

            SetResult(geom);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_SwitchStatement.Field("Switch");
        }
    }
}
