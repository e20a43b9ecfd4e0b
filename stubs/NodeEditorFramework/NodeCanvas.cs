// Replacement for Seneral's Node Editor Framework (outside code that can't be had here): canvases,
// their traversal, the editor's callbacks and its state (selected nodes), and drawing a node as the
// canvas view does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeEditorFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeCanvasTypeAttribute : Attribute
    {
        public string Name;
        public NodeCanvasTypeAttribute(string displayName) { Name = displayName; }
    }

    public abstract class NodeCanvas : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();
        public NodeCanvasTraversal Traversal;
        public string saveName = "";
        public bool livesInScene;

        public virtual string canvasName => "DEFAULT";

        public static T CreateCanvas<T>() where T : NodeCanvas
        {
            var canvas = CreateInstance<T>();
            canvas.name = canvas.saveName = "New " + canvas.canvasName;
            canvas.OnCreate();
            return canvas;
        }

        protected virtual void OnCreate() { }
        protected virtual void ValidateSelf() { }

        /// <summary>Drops nodes that no longer exist, then lets the canvas check itself.</summary>
        public bool Validate(bool repair = true)
        {
            nodes.RemoveAll(n => !n);
            ValidateSelf();
            return true;
        }

        public void TraverseAll() => Traversal?.TraverseAll();

        public void OnNodeChange(Node node) => Traversal?.OnChange(node);
    }

    public abstract class NodeCanvasTraversal
    {
        public NodeCanvas nodeCanvas;

        public NodeCanvasTraversal(NodeCanvas canvas)
        {
            nodeCanvas = canvas;
        }

        public abstract void TraverseAll();
        public virtual void OnChange(Node node) { }
    }

    public static class NodeEditorCallbacks
    {
        public static Action<Node> OnAddNode;
        public static Action<Node> OnDeleteNode;
        public static Action<Node> OnRemoveNode;
        public static Action<Node> OnReinstateNode;
        public static Action<Node> OnSetViewNode;
        public static Action<ConnectionPort, ConnectionPort> OnAddConnection;
        public static Action<ConnectionPort, ConnectionPort> OnRemoveConnection;
    }

    public class NodeEditorState
    {
        public Node selectedNode;
        public Node lastSelectedNode;
    }

    public static class NodeEditor
    {
        public static NodeEditorState curEditorState = new NodeEditorState();

        /// <summary>Draws one node as the canvas view does, in one GUI pass.</summary>
        public static void DrawNode(Node node) => Host.RunGUI(node.DrawNode);
    }
}
