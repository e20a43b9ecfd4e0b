/*
 * Moves, rotates and scales incoming geometry and passes the result on. Initialize creates the
 * three vector parameters only when none were deserialized. Calculate reads the first connection
 * on the input knob, transforms a copy with those parameters and the group name, and publishes the
 * copy to both the output knob and the node result. With nothing connected, or a null value
 * upstream, both outputs are cleared instead. The inspector edits the same fields that Calculate
 * reads.
 */
using NodeEditorFramework;
using RapidGUI;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Manipulate/Transform", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Transforms the object to the desired transformation.")]
    public class NodeTransform : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        /* --------------------------------- Parameters -------------------------------- */
        [RegisterParameter("Translate", "The position offset from the origin.")]
        [SerializeField]
        protected Vector3Parameter m_Translate;

        [RegisterParameter("Rotation", "The rotation offset from the origin.")]
        [SerializeField]
        protected Vector3Parameter m_Rotation;

        [RegisterParameter("Scale", "The scaling of the object.")]
        [SerializeField]
        protected Vector3Parameter m_Scale;

        /* ------------------------------ Node Properties ------------------------------ */
        [SerializeField]
        protected string m_GroupName = "";
        // Constant identifier string for this node type, returned unchanged on every call.
        public override string GetID
        {
            get
            {
                return "Transform";
            }
        }
        /* ----------------------------------------------------------------------------- */

        protected override void Initialize()
        {
            base.Initialize();

            // The null-coalescing keeps parameter objects restored from a saved graph, so their
            // values survive reload. Only a fresh node gets the defaults of zero offset, zero
            // rotation and unit scale.
            m_Translate = m_Translate ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
            m_Rotation = m_Rotation ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
            m_Scale = m_Scale ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.one);
        }

        /* -------------------------------- Calculate ------------------------------- */
        public override bool Calculate()
        {
            GeometryData dataIn = null;
            // Only the first connection is read, so a knob with several links ignores the rest.
            if (m_DataIn.connections.Count != 0)
            {
                dataIn = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            // Setting both outputs to null means downstream nodes read null instead of the value
            // left from an earlier calculation.
            if (dataIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<GeometryData>(null);
                return true;
            }

            // Transforming a copy leaves the upstream node's data unchanged, since the value read
            // from the connection comes from that node.
            dataIn = dataIn.Clone();
            dataIn.TransformVertices(m_Translate, m_Rotation, m_Scale, m_GroupName);

            if (m_DataOut)
            {
                m_DataOut.SetValue(dataIn);
            }

            SetResult(dataIn);

            return true;
        }

        /* --------------------------------- Inspector -------------------------------- */
        protected override void DrawNodeInspector()
        {
            // The group name is free text passed straight to TransformVertices, and it is empty by
            // default.
            m_GroupName = RGUI.Field(m_GroupName, "Group Name");
            m_Translate.Field("Translate");
            m_Rotation.Field("Rotation");
            m_Scale.Field("Scale");
        }
        /* ----------------------------------------------------------------------------- */
    }
}
