/*
 * Combines any number of geometry inputs into one geometry, in the order of the input's
 * connections. Calculate collects every non-null value from the multi-connection knob and passes
 * them together to GeometryData.Merge. The result goes both to the output and to the node's
 * result. The inspector lists each connection by its source node's title, with a "^" button that
 * moves an entry up one place. Moving an entry rewires the input's connections in the new order,
 * which changes the merge order on the next calculation.
 */
using System.Collections.Generic;
using UnityEngine;
using NodeEditorFramework;
using System.ComponentModel;

namespace HoudiniLite
{
    [Node(false, "Utility/Merge", typeof(Procedural3DCanvas))]
    [Description("Merge multiple objects of the same type to one object.\nIf an object is of a different type than the first object, it is discarded.")]
    public class NodeMerge : BaseNode
    {
        // Inputs
        [SerializeField]
        [ValueConnectionKnob("Multi In", Direction.In, typeof(GeometryData), MaxConnectionCount = ConnectionCount.Multi)]
        private ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        private ValueConnectionKnob m_DataOut;

        public override string GetID { get { return "Merge"; } }

        public override bool Calculate()
        {
            List<ValueConnectionKnob> connections = m_DataIn.connections;
            var objects = new List<GeometryData>();

            // Connection order is the merge order. Inputs that yield null are skipped, so with no
            // usable input an empty array is merged.
            foreach (var connection in connections)
            {
                GeometryData geo = connection.GetValue<GeometryData>();

                if (geo != null)
                {
                    objects.Add(geo);
                }
            }

            GeometryData result = GeometryData.Merge(objects.ToArray());

            m_DataOut.SetValue(result);

            SetResult(result);

            return true;
        }

        protected override void DrawNodeInspector()
        {
            // The swap is only recorded while the rows are drawn and is applied after the loop, so
            // the list does not change during layout.
            int swapIndexA = -1;
            int swapIndexB = -1;
            List<ValueConnectionKnob> allConnections = m_DataIn.connections;

            for (int i = 0; i < allConnections.Count; i++)
            {
                GUILayout.BeginHorizontal();

                var connection = allConnections[i];
                GUILayout.Label(connection.body.Title);
                // The first row gets no button because it cannot move higher. Pressing "^" on row
                // index 2 records indices 1 and 2 for swapping.
                if (i > 0)
                {
                    if (GUILayout.Button("^"))
                    {
                        swapIndexA = i - 1;
                        swapIndexB = i;
                    }
                }
                GUILayout.EndHorizontal();
            }

            if (swapIndexA != -1 && swapIndexB != -1)
            {
                // After the two entries are swapped, the knob's connections are cleared and each
                // entry is reapplied in the new order.
                var temp = allConnections[swapIndexB];
                allConnections[swapIndexB] = allConnections[swapIndexA];
                allConnections[swapIndexA] = temp;
                // Update connection points
                m_DataIn.ClearConnections(true);
                for (int i = 0; i < allConnections.Count; i++)
                {
                    m_DataIn.ApplyConnection(allConnections[i]);
                }
            }
        }
    }
}
