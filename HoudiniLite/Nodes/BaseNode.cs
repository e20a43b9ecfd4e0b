/*
 * Base type for the canvas's nodes. Each node keeps a unique instance name registered with its
 * Procedural3DCanvas, a table of named parameters gathered by reflection, a set of dependant nodes
 * to clear on change, and a GeometryData result that can be cloned when stored. OnEnable builds
 * the parameter table from fields marked with RegisterParameterAttribute and from GUI-added
 * parameters held in three parallel lists, and subscribes to editor callbacks that register and
 * release the name. Other code reads values through GetValue by parameter name, and with
 * pass-through on, CalculateOrPass forwards the first input instead of calculating. The node also
 * draws its Pass/View buttons, its inspector and an editable name label.
 */
using System.Collections.Generic;
using NodeEditorFramework;
using UnityEngine;
using RapidGUI;
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace HoudiniLite
{
    /// <summary>
    /// A Node class that I can rewrite without Runtim or Editor separations
    /// </summary>
    public abstract class BaseNode : Node
    {
        /// <summary>
        /// Unique name granted by the canvas registry and shown as Title. It can differ from the
        /// requested name by a numeric suffix.
        /// </summary>
        [SerializeField] private string m_InstanceName = string.Empty;
        [SerializeField] private Procedural3DCanvas m_CanvasP3D;
        /// <summary>
        /// When set, CalculateOrPass forwards input unchanged instead of calculating.
        /// </summary>
        [SerializeField] protected bool m_Pass;
        /// <summary>
        /// Mirrors whether the canvas views this node; refreshed on each NodeGUI call.
        /// </summary>
        [SerializeField] private bool m_View;

        [SerializeField] protected GeometryData m_Result;
        /// <summary>
        /// When set, SetResult stores a clone rather than the given object.
        /// </summary>
        [SerializeField] private bool m_CopyResult;

        /// <summary>
        /// Text being typed in the name editor; it is committed only when it is a free name.
        /// </summary>
        private string m_TempInstanceName = "";
        private bool m_EditingName;
        private bool m_StartEditing;

        /// <summary>
        /// Maps each parameter name either to the FieldInfo of a plain field, which GetValue reads
        /// live, or to an object produced by a compiled parameter's GetParameters.
        /// </summary>
        private Dictionary<string, object> m_RegisteredParameters = new Dictionary<string, object>();
        private HashSet<CompiledBaseParameter> m_ScriptableParameters = new HashSet<CompiledBaseParameter>();
        /// <summary>
        /// Parameters added through the variable window. m_Parameters, m_VariableNames and
        /// m_Descriptions are parallel lists read with the same index, so they must keep equal
        /// lengths.
        /// </summary>
        [SerializeField] private List<CompiledBaseParameter> m_Parameters = new List<CompiledBaseParameter>();
        [SerializeField] private List<string> m_VariableNames = new List<string>();
        [SerializeField] private List<string> m_Descriptions = new List<string>();

        /// <summary>
        /// Nodes to clear when this node changes. GetDependantNodes hands them out and empties the
        /// set.
        /// </summary>
        private HashSet<BaseNode> m_DependantNodes = new HashSet<BaseNode>();

        /// <summary>
        /// Cache for Description; null means it has not been looked up yet.
        /// </summary>
        private string m_Description = null;

        public override bool AutoLayout { get { return true; } }
        public override Vector2 MinSize { get { return new Vector2(120, 50); } }
        public override string Title { get { return m_InstanceName; } }
        public virtual List<ConnectionPort> InputPorts { get { return inputPorts; } }
        public string Description
        {
            get
            {
                if (m_Description == null)
                {
                    // Looks only at the concrete type's own attribute, since inherit is false. An
                    // empty string is cached when the attribute is absent, so reflection runs
                    // once.
                    var attribute = GetType().GetCustomAttribute<DescriptionAttribute>(false);
                    if (attribute != null)
                        m_Description = attribute.Description;
                    else
                        m_Description = "";
                }

                return m_Description;
            }
        }

        public Procedural3DCanvas CanvasP3D { get { return m_CanvasP3D; } }

        private void OnEnable()
        {
            // Subclass setup runs before parameters are collected, so fields it assigns can be
            // registered.
            Initialize();

            #region Parameter registration
            // Skipped when the table is already filled, because Dictionary.Add would throw on a
            // repeated name. CopyScriptableObjects clears the table first to force a rebuild.
            if (m_RegisteredParameters.Count == 0)
            {
                FieldInfo[] infos = GetType().GetFields(
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Instance);

                for (int i = 0; i < infos.Length; ++i)
                {
                    var attribute = infos[i].GetCustomAttribute<RegisterParameterAttribute>();
                    if (attribute != null)
                        RegisterParameter(infos[i], attribute.Name, attribute.Description);

                    // Collected whether or not the field carries the attribute.
                    var scriptablePara = infos[i].GetValue(this) as CompiledBaseParameter;
                    if (scriptablePara)
                        m_ScriptableParameters.Add(scriptablePara);
                }
                for (int i = 0; i < m_Parameters.Count; ++i)
                    RegisterCompiledParameter(m_Parameters[i], m_VariableNames[i], m_Descriptions[i]);
            }
            #endregion

            // Removing before adding keeps exactly one subscription when OnEnable runs more than
            // once.
            NodeEditorCallbacks.OnReinstateNode -= OnReinstate;
            NodeEditorCallbacks.OnReinstateNode += OnReinstate;
            NodeEditorCallbacks.OnRemoveNode -= OnRemove;
            NodeEditorCallbacks.OnRemoveNode += OnRemove;
        }

        public void UpdateCanvas()
        {
            m_CanvasP3D = canvas as Procedural3DCanvas;
        }

        // Used so when scripts hit play the node will be deregistered
        // since the name of the node only stays after the node
        private void OnDisable()
        {
            OnRemove(this);
            NodeEditorCallbacks.OnReinstateNode -= OnReinstate;
            NodeEditorCallbacks.OnRemoveNode -= OnRemove;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // The canvas reference must be set before OnReinstate, which registers the name with
            // it.
            m_CanvasP3D = canvas as Procedural3DCanvas;
            OnReinstate(this);
        }

        protected override void OnDelete()
        {
            base.OnDelete();
            OnRemove(this);
        }

        private void OnReinstate(Node node)
        {
            if (node == this)
            {
                // Requests GetID as the name; if another node holds it, the canvas appends a
                // number. For example, a second node asking for "Box" gets "Box1", and the edit
                // buffer starts from the granted name.
                m_InstanceName = m_TempInstanceName = m_CanvasP3D.RegisterNode(GetID, this);
            }
        }

        private void OnRemove(Node node)
        {
            // Does nothing when no canvas is assigned.
            if (node == this && m_CanvasP3D)
            {
                m_CanvasP3D.RemoveNode(m_InstanceName);
            }
        }

        protected virtual void Initialize() { }

        #region Parameter register
        /// <summary>
        /// Names come in the dictionary's enumeration order.
        /// </summary>
        public string[] GetRegisteredParameterNames()
        {
            var keys = m_RegisteredParameters.Keys;
            var t = new string[keys.Count];
            int i = 0;
            foreach (var k in keys)
                t[i++] = k.ToString();
            return t;
        }

        /// <summary>
        /// Returns null when the name is missing or its entry is not a T, such as a FieldInfo
        /// stored for a plain field.
        /// </summary>
        public T GetRegisteredParameter<T>(string name) where T : CompiledBaseParameter
        {
            if (m_RegisteredParameters.ContainsKey(name))
            {
                return m_RegisteredParameters[name] as T;
            }
            return null;
        }

        /// <summary>
        /// Test if the parameters are all can be registered
        /// </summary>
        public bool CanRegisterParameter(CompiledBaseParameter compiledParameter, string parameterName)
        {
            // A compiled parameter can expand into several names. If any one is already taken,
            // this returns false, since RegisterCompiledParameter would throw on that name.
            object[] parameters;
            string[] parameterNames;
            compiledParameter.GetParameters(parameterName, out parameters, out parameterNames);
            for (int i = 0; i < parameters.Length; ++i)
            {
                if (m_RegisteredParameters.ContainsKey(parameterNames[i]))
                    return false;
            }

            return true;
        }

        private void RegisterParameter(FieldInfo fieldInfo, string parameterName, string description)
        {
            // Fields of a compiled parameter type expand into their own named entries; every other
            // marked field is stored as its FieldInfo.
            if (fieldInfo.FieldType.IsSubclassOf(typeof(CompiledBaseParameter)) ||
                fieldInfo.FieldType == typeof(CompiledBaseParameter))
            {
                CompiledBaseParameter compiledParameter = (CompiledBaseParameter)fieldInfo.GetValue(this);
                RegisterCompiledParameter(compiledParameter, parameterName, description);
            }
            else
            {
                m_RegisteredParameters.Add(parameterName, fieldInfo);
            }
        }

        public void RegisterCompiledParameter(CompiledBaseParameter compiledParameter, string parameterName, string description)
        {
            // The registered name and description are set first, then the same name is passed to
            // GetParameters to produce the entry names.
            compiledParameter.SetRegisteredName(parameterName);
            compiledParameter.SetDescription(description);

            object[] parameters;
            string[] parameterNames;
            compiledParameter.GetParameters(parameterName, out parameters, out parameterNames);
            for (int i = 0; i < parameters.Length; ++i)
            {
                // Dictionary.Add throws on a name already present; CanRegisterParameter tests for
                // that beforehand.
                m_RegisteredParameters.Add(parameterNames[i], parameters[i]);
            }
        }

        public void UnregisterCompiledParameter(CompiledBaseParameter compiledParameter, string parameterName)
        {
            object[] parameters;
            string[] parameterNames;
            compiledParameter.GetParameters(parameterName, out parameters, out parameterNames);
            for (int i = 0; i < parameters.Length; ++i)
            {
                // Remove skips names that are no longer present.
                m_RegisteredParameters.Remove(parameterNames[i]);
            }
        }
        #endregion

        #region Serialization callback
        /// <summary>
        /// Lists the objects to save: every GUI-added parameter first, then each field whose
        /// declared type is CompiledBaseParameter or derives from it. Each one adds itself and its
        /// nested objects.
        /// </summary>
        public override ScriptableObject[] GetScriptableObjects()
        {
            // Scans and finds all Scriptable variables
            FieldInfo[] infos = GetType().GetFields(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            List<ScriptableObject> all = new List<ScriptableObject>();

            // Parameters via GUI
            for (int i = 0; i < m_Parameters.Count; ++i)
                m_Parameters[i].RootAddParameterToSaveList(all, true);

            for (int i = 0; i < infos.Length; ++i)
            {
                if (infos[i].FieldType == typeof(CompiledBaseParameter) ||
                    infos[i].FieldType.IsSubclassOf(typeof(CompiledBaseParameter)))
                {
                    var p = infos[i].GetValue(this) as CompiledBaseParameter;
                    p.RootAddParameterToSaveList(all, true);
                }
            }

            return all.ToArray();
        }

        protected override void CopyScriptableObjects(System.Func<ScriptableObject, ScriptableObject> replaceSO)
        {
            // UpdateCanvas re-reads canvas after the base copy, so the cached canvas reference
            // matches the node's current canvas.
            base.CopyScriptableObjects(replaceSO);
            UpdateCanvas();

            // Scans and finds all Scriptable variables
            FieldInfo[] infos = GetType().GetFields(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            // Replaces all the scriptable objects in the nodes
            for (int i = 0; i < infos.Length; ++i)
            {
                if (infos[i].FieldType == typeof(CompiledBaseParameter) ||
                    infos[i].FieldType.IsSubclassOf(typeof(CompiledBaseParameter)))
                {
                    // Each parameter field is swapped for replaceSO's result, which is then asked
                    // to swap its own nested objects.
                    var p = replaceSO(infos[i].GetValue(this) as CompiledBaseParameter) as CompiledBaseParameter;
                    infos[i].SetValue(this, p);
                    p.RootReplaceSOs(replaceSO, true);
                }
            }

            // Parameters via GUI
            for (int i = 0; i < m_Parameters.Count; ++i)
            {
                m_Parameters[i] = replaceSO(m_Parameters[i]) as CompiledBaseParameter;
                m_Parameters[i].RootReplaceSOs(replaceSO, true);
            }

            // Reinitialize parameters
            m_RegisteredParameters.Clear();
            // The table still points at the old parameter objects, so it is emptied and OnEnable
            // rebuilds it from the replaced ones. OnEnable's callback subscriptions are not
            // duplicated.
            OnEnable();
        }
        #endregion


        #region Node interconnections
        /// <summary>
        /// A FieldInfo entry is read from this node's field at call time. Otherwise the entry must
        /// be a CompiledParameter&lt;T&gt;, converted by its cast to T. Missing names and entries
        /// of another type give default(T).
        /// </summary>
        public T GetValue<T>(string name)
        {
            object valueObject;
            if (m_RegisteredParameters.TryGetValue(name, out valueObject))
            {
                FieldInfo info = valueObject as FieldInfo;
                if (info != null)
                    return (T)info.GetValue(this);

                var tInfo = valueObject as CompiledParameter<T>;
                if (tInfo == null)
                    return default(T);

                return (T)tInfo;
            }

            return default(T);
        }

        /// <summary>
        /// A node is a dependant is that it needs to be updated when this node content changed.
        /// For example, when this node is an input of the other node
        /// </summary>
        public void AddDependantNode(BaseNode node)
        {
            // The set ignores a node added twice.
            m_DependantNodes.Add(node);
        }

        public BaseNode[] GetDependantNodes()
        {
            // Emptying the set on read means each registration is used once; callers that need the
            // dependants again must add them again.
            var t = m_DependantNodes.ToArray();
            m_DependantNodes.Clear();
            return t;
        }

        /// <summary>
        /// Clears this node, then each dependant recursively. Because each set is emptied before
        /// recursing, a cycle stops: for A→B→A, A empties its set and clears B, B empties its set
        /// and clears A again, and A's now empty set ends the walk.
        /// </summary>
        public void ClearCalculationsDependant()
        {
            ClearCalculation();
            var dependantNodes = GetDependantNodes();
            for (int i = 0; i < dependantNodes.Length; ++i)
                dependantNodes[i].ClearCalculationsDependant();
        }
        #endregion

        #region Result controls
        public GeometryData GetResult()
        {
            return m_Result;
        }

        /// <summary>
        /// Whether this node's result should always be a copy
        /// </summary>
        public void CopyResult(bool copyResult)
        {
            m_CopyResult = copyResult;
        }

        /// <summary>
        /// Calculates the node, or when it is passed through hands its first input on unchanged
        /// </summary>
        public bool CalculateOrPass()
        {
            if (!m_Pass)
                return Calculate();

            // Only the first input is forwarded. With no input, or an unconnected one, null is
            // written to the outputs and stored as the result.
            object value = inputPorts.Count > 0 && inputPorts[0].connected() ?
                ((ValueConnectionKnob)inputPorts[0]).GetValue<object>() : null;
            foreach (ValueConnectionKnob port in outputPorts)
                port.SetValue(value);
            // A value that is not GeometryData stores a null result. Pass-through always reports
            // success.
            SetResult(value as GeometryData);
            return true;
        }

        protected void SetResult(GeometryData result)
        {
            // A null result stays null rather than being cloned.
            if (m_CopyResult)
            {
                m_Result = result != null ? result.Clone() : null;
            }
            else
            {
                m_Result = result;
            }
        }
        #endregion

        protected override void DrawNode()
        {
            bool isSelected = NodeEditor.curEditorState.selectedNode == this;
            bool isLastSelected = NodeEditor.curEditorState.lastSelectedNode == this;
            // Yellow marks the selected node, pale orange the last selected one, and white all
            // others.
            backgroundColor = isSelected ? Color.yellow :
                isLastSelected ? new Color(1, 0.93f, 0.72f) : Color.white;
            base.DrawNode();
        }

        public override void NodeGUI()
        {
            // Two buttons, each half the node width, share a 20-pixel row at the top.
            float h = 20;
            float halfWidth, y;
            halfWidth = rect.width / 2;
            y = 0;
            using (new RGUI.ColorScope(m_Pass ? Color.green : Color.white))
            {
                if (GUI.Button(new Rect(0, y, halfWidth, h), "Pass through"))
                {
                    m_Pass = !m_Pass;
                    NodeEditor.curEditorState.lastSelectedNode = this;
                }
            }
            if (m_CanvasP3D)
            {
                // The view state is re-read from the canvas on each draw, so it follows changes
                // made elsewhere.
                m_View = m_CanvasP3D.IsViewNode(this);
            }
            using (new RGUI.ColorScope(m_View ? Color.cyan : Color.white))
            {
                if (GUI.Button(new Rect(halfWidth, y, halfWidth, h), "View"))
                {
                    // Raises the global callback; the canvas that holds this node makes it the
                    // view node.
                    NodeEditorCallbacks.OnSetViewNode(this);
                    NodeEditor.curEditorState.lastSelectedNode = this;
                }
            }
            // The buttons use absolute rectangles, so this space keeps the layout-drawn content
            // below them.
            GUILayout.Space(h);

            base.NodeGUI();
        }

        public void RootDrawNodeInspector()
        {
            DrawNodeInspector();
            for (int i = 0; i < m_Parameters.Count; ++i)
            {
                // Each GUI-added parameter is drawn with its variable name from the parallel list.
                m_Parameters[i].Field(m_VariableNames[i], false);
            }
        }

        protected virtual void DrawNodeInspector()
        {
            GUILayout.Label(name);
        }

        public void DrawNameLabel()
        {
            if (m_EditingName)
            {
                // A control name unique to this node lets the text field be focused and its focus
                // tested.
                string ctrlName = "Name" + GetHashCode().ToString();
                bool hitKey = Event.current.keyCode == KeyCode.Return &&
                        Event.current.type == EventType.KeyUp;
                // The field turns red when another node holds the typed name; the node's own
                // current name still counts as valid.
                bool valid = m_CanvasP3D.IsNameValid(m_TempInstanceName) || m_TempInstanceName == m_InstanceName;

                GUI.SetNextControlName(ctrlName);
                using (new RGUI.ColorScope(valid ? GUI.color : Color.red))
                {
                    m_TempInstanceName = GUILayout.TextField(m_TempInstanceName);
                }

                // Focus is requested only on the first draw after editing begins.
                if (m_StartEditing)
                {
                    m_StartEditing = false;
                    GUI.FocusControl(ctrlName);
                }

                if (GUI.GetNameOfFocusedControl().Equals(ctrlName))
                {
                    // Releasing Return drops focus, which the next block treats as finishing the
                    // edit.
                    if (hitKey)
                    {
                        GUI.FocusControl(null);
                    }
                }

                // Losing focus by any means ends editing. A changed, free name replaces the old
                // registry entry; otherwise the buffer reverts to the current name.
                if (!GUI.GetNameOfFocusedControl().Equals(ctrlName))
                {
                    m_EditingName = false;
                    if (m_TempInstanceName != m_InstanceName && m_CanvasP3D.IsNameValid(m_TempInstanceName))
                    {
                        m_CanvasP3D.RemoveNode(m_InstanceName);
                        m_InstanceName = m_CanvasP3D.RegisterNode(m_TempInstanceName, this);
                    }
                    m_TempInstanceName = m_InstanceName;
                    // During a repaint the drawn controls now differ from those laid out, so the
                    // rest of this GUI pass is abandoned.
                    if (Event.current.type == EventType.Repaint)
                    {
                        throw new ExitGUIException();
                    }
                }
            }
            else
            {
                GUILayout.Label(m_InstanceName);
                var rect = GUILayoutUtility.GetLastRect();
                Event e = Event.current;
                // A double click on the name label starts editing, and ExitGUI ends this pass so
                // the next one draws the text field.
                if (e.isMouse && e.type == EventType.MouseDown &&
                    e.clickCount == 2 && rect.Contains(e.mousePosition))
                {
                    m_TempInstanceName = m_InstanceName;
                    m_EditingName = m_StartEditing = true;
                    GUIUtility.ExitGUI();
                }

                const string varstr = "Var";
                // The button is sized to fit its text.
                var varSize = GUI.skin.button.CalcSize(new GUIContent(varstr));
                if (GUILayout.Button(varstr, GUILayout.MaxWidth(varSize.x)))
                {
                    // Passes the three parallel lists so the window can add parameters to them.
                    EditorHelper.OpenVariableWindow(this, m_Parameters, m_VariableNames, m_Descriptions);
                }
            }
        }
    }
}
