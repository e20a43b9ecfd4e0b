/*
 * Supplies int components for vector parameters, each built from the node and the shared
 * forwarder.
 */
using UnityEngine;

namespace HoudiniLite
{
    public abstract class IntVectorParameter : CompiledMultiParameter<IntParameter, int>
    {
        protected override IntParameter GetNewComponent(BaseNode node, VariableDataForwarder forwarder)
        {
            return CreateInstance<IntParameter>().Initialize(node, forwarder);
        }
    }
}
