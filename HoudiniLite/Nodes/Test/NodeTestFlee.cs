/*
 * A test node that passes the geometry from its single input through unchanged, as copies, and
 * shows a mix of plain and parameter-object fields in its inspector. Calculate reads the first
 * connection. It stores one clone as the node's result and sends a second, separate clone to the
 * output. With no input, or a null value, both the result and the output are cleared. The three
 * parameter objects are created in Initialize and then edited in DrawNodeInspector.
 */
using UnityEngine;
using NodeEditorFramework;
using RapidGUI;

namespace HoudiniLite
{
    [Node(false, "Test/Test Flee" , typeof(Procedural3DCanvas))]
    public class NodeTestFlee : BaseNode
    {
        // Inputs
        [SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataIn;

        // Outputs
        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        [RegisterParameter("Param1", "")]
        private float m_Param1 = 5;

        [RegisterParameter("Param2", "")]
        private float m_Param2 = 10;

        [RegisterParameter("Param3", "")]
        [SerializeField]
        private FloatParameter m_Par3;

        [RegisterParameter("MultiParam", "")]
        [SerializeField]
        private Vector3Parameter m_Multi;

        [SerializeField]
        private FloatParameter m_CompParam;

        public override string GetID { get { return "Test Flee"; } }

        protected override void Initialize()
        {
            base.Initialize();

            // The null-coalescing keeps parameter assets that were deserialized. New ones are
            // created only when the field is empty, with defaults of 10, (1,1,1) and 5.
            m_Par3 = m_Par3 ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(10f);
            m_Multi = m_Multi ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.one);
            m_CompParam = m_CompParam ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(5);
        }

        public override bool Calculate()
        {
            GeometryData geo = null;

            if (m_DataIn.connections.Count != 0)
            {
                geo = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if (geo == null)
            {
                m_Result = null;

                m_DataOut.SetValue(null);
                return true;
            }

            // The node's result and its output never share an object with the upstream data, and
            // the output gets its own clone of this clone.
            geo = geo.Clone();

            if (m_DataOut)
                m_DataOut.SetValue(geo.Clone());

            m_Result = geo;

            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_Param1 = RGUI.Field(m_Param1, "Param 1");
            m_Param2 = RGUI.Field(m_Param2, "Param 2");
            m_Par3.Field("Param 3");
            m_Multi.Field("Multi");
            m_CompParam.Field("Compiled");
            // Shows the value produced by converting the parameter to float, below its editable
            // field.
            GUILayout.Label(((float)m_CompParam).ToString());
        }
    }
}
