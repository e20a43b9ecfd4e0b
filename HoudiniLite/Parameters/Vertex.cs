/*
 * Stores one point's position plus optional named groups, ints, floats and vectors keyed by name
 * hash, with each table created on its first write. Getters return false, 0 or zero for a missing
 * table or key. Because Vertex is a struct holding dictionary references, plain copies share
 * tables, while Clone and CloneTo give fresh ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HoudiniLite
{
    [System.Serializable]
    public struct Vertex
    {
        public Vector3 Position;

        /// <summary>
        /// These stay null until the first matching Set call on that struct value.
        /// </summary>
        [SerializeField] private Dictionary<int, bool> m_Groups;
        [SerializeField] private Dictionary<int, int> m_Ints;
        [SerializeField] private Dictionary<int, float> m_Floats;
        [SerializeField] private Dictionary<int, Vector3> m_Vectors;

        public Vertex Clone()
        {
            // Copies each table into a new dictionary; the stored values are value types, so the
            // clone is fully independent.
            return new Vertex(Position)
            {
                m_Groups = m_Groups != null ? new Dictionary<int, bool>(m_Groups) : null,
                m_Ints = m_Ints != null ? new Dictionary<int, int>(m_Ints) : null,
                m_Floats = m_Floats != null ? new Dictionary<int, float>(m_Floats) : null,
                m_Vectors = m_Vectors != null ? new Dictionary<int, Vector3>(m_Vectors) : null,
            };
        }
        public void CloneTo(ref Vertex vert)
        {
            vert.Position = Position;
            // Overwrites every field of the target, including any tables it already had.
            vert.m_Groups = m_Groups != null ? new Dictionary<int, bool>(m_Groups) : null;
            vert.m_Ints = m_Ints != null ? new Dictionary<int, int>(m_Ints) : null;
            vert.m_Floats = m_Floats != null ? new Dictionary<int, float>(m_Floats) : null;
            vert.m_Vectors = m_Vectors != null ? new Dictionary<int, Vector3>(m_Vectors) : null;
        }

        public void SetGroup(int nameHash, bool value)
        {
            // Creating the table here changes only this struct value; a copy made earlier still
            // holds null, so setters must be called on the stored element, not a copy.
            if(m_Groups == null) m_Groups = new Dictionary<int, bool>();
            m_Groups[nameHash] = value;
        }
        public bool GetGroup(int nameHash)
        {
            if(m_Groups == null) return false;
            m_Groups.TryGetValue(nameHash, out bool value);
            return value;
        }

        public void SetInt(int nameHash, int value)
        {
            if(m_Ints == null) m_Ints = new Dictionary<int, int>();
            m_Ints[nameHash] = value;
        }
        public int GetInt(int nameHash)
        {
            if(m_Ints == null) return default;
            // TryGetValue leaves value at 0 for a missing key.
            m_Ints.TryGetValue(nameHash, out int value);
            return value;
        }

        public void SetFloat(int nameHash, float value)
        {
            if(m_Floats == null) m_Floats = new Dictionary<int, float>();
            m_Floats[nameHash] = value;
        }
        public float GetFloat(int nameHash)
        {
            if(m_Floats == null) return default;
            m_Floats.TryGetValue(nameHash, out float value);
            return value;
        }

        public void SetVector(int nameHash, Vector3 value)
        {
            if(m_Vectors == null) m_Vectors = new Dictionary<int, Vector3>();
            m_Vectors[nameHash] = value;
        }
        public Vector3 GetVector(int nameHash)
        {
            if(m_Vectors == null) return Vector3.zero;
            m_Vectors.TryGetValue(nameHash, out Vector3 value);
            return value;
        }

        /// <summary>
        /// Every table starts null; a struct constructor must assign every field.
        /// </summary>
        public Vertex(Vector3 position)
        {
            Position = position;
            m_Groups = null;
            m_Ints = null;
            m_Floats = null;
            m_Vectors = null;
        }
    }
}
