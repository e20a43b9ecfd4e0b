using HoudiniLite;
using RapidGUI;
using UnityEngine;

/// <summary>
/// Window for placing ramp prefabs and editing the selected ramp. A left click in the scene outside
/// the window selects a ramp by raycast, or clears the selection.
/// </summary>
public class SkateRampBuilder : MonoBehaviour
{
    /// <summary>
    /// Houdini Skate Park Hackweek 2017
    /// Building
    /// </summary>

    // Valid ramps to build
    [SerializeField]
    private GameObject[] m_RampPrefabs = null;

    // Place base ramp with this
    [SerializeField]
    private GameObject m_BasePrefab = null;

    // Distance to place objects from camera
    [SerializeField]
    private float m_PlaceDist = 10.0f;

    // Offset of rotation
    [SerializeField]
    private float m_RotationOffset = 0.0f;

    // Rect of layout window
    private Rect m_WindowRect = new Rect(50, 50, 200, 300);

    // Height of unable to be selected parts in window
    private float m_TopMenuHeight = 30.0f;

    // Size of the resize area
    private float m_ResizeArea = 8.0f;

    // Move dist
    private float m_MoveDist = 1.0f;

    // Save name
    private string m_SavePath = "Ramp.ramp";

    // The currently selected ramp
    private SkateRampEditor m_SelectedRamp = null;

    // ID for gui
    private int m_ID = 0;

    /// <summary>
    /// Quick init
    /// </summary>
    private void Start()
    {
        // Used as the RapidGUI window id. It is set once so the window keeps the same id, and so
        // its state, from frame to frame.
        m_ID = GetHashCode();
    }

    /// <summary>
    /// Mouse check
    /// </summary>
    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mousePos = Input.mousePosition;
            // Input.mousePosition has its origin at the bottom left, but GUI rects use the top
            // left. Flip y before comparing with m_WindowRect. For example, on a 1080-high screen
            // a mouse y of 1000 becomes 80.
            mousePos.y = Screen.height - mousePos.y;

            // Ignore clicking on window
            Rect resizeArea = m_WindowRect;
            // Grow the window rect by the resize margin on every side so that dragging its border
            // does not also change the selection. A 200x300 window at (50,50) becomes 216x316 at
            // (42,42).
            resizeArea.x -= m_ResizeArea;
            resizeArea.y -= m_ResizeArea;
            resizeArea.width += 2.0f * m_ResizeArea;
            resizeArea.height += 2.0f * m_ResizeArea;
            // Clicks in the top strip, where the save/load row is drawn, are ignored as well.
            if (!resizeArea.Contains(mousePos) && mousePos.y > m_TopMenuHeight)
            {
                RaycastHit hitInfo;
                // This uses the unflipped position, because ScreenPointToRay expects bottom-left
                // screen coordinates.
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hitInfo))
                {
                    // A collider without a SkateRampEditor gives null here, so hitting other
                    // scenery deselects, just as a miss does.
                    m_SelectedRamp = hitInfo.collider.GetComponent<SkateRampEditor>();
                }
                else
                {
                    m_SelectedRamp = null;
                }
            }
        }
    }

    /// <summary>
    /// Using rapid gui
    /// </summary>
    void OnGUI()
    {
        // After RapidGUI moves or resizes the window, it is clamped so the resize margin stays on
        // screen. If the window is wider than the screen, Min wins and x can fall below the
        // margin.
        m_WindowRect = RGUI.ResizableWindow(m_ID, m_WindowRect, OnDrawWindow, "Skate Ramp Builder");

        // Clamp window
        m_WindowRect.x = Mathf.Min(Mathf.Max(m_WindowRect.x, m_ResizeArea), Screen.width - m_WindowRect.width - m_ResizeArea);
        // y is kept at or below m_TopMenuHeight so the window never covers the save/load row.
        m_WindowRect.y = Mathf.Min(Mathf.Max(m_WindowRect.y, m_TopMenuHeight), Screen.height - m_WindowRect.height - m_ResizeArea);

        // Save mod
        GUILayout.BeginHorizontal();
        {
            // This row is laid out outside any window, so it starts at the top left of the screen,
            // inside the strip m_TopMenuHeight reserves.
            m_SavePath = GUILayout.TextField(m_SavePath);
            if (GUILayout.Button("Save"))
                SaveRamps();

            if (GUILayout.Button("Load"))
                LoadRamps();
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Try to save the skate park
    /// </summary>
    private void SaveRamps()
    {
        // Built the same way as in LoadRamps, so a name saved here loads from the same file.
        string saveName = Application.dataPath + "/Saves/" + m_SavePath;
        SkateRampSaveHelper.SaveSkateRamps(
            System.Array.ConvertAll(Object.FindObjectsOfType<SkateRampEditor>(), (r) => r.gameObject),
            saveName
        );
    }

    /// <summary>
    /// Try to load the skate park
    /// </summary>
    private void LoadRamps()
    {
        string loadName = Application.dataPath + "/Saves/" + m_SavePath;
        // Returning before anything is destroyed means a missing file leaves the current scene as
        // it is.
        if (!SkateRampSaveHelper.FileIsRamp(loadName))
            return;

        // Collected before loading, so the ramps created by LoadSkateRamps are never in this list.
        SkateRampEditor[] ramps = FindObjectsOfType<SkateRampEditor>();
        foreach(SkateRampEditor ramp in ramps)
        {
            // Destroy is deferred to the end of the frame. If m_SelectedRamp is one of these,
            // Unity's null check reads false afterwards and the window falls back to the build
            // menu.
            Destroy(ramp.gameObject);
        }

        SkateRampSaveHelper.LoadSkateRamps(m_BasePrefab, loadName);
    }

    /// <summary>
    /// Main window
    /// </summary>
    /// <param name="id"></param>
    void OnDrawWindow(int id)
    {
        // Unity's bool conversion also treats a destroyed ramp, such as one just deleted, as no
        // selection.
        if (m_SelectedRamp)
            DrawSelectedRamp();
        else
            DrawBuildRamp();
        // Called last so the buttons above get their clicks first. With no rect, the whole window
        // is the drag area.
        GUI.DragWindow();
    }

    /// <summary>
    /// Draw menu to build a new ramp
    /// </summary>
    private void DrawBuildRamp()
    {
        // Standard reset move dist
        m_MoveDist = 1.0f;

        // Draw build button for each ramp generator
        for (int i = 0; i < m_RampPrefabs.Length; ++i)
        {
            if (GUILayout.Button(m_RampPrefabs[i].name))
            {
                // The new ramp becomes the selection, so the window shows its edit menu from the
                // next draw.
                m_SelectedRamp = Object.Instantiate(m_RampPrefabs[i]).GetComponent<SkateRampEditor>();
                
                // Raycast to position the new ramp
                Vector3 pos;
                // Cast the camera's centre ray at the ground plane y = 0. If it hits closer than
                // m_PlaceDist, place the ramp there. Otherwise, for example when looking level or
                // up, place it m_PlaceDist along the ray.
                Ray centerRay = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
                Plane xzPlane = new Plane(Vector3.up, 0);
                float distToPoint = 0;
                if (xzPlane.Raycast(centerRay, out distToPoint) && distToPoint < m_PlaceDist)
                    pos = centerRay.GetPoint(distToPoint);
                else
                    pos = centerRay.GetPoint(m_PlaceDist);

                // Constrain to grid for now
                pos.x = Mathf.Round(pos.x);
                // Snap to whole units on the ground. For example, (3.6, 2.1, -1.4) becomes (4, 0,
                // -1).
                pos.y = 0;
                pos.z = Mathf.Round(pos.z);

                Vector3 angle = new Vector3(0, Camera.main.transform.rotation.eulerAngles.y + m_RotationOffset, 0);
                // Snap the yaw to the nearest multiple of 90. For example, 130 / 90 = 1.44 rounds
                // to 1, giving 90.
                angle.y = Mathf.Round(angle.y / 90.0f) * 90.0f;

                m_SelectedRamp.transform.position = pos;
                m_SelectedRamp.transform.rotation = Quaternion.Euler(angle);

                if (m_SelectedRamp)
                    m_SelectedRamp.name = m_RampPrefabs[i].name;
            }
        }
    }

    /// <summary>
    /// After selecting a ramp to change, use these menus
    /// </summary>
    private void DrawSelectedRamp()
    {
        GUILayout.Label(m_SelectedRamp.name);

        GUILayout.BeginHorizontal();
        {
            // Can duplicate ramps that exist
            if (GUILayout.Button("Duplicate"))
            {
                string origName = m_SelectedRamp.name;
                // The copy keeps the original's transform and becomes the selection. Instantiate
                // appends "(Clone)", so the original name is restored.
                m_SelectedRamp = Instantiate(m_SelectedRamp.gameObject).GetComponent<SkateRampEditor>();

                if (m_SelectedRamp)
                    m_SelectedRamp.name = origName;
            }

            // Gotta delete your ramps eventually
            if (GUILayout.Button("Delete"))
            {
                // The object lives until the end of the frame, so the rest of this menu still
                // draws against it this time.
                Destroy(m_SelectedRamp.gameObject);
            }
        }
        GUILayout.EndHorizontal();

        // Distance to move with a quick button
        m_MoveDist = RGUI.Field(m_MoveDist, "Move Dist");

        //
        // Movement options
        //
        // Define the wasd movement with respect to the current camera angle
        Vector3 localX = Vector3.right;
        Vector3 localZ = Vector3.forward;

        // Round y to determine 90* angle since x and y are basically meaningless, y is only thing that matters
        Vector3 camForward = Camera.main.transform.forward;
        // Quadrant of the camera's facing on the xz plane. Atan2 / (pi/2) lies in (-2, 2], so the
        // result is 0 for +x, 1 for +z, -1 for -z, and -2 or 2 for -x. Both of the last two give
        // the same 90-degree step below.
        float cameraY = Mathf.Round((Mathf.Atan2(camForward.z, camForward.x) / (Mathf.PI * 0.5f)));
        // Yaw = -q * 90 + 90. Facing +z (q = 1) gives 0, so forward stays +z. Facing +x (q = 0)
        // gives 90, so forward turns to +x.
        Quaternion cameraRot90 = Quaternion.Euler(0, (-cameraY) * 90.0f + 90.0f, 0);

        // Rotate axis to correct for camera
        localX = cameraRot90 * localX;
        localZ = cameraRot90 * localZ;

        GUILayout.Label("Translate");
        GUILayout.BeginHorizontal();
        {
            // Two buttons are labelled "^" and two are labelled "V". The top row is up, away and
            // down; the bottom row is left, toward and right. Only their place in the layout tells
            // them apart.
            if (GUILayout.Button("^"))
                m_SelectedRamp.transform.position             += m_MoveDist * Vector3.up;
            if (GUILayout.Button("^"))
                m_SelectedRamp.transform.position             += m_MoveDist * localZ;
            if (GUILayout.Button("V"))
                m_SelectedRamp.transform.position             -= m_MoveDist * Vector3.up;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        {
            if (GUILayout.Button("<"))
                m_SelectedRamp.transform.position             -= m_MoveDist * localX;
            if (GUILayout.Button("V"))
                m_SelectedRamp.transform.position             -= m_MoveDist * localZ;
            if (GUILayout.Button(">"))
                m_SelectedRamp.transform.position             += m_MoveDist * localX;
        }
        GUILayout.EndHorizontal();

        //
        // Rotation options
        //
        GUILayout.Label("Rotate");
        GUILayout.BeginHorizontal();
        {
            // Multiplying on the right turns the ramp about its own up axis, in 90-degree steps.
            if (GUILayout.Button("<"))
                m_SelectedRamp.transform.rotation *= Quaternion.Euler(0, 90, 0);
            if (GUILayout.Button(">"))
                m_SelectedRamp.transform.rotation *= Quaternion.Euler(0, -90, 0);
        }
        GUILayout.EndHorizontal();

        //
        // Mirror options
        //
        GUILayout.Label("Mirror");
        GUILayout.BeginHorizontal();
        {
            // Each mirror button flips the sign of one local scale axis. Pressing the same button
            // twice restores the scale.
            Vector3 currentScale = m_SelectedRamp.transform.localScale;
            if (GUILayout.Button("X"))
                currentScale.Scale(new Vector3(-1, 1, 1));
            if (GUILayout.Button("Y"))
                currentScale.Scale(new Vector3(1, -1, 1));
            if (GUILayout.Button("Z"))
                currentScale.Scale(new Vector3(1, 1, -1));

            m_SelectedRamp.transform.localScale = currentScale;
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Properties");
        m_SelectedRamp.DrawEditor();
    }
}
