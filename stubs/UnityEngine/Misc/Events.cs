// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with 0-3 arguments.
// Listeners added at run time are really called by Invoke, after the persistent calls that a prefab wires in
// its data (m_PersistentCalls: a target object and the name of one of its public methods).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Shared listener list (the listeners are run-time only, never serialized).
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public abstract class UnityEventBase
    {
        [NonSerialized, JsonIgnore] private List<Delegate> m_Listeners;
        public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        [Serializable]
        public class PersistentCall
        {
            public Object target;
            public string method;
        }

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                var m = call.target.GetType().GetMethod(call.method, BindingFlags.Public | BindingFlags.Instance);
                try { m.Invoke(call.target, m.GetParameters().Length == 0 ? null : args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        protected void Add(Delegate d)
        {
            if (d == null) return;
            (m_Listeners ??= new List<Delegate>()).Add(d);
        }

        // Snapshot so listeners may add/remove listeners while being called.
        protected Delegate[] Snapshot() => m_Listeners == null ? Array.Empty<Delegate>() : m_Listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (var d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokePersistent(arg0, arg1, arg2);
            foreach (var d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }
}
