/*
 * Holds a boolean as a compiled expression string. When flagged as a toggle, it is edited with a
 * checkbox; otherwise the base field is used.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace HoudiniLite
{
    /// Represents a bool parameter used for all compiled parameters
    [Serializable]
    public class BoolParameter : CompiledParameter<bool>
    {
        [SerializeField]
        private bool m_IsToggle = false;

        public BoolParameter Initialize(BaseNode node, VariableDataForwarder forwarder = null)
        {
            Construct(node, forwarder);
            return this;
        }

        public BoolParameter SetInitialValue(bool value)
        {
            // Stores the value as the invariant text "True" or "False", which Evaluate later
            // compiles.
            m_Expression = value.ToString(CultureInfo.InvariantCulture);
            return this;
        }

        public void SetToggle(bool isToggle)
        {
            m_IsToggle = isToggle;
        }

        public override void GUIProperties()
        {
            m_IsToggle = GUILayout.Toggle(m_IsToggle, "Is Toggle");
        }

        public override void Field(GUIContent label, bool shortLabel = false)
        {
            if (m_IsToggle)
            {
                // The expression text is captured before evaluating, so the undo record can
                // restore exactly what was typed.
                string before = Expression;
                bool value = Evaluate();

                bool after = GUILayout.Toggle(value, label);

                if (value != after)
                {
                    // The undo record is written before compiling, and it is written even if
                    // compiling fails.
                    StoreUndoRecord(before, after.ToString());
                    CompileExpression(after.ToString());
                }
            }
            else
            {
                base.Field(label, shortLabel);
            }
        }
    }
}
