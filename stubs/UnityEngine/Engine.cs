// Stand-in for the Unity engine (UnityEngine): the scene and the player loop. Each frame advances time by a
// fixed 1/30 s, then runs Start, FixedUpdate, the 2D triggers, Update, Invoke, coroutines, LateUpdate, OnGUI,
// end-of-frame coroutines and the pending destroys. An exception in one callback is logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal enum Phase
        {
            None,
            FixedUpdate,
            Update,
            EndOfFrame,
        }

        internal sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        private static Phase s_Phase;

        internal static void AddRoot(GameObject go)
        {
            if (!s_Roots.Contains(go))
            {
                s_Roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            s_Roots.Remove(go);
        }

        /// <summary>Delivers Awake, OnEnable and OnDisable to the behaviours of a hierarchy after a change.</summary>
        internal static void RefreshState(GameObject go)
        {
            if (go.m_IsAsset || go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    RefreshBehaviour(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                RefreshState(child.gameObject);
            }
        }

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            GameObject go = mb.m_GameObject;
            if (mb.m_Destroyed || go == null || go.m_IsAsset)
            {
                return;
            }
            if (!mb.m_Awoken && go.activeInHierarchy)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                Call(mb, "Awake");
            }
            bool active = go.activeInHierarchy && !mb.m_Destroyed;
            bool enable = active && mb.m_Enabled;
            if (enable && !mb.m_OnEnabled)
            {
                mb.m_OnEnabled = true;
                Call(mb, "OnEnable");
            }
            else if (!enable && mb.m_OnEnabled)
            {
                mb.m_OnEnabled = false;
                Call(mb, "OnDisable");
            }
            if (!active)
            {
                StopCoroutines(mb, c => true);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && (argCount < 0 || m.GetParameters().Length == argCount) && !m.ContainsGenericParameters)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_Methods[key] = found;
            return found;
        }

        /// <summary>Calls a lifecycle message if the behaviour's class declares it, logging what it throws.</summary>
        internal static void Call(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
            if (m != null)
            {
                Run(mb, m, args);
            }
        }

        private static void Run(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Calls a method by name with the given arguments (or none), as SendMessage and Invoke do.</summary>
        internal static void Invoke(MonoBehaviour mb, string methodName, object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), methodName, args.Length) ?? FindMethod(mb.GetType(), methodName, 0);
            if (m != null)
            {
                Run(mb, m, m.GetParameters().Length == 0 ? new object[0] : args);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine, methodName);
            s_Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Coroutines)
            {
                if (c.m_Owner == owner && match(c))
                {
                    c.m_Done = true;
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = methodName, Time = UnityEngine.Time.time + time, Repeat = repeat });
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!s_DestroyQueue.Contains(obj))
            {
                s_DestroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform t)
            {
                DestroyGameObject(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_GameObject?.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            bool wasActive = go.m_ActiveSelf;
            go.m_ActiveSelf = false;
            RefreshState(go);
            go.m_ActiveSelf = wasActive;
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DestroyGameObject(child.gameObject);
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                DestroyComponent(c);
            }
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.m_Transform);
            }
            RemoveRoot(go);
            go.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                if (mb.m_OnEnabled)
                {
                    mb.m_OnEnabled = false;
                    Call(mb, "OnDisable");
                }
                if (mb.m_Awoken)
                {
                    Call(mb, "OnDestroy");
                }
                StopCoroutines(mb, x => true);
                s_Invokes.RemoveAll(i => i.Owner == mb);
                s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
        }

        private static bool Alive(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.m_OnEnabled;
        }

        internal static void Frame()
        {
            Networking.UnityWebRequest.CompletePending();
            Time.Advance();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (Alive(mb) && !mb.m_Started)
                {
                    mb.m_Started = true;
                    Call(mb, "Start");
                }
            }
            s_Phase = Phase.FixedUpdate;
            // FixedUpdate runs exactly once a frame here, while Unity runs it zero or more times a
            // frame to keep pace with its fixed timestep.
            Broadcast("FixedUpdate", true);
            Collider2D.Step();
            ResumeCoroutines(Phase.FixedUpdate);
            s_Phase = Phase.Update;
            Broadcast("Update", true);
            RunInvokes();
            ResumeCoroutines(Phase.Update);
            Broadcast("LateUpdate", true);
            // OnGUI is called once a frame here, while Unity calls it several times a frame, at
            // least once for layout and once for repaint.
            Broadcast("OnGUI", true);
            s_Phase = Phase.EndOfFrame;
            ResumeCoroutines(Phase.EndOfFrame);
            // Pending destroys finish after the end-of-frame coroutines have resumed, while Unity
            // completes them before rendering, and so before those coroutines run.
            while (s_DestroyQueue.Count > 0)
            {
                Object obj = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            s_Phase = Phase.None;
        }

        /// <summary>Sends a message to every live behaviour (only to started ones for the update messages).</summary>
        internal static void Broadcast(string message, bool startedOnly, params object[] args)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (Alive(mb) && (mb.m_Started || !startedOnly))
                {
                    Call(mb, message, args);
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(entry) || Time.time < entry.Time)
                {
                    continue;
                }
                if (entry.Repeat > 0)
                {
                    entry.Time += entry.Repeat;
                }
                else
                {
                    s_Invokes.Remove(entry);
                }
                if (!entry.Owner.m_Destroyed)
                {
                    Invoke(entry.Owner, entry.Method, new object[0]);
                }
            }
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (!c.m_Done && c.Ready(phase))
                {
                    c.Step();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        /// <summary>Destroys every object of the scene (OnDisable, OnDestroy), as when the player quits.</summary>
        internal static void DestroyScene()
        {
            // An OnDestroy may make a new object (a singleton reached while the scene goes); a few passes take those too.
            for (int pass = 0; pass < 3 && s_Roots.Count > 0; pass++)
            {
                foreach (GameObject go in s_Roots.ToArray())
                {
                    DestroyNow(go);
                }
            }
        }

        /// <summary>Destroys the whole scene and forgets all state, for a fresh start.</summary>
        internal static void Reset()
        {
            DestroyScene();
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_DestroyQueue.Clear();
            Collider2D.Reset();
            Time.Reset();
        }
    }
}
