/*
 * A three-component float vector parameter. Its x, y and z components are compiled parameters. The
 * bounds kept here are pushed down to each component, which does the clamping. SetAttribute
 * converts the current component values into a Vector3 and stores it on a vertex under the given
 * attribute key.
 */
using System;
using UnityEngine;
using RapidGUI;

namespace HoudiniLite
{
    [Serializable]
    public class Vector3Parameter : FloatVectorParameter
    {
        /// <summary>
        /// The defaults are about ±2.1e9 per component, which is effectively unbounded.
        /// </summary>
        [SerializeField] private Vector3 m_MinValue = Vector3.one * -int.MaxValue;

        [SerializeField] private Vector3 m_MaxValue = Vector3.one * int.MaxValue;

        public override int NumComponents
        {
            get { return 3; }
        }

        public static implicit operator Vector3(Vector3Parameter vector)
        {
            return new Vector3(vector.x, vector.y, vector.z);
        }

        public Vector3Parameter Initialize(BaseNode node)
        {
            Construct(node);
            return this;
        }

        public Vector3Parameter SetInitialValue(Vector3 value)
        {
            // Each component gets its own initial expression and can later be edited on its own.
            x.SetInitialValue(value.x);
            y.SetInitialValue(value.y);
            z.SetInitialValue(value.z);

            return this;
        }

        public void SetMinValue(Vector3 min)
        {
            m_MinValue = min;

            x.SetMinValue(min.x);
            y.SetMinValue(min.y);
            z.SetMinValue(min.z);
        }

        public void SetMaxValue(Vector3 max)
        {
            m_MaxValue = max;

            x.SetMaxValue(max.x);
            y.SetMaxValue(max.y);
            z.SetMaxValue(max.z);
        }

        public void SetMinMaxValue(Vector3 min, Vector3 max)
        {
            m_MinValue = min;
            m_MaxValue = max;

            x.SetMinMaxValue(min.x, max.x);
            y.SetMinMaxValue(min.y, max.y);
            z.SetMinMaxValue(min.z, max.z);
        }
        
        public override void SetAttribute(int attributeHash, ref Vertex v)
        {
            // Passing this goes through the implicit Vector3 conversion, so all three components
            // are evaluated for each vertex.
            v.SetVector(attributeHash, this);
        }

        public override void GUIProperties()
        {
            m_MinValue = RGUI.Field(m_MinValue, "Min");
            m_MaxValue = RGUI.Field(m_MaxValue, "Max");

            // Pushes the edited bounds to the three components again on every draw.
            SetMinMaxValue(m_MinValue, m_MaxValue);
        }
    }
}
