// Stands in for the xLua library (XLua): finds the ObjectTranslator of a Lua state (or of one of its coroutines).
using System;
using System.Collections.Generic;
using XLua.LuaDLL;

namespace XLua
{
    public class ObjectTranslatorPool
    {
        public static ObjectTranslatorPool Instance { get; } = new ObjectTranslatorPool();

        private readonly Dictionary<IntPtr, WeakReference<ObjectTranslator>> translators =
            new Dictionary<IntPtr, WeakReference<ObjectTranslator>>();

        public ObjectTranslator Find(IntPtr L)
        {
            IntPtr main = Native.MainThread(L);
            lock (translators)
            {
                if (translators.TryGetValue(main, out WeakReference<ObjectTranslator> weak)
                    && weak.TryGetTarget(out ObjectTranslator translator))
                {
                    return translator;
                }
            }
            return null;
        }

        internal void Add(IntPtr main, ObjectTranslator translator)
        {
            lock (translators)
            {
                translators[main] = new WeakReference<ObjectTranslator>(translator);
            }
        }

        internal void Remove(IntPtr main)
        {
            lock (translators)
            {
                translators.Remove(main);
            }
        }
    }
}
