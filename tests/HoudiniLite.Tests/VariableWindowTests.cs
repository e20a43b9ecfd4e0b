/*
 * Exercises the variable window opened from a selected node's inspector. A float variable is added
 * there, another node's expression reads it by relative path through ValF, adding the same name
 * again is refused, and the variable is removed before the window closes.
 */
using System.Linq;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;
using Xunit;

namespace HoudiniLite.Tests
{
    public class VariableWindowTests
    {
        [Fact]
        public void VarWindowAddsAFloatVariableOthersReadRefusesADuplicateAndRemovesIt()
        {
            var c = Graph.NewCanvas();
            var nul = c.Add<NodeNull>();
            var box = c.Add<NodePrimitiveBox>();
            box.Set("Sizex", "ValF(\"../Null/Time\") + 1");
            c.View(box);
            NodeEditor.curEditorState.selectedNode = nul;
            c.Inspect();
            Host.Queue("Var");
            c.Inspect();
            var window = Object.FindObjectsOfType<VariableWindow>().Single();

            Host.Queue("Name", "Time");
            Host.Queue("Add");
            Host.PlayFrame();
            var time = nul.Param<FloatParameter>("Time");
            Assert.NotNull(time);
            Host.Queue("Time", "2");
            c.Inspect();
            // Time 2 makes Sizex 3, so the box's largest x is 1.5.
            Assert.Equal(1.5f, box.GetResult().GetPositions().Max(p => p.x));

            Host.Queue("Name", "Time");
            Host.Queue("Add");
            Host.PlayFrame();
            Assert.Same(time, nul.Param<FloatParameter>("Time"));
            Assert.Equal(2f, (float)time);

            Host.Queue("Remove");
            Host.PlayFrame();
            Assert.Null(nul.Param<FloatParameter>("Time"));
            // The node change is pushed explicitly before the box's result is checked again.
            c.OnNodeChange(nul);
            // With Time gone, ValF yields 0, so Sizex is 1 and the largest x is 0.5.
            Assert.Equal(0.5f, box.GetResult().GetPositions().Max(p => p.x));

            Host.Queue("Close");
            Host.PlayFrame();
            Assert.False(window);
            // Every queued input must have been consumed.
            Assert.Equal(0, Host.QueuedCount);
        }
    }
}
