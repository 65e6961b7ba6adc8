// Stand-in for the Unity engine's scene objects (UnityEngine): Object, GameObject, Component,
// Transform, Behaviour and MonoBehaviour with Unity's life cycle (Awake, OnEnable, Start, Update,
// OnDisable, OnDestroy), Instantiate copying serialized fields, Destroy at the end of the frame,
// and destroyed objects comparing equal to null. EngineHost (stubs/UnityEngine.Host.cs) runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The tooltip text is dropped in this stub, unlike Unity's TooltipAttribute, which keeps
        /// it in a public tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped, so AddComponent in this stub never adds the required component,
        /// unlike Unity, which adds it automatically when the requiring component is added.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }

    public class Object
    {
        [SerializeField] internal string m_name = "";
        [NonSerialized] internal bool m_destroyed;

        public string name
        {
            get { Component c = this as Component; return c != null && (object)c.m_gameObject != null ? c.m_gameObject.name : m_name; }
            set { Component c = this as Component; if (c != null && (object)c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        /// <summary>
        /// Compares references only, so a destroyed object's Equals(null) is false here, unlike
        /// Unity, whose Equals uses the same destroyed-counts-as-null comparison as the ==
        /// operator.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Returns just the name, unlike Unity, which appends the object's type in parentheses
        /// after the name.
        /// </summary>
        public override string ToString() { return name; }

        public static void Destroy(Object obj)
        {
            if (obj != null) EngineHost.s_pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null) go.DestroyNow();
            else if (obj is Component) ((Component)obj).DestroyNow();
            else obj.m_destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, (Action<GameObject>)(go => { go.transform.position = position; go.transform.rotation = rotation; }));
        }

        private static Object Instantiate(Object original, Action<GameObject> place)
        {
            // Any Object that is neither a GameObject nor a Component, such as a ScriptableObject,
            // fails this cast with an InvalidCastException here, unlike Unity, whose Instantiate
            // copies such objects too.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Serializer.CloneHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.m_localPosition = source.transform.position;
            copy.transform.m_localRotation = source.transform.rotation;
            if (place != null) place(copy);
            copy.RefreshActive();
            return map[original];
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            if (type == typeof(GameObject))
                return EngineHost.s_gameObjects.Where(g => g.activeInHierarchy).ToArray();
            return EngineHost.s_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed && c.gameObject.activeInHierarchy).ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> m_components = new List<Component>();
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal bool m_activeCached;

        /// <summary>
        /// A plain field that accepts any string, unlike Unity's tag property, which throws when
        /// set to a tag that is not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Accepts any int here, unlike Unity, which only allows layers 0 to 31 and logs an error
        /// for other values.
        /// </summary>
        public int layer;

        public GameObject(string name)
        {
            m_name = name;
            Attach(new Transform());
            EngineHost.s_gameObjects.Add(this);
            m_activeCached = true;
        }

        internal GameObject(string name, bool activeSelf)
        {
            m_name = name;
            m_activeSelf = activeSelf;
            EngineHost.s_gameObjects.Add(this);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform p = transform.m_parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            RefreshActive();
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            EngineHost.s_components.Add(c);
        }

        /// <summary>Sends Awake/OnEnable or OnDisable to the objects whose activity changed.</summary>
        internal void RefreshActive()
        {
            if (m_destroyed) return;
            bool now = activeInHierarchy;
            if (now != m_activeCached)
            {
                m_activeCached = now;
                foreach (Component c in m_components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b == null) continue;
                    if (now)
                    {
                        b.EnsureAwake();
                        if (b.m_enabled && !b.m_destroyed && m_activeCached) b.SetLive(true);
                    }
                    else if (b.m_live)
                    {
                        b.SetLive(false);
                    }
                }
            }
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.RefreshActive();
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components) if (c is T && !c.m_destroyed) return (T)(object)c;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            return m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            var result = new List<T>();
            Collect(this, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> result)
        {
            if (!go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.m_children) Collect(child.gameObject, result);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                var rect = new RectTransform();
                rect.TakeOver(transform);
                m_components[0] = rect;
                rect.m_gameObject = this;
                EngineHost.s_components.Add(rect);
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Serializer.FillNulls(c);
            Attach(c);
            Behaviour b = c as Behaviour;
            if (b != null && activeInHierarchy)
            {
                b.EnsureAwake();
                if (b.m_enabled && !b.m_destroyed) b.SetLive(true);
            }
            return c;
        }

        internal void DestroyNow()
        {
            if (m_destroyed) return;
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in m_components.ToArray()) c.DestroyNow();
            transform.DetachFromParent();
            m_destroyed = true;
            EngineHost.s_gameObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }

        internal virtual void DestroyNow()
        {
            if (m_destroyed) return;
            Behaviour b = this as Behaviour;
            if (b != null)
            {
                if (b.m_live) b.SetLive(false);
                if (b.m_awoken) EngineHost.Send(this, "OnDestroy");
            }
            m_destroyed = true;
            EngineHost.s_components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_enabled = true;
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_live;
        [NonSerialized] internal bool m_started;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_gameObject != null && m_gameObject.activeInHierarchy && m_awoken && !m_destroyed) SetLive(value);
            }
        }

        internal void EnsureAwake()
        {
            if (m_awoken) return;
            m_awoken = true;
            EngineHost.Send(this, "Awake");
        }

        internal void SetLive(bool live)
        {
            m_live = live;
            OnLiveChanged(live);
            EngineHost.Send(this, live ? "OnEnable" : "OnDisable");
        }

        internal virtual void OnLiveChanged(bool live) { }
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }

        /// <summary>
        /// On an inactive GameObject the routine is simply marked done by Advance, unlike Unity,
        /// which also logs an error that the coroutine could not be started.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { m_routine = routine, m_owner = this };
            EngineHost.s_coroutines.Add(c);
            c.Advance();
            return c;
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object { }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class Coroutine
    {
        internal IEnumerator m_routine;
        internal MonoBehaviour m_owner;
        internal object m_wait;
        internal int m_yieldFrame;
        internal float m_resumeTime;
        internal bool m_done;

        internal void Advance()
        {
            if (m_owner == null || !m_owner.gameObject.activeInHierarchy || !m_routine.MoveNext())
            {
                m_done = true;
                return;
            }
            m_wait = m_routine.Current;
            m_yieldFrame = Time.frameCount;
            WaitForSeconds seconds = m_wait as WaitForSeconds;
            if (seconds != null) m_resumeTime = Time.time + seconds.m_seconds;
        }
    }

    public sealed class WaitForEndOfFrame { }

    public sealed class WaitForSeconds
    {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 m_localPosition;
        [SerializeField] internal Quaternion m_localRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_localScale = Vector3.one;
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
        public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get { return new Matrix4x4 { position = position, rotation = rotation, scale = lossyScale }; }
        }

        public Transform parent { get { return m_parent; } set { SetParent(value); } }

        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index) { return m_children[index]; }

        public Transform FindChild(string childName)
        {
            foreach (Transform child in m_children) if (child.name == childName && !child.m_destroyed) return child;
            return null;
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            DetachFromParent();
            m_parent = newParent;
            if (newParent != null) newParent.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                m_localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            gameObject.RefreshActive();
        }

        internal void DetachFromParent()
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = null;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is in this stub, unlike Unity, which reorders root
            // objects within the scene hierarchy.
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Math.Max(0, Math.Min(index, m_parent.m_children.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void Rotate(Vector3 axis, float angle)
        {
            m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }

        internal void TakeOver(Transform old)
        {
            m_localPosition = old.m_localPosition;
            m_localRotation = old.m_localRotation;
            m_localScale = old.m_localScale;
            m_parent = old.m_parent;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
            m_children = old.m_children;
            foreach (Transform child in m_children) child.m_parent = this;
            old.m_destroyed = true;
            EngineHost.s_components.Remove(old);
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_sizeDelta = new Vector2(100, 100);
        [SerializeField] private Vector2 m_anchoredPosition;

        public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

        public Vector2 anchoredPosition
        {
            get { return m_anchoredPosition; }
            // Writes localPosition directly and ignores anchors, and later localPosition changes
            // do not update m_anchoredPosition, unlike Unity, where the two stay in step through
            // the anchor layout.
            set { m_anchoredPosition = value; localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>Bottom left, top left, top right, bottom right, around the centre pivot.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            float w = m_sizeDelta.x / 2, h = m_sizeDelta.y / 2;
            corners[0] = TransformPoint(new Vector3(-w, -h, 0));
            corners[1] = TransformPoint(new Vector3(-w, h, 0));
            corners[2] = TransformPoint(new Vector3(w, h, 0));
            corners[3] = TransformPoint(new Vector3(w, -h, 0));
        }
    }

    /// <summary>Copies what Unity serializes when it instantiates, and fills serialized nulls as Unity does.</summary>
    internal static class Serializer
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = CloneObjects(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            return copy;
        }

        private static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.m_name, source.m_activeSelf) { tag = source.tag, layer = source.layer };
            map[source] = go;
            foreach (Component c in source.m_components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childCopy = CloneObjects(child.gameObject, map);
                childCopy.transform.m_parent = go.transform;
                go.transform.m_children.Add(childCopy.transform);
            }
            return go;
        }

        private static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] fields;
            if (s_fields.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (IsSerializable(f.FieldType)) list.Add(f);
                }
            }
            s_fields[type] = fields = list.ToArray();
            return fields;
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType())) f.SetValue(target, CloneValue(f.FieldType, f.GetValue(source), map));
        }

        private static object CloneValue(Type type, object value, Dictionary<Object, Object> map)
        {
            if (value == null) return NewDefault(type);
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType) return value;
            if (type.IsArray)
            {
                var source = (Array)value;
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++) copy.SetValue(CloneValue(element, source.GetValue(i), map), i);
                return copy;
            }
            if (value is IList)
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CloneValue(element, item, map));
                return copy;
            }
            object instance = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, instance, map);
            return instance;
        }

        private static object NewDefault(Type type)
        {
            if (typeof(Object).IsAssignableFrom(type)) return null;
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            object instance = Activator.CreateInstance(type, true);
            FillNulls(instance);
            return instance;
        }

        /// <summary>Serialized strings, arrays, lists and classes are never null in Unity.</summary>
        internal static void FillNulls(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (f.GetValue(target) == null && !typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(target, NewDefault(f.FieldType));
        }
    }
}
