// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent. A listener that throws is
// logged and the others still run.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Persistent calls run before runtime listeners, and each list is read from a snapshot, so
    /// changes made during Invoke apply from the next Invoke.
    /// </summary>
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        /// <summary>Calls wired in the editor (a prefab's): target component, method, object argument or null.</summary>
        internal readonly List<Tuple<Object, System.Reflection.MethodInfo, Object>> m_Persistent = new List<Tuple<Object, System.Reflection.MethodInfo, Object>>();

        /// <summary>Gives a copy's event the persistent calls, pointed at the copies (Instantiate's map).</summary>
        internal void CopyPersistentTo(UnityEventBase copy, Dictionary<object, object> map)
        {
            object target, arg = null;
            foreach (var call in m_Persistent)
            {
                map.TryGetValue(call.Item1, out target);
                if (call.Item3 != null)
                {
                    map.TryGetValue(call.Item3, out arg);
                }
                copy.m_Persistent.Add(Tuple.Create((Object)(target ?? call.Item1), call.Item2, (Object)(arg ?? call.Item3)));
            }
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        internal void InvokeAll(params object[] args)
        {
            foreach (var call in m_Persistent.ToArray())
            {
                try
                {
                    // A persistent call gets only its stored object argument or none, never the
                    // event's own arguments, unlike Unity's dynamic persistent calls.
                    call.Item2.Invoke(call.Item1, call.Item3 == null ? new object[0] : new object[] { call.Item3 });
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            foreach (Delegate listener in m_Listeners.ToArray())
            {
                try
                {
                    listener.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            m_Listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Listeners.Remove(call);
        }

        public void Invoke()
        {
            InvokeAll();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            m_Listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeAll(arg0);
        }
    }
}
