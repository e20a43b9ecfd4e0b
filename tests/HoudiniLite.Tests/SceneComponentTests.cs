/*
 * Runs the scene components against a node canvas the way a loaded scene would. Serialized fields
 * are written by reflection, and a prefab is built with a mesh filter, a mesh collider and a
 * ProceduralObject. The prefab is then instantiated with play mode switched on and stepped frame
 * by frame. The tests check that remote parameter values reach the shown node without staying in
 * the shared canvas, and that play-mode updates wait for the next frame while edit-mode updates
 * apply at once. They also check that the time and data-point components feed their named nodes,
 * and that missing names leave the mesh unchanged.
 */
using System.Linq;
using System.Reflection;
using HoudiniLite;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace HoudiniLite.Tests
{
    public class SceneComponentTests
    {
        /// <summary>Sets a serialized field as a scene file would.</summary>
        internal static object Set(object target, string field, object value)
        {
            var t = target.GetType();
            while (t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
                t = t.BaseType;
            t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
            return target;
        }

        /// <summary>
        /// Reads a non-public field declared on the object's own runtime type only, without the
        /// base-type walk that Set does.
        /// </summary>
        internal static T Get<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        /// <summary>
        /// Three chained Sets fill in the node name, the parameter name and the value.
        /// </summary>
        internal static RemoteParameter Remote(string node, string parameter, string value) =>
            (RemoteParameter)Set(Set(Set(new RemoteParameter(), "m_NodeName", node), "m_ParameterName", parameter), "m_Value", value);

        /// <summary>A prefab with MeshFilter, MeshCollider and a ProceduralObject showing a node of the canvas.</summary>
        internal static GameObject Prefab(Procedural3DCanvas canvas, string visible, params RemoteParameter[] remotes)
        {
            var prefab = Host.Prefab("P");
            prefab.AddComponent<MeshFilter>();
            prefab.AddComponent<MeshCollider>();
            var po = prefab.AddComponent<ProceduralObject>();
            Set(po, "m_Canvas", canvas);
            Set(po, "m_VisibleNode", visible);
            Set(po, "m_RemoteParams", remotes);
            return prefab;
        }

        /// <summary>Loads the prefab into the scene in play mode, as a scene load does.</summary>
        internal static GameObject Load(GameObject prefab)
        {
            // Play mode is switched on before Instantiate, so the copy's components start as in a
            // running scene.
            Application.isPlaying = true;
            return Object.Instantiate(prefab);
        }

        internal static Mesh MeshOf(GameObject go) => go.GetComponent<MeshFilter>().sharedMesh;

        /// <summary>
        /// Takes the component-wise maximum over all vertices. For a box centered at the origin
        /// this is its half size: Sizex 2 gives x = 1.
        /// </summary>
        internal static Vector3 Max(Mesh mesh) =>
            mesh.vertices.Aggregate((a, b) => new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)));

        [Fact]
        public void ProceduralObjectComputesItsNodeWithItsRemoteParametersIntoItsMeshes()
        {
            var canvas = Graph.NewCanvas();
            var box = canvas.Add<NodePrimitiveBox>();
            var transform = canvas.Add<NodeTransform>();
            Graph.Connect(box, transform);
            canvas.SetViewNode(transform);
            // The visible node is Box, with Sizex set remotely to 2, while the canvas's own view
            // node is the Transform.
            var go = Load(Prefab(canvas, "Box", Remote("Box", "Sizex", "2")));
            var po = go.GetComponent<ProceduralObject>();
            Host.PlayFrame();
            Assert.Equal(new Vector3(1, 0.5f, 0.5f), Max(MeshOf(go)));
            Assert.Same(MeshOf(go), go.GetComponent<MeshCollider>().sharedMesh);
            // The canvas parameter reads its default 1 after the frame, so the remote value does
            // not remain in the shared canvas.
            Assert.Equal("1", box.Param<FloatParameter>("Sizex").Expression);
            Assert.Same(box, po.GetNode<NodePrimitiveBox>("Box"));
            // GetNode must match both the name and the requested node type.
            Assert.Null(po.GetNode<NodeTransform>("Box"));

            po.OverwriteRemoteParameter(Remote("Box", "Sizex", "4"));
            po.OverwriteRemoteParameter(Remote("Box", "Sizey", "3"));
            // In play mode the update waits for the next frame, so the mesh keeps its old size
            // until then.
            po.UpdateObject();
            Assert.Equal(new Vector3(1, 0.5f, 0.5f), Max(MeshOf(go)));
            Host.PlayFrame();
            Assert.Equal(new Vector3(2, 1.5f, 0.5f), Max(MeshOf(go)));
            // Overwriting Sizex replaced its entry and Sizey was added, which leaves 2 entries.
            Assert.Equal(2, Get<RemoteParameter[]>(po, "m_RemoteParams").Length);

            // Out of play mode, UpdateObject applies at once: Sizez 5 gives z = 2.5.
            Application.isPlaying = false;
            go.GetComponent<MeshCollider>().convex = true;
            po.OverwriteRemoteParameter(Remote("Box", "Sizez", "5"));
            po.UpdateObject();
            Assert.Equal(new Vector3(2, 1.5f, 2.5f), Max(MeshOf(go)));
            // With a convex collider, the collider is given no mesh.
            Assert.Null(go.GetComponent<MeshCollider>().sharedMesh);

            // With no visible node name, the object shows the canvas's view node, the Transform,
            // and shares that node's result mesh.
            Set(po, "m_VisibleNode", "");
            po.ValidateMesh();
            Assert.Same(((MeshData)transform.GetResult()).GetMesh(), MeshOf(go));
        }

        [Fact]
        public void RemoteParameterFindsItsParameterSetsAndResetsItAndDrawsAFieldPerType()
        {
            var canvas = Graph.NewCanvas();
            var box = canvas.Add<NodePrimitiveBox>();
            canvas.Add<NodeSwitch>();
            // InitializeParameter fails for an unknown node, an unknown parameter or a null
            // canvas.
            Assert.False(Remote("Nope", "Sizex", "2").InitializeParameter(canvas));
            Assert.False(Remote("Box", "Nope", "2").InitializeParameter(canvas));
            var p = Remote("Box", "Sizex", "2");
            Assert.False(p.InitializeParameter(null));
            Assert.True(p.InitializeParameter(canvas));
            // SetValue writes the remote value into the node, and ResetValue puts back the default
            // 1.
            p.SetValue();
            Assert.Equal("2", box.Param<FloatParameter>("Sizex").Expression);
            p.ResetValue();
            Assert.Equal("1", box.Param<FloatParameter>("Sizex").Expression);

            // There is one remote per parameter kind: float, int, bool and vector.
            var fields = new[] { p, Remote("Box", "Segmentsx", "1"), Remote("Switch", "Switch", "False"), Remote("Box", "Size", "1") };
            var types = new CompiledBaseParameter[] { box.Param<FloatParameter>("Sizex"), box.Param<IntParameter>("Segmentsx"),
                canvas.GetNode("Switch").Param<BoolParameter>("Switch"), box.Param<Vector3Parameter>("Size") };
            bool[] changed = new bool[4];
            // With nothing queued, no field reports a change.
            Host.RunGUI(() => { for (int i = 0; i < 4; i++) changed[i] = fields[i].DrawField(types[i]); });
            Assert.Equal(new bool[4], changed);
            Host.Queue("Sizex", 2.5f);
            Host.Queue("Segmentsx", 3);
            // A press with no value flips the bool, which turns False into True.
            Host.Queue("Switch");
            Host.Queue("Size", "P.x");
            Host.RunGUI(() => { for (int i = 0; i < 4; i++) changed[i] = fields[i].DrawField(types[i]); });
            Assert.All(changed, Assert.True);
            Assert.Equal(new[] { "2.5", "3", "True", "P.x" }, fields.Select(f => f.Value));
        }

        [Fact]
        public void SetAnimationTimeDrivesTheTimeVariableOfItsNodeAndTheMeshFollows()
        {
            var canvas = Graph.NewCanvas();
            var transform = canvas.Add<NodeTransform>();
            Graph.Connect(canvas.Add<NodePrimitiveBox>(), transform);
            var node = canvas.Add<NodeNull>();
            // Gives the Null node a Time parameter, read back below as a float, for
            // SetAnimationTime to drive.
            node.RegisterCompiledParameter(CustomVariableHelper.GetVariableOfType(1, node), "Time", "");
            // The transform's x offset reads the Null node's Time through a relative path.
            transform.Set("Translatex", "ValF(\"../Null/Time\")");
            var prefab = Prefab(canvas, "Transform");
            Set(prefab.AddComponent<SetAnimationTime>(), "m_NodeName", "Null");
            var go = Load(prefab);
            for (int i = 0; i < 4; i++)
                Host.PlayFrame();
            // Four frames at 1/60 each give Time = 4/60. The mesh is built one frame behind, so
            // its right edge sits at 0.5 + 3/60.
            Assert.Equal(4 / 60f, node.Param<FloatParameter>("Time").Evaluate(), 5);
            Assert.Equal(0.5f + 3 / 60f, Max(MeshOf(go)).x, 5);
        }

        [Fact]
        public void SetDataPointsPutsItsPointsIntoItsDataLineOnStart()
        {
            var canvas = Graph.NewCanvas();
            canvas.Add<NodeDataLine>();
            var prefab = Prefab(canvas, "Data Line");
            var points = new[] { Vector3.zero, Vector3.right, Vector3.forward };
            Set(Set(prefab.AddComponent<SetDataPoints>(), "m_NodeName", "Data Line"), "m_Points", points);
            var go = Load(prefab);
            Host.PlayFrame();
            // The three points become the mesh's vertices unchanged, joined as the line pairs 0-1
            // and 1-2. This line mesh is not given to the collider.
            Assert.Equal(points, MeshOf(go).vertices);
            Assert.Equal(new[] { 0, 1, 1, 2 }, MeshOf(go).GetIndices(0));
            Assert.Null(go.GetComponent<MeshCollider>().sharedMesh);
        }

        [Fact]
        public void NamedNodesThatDoNotExistBreakNothingAndChangeNoMesh()
        {
            var canvas = Graph.NewCanvas();
            canvas.SetViewNode(canvas.Add<NodePrimitiveBox>());
            // Every name here is missing: the visible node, one remote's node, the other remote's
            // parameter, and both component targets.
            var prefab = Prefab(canvas, "Nope", Remote("Nope", "Sizex", "3"), Remote("Box", "Nope", "3"));
            Set(prefab.AddComponent<SetAnimationTime>(), "m_NodeName", "Nope");
            Set(prefab.AddComponent<SetDataPoints>(), "m_NodeName", "Nope");
            var go = Load(prefab);
            Host.PlayFrame();
            var mesh = MeshOf(go);
            // The box view node is still shown, at its default size.
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), Max(mesh));
            Host.PlayFrame();
            // A second frame keeps the same mesh object, so nothing was rebuilt.
            Assert.Same(mesh, MeshOf(go));

            var empty = Load(Prefab(Graph.NewCanvas(), "Box"));
            Host.PlayFrame();
            // An empty canvas gives no mesh at all.
            Assert.Null(MeshOf(empty));
        }
    }
}
