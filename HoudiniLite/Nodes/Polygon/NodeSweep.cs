/*
 * Builds a mesh by sweeping a cross-section line along a path line. Calculate needs both inputs
 * connected and copies them. It orients the section copy with SectionSetDirection, then calls
 * SweepShape on the path copy with the section, the continuous flag and the up vector.
 * SectionSetDirection reads the reverse toggle, the axis choice and the rotation angle, so those
 * settings affect only the section, while the up vector goes to the sweep itself. The mesh goes to
 * the output knob and node result, and if either input is missing both are cleared.
 */
using NodeEditorFramework;
using System;
using System.ComponentModel;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Polygon/Sweep", new Type[] { typeof(Procedural3DCanvas) })]
    [Description("Creates a mesh by sweeping a cross section line along a shape line.")]
    public class NodeSweep : BaseNode
    {
        /* -------------------------------- Connection Points ------------------------------- */
        [ValueConnectionKnob("Sweep Line", Direction.In, typeof(LineData))]
        [SerializeField]
        protected ValueConnectionKnob m_LineIn;

        [ValueConnectionKnob("Cross Section", Direction.In, typeof(LineData))]
        [SerializeField]
        protected ValueConnectionKnob m_CrossSection;

        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        /* --------------------------------- Parameters -------------------------------- */
        [SerializeField]
        [RegisterParameter("Up", "The up direction is used together with the forward (normal) direction to calculate the right direction.\nWhen up and forward almost overlap, the sweep direction is undefined and gives problems.")]
        private Vector3Parameter m_UpVector;

        // An angle in degrees, applied by SectionSetDirection as a turn around the z axis after
        // the axis rotation. It starts at 0 for a new node.
        [SerializeField]
        [RegisterParameter("Rotation", "The rotation of the cross section in relation to a point.")]
        private FloatParameter m_Rotation;


        /* ------------------------------ Node Properties ------------------------------ */
        [SerializeField]
        private int m_Direction;

        // Passed straight to SweepShape and labelled Continuous in the inspector.
        [SerializeField]
        private bool m_Continuous;

        // When true, the section's point order is reversed before any rotation.
        [SerializeField]
        private bool m_Reverse;

        // Labels for the Direction selector. Indices 0, 1 and 2 match the cases in
        // SectionSetDirection, so reordering this array changes which rotation each label selects.
        private static readonly string[] m_Directions = new string[] { "x-axis", "y-axis", "z-axis" };

        public override string GetID
        {
            get
            {
                return "Sweep";
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            m_UpVector = m_UpVector ?? ScriptableObject.CreateInstance<Vector3Parameter>().Initialize(this).SetInitialValue(Vector3.up);
            m_Rotation = m_Rotation ?? ScriptableObject.CreateInstance<FloatParameter>().Initialize(this).SetInitialValue(0);
        }

        /* --------------------------------- Calculate -------------------------------- */
        public override bool Calculate()
        {
            LineData lineIn = null;
            LineData sectionIn = null;
            if (m_LineIn.connections.Count != 0)
            {
                lineIn = m_LineIn.connections[0].GetValue<LineData>();
            }

            if (m_CrossSection.connected())
            {
                sectionIn = m_CrossSection.connections[0].GetValue<LineData>();
            }

            // Either missing input clears the output, because a sweep needs both a path and a
            // section.
            if (lineIn == null || sectionIn == null)
            {
                SetResult(null);
                m_DataOut.SetValue<MeshData>(null);
                return true;
            }

            // We are not changing the original mesh
            lineIn = lineIn.Clone() as LineData;
            // SectionSetDirection rotates the section copy in place, so cloning keeps the upstream
            // section unchanged.
            sectionIn = sectionIn.Clone() as LineData;

            // Must run before SweepShape, which receives the section already reversed and rotated.
            SectionSetDirection(sectionIn);

            MeshData meshOut = lineIn.SweepShape(sectionIn, m_Continuous, m_UpVector);

            if (m_DataOut)
            {
                m_DataOut.SetValue(meshOut);
            }

            SetResult(meshOut);

            return true;
        }

        // Applies the reverse, then the axis rotation, then the z rotation, in that order, each
        // transforming the same vertices in turn. Example for a section in the XY plane, such as a
        // circle at z = 0: choosing x-axis turns it 90 degrees about y, so it lies in the YZ plane
        // facing along x. Choosing y-axis turns it -90 degrees about x, so it lies in the XZ plane
        // facing along y.
        private void SectionSetDirection(LineData crossSection)
        {
            // Reverse the order of the points in the cross section
            if (m_Reverse)
            {
                crossSection.Reverse();
            }

            // Transform the cross-section into place, z-axis is our default value, which is same as doing nothing
            switch (m_Direction)
            {
                // X-axis
                case 0:
                {
                    crossSection.TransformVertices(Matrix4x4.Rotate(Quaternion.Euler(0, 90, 0)));
                    break;
                }
                // Y-axis
                case 1:
                {
                    crossSection.TransformVertices(Matrix4x4.Rotate(Quaternion.Euler(-90, 0, 0)));
                    break;
                }
                // Z-axis
                default:
                {
                    // Any value other than 0 or 1 lands here and leaves the section's orientation
                    // as it is.
                    break;
                }
            }

            // overwrite this rotation when sweeping
            crossSection.TransformVertices(Matrix4x4.Rotate(Quaternion.Euler(0, 0, m_Rotation)));
        }

        /* --------------------------------- Inspector -------------------------------- */
        protected override void DrawNodeInspector()
        {
            m_UpVector.Field("Up");
            m_Rotation.Field("Rotation");
            // EditorHelper.Selection returns the chosen index into m_Directions, which is stored
            // as m_Direction.
            m_Direction = EditorHelper.Selection(m_Direction, m_Directions, "Direction");
            m_Continuous = GUILayout.Toggle(m_Continuous, "Continuous");
            m_Reverse = GUILayout.Toggle(m_Reverse, "Reverse Section");
        }
        /* ----------------------------------------------------------------------------- */
    }
}
