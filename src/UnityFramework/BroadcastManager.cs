/*
 * Keeps one combined delegate per ushort key in a static map. AddListener merges a handler into
 * it, RemoveListener takes one out, and Broadcast fetches it and invokes it with the given
 * arguments. Enum keys become their number first, so EBROADCAST.DeviceEvent and
 * PublicEvent.DeviceEvent both reach key 9. A key holds only one delegate type at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Messages between the game's parts: listeners are kept per key with the argument types they take (0 to 2),
    /// and a broadcast calls the listeners of its key in the order they were added. A key is a ushort; the keys
    /// spelled as enum members are their numbers.
    /// </summary>
    public static class BroadcastManager
    {
        /// <summary>
        /// Once a key's last listener is removed, the key is absent rather than mapped to null.
        /// </summary>
        private static readonly Dictionary<ushort, Delegate> _listeners = new Dictionary<ushort, Delegate>();

        private static ushort Key(Enum key)
        {
            // Members of different enums with the same number share listeners. For example,
            // EBROADCASTTYPE.UserInfoRefresh and UPLOAD_PRIVACY_PUSH_VALUE_DONE both give 1010.
            return (ushort)Convert.ToInt32(key);
        }

        private static void Add(ushort key, Delegate handler)
        {
            Delegate current;
            _listeners.TryGetValue(key, out current);
            // A handler of another delegate type, such as Callback<int> on a key holding
            // Callback<string>, is logged and not added. With no entry, current is null and any
            // type is accepted.
            if (current != null && current.GetType() != handler.GetType())
            {
                Debug.LogError("BroadcastManager: key " + key + " listened with " + handler.GetType().Name + " and " + current.GetType().Name);
                return;
            }
            // Combine with a null current gives the handler itself; otherwise the new handler runs
            // after the earlier ones.
            _listeners[key] = Delegate.Combine(current, handler);
        }

        private static void Remove(ushort key, Delegate handler)
        {
            Delegate current;
            if (_listeners.TryGetValue(key, out current))
            {
                current = Delegate.Remove(current, handler);
                if (current == null)
                {
                    // Dropping the emptied key lets a later listener of a different type register
                    // on it.
                    _listeners.Remove(key);
                }
                else
                {
                    _listeners[key] = current;
                }
            }
        }

        private static T Get<T>(ushort key) where T : class
        {
            Delegate current;
            if (!_listeners.TryGetValue(key, out current))
            {
                return null;
            }
            // The as-cast yields null on a type mismatch, so after logging, the broadcast invokes
            // nothing.
            T handler = current as T;
            if (handler == null)
            {
                Debug.LogError("BroadcastManager: key " + key + " broadcast as " + typeof(T).Name + " but listened as " + current.GetType().Name);
            }
            return handler;
        }

        public static void AddListener(ushort key, Callback handler) { Add(key, handler); }
        public static void AddListener<T>(ushort key, Callback<T> handler) { Add(key, handler); }
        public static void AddListener<T1, T2>(ushort key, Callback<T1, T2> handler) { Add(key, handler); }
        public static void AddListener(Enum key, Callback handler) { Add(Key(key), handler); }
        public static void AddListener<T>(Enum key, Callback<T> handler) { Add(Key(key), handler); }
        public static void AddListener<T1, T2>(Enum key, Callback<T1, T2> handler) { Add(Key(key), handler); }

        public static void RemoveListener(ushort key, Callback handler) { Remove(key, handler); }
        public static void RemoveListener<T>(ushort key, Callback<T> handler) { Remove(key, handler); }
        public static void RemoveListener<T1, T2>(ushort key, Callback<T1, T2> handler) { Remove(key, handler); }
        public static void RemoveListener(Enum key, Callback handler) { Remove(Key(key), handler); }
        public static void RemoveListener<T>(Enum key, Callback<T> handler) { Remove(Key(key), handler); }
        public static void RemoveListener<T1, T2>(Enum key, Callback<T1, T2> handler) { Remove(Key(key), handler); }

        /// <summary>
        /// Delegates are immutable, so listeners added or removed during a broadcast do not change
        /// that broadcast's calls.
        /// </summary>
        public static void Broadcast(ushort key) { Get<Callback>(key)?.Invoke(); }
        public static void Broadcast<T>(ushort key, T arg) { Get<Callback<T>>(key)?.Invoke(arg); }
        public static void Broadcast<T1, T2>(ushort key, T1 arg1, T2 arg2) { Get<Callback<T1, T2>>(key)?.Invoke(arg1, arg2); }
        public static void Broadcast(Enum key) { Broadcast(Key(key)); }
        public static void Broadcast<T>(Enum key, T arg) { Broadcast(Key(key), arg); }
        public static void Broadcast<T1, T2>(Enum key, T1 arg1, T2 arg2) { Broadcast(Key(key), arg1, arg2); }
    }
}
