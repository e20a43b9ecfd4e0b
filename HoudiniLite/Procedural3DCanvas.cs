/*
 * Canvas type for procedural 3D graphs. It creates a CanvasP3DTraversal to calculate its nodes and
 * keeps a registry that gives each BaseNode a unique instance name. It also tracks a view node,
 * whose result is the canvas result, and an active node shown in the inspector. It listens to the
 * static editor callbacks to drop references to deleted nodes, set the view node and push the
 * copy-result flag to new nodes. DrawNodeInspector draws the active node's name and parameters,
 * runs OnChange on the traversal whenever the inspector GUI changes, and lets the panel be resized
 * by dragging its left border.
 */
using System.Collections.Generic;
using NodeEditorFramework;
using RapidGUI;
using UnityEngine;

namespace HoudiniLite
{
    [NodeCanvasType("Procedural 3D")]
    public class Procedural3DCanvas : NodeCanvas
    {
        /// <summary>
        /// Node whose result GetResult returns; cleared when that node is deleted or removed.
        /// </summary>
        [SerializeField] private BaseNode m_ViewNode;
        /// <summary>
        /// Node whose inspector is drawn; it follows the editor selection whenever a BaseNode is
        /// selected.
        /// </summary>
        [SerializeField] private BaseNode m_ActiveNode;
        /// <summary>
        /// Copy-result setting handed to every BaseNode, both existing nodes and those added later.
        /// </summary>
        [SerializeField] private bool m_CopyResult;

        private CanvasP3DTraversal m_ProceduralTraversal;
        private Procedural3DCanvas m_WorkingCanvas;

        /// <summary>
        /// A plain Dictionary that Unity does not serialize; ValidateSelf and each node's
        /// registration refill it. Keys are unique, so a node asking for a taken name gets a
        /// suffixed one.
        /// </summary>
        private Dictionary<string, BaseNode> m_RegisteredNodes = new Dictionary<string, BaseNode>();

        private bool m_Dragging;
        private Vector2 m_ScrollPos = Vector2.zero;

        public override string canvasName { get { return "P3D Canvas"; } }

        public BaseNode ViewNode { get { return m_ViewNode; } }

        public CanvasP3DTraversal P3DTraversal
        {
            get
            {
                if (m_ProceduralTraversal == null)
                {
                    // The cast yields null when Traversal is not a CanvasP3DTraversal; caching
                    // avoids repeating the cast.
                    m_ProceduralTraversal = Traversal as CanvasP3DTraversal;
                }
                return m_ProceduralTraversal;
            }
        }

        public Procedural3DCanvas WorkingCanvas
        {
            get
            {
                // Uses Unity's null check. On first access, or after ClearWorkingCanvas, the
                // canvas validates itself and clears every node's result; the working canvas is
                // this canvas.
                if (!m_WorkingCanvas)
                {
                    m_WorkingCanvas = this;
                    m_WorkingCanvas.Validate(true);
                    m_WorkingCanvas.ClearAllCalculations();
                }
                return m_WorkingCanvas;
            }
        }

        private void OnValidate()
        {
            // Outside play mode, the flag is pushed to every node after it is edited in the
            // inspector.
            if (!Application.isPlaying)
            {
                CopyNodeResults(m_CopyResult);
            }
        }

        public void ClearWorkingCanvas()
        {
            m_WorkingCanvas = null;
        }

        public bool IsViewNode(Node node)
        {
            return node == m_ViewNode;
        }

        public void SetViewNode(BaseNode node)
        {
            m_ViewNode = node;
        }

        protected override void OnCreate()
        {
            // Each new canvas gets its own traversal; ValidateSelf recreates it if missing.
            Traversal = new CanvasP3DTraversal(this);
            livesInScene = true;
        }

        private void OnSaveCanvas(string savePath)
        {
        }

        public void OnEnable()
        {
            // The callbacks are static events shared by all canvases. Removing before adding keeps
            // one subscription per canvas across repeated enables.
            NodeEditorCallbacks.OnSetViewNode -= OnSetViewNode;
            NodeEditorCallbacks.OnSetViewNode += OnSetViewNode;

            NodeEditorCallbacks.OnAddConnection -= OnAddConnection;
            NodeEditorCallbacks.OnAddConnection += OnAddConnection;

            NodeEditorCallbacks.OnRemoveConnection -= OnRemoveConnection;
            NodeEditorCallbacks.OnRemoveConnection += OnRemoveConnection;

            NodeEditorCallbacks.OnDeleteNode -= OnDeleteNode;
            NodeEditorCallbacks.OnDeleteNode += OnDeleteNode;

            // Removing a node is handled like deleting it, so neither leaves a stale view or
            // active reference.
            NodeEditorCallbacks.OnRemoveNode -= OnDeleteNode;
            NodeEditorCallbacks.OnRemoveNode += OnDeleteNode;

            NodeEditorCallbacks.OnAddNode -= OnAddNode;
            NodeEditorCallbacks.OnAddNode += OnAddNode;

            NodeCanvasSaveHelper.OnSaveCanvas -= OnSaveCanvas;
            NodeCanvasSaveHelper.OnSaveCanvas += OnSaveCanvas;
        }

        private void OnAddNode(Node node)
        {
            // Every canvas hears every added node, so nodes of other canvases are ignored.
            if (node.canvas != this)
                return;

            var baseNode = node as BaseNode;
            if (baseNode)
            {
                baseNode.CopyResult(m_CopyResult);
            }
        }

        public void CopyNodeResults(bool copyResult)
        {
            // Stored so OnAddNode can apply it to nodes added later.
            m_CopyResult = copyResult;
            for (int i = 0; i < nodes.Count; ++i)
            {
                var baseNode = nodes[i] as BaseNode;
                if (baseNode)
                {
                    baseNode.CopyResult(m_CopyResult);
                }
            }
        }

        private void OnDeleteNode(Node node)
        {
            if (node == m_ViewNode)
            {
                m_ViewNode = null;
            }
            if (node == m_ActiveNode)
            {
                m_ActiveNode = null;
            }
            if (node == NodeEditor.curEditorState.lastSelectedNode)
            {
                NodeEditor.curEditorState.lastSelectedNode = null;
            }
            UpdateRender();
        }

        public void StartupCanvas()
        {
            // Calculates only when a node is viewed. Validate runs first so the traversal and the
            // name registry exist.
            if (m_ViewNode)
            {
                Validate(true);
                TraverseAll();
            }
        }

        public void ClearCalculation(Node node)
        {
            P3DTraversal.ClearCalculation(node);
        }

        public void ClearAllCalculations()
        {
            // Clears each node alone, without walking dependants as ClearCalculation does for a
            // BaseNode.
            foreach (var node in nodes)
                node.ClearCalculation();
        }

        public void TraverseToNode(Node node)
        {
            P3DTraversal.CalculateToNode(node);
        }

        private void OnAddConnection(ConnectionPort port1, ConnectionPort port2)
        {
            UpdateRender();
        }

        private void OnRemoveConnection(ConnectionPort port1, ConnectionPort port2)
        {
            UpdateRender();
        }

        public GeometryData GetResult()
        {
            if (!m_ViewNode)
                return null;

            return m_ViewNode.GetResult();
        }

        public BaseNode GetNode(string name)
        {
            // A null key would make the dictionary throw, so null is answered here.
            if (name == null)
                return null;
            BaseNode node;
            if (m_RegisteredNodes.TryGetValue(name, out node))
            {
                return node;
            }

            return null;
        }

        public bool IsNameValid(string name)
        {
            return !m_RegisteredNodes.ContainsKey(name);
        }

        public string RegisterNode(string name, BaseNode node)
        {
            // Suffixes are appended to the requested name, not stacked: with "Box" and "Box1"
            // taken, a request for "Box" tries "Box1" and then gets "Box2".
            string uniqueName = new string(name.ToCharArray());
            int i = 1;
            while (!IsNameValid(uniqueName))
            {
                uniqueName = name + i++.ToString();
            }
            m_RegisteredNodes.Add(uniqueName, node);

            if (Application.isPlaying)
                Debug.Log("Registered nodes: " + m_RegisteredNodes.Count);
            return uniqueName;
        }

        public void RemoveNode(string name)
        {
            // Unknown names are ignored.
            m_RegisteredNodes.Remove(name);
            if (Application.isPlaying)
                Debug.Log("Registered nodes: " + m_RegisteredNodes.Count);
        }

        private void OnSetViewNode(Node node)
        {
            // Only nodes on this canvas can become the view node. A node that is not a BaseNode
            // leaves the view node unchanged.
            if (!nodes.Contains(node))
                return;

            var b = node as BaseNode;
            if (b)
            {
                m_ViewNode = b;
            }

            UpdateRender();
        }

        private void UpdateRender()
        {
        }

        protected override void ValidateSelf()
        {
            // Ensures a traversal exists, then registers each BaseNode whose title is not yet a
            // key, so names return after the registry is lost.
            if (Traversal == null)
            {
                Traversal = new CanvasP3DTraversal(this);
            }
            foreach (var n in nodes)
            {
                var b = n as BaseNode;
                // A title that is already mapped, even to a different node, is left as it is.
                if (b && !GetNode(b.Title))
                    RegisterNode(b.Title, b);
            }
        }

        public Rect DrawNodeInspector(Rect inspectorRect)
        {
            if (NodeEditor.curEditorState == null)
            {
                return inspectorRect;
            }

            // A new BaseNode selection becomes the active node and ends this GUI pass, so the next
            // pass draws its inspector from the start.
            if (NodeEditor.curEditorState.selectedNode != m_ActiveNode &&
                NodeEditor.curEditorState.selectedNode is BaseNode)
            {
                m_ActiveNode = NodeEditor.curEditorState.selectedNode as BaseNode;
                GUIUtility.ExitGUI();
                throw new ExitGUIException();
            }

            if (m_ActiveNode)
            {
                var groupRect = inspectorRect;
                groupRect.x = groupRect.y = 0;
                // The group sits at the panel's position, so the area inside it starts at the
                // group's origin.
                GUI.BeginGroup(inspectorRect);
                GUILayout.BeginArea(groupRect, GUI.skin.box);
                GUILayout.BeginHorizontal(GUI.skin.box);
                m_ActiveNode.DrawNameLabel();
                GUILayout.EndHorizontal();
                using (var scope = new GUILayout.ScrollViewScope(m_ScrollPos))
                {
                    // Reset so only edits made in this inspector count. Any change clears the node
                    // and its dependants and recalculates them through the traversal.
                    GUI.changed = false;
                    m_ActiveNode.RootDrawNodeInspector();
                    if (GUI.changed)
                    {
                        Traversal.OnChange(m_ActiveNode);
                        UpdateRender();
                    }
                    m_ScrollPos = scope.scrollPosition;
                }
                GUILayout.EndArea();
                GUI.EndGroup();

                // A 4-pixel strip along the panel's left edge acts as the resize handle.
                var borderRect = inspectorRect;
                borderRect.width = 4;

                if (m_Dragging)
                {
                    // Width changes by half the mouse movement, in the opposite direction:
                    // dragging 10 pixels left gives a delta.x of -10 and widens the panel by 5.
                    inspectorRect.width -= Event.current.delta.x / 2;
                }

                bool mouseOn = borderRect.Contains(Event.current.mousePosition);
                using (new RGUI.ColorScope(mouseOn ? Color.yellow : Color.white))
                {
                    GUI.BeginGroup(borderRect, GUI.skin.box);
                    GUI.EndGroup();
                }
                // A left-button press on the strip starts dragging; any mouse-up stops it.
                if (mouseOn && Event.current.button == 0 &&
                    Event.current.type == EventType.MouseDown)
                {
                    m_Dragging = true;
                }
                if (Event.current.type == EventType.MouseUp)
                {
                    m_Dragging = false;
                }
            }
            // Callers must keep the returned rectangle, as it carries the new width.
            return inspectorRect;
        }
    }
}
