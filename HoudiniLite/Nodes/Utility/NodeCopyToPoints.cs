/*
 * Instances the geometry from the "Object" input once at each point of the "Points" input and
 * merges all copies into one output geometry. Each copy is cloned, then transformed by a TRS
 * matrix. The matrix uses the point's position, an optional Euler rotation read from a vector
 * attribute, and an optional scale read from a vector attribute. Attribute and group names are
 * matched by their string hash codes. An empty name turns that feature off. If either input is
 * missing or null, the result and the output are both null.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using NodeEditorFramework;
using System.ComponentModel;
using RapidGUI;

namespace HoudiniLite
{
    [Node(false, "Utility/Copy To Points", typeof(Procedural3DCanvas))]
    [Description("Create a copy of the object at each point in the points data.")]
    public class NodeCopyToPoints : BaseNode
    {
        // Inputs
        [SerializeField]
        [ValueConnectionKnob("Object", Direction.In, typeof(GeometryData))]
        protected ValueConnectionKnob m_ObjectIn;

        [SerializeField]
        [ValueConnectionKnob("Points", Direction.In, typeof(PointData))]
        protected ValueConnectionKnob m_DataPoints;

        // Outputs
        [ValueConnectionKnob("Out", Direction.Out, typeof(GeometryData))]
        [SerializeField]
        protected ValueConnectionKnob m_DataOut;

        // Serialize
        [SerializeField]
        string m_RotationAttribute = string.Empty;
        [SerializeField]
        string m_ScaleAttribute = string.Empty;
        [SerializeField]
        string m_Group = "";

        public override string GetID { get { return "Copy To Points"; } }

        public override bool Calculate()
        {
            GeometryData geo = null;
            PointData pointData = null;

            if (m_ObjectIn.connections.Count != 0)
            {
                geo = m_ObjectIn.connections[0].GetValue<GeometryData>();
            }
            if (m_DataPoints.connections.Count != 0)
            {
                pointData = m_DataPoints.connections[0].GetValue<PointData>();
            }

            if (geo == null || pointData == null)
            {
                SetResult(null);

                m_DataOut.SetValue(null);
                return true;
            }

            // An empty group name disables filtering. With a name, only points whose group flag
            // for that name's hash is set receive a copy.
            bool useGroup = m_Group != string.Empty;
            int groupHash = m_Group.GetHashCode();

            var verts = pointData.GetVertices();
            int count = verts.Length;
            var geometry = new List<GeometryData>();

            // Empty attribute names fall back to identity rotation and unit scale. The hashes are
            // computed once, outside the loop, because every point lookup keys on them.
            var useRotation = m_RotationAttribute != string.Empty;
            var useScale = m_ScaleAttribute != string.Empty;
            var rotHash = m_RotationAttribute.GetHashCode();
            var scaleHash = m_ScaleAttribute.GetHashCode();

            for (int i = 0; i < count; i++)
            {
                if (!useGroup || verts[i].GetGroup(groupHash))
                {
                    var geoClone = geo.Clone();
                    geometry.Add(geoClone);
                    // The rotation attribute is read as Euler angles in degrees. For example, (0,
                    // 90, 0) turns that copy a quarter turn about Y.
                    var rotation = useRotation
                        ? Quaternion.Euler(verts[i].GetVector(rotHash))
                        : Quaternion.identity;
                    var scaleVec = useScale
                        ? verts[i].GetVector(scaleHash)
                        : Vector3.one;
                    // TRS scales first, then rotates, then translates to the point. Each copy is
                    // therefore scaled and rotated about its own origin before it is moved onto
                    // the point.
                    geoClone.TransformVertices(Matrix4x4.TRS(verts[i].Position, rotation, scaleVec));
                }
            }

            // Copies are merged in point order. If the group filter matches no point, an empty
            // array is passed.
            GeometryData outGeo = GeometryData.Merge(geometry.ToArray());

            m_DataOut.SetValue(outGeo);

            SetResult(outGeo);

            return true;
        }

        protected override void DrawNodeInspector()
        {
            m_Group = RGUI.Field(m_Group, "Group");
            m_RotationAttribute = RGUI.Field(m_RotationAttribute, "Rotation Attribute");
            m_ScaleAttribute = RGUI.Field(m_ScaleAttribute, "Scale Attribute");
        }
    }
}
