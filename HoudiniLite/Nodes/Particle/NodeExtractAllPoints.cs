/*
 * Turns incoming geometry into point data holding its vertices. Calculate reads the first
 * connection on the input knob, copies the geometry and takes its vertices. When the inspector
 * toggle is on, GetUniqueVertices reduces them to one per distinct position before they are
 * wrapped in PointData. The result goes to the output knob and the node result, and with no input
 * both are set to null.
 */
using NodeEditorFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using RapidGUI;

namespace HoudiniLite
{
    [Node(false, "Particle/Extract All Points", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Extract all points from a geometry and store them in a new point data.")]
    public class NodeExtractAllPoints : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(PointData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        // Set by the inspector toggle. When false, every vertex is kept in its original order,
        // duplicates included.
        [SerializeField]
        private bool m_UniquePoints;

        public override string GetID
        {
            get
            {
                return "Extract All Points";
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

            if(dataIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<GeometryData>(null);
                return true;
            }

            // We are not changing the original mesh
            dataIn = dataIn.Clone();

            Vertex[] verts = dataIn.GetVertices();
            // Example: a mesh whose 24 vertices sit on 8 distinct corner positions yields 8 points
            // on this path and 24 without it.
            if(m_UniquePoints)
            {
                verts = GetUniqueVertices(verts);
            }

            PointData pointData = new PointData(verts);

            if (m_DataOut)
            {
                m_DataOut.SetValue(pointData);
            }

            SetResult(pointData);

            return true;
        }

        /* --------------------------------- Inspector -------------------------------- */
        protected override void DrawNodeInspector()
        {
            m_UniquePoints = GUILayout.Toggle(m_UniquePoints, new GUIContent("Unique Points", "Makes a point with the same position only appear once, but loses point order."));
        }

        /// <summary>
        /// Return all vertices but make sure we only have 1 instance of each
        /// </summary>
        /// <param name="vertices"></param>
        /// <returns></returns>
        private Vertex[] GetUniqueVertices(Vertex[] vertices)
        {
            // Keyed on position, so the first vertex seen at each position wins. Later vertices at
            // the same position are dropped even if their other data differ. Dictionary lookup
            // uses Vector3.Equals, which compares components exactly, so positions that differ
            // only by rounding error stay separate.
            Dictionary<Vector3, Vertex> uniqueVertices = new Dictionary<Vector3, Vertex>();

            for (int v = 0; v < vertices.Length; v++)
            {
                if (!uniqueVertices.ContainsKey(vertices[v].Position))
                {
                    uniqueVertices.Add(vertices[v].Position, vertices[v]);
                }
            }

            // Dictionary does not guarantee that Values follows insertion order, which is why the
            // toggle's tooltip says point order is lost.
            return uniqueVertices.Values.ToArray();
        }
        /* ----------------------------------------------------------------------------- */
    }
}
