/*
 * Provides the common base for parameters stored as ScriptableObjects. Each one carries a
 * registered name and description for its label tooltip, plus a VariableDataForwarder that ties it
 * to its node. Subclasses supply value access, drawing and construction. The Root methods fix the
 * order for saving and object replacement: the forwarder is handled first, then the subclass hook
 * runs.
 */
using Flee.PublicTypes;
using NodeEditorFramework;
using RapidGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HoudiniLite
{
    public abstract class CompiledBaseParameter : ScriptableObject
    {
        [SerializeField] protected string m_RegisteredName = string.Empty;
        [SerializeField] protected string m_RegisteredDescription = string.Empty;
        /// <summary>
        /// Assigned by subclasses in Construct and possibly shared by several parameters, which is
        /// why both Root methods let callers skip it.
        /// </summary>
        [SerializeField] protected VariableDataForwarder m_DataForwarder;

        public VariableDataForwarder DataForwarder { get => m_DataForwarder; }

        public abstract void GetParameters(string name, out object[] parameters, out string[] parameterNames);
        public abstract void Field(string name, bool shortLabel = false);
        public abstract void Field(GUIContent name, bool shortLabel = false);

        public abstract void SetValue(string value);
        public abstract string GetStringValue();
        public abstract void Construct(BaseNode node);
        protected abstract void AddParameterToSaveList(List<ScriptableObject> saveList);

        protected abstract void ReplaceSOs(Func<ScriptableObject, ScriptableObject> replaceSO);
        /// <summary>
        /// The tooltip is the registered name and the description on separate lines, e.g. "scale"
        /// and "Uniform size" give "scale\nUniform size"; if both are empty the tooltip is empty
        /// too.
        /// </summary>
        protected GUIContent ConvertToContent(string name)
        {
            GUIContent content = new GUIContent(name);

			string tooltip = "";
			if (m_RegisteredName != string.Empty)
			{
				tooltip = m_RegisteredName;
            }
			if (m_RegisteredDescription != string.Empty)
			{
				if (tooltip != string.Empty) tooltip += "\n";
				tooltip += m_RegisteredDescription;
			}

			content.tooltip = tooltip;

            return content;
        }

        /// <summary>
        /// Plain as-cast, so it returns null when this instance is not a T.
        /// </summary>
        public T GetValue<T>() where T: CompiledBaseParameter
        {
            return this as T;
        }

        public virtual void SetAttribute(int attributeHash, ref Vertex v)
        {
            Debug.LogWarning("Setting attribute is not implemented for type " + GetType().Name);
        }

		public virtual void SetRegisteredName(string registeredName)
		{
			m_RegisteredName = registeredName;
        }
		public virtual void SetDescription(string description)
		{
			m_RegisteredDescription = description;
		}

		public virtual void GUIProperties()
		{ }

		public void RootAddParameterToSaveList(List<ScriptableObject> saveList, bool addDataForwarder = true)
        {
            AddParameterToSaveList(saveList);
            if (addDataForwarder) saveList.Add(m_DataForwarder);
        }

        public void RootReplaceSOs(Func<ScriptableObject, ScriptableObject> replaceSO, bool replaceDataForwarder = true)
        {
            // The forwarder is swapped before the subclass hook runs, so multi parameters can hand
            // the already replaced forwarder to their components.
            if(replaceDataForwarder)
            {
                m_DataForwarder = replaceSO(m_DataForwarder) as VariableDataForwarder;
                m_DataForwarder.ReplaceSOs(replaceSO);
            }

            ReplaceSOs(replaceSO);
        }
    }
}
