// Replacement for RapidGUI (runtime IMGUI widgets; outside code that can't be had here), built on the
// IMGUI stand-in: a field returns the value it was handed unless the run queued a value for its label.
using System;
using System.Linq;
using UnityEngine;

namespace RapidGUI
{
    public static class RGUI
    {
        public class ColorScope : IDisposable
        {
            private readonly Color m_Previous;

            public ColorScope(Color color)
            {
                m_Previous = GUI.color;
                GUI.color = color;
            }

            public void Dispose() => GUI.color = m_Previous;
        }

        public static T Field<T>(T value, string label = null, params GUILayoutOption[] options)
        {
            GUILayout.Label(label ?? "");
            GUI.TryTakeValue(label, ref value);
            return value;
        }

        /// <summary>A popup of options: the user picks one by its text.</summary>
        public static int SelectionPopup(int selectionIndex, string[] displayOptions)
        {
            GUI.NextRect();
            for (int i = 0; i < displayOptions.Length; i++)
            {
                if (GUI.Press(displayOptions[i]))
                    return i;
            }
            return selectionIndex;
        }

        public static float Slider(float value, float min, float max, string label = null)
        {
            GUI.NextRect();
            if (GUI.TryTakeValue(label ?? GUI.s_LastLabel, ref value))
                value = Mathf.Clamp(value, min, max);
            return value;
        }

        public static void PrefixLabel(GUIContent label) => GUILayout.Label(label);
        public static void PrefixLabel(string label) => GUILayout.Label(label);

        public static bool IsDraggable(Type type) =>
            new[] { typeof(int), typeof(float), typeof(double), typeof(long) }.Contains(type);

        /// <summary>A label whose drag changes the value: a value queued for the label is the dragged value.</summary>
        public static object PrefixLabelDraggable(GUIContent label, object obj, Type type, params GUILayoutOption[] options)
        {
            GUILayout.Label(label);
            GUI.TryTakeValue(label.text, type, ref obj);
            return obj;
        }

        public static object LabelDraggable(GUIContent label, object obj, Type type, params GUILayoutOption[] options) =>
            PrefixLabelDraggable(label, obj, type, options);

        public static void BeginEnabled(bool enabled)
        {
            GUI.enabled = enabled;
        }

        public static void EndEnabled()
        {
            GUI.enabled = true;
        }

        /// <summary>A window the user can move and resize; its function draws the content.</summary>
        public static Rect ResizableWindow(int id, Rect rect, GUI.WindowFunction func, string text)
        {
            func(id);
            return rect;
        }
    }
}
