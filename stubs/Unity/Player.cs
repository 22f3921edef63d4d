// Stand-in for Unity's player loop (Start, Update, Invoke, coroutines, destroy, scene loading on the
// real clock) and SceneManager. The public members of Player are the host's part: the host registers
// scene builders, runs frames and delivers keys, touches and pointer events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class Coroutine : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal System.Threading.Tasks.Task task;
        public bool isDone => task.IsCompleted;
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public static class Player
    {
        class Routine : Coroutine { public MonoBehaviour owner; public IEnumerator it; public int frame; public bool dead; }
        class Call { public MonoBehaviour owner; public string method; public double due; public float rate; public bool dead; }

        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Call> calls = new List<Call>();
        static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pendingScene;
        static int frame;

        static double Now => clock.Elapsed.TotalSeconds;

        // Active objects of the scene, parents before children.
        internal static IEnumerable<GameObject> Scene()
        {
            var stack = new Stack<GameObject>(roots.Where(g => g.active && !g.destroyed).Reverse());
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                yield return g;
                for (int i = g.transform.children.Count - 1; i >= 0; i--)
                    if (g.transform.children[i].gameObject.active) stack.Push(g.transform.children[i].gameObject);
            }
        }

        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        internal static void LoadScene(string name)
        {
            if (scenes.ContainsKey(name)) pendingScene = name;
            else Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
        }

        // Empties the scene and forgets everything queued (for a host or test that starts again).
        public static void Reset()
        {
            foreach (var g in roots.ToArray()) Kill(g);
            routines.Clear(); calls.Clear(); doomed.Clear();
            pendingScene = null;
            Input.EndFrame();
        }

        public static void Press(KeyCode key) => Input.down.Add(key);
        public static void Release(KeyCode key) => Input.up.Add(key);
        public static void Touch(params Touch[] touches) => Input.touches = touches;

        // Delivers a pointer press (Began), release (Ended) or move (Moved) to the object's handlers.
        public static void Pointer(GameObject target, TouchPhase phase)
        {
            var data = new PointerEventData(EventSystem.current) { position = target.transform.position };
            foreach (var c in target.components.ToArray())
                Run(() =>
                {
                    if (phase == TouchPhase.Began && c is IPointerDownHandler d) d.OnPointerDown(data);
                    if (phase == TouchPhase.Ended && c is IPointerUpHandler u) u.OnPointerUp(data);
                    if (phase == TouchPhase.Moved && c is IPointerMoveHandler m) m.OnPointerMove(data);
                });
        }

        // One frame: Start, Update, due invokes, coroutines, end of frame, destroys, scene load.
        public static void Frame()
        {
            frame++;
            var live = Scene().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled && !b.destroyed).ToList();
            foreach (var b in live.Where(b => !b.started))
            {
                b.started = true;
                Message(b, "Start");
            }
            foreach (var b in live) if (!b.destroyed) Message(b, "Update");

            foreach (var c in calls.ToArray())
            {
                if (c.dead || Now < c.due) continue;
                if (c.owner == null) { c.dead = true; continue; }
                if (c.rate < 0) c.dead = true; else c.due += c.rate;
                Message(c.owner, c.method);
            }
            calls.RemoveAll(c => c.dead);

            foreach (var r in routines.ToArray()) if (Ready(r, false)) Step(r);
            foreach (var r in routines.ToArray()) if (Ready(r, true)) Step(r);
            routines.RemoveAll(r => r.dead);

            foreach (var d in doomed.Where(d => Now >= d.due).ToList())
            {
                doomed.Remove(d);
                if (d.obj is GameObject g) Kill(g);
                else if (d.obj is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
                else d.obj.destroyed = true;
            }

            if (pendingScene != null)
            {
                var name = pendingScene;
                Reset();
                scenes[name]();
            }
            Input.EndFrame();
        }

        static void Kill(GameObject g)
        {
            foreach (var child in g.transform.children.ToArray()) Kill(child.gameObject);
            g.destroyed = true;
            foreach (var c in g.components) c.destroyed = true;
            foreach (var b in g.components.OfType<MonoBehaviour>()) Message(b, "OnDestroy");
            if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
            else roots.Remove(g);
        }

        internal static void Doom(Object obj, float t) => doomed.Add((obj, Now + t));

        // Exceptions in the scripts are logged and the loop goes on, as in Unity.
        internal static void Run(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Message(MonoBehaviour b, string method)
        {
            // Only a method with no parameters is found, and what it returns is dropped, so a
            // Start that returns IEnumerator never runs its body; Unity runs such a Start as a
            // coroutine.
            var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null) Run(() => m.Invoke(b, null));
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator it)
        {
            var r = new Routine { owner = owner, it = it };
            routines.Add(r);
            Step(r);
            return r;
        }

        static bool Ready(Routine r, bool endOfFrame)
        {
            if (r.dead) return false;
            if (r.owner == null) { r.dead = true; return false; }
            var w = r.it.Current;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || r.frame == frame) return false;
            // A yielded Coroutine or IEnumerator, like null, resumes on the next frame; Unity
            // waits until that inner routine has finished.
            return w is AsyncOperation op ? op.isDone : !(w is CustomYieldInstruction y && y.keepWaiting);
        }

        static void Step(Routine r)
        {
            r.frame = frame;
            bool more = false;
            Run(() => more = r.it.MoveNext());
            if (!more) r.dead = true;
        }

        internal static void StopCoroutine(Coroutine routine) => ((Routine)routine).dead = true;

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) =>
            calls.Add(new Call { owner = owner, method = method, due = Now + time, rate = rate });

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var c in calls.Where(c => c.owner == owner && c.method == method)) c.dead = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            calls.Any(c => !c.dead && c.owner == owner && c.method == method);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // As in Unity, the new scene replaces the old one at the end of the frame.
        public static void LoadScene(string sceneName) => Player.LoadScene(sceneName);
    }
}
