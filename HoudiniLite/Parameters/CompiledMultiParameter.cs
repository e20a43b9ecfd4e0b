/*
 * Groups up to four single-value CompiledParameter components into one vector parameter, all
 * sharing one VariableDataForwarder created in Construct. Text values use a ';'-separated form
 * with one expression per component. Names for tooltips and GetParameters are the base name plus
 * x, y, z or w. Drawing shows all components in a row; a double click on one switches to a view of
 * just that component, and a double click there switches back, with keyboard focus moved to the
 * clicked field on the following draw.
 */
using Flee.PublicTypes;
using RapidGUI;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using static RapidGUI.RGUI;

namespace HoudiniLite
{
    public abstract class CompiledMultiParameter<T, U> : CompiledBaseParameter
        where T: CompiledParameter<U>
    {
        /// <summary>
        /// Its length equals NumComponents once Construct has run; the methods below index it
        /// without a null check.
        /// </summary>
        [SerializeField] private T[] m_ValueComponents;

        //If this has this value, it is in single field mode
        private int m_CurrentComponent = -1;

        public abstract int NumComponents { get; }

        /// <summary>
        /// Control name of a component field waiting for focus; ResolveFocus applies and clears it
        /// during a later draw.
        /// </summary>
        private string m_FocusString = null;

        /// <summary>
        /// Suffix per component index; GetParameters and the drawing code index it directly, which
        /// caps the usable component count at four.
        /// </summary>
        private static readonly string[] m_ComponentNames = new string[]
        {
            "x", "y", "z", "w"
        };

        protected abstract T GetNewComponent(BaseNode node, VariableDataForwarder forwarder);

        /// <summary>
        /// Components beyond NumComponents do not exist, so z and w throw IndexOutOfRangeException
        /// on a two-component parameter.
        /// </summary>
        public T x { get => m_ValueComponents[0]; }
        public T y { get => m_ValueComponents[1]; }
        public T z { get => m_ValueComponents[2]; }
        public T w { get => m_ValueComponents[3]; }

        public override void Construct(BaseNode node)
        {
            // One forwarder serves every component, so all of them read the same node and vertex
            // data.
            m_DataForwarder = CreateInstance<VariableDataForwarder>();
            m_DataForwarder.SetNode(node);

            m_ValueComponents = new T[NumComponents];
            for (int i = 0; i < m_ValueComponents.Length; i++)
            {
                m_ValueComponents[i] = GetNewComponent(node, m_DataForwarder);
            }
        }

        /// <summary>
        /// Ignored unless at least NumComponents values are given, and extra values are dropped,
        /// e.g. (1, 2, 3) on two components sets 1 and 2.
        /// </summary>
        public void SetInitial(params U[] value)
        {
            if(value.Length >= NumComponents)
            {
                for (int i = 0; i < m_ValueComponents.Length; i++)
                {
                    m_ValueComponents[i].SetInitial(value[i]);
                }
            }
        }

        public T GetComponent(int index)
        {
            return m_ValueComponents[index];
        }

        public sealed override void Field(string name, bool shortLabel = false) => Field(ConvertToContent(name), shortLabel);
        public override void Field(GUIContent label, bool shortLabel = false)
        {
            // Only a left-button double click toggles between the single and multi field views.
            bool mouseEvent = Event.current.type == EventType.MouseDown && Event.current.button == 0 && Event.current.clickCount == 2;
            Vector2 mousePos = Event.current.mousePosition;

            GUIContent labelContent = label;
            using (new GUILayout.HorizontalScope())
            {
                //Normal mode		
                if (shortLabel)
                    GUILayout.Label(labelContent);
                else
                    PrefixLabel(labelContent);
                if (m_CurrentComponent > -1)
                    DrawSingleField(mouseEvent, mousePos);
                else
                    DrawMultiField(mouseEvent, mousePos);
            }            
        }

        private void DrawSingleField(bool mouseEvent, Vector2 mousePos)
        {
            T comp = GetComponent(m_CurrentComponent);
            comp.Field(m_ComponentNames[m_CurrentComponent], true);

            ResolveFocus();
            if (mouseEvent)
            {
                if (comp.FieldRect.Contains(mousePos))
                {
                    m_CurrentComponent = -1;
                    // Leaving the single view queues the clicked component's control name, so the
                    // multi view focuses it on the next draw.
                    m_FocusString = comp.Hash;
                }
            }
        }
        private void DrawMultiField(bool mouseEvent, Vector2 mousePos)
        {
            string nameHasToFocus = null;
            for (int i = 0; i < NumComponents; i++)
            {
                T comp = GetComponent(i);
                comp.Field(m_ComponentNames[i], true);

                if (mouseEvent)
                {
                    if (comp.FieldRect.Contains(mousePos))
                    {
                        m_CurrentComponent = i;
                        nameHasToFocus = comp.Hash;
                    }
                }
            }
            
            // Focus is resolved before the new name is stored, so the component clicked this frame
            // gets focus on the next Field call, after the single view has drawn it under that
            // control name.
            ResolveFocus();
            if(nameHasToFocus != null)
            {
                m_FocusString = nameHasToFocus;
            }
        }

        private void ResolveFocus()
        {
            if(m_FocusString != null)
            {
                GUI.FocusControl(m_FocusString);
                m_FocusString = null;
            }
        }

        public override void GetParameters(string name, out object[] parameters, out string[] parameterNames)
        {
            parameters = new object[NumComponents];
            parameterNames = new string[NumComponents];
            for (int i = 0; i < NumComponents; i++)
            {
                parameters[i] = m_ValueComponents[i];
                parameterNames[i] = name + m_ComponentNames[i];
            }
        }

        public override void SetValue(string value)
        {
            // Example: "1;P.x*2" on two components compiles "1" into x and "P.x*2" into y; a
            // string with fewer parts than components changes nothing.
            string[] values = value.Split(';');

            if (values.Length < m_ValueComponents.Length) return;
            
            for (int i = 0; i < m_ValueComponents.Length; i++)
            {
                m_ValueComponents[i].SetValue(values[i]);
            }
        }

        public override string GetStringValue()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < m_ValueComponents.Length; i++)
            {
                // The separator goes only between parts, matching the split done in SetValue.
                if (sb.Length > 0) sb.Append(';');
                sb.Append(m_ValueComponents[i].GetStringValue());
            }

            return sb.ToString();
        }

		public override void SetRegisteredName(string registeredName)
		{
            base.SetRegisteredName(registeredName);
			for (int i = 0; i < m_ValueComponents.Length; i++)
			{
                m_ValueComponents[i].SetRegisteredName(registeredName + m_ComponentNames[i]);
            }
        }

		protected override void AddParameterToSaveList(List<ScriptableObject> saveList)
        {
            // This object is saved together with its components; the components leave out their
            // forwarder because this object's root call adds the shared one once.
            saveList.Add(this);

            for (int i = 0; i < m_ValueComponents.Length; i++)
            {
                m_ValueComponents[i].RootAddParameterToSaveList(saveList, addDataForwarder: false);
            }
        }

        protected override void ReplaceSOs(Func<ScriptableObject, ScriptableObject> replaceSO)
        {
            for (int i = 0; i < m_ValueComponents.Length; i++)
            {
                m_ValueComponents[i] = replaceSO(m_ValueComponents[i]) as T;
                // Each replaced component then receives this object's forwarder, which
                // RootReplaceSOs has already swapped; SetForwarder also recompiles the component's
                // expression.
                m_ValueComponents[i].RootReplaceSOs(replaceSO, replaceDataForwarder: false);
                m_ValueComponents[i].SetForwarder(m_DataForwarder);
            }
        }
    }
}
