/*
 * Points at a compiled parameter on another node of the same canvas, found by node title and
 * parameter name, and pushes a string value into it. InitializeParameter resolves and caches the
 * node and the parameter, and must succeed before SetValue or ResetValue does anything. SetValue
 * remembers the parameter's previous string so that ResetValue can put it back, and both clear the
 * node's dependent calculations. Because this is a struct, these methods change the instance they
 * are called on. A copy, such as one read from a list indexer, loses the cached references.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HoudiniLite
{
    /// <summary>
    /// This parameter can be used to remotely change a compiled parameter in another operator in this canvas
    /// </summary>
    [Serializable]
    public struct RemoteParameter
    {
        [SerializeField]
        string m_NodeName;

        [SerializeField]
        string m_ParameterName;

        [SerializeField]
        string m_Value;

        /// <summary>
        /// Not serialized; holds whatever SetValue replaced, for ResetValue.
        /// </summary>
        string m_OldValue;

        /// <summary>
        /// Cached lookup, rebuilt by InitializeParameter.
        /// </summary>
        BaseNode m_Node;

        CompiledBaseParameter m_Parameter;

        public string NodeName
        {
            get { return m_NodeName; }
        }

        public string ParameterName
        {
            get { return m_ParameterName; }
        }

        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        /// <summary>
        /// Initialize the parameter and returns false if the node or the parameter does not exist
        /// </summary>
        /// <param name="canvas"></param>
        /// <returns></returns>
        public bool InitializeParameter(Procedural3DCanvas canvas)
        {
            if (!canvas)
            {
                m_Node = null;
                m_Parameter = null;
                return false;
            }

            // The node is looked up again if nothing is cached or the cached node's title no
            // longer matches m_NodeName, for example after a rename.
            if (!m_Node)
            {
                m_Node = canvas.GetNode(m_NodeName);
            }
            else if(m_Node.Title != m_NodeName)
            {
                m_Node = canvas.GetNode(m_NodeName);
            }

            if (m_Node)
            {
                m_Parameter = m_Node.GetRegisteredParameter<CompiledBaseParameter>(m_ParameterName);

                if (m_Parameter)
                {
                    // Cleared here as well, so the target recalculates once it is bound.
                    m_Node.ClearCalculationsDependant();
                    return true;
                }
            }

            m_Parameter = null;
            return false;
        }

        /// <summary>
        /// Updates the value in the target parameter
        /// </summary>
        public void SetValue()
        {
            if (m_Parameter)
            {
                // Only the most recent earlier value is kept. Calling SetValue twice makes
                // ResetValue restore the value from the first call, not the original.
                m_OldValue = m_Parameter.GetStringValue();
                m_Parameter.SetValue(m_Value);

                ClearNodeCalculation();
            }
        }

        public void ResetValue()
        {
            if (m_Parameter)
            {
                m_Parameter.SetValue(m_OldValue);
                ClearNodeCalculation();
            }
        }

        void ClearNodeCalculation()
        {
            if (ReferenceEquals(m_Node, null) == false)
            {
                m_Node.ClearCalculationsDependant();
            }
        }

        /// <summary>
        /// Draws a field dependant on the type of parameter
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool DrawField(CompiledBaseParameter parameter)
        {
            // A character copy of the text before editing, compared at the end to report whether
            // the field changed.
            string before = new string(m_Value.ToCharArray());

            Type type = parameter?.GetType();
            CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
            // The thread culture is switched to invariant while drawing, so numbers shown and
            // edited by the fields use '.' as the decimal separator. It is restored before
            // returning.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // Typed editors are used only when the exact parameter class matches and the stored
            // text parses. Otherwise, for example "1.5" on an IntParameter or a null parameter,
            // the raw text field is shown.
            if (type == typeof(FloatParameter) && float.TryParse(m_Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue))
            {
                m_Value = RapidGUI.RGUI.Field(floatValue, ParameterName).ToString(CultureInfo.InvariantCulture);
            }
            else if (type == typeof(IntParameter) && int.TryParse(m_Value, out int intValue))
            {
                m_Value = RapidGUI.RGUI.Field(intValue, ParameterName).ToString();
            }
            else if (type == typeof(BoolParameter) && bool.TryParse(m_Value, out bool boolValue))
            {
                m_Value = GUILayout.Toggle(boolValue, ParameterName).ToString();
            }
            else
            {
                m_Value = RapidGUI.RGUI.Field(m_Value, ParameterName);
            }

            Thread.CurrentThread.CurrentCulture = previousCulture;
            return before != m_Value;
        }
    }
}
