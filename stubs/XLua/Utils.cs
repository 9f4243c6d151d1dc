// Stands in for the xLua library (XLua): the registration calls of the generated wrappers
// (XLua.CSObjectWrap.<Type>Wrap.__Register). Begin*Register push tables on the Lua stack, RegisterFunc fills
// them, and ObjectTranslator hands what __Register left on the stack to the Lua side (see ObjectTranslator).
using System;
using System.Collections.Generic;
using XLua.LuaDLL;

namespace XLua
{
    public static class Utils
    {
        // Stack slots, from the top, between BeginObjectRegister and EndObjectRegister.
        public const int OBJ_META_IDX = -4;
        public const int METHOD_IDX = -3;
        public const int GETTER_IDX = -2;
        public const int SETTER_IDX = -1;

        private static readonly Dictionary<lua_CSFunction, Adapter> adapters = new Dictionary<lua_CSFunction, Adapter>();

        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int meta_count,
            int method_count, int getter_count, int setter_count, int type_id = -1)
        {
            Native.lua_createtable(L, 0, meta_count);
            Native.lua_createtable(L, 0, method_count);
            Native.lua_createtable(L, 0, getter_count);
            Native.lua_createtable(L, 0, setter_count);
        }

        // Leaves the four tables (meta, methods, getters, setters) on the stack for ObjectTranslator.
        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, lua_CSFunction csIndexer,
            lua_CSFunction csNewIndexer, Type base_type, lua_CSFunction arrayIndexer, lua_CSFunction arrayNewIndexer)
        {
        }

        // Pushes the class table, its meta table (whose __call is the creator) and the static getter and setter
        // tables.
        public static void BeginClassRegister(Type type, IntPtr L, lua_CSFunction creator, int class_field_count,
            int static_getter_count, int static_setter_count)
        {
            Native.lua_createtable(L, 0, class_field_count);
            Native.lua_createtable(L, 0, 1);
            Native.lua_createtable(L, 0, static_getter_count);
            Native.lua_createtable(L, 0, static_setter_count);
            if (creator != null)
            {
                RegisterFunc(L, -3, "__call", creator);
            }
        }

        // Drops the static getter and setter tables (no wrapper here has static members) and leaves the class
        // table and its meta table.
        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator)
        {
            Native.lua_settop(L, -3);
        }

        // Sets table[name] = func in the table at idx (a slot counted from the top). The value stored is a native C
        // function that calls func and returns (true, results...) or, after luaL_error, (false, message); the Lua
        // side wraps it so that false raises the message as a Lua error.
        public static void RegisterFunc(IntPtr L, int idx, string name, lua_CSFunction func)
        {
            Adapter adapter;
            lock (adapters)
            {
                if (!adapters.TryGetValue(func, out adapter))
                {
                    adapter = new Adapter(func);
                    adapters.Add(func, adapter);
                }
            }
            Native.PushString(L, name);
            Native.lua_pushcclosure(L, adapter.Pointer, 0);
            Native.lua_rawset(L, idx < 0 ? idx - 2 : idx);
        }

        private sealed class Adapter
        {
            private readonly lua_CSFunction func;
            private readonly lua_CSFunction native;
            public readonly IntPtr Pointer;

            public Adapter(lua_CSFunction func)
            {
                this.func = func;
                native = Invoke;
                Pointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(native);
            }

            private int Invoke(IntPtr L)
            {
                int count;
                try
                {
                    count = func(L);
                }
                catch (Exception e)
                {
                    count = LuaDLL.Lua.luaL_error(L, "c# exception:" + e);
                }
                if (count < 0)
                {
                    Native.lua_pushboolean(L, 0);
                    Native.lua_rotate(L, -2, 1);
                    return 2;
                }
                Native.lua_pushboolean(L, 1);
                Native.lua_rotate(L, -(count + 1), 1);
                return count + 1;
            }
        }
    }
}
