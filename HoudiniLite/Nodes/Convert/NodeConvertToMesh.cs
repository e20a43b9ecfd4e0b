/*
 * Passes incoming geometry through a cast to MeshData. The input is cloned. The output knob gets
 * the clone cast with `as`, so a non-mesh input puts null on the output, while SetResult still
 * receives the uncast clone. A missing input clears both the result and the output.
 */
using NodeEditorFramework;
using System;

namespace HoudiniLite
{
    [Node(false, "Convert/To Mesh", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("Casts any type to the mesh type.\nIf the cast is invalid, the output is set to null.")]
    public class NodeConvertToMesh : BaseNode
    {
        [UnityEngine.SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_DataIn;

        [UnityEngine.SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        protected ValueConnectionKnob m_DataOut;

        public override string GetID { get { return "To Mesh"; } }

        public override bool Calculate()
        {
            GeometryData geom = null;
            if (m_DataIn.connections.Count != 0)
            {
                geom = m_DataIn.connections[0].GetValue<GeometryData>();
            }

            if (geom == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }

            // Don't modify the incoming value
            geom = geom.Clone();

            if (m_DataOut)
            {
                // `as` gives null when the clone is not a MeshData, for example a LineData input,
                // so only the knob value becomes null here.
                m_DataOut.SetValue(geom as MeshData);
            }

            // The result keeps the full clone whatever its type, so it can differ from what the
            // output knob carries.
            SetResult(geom);
            return true;
        }
    }
}
