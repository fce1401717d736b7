// Stand-in for the Unity player loop: one frame loop that the host and the tests call. Each frame
// advances Time by a fixed step, runs Start, FixedUpdate, Update, coroutines, LateUpdate and
// end-of-frame coroutines, then destroys what was destroyed during the frame. It also holds the
// scene roots, Instantiate's deep copy, and the life cycle calls (Awake, OnEnable, OnDisable,
// OnDestroy, OnApplicationPause, OnApplicationQuit), all called by name as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Game time added by each frame, in seconds.</summary>
        public const float FrameStep = 0.02f;

        static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Coroutine> s_endOfFrame = new List<Coroutine>();
        static readonly List<Action> s_nextFrame = new List<Action>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        /// <summary>Set by Application.Quit; the host ends when it sees it.</summary>
        public static bool QuitRequested { get; private set; }
        /// <summary>How many exceptions the game's scripts threw and the loop logged.</summary>
        public static int ExceptionCount { get; private set; }

        #region Scene
        internal static void AddRoot(GameObject go) { if (!s_roots.Contains(go)) s_roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { s_roots.Remove(go); }
        internal static IEnumerable<GameObject> Roots() { return s_roots.Where(r => !r.m_destroyed).ToArray(); }
        /// <summary>The scene roots, for the host's tree printout.</summary>
        public static IList<GameObject> SceneRoots { get { return Roots().ToList(); } }
        internal static IEnumerable<Component> AllLiveComponents()
        {
            foreach (var root in Roots())
                foreach (var t in root.transform.SelfAndDescendants(true))
                    foreach (var c in t.gameObject.m_components)
                        if (!c.m_destroyed) yield return c;
        }

        /// <summary>Runs an action at the start of the next frame (used for scene loads).</summary>
        public static void NextFrame(Action a) { s_nextFrame.Add(a); }
        #endregion

        #region Life cycle
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            s_methods[key] = m;
            return m;
        }

        /// <summary>Calls a method by name as Unity's messages do; a thrown exception is logged.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Any message that returns an IEnumerator is started as a coroutine, Update and
                // LateUpdate included; Unity accepts a coroutine only for some messages, such as
                // Start.
                if (result is IEnumerator e && mb.gameObject != null && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                LogException(ex.InnerException ?? ex);
            }
            return true;
        }

        internal static void LogException(Exception ex)
        {
            Debug.LogException(ex);
        }

        internal static void CountException() { ExceptionCount++; }

        static void Register(MonoBehaviour mb)
        {
            if (!s_behaviours.Contains(mb)) s_behaviours.Add(mb);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
            {
                Register(mb);
                Awaken(mb);
            }
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Register(mb);
                Call(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_onEnabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_onEnabled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_onEnabled) return;
            mb.m_onEnabled = false;
            Call(mb, "OnDisable");
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !b.gameObject.activeInHierarchy) return;
            if (b.m_enabled) Awaken(mb); else Disable(mb);
        }

        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            var nodes = go.transform.SelfAndDescendants(true).Where(t => t.gameObject.m_activeSelf || t.gameObject == go).ToList();
            if (now)
            {
                foreach (var t in nodes.Where(t => t.gameObject.activeInHierarchy))
                    foreach (var mb in t.gameObject.m_components.OfType<MonoBehaviour>().ToArray())
                        if (!mb.m_destroyed) Awaken(mb);
            }
            else
            {
                foreach (var t in nodes)
                    foreach (var mb in t.gameObject.m_components.OfType<MonoBehaviour>().ToArray())
                    {
                        Disable(mb);
                        foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
                    }
            }
        }
        #endregion

        #region Instantiate
        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var cloneRoot = CloneTree(srcGo, map);
            cloneRoot.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            if (parent != null) cloneRoot.transform.SetParent(parent, false);
            else
            {
                cloneRoot.transform.localPosition = srcGo.transform.localPosition;
                AddRoot(cloneRoot);
            }
            // Awake and OnEnable for the whole new tree, as Unity does on Instantiate.
            if (cloneRoot.activeInHierarchy)
                foreach (var t in cloneRoot.transform.SelfAndDescendants(false).ToList())
                    foreach (var mb in t.gameObject.m_components.OfType<MonoBehaviour>().ToArray())
                        if (!mb.m_destroyed) Awaken(mb);
            return original is GameObject ? (Object)cloneRoot : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true);
            go.m_activeSelf = src.m_activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.m_children)
            {
                if (child.m_destroyed) continue;
                var cc = CloneTree(child.gameObject, map);
                cc.transform.m_parent = go.transform;
                go.transform.m_children.Add(cc.transform);
            }
            return go;
        }

        /// <summary>Copies what Unity serializes: public and [SerializeField] fields, not [NonSerialized] ones.</summary>
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!Serializable(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static bool Serializable(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            // Any struct passes here; Unity serializes only its own value types and structs marked
            // [Serializable].
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return Serializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0]);
            return type.IsSerializable && !type.IsInterface && !type.IsAbstract;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
            }
            // A nested object is copied by its runtime type. Unity's serializer uses the field's
            // declared type instead, and it turns a null field of such a class into a new
            // instance, which this copy leaves null.
            var type = value.GetType();
            if (type.IsValueType) return value;
            var obj = Activator.CreateInstance(type, true);
            CopyFields(value, obj, map);
            return obj;
        }
        #endregion

        #region Destroy
        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                bool was = go.activeInHierarchy;
                foreach (var t in go.transform.SelfAndDescendants(true).Reverse().ToList())
                    foreach (var c in t.gameObject.m_components.ToArray())
                        DestroyComponent(c, was);
                foreach (var t in go.transform.SelfAndDescendants(true).ToList()) t.gameObject.m_destroyed = true;
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                RemoveRoot(go);
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component comp)
            {
                DestroyComponent(comp, comp.gameObject != null && comp.gameObject.activeInHierarchy);
                comp.gameObject?.m_components.Remove(comp);
            }
            else obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (active) Disable(mb);
                foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
                if (mb.m_awoken) Call(mb, "OnDestroy");
                s_behaviours.Remove(mb);
            }
            c.m_destroyed = true;
        }
        #endregion

        #region Coroutines and Invoke
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var co = new Coroutine(owner, routine);
            owner.m_coroutines.Add(co);
            Register(owner);
            co.Step();
            return co;
        }

        internal static void WaitEndOfFrame(Coroutine co) { s_endOfFrame.Add(co); }
        #endregion

        #region The frame
        static IEnumerable<MonoBehaviour> Live()
        {
            return s_behaviours.ToArray().Where(mb => !mb.m_destroyed && mb.m_enabled && mb.gameObject != null && mb.gameObject.activeInHierarchy);
        }

        /// <summary>Runs one frame of the game.</summary>
        public static void Frame()
        {
            // Game time moves by the fixed FrameStep, however long the frame really took; in Unity
            // the frame time follows the real time each frame took.
            Time.Advance(FrameStep);
            Input.BeginFrame();

            var next = s_nextFrame.ToArray();
            s_nextFrame.Clear();
            foreach (var a in next) Guard(a);

            foreach (var mb in Live())
                if (!mb.m_started)
                {
                    mb.m_started = true;
                    Call(mb, "Start");
                }

            // FixedUpdate runs exactly once per frame here, just before Update; Unity runs it zero
            // or more times per frame to keep its own fixed rate.
            foreach (var mb in Live()) if (mb.m_started) Call(mb, "FixedUpdate");
            foreach (var mb in Live()) if (mb.m_started) Call(mb, "Update");

            foreach (var mb in s_behaviours.ToArray())
                foreach (var co in mb.m_coroutines.ToArray())
                    if (!co.m_waitEndOfFrame && co.m_startFrame != Time.frameCount) co.Step();

            foreach (var mb in Live()) if (mb.m_started) Call(mb, "LateUpdate");

            var eof = s_endOfFrame.ToArray();
            s_endOfFrame.Clear();
            foreach (var co in eof) { co.m_waitEndOfFrame = false; co.Step(); }

            // Objects passed to Destroy stay alive through the end-of-frame coroutines above and
            // are removed only here. Unity removes them after the update loop, before rendering,
            // so before WaitForEndOfFrame resumes.
            var due = s_pendingDestroy.Where(p => p.Value <= Time.time).ToList();
            foreach (var p in due) { s_pendingDestroy.Remove(p); DestroyNow(p.Key); }
        }

        /// <summary>Runs frames until the given seconds of game time have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { LogException(e); }
        }

        /// <summary>Sends OnApplicationPause to every live script, as a phone does when the app goes to the background.</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in Live()) Call(mb, "OnApplicationPause", paused);
        }

        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (var mb in Live()) Call(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }
        #endregion
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSecondsRealtime(float seconds) { m_seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;
        /// <summary>
        /// Handlers run only at completion. A handler added to completed after isDone has turned
        /// true never runs here, while Unity calls it straight away.
        /// </summary>
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal readonly IEnumerator m_root;
        internal string m_methodName;
        object m_wait;
        float m_until;
        internal bool m_waitEndOfFrame;
        /// <summary>A coroutine runs its first step when started, and resumes from the next frame on.</summary>
        internal readonly int m_startFrame = Time.frameCount;
        public bool IsDone { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_methodName = routine.GetType().Name.Split('>')[0].TrimStart('<');
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            IsDone = true;
            m_owner.m_coroutines.Remove(this);
        }

        bool Waiting()
        {
            switch (m_wait)
            {
                case null: return false;
                case WaitForSeconds _:
                    return Time.time < m_until;
                case WaitForSecondsRealtime _:
                    return Time.realtimeSinceStartup < m_until;
                case AsyncOperation op: return !op.isDone;
                case Coroutine co: return !co.IsDone;
                default: return false;
            }
        }

        internal void Step()
        {
            if (IsDone || Waiting()) return;
            m_wait = null;
            while (m_stack.Count > 0)
            {
                var top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    Stop();
                    return;
                }
                if (IsDone) return;
                if (!more) { m_stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case null: return;
                    case WaitForSeconds w: m_wait = w; m_until = Time.time + w.m_seconds; return;
                    case WaitForSecondsRealtime w: m_wait = w; m_until = Time.realtimeSinceStartup + w.m_seconds; return;
                    case WaitForEndOfFrame _: m_waitEndOfFrame = true; Engine.WaitEndOfFrame(this); return;
                    case AsyncOperation op: if (op.isDone) continue; m_wait = op; return;
                    case Coroutine co: if (co.IsDone) continue; m_wait = co; return;
                    case IEnumerator inner: m_stack.Push(inner); continue;
                    default: return;
                }
            }
            Stop();
        }
    }
}
