/*
 * Evaluates a node canvas at runtime and shows the result of the chosen node on this object's
 * MeshFilter and MeshCollider. It holds a weak reference to the canvas's working copy and binds
 * the remote parameters to it. Awake must run Initialize before Start fetches the mesh components,
 * calculates the network and builds the mesh. Each calculation applies the remote parameter values
 * only for the length of the traversal. In play mode, UpdateObject only sets a flag that the next
 * Update handles. Outside play mode it rebuilds at once through ValidateMesh.
 */
using UnityEngine;
using System;
using RapidGUI;
using NodeEditorFramework;

namespace HoudiniLite
{
    public class ProceduralObject : MonoBehaviour
    {
        //Should be serialized
        [SerializeField]
        string m_VisibleNode = "";
        [SerializeField]
        protected Procedural3DCanvas m_Canvas;
        [SerializeField]
        protected RemoteParameter[] m_RemoteParams;
        private BaseNode m_SelectedNode;
        private MeshFilter m_MeshFilter;
        private MeshCollider m_MeshCollider;

        /// <summary>
        /// Weak, so this component does not keep the working canvas alive. Every use goes through
        /// TryGetTarget and stops when the target is gone.
        /// </summary>
        private WeakReference<Procedural3DCanvas> m_WorkingCanvasRef = new WeakReference<Procedural3DCanvas>(null);
        private bool m_UpdateNetwork;

        public T GetNode<T>(string nodeName) where T : BaseNode
        {
            Procedural3DCanvas workingCanvas;
            if (!m_WorkingCanvasRef.TryGetTarget(out workingCanvas)) return null;

            // Returns null when the name matches no node, or when the node is not a T.
            var node = workingCanvas.GetNode(nodeName) as T;
            return node;
        }

        public void OverwriteRemoteParameter(RemoteParameter overwriteParam)
        {
            //Overwrite the value if the parameter is already added
            bool addNewParameter = true;
            // Every entry that matches both the node name and the parameter name receives the
            // value, so duplicate entries are all updated.
            for (int i = 0; i < m_RemoteParams.Length; i++)
            {
                if (overwriteParam.NodeName == m_RemoteParams[i].NodeName && overwriteParam.ParameterName == m_RemoteParams[i].ParameterName)
                {
                    m_RemoteParams[i].Value = overwriteParam.Value;
                    addNewParameter = false;
                }
            }

            //Add parameter if it doesn't exist
            Procedural3DCanvas workingCanvas;
            // A new entry is appended only while the working canvas is alive, because it must be
            // initialized against that canvas. Otherwise the call adds nothing.
            if (addNewParameter && m_WorkingCanvasRef.TryGetTarget(out workingCanvas))
            {
                Array.Resize(ref m_RemoteParams, m_RemoteParams.Length + 1);
                overwriteParam.InitializeParameter(workingCanvas);
                m_RemoteParams[m_RemoteParams.Length - 1] = overwriteParam;
            }
        }

        public void UpdateObject()
        {
            // In play mode several calls in one frame lead to a single recalculation in Update.
            if (!Application.isPlaying)
            {
                ValidateMesh();
                return;
            }
            m_UpdateNetwork = true;
        }
        private void Reset()
        {
            // Makes sure the components needed to display the mesh exist when the component is
            // added or reset.
            if (!GetComponent<MeshFilter>())
            {
                gameObject.AddComponent<MeshFilter>();
            }

            if (!GetComponent<MeshRenderer>())
            {
                gameObject.AddComponent<MeshRenderer>();
            }
        }

        public void ValidateMesh()
        {
            m_MeshFilter = GetComponent<MeshFilter>();
            m_MeshCollider = GetComponent<MeshCollider>();
            // Passing false keeps the cached working canvas when it still matches and only
            // validates it.
            Initialize(false);
            CalculateNetwork();
            UpdateMesh();
        }

        void Awake()
        {
            Initialize();
        }

        void Start()
        {
            m_MeshFilter = GetComponent<MeshFilter>();
            m_MeshCollider = GetComponent<MeshCollider>();
            CalculateNetwork();
            UpdateMesh();
        }

        void Initialize(bool alwaysUpdateCanvas = true)
        {
            if (!m_Canvas) return;
            Procedural3DCanvas workingCanvas;
            // The working canvas is fetched again when the reference is empty, when it differs
            // from m_Canvas.WorkingCanvas, or when a refresh is forced.
            if((!m_WorkingCanvasRef.TryGetTarget(out workingCanvas) || workingCanvas != m_Canvas.WorkingCanvas) || alwaysUpdateCanvas)
            {
                workingCanvas = m_Canvas.WorkingCanvas;
                m_WorkingCanvasRef.SetTarget(workingCanvas);
            }
            else
            {
                workingCanvas.Validate();
            }

            for (int i = 0; i < m_RemoteParams.Length; i++)
            {
                // Remote parameters are bound to the current working canvas each time, because
                // that canvas may have been replaced above.
                m_RemoteParams[i].InitializeParameter(workingCanvas);
            }

            // If there is no view node, the ?. operator yields a null title for the fallback
            // lookup.
            m_SelectedNode = workingCanvas.GetNode(m_VisibleNode) ?? workingCanvas.GetNode(m_Canvas.ViewNode?.Title);
        }

        void CalculateNetwork()
        {
            Procedural3DCanvas workingCanvas;
            if (!m_WorkingCanvasRef.TryGetTarget(out workingCanvas)) return;
            for (int i = 0; i < m_RemoteParams.Length; i++)
            {
                // The values are applied only for this traversal. The finally block resets them in
                // reverse order of application even if the traversal throws.
                m_RemoteParams[i].SetValue();
            }
            try
            {
                workingCanvas.TraverseToNode(m_SelectedNode);
            }
            finally
            {
                for (int i = m_RemoteParams.Length - 1; i >= 0; i--)
                {
                    m_RemoteParams[i].ResetValue();
                }
            }
        }
        void UpdateMesh()
        {
            // With no canvas or no node, both meshes are cleared. A null result, by contrast,
            // leaves the current mesh in place.
            if (!m_Canvas || !m_SelectedNode)
            {
                if (m_MeshFilter)
                    m_MeshFilter.sharedMesh = null;
                if (m_MeshCollider)
                    m_MeshCollider.sharedMesh = null;
                return;
            }

            GeometryData geo = m_SelectedNode.GetResult();

            if (geo == null)
            {
                return;
            }

            bool isGeometry;

            Mesh mesh = null;
            isGeometry = geo.GetGeometryMesh(out mesh);
            if (m_MeshFilter)
                m_MeshFilter.sharedMesh = mesh;
            if (m_MeshCollider)
            {
                // The collider gets the mesh only when the result is geometry and the collider is
                // not convex. Otherwise its mesh is cleared.
                if (isGeometry && !m_MeshCollider.convex)
                    m_MeshCollider.sharedMesh = mesh;
                else
                    m_MeshCollider.sharedMesh = null;
            }
        }

        void Update()
        {
            if (m_UpdateNetwork)
            {
                CalculateNetwork();
                UpdateMesh();
                // The flag is cleared only after the rebuild, so any request made before this
                // point is covered by it.
                m_UpdateNetwork = false;
            }
        }

    }
}
