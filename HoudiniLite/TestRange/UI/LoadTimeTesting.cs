using UnityEngine;

/// <summary>
/// Script to check load time
/// </summary>
public class LoadTimeTesting : MonoBehaviour
{
    // The real timing of it load time
    float m_RealTimeLoad = -1;

    // Has it loaded yet
    bool m_Loaded = false;

    [SerializeField]
    float m_ShowTime = 5;

	// Update is called once per frame
	void Update () {
        // The first Update records the time since level load; later frames count down how long the
        // label stays.
        if (!m_Loaded)
        {
            m_Loaded = true;
            m_RealTimeLoad = Time.timeSinceLevelLoad;
        }
        else
        {
            m_ShowTime -= Time.deltaTime;
        }
	}

    private void OnGUI()
    {
        // The label is hidden once the show time reaches zero.
        if (m_ShowTime > 0)
        {
            GUIStyle labelStyle = new GUIStyle();
            GUILayout.Space(50);
            GUILayout.Label("Load Time: " + m_RealTimeLoad.ToString(), labelStyle);
        }
    }
}
