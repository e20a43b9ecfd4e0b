/*
 * Recalculates a canvas's node graph by sweeping a shared work list until a full pass makes no
 * progress. TraverseAll seeds the list with the input nodes. OnChange seeds it with the edited
 * node plus every node registered as depending on it. Both then run StartCalculation, which calls
 * ContinueCalculation on each listed node: a node that calculates leaves the list and pushes into
 * its downstream nodes, while a node whose ancestors are not ready stays listed for the next pass.
 * CalculateToNode instead pulls recursively through a node's inputs and does not use the work
 * list.
 */
using System.Collections.Generic;
using NodeEditorFramework;
using UnityEngine;

namespace HoudiniLite
{
    public class CanvasP3DTraversal : NodeCanvasTraversal
    {
        /// <summary>
        /// Nodes still waiting to be calculated. It is replaced on each TraverseAll or OnChange and
        /// shrinks as nodes finish, so whatever remains after StartCalculation is reported as
        /// blocking.
        /// </summary>
        public List<Node> workList;
        public CanvasP3DTraversal(NodeCanvas canvas) : base(canvas)
        {

        }

        public override void TraverseAll()
        {
            workList = new List<Node>();
            for (var i = 0; i < nodeCanvas.nodes.Count; ++i)
            {
                Node node = nodeCanvas.nodes[i];
                // Only input nodes are cleared here; other nodes are reached later through their
                // output connections.
                if (node.isInput())
                {
                    node.ClearCalculation();
                    workList.Add(node);
                }
            }
            StartCalculation();
        }

        /// <summary>
        /// Ignores null nodes and nodes not on this canvas. A BaseNode also clears, recursively,
        /// everything registered as depending on it, which empties those registrations.
        /// </summary>
        public void ClearCalculation(Node node)
        {
            if (!node || !nodeCanvas.nodes.Contains(node))
                return;

            var baseNode = node as BaseNode;
            if (baseNode)
                baseNode.ClearCalculationsDependant();
            else
                node.ClearCalculation();
        }

        public override void OnChange(Node node)
        {
            node.ClearCalculation();
            // The list is replaced rather than extended, so any unfinished earlier traversal is
            // dropped.
            workList = new List<Node>() { node };

            // Wants to know the dependant nodes
            var baseNode = node as BaseNode;
            if (baseNode)
            {
                UpdateDependant(baseNode, new HashSet<BaseNode>());
            }

            StartCalculation();
        }

        /// <summary>
        /// Depth-first walk that clears each dependant and adds it to the work list. updatedNodes
        /// keeps a visited node from being queued or walked again, so cycles end. Because
        /// GetDependantNodes empties each node's set, dependants must be registered again before a
        /// later change can reach them.
        /// </summary>
        private void UpdateDependant(BaseNode node, HashSet<BaseNode> updatedNodes)
        {
            updatedNodes.Add(node);
            node.ClearCalculation();

            var dependantNodes = node.GetDependantNodes();
            for (int i = 0; i < dependantNodes.Length; ++i)
            {
                if (!updatedNodes.Contains(dependantNodes[i]))
                {
                    workList.Add(dependantNodes[i]);
                    UpdateDependant(dependantNodes[i], updatedNodes);
                }
            }
        }

        private void StartCalculation()
        {
            if (workList == null || workList.Count == 0)
                return;
            // A pass counts as progress when any node calculated or was found already calculated.
            // The loop ends after the first pass in which every remaining node returned false.
            bool completed = false;
            while (!completed)
            {
                completed = true;
                for (int i = 0; i < workList.Count; ++i)
                {
                    if (ContinueCalculation(workList[i]))
                    {
                        completed = false;
                    }
                }
            }

            if (workList.Count > 0)
            {
                Debug.LogError("Did not complete calculation! " + workList.Count + " nodes block calculation from advancing!");
                foreach (Node node in workList)
                {
                    Debug.LogError(node.name + " blocks calculation!");
                }
            }
        }

        /// <summary>
        /// Does 1 more step of calculation on the given node.
        /// </summary>
        private bool ContinueCalculation(Node node)
        {
            // Returns true when the node is or becomes calculated. A node already calculated by an
            // upstream node's recursive push is dropped here on a later sweep.
            if (node.calculated)
            {
                workList.Remove(node);	// In case the node hasn't been removed yet
                return true;
            }

            // Calculation is tried only once all ancestors are done. A BaseNode goes through
            // CalculateOrPass, so a passed-through node forwards its input instead of calculating.
            if (node.ancestorsCalculated() && ((node as BaseNode)?.CalculateOrPass() ?? node.Calculate()))
            {            // Check if all previous Nodes are calculated and the result is true
                node.calculated = true;
                workList.Remove(node);

                // Pushing into each connected node lets a chain finish within one sweep. A
                // downstream node that is not ready takes the else branch and is queued for the
                // next pass.
                if (node.ContinueCalculation)
                {
                    foreach (ConnectionPort outCon in node.outputPorts)
                    {
                        for (int i = 0; i < outCon.connections.Count; i++)
                            ContinueCalculation(outCon.connections[i].body);
                    }
                }
                return true;
            }
            else
            {
                // Keeps a node from being listed twice when it is reached both from the list and
                // from an upstream push.
                if (!workList.Contains(node))
                    workList.Add(node);
                return false;
            }
        }

        /// <summary>
        /// Calculates the given node
        /// </summary>
        public void CalculateToNode(Node node)
        {
            if (!node || !nodeCanvas.nodes.Contains(node))
                return;

            ContinueCalculateToNode(node);
        }

        /// <summary>
        /// Recomputes only what is stale on the way to endNode, visiting every input first. This
        /// node recalculates when any input recalculated or when it is not calculated itself. For
        /// A→B with both calculated, neither recalculates; after A is cleared, A recalculates and
        /// returns true, so B recalculates as well.
        /// </summary>
        private bool ContinueCalculateToNode(Node endNode)
        {
            bool anyCalculated = false;
            BaseNode baseNode = endNode as BaseNode;
            // A BaseNode may expose a different port list through InputPorts.
            foreach (var port in (baseNode?.InputPorts ?? endNode.inputPorts))
            {
                foreach (var conn in port.connections)
                {
                    if (ContinueCalculateToNode(conn.body))
                        anyCalculated = true;
                }
            }

            if (!endNode.calculated)
                anyCalculated = true;

            if (anyCalculated && (baseNode?.CalculateOrPass() ?? endNode.Calculate()))
            {
                endNode.calculated = true;
                Debug.Log("Calculated " + endNode.Title);
                return true;
            }

            return false;
        }
    }
}
