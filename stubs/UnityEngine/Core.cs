// Plain stand-in of the Unity engine written for this project: objects, hierarchy, messages, copies, frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050 // the engine decides by [Serializable] / [NonSerialized], as its serializer does

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class Object
    {
        static int s_NextId;
        internal static readonly List<Object> s_All = new List<Object>();
        readonly int m_InstanceID;
        string m_Name = "";
        internal bool m_Destroyed;

        public Object() { m_InstanceID = ++s_NextId; s_All.Add(this); }

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value ?? ""; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { return other is Object o ? Same(this, o) : other == null && IsNull(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        static bool Same(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator ==(Object x, Object y) { return Same(x, y); }
        public static bool operator !=(Object x, Object y) { return !Same(x, y); }

        // Copy of an asset (no GameObject/Component); engine assets with inner state override it.
        internal virtual Object CloneObject()
        {
            var copy = (Object)Engine.Create(GetType());
            Engine.CopyFields(this, copy, null);
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, true, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Clone(original, null, true, position, rotation); }

        /// <summary>
        /// Destroy acts at once here, the same as DestroyImmediate: OnDisable and OnDestroy run,
        /// and the object compares equal to null straight away, unlike Unity, which waits until the
        /// end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DestroyImmediate(Object obj) { Engine.Destroy(obj); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_Dying;
        int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { this.name = name; Attach(new Transform()); }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        /// <summary>
        /// Any int is kept here, unlike Unity, which rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (var t = transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.Refresh(this);
        }

        internal void Attach(Component c) { c.m_GameObject = this; m_Components.Add(c); }

        // A Transform is swapped for a RectTransform the way the engine does when a UI part needs one.
        internal void ReplaceTransform(Transform nt)
        {
            var old = transform;
            nt.m_GameObject = this;
            nt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = nt;
            foreach (var ch in old.m_Children) { ch.m_Parent = nt; nt.m_Children.Add(ch); }
            old.m_Children.Clear();
            nt.localPosition = old.localPosition;
            nt.localRotation = old.localRotation;
            nt.localScale = old.localScale;
            m_Components[0] = nt;
            old.m_Destroyed = true;
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed || componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: invalid component type " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform(new RectTransform());
                return componentType.IsInstanceOfType(transform) ? transform : null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Engine.Create(componentType);
            Attach(c);
            Engine.UpdateState(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var res = new List<T>();
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) res.Add(t);
            return res.ToArray();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var res = new List<T>();
            CollectChildren(this, includeInactive, res);
            return res.ToArray();
        }
        static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> res)
        {
            if (go.m_Destroyed || !includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components) if (!c.m_Destroyed && c is T t) res.Add(t);
            foreach (var ch in go.transform.m_Children.ToArray()) CollectChildren(ch.m_GameObject, includeInactive, res);
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var res = new List<T>();
            for (var t = transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    foreach (var c in t.m_GameObject.m_Components) if (!c.m_Destroyed && c is T x) res.Add(x);
            return res.ToArray();
        }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            var all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : null; } }
        internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }
        internal virtual void SetLocalPosition(Vector3 v) { m_LocalPosition = v; }
        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public int childCount { get { return m_Children.Count; } }
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true; return false; }
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent != null && parent.IsChildOf(this)) { Debug.LogError("SetParent: a transform cannot be its own ancestor"); return; }
            Vector3 wp = position, ls = lossyScale;
            Quaternion wr = rotation;
            SetParentQuiet(parent);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = m_Parent == null ? ls : Engine.Div(ls, m_Parent.lossyScale);
            }
            Engine.Refresh(m_GameObject);
        }
        internal void SetParentQuiet(Transform parent)
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            return Engine.Div(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
        }

        // Path "a/b/c" through direct children, first match per step.
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var ch in cur.m_Children) if (!ch.m_Destroyed && ch.name == part) { next = ch; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled == value) return; m_Enabled = value; Engine.UpdateState(this); }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_OnEnabled, m_Started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Engine.Create(type);
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }

    // The frame loop of the host (contract): one call is one frame.
    public static class EngineLoop
    {
        public static event Action OnReset;

        public static void Frame(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Object.s_All.RemoveAll(o => o.m_Destroyed);
            var live = new List<MonoBehaviour>();
            foreach (var o in Object.s_All.ToArray())
                if (o is GameObject go && go.transform.m_Parent == null) Engine.CollectLive(go, live);
            foreach (var mb in live)
                if (mb.m_OnEnabled && !mb.m_Destroyed && !mb.m_Started) { mb.m_Started = true; Engine.Send(mb, "Start"); }
            // Each message runs exactly once per call, so FixedUpdate is tied to the frame, unlike
            // Unity, which runs FixedUpdate zero or more times per frame on its own fixed
            // timestep.
            foreach (var msg in new[] { "FixedUpdate", "Update", "LateUpdate" })
            {
                foreach (var mb in live)
                    if (mb.m_OnEnabled && mb.m_Started && !mb.m_Destroyed) Engine.Send(mb, msg);
            }
        }

        public static void Reset()
        {
            foreach (var o in Object.s_All.ToArray())
                if (o is GameObject go && go.transform.m_Parent == null) Engine.Destroy(go);
            foreach (var o in Object.s_All.ToArray()) o.m_Destroyed = true;
            Object.s_All.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Random.InitState(0);
            OnReset?.Invoke();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0 at start and again on reset, so every run gives the same sequence, unlike
        /// Unity, which picks a random seed at startup.
        /// </summary>
        static System.Random s_Rng = new System.Random(0);
        public static void InitState(int seed) { s_Rng = new System.Random(seed); }
        /// <summary>
        /// NextDouble never returns 1, so values lie from 0 inclusive to 1 exclusive, unlike
        /// Unity's Random.value, which can also return 1.
        /// </summary>
        public static float value { get { return (float)s_Rng.NextDouble(); } }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            var h = logMessageReceived;
            // Handlers always get an empty stack trace here, unlike Unity, which passes the call
            // stack for errors and exceptions.
            if (h != null) h(text, "", type);
            else Console.WriteLine(text);
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message) { Application.Log(LogType.Warning, message); }
        public static void LogError(object message) { Application.Log(LogType.Error, message); }
        public static void LogException(Exception exception) { Application.Log(LogType.Exception, exception); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var res = new List<T>();
            foreach (var o in Object.s_All.ToArray()) if (!o.m_Destroyed && o is T t) res.Add(t);
            return res.ToArray();
        }
    }

    // The engine's inner work: creation, messages, activation, copies, destruction.
    internal static class Engine
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly object Skip = new object();

        internal static object Create(Type t)
        {
            try
            {
                return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
        }

        internal static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        // ---- messages ----
        static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var mi)) return mi;
                for (var t = type; t != null && t.Assembly != typeof(Object).Assembly && mi == null; t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) { mi = m; break; }
                s_Methods[(type, name)] = mi;
                return mi;
            }
        }

        internal static void Send(Object target, string method)
        {
            var mi = FindMethod(target.GetType(), method);
            if (mi == null) return;
            try { mi.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // ---- activation ----
        internal static void UpdateState(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject == null || c.m_GameObject.m_Dying) return;
            bool active = c.m_GameObject.activeInHierarchy;
            if (c is MonoBehaviour mb)
            {
                if (active && !mb.m_Awoken)
                {
                    mb.m_Awoken = true;
                    Send(mb, "Awake");
                    if (mb.m_Destroyed) return;
                    active = mb.m_GameObject.activeInHierarchy;
                }
                bool en = active && mb.m_Awoken && mb.enabled;
                if (en && !mb.m_OnEnabled) { mb.m_OnEnabled = true; Send(mb, "OnEnable"); }
                else if (!en && mb.m_OnEnabled) { mb.m_OnEnabled = false; Send(mb, "OnDisable"); }
            }
        }

        // Brings every component under go in line with its active state (Awake, OnEnable, OnDisable).
        internal static void Refresh(GameObject go)
        {
            if (go == null || go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray()) UpdateState(c);
            foreach (var ch in go.transform.m_Children.ToArray()) Refresh(ch.m_GameObject);
        }

        internal static void CollectLive(GameObject go, List<MonoBehaviour> live)
        {
            if (go.m_Destroyed || !go.m_ActiveSelf) return;
            foreach (var c in go.m_Components) if (c is MonoBehaviour mb && mb.m_OnEnabled) live.Add(mb);
            foreach (var ch in go.transform.m_Children.ToArray()) CollectLive(ch.m_GameObject, live);
        }

        // ---- destruction ----
        internal static void Destroy(Object o)
        {
            if (Object.IsNull(o)) return;
            if (o is GameObject go)
            {
                if (go.m_Dying) return;
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (var g in all) g.m_Dying = true;
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray()) Disable(c);
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.m_Awoken) Send(mb, "OnDestroy");
                        c.m_Destroyed = true;
                    }
                    g.m_Destroyed = true;
                }
                go.transform.SetParentQuiet(null);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c)
            {
                Disable(c);
                if (c is MonoBehaviour mb && mb.m_Awoken) Send(mb, "OnDestroy");
                c.m_Destroyed = true;
                // The component leaves the list immediately, so GetComponent stops finding it in
                // the same frame, whereas in Unity it stays until the frame ends.
                c.m_GameObject.m_Components.Remove(c);
            }
            else o.m_Destroyed = true;
        }
        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var ch in go.transform.m_Children) Collect(ch.m_GameObject, all);
        }
        static void Disable(Component c)
        {
            if (c is MonoBehaviour mb) { if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Send(mb, "OnDisable"); } }
        }

        // ---- copies (Instantiate) ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Send(copy, "Awake"); Send(copy, "OnEnable"); }
                return copy;
            }
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
            var t = root.transform;
            if (parent != null) t.SetParentQuiet(parent);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null || worldStays) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            Refresh(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            if (src.transform is RectTransform) go.ReplaceTransform(new RectTransform());
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Create(c.GetType());
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var ch in src.transform.m_Children)
                if (!ch.m_Destroyed) CloneTree(ch.m_GameObject, map).transform.SetParentQuiet(go.transform);
            return go;
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                            list.Add(f);
                return s_Fields[type] = list.ToArray();
            }
        }

        // Copies the serialized fields the way the engine's serializer does (see DESIGN.md).
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                var v = CopyValue(f.GetValue(src), f.FieldType, map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool Copyable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) { var e = t.GetElementType(); return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && Copyable(e); }
            if (IsList(t)) { var e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && Copyable(e); }
            bool marked = (t.Attributes & TypeAttributes.Serializable) != 0;
            if (t.IsValueType) return marked;
            return marked && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System");
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(declared))
            {
                var o = v as Object;
                return (object)o != null && map != null && map.TryGetValue(o, out var m) ? m : v;
            }
            if (declared.IsPrimitive || declared.IsEnum || declared == typeof(string)) return v;
            if (!Copyable(declared) || depth > 10) return Skip;
            // A null array, list or [Serializable] class field is copied as null here, unlike
            // Unity, whose serializer keeps no null for these and gives the clone an empty array
            // or list or a new default instance.
            if (v == null) return null;
            if (declared.IsArray)
            {
                var et = declared.GetElementType();
                var a = (Array)v;
                var r = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), et, map, depth + 1); r.SetValue(e == Skip ? null : e, i); }
                return r;
            }
            if (IsList(declared))
            {
                var et = declared.GetGenericArguments()[0];
                var r = (IList)Activator.CreateInstance(declared);
                foreach (var x in (IList)v) { var e = CopyValue(x, et, map, depth + 1); r.Add(e == Skip ? null : e); }
                return r;
            }
            // structs: the boxed value is already a copy; its reference-typed fields are copied in turn
            object n = declared.IsValueType ? v : Create(v.GetType());
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
