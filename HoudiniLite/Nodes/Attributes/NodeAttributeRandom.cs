/*
 * Copies the incoming geometry and gives every vertex a seeded random value, keyed by the hash of
 * the attribute name. The value can be an int, a float or a Vector3, chosen from m_Types. The min
 * and max bounds are parameters whose concrete class must match that choice. A type change in the
 * inspector rebuilds both bounds before m_CurrentType is updated. SetAttributes temporarily
 * reseeds Unity's global generator, dispatches to a typed overload, and then restores the
 * generator's earlier state.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using NodeEditorFramework;
using RapidGUI;

namespace HoudiniLite
{
    [Description("Adds a random value to each vertex, which can be retrieved later on by using the attribute name.")]
    [Node(false, "Attributes/Attribute Random", new Type[] { typeof(Procedural3DCanvas) })]
    public class NodeAttributeRandom : BaseNode
    {
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn = null;

        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut = null;

        [SerializeField]
        [RegisterParameter("Seed", "The seed used to generate random values.")]
        IntParameter m_Seed = null;

        [SerializeField]
        CompiledBaseParameter m_MinValue = null;

        [SerializeField]
        CompiledBaseParameter m_MaxValue = null;

        [SerializeField]
        string m_AttributeName = "attribute";
        
        int m_Type = 1;
        // The order matters: indexes 0, 1 and 2 must match the switch cases in UpdateParameterType
        // and SetAttributes.
        static readonly string[] m_Types = new string[] { "int", "float", "vector 3" };
        // Serialized so that Initialize can restore m_Type. The starting value of 1 matches the
        // FloatParameter bounds created in Initialize.
        [SerializeField]
        int m_CurrentType = 1;

        public override string GetID
        {
            get
            {
                return "Attribute Random";
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Bounds that already exist were deserialized, so the selection is restored from the
            // stored type.
            if (m_MinValue)
            {
                m_Type = m_CurrentType;
            }

            // Missing parameters get defaults: seed 0 and a float range from 0 to 1.
            m_Seed = m_Seed ?? ScriptableObject.CreateInstance<IntParameter>().Initialize(this).SetInitialValue(0);
            m_MinValue = m_MinValue ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(0);
            m_MaxValue = m_MaxValue ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(1);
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

            inputData = inputData.Clone();

            SetAttributes(inputData);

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
            m_Seed.Field("Seed");

            bool guiChanged = GUI.changed;
            GUI.changed = false;

            m_Type = EditorHelper.Selection(m_Type, m_Types, "Variable Type");

            if (GUI.changed)
            {
                // Both calls compare against the old m_CurrentType. It is updated only afterwards,
                // because updating it first would make the second call do nothing.
                UpdateParameterType(m_Type, m_CurrentType, ref m_MinValue);
                UpdateParameterType(m_Type, m_CurrentType, ref m_MaxValue);
                m_CurrentType = m_Type;
                canvas.OnNodeChange(this);
                // Throws ExitGUIException so the rest of this pass doesn't draw the replaced
                // bounds.
                GUIUtility.ExitGUI();
            }

            m_MinValue.Field("Min");
            m_MaxValue.Field("Max");

            GUI.changed |= guiChanged;
        }

        void UpdateParameterType(int newType, int currentType, ref CompiledBaseParameter parameter)
        {
            if (newType == currentType)
            {
                return;
            }

            // The new bounds start with the parameter class's default expression. Any values typed
            // earlier are dropped.
            switch (m_Type)
            {
                case 0:
                    parameter = ScriptableObject.CreateInstance<IntParameter>().Initialize(this); 
                    break;
                case 1:
                    parameter = ScriptableObject.CreateInstance<FloatParameter>().Initialize(this);
                    break;
                case 2:
                    parameter = ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this);
                    break;
                default:
                    break;
            }
        }

        void SetAttributes(GeometryData geometry)
        {
            // The caller's random state is saved and restored, so reseeding here does not change
            // the random sequence used elsewhere. The same seed and vertex order always give the
            // same values.
            UnityEngine.Random.State previous = UnityEngine.Random.state;
            UnityEngine.Random.InitState(m_Seed);

            switch (m_Type)
            {
                case 0:
                    // The casts rely on m_MinValue and m_MaxValue having been built for m_Type.
                    SetAttributes(geometry, ((IntParameter)m_MinValue), ((IntParameter)m_MaxValue));
                    break;
                case 1:
                    SetAttributes(geometry, ((FloatParameter)m_MinValue), ((FloatParameter)m_MaxValue));
                    break;
                case 2:
                    SetAttributes(geometry, ((Vector3Parameter)m_MinValue), ((Vector3Parameter)m_MaxValue));
                    break;
                default:
                    break;
            }

            UnityEngine.Random.state = previous;
        }
        
        void SetAttributes(GeometryData geometry, int min, int max)
        {
            int hash = m_AttributeName.GetHashCode();
            Vertex[] vertices = geometry.GetVertices();

            for (int i = 0; i < vertices.Length; i++)
            {
                // The int form of Random.Range excludes max: min 0 and max 10 gives 0 through 9.
                // When min equals max, it returns min.
                vertices[i].SetInt(hash, UnityEngine.Random.Range(min, max));
            }
        }

        void SetAttributes(GeometryData geometry, float min, float max)
        {
            int hash = m_AttributeName.GetHashCode();
            Vertex[] vertices = geometry.GetVertices();

            for (int i = 0; i < vertices.Length; i++)
            {
                // The float form of Random.Range includes both ends.
                vertices[i].SetFloat(hash, UnityEngine.Random.Range(min, max));
            }
        }

        void SetAttributes(GeometryData geometry, Vector3 min, Vector3 max)
        {
            int hash = m_AttributeName.GetHashCode();
            Vertex[] vertices = geometry.GetVertices();

            for (int i = 0; i < vertices.Length; i++)
            {
                // Each vertex uses three draws, in x, y, z order. Each component falls between its
                // own min and max component.
                vertices[i].SetVector(hash, new Vector3(UnityEngine.Random.Range(min.x, max.x), UnityEngine.Random.Range(min.y, max.y), UnityEngine.Random.Range(min.z, max.z)));
            }
        }
    }
}
