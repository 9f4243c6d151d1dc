// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent. A listener that throws is
// logged and the others still run.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();
        /// <summary>Calls set in the inspector (a view's event field), run before the listeners: {target, method, argument}.</summary>
        internal readonly List<object[]> m_PersistentCalls = new List<object[]>();

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        internal void InvokeAll(params object[] args)
        {
            foreach (object[] call in m_PersistentCalls.ToArray())
            {
                try
                {
                    ((System.Reflection.MethodInfo)call[1]).Invoke(call[0], call[2] == null ? null : new[] { call[2] });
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
