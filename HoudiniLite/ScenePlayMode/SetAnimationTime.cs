/*
 * Advances a running time every frame and writes it into the "Time" float parameter of a named
 * node on the sibling ProceduralObject. It then clears that node's dependent calculations and
 * requests an update of the object.
 */
using UnityEngine;

namespace HoudiniLite
{
    public class SetAnimationTime : MonoBehaviour
    {
        [SerializeField]
        string m_NodeName = "";

        private ProceduralObject m_ProcObject;
        private BaseNode m_TimeNode;
        private FloatParameter m_TimeParameter;
        private float m_Time;
        private bool m_Init;

        void Initialize()
        {
            m_ProcObject = GetComponent<ProceduralObject>();
            if (m_ProcObject)
            {
                m_TimeNode = m_ProcObject.GetNode<BaseNode>(m_NodeName);
                if (m_TimeNode)
                {
                    m_TimeParameter = m_TimeNode.GetRegisteredParameter<FloatParameter>("Time");
                }
            }
        }

        void Update()
        {
            // The lookup is deferred to the first Update, by which time every Awake, including the
            // ProceduralObject's, has run. It happens only once, so a node or parameter not found
            // then is never looked up again.
            if (!m_Init) { Initialize(); m_Init = true; };
            m_Time += Time.deltaTime;
            if (m_TimeParameter)
            {
                m_TimeParameter.SetValue(m_Time);
                m_TimeNode.ClearCalculationsDependant();
                m_ProcObject.UpdateObject();
            }
        }
    }
}
