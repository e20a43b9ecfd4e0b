/*
 * Builds a single polyline from a stored array of positions. Positions are taken from the children
 * of a chosen Transform only when the inspector button is pressed, or are supplied through
 * SetPoints. Calculate turns each stored position into a Vertex and builds one index list,
 * repeating the first index when the line is closed. With no stored points the result and the
 * output are both cleared.
 */
using NodeEditorFramework;
using System;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Import/Data Line", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("This node creates a path from the positions that given by the children of the root object.\n**The node does not automatically update the positions, click \"Update Positions\" to update the node positions.**")]
    public class NodeDataLine : BaseNode
    {
        [SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(LineData))]
        protected ValueConnectionKnob m_DataOut;

        // Not marked for serialization, unlike m_Points, so only the captured positions persist
        // with the node.
        private Transform m_Transform;

        [SerializeField]
        private Vector3[] m_Points = new Vector3[0];

        [SerializeField]
        private bool m_CloseLine;

        public override string GetID { get { return "Data Line"; } }

        public override bool Calculate()
        {
            if(m_Points.Length < 1)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }

            Vertex[] verts = Array.ConvertAll(m_Points, new Converter<Vector3, Vertex>(p => new Vertex(p)));
            // A closed line gets one extra index. Example: 4 points closed give indices 0,1,2,3,0.
            int[] indices = new int[verts.Length + (m_CloseLine ? 1 : 0)];
            for (int i = 0; i < indices.Length; i++)
            {
                // The modulo wraps only the extra last index back to 0. A single closed point
                // gives 0,0.
                indices[i] = i % verts.Length;
            }

            // A single index array, so the output holds exactly one line.
            LineData line = new LineData(verts, new[] { indices });

            if (m_DataOut)
            {
                m_DataOut.SetValue(line);
            }

            SetResult(line);
            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_Transform = EditorHelper.AssetField<Transform>(m_Transform, "Root Point", true);

            if (UnityEngine.GUILayout.Button("Update Positions"))
            {
                m_Points = GetPointsFromTransform();
                // The canvas is told the node changed, so the new positions flow downstream.
                canvas.OnNodeChange(this);
            }

            m_CloseLine = UnityEngine.GUILayout.Toggle(m_CloseLine, "Close Line");
        }

        private Vector3[] GetPointsFromTransform()
        {
            if (m_Transform == null)
                return new Vector3[0];

            // Only direct children are read, in sibling order, using their world-space positions.
            Vector3[] points = new Vector3[m_Transform.childCount];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = m_Transform.GetChild(i).position;
            }
            return points;
        }

        public void SetPoints(Vector3[] points)
        {
            // Stores the given array reference as is, without notifying the canvas.
            m_Points = points;
        }
    }
}
