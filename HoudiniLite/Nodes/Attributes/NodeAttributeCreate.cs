/*
 * Copies the incoming geometry and writes one user-chosen value onto every vertex, keyed by the
 * hash of the attribute name. The inspector picks the value type from CustomVariableHelper's list,
 * and UpdateType replaces m_Value whenever that type changes. Calculate then evaluates m_Value
 * once per vertex, with the data forwarder pointed at that vertex. m_CurrentType is serialized
 * together with m_Value, so a reloaded node keeps its parameter instead of building a new one.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using NodeEditorFramework;
using RapidGUI;

namespace HoudiniLite
{
    [Description("Adds a chosen value to each vertex, which can be retrieved later on by using the attribute name.")]
    [Node(false, "Attributes/Attribute Create", new Type[] { typeof(Procedural3DCanvas) })]
    public class NodeAttributeCreate : BaseNode
    {
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        int m_Type = 1;
        [SerializeField]
        int m_CurrentType = -1;
        [SerializeField]
        CompiledBaseParameter m_Value;
        [SerializeField]
        string m_AttributeName = "attribute";

        public override string GetID
        {
            get { return "Attribute Create"; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // When m_Value was deserialized, copying m_CurrentType into m_Type makes UpdateType
            // return early and keep it. On a fresh node, m_Type 1 differs from -1, so a
            // FloatParameter (index 1) is created.
            if (m_Value != null)
            {
                m_Type = m_CurrentType; 
            }
            
            UpdateType();
        }

        public override bool Calculate()
        {
            GeometryData inputData = null;

            if (m_DataIn.connections.Count != 0)
            {
                inputData = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if (inputData == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }

            // The clone keeps the upstream node's geometry unchanged.
            inputData = inputData.Clone();
            VariableDataForwarder forwarder = m_Value.DataForwarder;

            Vertex[] vertices = inputData.GetVertices();
            forwarder.SetVertexList(vertices);
            int hash = m_AttributeName.GetHashCode();

            for (int i = 0; i < vertices.Length; i++)
            {
                // The forwarder is moved to vertex i before m_Value writes its attribute into that
                // array slot by ref.
                forwarder.SetIndex(i);
                m_Value.SetAttribute(hash, ref vertices[i]);
            }
            
            if (m_DataOut)
            {
                m_DataOut.SetValue(inputData);
            }

            SetResult(inputData);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_AttributeName = RGUI.Field(m_AttributeName, "Attribute Name");

            // GUI.changed is saved and cleared so that only the type popup is detected below. The
            // saved flag is ORed back at the end.
            bool guiChanged = GUI.changed;
            GUI.changed = false;

            m_Type = CustomVariableHelper.DrawType(m_Type);

            if (GUI.changed)
            {
                UpdateType();
                canvas.OnNodeChange(this);
                // Ends this GUI pass because m_Value was just replaced. The new parameter is drawn
                // from the next pass.
                throw new ExitGUIException();
            }

            m_Value.Field("Value");
            GUI.changed |= guiChanged;
        }

        void UpdateType()
        {
            if (m_CurrentType == m_Type)
            {
                return;
            }

            m_CurrentType = m_Type;
            m_Value = CustomVariableHelper.GetVariableOfType(m_Type, this);
        }
    }
}
