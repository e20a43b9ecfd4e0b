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
            selectionIndex = RGUI.SelectionPopup(selectionIndex, displayOption);

            GUILayout.EndHorizontal();

            return selectionIndex;
        }

        public static T AssetField<T>(T obj, string label, bool allowSceneObject = false) where T : UnityEngine.Object
        {
            return RGUI.Field(obj, label);
        }

        public static void OpenVariableWindow(BaseNode nullNode, List<CompiledBaseParameter> parameters, List<string> varNames, List<string> descriptions)
        {
        }
    }
}
