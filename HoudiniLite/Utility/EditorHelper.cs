/*
 * Provides small IMGUI helpers for node inspectors, plus a floating window that adds and removes a
 * node's custom variables. The window is a component on a new GameObject created for it, and it
 * draws itself in OnGUI, including in edit mode. Setup hands it the node together with three lists
 * that are kept aligned by index: the parameters, their names and their descriptions. Since the
 * lists are shared by reference, every add or remove changes the caller's own lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RapidGUI;

namespace HoudiniLite
{
    public static class EditorHelper
    {
        public static int Selection(int selectionIndex, string[] displayOption, string label)
        {
            GUILayout.BeginHorizontal();
            
            GUILayout.Label(label);
            // Returns the new index when the user picks one, and the passed index otherwise.
            selectionIndex = RGUI.SelectionPopup(selectionIndex, displayOption);

            GUILayout.EndHorizontal();

            return selectionIndex;
        }

        public static T AssetField<T>(T obj, string label, bool allowSceneObject = false) where T : UnityEngine.Object
        {
            return RGUI.Field(obj, label);
        }

        public static void OpenVariableWindow(BaseNode node, List<CompiledBaseParameter> parameters, List<string> varNames, List<string> descriptions)
        {
            // The window exists only as a scene object. It stays open until its Close button
            // destroys it.
            var window = new GameObject("Variables " + node.Title).AddComponent<VariableWindow>();
            window.Setup(node, parameters, varNames, descriptions);
        }
    }

    /// <summary>
    /// A window to add and remove the custom variables of a node
    /// </summary>
    [ExecuteInEditMode]
    public class VariableWindow : MonoBehaviour
    {
        /// <summary>
        /// Screen position and size, updated by the resizable window each frame.
        /// </summary>
        private Rect m_WindowRect = new Rect(50, 50, 250, 300);
        private BaseNode m_Node;
        private List<CompiledBaseParameter> m_Parameters;
        private List<string> m_VariableNames;
        private List<string> m_Descriptions;
        private int m_Type = 1;
        private string m_Name = "";
        private string m_Description = "";

        /// <summary>
        /// Sets the node and its variable lists that this window edits
        /// </summary>
        public void Setup(BaseNode node, List<CompiledBaseParameter> parameters, List<string> varNames, List<string> descriptions)
        {
            m_Node = node;
            m_Parameters = parameters;
            m_VariableNames = varNames;
            m_Descriptions = descriptions;
        }

        private void OnGUI()
        {
            // Setup must have been called first, because the title reads m_Node.
            m_WindowRect = RGUI.ResizableWindow(GetInstanceID(), m_WindowRect, DrawWindow, "Variables of " + m_Node.Title);
        }

        private void DrawWindow(int id)
        {
            // The removal is recorded during the loop and applied after it, so the lists are not
            // changed while they are being walked. At most one variable is removed per pass.
            int remove = -1;
            for (int i = 0; i < m_VariableNames.Count; ++i)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(m_VariableNames[i]);
                if (GUILayout.Button("Remove"))
                    remove = i;
                GUILayout.EndHorizontal();
            }
            if (remove > -1)
            {
                // The node's registration and all three lists are updated together, so the same
                // index keeps pointing at the same variable everywhere.
                m_Node.UnregisterCompiledParameter(m_Parameters[remove], m_VariableNames[remove]);
                m_Parameters.RemoveAt(remove);
                m_VariableNames.RemoveAt(remove);
                m_Descriptions.RemoveAt(remove);
            }

            m_Type = CustomVariableHelper.DrawType(m_Type);
            GUILayout.Label("Name");
            m_Name = GUILayout.TextField(m_Name);
            GUILayout.Label("Description");
            m_Description = GUILayout.TextField(m_Description);
            if (GUILayout.Button("Add"))
            {
                // Creates a new parameter of the selected type. It is kept only if the node
                // accepts the name.
                var variable = CustomVariableHelper.GetVariableOfType(m_Type, m_Node);
                if (m_Node.CanRegisterParameter(variable, m_Name))
                {
                    m_Parameters.Add(variable);
                    m_VariableNames.Add(m_Name);
                    m_Descriptions.Add(m_Description);
                    m_Node.RegisterCompiledParameter(variable, m_Name, m_Description);
                }
                else
                    DestroyImmediate(variable);
            }
            if (GUILayout.Button("Close"))
            {
                // Unity only allows DestroyImmediate outside play mode.
                if (Application.isPlaying)
                    Destroy(gameObject);
                else
                    DestroyImmediate(gameObject);
            }
        }
    }
}
