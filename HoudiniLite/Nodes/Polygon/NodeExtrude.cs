/*
 * Extrudes incoming geometry and outputs the extended result. Initialize creates the direction,
 * distance and divisions parameters only when none were deserialized, and it always enforces a
 * minimum of one division. Calculate reads the first connection on the input knob and hands every
 * parameter and toggle to GeometryData.Extrude. The returned value becomes both the output knob
 * value and the node result, and with no input both are cleared. The inspector draws the same
 * settings and greys out the direction while the normal is used.
 */
using NodeEditorFramework;
using RapidGUI;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Polygon/Extrude", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Extrudes extra geometry from the existing geometry.\nFor points, creates a line.\nFor lines, creates a plane.\nFor polygons, creates a 3d shape.")]
    public class NodeExtrude : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        /* --------------------------------- Parameters -------------------------------- */
        [RegisterParameter("Direction", "The direction to extrude the shape in.")]
        [SerializeField]
        private Vector3Parameter m_Direction;

        // Defaults to 0.1, a value set only when the node is new.
        [SerializeField]
        [RegisterParameter("Distance", "The distance to extrude the shape over.")]
        private FloatParameter m_Distance;

        // Clamped to at least 1 by Initialize on every load, so saved graphs are held to the same
        // minimum.
        [SerializeField]
        [RegisterParameter("Divisions", "The number of divisions over the extrusion.")]
        private IntParameter m_Divisions;

        /* ------------------------------ Node Properties ------------------------------ */
        [SerializeField]
        private string m_Group = "";

        // While this is true, the inspector disables the Direction field because the extrusion
        // then follows the normal. Both values are still passed to Extrude on every calculation.
        [SerializeField]
        private bool m_UseNormal = true;

        // Passed to Extrude unchanged and labelled Extrude individual in the inspector.
        [SerializeField]
        private bool m_ExtrudeIndividual = false;

        [SerializeField]
        private bool m_FlipPolygons = false;

        // Passed to Extrude as its last argument and labelled Keep back polygon in the inspector.
        [SerializeField]
        private bool m_KeepBack = false;

        public override string GetID
        {
            get
            {
                return "Extrude";
            }
        }
        /* ----------------------------------------------------------------------------- */

        protected override void Initialize()
        {
            base.Initialize();

            m_Direction = m_Direction ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.up);
            m_Distance = m_Distance ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(0.1f);
            m_Divisions = m_Divisions ?? ScriptableObject.CreateInstance<IntParameter>().Initialize(this).SetInitialValue(1);
            // Called outside the null-coalescing, so the minimum also applies to a parameter
            // restored from a saved graph.
            m_Divisions.SetMinValue(1);
        }

        /* -------------------------------- Calculate ------------------------------- */
        public override bool Calculate()
        {
            GeometryData dataIn = null;
            if (m_DataIn.connections.Count != 0)
            {
                dataIn = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if(dataIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<GeometryData>(null);
                return true;
            }

            // We are not changing the original mesh
            dataIn = dataIn.Extrude(m_Group, m_Distance, m_UseNormal, m_Direction, m_Divisions, m_ExtrudeIndividual, m_FlipPolygons, m_KeepBack);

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
            m_Group = RGUI.Field(m_Group, "Group");
            m_ExtrudeIndividual = GUILayout.Toggle(m_ExtrudeIndividual, "Extrude individual");
            m_Distance.Field("Distance");
            m_UseNormal = GUILayout.Toggle(m_UseNormal, "Use Normal");
            // BeginEnabled and EndEnabled must stay paired. Only the Direction field drawn between
            // them is disabled, and only while m_UseNormal is on.
            RGUI.BeginEnabled(!m_UseNormal);
            m_Direction.Field("Direction");
            RGUI.EndEnabled();
            m_Divisions.Field("Divisions");
            m_FlipPolygons = GUILayout.Toggle(m_FlipPolygons, "Flip polygons");
            m_KeepBack = GUILayout.Toggle(m_KeepBack, "Keep back polygon");
        }
        /* ----------------------------------------------------------------------------- */
    }
}
