// Stand-in for Unity: Object, GameObject, Component, Behaviour, MonoBehaviour and Transform (the object tree).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// Both attributes throw away their arguments, unlike Unity, which keeps them in public
    /// readonly fields (min, max, header) for the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }

    public class MissingReferenceException : Exception { public MissingReferenceException(string m) : base(m) { } }

    public class Object
    {
        internal bool destroyed;
        internal string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        internal bool alive => !destroyed;
        internal void check() { if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it."); }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Engine.instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.instantiate(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.instantiate(original, position, rotation, parent);

        // Destroy takes effect at the end of the frame, or after the delay
        public static void Destroy(Object obj, float t = 0f) { if (!(obj is null)) Engine.destroyLater(obj, t); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.go : target as GameObject;
            // The whole root hierarchy is kept even when target sits under a parent, whereas
            // Unity's DontDestroyOnLoad works only on root objects and logs a warning for others.
            if (go != null) Engine.kept.Add(go.root);
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.sceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { check(); return go; } }
        public Transform transform { get { check(); return go.transform; } }
        /// <summary>
        /// The tag setter skips check(), so it works on a destroyed component, unlike Unity, which
        /// throws MissingReferenceException.
        /// </summary>
        public string tag { get { check(); return go.tag; } set { go.tag = value; } }
        /// <summary>
        /// The name setter likewise has no destroyed check here, while Unity throws.
        /// </summary>
        public override string name { get { check(); return go.name; } set { go.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => gameObject.GetComponentInChildren(t, includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => gameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public bool CompareTag(string t) => tag == t;
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            // Reading enabled on a destroyed behaviour just returns the flag here, where Unity
            // throws MissingReferenceException.
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && go != null && go.activeInHierarchy && mb.awoken)
                    Engine.send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal Func<bool> waiting;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(c);
            Engine.resume(c);
            return c;
        }
        public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == (object)this) c.done = true; }

        // Invoke and CancelInvoke run in scaled time
        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time });
        public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == (object)this); }
        public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isPrefab;
        /// <summary>
        /// Any string is accepted and CompareTag only compares strings, unlike Unity, which throws
        /// when a tag not defined in the Tag Manager is set and logs an error when one is compared.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get { check(); return (Transform)components[0]; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform { go = this };
            components.Add(t);
            Engine.all.Add(this);
        }

        internal Transform tr => (Transform)components[0];
        internal GameObject root { get { var t = tr; while (t.parentT != null) t = t.parentT; return t.go; } }
        internal bool inScene => !destroyed && !root.isPrefab;

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (tr.parentT == null || tr.parentT.go.activeInHierarchy);
        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            check();
            if (active == value) return;
            bool was = activeInHierarchy;
            if (!value && was) Engine.deactivating(this);
            active = value;
            if (value && activeInHierarchy && !was) Engine.activated(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            check();
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.fillSerializedLists(c);
            if (c is MonoBehaviour mb && inScene && activeInHierarchy && !Engine.building) Engine.awake(mb);
            return c;
        }

        public T GetComponent<T>() { check(); foreach (var c in components) if (!c.destroyed && c is T t) return t; return default; }
        public Component GetComponent(Type type) { check(); return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { check(); return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        IEnumerable<GameObject> tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in tr.children.ToList())
                foreach (var g in child.go.tree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            check();
            return tree(includeInactive).SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToArray();
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            check();
            return tree(includeInactive).SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }
        public T GetComponentInParent<T>() { for (var t = tr; t != null; t = t.parentT) { var c = t.go.GetComponent<T>(); if (c != null) return c; } return default; }
        public bool CompareTag(string t) => tag == t;

        // a name with '/' is a path down the hierarchy
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/', 2);
            GameObject first = Engine.sceneObjects().FirstOrDefault(g => g.name == path[0] && g.activeInHierarchy);
            if (first == null || path.Length == 1) return first;
            Transform t = first.tr.Find(path[1]);
            return t != null && t.go.activeInHierarchy ? t.go : null;
        }
        public static GameObject FindGameObjectWithTag(string tag) => Engine.sceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.sceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { check(); return localPos; } set { check(); localPos = value; } }
        public Quaternion localRotation { get { check(); return localRot; } set { check(); localRot = value; } }
        public Vector3 localScale { get { check(); return localScl; } set { check(); localScl = value; } }
        /// <summary>
        /// Scales multiply component by component and ignore parent rotation, so under a rotated
        /// parent with non-uniform scale this gives other values than Unity's lossyScale.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
        public Vector3 position
        {
            get { check(); return parentT == null ? localPos : parentT.position + parentT.rotation * Vector3.Scale(parentT.lossyScale, localPos); }
            set
            {
                check();
                if (parentT == null) { localPos = value; return; }
                Vector3 d = parentT.rotation.inverse * (value - parentT.position), s = parentT.lossyScale;
                localPos = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
            }
        }
        public Quaternion rotation
        {
            get { check(); return parentT == null ? localRot : parentT.rotation * localRot; }
            set { check(); localRot = parentT == null ? value : parentT.rotation.inverse * value; }
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Transform parent { get { check(); return parentT; } set => SetParent(value); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            check();
            bool was = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                position = pos; rotation = rot;
                localScl = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            bool now = go.activeInHierarchy;
            if (was && !now) Engine.deactivating(go, true);
            else if (!was && now) Engine.activated(go);
        }
        internal void SetParentSilently(Transform p) { parentT?.children.Remove(this); parentT = p; p?.children.Add(this); }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list, where Unity
        /// throws UnityException.
        /// </summary>
        public Transform GetChild(int i) => children[i];
        public Transform Find(string n)
        {
            check();
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.destroyed && c.go.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => children.Where(c => !c.destroyed).ToList().GetEnumerator();
        public void Rotate(Vector3 euler) { localRotation = localRot * Quaternion.Euler(euler); }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }
}
