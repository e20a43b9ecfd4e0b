using HoudiniLite;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Player to draw a trail behind them, which is compiled into a line node
/// </summary>
public class LineDrawPlayer : MonoBehaviour
{
    // The name of the node to change
    [SerializeField]
    private string m_NodeName = "Data Line";

    // The object to change the node of
    [SerializeField]
    private ProceduralObject m_ProcObject = null;

    // Movement speed
    [SerializeField]
    private float m_Speed = 1.0f;

    // Distance travelled before a new point is added
    [SerializeField]
    private float m_PointDistance = 1.0f;

    // Turn angle before a new point is added
    [SerializeField]
    private float m_PointAngleDeg = 20.0f;

    // Keep track of the node so don't constantly perform a hashtable find to set a thing
    private NodeDataLine m_LineNode = null;

    // For easier culling checks
    private float m_PointDistSqr = 0;
    /// <summary>
    /// The dot product of unit vectors is compared against this cosine, which avoids an acos per
    /// frame. 20 degrees gives about 0.94.
    /// </summary>
    private float m_CosPointAngle = 0;

    // List of points currently on
    private List<Vector3> m_Points = new List<Vector3>();

    /// <summary>
    /// Required to find node to change
    /// </summary>
    void Start()
    {
        // Runs after every Awake, so the object's working canvas is already set.
        if (m_ProcObject)
            m_LineNode = m_ProcObject.GetNode<NodeDataLine>(m_NodeName);

        // The start point guarantees that m_Points.Last() always exists.
        m_Points.Add(transform.position);
        m_PointDistSqr = m_PointDistance * m_PointDistance;
        m_CosPointAngle = Mathf.Cos(m_PointAngleDeg * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        // Test movement controls
        if (Input.GetKey(KeyCode.W))
            transform.position += Vector3.forward * Time.deltaTime * m_Speed;
        if (Input.GetKey(KeyCode.S))
            transform.position += -Vector3.forward * Time.deltaTime * m_Speed;

        if (Input.GetKey(KeyCode.A))
            transform.position += -Vector3.right * Time.deltaTime * m_Speed;
        if (Input.GetKey(KeyCode.D))
            transform.position += Vector3.right * Time.deltaTime * m_Speed;

        // Add a point when the direction turns too sharply
        if (m_Points.Count > 1)
        {
            int lastPointInd = m_Points.Count - 1;
            Vector3 oldToSecondToLast = (m_Points[lastPointInd] - m_Points[lastPointInd - 1]).normalized;
            Vector3 oldToNewDir = (transform.position - m_Points[lastPointInd]).normalized;

            // Standing on the last point normalizes to zero. Its dot product of 0 would fall below
            // the threshold and add duplicate points.
            if (oldToNewDir != Vector3.zero && Vector3.Dot(oldToSecondToLast, oldToNewDir) < m_CosPointAngle)
                m_Points.Add(transform.position);
        }

        // Check to see if adding a new point
        if (Vector3.SqrMagnitude(transform.position - m_Points.Last()) > m_PointDistSqr)
            m_Points.Add(transform.position);

        // Custom node stuff
        if (m_LineNode)
        {
            // The extra slot holds the current position, so the line reaches the player without
            // committing a point.
            Vector3[] linePoints = new Vector3[m_Points.Count + 1];
            for (int i = 0; i < m_Points.Count; ++i)
            {
                linePoints[i] = m_Points[i];
            }

            linePoints[m_Points.Count] = transform.position;

            m_LineNode.SetPoints(linePoints);
            // The node's result is cleared so the next traversal uses the new points.
            m_LineNode.ClearCalculation();

            // Partial update since just have old nodes with new values
            m_ProcObject.UpdateObject();
        }
    }
}
