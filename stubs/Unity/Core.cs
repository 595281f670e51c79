// Stand-in for Unity's object model (UnityEngine): objects that compare equal to null once
// destroyed, game objects with their components and transforms, Instantiate copying a hierarchy
// as Unity does, the lifecycle (Awake, OnEnable, Start, Update, OnDisable, OnDestroy),
// coroutines, Time and Input. StandInEngine.RunFrame is the stand-in's frame: the host calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Lifecycle holds one global list of components: Register adds to it and DestroyComponent
    /// removes from it. Changes to activity, enabled state, parents and new components call
    /// Lifecycle.Refresh, which sends Awake, OnEnable and OnDisable. RunFrame and the Find methods
    /// read that same list, and Instantiate goes through CopyHierarchy and then Serialization
    /// before that same Refresh.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Object
    {
        private static int s_nextId;

        [NonSerialized] internal int m_instanceId = ++s_nextId;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] private string m_name = "";

        public virtual string name
        {
            get => m_name;
            set => m_name = value ?? "";
        }

        /// <summary>
        /// Gives the short type name, as in "Cube (GameObject)", whereas Unity writes the full type
        /// name, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => m_instanceId;

        private static bool IsNull(Object o) => o is null || o.m_destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        // ------------------------------------------------------------------ instantiate

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, (position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, (position, rotation));
        }

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? placement)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return CloneAsset(original);
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    Serialization.CopyFields(from, pair.Value, map);
                }
            }

            Transform root = copy.transform;
            Transform sourceRoot = source.transform;
            if (placement.HasValue)
            {
                root.SetParentSilently(parent, false);
                root.position = placement.Value.Item1;
                root.rotation = placement.Value.Item2;
            }
            else if (parent != null)
            {
                if (worldPositionStays)
                {
                    Vector3 position = sourceRoot.position;
                    Quaternion rotation = sourceRoot.rotation;
                    root.SetParentSilently(parent, false);
                    root.position = position;
                    root.rotation = rotation;
                }
                else
                {
                    root.SetParentSilently(parent, false);
                }
            }
            else
            {
                root.localPosition = sourceRoot.position;
                root.localRotation = sourceRoot.rotation;
            }

            Lifecycle.Refresh(copy);
            return original is Component ? map[original] : copy;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            bool rect = source.transform is RectTransform;
            var copy = new GameObject(source.name, rect);
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            source.transform.CopyLocalTo(copy.transform);

            foreach (Component component in source.ComponentList)
            {
                if (component is Transform) continue;
                Component made = copy.AttachSilently(component.GetType());
                map[component] = made;
            }

            foreach (Transform child in source.transform.ChildList)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParentSilently(copy.transform, false);
            }
            return copy;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = ScriptableObject.CreateInstance(original.GetType());
                Serialization.CopyFields(original, copy, null);
            }
            else
            {
                copy = Serialization.ShallowCopy(original);
            }
            copy.m_destroyed = false;
            copy.m_instanceId = ++s_nextId;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // ------------------------------------------------------------------ destroy

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>Takes effect at the end of the frame, or once the delay has passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Lifecycle.ScheduleDestroy(obj, Time.time + Math.Max(0f, t));
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            Lifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // There is a single scene, never unloaded.
        }

        // ------------------------------------------------------------------ find

        /// <summary>The live components of a type: on active objects, not destroyed.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            // Only registered components are searched here. Asking for GameObject or a
            // ScriptableObject type therefore always gives an empty array, whereas Unity also
            // returns the loaded objects of those types.
            foreach (Component component in Lifecycle.AllComponents())
            {
                if (component is T typed && !component.m_destroyed && component.gameObject.activeInHierarchy)
                {
                    found.Add(typed);
                }
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] private readonly List<Component> m_components = new List<Component>();
        [NonSerialized] private bool m_activeSelf = true;
        [NonSerialized] private Transform m_transform;

        public int layer { get; set; }
        /// <summary>
        /// This stub takes any string as a tag and any int as a layer, while Unity throws for a tag
        /// that is not defined and refuses a layer outside 0 to 31.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
            Lifecycle.Refresh(this);
        }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in components)
            {
                if (type == typeof(RectTransform) || type == typeof(Transform)) continue;
                AttachSilently(type);
            }
            Lifecycle.Refresh(this);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.Attach(this);
            m_components.Add(m_transform);
            Lifecycle.Register(m_transform);
        }

        internal List<Component> ComponentList => m_components;

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.m_activeSelf) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            Lifecycle.Refresh(this);
        }

        internal void SetActiveSilently(bool value) => m_activeSelf = value;

        internal Component AttachSilently(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            m_components.Add(component);
            Lifecycle.Register(component);
            return component;
        }

        internal void Detach(Component component) => m_components.Remove(component);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = AttachSilently(componentType);
            Lifecycle.Refresh(this);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T typed && !component.m_destroyed) return typed;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_components)
            {
                if (type.IsInstanceOfType(component) && !component.m_destroyed) return component;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component component in m_components)
            {
                if (component is T typed && !component.m_destroyed) found.Add(typed);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>Depth first, this object first; inactive objects only when asked for.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component component in go.m_components)
            {
                if (component is T typed && !component.m_destroyed) found.Add(typed);
            }
            foreach (Transform child in go.m_transform.ChildList)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>The live root object of that name, or a path below it.</summary>
        public static GameObject Find(string name)
        {
            foreach (Component component in Lifecycle.AllComponents())
            {
                // Only root objects are matched by the first name here, so a plain name never
                // finds a child. Unity's GameObject.Find matches an active object of that name at
                // any depth.
                if (component is Transform t && t.parent == null && !t.m_destroyed && t.gameObject.activeInHierarchy)
                {
                    string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                    if (t.name != parts[0]) continue;
                    if (parts.Length == 1) return t.gameObject;
                    Transform below = t.Find(parts[1]);
                    if (below != null) return below.gameObject;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] private GameObject m_gameObject;

        internal void Attach(GameObject owner) => m_gameObject = owner;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject == null ? null : m_gameObject.transform;

        public override string name
        {
            get => m_gameObject == null ? base.name : m_gameObject.name;
            set
            {
                if (m_gameObject == null) base.name = value;
                else m_gameObject.name = value;
            }
        }

        public string tag
        {
            get => m_gameObject.tag;
            set => m_gameObject.tag = value;
        }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject != null) Lifecycle.Refresh(gameObject);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_onEnabled;
        [NonSerialized] internal bool m_started;
        [NonSerialized] internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts here even when the object is inactive, whereas Unity refuses to
            // start it and logs an error.
            var coroutine = new Coroutine(this, routine);
            m_coroutines.Add(coroutine);
            // Unity runs a coroutine up to its first yield at once.
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.m_done = true;
            m_coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in m_coroutines) coroutine.m_done = true;
            m_coroutines.Clear();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            // Only the constructor runs here, whereas Unity's CreateInstance also calls the new
            // instance's Awake and OnEnable.
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>A routine stepped once a frame; a yielded routine runs within it until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Step()
        {
            if (m_done) return;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                if (!top.MoveNext())
                {
                    m_stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                // Any yielded value other than an IEnumerator resumes on the next frame here,
                // including a Coroutine and any other YieldInstruction. Unity instead waits for a
                // yielded Coroutine to finish.
                return;
            }
            m_done = true;
            m_owner.m_coroutines.Remove(this);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    // The digit keys follow each other: the hotbar reads Alpha0 + its slot's number.
    public enum KeyCode
    {
        Escape = 1,
        Alpha0 = 10, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    public static class Debug
    {
        public static void LogException(Exception exception)
        {
            StandInEngine.Exceptions.Add(exception);
            System.Console.Error.WriteLine(exception);
        }
    }

    /// <summary>
    /// The stand-in's own controls, which the real engine has no counterpart for: running a frame,
    /// pressing keys, and the exceptions that scripts threw (Unity logs and goes on).
    /// </summary>
    public static class StandInEngine
    {
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>The key reads as pressed during the next frame only.</summary>
        public static void PressKey(KeyCode key) => Input.Pressed.Add(key);

        /// <summary>
        /// One frame of dt seconds: the clock advances, Start runs before a script's first
        /// Update, then FixedUpdate and Update, coroutines and LateUpdate; the destroys due
        /// happen at the end.
        /// </summary>
        public static void RunFrame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;

            List<MonoBehaviour> behaviours = Lifecycle.LiveBehaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.m_started && Lifecycle.IsRunning(behaviour))
                {
                    behaviour.m_started = true;
                    Lifecycle.Call(behaviour, "Start");
                }
            }
            // FixedUpdate runs exactly once per RunFrame, whatever dt is, whereas Unity calls it
            // on a fixed timestep, zero or several times in a frame.
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Lifecycle.IsRunning(behaviour)) Lifecycle.Call(behaviour, "FixedUpdate");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Lifecycle.IsRunning(behaviour)) Lifecycle.Call(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.m_destroyed || !behaviour.gameObject.activeInHierarchy) continue;
                foreach (Coroutine coroutine in behaviour.m_coroutines.ToArray())
                {
                    try
                    {
                        coroutine.Step();
                    }
                    catch (Exception e)
                    {
                        coroutine.m_done = true;
                        behaviour.m_coroutines.Remove(coroutine);
                        Debug.LogException(e);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Lifecycle.IsRunning(behaviour)) Lifecycle.Call(behaviour, "LateUpdate");
            }
            Lifecycle.RunDueDestroys();
            Input.Pressed.Clear();
        }

        public static void RunFrames(int count, float dt)
        {
            for (int i = 0; i < count; i++) RunFrame(dt);
        }
    }

    /// <summary>Registry of the components and the calls of their lifecycle messages.</summary>
    internal static class Lifecycle
    {
        private static readonly List<Component> s_components = new List<Component>();
        private static readonly List<(Object target, float time)> s_pendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(Component component) => s_components.Add(component);

        internal static List<Component> AllComponents() => new List<Component>(s_components);

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            var live = new List<MonoBehaviour>();
            foreach (Component component in s_components)
            {
                if (component is MonoBehaviour behaviour && IsRunning(behaviour)) live.Add(behaviour);
            }
            return live;
        }

        internal static bool IsRunning(MonoBehaviour behaviour)
        {
            return !behaviour.m_destroyed && behaviour.enabled && behaviour.m_awoken && behaviour.gameObject.activeInHierarchy;
        }

        /// <summary>Brings every script under root in line with whether it is now live and enabled.</summary>
        internal static void Refresh(GameObject root)
        {
            if (root == null) return;
            bool live = root.activeInHierarchy;
            foreach (Component component in root.ComponentList.ToArray())
            {
                if (!(component is MonoBehaviour behaviour) || behaviour.m_destroyed) continue;
                if (live && !behaviour.m_awoken)
                {
                    behaviour.m_awoken = true;
                    Call(behaviour, "Awake");
                }
                if (behaviour.m_destroyed) continue;
                bool shouldBeEnabled = live && behaviour.enabled;
                if (shouldBeEnabled && !behaviour.m_onEnabled)
                {
                    behaviour.m_onEnabled = true;
                    Call(behaviour, "OnEnable");
                }
                else if (!shouldBeEnabled && behaviour.m_onEnabled)
                {
                    behaviour.m_onEnabled = false;
                    Call(behaviour, "OnDisable");
                }
            }
            if (root.transform == null) return;
            foreach (Transform child in root.transform.ChildList.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        internal static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = Message(behaviour.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo Message(Type type, string message)
        {
            if (s_messages.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            s_messages[(type, message)] = found;
            return found;
        }

        internal static void ScheduleDestroy(Object target, float time)
        {
            s_pendingDestroys.Add((target, time));
        }

        internal static void RunDueDestroys()
        {
            foreach ((Object target, float time) in s_pendingDestroys.ToArray())
            {
                if (time > Time.time) continue;
                s_pendingDestroys.Remove((target, time));
                if (!target.m_destroyed) DestroyNow(target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target is GameObject go)
            {
                DestroyTree(go);
                Transform parent = go.transform.parent;
                if (parent != null) parent.ChildList.Remove(go.transform);
            }
            else if (target is Transform)
            {
                throw new UnityException("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (target is Component component)
            {
                DestroyComponent(component);
                component.gameObject.Detach(component);
            }
            else
            {
                target.m_destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.ChildList.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component component in go.ComponentList.ToArray())
            {
                DestroyComponent(component);
            }
            go.m_destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component.m_destroyed) return;
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.m_onEnabled)
                {
                    behaviour.m_onEnabled = false;
                    Call(behaviour, "OnDisable");
                }
                if (behaviour.m_awoken) Call(behaviour, "OnDestroy");
                behaviour.StopAllCoroutines();
            }
            component.m_destroyed = true;
            s_components.Remove(component);
        }
    }

    /// <summary>
    /// Copies what Unity serializes: public fields and [SerializeField] ones, of serializable
    /// types. References into the copied hierarchy go to the copies; references outside it stay;
    /// plain [Serializable] classes, lists and arrays are copied by value.
    /// </summary>
    internal static class Serialization
    {
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly MethodInfo s_memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object ShallowCopy(Object original) => (Object)s_memberwiseClone.Invoke(original, null);

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in SerializedFields(from.GetType()))
            {
                object value = Copy(field.GetValue(from), field.FieldType, map);
                if (!ReferenceEquals(value, Skip)) field.SetValue(to, value);
            }
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out List<FieldInfo> fields)) return fields;
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized) continue;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    fields.Add(field);
                }
            }
            s_fields[type] = fields;
            return fields;
        }

        private static readonly Dictionary<Type, bool> s_holdsReferences = new Dictionary<Type, bool>();

        /// <summary>Whether a struct holds anything but plain values, at any depth.</summary>
        private static bool HoldsReferences(Type type)
        {
            if (s_holdsReferences.TryGetValue(type, out bool holds)) return holds;
            s_holdsReferences[type] = false;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type f = field.FieldType;
                if (f.IsPrimitive || f.IsEnum) continue;
                if (!f.IsValueType || HoldsReferences(f))
                {
                    holds = true;
                    break;
                }
            }
            s_holdsReferences[type] = holds;
            return holds;
        }

        private static object Copy(object value, Type declared, Dictionary<Object, Object> map)
        {
            // A null field of a plain serializable class stays null in the copy here, whereas
            // Unity's serializer fills such a field with a new default instance.
            if (value == null) return null;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
            if (value is Object unityObject)
            {
                return map != null && map.TryGetValue(unityObject, out Object mapped) ? mapped : unityObject;
            }
            if (value is Delegate) return Skip;
            if (type.IsArray)
            {
                var source = (Array)value;
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object item = Copy(source.GetValue(i), element, map);
                    copy.SetValue(ReferenceEquals(item, Skip) ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var source = (IList)value;
                var copy = (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                foreach (object item in source)
                {
                    object copied = Copy(item, element, map);
                    copy.Add(ReferenceEquals(copied, Skip) ? null : copied);
                }
                return copy;
            }
            if (type.IsValueType)
            {
                object boxed = value;
                // The whole struct is copied here, private fields without [SerializeField]
                // included. Unity copies only a struct's serialized fields and leaves the others
                // at their defaults.
                if (!HoldsReferences(type)) return value;
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object item = Copy(field.GetValue(boxed), field.FieldType, map);
                    field.SetValue(copy, ReferenceEquals(item, Skip) ? null : item);
                }
                return copy;
            }
            if (type.IsSerializable && !type.IsGenericType)
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map);
                return copy;
            }
            return Skip;
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] private Transform m_parent;
        [NonSerialized] private readonly List<Transform> m_children = new List<Transform>();
        [NonSerialized] private Vector3 m_localPosition = Vector3.zero;
        [NonSerialized] private Quaternion m_localRotation = Quaternion.identity;
        [NonSerialized] private Vector3 m_localScale = Vector3.one;

        internal List<Transform> ChildList => m_children;

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_localRotation;
            set => m_localRotation = value;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        private static float Divide(float value, float by) => by == 0f ? 0f : value / by;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            SetParentSilently(p, false);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            Lifecycle.Refresh(gameObject);
        }

        internal void SetParentSilently(Transform p, bool unused)
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
        }

        internal virtual void CopyLocalTo(Transform other)
        {
            other.m_localPosition = m_localPosition;
            other.m_localRotation = m_localRotation;
            other.m_localScale = m_localScale;
        }

        /// <summary>A child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.name == part && !child.m_destroyed)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == p) return true;
            }
            return false;
        }

        public IEnumerator GetEnumerator() => new List<Transform>(m_children).GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        [NonSerialized] private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        [NonSerialized] private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        [NonSerialized] private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] private Vector2 m_sizeDelta = new Vector2(100f, 100f);
        [NonSerialized] private Vector2 m_anchoredPosition = Vector2.zero;

        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set => m_anchoredPosition = value; }

        public Vector2 offsetMin
        {
            get => m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_sizeDelta -= offset;
                m_anchoredPosition += Vector2.Scale(offset, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_sizeDelta += offset;
                m_anchoredPosition += Vector2.Scale(offset, m_pivot);
            }
        }

        /// <summary>The rectangle around the pivot, as large as sizeDelta.</summary>
        public Rect rect => new Rect(-m_pivot.x * m_sizeDelta.x, -m_pivot.y * m_sizeDelta.y, m_sizeDelta.x, m_sizeDelta.y);

        internal override void CopyLocalTo(Transform other)
        {
            base.CopyLocalTo(other);
            var rect = (RectTransform)other;
            rect.m_anchorMin = m_anchorMin;
            rect.m_anchorMax = m_anchorMax;
            rect.m_pivot = m_pivot;
            rect.m_sizeDelta = m_sizeDelta;
            rect.m_anchoredPosition = m_anchoredPosition;
        }
    }
}
