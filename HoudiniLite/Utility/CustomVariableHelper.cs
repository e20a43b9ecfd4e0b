/*
 * Keeps the fixed list of variable parameter classes, derives readable display names from them,
 * and creates a parameter from an index into that list. The index is shared by the type popup and
 * the factory, so nodes store it as their chosen type.
 */
using System;
using UnityEngine;
using RapidGUI;
using System.Text.RegularExpressions;

namespace HoudiniLite
{
    public static class CustomVariableHelper
    {
        private static string[] m_VarTypeNames = null;
        /// <summary>
        /// Reordering this list changes the meaning of type indexes already stored by nodes. Index
        /// 1 is the float type those nodes start with.
        /// </summary>
        public static readonly Type[] VariableTypes = new Type[]
        {
            typeof(IntParameter), typeof(FloatParameter), typeof(BoolParameter), typeof(Vector2Parameter),
            typeof(Vector3Parameter), typeof(Vector2IntParameter), typeof(Vector3IntParameter)
        };

        public static string[] VarTypeNames
        {
            get
            {
                if (m_VarTypeNames == null)
                {
                    InitializeTypeNames();
                }

                return m_VarTypeNames;
            }
        }

        private static void InitializeTypeNames()
        {
            m_VarTypeNames = new string[VariableTypes.Length];

            for (int i = 0; i < VariableTypes.Length; i++)
            {
                string name = VariableTypes[i].Name.Replace("Parameter", "");
                // Inserts a space before any capital letter or digit inside a word: "Vector3Int"
                // becomes "Vector 3 Int", and "Float" is left unchanged.
                m_VarTypeNames[i] = Regex.Replace(name, @"(\B[A-Z0-9])", " $1");
            }
        }

        public static int DrawType(int type)
        {
            return RGUI.SelectionPopup(type, VarTypeNames);
        }

        public static CompiledBaseParameter GetVariableOfType(int type, BaseNode node)
        {
            // The type must be a valid index into VariableTypes. Any other index throws.
            CompiledBaseParameter variable =
                ScriptableObject.CreateInstance(VariableTypes[type]) as CompiledBaseParameter;
            variable.Construct(node);

            return variable;
        }
    }
}
