// Stand-in for the Unity engine (a host, not rebuilt): its object model. Objects, ScriptableObjects,
// GameObjects and components, with Unity's lifecycle calls made by reflection and destroyed objects
// comparing equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ExecuteInEditMode : Attribute { }

    public class Object
    {
        private static int s_NextId = 1;
        private static readonly Dictionary<int, WeakReference<Object>> s_Objects = new Dictionary<int, WeakReference<Object>>();

        private readonly int m_InstanceId;
        private string m_Name = "";
        internal bool m_Destroyed;

        public Object()
        {
            m_InstanceId = s_NextId++;
            s_Objects[m_InstanceId] = new WeakReference<Object>(this);
        }

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public int GetInstanceID() => m_InstanceId;

        internal static Object FindByInstanceId(int id)
        {
            return s_Objects.TryGetValue(id, out var reference) && reference.TryGetTarget(out var obj) ? obj : null;
        }

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => m_InstanceId;
        public override string ToString() => m_Name + " (" + GetType().Name + ")";

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj)
                Host.DestroyLater(obj);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored here, while Unity refuses to destroy an asset unless it
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj)
                obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            if (m_Destroyed)
                return;
            Lifecycle.Call(this, "OnDisable");
            Lifecycle.Call(this, "OnDestroy");
            m_Destroyed = true;
        }

        /// <summary>Copies a GameObject with its components into the scene.</summary>
        public static GameObject Instantiate(GameObject original) => original.Clone();

        /// <summary>The live components of type T on the scene's GameObjects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so FindObjectsOfType<GameObject>() gives an empty
            // array here, while Unity returns the GameObjects themselves.
            return Host.SceneObjects.Where(g => !g.m_Destroyed)
                .SelectMany(g => g.m_Components).Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.AwakeAndEnable(instance);
            return instance;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so setting it calls no OnEnable or OnDisable, while in Unity setting
        /// enabled runs those callbacks.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_InScene;

        /// <summary>A new GameObject in the scene, with its Transform.</summary>
        public GameObject(string name = "New Game Object") : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            Attach(new Transform());
            m_InScene = inScene;
            if (inScene)
                Host.SceneObjects.Add(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public SceneManagement.Scene scene => new SceneManagement.Scene(m_InScene ? 1 : 0);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Serialization.InitializeEmpty(component);
            Attach(component);
            if (m_InScene)
            {
                Lifecycle.AwakeAndEnable(component);
                if (!Application.isPlaying)
                    Lifecycle.Call(component, "Reset");
            }
            return component;
        }

        private void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed)
                    return t;
            return default;
        }

        /// <summary>
        /// Only this GameObject's own components are copied and child transforms are not, while
        /// Unity's Instantiate copies the whole hierarchy below the original.
        /// </summary>
        internal GameObject Clone()
        {
            var copy = new GameObject(name + "(Clone)", true);
            var map = new Dictionary<object, object> { { this, copy }, { transform, copy.transform } };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            var added = new List<Component>();
            foreach (var c in m_Components.Skip(1))
            {
                if (c.m_Destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
                added.Add(cc);
            }
            foreach (var c in m_Components.Skip(1))
                if (map.TryGetValue(c, out var cc))
                    Serialization.CopyFields(c, cc, map);
            foreach (var cc in added)
                Lifecycle.AwakeAndEnable(cc);
            return copy;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed)
                return;
            foreach (var child in transform.m_Children.ToArray())
                child.gameObject.DestroyNow();
            foreach (var c in m_Components)
                c.DestroyNow();
            base.DestroyNow();
            Host.SceneObjects.Remove(this);
        }
    }

    public class Transform : Component
    {
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;
        private Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];

        /// <summary>
        /// World position and rotation are kept but localScale is left unchanged, while Unity also
        /// adjusts the local scale to keep the world scale.
        /// </summary>
        public void SetParent(Transform parent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            position = p;
            rotation = r;
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent ? m_Parent.localToWorldMatrix * local : local;
            }
        }

        public Vector3 position
        {
            get { return m_Parent ? m_Parent.localToWorldMatrix.MultiplyPoint(m_LocalPosition) : m_LocalPosition; }
            set { m_LocalPosition = m_Parent ? m_Parent.localToWorldMatrix.inverse.MultiplyPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return m_Parent ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
            set { m_LocalRotation = m_Parent ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
    }

    /// <summary>Unity's "magic" method calls: by name, from the concrete type up its base types.</summary>
    internal static class Lifecycle
    {
        public static void AwakeAndEnable(object target)
        {
            Call(target, "Awake");
            Call(target, "OnEnable");
        }

        public static bool Call(object target, string method)
        {
            for (var type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (info != null)
                {
                    try
                    {
                        info.Invoke(target, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>Which fields Unity's serializer keeps, and copying them as Instantiate does.</summary>
    internal static class Serialization
    {
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && !(typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
                        fields.Add(f);
                }
            }
            fields.Reverse();
            return fields;
        }

        /// <summary>
        /// Only null strings, arrays and List&lt;T&gt; fields are filled, while Unity also creates
        /// instances for fields of serializable class types.
        /// </summary>
        public static void InitializeEmpty(object target)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                if (f.FieldType == typeof(string))
                    f.SetValue(target, "");
                else if (f.FieldType.IsArray)
                    f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(target, Activator.CreateInstance(f.FieldType));
            }
        }

        public static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object && map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            // Values other than arrays, lists and mapped Objects are shared by reference, so a
            // serializable class instance ends up in both the original and the copy, while Unity's
            // Instantiate deep-copies it.
            return value;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && s == this;
        public override int GetHashCode() => m_Handle;
    }
}
