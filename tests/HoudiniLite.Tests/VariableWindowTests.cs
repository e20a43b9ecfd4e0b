using System.Linq;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;
using Xunit;

namespace HoudiniLite.Tests
{
    public class VariableWindowTests
    {
        static void Inspect(Procedural3DCanvas c) => Host.RunGUI(() => c.DrawNodeInspector(new Rect(0, 0, 300, 600)));

        [Fact]
        public void VarWindowAddsAFloatVariableOthersReadRefusesADuplicateAndRemovesIt()
        {
            var c = Graph.NewCanvas();
            var nul = c.Add<NodeNull>();
            var box = c.Add<NodePrimitiveBox>();
            box.Set("Sizex", "ValF(\"../Null/Time\") + 1");
            c.View(box);
            NodeEditor.curEditorState.selectedNode = nul;
            Inspect(c);
            Host.Queue("Var");
            Inspect(c);
            var window = Object.FindObjectsOfType<VariableWindow>().Single();

            Host.Queue("Name", "Time");
            Host.Queue("Add");
            Host.PlayFrame();
            var time = nul.Param<FloatParameter>("Time");
            Assert.NotNull(time);
            Host.Queue("Time", "2");
            Inspect(c);
            Assert.Equal(1.5f, box.GetResult().GetPositions().Max(p => p.x));

            Host.Queue("Name", "Time");
            Host.Queue("Add");
            Host.PlayFrame();
            Assert.Same(time, nul.Param<FloatParameter>("Time"));
            Assert.Equal(2f, (float)time);

            Host.Queue("Remove");
            Host.PlayFrame();
            Assert.Null(nul.Param<FloatParameter>("Time"));
            c.OnNodeChange(nul);
            Assert.Equal(0.5f, box.GetResult().GetPositions().Max(p => p.x));

            Host.Queue("Close");
            Host.PlayFrame();
            Assert.False(window);
            Assert.Equal(0, Host.QueuedCount);
        }
    }
}
