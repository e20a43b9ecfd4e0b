/*
 * Provides one shared settings object for materials and the vertex and edge drawing flags. The
 * Settings getter asks Resources to load the asset. The loaded asset's OnEnable then stores itself
 * in the static field. If nothing gets stored, a temporary instance is created and flagged, so a
 * real asset enabled later can replace it.
 */
using UnityEngine;

namespace HoudiniLite
{
    public class VisualNodeSettings : ScriptableObject
    {
        private static VisualNodeSettings m_Settings;
        public static VisualNodeSettings Settings
        {
            get
            {
                // The return value is not kept. The loaded asset's OnEnable assigns m_Settings.
                if (!m_Settings) Resources.Load("VisualSettings");
                if (!m_Settings)
                {
                    m_Settings = CreateInstance<VisualNodeSettings>();
                    // The flag is set after creation, so this instance's own OnEnable has already
                    // registered it as the settings.
                    m_Settings.m_IsTemp = true;
                }
                return m_Settings;
            }
        }

        [SerializeField]
        Material m_MainMaterial;
        [SerializeField]
        Material m_PointMaterial;
        [SerializeField]
        Material m_LineMaterial;

        public Material MainMaterial { get { return m_MainMaterial; } }
        public Material PointMaterial { get { return m_PointMaterial; } }
        public Material LineMaterial { get { return m_LineMaterial; } }

        [SerializeField]
        bool m_DrawVertices;
        [SerializeField]
        bool m_DrawEdges;

        public bool DrawVertices { get { return m_DrawVertices; } }
        public bool DrawEdges { get { return m_DrawEdges; } }

        bool m_IsTemp;

        void OnEnable()
        {
            if (m_IsTemp) return;
            // A real asset takes over from a missing or temporary instance. Any later instance is
            // destroyed, with asset destruction allowed.
            if (!m_Settings || m_Settings.m_IsTemp) m_Settings = this;
            else DestroyImmediate(this, true);
        }
    }
}
