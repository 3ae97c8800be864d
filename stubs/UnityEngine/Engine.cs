// Stand-in for Unity's player loop (lifecycle messages, frames, coroutines, Invoke, Destroy, Time):
// own code for the headless run, not Unity's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private float waitUntilTime;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            owner.coroutines.Remove(this);
        }

        private bool Ready(Engine.Phase phase)
        {
            if (phase == Engine.Phase.Immediate) return true;
            if (waitingFor == null) return phase == Engine.Phase.Update;
            if (waitingFor is WaitForSeconds) return phase == Engine.Phase.Update && Time.time >= waitUntilTime;
            if (waitingFor is WaitForEndOfFrame) return phase == Engine.Phase.EndOfFrame;
            if (waitingFor is WaitForFixedUpdate) return phase == Engine.Phase.FixedUpdate;
            if (waitingFor is Coroutine) return phase == Engine.Phase.Update && ((Coroutine)waitingFor).Done;
            if (waitingFor is AsyncOperation) return phase == Engine.Phase.Update && ((AsyncOperation)waitingFor).isDone;
            if (waitingFor is CustomYieldInstruction) return phase == Engine.Phase.Update && !((CustomYieldInstruction)waitingFor).keepWaiting;
            return phase == Engine.Phase.Update;
        }

        internal void Step(Engine.Phase phase)
        {
            if (Done || !Ready(phase)) return;
            waitingFor = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (Done) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator && !(current is CustomYieldInstruction))
                {
                    stack.Push((IEnumerator)current);
                    continue;
                }
                if (current is WaitForSeconds) waitUntilTime = Time.time + ((WaitForSeconds)current).seconds;
                waitingFor = current;
                return;
            }
            Stop();
        }
    }

    /// <summary>
    /// The frame loop: the host calls Frame() for each frame it runs.
    /// </summary>
    internal static class Engine
    {
        internal enum Phase
        {
            Immediate,
            FixedUpdate,
            Update,
            EndOfFrame
        }

        private class PendingDestroy
        {
            public Object target;
            public float time;
        }

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Component> liveComponents = new List<Component>();
        private static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        private static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        private static readonly HashSet<Behaviour> enabledCalled = new HashSet<Behaviour>();
        private static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
        private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        internal static readonly List<Action> frameStartActions = new List<Action>();
        internal static int deferAwake;
        private static readonly List<Component> deferred = new List<Component>();

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed) yield return go;
            }
        }

        internal static void RunAtFrameStart(Action action)
        {
            frameStartActions.Add(action);
        }

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void Reset()
        {
            foreach (GameObject go in gameObjects) go.destroyed = true;
            foreach (Component c in liveComponents) c.destroyed = true;
            gameObjects.Clear();
            liveComponents.Clear();
            pendingStart.Clear();
            started.Clear();
            enabledCalled.Clear();
            destroyQueue.Clear();
            frameStartActions.Clear();
            deferred.Clear();
            awakened.Clear();
            executionOrder.Clear();
            deferAwake = 0;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        /// <summary>
        /// Calls a message method on a behaviour; an exception in it is logged as Unity would.
        /// </summary>
        internal static object Send(Object target, string name, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        private static void SendEnumerable(MonoBehaviour target, string name)
        {
            object result = Send(target, name);
            if (result is IEnumerator && target.gameObject.activeInHierarchy) target.StartCoroutine((IEnumerator)result);
        }

        internal static void ComponentAdded(Component c)
        {
            liveComponents.Add(c);
            if (deferAwake > 0)
            {
                deferred.Add(c);
                return;
            }
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        internal static void FlushDeferred()
        {
            if (deferAwake > 0) return;
            List<Component> list = new List<Component>(deferred);
            deferred.Clear();
            foreach (Component c in list)
            {
                if (!c.destroyed && c.gameObject.activeInHierarchy) Activate(c);
            }
        }

        private static readonly HashSet<Component> awakened = new HashSet<Component>();

        private static void Activate(Component c)
        {
            Behaviour b = c as Behaviour;
            if (!awakened.Contains(c))
            {
                awakened.Add(c);
                if (c is MonoBehaviour) Send((MonoBehaviour)c, "Awake");
                if (c.destroyed) return;
            }
            if (b != null && b.enabled && c.gameObject.activeInHierarchy && !enabledCalled.Contains(b))
            {
                enabledCalled.Add(b);
                if (c is MonoBehaviour) Send((MonoBehaviour)c, "OnEnable");
                if (!started.Contains(b) && !pendingStart.Contains(b)) pendingStart.Add(b);
            }
        }

        private static void Deactivate(Behaviour b)
        {
            if (!enabledCalled.Remove(b)) return;
            if (b is MonoBehaviour) Send((MonoBehaviour)b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (value) Activate(b);
            else Deactivate(b);
        }

        internal static void ActiveChanged(GameObject root, bool active)
        {
            foreach (GameObject go in root.transform.Walk(true))
            {
                if (active && !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (deferred.Contains(c)) continue;
                    if (active) Activate(c);
                    else if (c is Behaviour)
                    {
                        Deactivate((Behaviour)c);
                        if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add(new PendingDestroy { target = obj, time = Time.time + t });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is Transform)) DestroyNow(c);
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else SceneManager.RemoveRoot(go);
                go.transform.destroyed = true;
                go.destroyed = true;
                gameObjects.Remove(go);
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                if (component is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted.");
                    return;
                }
                Behaviour b = component as Behaviour;
                if (b != null) Deactivate(b);
                if (component is MonoBehaviour)
                {
                    MonoBehaviour mb = (MonoBehaviour)component;
                    mb.StopAllCoroutines();
                    if (awakened.Contains(component)) Send(mb, "OnDestroy");
                }
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                liveComponents.Remove(component);
                awakened.Remove(component);
                if (b != null)
                {
                    started.Remove(b);
                    pendingStart.Remove(b);
                }
                return;
            }
            obj.destroyed = true;
        }

        private static bool Runs(Component c)
        {
            Behaviour b = c as Behaviour;
            return !c.destroyed && c.gameObject.activeInHierarchy && (b == null || b.enabled);
        }

        internal static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();

        private static int Order(Component c)
        {
            int order;
            return executionOrder.TryGetValue(c.GetType(), out order) ? order : 0;
        }

        private static void Broadcast(string message)
        {
            List<Component> ordered = new List<Component>(liveComponents);
            if (executionOrder.Count > 0) ordered = ordered.OrderBy(Order).ToList();
            foreach (Component c in ordered)
            {
                if (c is MonoBehaviour && Runs(c) && awakened.Contains(c)) Send((MonoBehaviour)c, message);
            }
        }

        private static void StepCoroutines(Phase phase)
        {
            foreach (Component c in liveComponents.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed || mb.coroutines.Count == 0) continue;
                foreach (Coroutine co in mb.coroutines.ToArray()) co.Step(phase);
            }
        }

        /// <summary>
        /// Runs one frame of the given length in seconds.
        /// </summary>
        internal static void Frame(float seconds)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            // realtimeSinceStartup grows by the frame length the host passes in, so it follows the
            // simulated frames. Unity reads it from the real clock.
            Time.realtimeSinceStartup += seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            Action[] actions = frameStartActions.ToArray();
            frameStartActions.Clear();
            foreach (Action a in actions) a();

            foreach (Behaviour b in pendingStart.ToArray())
            {
                pendingStart.Remove(b);
                if (b.destroyed || started.Contains(b) || !b.isActiveAndEnabled) continue;
                started.Add(b);
                if (b is MonoBehaviour) SendEnumerable((MonoBehaviour)b, "Start");
            }

            // FixedUpdate and WaitForFixedUpdate coroutines run at most once per frame here, and
            // only when the scaled delta is above zero. Time.deltaTime also keeps the frame delta
            // while they run. Unity instead steps FixedUpdate on a fixed timestep, zero or more
            // times per frame, and gives fixedDeltaTime as deltaTime inside it.
            if (Time.deltaTime > 0f)
            {
                Broadcast("FixedUpdate");
                StepCoroutines(Phase.FixedUpdate);
            }

            Broadcast("Update");

            StepCoroutines(Phase.Update);

            foreach (Component c in liveComponents.ToArray())
            {
                if (!(c is MonoBehaviour) && Runs(c)) c.EngineUpdate();
            }

            Broadcast("LateUpdate");
            CullingGroup.TickAll();
            StepCoroutines(Phase.EndOfFrame);

            // Queued destroys are carried out only here, after LateUpdate, culling and
            // end-of-frame coroutines; an entry whose time is still ahead waits for a later frame.
            // Unity finishes a destroy after the current update loop but before rendering.
            foreach (PendingDestroy d in destroyQueue.ToArray())
            {
                if (d.time > Time.time) continue;
                destroyQueue.Remove(d);
                DestroyNow(d.target);
            }
            Input.EndFrame();
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (Component c in liveComponents.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed && awakened.Contains(c)) Send((MonoBehaviour)c, message, arg);
            }
        }
    }
}
