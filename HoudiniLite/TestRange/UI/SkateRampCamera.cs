/*
 * A free-fly camera. WASD moves along the camera's own facing and Q and E move along world up.
 * Holding the right mouse button turns the view by the mouse movement since the previous frame.
 */
using UnityEngine;

public class SkateRampCamera : MonoBehaviour {

    // Camera speed
    [SerializeField]
    private float m_CameraSpeed = 5.0f;
    [SerializeField]
    private Vector2 m_LookSpeed = Vector2.one * 20;

    // For mouse movement
    private Vector2 m_Rotation = Vector2.zero;
    private Vector2 m_MousePos = Vector2.zero;

    /// <summary>
    /// On load get original angle
    /// </summary>
    private void Start()
    {
        // The x component holds yaw and the y component holds pitch, matching the horizontal and
        // vertical mouse axes.
        m_Rotation.x = transform.rotation.eulerAngles.y;
        m_Rotation.y = transform.rotation.eulerAngles.x;
        m_MousePos = Input.mousePosition;
    }

    /// <summary>
    /// Check for inputs
    /// </summary>
    private void Update()
    {
        // WASD movement
        if (Input.GetKey(KeyCode.W))
            transform.position += m_CameraSpeed * transform.forward * Time.deltaTime;
        if (Input.GetKey(KeyCode.S))
            transform.position -= m_CameraSpeed * transform.forward * Time.deltaTime;

        if (Input.GetKey(KeyCode.A))
            transform.position -= m_CameraSpeed * transform.right * Time.deltaTime;
        if (Input.GetKey(KeyCode.D))
            transform.position += m_CameraSpeed * transform.right * Time.deltaTime;

        // Up-down
        if (Input.GetKey(KeyCode.Q))
            transform.position -= Vector3.up * m_CameraSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.E))
            transform.position += Vector3.up * m_CameraSpeed * Time.deltaTime;
        
        // Speed up, slow down
        m_CameraSpeed = Mathf.Max(2.0f, m_CameraSpeed * (1 + (Input.mouseScrollDelta.y / 50.0f)));

        // Mouse rot
        if (Input.GetMouseButton(1))
        {
            Vector2 mouseMovement = (Vector2)Input.mousePosition - m_MousePos;
            // For example, a 50-pixel move to the right becomes 0.5, and a look speed of 20 turns
            // that into 10 degrees of yaw.
            mouseMovement /= 100.0f;
            m_Rotation += mouseMovement * m_LookSpeed;

            transform.rotation = Quaternion.Euler(m_Rotation.y, m_Rotation.x, 0);
        }

        // This runs every frame, even when the button is up, so pressing it later does not jump by
        // the movement made while it was released.
        m_MousePos = Input.mousePosition;
    }
}
