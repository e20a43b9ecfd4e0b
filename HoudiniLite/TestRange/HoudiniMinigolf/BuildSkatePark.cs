using HoudiniLite;
using RapidGUI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds a line from straight and curved pieces and sends it to the named line node. Each piece
/// pushes its point count and an inverse offset, so Delete can undo pieces in reverse order.
/// </summary>
public class BuildSkatePark : MonoBehaviour
{
    // The name of the node to change
    [SerializeField]
    private string m_NodeName = "Data Line";

    [SerializeField]
    private float m_HeightOffset = 0.0f;

    // List of points on the mesh for the line
    private List<Vector3> m_Points = new List<Vector3>();

    // For undoing
    private Stack<int> m_Blocks = new Stack<int>();

    // Keep track of where placement offset is
    private Stack<Matrix4x4> m_InverseOffsets = new Stack<Matrix4x4>();
    private Matrix4x4 m_Offset = Matrix4x4.identity;

    private ProceduralObject m_ProcObj = null;
    private NodeDataLine m_LineNode = null;

    // Length
    private float m_Length = 1.0f;

    // Radius
    private float m_Radius = 10.0f;

    // Angle
    private float m_Angle = 90.0f;

    // Use this for initialization
    void Start()
    {
        m_ProcObj = GetComponent<ProceduralObject>();
        if (m_ProcObj)
            m_LineNode = m_ProcObj.GetNode<NodeDataLine>(m_NodeName);

        // The first point sits at the height offset, and the placement frame starts translated to
        // match, so every piece joins it.
        m_Points.Add(Vector3.up * m_HeightOffset);
        m_Offset *= Matrix4x4.Translate(new Vector3(0, m_HeightOffset, 0));
    }

    void OnGUI()
    {
        GUILayout.BeginHorizontal();
        {
            m_Length = RGUI.Field(m_Length);
            if (GUILayout.Button("Straight"))
            {
                Vector3 endPoint = m_Offset.MultiplyPoint(Vector3.right * m_Length);
                m_Points.Add(endPoint);
                Matrix4x4 oldMat = m_Offset;
                m_Offset = Matrix4x4.TRS(endPoint, m_Offset.rotation, m_Offset.lossyScale);
                // Stores new⁻¹ × old, so Delete's m_Offset × this gives new × new⁻¹ × old = old.
                m_InverseOffsets.Push(m_Offset.inverse * oldMat);
                m_Blocks.Push(1);

                UpdatePoints();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.Space(10);

        m_Radius = RGUI.Field(m_Radius, "Radius");
        m_Angle = Mathf.Clamp(RGUI.Field(m_Angle, "Angle"), -360.0f, 360.0f);

        float angleRad = m_Angle * Mathf.Deg2Rad;
        // Makes one segment per full 10 degrees, ignoring the sign: 95 or -95 gives 9. Angles
        // under 10 give zero points but still turn the frame.
        int numSegs = Mathf.Abs((int)m_Angle) / 10;
        GUILayout.BeginHorizontal();
        {
            // Inside turn - Left turn
            if (GUILayout.Button("Inside Turn"))
            {
                Vector3[] outPoints = new Vector3[numSegs];
                for (int i = 0; i < outPoints.Length; ++i)
                {
                    // Get position in local space, with distance 1
                    float angle = ((i + 1) * angleRad) / outPoints.Length;

                    // Cos (-pi/2 : pi/2) = (0 : 1) : (0 : 1)
                    // Sin (-pi/2 : pi/2) = (-1 : 1) : (0 : 1)
                    angle -= Mathf.PI / 2;
                    // This is a unit circle centred one unit forward. At -π/2 it gives (0,0,-1) +
                    // forward = origin, so the arc starts at the current point. With angle 90 and
                    // radius 10, the last point is (1,0,1) × 10 = (10,0,10) in local space.
                    outPoints[i] = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) + Vector3.forward;

                    // Now mult with radius and multiply with matrix
                    outPoints[i] = m_Offset.MultiplyPoint(outPoints[i] * m_Radius);
                }

                // Add new points to overall structure
                m_Points.AddRange(outPoints);
                Matrix4x4 oldMat = m_Offset;
                // The new frame sits at the arc end, turned by -angle about Y, so the next
                // Straight follows the curve's tangent.
                m_Offset = Matrix4x4.TRS(m_Points.Last(),
                    m_Offset.rotation * Quaternion.Euler(0, -m_Angle, 0),
                    m_Offset.lossyScale);
                m_InverseOffsets.Push(m_Offset.inverse * oldMat);
                m_Blocks.Push(outPoints.Length);

                UpdatePoints();
            }

            if (GUILayout.Button("Outside Turn"))
            {
                Vector3[] outPoints = new Vector3[numSegs];
                for (int i = 0; i < outPoints.Length; ++i)
                {
                    // Negative due to being outsize turn
                    float angle = -((i + 1) * angleRad) / outPoints.Length;

                    // Cos (-pi/2 : pi/2) = (0 : 1) : (0 : 1)
                    // Sin (-pi/2 : pi/2) = (-1 : 1) : (0 : 1)
                    angle += Mathf.PI / 2;
                    // This mirrors the inside turn. The circle is centred one unit back, and at
                    // π/2 it gives (0,0,1) - forward = origin.
                    outPoints[i] = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) - Vector3.forward;

                    // Now mult with radius and multiply with matrix
                    outPoints[i] = m_Offset.MultiplyPoint(outPoints[i] * m_Radius);
                }

                // Add new points to overall structure
                m_Points.AddRange(outPoints);
                Matrix4x4 oldMat = m_Offset;
                // The frame turns by +angle here, the opposite of the inside turn.
                m_Offset = Matrix4x4.TRS(m_Points.Last(),
                    m_Offset.rotation * Quaternion.Euler(0, m_Angle, 0),
                    m_Offset.lossyScale);
                m_InverseOffsets.Push(m_Offset.inverse * oldMat);
                m_Blocks.Push(outPoints.Length);

                UpdatePoints();
            }
        }
        GUILayout.EndHorizontal();

        // Only pieces can be deleted; the start point from Start is never removed.
        if (m_Blocks.Count > 0 && GUILayout.Button("Delete"))
        {
            int deleteElems = m_Blocks.Pop();
            // Removes exactly the count pushed for the last piece, which is zero for a turn under
            // 10 degrees.
            m_Points.RemoveRange(m_Points.Count - deleteElems, deleteElems);
            m_Offset *= m_InverseOffsets.Pop();

            UpdatePoints();
        }
    }

    /// <summary>
    /// For now resetting everything and rebuilding wasn't optimized as I wanted it
    /// </summary>
    private void UpdatePoints()
    {
        // With no object or node, points still accumulate but nothing is rebuilt.
        if (m_ProcObj && m_LineNode)
        {
            m_LineNode.SetPoints(m_Points.ToArray());
            // The cached result is cleared after the new points are set and before the rebuild, so
            // stale output is not reused.
            m_LineNode.ClearCalculation();
            m_ProcObj.UpdateObject();
        }
    }
}
