/*
 * Tests interaction through the node GUI and the inspector panel: the View and Pass through
 * buttons drawn on a node, renaming by double-clicking the title, and editing a field. Input is
 * queued on Host by label and used when the GUI is drawn, so each press or edit needs a draw
 * afterwards.
 */
using System.Linq;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;
using Xunit;

namespace HoudiniLite.Tests
{
    public class NodeGuiTests
    {
        /// <summary>
        /// Queues a press of the labelled button and draws the node once so that the press is
        /// handled.
        /// </summary>
        static void Press(BaseNode n, string label)
        {
            Host.Queue(label);
            NodeEditor.DrawNode(n);
        }

        [Fact]
        public void ViewButtonMakesTheNodeTheViewNode()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            Press(box, "View");
            c.TraverseAll();
            Assert.Same(box, c.ViewNode);
            Assert.Equal(8, c.GetResult().GetVertices().Length);
        }

        [Fact]
        public void PassThroughBypassesTheNodeInBothTraversalsAndPressingAgainRestoresIt()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            var t = c.Add<NodeTransform>();
            var nul = c.Add<NodeNull>();
            Graph.Connect(box, t);
            Graph.Connect(t, nul);
            t.Set("Translatex", "5");
            // Pass through makes Transform hand on its input untouched: its result is the box's
            // own object, with max x 0.5 instead of 5.5.
            Press(t, "Pass through");
            c.ClearAllCalculations();
            c.TraverseToNode(nul);
            Assert.Equal(0.5f, nul.GetResult().GetPositions().Max(p => p.x));
            Assert.Same(box.GetResult(), t.GetResult());

            Press(t, "Pass through");
            Assert.Equal(5.5f, c.View(nul).GetPositions().Max(p => p.x));

            // A bypassed box has no input to pass on, so it and the canvas both end with null
            // results.
            Press(box, "Pass through");
            c.TraverseAll();
            Assert.Null(box.GetResult());
            Assert.Null(c.GetResult());
        }

        [Fact]
        public void DoubleClickingTheNameAndTypingAFreeNameRenamesTheNode()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            var box1 = c.Add<NodePrimitiveBox>();
            // Box1 refers to a node named Crate before one exists; after the rename its Sizex is 2
            // + 1 = 3, so its max x is 1.5.
            box1.Set("Sizex", "ValF(\"../Crate/Sizex\") + 1");
            box.Set("Sizex", "2");
            NodeEditor.curEditorState.selectedNode = box;
            c.Inspect();
            Rename(c, "Box", "Crate");
            Assert.Equal("Crate", box.Title);
            Assert.Same(box, c.GetNode("Crate"));
            Assert.Null(c.GetNode("Box"));
            c.View(box1);
            Assert.Equal(1.5f, c.GetResult().GetPositions().Max(p => p.x));

            // A rename to a name already in use is refused, and both nodes keep their names.
            Rename(c, "Crate", "Box1");
            Assert.Equal("Crate", box.Title);
            Assert.Same(box1, c.GetNode("Box1"));
            Assert.Same(box, c.GetNode("Crate"));
        }

        static void Rename(Procedural3DCanvas c, string from, string to)
        {
            // The double-click draw is followed by a draw with the new text queued under the old
            // name's label, and then a draw with a Return key-up.
            Event.current = new Event { type = EventType.MouseDown, clickCount = 2, mousePosition = new Vector2(5, 5) };
            c.Inspect();
            Host.Queue(from, to);
            c.Inspect();
            Event.current = new Event { type = EventType.KeyUp, keyCode = KeyCode.Return };
            c.Inspect();
        }

        [Fact]
        public void InspectorShowsTheSelectedNodeAndAChangedFieldRecomputesIt()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            var nul = c.Add<NodeNull>();
            Graph.Connect(box, nul);
            c.View(nul);
            NodeEditor.curEditorState.selectedNode = box;
            // The field labelled x sets Sizex. The first draw leaves the input queued and the
            // second uses it, after which the expression is "3" and the viewed Null shows max x
            // 1.5.
            Host.Queue("x", "3");
            c.Inspect();
            Assert.Equal(1, Host.QueuedCount);
            c.Inspect();
            Assert.Equal(0, Host.QueuedCount);
            Assert.Equal("3", box.Param<FloatParameter>("Sizex").Expression);
            Assert.Equal(1.5f, c.GetResult().GetPositions().Max(p => p.x));
        }
    }
}
