/*
 * Tests the parameter expression system. Expressions read vertex values (P, Idx), use Mathf-style
 * functions, read other nodes' or the same node's parameters through paths with ValF, ValI and
 * ValB, and read attributes with AttF. The tests also check that one change notification
 * recomputes downstream nodes and expression readers, and that text which fails to compile leaves
 * the previous expression in place.
 */
using System.Linq;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;
using Xunit;

namespace HoudiniLite.Tests
{
    public class ExpressionTests
    {
        /// <summary>
        /// Positions of the node's current result, read without recomputing.
        /// </summary>
        static Vector3[] Pos(BaseNode n) => n.GetResult().GetPositions();

        [Fact]
        public void ChangingAParameterRecomputesDownstreamAndValFReaders()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            var t = c.Add<NodeTransform>();
            var nul = c.Add<NodeNull>();
            var box1 = c.Add<NodePrimitiveBox>();
            Graph.Connect(box, t);
            Graph.Connect(t, nul);
            t.Set("Translatey", "1");
            // Box1's Sizex reads Box's Sizex through a path relative to the node and doubles it;
            // with a default of 1 this gives 2, so Box1 reaches x = 1.
            box1.Set("Sizex", "ValF(\"../Box/Sizex\") * 2");
            c.View(nul);
            Assert.Equal(1f, Pos(box1).Max(p => p.x));

            box.Param<FloatParameter>("Sizex").SetValue(3f);
            // After Box's Sizex becomes 3, a single change notification recomputes the Transform
            // chain (half-size 1.5; y 0.5 + 1 = 1.5) and also Box1, whose expression now gives 6,
            // so its max x is 3.
            c.OnNodeChange(box);
            Assert.Equal(1.5f, Pos(nul).Max(p => p.x));
            Assert.Equal(1.5f, Pos(nul).Max(p => p.y));
            Assert.Equal(3f, Pos(box1).Max(p => p.x));
        }

        [Fact]
        public void ExpressionsRunPerVertexWithMathfAndABadOneKeepsTheOld()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            var t = c.Add<NodeTransform>();
            var rp = c.Add<NodeRemovePoint>();
            Graph.Connect(box, t);
            Graph.Connect(t, rp);
            t.Set("Translatey", "P.x * 2");
            // The terms give 1 (Abs(Sin(±π/2))), 0.5 (Log(8,2) = 3 is halfway from 2 to 4, and
            // SmoothStep keeps 0.5) and 0 (Sqrt(4) - 2). Each vertex therefore moves 1.5 in z,
            // while its y moves by twice its x.
            t.Set("Translatez", "Abs(Sin(P.x * PI)) + SmoothStep(0, 1, InverseLerp(2, 4, Log(8, 2))) + Max(0, Sqrt(4) - 2)");
            // Removing the even indices keeps four of the eight points, and only one face uses
            // none of the removed ones.
            rp.Set("Predicate", "Idx % 2 = 0");
            var mesh = Assert.IsType<MeshData>(c.View(rp));
            Assert.Equal(new[] { new Vector3(-0.5f, -0.5f, 2), new Vector3(0.5f, 1.5f, 2), new Vector3(-0.5f, -1.5f, 2), new Vector3(0.5f, 0.5f, 2) }, mesh.GetPositions());
            Assert.Single(mesh.GetPolygons());

            var ty = t.Param<FloatParameter>("Translatey");
            // Neither a syntax error nor an unknown function compiles; both return false, and the
            // stored "P.x * 2" stays and still computes after the change notification.
            Assert.False(ty.CompileExpression("P.x *"));
            Assert.False(ty.CompileExpression("Nope(1)"));
            Assert.Equal("P.x * 2", ty.Expression);
            c.OnNodeChange(t);
            Assert.Equal(1.5f, Pos(rp).Max(p => p.y));

            // A saved expression that no longer compiles when loaded: the default is used, the text is kept
            var box1 = c.Add<NodePrimitiveBox>();
            var sx = box1.Param<FloatParameter>("Sizex");
            // Overwriting the serialized expression field as loading would do skips the compile
            // check that SetValue goes through.
            JsonUtility.FromJsonOverwrite("{\"m_Expression\":\"P.x *\"}", sx);
            c.View(box1);
            Assert.Equal(0f, Pos(box1).Max(p => p.x));
            Assert.Equal("P.x *", sx.Expression);
        }

        [Fact]
        public void GroupCompareReadsAnAttributeMadeByAttributeCreate()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            var ac = c.Add<NodeAttributeCreate>();
            var gc = c.Add<NodeGroupCompare>();
            Graph.Connect(box, ac);
            Graph.Connect(ac, gc);
            // The group node reads attribute h before it exists; the attribute node then gets its
            // name and value through two inspector draws while it is selected, and that edit
            // recomputes the chain.
            gc.Set("Compare", "AttF(\"h\") > 0");
            c.View(gc);
            Host.Queue("Attribute Name", "h");
            Host.Queue("Value", "P.y * 4");
            NodeEditor.curEditorState.selectedNode = ac;
            for (int i = 0; i < 2; i++)
                Host.RunGUI(() => c.DrawNodeInspector(new Rect(0, 0, 300, 600)));
            var inGroup = gc.GetResult().GetVertices().Where(v => v.GetGroup("Group 1".GetHashCode())).ToArray();
            // h = 4·y is positive only on the four top vertices at y = 0.5.
            Assert.Equal(4, inGroup.Length);
            Assert.All(inGroup, v => Assert.Equal(0.5f, v.Position.y));
            Assert.All(ac.GetResult().GetVertices(), v => Assert.Equal(v.Position.y * 4, v.GetFloat("h".GetHashCode())));
        }

        [Fact]
        public void ValFValIValBReadOtherNodesAndOwnParameters()
        {
            var c = Graph.NewCanvas();
            var box = c.Add<NodePrimitiveBox>();
            var box1 = c.Add<NodePrimitiveBox>();
            var rp = c.Add<NodeRemovePoint>();
            var rp1 = c.Add<NodeRemovePoint>();
            Graph.Connect(box1, rp);
            // A path without "../" names a parameter of the same node, so Box's Sizey becomes 1 ×
            // 2 = 2 and its top is at y = 1.
            box.Set("Sizey", "ValF(\"Sizex\") * 2");
            // Box1's Sizex adds Box's Sizey (2) and Box's integer Segmentsx; the remaining x of
            // -1.5 shows a total size of 3.
            box1.Set("Sizex", "ValF(\"../Box/Sizey\") + ValI(\"../Box/Segmentsx\")");
            // A path to a node that does not exist reads as 0, so Sizez is 1 and the max z is 0.5.
            box1.Set("Sizez", "ValF(\"../Nobody/Sizex\") + 1");
            rp1.Set("Predicate", "true");
            // ValB reads another node's boolean Predicate; since it is true, points with positive
            // x are removed, leaving only the x = -1.5 side.
            rp.Set("Predicate", "ValB(\"../Remove Point1/Predicate\") and P.x > 0");
            c.View(rp);
            Assert.Equal(1f, Pos(box).Max(p => p.y));
            Assert.Equal(new[] { -1.5f, -1.5f, -1.5f, -1.5f }, Pos(rp).Select(p => p.x));
            Assert.Equal(0.5f, Pos(rp).Max(p => p.z));
        }
    }
}
