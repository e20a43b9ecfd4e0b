/*
 * Exposes node and vertex data to compiled expressions: when an instance is the expression owner,
 * expression text can read public members such as P, V, ValF and AttF. A forwarder holds a vertex
 * array, a current index and a node. The shared owner copies these from whichever forwarder is
 * pushed and restores the previous one on pop, so nested evaluations each see their own data.
 * Value lookups go to the current node or, through a "../Node/value" path, to another node on the
 * same canvas, recording the dependency.
 */
using System.Collections.Generic;
using UnityEngine;
using Flee.PublicTypes;
using System;

namespace HoudiniLite
{
    [Serializable]
    public class VariableDataForwarder : ScriptableObject
    {
        private Vertex[] m_VertexList;
        [SerializeField] private BaseNode m_Node;

        private Stack<VariableDataForwarder> m_ForwarderStack;

        public Vertex V => m_VertexList[Idx];
        public Vector3 P => m_VertexList[Idx].Position;
        /// <summary>
        /// Neighbours wrap around: with 4 vertices, Idx 3 gives PNext from index 0, and Idx 0 gives
        /// PLast from index 3.
        /// </summary>
        public Vector3 PNext => m_VertexList[(Idx + 1) % m_VertexList.Length].Position;
        public Vector3 PLast => m_VertexList[(Idx - 1 + m_VertexList.Length) % m_VertexList.Length].Position;
        public int NumVertices => m_VertexList.Length;

        //Index of the current active vertex
        public int Idx { get; private set; }

        public BaseNode GetNode => m_Node;
        private Stack<VariableDataForwarder> ForwarderStack
        {
            get
            {
                if (m_ForwarderStack == null)
                {
                    m_ForwarderStack = new Stack<VariableDataForwarder>();
                }
                return m_ForwarderStack;
            }
        }

        public void PushData(VariableDataForwarder dataContainer)
        {
            ForwarderStack.Push(dataContainer);
            m_VertexList = dataContainer.m_VertexList;
            m_Node = dataContainer.m_Node;
            Idx = dataContainer.Idx;
        }

        public void PopData()
        {
            ForwarderStack.Pop();
            // After the last pop the fields keep the data of the forwarder just popped.
            if (ForwarderStack.Count == 0) return;

            //Reinitialize what this forwarder had before this one

            VariableDataForwarder prevForwarder = ForwarderStack.Peek();

            m_VertexList = prevForwarder.m_VertexList;
            m_Node = prevForwarder.m_Node;
            Idx = prevForwarder.Idx;
        }

        public void ReplaceSOs(Func<ScriptableObject, ScriptableObject> replaceSO)
        {
            m_Node = replaceSO(m_Node) as BaseNode;
        }

        public float ValF(string varName) => Val<float>(varName);
        public int ValI(string varName) => Val<int>(varName);
        public bool ValB(string varName) => Val<bool>(varName);

        private T Val<T>(string varName)
        {
            // Uses Unity's object null check, so an unset or destroyed node returns default.
            if(!m_Node) return default;
            if(TryGetSourceNode(varName, out BaseNode node, out string valueName) && node)
            {
                // Registers the reading node as a dependant of the source node.
                node.AddDependantNode(m_Node);
                return node.GetValue<T>(valueName);
            }
            else
            {
                // Also reached when the path names a node that is not found, in which case the
                // whole path is used as the value name.
                return m_Node.GetValue<T>(varName);
            }
        }
        private bool TryGetSourceNode(string name, out BaseNode node, out string valueName)
        {
            // Needs a second '/' after the prefix: "../Noise/amp" reads "amp" from node "Noise",
            // while "../Noise" is looked up on the current node exactly as written.
            if(name.StartsWith("../") && name.IndexOf('/', 3) > 0)
            {
                string nodeAccessName = name.Substring(3); //Remove "../"

                int seperatorIdx = nodeAccessName.IndexOf('/');
                string nodeName = nodeAccessName.Substring(0, seperatorIdx);
                node = m_Node.CanvasP3D.GetNode(nodeName);
                valueName = nodeAccessName.Substring(seperatorIdx + 1);
                return true;
            }
            else
            {
                node = null;
                valueName = null;
                return false;
            }
        }

        public float AttF(string attributeName)
        {
            // Attributes are keyed by the string hash of their name. A missing vertex list gives 0
            // through the caught NullReferenceException, and a missing attribute gives 0 through
            // Vertex.
            try { return V.GetFloat(attributeName.GetHashCode()); }
            catch (Exception ex)
            {
                if (ex is OverflowException || ex is NullReferenceException)
                    return 0;
                throw ex;
            }
        }

        public int AttI(string attributeName)
        {
            try { return V.GetInt(attributeName.GetHashCode()); }
            catch (Exception ex)
            {
                if (ex is OverflowException || ex is NullReferenceException)
                    return 0;
                throw ex;
            }
        }

        public Vector3 AttV(string attributeName)
        {
            try { return V.GetVector(attributeName.GetHashCode()); }
            catch (Exception ex)
            {
                if (ex is OverflowException || ex is NullReferenceException)
                    return Vector3.zero;
                throw ex;
            }
        }

        public bool Group(string groupName)
        {
            // Handled the same way as AttF, with false for a missing group.
            try { return V.GetGroup(groupName.GetHashCode()); }
            catch (Exception ex)
            {
                if (ex is OverflowException || ex is NullReferenceException)
                    return false;
                throw ex;
            }
        }

        public void SetNode(BaseNode node)
        {
            m_Node = node;
        }

        public void SetVertexList(Vertex[] vertices)
        {
            m_VertexList = vertices;
        }

        public void SetIndex(int index)
        {
            Idx = index;
        }

        public void ResetIndex()
        {
            Idx = 0;
        }

        public void NextIndex()
        {
            // No bounds check; reading V past the end throws.
            Idx += 1;
        }

        public void SetGroupForEach(string groupName, BoolParameter predicate, Vertex[] vertexList = null) => SetGroupForEach(groupName.GetHashCode(), predicate, vertexList);
        /// <summary>
        /// Visits every vertex in order, replacing the stored list first when one is given; Idx is
        /// left on the last vertex.
        /// </summary>
        public void SetGroupForEach(int groupHash, BoolParameter predicate, Vertex[] vertexList = null)
        {
            if (vertexList != null)
            {
                m_VertexList = vertexList;
            }
            for (int i = 0; i < m_VertexList.Length; i++)
            {
                // Idx is set before each call, so SetGroup and V, P, PNext and PLast all refer to
                // vertex i.
                SetIndex(i);
                SetGroup(groupHash, predicate);
            }
        }

        public void SetGroup(int groupHash, BoolParameter predicate)
        {
            // Writes through the array element, so the change stays in the stored vertex rather
            // than in a copy.
            m_VertexList[Idx].SetGroup(groupHash, predicate);
        }
    }
}
