/*
 * Shows the frame time and frame rate in the top-right corner. Update keeps a smoothed frame time
 * and OnGUI reads it.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    /// <summary>
    /// Used to display FPS
    /// </summary>

    float deltaTime = 0.0f;

    void Update()
    {
        // Each frame moves the average a tenth of the way toward the latest unscaled frame time,
        // so the readout is steady and ignores time scale.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        float w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = Mathf.FloorToInt(h * 2 / 100);
        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);

        w = GUILayoutUtility.GetRect(new GUIContent(text), style).width;

        Rect rect = new Rect(Screen.width - w, 0, w, h * 2 / 100);
        GUI.Label(rect, text, style);
    }
}
