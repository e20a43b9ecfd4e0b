/*
 * Reverses the facing of every triangle in incoming mesh data. Calculate reads the first
 * connection on the input knob and normally flips a copy. With Keep original on, it instead merges
 * an unflipped copy with a flipped copy, so each triangle appears once per facing. The result goes
 * to the output knob and node result, and with no input both are cleared.
 */
using NodeEditorFramework;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Polygon/Flip Polygons", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Reverses the normal direction of each polygon in a mesh.")]
    public class NodeFlipPolygons : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In", Direction.In, typeof(MeshData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        // When true, the output combines the original triangles with a flipped copy of them rather
        // than replacing them.
        [SerializeField]
        private bool m_KeepOriginal;

        public override string GetID
        {
            get
            {
                return "Flip Polygons";
            }
        }

        /* --------------------------------- Calculate -------------------------------- */
        public override bool Calculate()
        {
            MeshData dataIn = null;
            if (m_DataIn.connections.Count != 0)
            {
                dataIn = m_DataIn.connections[0].GetValue<MeshData>();
            }

            if (dataIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<MeshData>(null);
                return true;
            }

            // We are not changing the original mesh
            if (m_KeepOriginal)
            {
                // Two separate clones are needed because FlipTriangles changes the mesh it is
                // called on. Flipping one clone leaves the other as the unflipped half of the
                // merge.
                MeshData orginal = dataIn.Clone() as MeshData;
                MeshData flipped = dataIn.Clone() as MeshData;
                flipped.FlipTriangles();

                dataIn = GeometryData.Merge(orginal, flipped) as MeshData;
            }
            else
            {
                // Flipping a clone leaves the upstream node's mesh untouched.
                dataIn = dataIn.Clone() as MeshData;
                dataIn.FlipTriangles();
            }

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
            m_KeepOriginal = GUILayout.Toggle(m_KeepOriginal, "Keep original");
        }
        /* ----------------------------------------------------------------------------- */
    }
}
