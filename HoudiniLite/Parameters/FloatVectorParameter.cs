/*
 * Supplies float components for vector parameters, each built from the node and the shared
 * forwarder.
 */
using UnityEngine;

namespace HoudiniLite
{
    public abstract class FloatVectorParameter : CompiledMultiParameter<FloatParameter, float>
    {
        protected override FloatParameter GetNewComponent(BaseNode node, VariableDataForwarder forwarder)
        {
            return CreateInstance<FloatParameter>().Initialize(node, forwarder);
        }
    }
}
