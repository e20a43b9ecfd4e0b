using System;
using System.Linq;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;
using Xunit;

// The engine, the editor state and the expression context are static, as in Unity: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HoudiniLite.Tests
{
    /// <summary>What the editor does: a canvas, nodes created and wired on it.</summary>
    public static class Graph
    {
        public static Procedural3DCanvas NewCanvas()
        {
            // The engine and editor state are static, so each canvas starts from a fresh scene and
            // selection.
            Host.NewScene();
            NodeEditor.curEditorState = new NodeEditorState();
            return NodeCanvas.CreateCanvas<Procedural3DCanvas>();
        }

        public static T Add<T>(this Procedural3DCanvas canvas) where T : Node => Node.Create<T>(canvas);

        /// <summary>Connects output port <paramref name="outIndex"/> of one node to input port <paramref name="inIndex"/> of another.</summary>
        public static void Connect(Node from, Node to, int outIndex = 0, int inIndex = 0) =>
            to.inputPorts[inIndex].ApplyConnection(from.outputPorts[outIndex]);

        public static T Param<T>(this BaseNode node, string name) where T : CompiledBaseParameter =>
            node.GetRegisteredParameter<T>(name);

        /// <summary>Sets a registered parameter's expression; "x;y;z" sets a vector parameter's components.</summary>
        public static void Set(this BaseNode node, string name, string expression)
        {
            // One value sets the named parameter. Several values set name + 'x', 'y', 'z' in
            // order: "1;2;3" on "Center" sets Centerx, Centery and Centerz.
            var values = expression.Split(';');
            for (int i = 0; i < values.Length; i++)
                node.GetRegisteredParameter<CompiledBaseParameter>(values.Length > 1 ? name + "xyz"[i] : name).SetValue(values[i]);
        }

        /// <summary>The value on a node's first output knob.</summary>
        public static GeometryData Out(Node node) => ((ValueConnectionKnob)node.outputPorts[0]).GetValue<GeometryData>();

        public static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

        public static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);

        /// <summary>The positions are the expected ones, in order (Unity's approximate ==).</summary>
        public static void Is(Vector3[] actual, params Vector3[] expected) =>
            Assert.True(expected.Length == actual.Length && expected.Zip(actual).All(p => p.First == p.Second), string.Join(" ", actual));

        /// <summary>The user's input in the node's inspector (a label and a value, null for a press), drawn once.</summary>
        public static void Inspect(this BaseNode node, params (string, object)[] input)
        {
            // Queued input is matched by label in the order the inspector draws its fields.
            foreach (var (label, value) in input)
                Host.Queue(label, value);
            Host.RunGUI(node.RootDrawNodeInspector);
        }

        /// <summary>The canvas's inspector panel for the selected node, drawn once.</summary>
        public static void Inspect(this Procedural3DCanvas canvas) =>
            Host.RunGUI(() => canvas.DrawNodeInspector(new Rect(0, 0, 300, 600)));

        /// <summary>Makes the node the view node, after the user's input in its inspector if any, and computes the whole canvas.</summary>
        public static GeometryData View(this Procedural3DCanvas canvas, BaseNode node, params (string, object)[] input)
        {
            // The input is applied first, so the traversal below sees it.
            if (input.Length > 0)
                node.Inspect(input);
            NodeEditorCallbacks.OnSetViewNode(node);
            // The whole canvas is traversed, so the result is fresh even if nothing was marked
            // changed.
            canvas.TraverseAll();
            return canvas.GetResult();
        }
    }
}
