/*
 * Merges points of incoming geometry that lie within a snap distance of each other. Initialize
 * creates the snap distance and fast-fuse parameters only when none were deserialized, and it
 * always reapplies the slider range and toggle display. Calculate reads the first connection on
 * the input knob, fuses the points of a copy, and publishes the copy to the output knob and the
 * node result. With no input both are cleared.
 */
using NodeEditorFramework;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Polygon/Fuse", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Fuse points together that are a set distance apart.\nNOTE: all attribute data is lost when using this node")]
    public class NodeFuse : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In", Direction.In, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        // Defaults to 0.001. The slider range set in Initialize runs from 0.00001 to 0.1.
        [RegisterParameter("Snap Distance", "The max distance between to points to snap them together to be merged to 1 point.")]
        [SerializeField]
        private FloatParameter m_SnapDistance;

        // Passed to FusePoints together with the snap distance, and false by default.
        [RegisterParameter("Fast Fuse", "Uses a faster method for fusing points, but might not always fuse points that are close enough.")]
        [SerializeField]
        private BoolParameter m_FastFuse;

        public override string GetID
        {
            get
            {
                return "Fuse";
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            m_SnapDistance = m_SnapDistance ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(0.001f);
            // These calls run on every Initialize, so a parameter restored from a saved graph also
            // gets the range and slider display.
            m_SnapDistance.SetMinMaxValue(0.00001f, 0.1f);
            m_SnapDistance.SetSlider(true);

            m_FastFuse = m_FastFuse ?? ScriptableObject.CreateInstance<BoolParameter>().Initialize(this).SetInitialValue(false);
            m_FastFuse.SetToggle(true);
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
            // Runs on the clone, so the upstream geometry keeps its points and attributes.
            dataIn.FusePoints(m_SnapDistance, m_FastFuse);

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
            m_SnapDistance.Field("Snap Distance");
            m_FastFuse.Field("Fast Fuse");
        }
        /* ----------------------------------------------------------------------------- */
    }
}
