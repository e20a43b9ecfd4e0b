/*
 * Turns the input geometry into point data whose vertices are reordered by the chosen key: an X, Y
 * or Z position, a per-vertex float parameter, or a float or int attribute. Calculate clones the
 * vertices, tags each with its original index, and sorts the tagged array with PointSorter. It
 * then optionally reverses the array and strips the tags into a PointData. In Value mode, the
 * parameter's data forwarder is given the vertex list before sorting. The comparer then points it
 * at each compared vertex's index. The output is point data, not geometry, and is null when there
 * is no input.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using NodeEditorFramework;
using System.ComponentModel;
using RapidGUI;

namespace HoudiniLite
{
    [Node(false, "Utility/Sort", typeof(Procedural3DCanvas))]
    [Description("Sorts points according to a given compare function.")]
    public class NodeSort : BaseNode
    {
        /// <summary>
        /// The order must match m_SortDescriptions, because the serialized selection index is both
        /// shown against that array and cast to this enum.
        /// </summary>
        private enum SortType
        {
            xPos,
            yPos,
            zPos,
            Value,
            AttributeF,
            AttributeI,
        }

        private static readonly string[] m_SortDescriptions = {
            "By X",
            "By Y",
            "By Z",
            "By Value",
            "By Float Attribute",
            "By Int Attribute",
        };

        // Inputs
        [SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataIn;

        // Outputs
        [SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(PointData))]
        protected ValueConnectionKnob m_DataOut;

        // Serilize
        [SerializeField]
        private int m_SortSelection = 0;
        /// <summary>
        /// Hashed once per sort and used to look up the attribute on each vertex.
        /// </summary>
        [SerializeField]
        private string m_AttributeName = "Attribute";
        /// <summary>
        /// Evaluated per vertex in Value mode. Its default of 0 makes every key equal.
        /// </summary>
        [SerializeField]
        private FloatParameter m_Order;

        [SerializeField]
        private bool m_Reverse = false;

        public override string GetID { get { return "Sort"; } }

        protected override void Initialize()
        {
            base.Initialize();

            m_Order = m_Order ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(0f);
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
                SetResult(null);

                m_DataOut.SetValue(null);
                return true;
            }

            // The lambda increments the captured counter, tagging the vertices 0, 1, 2 and so on
            // in their input order. These tags are the indices the Value comparer gives to the
            // forwarder.
            int order = 0;
            var inputVertices = geo.CloneVertices();
            // The forwarder must hold this cloned list, because the indices passed during sorting
            // refer into it.
            m_Order.DataForwarder.SetVertexList(inputVertices);

            var result = Array.ConvertAll(inputVertices, vertex => new Tuple<Vertex, int>(vertex, order++));

            // Array.Sort is not a stable sort, so vertices with equal keys can come out in any
            // order.
            Array.Sort(result, new PointSorter((SortType)m_SortSelection, m_Order, m_AttributeName));

            // Reversing the whole sorted array turns ascending order into descending order.
            if (m_Reverse)
            {
                Array.Reverse(result);
            }

            PointData sortedPoints = new PointData(Array.ConvertAll(result, vert => vert.Item1));

            if (m_DataOut)
                m_DataOut.SetValue(sortedPoints); // We can not just set the geometry here because it is a referencetype.

            SetResult(sortedPoints);

            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_SortSelection = EditorHelper.Selection(m_SortSelection, m_SortDescriptions, "Sort by");

            // A GUI change made so far this frame, such as picking a new sort mode, is reported to
            // the canvas as a change to this node.
            if (GUI.changed)
                canvas.OnNodeChange(this);

            // Only Value and the two attribute modes need extra input. The position modes show
            // nothing more.
            switch ((SortType)m_SortSelection)
            {
                case SortType.Value:
                    m_Order.Field("Value");
                    break;
                case SortType.AttributeF:
                case SortType.AttributeI:
                    m_AttributeName = RGUI.Field(m_AttributeName, "Attribute");
                    break;
            }

            m_Reverse = GUILayout.Toggle(m_Reverse, "Reverse");
        }

        /// <summary>
        /// Compares tagged vertices by the key that the sort type selects. The attribute name is
        /// hashed once in the constructor.
        /// </summary>
        class PointSorter : IComparer<Tuple<Vertex, int>>
        {
            public PointSorter(SortType sortType, FloatParameter value, string attribute)
            {
                m_SortType = sortType;
                m_Value = value;
                m_AttributeHash = attribute.GetHashCode();
            }

            /// <summary>
            /// Returns negative, zero or positive in the same way as Comparer.Default. For xPos, a
            /// vertex at x=1 compared with one at x=3 gives a negative value, so it sorts first.
            /// </summary>
            public int Compare(Tuple<Vertex, int> x, Tuple<Vertex, int> y)
            {
                switch (m_SortType)
                {
                    case SortType.xPos:
                        return (Comparer<float>.Default.Compare(x.Item1.Position.x, y.Item1.Position.x));
                    case SortType.yPos:
                        return (Comparer<float>.Default.Compare(x.Item1.Position.y, y.Item1.Position.y));
                    case SortType.zPos:
                        return (Comparer<float>.Default.Compare(x.Item1.Position.z, y.Item1.Position.z));
                    case SortType.Value:
                        // The parameter is read once per side. The value at x's index is stored
                        // before the forwarder moves to y's index, and the implicit float
                        // conversion then reads y's value.
                        m_Value.DataForwarder.SetIndex(x.Item2);
                        float value = m_Value;
                        m_Value.DataForwarder.SetIndex(y.Item2);
                        return (Comparer<float>.Default.Compare(value, m_Value));
                    case SortType.AttributeF:
                        return (Comparer<float>.Default.Compare(x.Item1.GetFloat(m_AttributeHash), y.Item1.GetFloat(m_AttributeHash)));
                    case SortType.AttributeI:
                        return (Comparer<int>.Default.Compare(x.Item1.GetInt(m_AttributeHash), y.Item1.GetInt(m_AttributeHash)));
                    // Any other selection falls back to sorting by Z.
                    default:
                        return (Comparer<float>.Default.Compare(x.Item1.Position.z, y.Item1.Position.z));
                }
            }

            private SortType m_SortType;
            private FloatParameter m_Value;
            private int m_AttributeHash;
        }
    }
}
