/*
 * Converts a Unity Mesh asset into MeshData. Only vertex positions and the triangle index buffer
 * are read. Every three indices become one triangle polygon, and points can optionally be fused.
 * The conversion runs again on every Calculate, and with no mesh assigned the result and the
 * output are both cleared.
 */
using RapidGUI;
using NodeEditorFramework;
using System;
using UnityEngine;

namespace HoudiniLite
{
    [Node(false, "Import/Mesh Import", new Type[] { typeof(Procedural3DCanvas) })]
    [System.ComponentModel.Description("Import a mesh to the network that is already imported to unity.")]
    public class NodeMesh : BaseNode
    {
        [SerializeField]
        [ValueConnectionKnob("Out", Direction.Out, typeof(MeshData))]
        protected ValueConnectionKnob m_DataOut;

        [SerializeField]
        private Mesh m_ImportMesh;

        [SerializeField]
        private bool m_Optimize;

        // Only used when m_Optimize is on.
        [SerializeField]
        private bool m_FastFuse;

        public override string GetID { get { return "Mesh Import"; } }

        public override bool Calculate()
        {
            if (m_ImportMesh == null)
            {
                SetResult(null);
                m_DataOut.SetValue(null);
                return true;
            }

            MeshData geom = GetMesh();

            if (m_DataOut)
            {
                m_DataOut.SetValue(geom);
            }

            SetResult(geom);
            return true;
        }

        private MeshData GetMesh()
        {
            // Only positions are copied, so normals, UVs and other vertex channels are not carried
            // over.
            Vertex[] verts = Array.ConvertAll(m_ImportMesh.vertices, new Converter<Vector3, Vertex>(vert => new Vertex(vert)));
            int[] indices = m_ImportMesh.triangles;
            // Integer division: 36 indices give 12 triangles, and any leftover indices are
            // ignored.
            Polygon[] prims = new Polygon[indices.Length / 3];
            for (int i = 0; i < prims.Length; i++)
            {
                // Polygon i gets offset i*3 and count 3, so polygon 4 uses indices 12 to 14 of the
                // shared index array.
                prims[i] = new Polygon(PolygonType.Triangle, i * 3, 3);
            }

            MeshData data = new MeshData(verts, prims, indices);

            if (m_Optimize)
            {
                // Fusing runs only when the toggle is set. The second argument comes from the fast
                // fuse toggle.
                data.FusePoints(0.0001f, m_FastFuse);
            }

            return data;
        }

        protected override void DrawNodeInspector()
        {
            m_ImportMesh = EditorHelper.AssetField<Mesh>(m_ImportMesh, "Mesh", false);

            m_Optimize = UnityEngine.GUILayout.Toggle(m_Optimize, "Fuse nearby points");
            m_FastFuse = UnityEngine.GUILayout.Toggle(m_FastFuse, new GUIContent("Fast fuse", "Uses an alternate method for fusing points that is faster but less reliable."));
        }
    }
}
