// Stand-in for Unity: the engine's player loop (lifecycle messages, coroutines, Invoke, Destroy, Instantiate, scenes)
// and the Host class, the host's part that only the example and tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    // The host's part: what the Unity player does around the scripts. Scripts never call it.
    public static class Host
    {
        // register the builder of a scene the scripts load by name
        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;
        // load a scene now (SceneManager.LoadScene waits for the end of the frame)
        public static void LoadScene(string name) => Engine.loadScene(name);
        // take an object out of the scene: an asset that only Instantiate copies
        public static GameObject Prefab(GameObject go) { go.isPrefab = true; return go; }
        // run frames of 0.02 s unscaled time
        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Engine.frame(); }
        // the keys and mouse buttons (Mouse0, Mouse1) held from now on
        public static void Hold(params KeyCode[] keys) { Input.hostHeld = new HashSet<KeyCode>(keys); }
        // where the pointer is, in world (= screen) coordinates
        public static void Point(Vector2 world) { Input.mousePosition = new Vector3(world.x, world.y, 0); }
        // the Inspector's part: set a serialized field or [field: SerializeField] property by name
        public static void Set(object target, string member, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, Engine.all_) ?? t.GetField("<" + member + ">k__BackingField", Engine.all_);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + member);
        }
        // a fresh start: every object, scene, input and clock cleared
        public static void Reset() => Engine.reset();
    }

    internal static class Engine
    {
        internal const BindingFlags all_ = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static List<GameObject> all = new List<GameObject>();
        internal static HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        static List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static bool building;
        internal static string activeScene = "";
        static string pendingScene;
        static float fixedAccumulator;

        internal class Invocation { public MonoBehaviour owner; public string method; public float at; }

        internal static void reset()
        {
            foreach (var g in all) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            all.Clear(); kept.Clear(); scenes.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            activeScene = ""; pendingScene = null; fixedAccumulator = 0; building = false;
            Time.reset(); Input.reset(); Physics2D.reset(); GUI.drawn.Clear();
            Application.logCallbacks = null;
        }

        internal static IEnumerable<GameObject> sceneObjects() => all.Where(g => g.inScene).ToList();

        static IEnumerable<MonoBehaviour> behaviours() =>
            sceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).ToList();

        // ---- messages: found by name, the most derived declaration winning, private ones of base classes too
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo method(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(all_ | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (m != null) break;
            }
            return methodCache[(type, name)] = m;
        }
        internal static void send(MonoBehaviour mb, string name, object arg = null)
        {
            var m = method(mb.GetType(), name);
            if (m == null || mb.destroyed) return;
            try { m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); if (rethrow) ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        // exceptions in scripts are logged, as Unity does, and also thrown so that tests see them
        internal static bool rethrow = true;

        internal static void awake(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; send(mb, "Awake"); }
            if (mb.isEnabled && !mb.destroyed && mb.go.activeInHierarchy) send(mb, "OnEnable");
        }

        internal static void activated(GameObject go)
        {
            if (building || !go.inScene) return;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>()) awake(mb);
        }

        internal static void deactivating(GameObject go, bool alreadyMoved = false)
        {
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (mb.awoken && mb.isEnabled) send(mb, "OnDisable");
                foreach (var c in coroutines) if (c.owner == (object)mb) c.done = true;
            }
        }

        // ---- the frame
        internal static void frame()
        {
            Input.newFrame();
            // Each frame lasts exactly 0.02 s of unscaled time here, unlike Unity, which measures
            // each frame's time from the real clock.
            Time.unscaledDeltaTime = 0.02f;
            Time.deltaTime = 0.02f * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += 0.02f;

            startPending();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                float dt = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var mb in behaviours()) if (mb.isEnabled && mb.started && mb.go.activeInHierarchy) send(mb, "FixedUpdate");
                Physics2D.simulate(Time.fixedDeltaTime);
                Time.deltaTime = dt;
            }
            startPending();
            foreach (var mb in behaviours()) if (mb.isEnabled && mb.started && mb.go.activeInHierarchy) send(mb, "Update");
            runInvokes();
            runCoroutines();
            foreach (var mb in behaviours()) if (mb.isEnabled && mb.started && mb.go.activeInHierarchy) send(mb, "LateUpdate");
            GUI.drawn.Clear();
            // OnGUI is sent once per frame in this stub, while Unity sends it at least twice, for
            // the layout and repaint events.
            foreach (var mb in behaviours()) if (mb.isEnabled && mb.go.activeInHierarchy) send(mb, "OnGUI");
            endOfFrame();
        }

        static void startPending()
        {
            foreach (var mb in behaviours())
                if (mb.isEnabled && mb.awoken && !mb.started && mb.go.activeInHierarchy) { mb.started = true; send(mb, "Start"); }
        }

        static void runInvokes()
        {
            foreach (var i in invokes.Where(i => i.at <= Time.time + 1e-6f).ToList())
            {
                invokes.Remove(i);
                if (i.owner.destroyed) continue;
                var m = method(i.owner.GetType(), i.method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called."); continue; }
                send(i.owner, i.method);
            }
        }

        static void runCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                if (c.waiting != null && !c.waiting()) continue;
                resume(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void resume(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e) { c.done = true; Debug.LogException(e); if (rethrow) throw; return; }
            object y = c.routine.Current;
            if (y is WaitForSeconds w) { float at = Time.time + w.seconds; c.waiting = () => Time.time >= at - 1e-6f; }
            else if (y is WaitForSecondsRealtime r) { float at = Time.unscaledTime + r.seconds; c.waiting = () => Time.unscaledTime >= at - 1e-6f; }
            else if (y is Coroutine inner) c.waiting = () => inner.done;
            else c.waiting = null;
        }

        internal static void destroyLater(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        static void endOfFrame()
        {
            destroyDue();
            if (pendingScene != null) { string s = pendingScene; pendingScene = null; loadScene(s); }
        }

        static void destroyDue()
        {
            foreach (var d in destroyQueue.Where(d => d.at <= Time.time + 1e-6f).ToList())
            {
                destroyQueue.Remove(d);
                destroyNow(d.obj);
            }
        }

        internal static void destroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && go.inScene) deactivating(go);
                foreach (var g in go.GetComponentsInChildren<Transform>(true).Select(t => t.go).ToList())
                {
                    // OnDestroy goes to every script in the tree here, even one that was never
                    // awoken, while Unity sends it only to objects that were once active.
                    foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour mb) send(mb, "OnDestroy"); }
                    g.destroyed = true;
                    all.Remove(g);
                    kept.Remove(g);
                }
                go.tr.parentT?.children.Remove(go.tr);
            }
            else if (obj is Component c)
            {
                // Destroying a single script sends only OnDisable in this stub, while Unity also
                // sends OnDestroy to it.
                if (c is MonoBehaviour mb && mb.awoken && mb.isEnabled && c.go.activeInHierarchy) send(mb, "OnDisable");
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- scenes
        internal static void requestScene(string name) => pendingScene = name;

        internal static void loadScene(string name)
        {
            // An unknown scene throws here, while Unity logs this error and loads nothing.
            if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            foreach (var g in all.Where(g => g.inScene && g.tr.parentT == null && !kept.Contains(g)).ToList()) destroyNow(g);
            activeScene = name;
            int first = all.Count;
            var before = new HashSet<GameObject>(all);
            building = true;
            try { build(); }
            finally { building = false; }
            // Awake and OnEnable once all of the scene's objects exist
            foreach (var g in all.Where(g => !before.Contains(g)).ToList())
                if (g.inScene && g.activeInHierarchy)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList()) awake(mb);
            // what the scene's Awakes destroyed (copies of kept singletons) goes before any Start
            destroyDue();
        }

        // ---- Instantiate: the whole tree with its components and serialized fields, references inside pointing into the copy
        internal static T instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            GameObject src = original is Component comp ? comp.go : original as GameObject;
            if (src == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>();
            bool wasBuilding = building;
            building = true;
            GameObject copy;
            try { copy = cloneTree(src, map); }
            finally { building = wasBuilding; }
            copy.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) copyFields(from, (Component)pair.Value, map);
            if (parent != null) copy.tr.SetParentSilently(parent);
            if (position.HasValue) copy.tr.position = position.Value;
            if (rotation.HasValue) copy.tr.rotation = rotation.Value;
            if (!building && copy.inScene && copy.activeInHierarchy)
                foreach (var mb in copy.GetComponentsInChildren<MonoBehaviour>()) awake(mb);
            return original is Component ? (T)map[original] : (T)(Object)copy;
        }

        static GameObject cloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, active = src.active };
            map[src] = g;
            var t = g.tr; var st = src.tr;
            t.localPos = st.localPos; t.localRot = st.localRot; t.localScl = st.localScl;
            map[st] = t;
            foreach (var c in src.components.Skip(1).Where(c => !c.destroyed))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                if (c is Behaviour b) ((Behaviour)n).isEnabled = b.isEnabled;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (var child in st.children.Where(c => !c.destroyed))
            {
                var cg = cloneTree(child.go, map);
                cg.tr.parentT = t; t.children.Add(cg.tr);
            }
            return g;
        }

        static bool isEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        static IEnumerable<FieldInfo> serializedFields(Type type, bool everything)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(all_ | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (everything || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && serializable(f.FieldType)) yield return f;
                }
        }

        static bool serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute));
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;
        }

        static void copyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in serializedFields(from.GetType(), isEngineType(from.GetType())))
                f.SetValue(to, copyValue(f.GetValue(from), map));
        }

        static object copyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                // A null stays null in the copy, while Unity's serializer turns a null field of a
                // serializable class into a new instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(copyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(copyValue(e, map));
                    return list;
                // A serialized Dictionary field is copied in this stub, while Unity's serializer
                // does not serialize dictionaries.
                case IDictionary d:
                    var dict = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in d) dict[e.Key] = copyValue(e.Value, map);
                    return dict;
            }
            Type t = v.GetType();
            if (t.IsValueType || !t.IsDefined(typeof(SerializableAttribute)) || t.GetConstructor(Type.EmptyTypes) == null) return v;
            var copy = Activator.CreateInstance(t);
            copyFields(v, copy, map);
            return copy;
        }

        // serialized fields of list or array type are never null on a component, as Unity's serializer makes them
        internal static void fillSerializedLists(Component c)
        {
            if (isEngineType(c.GetType())) return;
            foreach (var f in serializedFields(c.GetType(), false))
                if (f.GetValue(c) == null && (f.FieldType.IsArray || typeof(IList).IsAssignableFrom(f.FieldType)))
                    f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
        }
    }

    public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime { internal float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
}
