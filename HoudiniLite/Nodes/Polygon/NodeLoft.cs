/*
 * Builds a mesh that joins successive lines of its line input. Initialize creates the closed and
 * flip toggles only when none were deserialized, without setting an initial value, and always
 * shows them as toggles. Calculate passes the first connected line data to Loft with the closed
 * flag and can flip the resulting triangles. The mesh goes to the output knob and node result, and
 * with no input both are cleared.
 */
using NodeEditorFramework;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Polygon/Loft", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Calculates a connecting mesh between subsequent lines, this can only happen when the 2 lines have the same number of points.")]
    public class NodeLoft : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In", Direction.In, typeof(LineData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        // When true, Loft is asked to also join the last piece, as for a closed loop.
        [RegisterParameter("Closed", "Should the last piece be connected as if it was a closed loop.")]
        [SerializeField]
        private BoolParameter m_Closed;

        [SerializeField]
        [RegisterParameter("FlipNormals", "Flips polygons around so the culled side is turned the other way.")]
        private BoolParameter m_FlipNormals;

        public override string GetID
        {
            get
            {
                return "Loft";
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // There is no SetInitialValue call here, so a new toggle starts at BoolParameter's own
            // default. SetToggle runs on every Initialize, including for restored parameters.
            m_Closed = m_Closed ?? ScriptableObject.CreateInstance<BoolParameter>().Initialize(this);
            m_Closed.SetToggle(true);

            m_FlipNormals = m_FlipNormals ?? ScriptableObject.CreateInstance<BoolParameter>().Initialize(this);
            m_FlipNormals.SetToggle(true);
        }

        /* --------------------------------- Calculate -------------------------------- */
        public override bool Calculate()
        {
            LineData dataIn = null;
            if (m_DataIn.connections.Count != 0)
            {
                dataIn = m_DataIn.connections[0].GetValue<LineData>();
            }

            if (dataIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<MeshData>(null);
                return true;
            }

            // Loft returns the mesh that is optionally flipped and then published below.
            MeshData meshOut = dataIn.Loft(m_Closed);

            // To show the shadow on the right side we have to flip it
            if (m_FlipNormals)
            {
                // Flipping after lofting reverses the winding of every generated triangle, which
                // turns the culled side the other way.
                meshOut.FlipTriangles();
            }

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
            m_Closed.Field("Closed");
            m_FlipNormals.Field("Flip Normals");
        }
        /* ----------------------------------------------------------------------------- */
    }
}
