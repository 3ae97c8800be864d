// Stand-in for Unity's events (UnityEngine.Events): own code for the headless run, not Unity's.
// Listeners added at run time are kept in order; Invoke calls a snapshot of them, and an exception in one
// is logged and the others still run. Runtime listeners are not serialized, so Instantiate does not copy them;
// persistent calls (a target object's method, as the inspector wires them) are, and run before the runtime ones.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> listeners = new List<Delegate>();

        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Object target, string methodName, object argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        private List<Delegate> Listeners
        {
            get
            {
                if (listeners == null) listeners = new List<Delegate>();
                return listeners;
            }
        }

        internal void AddCall(Delegate call)
        {
            if (call != null) Listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        internal void InvokeCalls(Action<Delegate> invoke, params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                try
                {
                    System.Reflection.MethodInfo method = call.target.GetType().GetMethod(call.methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    method.Invoke(call.target, method.GetParameters().Length == 0 ? null : call.argument != null ? new[] { call.argument } : args);
                }
                catch (Exception e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            foreach (Delegate call in Listeners.ToArray())
            {
                try
                {
                    invoke(call);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void Invoke()
        {
            InvokeCalls(d => ((UnityAction)d)());
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeCalls(d => ((UnityAction<T0>)d)(arg0), arg0);
        }
    }
}
