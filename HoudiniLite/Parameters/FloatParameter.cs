/*
 * Holds a float as a compiled expression string. Evaluated results are clamped to m_MinValue and
 * m_MaxValue through ValidateValue. The same bounds set the range of the optional slider.
 * SetAttribute evaluates the expression and writes the result onto a vertex under the given
 * attribute key.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace HoudiniLite
{
    /// Represents a float parameter used for all compiled parameters
    [Serializable]
    public class FloatParameter : CompiledParameter<float>
    {
        [SerializeField]
        bool m_IsSlider = false;

        [SerializeField]
        float m_MinValue = float.MinValue;

        [SerializeField]
        float m_MaxValue = float.MaxValue;

        public FloatParameter Initialize(BaseNode node, VariableDataForwarder forwarder = null)
        {
            Construct(node, forwarder);
            return this;
        }

        public FloatParameter SetInitialValue(float value)
        {
            m_Expression = value.ToString(CultureInfo.InvariantCulture);
            return this;
        }

        public void SetSlider(bool isSlider)
        {
            m_IsSlider = isSlider;
        }

        public override void GUIProperties()
        {
            m_IsSlider = GUILayout.Toggle(m_IsSlider, "Is Slider");
            m_MinValue = RapidGUI.RGUI.Field(m_MinValue, "Min");
            m_MaxValue = RapidGUI.RGUI.Field(m_MaxValue, "Max");
        }

        public void SetMinValue(float min)
        {
            m_MinValue = min;
        }

        public void SetMaxValue(float max)
        {
            m_MaxValue = max;
        }

        public void SetMinMaxValue(float min, float max)
        {
            m_MinValue = min;
            m_MaxValue = max;
        }

        public override float ValidateValue(float value)
        {
            // For example, with bounds 0 to 1 an evaluated 1.7 becomes 1.
            return Mathf.Clamp(value, m_MinValue, m_MaxValue);
        }

        public override void Field(GUIContent label, bool shortLabel = false)
        {
            if (m_IsSlider)
            {
                // The expression text is captured before evaluating, so undo restores the original
                // expression rather than its result.
                string before = Expression;
                float value = Evaluate();

                GUILayout.BeginHorizontal();
                RapidGUI.RGUI.PrefixLabel(label);
                float after = RapidGUI.RGUI.Slider(value, m_MinValue, m_MaxValue, null);
                GUILayout.EndHorizontal();

                if (value != after)
                {
                    // The value is written in invariant culture so that 0.5 does not become "0,5".
                    // An undo record is stored only when the new text compiles.
                    if (CompileExpression(after.ToString(CultureInfo.InvariantCulture)))
                    {
                        StoreUndoRecord(before, after.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            else
            {
                base.Field(label, shortLabel);
            }
        }

        public override void SetAttribute(int attributeHash, ref Vertex v)
        {
            // Evaluated again for every vertex, so the result can depend on whatever the forwarder
            // currently points at.
            v.SetFloat(attributeHash, Evaluate());
        }
    }
}
