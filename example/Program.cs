// The engine's part for one scene of the TestRange skate park: what Unity and the scene file would do.
// A canvas as the node editor saved it (Data Line -> Wire), a GameObject with ProceduralObject and
// BuildSkatePark, frames played with the user's presses, and the mesh counts after each press.
using System;
using System.Reflection;
using HoudiniLite;
using NodeEditorFramework;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Host.NewScene();
        Application.isPlaying = true;

        var canvas = NodeCanvas.CreateCanvas<Procedural3DCanvas>();
        var line = Node.Create<NodeDataLine>(canvas);
        var wire = Node.Create<NodeWire>(canvas);
        wire.inputPorts[0].ApplyConnection(line.outputPorts[0]);
        NodeEditorCallbacks.OnSetViewNode(wire);

        var prefab = Host.Prefab("Skate Park");
        prefab.AddComponent<MeshFilter>();
        prefab.AddComponent<MeshRenderer>();
        SetField(prefab.AddComponent<ProceduralObject>(), "m_Canvas", canvas);
        SetField(prefab.GetComponent<ProceduralObject>(), "m_VisibleNode", wire.Title);
        SetField(prefab.AddComponent<BuildSkatePark>(), "m_NodeName", line.Title);
        var park = UnityEngine.Object.Instantiate(prefab);
        var filter = park.GetComponent<MeshFilter>();

        Host.PlayFrame();
        Host.Queue("Radius", 3f);
        foreach (var press in new[] { "Straight", "Straight", "Inside Turn", "Outside Turn", "Straight" })
        {
            Host.Queue(press);
            Host.PlayFrame();
            Host.PlayFrame();
            var mesh = filter.sharedMesh;
            Console.WriteLine(press + ": " + mesh.vertexCount + " vertices, " + mesh.triangles.Length / 3 + " triangles");
        }
    }

    // As the scene file sets a serialized field
    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
