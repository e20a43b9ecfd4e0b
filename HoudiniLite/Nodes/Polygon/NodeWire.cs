/*
 * Turns a line into a tube mesh. GetCircle builds a closed circular line from the radius and
 * division parameters. Calculate sweeps that circle along the first connected line with
 * SweepShape, passing the continuous flag and the up vector. Initialize creates the three
 * parameters only when none were deserialized and always holds divisions to at least three. The
 * mesh goes to the output knob and node result, and with no input both are cleared.
 */
using NodeEditorFramework;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Polygon/Wire", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Constructs a tube around a line, converting it from line to mesh.")]
    public class NodeWire : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In", Direction.In, typeof(LineData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        [SerializeField]
        [RegisterParameter("Up", "The up direction is used together with the forward (normal) direction to calculate the right direction.\nWhen up and forward almost overlap, the sweep direction is undefined and gives problems.")]
        private Vector3Parameter m_UpVector;

        [SerializeField]
        [RegisterParameter("Radius", "The thickness of the wire.")]
        private FloatParameter m_Radius;

        [SerializeField]
        [RegisterParameter("Divisions", "The detail of the wire.")]
        private IntParameter m_Divisions;

        // Passed to SweepShape and labelled Connect continuous in the inspector.
        [SerializeField]
        private bool m_Continuous;

        public override string GetID
        {
            get
            {
                return "Wire";
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            m_UpVector = m_UpVector ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.up);
            m_Radius = m_Radius ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(0.1f);
            m_Divisions = m_Divisions ?? ScriptableObject.CreateInstance<IntParameter>().Initialize(this).SetInitialValue(12);
            // Three divisions is the smallest count whose cross section encloses an area. The
            // minimum is applied on every Initialize, so loaded parameters obey it too.
            m_Divisions.SetMinValue(3);
        }

        /* --------------------------------- Calculate -------------------------------- */
        public override bool Calculate()
        {
            LineData lineIn = null;
            if (m_DataIn.connections.Count != 0)
            {
                lineIn = m_DataIn.connections[0].GetValue<LineData>();
            }

            if (lineIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<MeshData>(null);
                return true;
            }

            // The circle is rebuilt on every calculation from the current radius and divisions.
            MeshData meshOut = lineIn.SweepShape(GetCircle(), m_Continuous, m_UpVector);

            if (m_DataOut)
            {
                m_DataOut.SetValue(meshOut);
            }

            SetResult(meshOut);

            return true;
        }

        /* --------------------------------- Inspector -------------------------------- */
        protected override void DrawNodeInspector()
        {
            m_UpVector.Field("Up");
            m_Radius.Field("Radius");
            m_Divisions.Field("Divisions");
            m_Continuous = GUILayout.Toggle(m_Continuous, "Connect continuous");
        }
        /* ----------------------------------------------------------------------------- */

        /// <summary>
        /// Create a circle (to be used as a cross section for sweeping)
        /// </summary>
        /// <returns></returns>
        private LineData GetCircle()
        {
            float radius = m_Radius;

            // One vertex per division, plus one extra index so the loop can return to its start.
            Vertex[] verts = new Vertex[m_Divisions];
            int[] indices = new int[m_Divisions + 1];

            for (int i = 0; i < m_Divisions; i++)
            {
                // Angles are evenly spaced round the full circle; 4 divisions gives 0, pi/2, pi
                // and 3pi/2 radians.
                float angle = Mathf.PI * 2 * ((float)i / m_Divisions);

                // Each coordinate is halved before scaling, so points sit at a distance of radius
                // / 2 from the centre. Radius 0.1 with 4 divisions gives (0.05, 0), (0, 0.05),
                // (-0.05, 0) and (0, -0.05), all at z = 0 in the XY plane.
                float posX = (Mathf.Cos(angle) / 2) * radius;
                float posY = (Mathf.Sin(angle) / 2) * radius;

                verts[i] = new Vertex(new Vector3(posX, posY, 0));

                indices[i] = i;
            }

            // Repeating index 0 at the end closes the loop. With 4 divisions the index list is 0,
            // 1, 2, 3, 0.
            indices[indices.Length - 1] = 0;

            // A single index array means the line data holds one polyline, the closed circle.
            return new LineData(verts, new int[][] { indices });
        }
    }
}
