/*
 * On Start, finds the named line node through the sibling ProceduralObject and gives it the
 * serialized points. It then clears the node's cached calculation and requests an update of the
 * object.
 */
using UnityEngine;

namespace HoudiniLite
{
    public class SetDataPoints : MonoBehaviour
    {
        [SerializeField]
        private Vector3[] m_Points;
        [SerializeField]
        string m_NodeName = "";

        private ProceduralObject m_ProcObject;
        private NodeDataLine m_DataLineNode;

        void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            m_ProcObject = GetComponent<ProceduralObject>();
            if (m_ProcObject)
            {
                m_DataLineNode = m_ProcObject.GetNode<NodeDataLine>(m_NodeName);
                if (m_DataLineNode)
                {
                    m_DataLineNode.SetPoints(m_Points);
                    // Clearing must come before UpdateObject so that the new points are used in
                    // the recalculation.
                    m_DataLineNode.ClearCalculation();
                    m_ProcObject.UpdateObject();
                }
            }
        }
    }
}
