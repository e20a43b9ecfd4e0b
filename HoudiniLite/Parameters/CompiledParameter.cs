/*
 * Holds one typed value as a text expression compiled with Flee, so a field can contain either a
 * literal like "2.5" or a formula that reads node and vertex data. All instances with the same T
 * share one static ExpressionContext whose owner is a single VariableDataForwarder. Evaluate
 * pushes this parameter's forwarder onto that owner, runs the compiled expression and pops it.
 * Field draws a label, draggable for some types, and a text box that compiles its text as it
 * changes and keeps the last valid expression when compilation fails.
 */
using Flee.PublicTypes;
using NodeEditorFramework;
using RapidGUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace HoudiniLite
{
    public abstract class CompiledParameter<T> : CompiledBaseParameter
    {
        [SerializeField] protected string m_Expression = "";
        /// <summary>
        /// Text the box showed on the previous draw; it differs from m_Expression while the typed
        /// text does not compile.
        /// </summary>
        [SerializeField] private string m_FieldExpression = "";

        /// <summary>
        /// Compiled form of m_Expression; it is not serialized, so SetForwarder, CompileExpression
        /// or Evaluate rebuild it.
        /// </summary>
        private IGenericExpression<T> m_eDynamic;

        private static readonly GUILayoutOption minFieldWidth = GUILayout.MinWidth(20f);
        private static readonly GUILayoutOption maxFieldWidth = GUILayout.MaxWidth(99999f);

        /// <summary>
        /// Static per closed generic type, so every CompiledParameter of the same T compiles
        /// against this one context and owner.
        /// </summary>
        private static ExpressionContext m_CompileContext = null;
        private static VariableDataForwarder m_ContextOwner = null;

        private string m_Hash;
		private string m_StartDragValue;
        private Rect m_FieldRect;

        public string Expression { get => m_Expression; }
        /// <summary>
        /// Cached instance hash string, used as the GUI control name for focus checks.
        /// </summary>
        public string Hash { get => m_Hash ?? (m_Hash = GetHashCode().ToString()); }
        public Rect FieldRect { get => m_FieldRect; }

        /// <summary>
        /// The first access creates both the shared owner and its context. Because m_eDynamic is
        /// only produced through this property, the owner exists whenever Evaluate runs a compiled
        /// expression.
        /// </summary>
        public ExpressionContext Context { get => m_CompileContext ?? (m_CompileContext = GetNewContext(m_ContextOwner = CreateInstance<VariableDataForwarder>())); }

        static ExpressionContext GetNewContext(object owner)
        {
            ExpressionContext context = new ExpressionContext(owner);
            // Makes Mathf's static members available to expressions.
            context.Imports.AddType(typeof(Mathf));
            context.Options.ParseCulture = CultureInfo.InvariantCulture;
            context.ParserOptions.DecimalSeparator = '.';
            // Real literals compile as float, and parsing uses '.' whatever the machine culture,
            // matching ValueToString.
            context.Options.RealLiteralDataType = RealLiteralDataType.Single;
            return context;
        }

        private string ValueToString(object value)
        {
            // Floats are written with the invariant culture so the text parses back under the
            // context's '.' separator, e.g. 0.5 gives "0.5", not "0,5".
            if(value.GetType() == typeof(float))
            {
                return ((float)value).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return value.ToString();
            }
        }

		public override void Construct(BaseNode node)
        {
            Construct(node, null);
        }
        protected void Construct(BaseNode node, VariableDataForwarder dataForwarder)
        {
            m_DataForwarder = dataForwarder ?? CreateInstance<VariableDataForwarder>();
            m_DataForwarder.SetNode(node);

            // Starts from the type's default written as text, e.g. "0" for float.
            m_Expression = ValueToString(default(T));
        }
        
        public void SetForwarder(VariableDataForwarder forwarder)
        {
            m_DataForwarder = forwarder;
            m_eDynamic = Context.CompileGeneric<T>(m_Expression);
        }

        private void OnDestroy()
        {
        }

        public void SetInitial(T value)
        {
            m_Expression = ValueToString(value);
        }

        public void SetValue(T value)
        {
            CompileExpression(ValueToString(value));
        }

        public override void SetValue(string value)
        {
            CompileExpression(value);
        }

        public override string GetStringValue()
        {
            return Expression;
        }

        /// <summary>
        /// Hook applied to dragged values before they are written back; by default it returns the
        /// value unchanged.
        /// </summary>
        public virtual T ValidateValue(T value)
        {
            return value;
        }

        public bool TryCompile(string expression, out IGenericExpression<T> compiledExpression)
        {
            try
            {
                compiledExpression = Context.CompileGeneric<T>(expression);
                return true;
            }
            catch (ExpressionCompileException)
            {
                compiledExpression = null;
                return false;
            }
        }

        public bool CompileExpression(string expression)
        {            
            // Null or unchanged text counts as success and skips compiling; on failure the old
            // expression and its compiled form both stay in place.
            if (expression == null || expression == m_Expression) return true;

            try
            {
                m_eDynamic = Context.CompileGeneric<T>(expression);
                m_Expression = expression;
                return true;
            }
            catch (ExpressionCompileException)
            {
                return false;
            }
        }

        public T Evaluate()
        {
            //If for some reason the value wasn't compiled earlier, try to compile it and return default value if it doesn't work
            if (m_eDynamic == null && Expression != string.Empty)
            {
                // m_Expression is cleared first because CompileExpression treats unchanged text as
                // already compiled. If compiling fails, the text is put back so the field still
                // shows it.
                string storedExpression = Expression;
                m_Expression = string.Empty;
                if (!CompileExpression(storedExpression))
                    m_Expression = storedExpression;
            }
            
            if(m_eDynamic != null)
            {
                // Pushing makes the shared owner mirror this parameter's node, vertices and index
                // while the expression runs; popping restores the previous pusher for nested
                // evaluations.
                m_ContextOwner.PushData(m_DataForwarder);
                T result = m_eDynamic.Evaluate();
                m_ContextOwner.PopData();
                return result;
            }

            //Return value type's default value instead of null if not
            return default;
        }

        //Used when this object is referenced in the node graph
        public sealed override void Field(string name, bool shortLabel = false) => Field(ConvertToContent(name), shortLabel);
        /// <summary>
        /// Shortlabel: Replace normal label with shortern label to conserve the width
        /// </summary>
        public override void Field(GUIContent label, bool shortLabel = false)
        {
            // While the box has focus it shows last frame's typed text, which may not compile;
            // otherwise it shows the stored expression.
            bool focused = GUI.GetNameOfFocusedControl() == Hash;
            string field = focused ? m_FieldExpression : m_Expression;

            bool mouseEvent = Event.current.type == EventType.MouseDown && Event.current.button == 0;
            Vector2 mousePos = Event.current.mousePosition;
            
            // Red marks typed text that did not compile.
            var backgroundColor = m_FieldExpression != m_Expression ? Color.red : GUI.color;
            
            //Draw field
            GUIContent labelContent = label;
            using (new GUILayout.HorizontalScope())
            {
                //Set field within color
                using (new RGUI.ColorScope(backgroundColor))
                {
                    //Normal mode
                    DrawLabel(ref field, labelContent, shortLabel);

                    // Captured after the label, which may rewrite the text by dragging, and before
                    // typing is applied.
                    bool hadChange = field != m_Expression;

                    //Expression mode
                    GUI.SetNextControlName(Hash);

                    m_FieldRect = GUILayoutUtility.GetRect(new GUIContent(field), GUI.skin.textField, minFieldWidth, maxFieldWidth);
                    field = GUI.TextField(m_FieldRect, field);

                    if (Expression != field)
                    {
                        string prevExpression = string.Copy(Expression);

                        CompileExpression(field);

                        // True only if the new text compiled and was stored.
                        bool createUndoRecord = Expression == field;

                        // An undo step is recorded only when the edit starts from the stored
                        // expression and ends on a valid one.
                        if(!hadChange && createUndoRecord)
                        {
                            StoreUndoRecord(prevExpression, Expression);
                        }
                    }

                    if (mouseEvent)
                    {
                        bool isMouseOnField = m_FieldRect.Contains(mousePos);
                        // Clicking outside drops focus, so the next draw shows the stored
                        // expression and discards uncompiled text.
                        if (focused && !isMouseOnField)
                        {
                            GUI.FocusControl(null);
                        }
                    }
                }
            }
            m_FieldExpression = string.Copy(field);
        }

		private void DrawLabel(ref string text, GUIContent content, bool shortLabel)
		{
			// Draggable types get a label that changes the value when dragged.
			if (RGUI.IsDraggable(typeof(T)))
			{
                bool endDrag = Event.current.type == EventType.MouseUp;
                // The starting text is kept for the undo step stored on mouse up.
                if (Event.current.type == EventType.MouseDown) m_StartDragValue = text;

				// Only literal text converts. For a formula such as "P.x*2" the conversion fails,
				// and dragging leaves the text alone.
				bool tryConvert = TryConvert(text, out T value);
				T newValue;
				if (shortLabel)
					newValue = (T)RapidGUI.RGUI.LabelDraggable(content, value, typeof(T));
				else
					newValue = (T)RapidGUI.RGUI.PrefixLabelDraggable(content, value, typeof(T));

                if (tryConvert && !newValue.Equals(value))
				{
					GUI.changed = true;
					text = ValueToString(ValidateValue(newValue));
				}

                if(endDrag)
                {
                    StoreUndoRecord(m_StartDragValue, text);
                }
			}
			else
			{
				if (shortLabel)
				{
					GUILayout.Label(content);
				}
				else
				{
					RapidGUI.RGUI.PrefixLabel(content);
				}
			}
		}
		private bool TryConvert(string text, out T value)
		{
			try
			{
				value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception ex)
			{
				// A null text is rethrown; any other conversion error yields default and false.
				if (ex is ArgumentNullException)
					throw ex;
				else
				{
					value = default;
					return false;
				}
			}
		}

        protected void StoreUndoRecord(string startValue, string endValue)
        {
		}

        public override void GetParameters(string name, out object[] parameters, out string[] parameterNames)
        {
            parameters = new object[] { this };
            parameterNames = new string[] { name };
        }

        public static implicit operator T(CompiledParameter<T> param) => param.Evaluate();

        protected override void AddParameterToSaveList(List<ScriptableObject> saveList)
        {
            saveList.Add(this);
        }

        protected override void ReplaceSOs(Func<ScriptableObject, ScriptableObject> replaceSO)
        { }
    }
}
