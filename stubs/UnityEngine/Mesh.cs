// Stand-in for the Unity engine (a host, not rebuilt): meshes and what uses them. Mesh holds its data
// and computes RecalculateNormals; Graphics.DrawMesh draws nothing but prints one line; Physics.Raycast
// tests rays against the triangles of the scene's mesh colliders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32,
    }
}

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Lines = 3,
        Points = 5,
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private int[] m_Indices = new int[0];
        private MeshTopology m_Topology = MeshTopology.Triangles;

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return m_Topology == MeshTopology.Triangles ? (int[])m_Indices.Clone() : new int[0]; }
            set { SetIndices(value, MeshTopology.Triangles, 0); }
        }

        /// <summary>
        /// Both SetIndices overloads, GetIndices and GetTopology ignore the submesh argument and
        /// keep a single index list and topology, while Unity keeps a separate one per submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            m_Indices = (int[])indices.Clone();
            m_Topology = topology;
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) => SetIndices(indices.ToArray(), topology, submesh);

        public int[] GetIndices(int submesh) => (int[])m_Indices.Clone();

        public MeshTopology GetTopology(int submesh) => m_Topology;

        /// <summary>Each vertex's normal: the normalized sum of the normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            var tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                sums[tris[i]] += n;
                sums[tris[i + 1]] += n;
                sums[tris[i + 2]] += n;
            }
            m_Normals = sums.Select(n => n.normalized).ToArray();
        }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class MeshRenderer : Component { }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
            Console.WriteLine("DrawMesh " + mesh.name + ": " + mesh.vertexCount + " vertices");
        }
    }

    public static class Resources
    {
        /// <summary>There is no asset database here: nothing is found.</summary>
        public static Object Load(string path) => null;
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPostRender;

        public float fieldOfView = 60f;

        /// <summary>
        /// The first enabled Camera found is returned, while Unity's Camera.main picks an enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        /// <summary>A ray from the camera through a screen pixel (origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * tan * aspect, (2f * pos.y / Screen.height - 1f) * tan, 1f);
            // The ray starts at the camera's position and ignores pos.z, while Unity's
            // ScreenPointToRay starts the ray on the near clip plane.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        /// <summary>The nearest hit of the ray on the triangles of every enabled mesh collider in the scene.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            bool hit = false;
            // Only MeshColliders are tested, convex is ignored, and a triangle is hit from either
            // side, while Unity also tests other collider types and skips the back faces of mesh
            // colliders by default.
            foreach (var collider in Object.FindObjectsOfType<MeshCollider>())
            {
                if (!collider.enabled || !collider.sharedMesh) continue;
                var matrix = collider.transform.localToWorldMatrix;
                var verts = collider.sharedMesh.vertices.Select(matrix.MultiplyPoint).ToArray();
                var tris = collider.sharedMesh.triangles;
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    if (IntersectTriangle(ray, verts[tris[i]], verts[tris[i + 1]], verts[tris[i + 2]], out float t) &&
                        t <= maxDistance && (!hit || t < hitInfo.distance))
                    {
                        hit = true;
                        hitInfo = new RaycastHit { collider = collider, distance = t, point = ray.GetPoint(t) };
                    }
                }
            }
            return hit;
        }

        private static bool IntersectTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-8f) return false;
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0 || u > 1) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(ray.direction, q) * inv;
            if (v < 0 || u + v > 1) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0;
        }
    }
}
