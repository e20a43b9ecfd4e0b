/*
 * Two-component int vector parameter whose stored minimum and maximum are pushed to the x and y
 * components; it converts to Vector2Int by evaluating both.
 */
using UnityEngine;
using Flee.PublicTypes;
using RapidGUI;

namespace HoudiniLite
{
    [System.Serializable]
    public class Vector2IntParameter : IntVectorParameter
    {
        /// <summary>
        /// The defaults cover the full int range.
        /// </summary>
        [SerializeField] private Vector2Int m_MinValue = Vector2Int.one * int.MinValue;
        [SerializeField] private Vector2Int m_MaxValue = Vector2Int.one * int.MaxValue;
        
        public override int NumComponents => 2;

        /// <summary>
        /// Evaluates x and y on every conversion through their implicit int conversion.
        /// </summary>
        public static implicit operator Vector2Int(Vector2IntParameter vector) => new Vector2Int(vector.x, vector.y);

        /// <summary>
        /// Calls Construct and returns this for chaining.
        /// </summary>
        public Vector2IntParameter Initialize(BaseNode node)
        {
            Construct(node);
            return this;
        }

        public Vector2IntParameter SetInitialValue(Vector2Int value)
        {
            x.SetInitialValue(value.x);
            y.SetInitialValue(value.y);
            return this;
        }

		public void SetMinValue(Vector2Int min)
		{
            m_MinValue = min;
            x.SetMinValue(min.x);
            y.SetMinValue(min.y);
        }
		public void SetMaxValue(Vector2Int max)
		{
            m_MaxValue = max;
            x.SetMaxValue(max.x);
            y.SetMaxValue(max.y);
		}
		public void SetMinMaxValue(Vector2Int min, Vector2Int max)
		{
            m_MinValue = min;
            m_MaxValue = max;
            x.SetMinMaxValue(min.x, max.x);
            y.SetMinMaxValue(min.y, max.y);
        }

        public override void GUIProperties()
        {
            // Limits edited here are pushed to the components on every call, whether they changed
            // or not.
            m_MinValue = RGUI.Field(m_MinValue, "Min");
            m_MaxValue = RGUI.Field(m_MaxValue, "Max");
            SetMinMaxValue(m_MinValue, m_MaxValue);
        }
    }
}
