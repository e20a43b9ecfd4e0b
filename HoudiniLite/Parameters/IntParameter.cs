/*
 * Holds an int as a compiled expression string. Evaluated results are clamped to m_MinValue and
 * m_MaxValue. The same bounds set the range of the optional slider. SetAttribute evaluates the
 * expression and writes the result onto a vertex under the given attribute key.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace HoudiniLite
{
    /// Represents a int parameter used for all compiled parameters, such as index, random seed, amount of vertices, etc..
    [Serializable]
    public class IntParameter : CompiledParameter<int>
    {
        [SerializeField]
        bool m_IsSlider = false;

        [SerializeField]
        int m_MinValue = int.MinValue;

        [SerializeField]
        int m_MaxValue = int.MaxValue;

        public IntParameter Initialize(BaseNode node, VariableDataForwarder forwarder = null)
        {
            Construct(node, forwarder);
            return this;
        }

        public IntParameter SetInitialValue(int value)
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

        public void SetMinValue(int min)
        {
            m_MinValue = min;
        }

        public void SetMaxValue(int max)
        {
            m_MaxValue = max;
        }

        public void SetMinMaxValue(int min, int max)
        {
            m_MinValue = min;
            m_MaxValue = max;
        }

        public override int ValidateValue(int value)
        {
            // For example, with bounds 0 to 10 an evaluated 15 becomes 10 and -3 becomes 0.
            return Mathf.Clamp(value, m_MinValue, m_MaxValue);
        }

        public override void Field(GUIContent label, bool shortLabel = false)
        {
            if (m_IsSlider)
            {
                string before = Expression;
                // The expression text is captured before evaluating, so undo restores the original
                // expression rather than its result.
                int value = Evaluate();

                GUILayout.BeginHorizontal();
                RapidGUI.RGUI.PrefixLabel(label);
                // The slider works in floats and is rounded back to an int: a slider position of
                // 3.4 becomes 3.
                int after = Mathf.RoundToInt(RapidGUI.RGUI.Slider(value, m_MinValue, m_MaxValue, null));
                GUILayout.EndHorizontal();

                if (value != after)
                {
                    // An undo record is kept only when the new text compiles.
                    if (CompileExpression(after.ToString(CultureInfo.InvariantCulture)))
                    {
                        StoreUndoRecord(before, after.ToString());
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
            // Evaluated again for every vertex, so the result can depend on the forwarder's
            // current vertex.
            v.SetInt(attributeHash, Evaluate());
        }
    }
}
