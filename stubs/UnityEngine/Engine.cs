// Stand-in for the Unity player's runtime: the frame loop (Start, trigger physics, Update, Invoke,
// coroutines, end of frame), Instantiate and Destroy, and the scene manager. The start program
// registers how each scene is built and calls Engine.Step once per frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(MonoBehaviour mb, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        /// <summary>Libraries that run once a frame after Update (tweens).</summary>
        public static readonly List<Action> LateTickers = new List<Action>();
        /// <summary>Work the start queues to run at the start of the next frame (input).</summary>
        public static readonly List<Action> EarlyTickers = new List<Action>();
        static int building;
        static int sceneHandles = 1;
        public static Scene DontDestroyScene = new Scene("DontDestroyOnLoad", -1);
        public static Scene CurrentScene = new Scene("", 0);
        public static int FrameCount;

        public static void Reset()
        {
            objects.Clear(); behaviours.Clear(); invokes.Clear(); coroutines.Clear(); toDestroy.Clear();
            LateTickers.Clear(); EarlyTickers.Clear();
            SceneManager.Reset();
            Time.time = 0; FrameCount = 0; building = 0;
            // Reset seeds Random with the fixed value 1, so runs repeat, unlike Unity, which seeds
            // Random differently at each launch of the player.
            Random.Generator = new System.Random(1);
            CurrentScene = new Scene("", 0);
        }

        public static IEnumerable<GameObject> AllObjects() => objects.Where(o => !o.destroyed).ToList();
        internal static void Register(GameObject go) => objects.Add(go);

        internal static MethodInfo FindMethod(Type t, string name, int args)
        {
            var key = (t, name, args);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var type = t; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                if (m != null) break;
            }
            return methods[key] = m;
        }

        internal static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return;
            try { m.Invoke(mb, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Scene building: Awake and OnEnable wait until EndBuild, so fields are wired first.</summary>
        public static void BeginBuild() => building++;
        public static void EndBuild(IEnumerable<GameObject> roots)
        {
            building--;
            foreach (var go in roots.ToList())
                if (go.activeInHierarchy) ActivationChanged(go, true);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (building == 0 && c.gameObject.activeInHierarchy) Wake(mb);
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (building > 0) return;
            var list = new List<GameObject>();
            Subtree(go, list);
            foreach (var g in list)
            {
                if (g != go && !g._active) continue;
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (active) Wake(mb);
                    else if (mb.enabled && mb.awoken) Call(mb, "OnDisable");
                }
            }
        }
        static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var c in go.transform.children.ToList())
                if (c.gameObject._active) Subtree(c.gameObject, list);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (b is MonoBehaviour mb && building == 0)
            {
                if (enabled) Wake(mb);
                else Call(mb, "OnDisable");
            }
        }

        // ---- Instantiate ----
        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) throw new ArgumentException("Instantiate: not a GameObject or Component");
            var map = new Dictionary<Object, Object>();
            building++;
            var clone = CloneTree(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
            clone.name = srcGo.name + "(Clone)";
            building--;
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            else clone.transform.SetParent(null);
            if (clone.activeInHierarchy) ActivationChanged(clone, true);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, _active = src._active };
            map[src] = go;
            if (src.transform is RectTransform) go.AddComponent<RectTransform>();
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                if (nc is MonoBehaviour mb) behaviours.Add(mb);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform._parent = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.localPosition = st.localPosition; dt.localScale = st.localScale; dt.localRotation = st.localRotation;
                if (st is RectTransform sr && dt is RectTransform dr)
                {
                    dr.sizeDelta = sr.sizeDelta; dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot;
                }
                return;
            }
            if (src is Behaviour sb) ((Behaviour)dst).enabled = sb.enabled;
            for (var t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized
                        || t.Namespace != null && t.Assembly == typeof(Engine).Assembly;
                    if (!serialized || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsInitOnly) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a && !a.GetType().GetElementType().IsPrimitive)
            {
                var na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) nl.Add(Remap(e, map));
                return nl;
            }
            return v;
        }

        // ---- Destroy ----
        internal static void Destroy(Object obj, float t)
        {
            if (!ReferenceEquals(obj, null)) toDestroy.Add((obj, Time.time + t));
        }

        public static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ActivationChanged(go, false);
                DestroyTree(go);
                go.transform._parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.enabled && c.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                if (c is MonoBehaviour mb2 && mb2.awoken) Call(mb2, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }
        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToList()) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        // ---- Invoke and coroutines ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float time) => invokes.Add((mb, method, Time.time + time));
        internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.mb == mb && (method == null || i.method == method));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static bool Ready(object w)
        {
            switch (w)
            {
                case null: return true;
                case WaitForSeconds s: return Time.time >= s.until;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                // WaitForEndOfFrame falls to this default, and Advance sets resumeFrame to the
                // next frame, so it resumes at the next frame's coroutine step, unlike Unity,
                // which resumes it at the end of the same frame, after rendering.
                default: return true;
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
                co.waiting = y;
                co.resumeFrame = FrameCount + 1;
                return;
            }
        }

        /// <summary>Runs an action at the start of a later frame (a service answering after a while).</summary>
        public static void After(int frames, Action action)
        {
            if (frames <= 0) EarlyTickers.Add(action);
            else EarlyTickers.Add(() => After(frames - 1, action));
        }

        /// <summary>The main thread's SynchronizationContext, as the Unity player gives it: a Task continuation on
        /// TaskScheduler.FromCurrentSynchronizationContext() runs on the main thread at the start of the next frame.</summary>
        public static readonly FrameContext Context = new FrameContext();
        /// <summary>Any other continuation runs off the main thread, as on the worker pool; here at the start of the
        /// next frame too, so that runs repeat, with Unity's main-thread-only calls refused.</summary>
        public static readonly WorkerScheduler Workers = new WorkerScheduler();

        /// <summary>Runs work on the main thread, the frame loop's.</summary>
        public static void Run(Action action)
        {
            var previous = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                var t = new System.Threading.Tasks.Task(action);
                t.RunSynchronously(Workers);
                if (t.Exception != null) throw t.Exception.InnerException;
            }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(previous); }
        }

        /// <summary>Engine calls that Unity allows on the main thread only throw anywhere else.</summary>
        internal static void MainThreadOnly(string call)
        {
            if (Workers.Running) throw new UnityException(call + " can only be called from the main thread.");
        }

        // ---- The frame ----
        public static void Step(float dt) => Run(() => StepFrame(dt));

        static void StepFrame(float dt)
        {
            Workers.Pump();
            Context.Pump();
            FrameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            var early = EarlyTickers.ToList();
            EarlyTickers.Clear();
            foreach (var a in early) a();
            Input.BeginFrame();

            // Start, before the first Update of each behaviour
            for (int pass = 0; pass < 4; pass++)
            {
                var pending = behaviours.Where(b => !b.started && !b.destroyed && b.awoken && b.isActiveAndEnabled).ToList();
                if (pending.Count == 0) break;
                foreach (var mb in pending)
                {
                    if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Call(mb, "Start");
                }
            }

            // Physics runs once per frame, and no behaviour ever gets FixedUpdate, unlike Unity,
            // which steps physics on a fixed timestep, zero or more times per frame, calling
            // FixedUpdate on each step.
            Physics2D.Simulate();
            Input.SendMouseDown();

            foreach (var mb in behaviours.ToList())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, "Update");

            foreach (var inv in invokes.Where(i => i.at <= Time.time + 1e-5f).ToList())
            {
                invokes.Remove(inv);
                if (inv.mb != null) Call(inv.mb, inv.method);
            }

            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.resumeFrame <= FrameCount && Ready(co.waiting)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);

            // No behaviour gets LateUpdate; only LateTickers run after Update and coroutines,
            // unlike Unity, which calls LateUpdate on every active and enabled behaviour after
            // Update.
            foreach (var t in LateTickers.ToList()) t();

            foreach (var d in toDestroy.Where(d => d.at <= Time.time + 1e-5f).ToList())
            {
                toDestroy.Remove(d);
                DestroyNow(d.obj);
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(o => o.destroyed);
            SceneManager.EndOfFrame();
            PlayerPrefs.Flush();
        }

        /// <summary>Sends an application message (OnApplicationFocus, OnApplicationPause, OnApplicationQuit) to every live behaviour.</summary>
        public static void SendToAll(string message, params object[] args)
        {
            foreach (var mb in behaviours.ToList())
                if (!mb.destroyed && mb.isActiveAndEnabled) Call(mb, message, args);
        }

        // ---- scenes ----
        internal static Scene NewScene(string name) => new Scene(name, sceneHandles++);
        internal static void UnloadSceneObjects(Scene s)
        {
            foreach (var go in objects.Where(o => !o.destroyed && o.scene.handle == s.handle && o.transform.parent == null).ToList())
                DestroyNow(go);
            invokes.RemoveAll(i => i.mb == null);
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }
    }

    public sealed class FrameContext : System.Threading.SynchronizationContext
    {
        readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback call, object state)> queue = new System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)>();
        public override void Post(System.Threading.SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        internal void Pump()
        {
            int n = queue.Count;
            while (n-- > 0 && queue.TryDequeue(out var work))
            {
                work.call(work.state);
                if (work.state is System.Threading.Tasks.Task t && t.IsFaulted) Debug.LogException(t.Exception.InnerException);
            }
        }
    }

    public sealed class WorkerScheduler : System.Threading.Tasks.TaskScheduler
    {
        readonly System.Collections.Concurrent.ConcurrentQueue<System.Threading.Tasks.Task> queue = new System.Collections.Concurrent.ConcurrentQueue<System.Threading.Tasks.Task>();
        internal bool Running;
        protected override void QueueTask(System.Threading.Tasks.Task task) => queue.Enqueue(task);
        protected override bool TryExecuteTaskInline(System.Threading.Tasks.Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);
        protected override IEnumerable<System.Threading.Tasks.Task> GetScheduledTasks() => queue.ToArray();
        internal void Pump()
        {
            int n = queue.Count;
            while (n-- > 0 && queue.TryDequeue(out var t))
            {
                Running = true;
                try { TryExecuteTask(t); }
                finally { Running = false; }
                if (t.IsFaulted) Debug.LogException(t.Exception.InnerException);
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object waiting;
        internal int resumeFrame;
        internal bool done;
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds, until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress stays at 0.9 until the operation completes, unlike Unity, where it rises from 0
        /// toward 0.9 while the scene loads.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
