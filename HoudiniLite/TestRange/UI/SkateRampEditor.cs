using HoudiniLite;
using UnityEngine;

/// <summary>
/// Sits on each ramp. It lists the remote parameters the builder window shows and pushes edits into
/// the ProceduralObject on the same GameObject.
/// </summary>
public class SkateRampEditor : MonoBehaviour
{
    /// <summary>
    /// Editor on each skate ramp
    /// </summary>

    // Remote parameters to edit
    [SerializeField]
    private RemoteParameter[] m_Properties = null;

    // To force an update of the mesh after changing things
    private ProceduralObject m_ProcObj = null;

	// Use this for initialization
	void Start () {
        m_ProcObj = GetComponent<ProceduralObject>();
	}
	
    // Draw edit fields
    public void DrawEditor()
    {
        // m_ProcObj is set in Start. Until Start has run, for example on a ramp instantiated this
        // frame, nothing is drawn.
        if (!m_ProcObj)
            return;

        bool somethingChanged = false;
        for (int i = 0; i < m_Properties.Length; ++i)
        {
            // Find node and get pick parameters
            BaseNode node = m_ProcObj.GetNode<BaseNode>(m_Properties[i].NodeName);
            // A node that is not found gives a null parameter, and that property is skipped.
            CompiledBaseParameter param = node?.GetRegisteredParameter<CompiledBaseParameter>(m_Properties[i].ParameterName);

            // Actually update shared mesh
            if (param && m_Properties[i].DrawField(param))
            {
                m_ProcObj.OverwriteRemoteParameter(m_Properties[i]);
                somethingChanged = true;
            }
        }

        // Only update if prop changed actually changed
        if (somethingChanged)
        {
            // The mesh is rebuilt at most once per draw, however many fields changed.
            m_ProcObj.UpdateObject();
        }
    }
}
