/*
 * A two-component float vector parameter. Its x and y components are compiled parameters of their
 * own. The bounds kept here are pushed down to each component, which does the actual clamping.
 */
using System;
using UnityEngine;
using RapidGUI;

namespace HoudiniLite
{
    [Serializable]
    public class Vector2Parameter : FloatVectorParameter
    {
        /// <summary>
        /// The defaults are about ±2.1e9 per component, which in practice means unbounded.
        /// </summary>
        [SerializeField] private Vector2 m_MinValue = Vector2.one * -int.MaxValue;

        [SerializeField] private Vector2 m_MaxValue = Vector2.one * int.MaxValue;

        public override int NumComponents
        {
            get { return 2; }
        }

        public static implicit operator Vector2(Vector2Parameter vector)
        {
            // Builds the vector from the components' current values.
            return new Vector2(vector.x, vector.y);
        }

        public Vector2Parameter Initialize(BaseNode node)
        {
            Construct(node);
            return this;
        }

        public Vector2Parameter SetInitialValue(Vector2 value)
        {
            // Each component keeps its own expression, so x and y can be edited separately.
            x.SetInitialValue(value.x);
            y.SetInitialValue(value.y);

            return this;
        }

        public void SetMinValue(Vector2 min)
        {
            m_MinValue = min;

            x.SetMinValue(min.x);
            y.SetMinValue(min.y);
        }

        public void SetMaxValue(Vector2 max)
        {
            m_MaxValue = max;

            x.SetMaxValue(max.x);
            y.SetMaxValue(max.y);
        }

        public void SetMinMaxValue(Vector2 min, Vector2 max)
        {
            m_MinValue = min;
            m_MaxValue = max;

            x.SetMinMaxValue(min.x, max.x);
            y.SetMinMaxValue(min.y, max.y);
        }

        public override void GUIProperties()
        {
            m_MinValue = RGUI.Field(m_MinValue, "Min");
            m_MaxValue = RGUI.Field(m_MaxValue, "Max");

            // Pushes the edited bounds to x and y again on every draw, so the components always
            // follow the fields above.
            SetMinMaxValue(m_MinValue, m_MaxValue);
        }
    }
}
