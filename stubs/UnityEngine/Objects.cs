// Stand-in for the Unity engine (UnityEngine): the object model (Object, GameObject, Component,
// Transform, Behaviour, MonoBehaviour, ScriptableObject, renderers) with Unity's null rule and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId;
        private readonly int m_InstanceId = ++s_NextInstanceId;
        private string m_Name = string.Empty;
        internal bool m_Destroyed;

        public string name { get => GetName(); set => SetName(value ?? string.Empty); }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;
        internal static bool IsAlive(Object o) => o is not null && !o.m_Destroyed;

        public int GetInstanceID() => m_InstanceId;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => m_InstanceId;

        /// <summary>Unity's rule: a destroyed object equals null.</summary>
        public static bool operator ==(Object x, Object y) => IsAlive(x) && IsAlive(y) ? ReferenceEquals(x, y) : IsAlive(x) == IsAlive(y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        /// <summary>
        /// Destruction happens during this call: the object compares equal to null and its
        /// OnDisable and OnDestroy have run when the call returns. Unity waits until after the
        /// current Update loop before it destroys the object.
        /// </summary>
        public static void Destroy(Object obj) => Lifecycle.Destroy(obj);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays);

        /// <summary>First component of type T on an active object of the live scene.</summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Lifecycle.LiveComponents().OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Live;
        internal bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true, false)
        {
        }

        internal GameObject(string name, bool live, bool rectTransform)
        {
            this.name = name;
            transform = rectTransform ? new RectTransform() : new Transform();
            transform.m_GameObject = this;
            m_Components.Add(transform);
            m_Live = live;
            if (live)
            {
                s_Roots.Add(this);
            }
        }

        public Transform transform { get; }
        /// <summary>
        /// Any int is stored as given. Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.m_Parent is null || transform.m_Parent.gameObject.activeInHierarchy);

        /// <summary>Part of the live scene (not a prefab), not destroyed and active: gets messages, runs coroutines.</summary>
        internal bool IsRunning => m_Live && !m_Destroyed && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf != value)
            {
                Lifecycle.ChangeHierarchy(this, () => m_ActiveSelf = value);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError($"AddComponent: cannot add '{componentType}' to '{name}'");
                return null;
            }

            // RequireComponent and DisallowMultipleComponent attributes on the type are ignored.
            // Unity adds the required components first and refuses a second copy of a disallowed
            // one.
            var component = (Component)Serializer.New(componentType);
            component.m_GameObject = this;
            m_Components.Add(component);
            Serializer.Init(component);
            if (IsRunning && component is MonoBehaviour behaviour)
            {
                behaviour.Activate();
            }

            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.Find(c => IsAlive(c) && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => m_Components.Where(IsAlive).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Lifecycle.Subtree(this).Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string GetName() => m_GameObject is null ? base.GetName() : m_GameObject.name;

        internal override void SetName(string value)
        {
            if (m_GameObject is null)
            {
                base.SetName(value);
            }
            else
            {
                m_GameObject.name = value;
            }
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>World position = parent's world position + localPosition (no rotation or scale maths).</summary>
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public int childCount => m_Children.Count;

        public Vector3 position
        {
            get => m_Parent is null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
            set => m_LocalPosition = m_Parent is null ? value : value - m_Parent.position;
        }

        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException. Unity throws a
        /// UnityException that reports the child as out of bounds.
        /// </summary>
        public Transform GetChild(int index) => m_Children[index];

        /// <summary>Child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.m_Children.Find(child => child.name == part);
                if (current is null)
                {
                    return null;
                }
            }

            return current;
        }
    }

    /// <summary>anchoredPosition3D is the localPosition; the anchors are kept as set; no layout maths.</summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField] internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        public bool isActiveAndEnabled => m_Enabled && m_GameObject is not null && m_GameObject.IsRunning;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }

                m_Enabled = value;
                if (this is MonoBehaviour behaviour && m_GameObject is not null && m_GameObject.IsRunning)
                {
                    if (value)
                    {
                        behaviour.Activate();
                    }
                    else
                    {
                        behaviour.Deactivate();
                    }
                }
            }
        }
    }

    /// <summary>Messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnGUI) are found by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_OnEnableCalled;
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null || !IsAlive(this) || m_GameObject is null || !m_GameObject.IsRunning)
            {
                Debug.LogError($"Coroutine couldn't be started on '{name}': " + (routine == null ? "the routine is null" : "the game object is inactive (or not in the scene)"));
                return null;
            }

            return Scheduler.Start(routine, this);
        }

        /// <summary>The object became live and active, or this behaviour got enabled: Awake once, then OnEnable.</summary>
        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Send(this, "Awake");
            }

            if (!m_OnEnableCalled && isActiveAndEnabled)
            {
                m_OnEnableCalled = true;
                Messages.Send(this, "OnEnable");
                if (!m_Started)
                {
                    PlayerLoop.QueueStart(this);
                }
            }
        }

        internal void Deactivate()
        {
            if (m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                Messages.Send(this, "OnDisable");
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"CreateInstance: '{type}' is not a concrete ScriptableObject");
                return null;
            }

            var instance = (ScriptableObject)Serializer.New(type);
            Serializer.Init(instance);
            Messages.Send(instance, "Awake");
            Messages.Send(instance, "OnEnable");
            return instance;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal string m_SortingLayerName = "Default";
        [SerializeField] internal int m_SortingOrder;
        [SerializeField] internal Material m_Material;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        /// <summary>
        /// Both getter and setter use the shared field directly. In Unity, reading material gives
        /// this renderer its own copy of the material, and only sharedMaterial returns the shared
        /// one.
        /// </summary>
        public Material material { get => m_Material; set => m_Material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] internal Sprite m_Sprite;
        [SerializeField] internal Color m_Color = Color.white;
        [SerializeField] internal bool m_FlipX;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
    }

    /// <summary>Placeholder art: only a name.</summary>
    public sealed class Sprite : Object;

    /// <summary>Placeholder: only a name.</summary>
    public class Material : Object;

    /// <summary>The component tilemaps sit under (cells of 1 x 1 x 1).</summary>
    public class Grid : Behaviour;

    [Serializable]
    public struct Keyframe(float time, float value)
    {
        public float time = time;
        public float value = value;
    }

    /// <summary>Keys evaluated with linear interpolation, clamped at both ends. JSON: {"keys":[{"time":0,"value":0},...]}.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys = Array.Empty<Keyframe>();

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = (Keyframe[])(value ?? Array.Empty<Keyframe>()).Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>
        /// Keys are joined by straight lines here. Unity interpolates with each key's tangents, so
        /// between keys a real curve can give other values.
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0f;
            }

            int i = Array.FindIndex(m_Keys, k => k.time >= time);
            if (i <= 0)
            {
                return m_Keys[i < 0 ? m_Keys.Length - 1 : 0].value;
            }

            Keyframe a = m_Keys[i - 1];
            Keyframe b = m_Keys[i];
            return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
        }
    }

    /// <summary>Sorting layers: "Default" (id 0) plus every name asked for, registered on first use.</summary>
    public struct SortingLayer
    {
        private static readonly List<string> s_Names = new List<string> { "Default" };

        public int id { get; private set; }
        public string name => s_Names[id];
        public static SortingLayer[] layers => s_Names.ConvertAll(n => new SortingLayer { id = s_Names.IndexOf(n) }).ToArray();

        /// <summary>
        /// An unknown name adds a new layer here, and the id is the layer's list index. In Unity
        /// the layers come from the project settings, and ids are unique numbers kept apart from
        /// the layer order.
        /// </summary>
        public static int NameToID(string name)
        {
            if (!string.IsNullOrEmpty(name) && !s_Names.Contains(name))
            {
                s_Names.Add(name);
            }

            return string.IsNullOrEmpty(name) ? 0 : s_Names.IndexOf(name);
        }
    }

    /// <summary>Finds messages by name (private or public, base classes included) and sends them.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            if (!s_Methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                s_Methods[(type, message)] = method;
            }

            return method;
        }

        /// <summary>Calls the message if the object has it; an exception is logged, as Unity does.</summary>
        internal static object Send(Object target, string message)
        {
            try
            {
                return Find(target.GetType(), message)?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }
    }

    /// <summary>Keeps the live scene consistent: OnEnable/OnDisable on changes, OnDestroy on destruction.</summary>
    internal static class Lifecycle
    {
        internal static List<GameObject> Subtree(GameObject root)
        {
            var result = new List<GameObject> { root };
            for (int i = 0; i < result.Count; i++)
            {
                result.AddRange(result[i].transform.m_Children.ConvertAll(t => t.gameObject));
            }

            return result;
        }

        /// <summary>Every component on an active object of the live scene.</summary>
        internal static List<Component> LiveComponents() =>
            GameObject.s_Roots.ToArray().SelectMany(Subtree).Where(go => go.IsRunning).SelectMany(go => go.m_Components.Where(Object.IsAlive)).ToList();

        /// <summary>Applies a change to activity or parenting, then activates or deactivates where it changed.</summary>
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            List<GameObject> subtree = Subtree(root);
            List<bool> before = subtree.ConvertAll(go => go.IsRunning);
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                bool now = subtree[i].IsRunning;
                foreach (MonoBehaviour behaviour in now == before[i] ? [] : subtree[i].m_Components.OfType<MonoBehaviour>().ToList())
                {
                    if (now && Object.IsAlive(behaviour))
                    {
                        behaviour.Activate();
                    }
                    else if (Object.IsAlive(behaviour))
                    {
                        behaviour.Deactivate();
                        Scheduler.StopAll(behaviour);
                    }
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }

            if (obj is Transform t)
            {
                Debug.LogError($"Can't destroy the Transform of '{t.name}': destroy the GameObject instead.");
                return;
            }

            List<GameObject> subtree = obj is GameObject go ? Subtree(go) : new List<GameObject>();
            List<Component> components = obj is Component single ? new List<Component> { single } : subtree.SelectMany(g => g.m_Components).ToList();
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
            {
                behaviour.Deactivate();
                Scheduler.StopAll(behaviour);
            }

            foreach (Component c in components)
            {
                if (c is MonoBehaviour behaviour && behaviour.m_Awoken && !c.m_Destroyed)
                {
                    Messages.Send(behaviour, "OnDestroy");
                }

                c.m_Destroyed = true;
            }

            if (obj is ScriptableObject)
            {
                Messages.Send(obj, "OnDisable");
                Messages.Send(obj, "OnDestroy");
            }

            subtree.ForEach(g => g.m_Destroyed = true);
            obj.m_Destroyed = true;
            if (obj is Component component)
            {
                component.m_GameObject?.m_Components.Remove(component);
            }
            else if (obj is GameObject root)
            {
                root.transform.m_Parent?.m_Children.Remove(root.transform);
                root.transform.m_Parent = null;
                GameObject.s_Roots.Remove(root);
            }
        }
    }
}
