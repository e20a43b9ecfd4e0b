/*
 * A three-component integer vector parameter. Its x, y and z components are compiled int
 * parameters. The bounds kept here are pushed down to each component, which does the clamping. The
 * implicit conversion reads all three into a Vector3Int.
 */
using System;
using UnityEngine;
using RapidGUI;

namespace HoudiniLite
{
    [Serializable]
    public class Vector3IntParameter : IntVectorParameter
    {
        /// <summary>
        /// Each component defaults to the full int range, so nothing is clamped until bounds are
        /// set.
        /// </summary>
        [SerializeField] private Vector3Int m_MinValue = Vector3Int.one * int.MinValue;

        [SerializeField] private Vector3Int m_MaxValue = Vector3Int.one * int.MaxValue;

        public override int NumComponents
        {
            get { return 3; }
        }

        public static implicit operator Vector3Int(Vector3IntParameter vector)
        {
            return new Vector3Int(vector.x, vector.y, vector.z);
        }

        public Vector3IntParameter Initialize(BaseNode node)
        {
            Construct(node);
            return this;
        }

        public Vector3IntParameter SetInitialValue(Vector3Int value)
        {
            // Each component gets its own initial expression and can later be edited on its own.
            x.SetInitialValue(value.x);
            y.SetInitialValue(value.y);
            z.SetInitialValue(value.z);

            return this;
        }

        public void SetMinValue(Vector3Int min)
        {
            m_MinValue = min;

            // Only the lower bound changes. Each component keeps its existing upper bound.
            x.SetMinValue(min.x);
            y.SetMinValue(min.y);
            z.SetMinValue(min.z);
        }

        public void SetMaxValue(Vector3Int max)
        {
            m_MaxValue = max;

            x.SetMaxValue(max.x);
            y.SetMaxValue(max.y);
            z.SetMaxValue(max.z);
        }

        public void SetMinMaxValue(Vector3Int min, Vector3Int max)
        {
            m_MinValue = min;
            m_MaxValue = max;

            x.SetMinMaxValue(min.x, max.x);
            y.SetMinMaxValue(min.y, max.y);
            z.SetMinMaxValue(min.z, max.z);
        }

        public override void GUIProperties()
        {
            m_MinValue = RGUI.Field(m_MinValue, "Min");
            m_MaxValue = RGUI.Field(m_MaxValue, "Max");

            // Pushes the edited bounds to all three components again on every draw, keeping the
            // components in line with the fields.
            SetMinMaxValue(m_MinValue, m_MaxValue);
        }
    }
}
