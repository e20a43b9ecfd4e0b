// Stand-in for the Unity engine (a host, not rebuilt): application state, log, time, screen, random
// numbers and input, and Host: the engine's frame loop, the scene it holds, and the user's input that
// a run queues (the only host-facing additions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Play mode (a built game) or edit mode (the editor); the run sets it.</summary>
        public static bool isPlaying { get; set; }
        public static string dataPath { get; set; } = Path.Combine(Path.GetTempPath(), "HoudiniLite", "Assets");
    }

    /// <summary>Unity's log goes to its console; here, to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    /// <summary>Xorshift128 random numbers; InitState makes runs repeatable.</summary>
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        private static State s_State = Seeded(Environment.TickCount);

        public static State state { get { return s_State; } set { s_State = value; } }

        public static void InitState(int seed) => s_State = Seeded(seed);

        private static State Seeded(int seed)
        {
            uint s = (uint)seed;
            var st = new State();
            st.s0 = s;
            st.s1 = st.s0 * 1812433253u + 1;
            st.s2 = st.s1 * 1812433253u + 1;
            st.s3 = st.s2 * 1812433253u + 1;
            return st;
        }

        private static uint Next()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        /// <summary>Between 0 and 1, both included.</summary>
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        /// <summary>Between min and max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>From min included to max excluded.</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max < min) return max + 1 + (int)(Next() % (uint)(min - max));
            return min + (int)(Next() % (uint)(max - min));
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        A = 97, D = 100, E = 101, Q = 113, S = 115, W = 119,
    }

    /// <summary>Keys, mouse buttons, mouse position and scroll: state that the run sets through Host.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        internal static readonly bool[] s_Mouse = new bool[3];
        internal static readonly bool[] s_MouseLastFrame = new bool[3];

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }

        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static bool GetMouseButton(int button) => s_Mouse[button];
        public static bool GetMouseButtonDown(int button) => s_Mouse[button] && !s_MouseLastFrame[button];
    }

    /// <summary>
    /// The engine's part: holds the scene, plays frames (Start once, Update, OnGUI; destroys at frame
    /// end), and takes what the user does: keys and mouse (Input state) and input queued for GUI controls
    /// by label (a press for a button or toggle, a value for a field).
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();
        private static readonly List<Object> s_ToDestroy = new List<Object>();
        private static readonly List<KeyValuePair<string, object>> s_Queue = new List<KeyValuePair<string, object>>();

        public static float frameTime = 1f / 60f;

        /// <summary>A new, empty scene in edit mode, no input queued, time at zero.</summary>
        public static void NewScene()
        {
            foreach (var go in SceneObjects.ToArray())
                Object.DestroyImmediate(go);
            SceneObjects.Clear();
            s_ToDestroy.Clear();
            s_Queue.Clear();
            Input.s_Keys.Clear();
            Array.Clear(Input.s_Mouse, 0, 3);
            Array.Clear(Input.s_MouseLastFrame, 0, 3);
            Input.mousePosition = Vector3.zero;
            Input.mouseScrollDelta = Vector2.zero;
            Time.timeSinceLevelLoad = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Event.current = new Event();
            Application.isPlaying = false;
        }

        /// <summary>A GameObject the scene does not hold (a prefab), for Instantiate.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, false);

        /// <summary>Queues the user's input for the GUI control with this label: null is a press.</summary>
        public static void Queue(string label, object value = null) => s_Queue.Add(new KeyValuePair<string, object>(label, value));

        public static int QueuedCount => s_Queue.Count;

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.s_Keys.Add(key); else Input.s_Keys.Remove(key);
        }

        public static void SetMouse(int button, bool down, Vector3 position)
        {
            Input.s_Mouse[button] = down;
            Input.mousePosition = position;
        }

        public static void SetScroll(Vector2 delta) => Input.mouseScrollDelta = delta;

        /// <summary>Plays one frame of the scene.</summary>
        public static void PlayFrame()
        {
            Time.deltaTime = Time.unscaledDeltaTime = frameTime;
            Time.timeSinceLevelLoad += frameTime;

            var behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(Runs).ToArray();
            foreach (var b in behaviours.Where(b => !b.m_Started))
            {
                b.m_Started = true;
                Lifecycle.Call(b, "Start");
            }
            foreach (var b in behaviours.Where(b => b))
                Lifecycle.Call(b, "Update");
            foreach (var b in behaviours.Where(b => b))
                GUIPass(() => Lifecycle.Call(b, "OnGUI"));
            Event.current = new Event();

            foreach (var obj in s_ToDestroy.ToArray())
                obj.DestroyNow();
            s_ToDestroy.Clear();
            Array.Copy(Input.s_Mouse, Input.s_MouseLastFrame, 3);
        }

        /// <summary>One GUI pass, as Unity runs OnGUI or an editor window: an ExitGUIException ends it.</summary>
        public static void RunGUI(Action onGUI)
        {
            GUIPass(onGUI);
            Event.current = new Event();
        }

        private static void GUIPass(Action onGUI)
        {
            GUI.BeginPass();
            try
            {
                onGUI();
            }
            catch (ExitGUIException)
            {
            }
        }

        private static bool Runs(MonoBehaviour b)
        {
            return b.enabled && (Application.isPlaying || b.GetType().GetCustomAttribute<ExecuteInEditMode>() != null);
        }

        internal static void DestroyLater(Object obj) => s_ToDestroy.Add(obj);

        /// <summary>Takes the first queued input for this label that the control accepts.</summary>
        internal static bool TryTake(string label, Func<object, bool> accepts, out object value)
        {
            value = null;
            if (label == null) return false;
            for (int i = 0; i < s_Queue.Count; i++)
            {
                if (s_Queue[i].Key == label && accepts(s_Queue[i].Value))
                {
                    value = s_Queue[i].Value;
                    s_Queue.RemoveAt(i);
                    GUI.changed = true;
                    return true;
                }
            }
            return false;
        }
    }
}
