// Replacement for Seneral's Node Editor Framework (outside code that can't be had here): nodes, their
// creation and deletion as the editor does them, calculation state and connection knobs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace NodeEditorFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeAttribute : Attribute
    {
        public bool hide;
        public string contextText;
        public Type[] limitToCanvasTypes;

        public NodeAttribute(bool hideNode, string replacedContextText, params Type[] limitToCanvasTypes)
        {
            hide = hideNode;
            contextText = replacedContextText;
            this.limitToCanvasTypes = limitToCanvasTypes;
        }
    }

    public abstract class Node : ScriptableObject
    {
        public NodeCanvas canvas;
        public Rect rect;
        public Color backgroundColor = Color.white;
        public List<ConnectionPort> inputPorts = new List<ConnectionPort>();
        public List<ConnectionPort> outputPorts = new List<ConnectionPort>();
        public bool calculated = true;

        public abstract string GetID { get; }
        public virtual string Title => GetID;
        public virtual Vector2 DefaultSize => new Vector2(200, 100);
        public virtual Vector2 MinSize => new Vector2(100, 50);
        public virtual bool AutoLayout => false;
        public virtual bool ContinueCalculation => true;

        /// <summary>
        /// Creates a node of this type on the canvas, as the editor does: the instance, its canvas, its
        /// knobs from the [ValueConnectionKnob] fields, added to the canvas, then OnCreate and OnAddNode.
        /// </summary>
        public static Node Create(Type type, Vector2 position, NodeCanvas hostCanvas)
        {
            var node = (Node)CreateInstance(type);
            node.canvas = hostCanvas;
            node.rect = new Rect(position.x, position.y, node.DefaultSize.x, node.DefaultSize.y);
            node.name = node.GetID;
            for (var t = type; t != typeof(Node); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = field.GetCustomAttribute<ValueConnectionKnobAttribute>();
                    if (attribute != null && typeof(ConnectionPort).IsAssignableFrom(field.FieldType))
                        field.SetValue(node, node.CreateConnectionKnob(attribute));
                }
            }
            hostCanvas.nodes.Add(node);
            node.OnCreate();
            NodeEditorCallbacks.OnAddNode?.Invoke(node);
            return node;
        }

        public static T Create<T>(NodeCanvas hostCanvas) where T : Node => (T)Create(typeof(T), Vector2.zero, hostCanvas);

        /// <summary>Deletes the node as the editor does: off the canvas, disconnected, destroyed.</summary>
        public void Delete()
        {
            NodeEditorCallbacks.OnDeleteNode?.Invoke(this);
            canvas.nodes.Remove(this);
            foreach (var port in inputPorts.Concat(outputPorts).ToArray())
                port.ClearConnections(false);
            OnDelete();
            DestroyImmediate(this, true);
        }

        protected virtual void OnCreate() { }
        protected virtual void OnDelete() { }

        public virtual bool Calculate() => true;

        /// <summary>Draws the node's body as the canvas view does.</summary>
        protected internal virtual void DrawNode()
        {
            NodeGUI();
        }

        public virtual void NodeGUI() { }

        public virtual ScriptableObject[] GetScriptableObjects() => new ScriptableObject[0];

        protected internal virtual void CopyScriptableObjects(Func<ScriptableObject, ScriptableObject> replaceSO)
        {
            foreach (var port in inputPorts.Concat(outputPorts))
                port.body = this;
        }

        /// <summary>True when no input is connected.</summary>
        public bool isInput() => inputPorts.All(p => !p.connected());

        public bool ancestorsCalculated() => inputPorts.All(p => p.connections.All(c => c.body.calculated));

        /// <summary>Marks this node and everything downstream of it as not calculated.</summary>
        public void ClearCalculation()
        {
            calculated = false;
            foreach (var port in outputPorts)
                foreach (var connection in port.connections)
                    connection.body.ClearCalculation();
        }

        public ConnectionPort CreateConnectionKnob(ValueConnectionKnobAttribute attribute)
        {
            var knob = CreateInstance<ValueConnectionKnob>();
            knob.Setup(this, attribute);
            (attribute.Direction == Direction.In ? inputPorts : outputPorts).Add(knob);
            return knob;
        }

        public void DeleteConnectionPort(ConnectionPort port)
        {
            port.ClearConnections(false);
            inputPorts.Remove(port);
            outputPorts.Remove(port);
            DestroyImmediate(port);
        }
    }
}
