/*
 * Places a chosen number of points on incoming geometry and outputs them as point data. Initialize
 * creates the point-count parameter only when none was deserialized, and it always enforces a
 * minimum of one. Calculate reads the first connection on the input knob and asks a copy of the
 * geometry for random points using the count and the seed. The points are wrapped in PointData and
 * published to the output knob and node result, and with no input both are cleared.
 */
using NodeEditorFramework;
using RapidGUI;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Polygon/Scatter", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Generates points and scatters it over the data.\nPoints: put point on the same location as an existing point.\nLines: put points randomly on the lines\nMesh: put points on the surface of the mesh.")]
    public class NodeScatter : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        [SerializeField]
        private ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        private ValueConnectionKnob m_DataOut;

        /* --------------------------------- Parameters -------------------------------- */
        [RegisterParameter("NumPoints", "The number of points to scatter on the object.")]
        [SerializeField]
        private IntParameter m_NumPoints;

        /* ------------------------------ Node Properties ------------------------------ */
        [SerializeField]
        private int m_Seed;
        /* ----------------------------------------------------------------------------- */

        protected override void Initialize()
        {
            base.Initialize();

            m_NumPoints = m_NumPoints ?? ScriptableObject.CreateInstance<IntParameter>().Initialize(this).SetInitialValue(10);
            // Applied after the null-coalescing, so a parameter loaded from a saved graph is also
            // held to at least one point.
            m_NumPoints.SetMinValue(1);
        }

        public override string GetID
        {
            get
            {
                return "Scatter";
            }
        }

        /* --------------------------------- Calculate -------------------------------- */
        public override bool Calculate()
        {
            GeometryData dataIn = null;
            if (m_DataIn.connections.Count != 0)
            {
                dataIn = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if (dataIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<GeometryData>(null);
                return true;
            }

            // We are not changing the original mesh
            dataIn = dataIn.Clone();

            // The output is always point data, whatever kind of geometry came in. The point count
            // parameter and the serialized seed are both handed to GetRandomPoints.
            PointData scatteredPointData = new PointData(dataIn.GetRandomPoints(m_NumPoints, m_Seed));

            if (m_DataOut)
            {
                m_DataOut.SetValue(scatteredPointData);
            }

            SetResult(scatteredPointData);

            return true;
        }

        /* --------------------------------- Inspector -------------------------------- */
        protected override void DrawNodeInspector()
        {
            m_NumPoints.Field("Num Points");
            // A plain integer field; a changed value is the seed given to GetRandomPoints on the
            // next calculation.
            m_Seed = RGUI.Field(m_Seed, "Seed");
        }
        /* ----------------------------------------------------------------------------- */
    }
}
