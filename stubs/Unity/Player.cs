// Stand-in for the Unity engine's player loop: keeps the scene's objects, sends the lifecycle
// messages in Unity's order, runs coroutines, Invoke timers and game-time timers, and pumps a
// main-thread SynchronizationContext each frame as Unity's does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Player
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Func<bool>> updateHooks = new List<Func<bool>>();
        static readonly List<Func<bool>> lastUpdateHooks = new List<Func<bool>>();
        static long timerSeq;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MainThreadContext Context;
        internal static Thread MainThread;
        internal static bool QuitRequested;
        internal static bool Quitted;
        internal static bool Unpaced;
        internal static DateTime lastFrame;

        /// <summary>Makes the calling thread the engine's main thread.</summary>
        internal static void Init()
        {
            MainThread = Thread.CurrentThread;
            Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(Context);
            lastFrame = DateTime.UtcNow;
        }

        internal static bool IsMainThread => Thread.CurrentThread == MainThread;

        // ---------------------------------------------------------------- scene

        internal static void Register(GameObject go) { lock (roots) roots.Add(go); }
        internal static void Unroot(GameObject go) { lock (roots) roots.Remove(go); }
        internal static void Root(GameObject go) { if (!go.isPrefab) lock (roots) roots.Add(go); }

        internal static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            List<GameObject> r;
            lock (roots) r = roots.ToList();
            return r.Where(g => !g.isPrefab && !g.destroyed).SelectMany(g => GameObject.Descendants(g, includeInactive));
        }

        internal static IEnumerable<Object> FindObjectsOfType(Type type)
        {
            foreach (var g in AllObjects(false))
            {
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) yield return c;
            }
        }

        internal static GameObject Find(string name) => AllObjects(false).FirstOrDefault(g => g.name == name);

        /// <summary>Marks a built hierarchy as a prefab asset: out of the scene, no messages.</summary>
        internal static void MakePrefab(GameObject go)
        {
            foreach (var g in GameObject.Descendants(go, true)) g.isPrefab = true;
            Unroot(go);
        }

        // ---------------------------------------------------------------- messages

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
                    if (m != null) break;
                }
                methods[(type, name)] = m;
                return m;
            }
        }

        internal static object Send(Behaviour b, string name)
        {
            var m = FindMethod(b.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        internal static void AwakeAndEnable(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.enableCalled && !b.destroyed && b.go.activeInHierarchy)
            {
                b.enableCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void DisableBehaviour(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            b.RaiseDisabled();
            Send(b, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            if (go.isPrefab || go.destroyed || !go.activeInHierarchy) return;
            foreach (var b in go.components.OfType<Behaviour>().ToList())
            {
                if (!go.activeInHierarchy) return;
                if (!b.destroyed) AwakeAndEnable(b);
            }
            foreach (var child in go.transform.children.ToList())
            {
                if (!go.activeInHierarchy) return;
                if (child.gameObject.activeSelf) Activate(child.gameObject);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (var b in go.components.OfType<Behaviour>().ToList())
            {
                if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                DisableBehaviour(b);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            lock (destroyQueue) if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var g in GameObject.Descendants(go, true).Reverse().ToList())
                {
                    foreach (var c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform); else Unroot(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b) DisableBehaviour(b);
                DestroyComponent(c);
                c.go?.RemoveComponent(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) StopAllCoroutines(mb);
            if (c is Behaviour b)
            {
                if (b.awoken) Send(b, "OnDestroy");
                b.RaiseDestroyed();
            }
            lock (invokes) invokes.RemoveAll(i => i.owner == c);
            c.destroyed = true;
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            lock (coroutines) coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            lock (coroutines) foreach (var c in coroutines.Where(c => c.owner == owner && c.routine == routine).ToList()) Finish(c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) => Finish(co);

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            List<Coroutine> list;
            lock (coroutines) list = coroutines.Where(c => c.owner == owner).ToList();
            foreach (var c in list) Finish(c);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            if (co.child != null) Finish(co.child);
            lock (coroutines) coroutines.Remove(co);
        }

        static void Step(Coroutine co)
        {
            if (co.done) return;
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || co.done)
            {
                Finish(co);
                return;
            }
            var y = co.routine.Current;
            co.wait = y;
            co.child = null;
            if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
            else if (y is IEnumerator nested && !(y is Coroutine))
                co.child = StartCoroutine(co.owner, nested);
            else if (y is Coroutine c) co.child = c;
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var y = co.wait;
            if (endOfFrame) return y is WaitForEndOfFrame;
            switch (y)
            {
                case null: return true;
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine _: return co.child == null || co.child.done;
                case IEnumerator _: return co.child == null || co.child.done;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            List<Coroutine> list;
            lock (coroutines) list = coroutines.ToList();
            foreach (var co in list)
            {
                if (co.done || co.startedFrame == Time.frameCount && !endOfFrame && co.wait == null) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
        }

        // ---------------------------------------------------------------- Invoke and timers

        class InvokeEntry { public MonoBehaviour owner; public string method; public float at; public float repeat; }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            lock (invokes) invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner)
        {
            lock (invokes) invokes.RemoveAll(i => i.owner == owner);
        }

        static void RunInvokes()
        {
            List<InvokeEntry> due;
            lock (invokes) due = invokes.Where(i => i.at <= Time.time).ToList();
            foreach (var i in due)
            {
                lock (invokes)
                {
                    if (!invokes.Contains(i)) continue;
                    if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                }
                if (!i.owner.isActiveAndEnabled && i.repeat > 0) continue;
                Send(i.owner, i.method);
            }
        }

        internal class Timer : IDisposable
        {
            public double due; public long seq; public Action action;
            public void Dispose() { lock (timers) timers.Remove(this); }
        }

        /// <summary>Runs the action on the main thread once game time reaches the due time (seconds).</summary>
        internal static IDisposable Schedule(double dueGameTime, Action action)
        {
            var t = new Timer { due = dueGameTime, action = action };
            lock (timers)
            {
                t.seq = ++timerSeq;
                timers.Add(t);
            }
            return t;
        }

        static void RunTimers()
        {
            List<Timer> due;
            long limit;
            lock (timers)
            {
                limit = timerSeq;
                due = timers.Where(t => t.due <= Time.timeAsDouble && t.seq <= limit).OrderBy(t => t.due).ThenBy(t => t.seq).ToList();
                foreach (var t in due) timers.Remove(t);
            }
            foreach (var t in due)
            {
                try { t.action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>A check that runs once a frame at Update (UniTask's PlayerLoopTiming.Update) until it returns true.</summary>
        internal static void AddUpdateHook(Func<bool> hook, bool last)
        {
            var list = last ? lastUpdateHooks : updateHooks;
            lock (list) list.Add(hook);
        }

        static void RunHooks(List<Func<bool>> list)
        {
            List<Func<bool>> copy;
            lock (list) copy = list.ToList();
            foreach (var h in copy)
            {
                bool done;
                try { done = h(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) lock (list) list.Remove(h);
            }
        }

        // ---------------------------------------------------------------- frame

        static List<Behaviour> ActiveBehaviours()
        {
            var list = new List<Behaviour>();
            List<GameObject> r;
            lock (roots) r = roots.ToList();
            foreach (var g in r)
                if (!g.isPrefab && !g.destroyed) Collect(g, list);
            return list;
        }

        static void Collect(GameObject g, List<Behaviour> list)
        {
            if (!g.activeSelf) return;
            foreach (var c in g.components)
                if (c is Behaviour b && !b.destroyed && b.enabled && b.enableCalled) list.Add(b);
            for (int i = 0; i < g.transform.children.Count; i++) Collect(g.transform.children[i].gameObject, list);
        }

        static int lastW = -1, lastH = -1;

        /// <summary>Runs one frame: time, Start, Update, timers, posted continuations, coroutines,
        /// LateUpdate, end of frame, destroys.</summary>
        internal static void Frame()
        {
            var now = DateTime.UtcNow;
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            float dt;
            if (Unpaced) dt = 1f / fps;
            else
            {
                var wait = lastFrame.AddSeconds(1.0 / fps) - now;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                now = DateTime.UtcNow;
                dt = (float)Math.Min(0.333, (now - lastFrame).TotalSeconds);
            }
            lastFrame = now;
            Time.Advance(dt);
            Input.BeginFrame();

            var behaviours = ActiveBehaviours();
            foreach (var b in behaviours.Where(b => !b.started).ToList())
            {
                if (b.destroyed || !b.isActiveAndEnabled || b.started) continue;
                b.started = true;
                var r = Send(b, "Start");
                if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
            }

            RunHooks(updateHooks);
            foreach (var b in behaviours)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");
            RunInvokes();
            RunTimers();
            Context.Pump();
            RunCoroutines(false);
            foreach (var b in behaviours)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "LateUpdate");
            RunHooks(lastUpdateHooks);

            if (Screen.width != lastW || Screen.height != lastH)
            {
                bool first = lastW < 0;
                lastW = Screen.width; lastH = Screen.height;
                // OnRectTransformDimensionsChange goes to every active behaviour when the window
                // size changes, unlike Unity, which sends it only to components on a RectTransform
                // whose size actually changed.
                if (!first)
                    foreach (var b in ActiveBehaviours()) Send(b, "OnRectTransformDimensionsChange");
            }

            RunCoroutines(true);
            List<Object> destroy;
            lock (destroyQueue) { destroy = destroyQueue.ToList(); destroyQueue.Clear(); }
            foreach (var o in destroy) DestroyNow(o);

            if (QuitRequested && !Quitted) Quit();
        }

        /// <summary>OnApplicationQuit to every active behaviour, then OnDisable and OnDestroy.</summary>
        internal static void Quit()
        {
            Quitted = true;
            foreach (var b in ActiveBehaviours()) Send(b, "OnApplicationQuit");
            List<GameObject> r;
            lock (roots) r = roots.ToList();
            foreach (var g in r) DestroyNow(g);
        }
    }

    /// <summary>The main thread's SynchronizationContext: posted work runs in the next pump, once a frame.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Player.IsMainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Pump()
        {
            int n = queue.Count;
            for (int i = 0; i < n && queue.TryDequeue(out var item); i++)
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
