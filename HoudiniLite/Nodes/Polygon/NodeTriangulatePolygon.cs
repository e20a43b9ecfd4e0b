/*
 * Fills a closed outline with triangles and can leave holes in the result. Calculate requires the
 * shape input but treats the holes input as optional. It copies whatever is present, reverses the
 * hole copy unless the Reverse toggle is set, and passes both to TriangulatePolygon on the shape
 * copy. The resulting mesh can be flipped before it goes to the output knob and node result.
 * Without a shape, both are cleared.
 */
using NodeEditorFramework;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Polygon/Triangulate Polygon", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Triangulates a polygon and fills the hole")]
    public class NodeTriangulatePolygon : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("In Shape", Direction.In, typeof(LineData))]
        [SerializeField]
        protected ValueConnectionKnob m_ShapeIn;

        // Optional: a missing connection leaves the holes value null, and that null is passed on
        // to TriangulatePolygon.
        [ValueConnectionKnob("In Holes", Direction.In, typeof(LineData))]
        [SerializeField]
        protected ValueConnectionKnob m_HolesIn;

        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        [SerializeField]
        [RegisterParameter("Flip", "Flips the polygon so the normal is on the other side")]
        private BoolParameter m_FlipPolygons;

        [SerializeField]
        [RegisterParameter("Reverse", "Reverse the order of the points in the holes if the shape shows up incorrectly")]
        private BoolParameter m_ReverseHole;

        public override string GetID
        {
            get
            {
                return "Triangulate Polygon";
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Created without SetInitialValue, so a new node starts at BoolParameter's own
            // default. SetToggle runs on every Initialize, including for restored parameters.
            m_FlipPolygons = m_FlipPolygons ?? ScriptableObject.CreateInstance<BoolParameter>().Initialize(this);
            m_FlipPolygons.SetToggle(true);

            m_ReverseHole = m_ReverseHole ?? ScriptableObject.CreateInstance<BoolParameter>().Initialize(this);
            m_ReverseHole.SetToggle(true);
        }

        /* --------------------------------- Calculate -------------------------------- */
        public override bool Calculate()
        {
            LineData shapeIn = null;
            LineData holesIn = null;

            if (m_ShapeIn.connections.Count != 0)
            {
                shapeIn = m_ShapeIn.connections[0].GetValue<LineData>();
            }

            if (m_HolesIn.connections.Count != 0)
            {
                holesIn = m_HolesIn.connections[0].GetValue<LineData>();
            }

            // Only the shape decides whether there is output, so holes alone produce nothing.
            if (shapeIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<MeshData>(null);
                return true;
            }
                       
            // We are not changing the original mesh
            shapeIn = shapeIn.Clone() as LineData;
            // The null-conditional operators keep the clone and the reversal from running when no
            // holes are connected.
            holesIn = holesIn?.Clone() as LineData;

            // The hole copy is reversed when the toggle is off and left in its input order when
            // the toggle is on.
            if(!m_ReverseHole)
            {
                holesIn?.Reverse();
            }

            MeshData meshOut = shapeIn.TriangulatePolygon(holesIn);

            if(m_FlipPolygons)
            {
                // Flipping happens after triangulation, so it acts on the finished mesh, including
                // the faces around any holes.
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
            m_FlipPolygons.Field("Flip Polygons");
            m_ReverseHole.Field("Reverse Hole");
        }
    }
}
