// Stand-in for the Unity engine's player loop and scene manager (UnityEngine,
// UnityEngine.SceneManagement). Time is simulated: a frame is 1/60 s of unscaled time. Engine also
// holds the calls the console host uses to drive it: load a scene, run frames, raise contacts and
// application messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static string active = "", pending;

        /// <summary>Host: registers the code that builds the scene of that name.</summary>
        public static void Register(string name, Action builder) { builders[name] = builder; }

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        /// <summary>At the end of the frame every scene object is destroyed and the scene is built again.</summary>
        public static void LoadScene(string name) { pending = name; }
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    public static class Engine
    {
        /// <summary>
        /// Each frame advances unscaled time by exactly this amount. In Unity, frame time follows
        /// the real time between frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        const double Eps = 1e-6;

        static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool loading;
        public static int frameCount { get; private set; }

        class Timer { public MonoBehaviour owner; public string method; public double next; public float rate; }

        internal static void AddRoot(GameObject go) { go.inScene = true; roots.Add(go); }

        internal static void RemoveRoot(GameObject go) { go.inScene = false; roots.Remove(go); }

        /// <summary>Host: keeps an object out of the scene, as a prefab. No lookup, frame or message reaches it.</summary>
        public static GameObject Prefab(GameObject go)
        {
            RemoveRoot(go);
            return go;
        }

        /// <summary>The scene's objects in hierarchy order; with includeInactive false, only active ones.</summary>
        public static List<GameObject> SceneObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            foreach (var r in roots.ToArray()) Walk(r, includeInactive, list);
            return list;
        }

        static void Walk(GameObject go, bool includeInactive, List<GameObject> list)
        {
            if (!includeInactive && !go.activeSelf) return;
            WalkFrom(go, includeInactive, list);
        }

        static void WalkFrom(GameObject go, bool includeInactive, List<GameObject> list)
        {
            list.Add(go);
            foreach (var c in go.transform.children) Walk(c.gameObject, includeInactive, list);
        }

        /// <summary>Names from a scene root separated by '/'; Name#2 is the third object of that name among its siblings.</summary>
        public static string PathOf(GameObject go)
        {
            var t = go.transform;
            var siblings = t.parent != null ? t.parent.children.ConvertAll(c => c.gameObject) : roots;
            int index = siblings.FindAll(g => g.name == go.name).IndexOf(go);
            string name = index > 0 ? go.name + "#" + index : go.name;
            return t.parent != null ? PathOf(t.parent.gameObject) + "/" + name : name;
        }

        static List<MonoBehaviour> Behaviours(IEnumerable<GameObject> objects)
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects) list.AddRange(go.GetComponents<MonoBehaviour>());
            return list;
        }

        static bool Live(MonoBehaviour b) { return b && b.gameObject.activeInHierarchy; }

        /// <summary>Calls a method by name, public or private, with no argument or one. False when there is none.</summary>
        public static bool Call(MonoBehaviour b, string name, params object[] args)
        {
            var type = b.GetType();
            string key = type.FullName + "." + name;
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    foreach (var cand in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        if (cand.Name == name && cand.GetParameters().Length <= 1) { m = cand; break; }
                methods[key] = m;
            }
            if (m == null) return false;
            var ps = m.GetParameters();
            try
            {
                object[] callArgs = ps.Length == 0 ? null : new object[] { args != null && args.Length > 0 ? Convert(args[0], ps[0].ParameterType) : null };
                object result = m.Invoke(b, callArgs);
                if (result is IEnumerator e) StartCoroutine(b, e);
            }
            catch (Exception ex) { LogException(ex is TargetInvocationException ? ex.InnerException : ex); }
            return true;
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (value is GameObject go && type == typeof(Transform)) return go.transform;
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        static void LogException(Exception e)
        {
            string at = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
            Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + " " + at);
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (loading) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && Live(b)) Call(b, "OnEnable");
        }

        internal static void Activated(GameObject go)
        {
            if (loading) return;
            var list = new List<GameObject>();
            Walk(go, false, list);
            foreach (var b in Behaviours(list)) if (Live(b)) Wake(b);
        }

        /// <summary>After go left the active hierarchy: OnDisable on what was active below it, its coroutines stopped.</summary>
        internal static void Deactivated(GameObject go)
        {
            var list = new List<GameObject>();
            WalkFrom(go, false, list);
            foreach (var b in Behaviours(list))
            {
                coroutines.RemoveAll(c => c.owner == b);
                if (!loading && b.awoken && b.enabled) Call(b, "OnDisable");
            }
        }

        /// <summary>As Unity's serializer leaves a script's serialized fields: strings "", lists and arrays empty, [Serializable] classes new.</summary>
        internal static void ApplySerializerDefaults(MonoBehaviour b)
        {
            for (var t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(b, "");
                    else if (ft.IsArray) f.SetValue(b, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(b, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(b, Activator.CreateInstance(ft));
                }
        }

        // ---- Instantiate ----

        internal static GameObject Clone(GameObject original, Vector3 position)
        {
            var map = new Dictionary<object, object>();
            bool wasLoading = loading;
            loading = true;
            var clone = CloneTree(original, map, null);
            clone.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Value is Component c) Remap(c, map);
            clone.transform.localPosition = position;
            loading = wasLoading;
            if (clone.activeInHierarchy) Activated(clone);
            return clone;
        }

        static GameObject CloneTree(GameObject original, Dictionary<object, object> map, Transform parent)
        {
            var go = new GameObject(original.name);
            go.tag = original.tag;
            map[original] = go;
            var src = original.transform;
            if (src is RectTransform r) go.AddComponent<RectTransform>().sizeDelta = r.sizeDelta;
            if (parent != null) go.transform.SetParent(parent);
            go.transform.localPosition = src.localPosition;
            go.transform.localScale = src.localScale;
            go.transform.localEulerAngles = src.localEulerAngles;
            map[src] = go.transform;
            foreach (var c in original.components)
            {
                if (c == src || c.destroyed) continue;
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // and shares arrays and plain objects with the original. Only Unity object
                // references and generic lists get remapped afterwards. Unity's Instantiate copies
                // only serialized data, so non-serialized fields start at their defaults and
                // arrays are separate copies.
                var copy = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
                copy.gameObject = go;
                if (copy is MonoBehaviour mb) { mb.awoken = false; mb.started = false; }
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.children) CloneTree(child.gameObject, map, go.transform);
            if (!original.activeSelf) go.SetActive(false);
            return go;
        }

        static void Remap(Component c, Dictionary<object, object> map)
        {
            if (c is Transform) return;
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c), mapped;
                    if (v is Object && map.TryGetValue(v, out mapped)) f.SetValue(c, mapped);
                    else if (v is IList list && f.FieldType.IsGenericType)
                    {
                        var copy = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (var item in list) copy.Add(item is Object && map.TryGetValue(item, out mapped) ? mapped : item);
                        f.SetValue(c, copy);
                    }
                }
        }

        // ---- Destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            destroys.Add(new KeyValuePair<Object, double>(obj, Time.scaled + t));
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is Component c)
            {
                if (c is Transform) return;
                if (c is MonoBehaviour b)
                {
                    coroutines.RemoveAll(k => k.owner == b);
                    if (b.awoken && b.enabled && Live(b)) Call(b, "OnDisable");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            var go = (GameObject)obj;
            if (go.activeInHierarchy) Deactivated(go);
            var all = new List<GameObject>();
            Walk(go, true, all);
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            else RemoveRoot(go);
            foreach (var g in all)
            {
                g.destroyed = true;
                foreach (var comp in g.components) comp.destroyed = true;
            }
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToArray())
                if (Time.scaled >= d.Value - Eps)
                {
                    destroys.Remove(d);
                    DestroyNow(d.Key);
                }
        }

        // ---- Coroutines and timers ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!Live(owner))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { routine = routine, owner = owner, startFrame = frameCount };
            Advance(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            coroutines.RemoveAll(c => c.owner == owner && c.routine == routine);
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e) { LogException(e); c.done = true; return; }
            c.wait = c.routine.Current;
            if (c.wait is WaitForSeconds w) c.until = Time.scaled + w.seconds;
            else if (c.wait is WaitForSecondsRealtime r) c.until = Time.unscaled + r.seconds;
        }

        static bool Ready(Coroutine c)
        {
            if (c.wait is WaitForSeconds) return Time.scaled >= c.until - Eps;
            if (c.wait is WaitForSecondsRealtime) return Time.unscaled >= c.until - Eps;
            if (c.wait is WaitUntil u) return u.predicate();
            if (c.wait is Coroutine inner) return inner == null || inner.done;
            return true;
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.startFrame == frameCount || !coroutines.Contains(c)) continue;
                bool ready;
                try { ready = Ready(c); }
                catch (Exception e) { LogException(e); ready = false; }
                if (ready) Advance(c);
                if (c.done) coroutines.Remove(c);
            }
        }

        internal static void InvokeRepeating(MonoBehaviour owner, string method, float time, float rate)
        {
            timers.Add(new Timer { owner = owner, method = method, next = Time.scaled + time, rate = rate });
        }

        static void RunTimers()
        {
            foreach (var t in timers.ToArray())
            {
                if (!t.owner) { timers.Remove(t); continue; }
                while (Time.scaled >= t.next - Eps && t.owner)
                {
                    Call(t.owner, t.method);
                    t.next += t.rate;
                }
            }
        }

        // ---- The frame ----

        /// <summary>Host: runs one frame: Start, FixedUpdate, Update, coroutines, timers, destroys, scene loads.</summary>
        public static void Frame()
        {
            frameCount++;
            Time.unscaled = frameCount * (double)FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.scaled += Time.deltaTime;
            var list = Behaviours(SceneObjects(false));
            foreach (var b in list)
                if (!b.started && b.enabled && Live(b)) { b.started = true; Call(b, "Start"); }
            if (Time.timeScale > 0)
                foreach (var b in list) if (b.started && b.enabled && Live(b)) Call(b, "FixedUpdate");
            foreach (var b in list) if (b.started && b.enabled && Live(b)) Call(b, "Update");
            RunCoroutines();
            RunTimers();
            RunDestroys();
            Input.EndFrame();
            if (SceneManager.pending != null) LoadScene(SceneManager.pending);
        }

        /// <summary>Host: runs frames for that many seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Host: destroys the scene's objects and builds the named scene, then wakes its objects.</summary>
        public static void LoadScene(string name)
        {
            SceneManager.pending = null;
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear();
            coroutines.Clear();
            timers.Clear();
            destroys.Clear();
            SceneManager.active = name;
            loading = true;
            try { SceneManager.builders[name](); }
            finally { loading = false; }
            var list = Behaviours(SceneObjects(false));
            foreach (var b in list) if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            // Every loaded script gets Awake before any script gets OnEnable. In Unity, each
            // script's OnEnable follows its own Awake.
            foreach (var b in list) if (b.enabled && Live(b)) Call(b, "OnEnable");
        }

        /// <summary>Host: a contact of two objects: triggers where either collider is a trigger, else collisions, each told of the other.</summary>
        public static bool Contact(GameObject a, GameObject b)
        {
            var ca = a ? a.GetComponent<Collider2D>() : null;
            var cb = b ? b.GetComponent<Collider2D>() : null;
            // No Rigidbody2D is required here. In Unity, trigger and collision messages are sent
            // only when at least one of the two objects has a Rigidbody2D.
            if (!ca || !cb || !ca.enabled || !cb.enabled || !a.activeInHierarchy || !b.activeInHierarchy) return false;
            if (ca.isTrigger || cb.isTrigger)
            {
                foreach (var s in a.GetComponents<MonoBehaviour>()) Call(s, "OnTriggerEnter2D", cb);
                foreach (var s in b.GetComponents<MonoBehaviour>()) Call(s, "OnTriggerEnter2D", ca);
            }
            else
            {
                foreach (var s in a.GetComponents<MonoBehaviour>()) Call(s, "OnCollisionEnter2D", Hit(cb));
                foreach (var s in b.GetComponents<MonoBehaviour>()) Call(s, "OnCollisionEnter2D", Hit(ca));
            }
            // Destroys that are already due run inside the contact, so an object destroyed in
            // OnTriggerEnter2D is gone before this returns. Unity defers Destroy until after the
            // current Update loop.
            RunDestroys();
            return true;
        }

        static Collision2D Hit(Collider2D other)
        {
            // The single contact point is the other object's position. Unity reports the points
            // where the two colliders actually touch.
            return new Collision2D
            {
                collider = other,
                rigidbody = other.GetComponent<Rigidbody2D>(),
                contacts = new[] { new ContactPoint2D { point = other.transform.position } }
            };
        }

        /// <summary>Host: sends an application message (OnApplicationPause, OnApplicationQuit) to every active script.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in Behaviours(SceneObjects(false)))
                if (b.enabled && Live(b)) Call(b, message, args);
        }
    }
}
