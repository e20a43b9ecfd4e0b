/*
 * Runs in edit mode as well as play mode, and draws a scene-held canvas's result geometry at this
 * object's transform. It draws once per Update and after each camera renders. Reset creates and
 * names a new canvas that lives in the scene. OnEnable starts that canvas and registers the render
 * callback, and OnDisable removes the callback.
 */
using UnityEngine.Rendering;
using UnityEngine;
using NodeEditorFramework;

namespace HoudiniLite
{
    [ExecuteInEditMode]
    public class VisualizeNodeGraph : MonoBehaviour
    {
        [SerializeField]
        public Procedural3DCanvas m_P3DCanvas;

        public void Reset()
        {
            m_P3DCanvas = NodeCanvas.CreateCanvas<Procedural3DCanvas>();
            m_P3DCanvas.name = m_P3DCanvas.saveName = "Procedural 3D";
            m_P3DCanvas.livesInScene = true;
        }

        void Update()
        {
            OnCameraRender(null);
        }

        void OnEnable()
        {
            if (m_P3DCanvas)
                m_P3DCanvas.StartupCanvas();
            // Removing the handler first means it is registered only once, even if OnEnable runs
            // several times.
            Camera.onPostRender -= OnCameraRender;
            Camera.onPostRender += OnCameraRender;
        }

        void SavedScene(UnityEngine.SceneManagement.Scene scene)
        {
            if (scene != gameObject.scene) return;
        }

        void OnDisable()
        {
            Camera.onPostRender -= OnCameraRender;
        }

        /// <summary>
        /// A null camera is accepted, and the geometry is drawn whenever the canvas has a result.
        /// </summary>
        void OnCameraRender(Camera cam)
        {
            if (m_P3DCanvas == null)
                return;
            GeometryData geo = m_P3DCanvas.GetResult();
            if (geo == null)
                return;
            geo.RenderData(this.transform);
        }
    }
}
