/*
 * Reflects the input geometry across a plane given by a center point and a normal direction,
 * optionally keeping the unreflected copy. Calculate clones the first input's geometry, mirrors
 * the clone, and, when Keep Original is set, merges a fresh clone of the input ahead of it. The
 * result goes to both the output and the node's result. A missing or null input clears both. The
 * two vector parameters are created in Initialize only when not already deserialized.
 */
using UnityEngine;
using NodeEditorFramework;
using System.ComponentModel;
using RapidGUI;

namespace HoudiniLite
{
    [Node(false, "Utility/Mirror", typeof(Procedural3DCanvas))]
    [Description("Mirrors the object over a plane.")]
    public class NodeMirror : BaseNode
    {
        // Inputs
        [SerializeField]
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        private ValueConnectionKnob m_DataIn;

        // Outputs
        [SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        private ValueConnectionKnob m_DataOut;

        [RegisterParameter("Center", "The origin of the plane.")]
        [SerializeField]
        private Vector3Parameter m_MirrorCenter;
        [RegisterParameter("Direction", "The direction of the normal of the mirror plane.")]
        [SerializeField]
        private Vector3Parameter m_MirrorDirection;

        [SerializeField]
        private bool m_KeepOriginal = true;

        public override string GetID { get { return "Mirror"; } }

        protected override void Initialize()
        {
            base.Initialize();

            // Defaults give a plane through the origin with normal +Y, which is the XZ plane.
            m_MirrorCenter = m_MirrorCenter ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.zero);
            m_MirrorDirection = m_MirrorDirection ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.up);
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

            GeometryData result = geo.Clone();
            // The Plane constructor takes the normal first and then a point on the plane, and it
            // normalizes the normal, so the length of Direction does not matter.
            result.Mirror(new Plane(m_MirrorDirection, m_MirrorCenter));
            if (m_KeepOriginal)
            {
                // The unmirrored clone comes first in the merge and the mirrored one second. Both
                // are clones, so the upstream geometry is not modified.
                result = GeometryData.Merge(geo.Clone(), result);
            }

            if (m_DataOut)
                m_DataOut.SetValue(result); // We can not just set the geometry here because it is a referencetype.

            SetResult(result);

            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_MirrorCenter.Field("Center");
            m_MirrorDirection.Field("Direction");

            m_KeepOriginal = RGUI.Field(m_KeepOriginal, "Keep Original");
        }
    }
}
