// Stands in for the xLua library (XLua.LuaDLL): the Lua 5.4 C API functions used here, from the native liblua54
// that the KeraLua package ships.
using System;
using System.Runtime.InteropServices;

namespace XLua.LuaDLL
{
    internal static class Native
    {
        private const string Lib = "lua54";
        internal const int LUA_REGISTRYINDEX = -1001000;
        private const int LUA_RIDX_MAINTHREAD = 1;

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int lua_gettop(IntPtr L);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_settop(IntPtr L, int idx);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_rotate(IntPtr L, int idx, int n);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int lua_type(IntPtr L, int idx);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int lua_toboolean(IntPtr L, int idx);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern double lua_tonumberx(IntPtr L, int idx, IntPtr isnum);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern long lua_tointegerx(IntPtr L, int idx, IntPtr isnum);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr lua_tolstring(IntPtr L, int idx, out UIntPtr len);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr lua_pushlstring(IntPtr L, byte[] s, UIntPtr len);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_pushboolean(IntPtr L, int b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_rawset(IntPtr L, int idx);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int lua_rawgeti(IntPtr L, int idx, long n);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr lua_tothread(IntPtr L, int idx);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void lua_xmove(IntPtr from, IntPtr to, int n);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int lua_pcallk(IntPtr L, int nargs, int nresults, int errfunc, IntPtr ctx, IntPtr k);

        internal static void PushString(IntPtr L, string s)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            lua_pushlstring(L, bytes, (UIntPtr)bytes.Length);
        }

        // The main thread of the state that L (the main thread or a coroutine) belongs to.
        internal static IntPtr MainThread(IntPtr L)
        {
            lua_rawgeti(L, LUA_REGISTRYINDEX, LUA_RIDX_MAINTHREAD);
            IntPtr main = lua_tothread(L, -1);
            lua_settop(L, -2);
            return main;
        }
    }
}
