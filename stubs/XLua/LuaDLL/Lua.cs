// Stands in for the xLua library (XLua.LuaDLL): the Lua C API calls the generated wrappers make, over the native
// Lua 5.4 that the KeraLua package ships.
using System;
using System.Runtime.InteropServices;

namespace XLua.LuaDLL
{
    public static class Lua
    {
        public static LuaTypes lua_type(IntPtr L, int index)
        {
            return (LuaTypes)Native.lua_type(L, index);
        }

        public static bool lua_toboolean(IntPtr L, int index)
        {
            return Native.lua_toboolean(L, index) != 0;
        }

        public static double lua_tonumber(IntPtr L, int index)
        {
            return Native.lua_tonumberx(L, index, IntPtr.Zero);
        }

        public static int lua_gettop(IntPtr L)
        {
            return Native.lua_gettop(L);
        }

        public static int xlua_tointeger(IntPtr L, int index)
        {
            return (int)Native.lua_tointegerx(L, index, IntPtr.Zero);
        }

        public static string lua_tostring(IntPtr L, int index)
        {
            IntPtr s = Native.lua_tolstring(L, index, out UIntPtr len);
            if (s == IntPtr.Zero)
            {
                return null;
            }
            byte[] bytes = new byte[(int)len];
            Marshal.Copy(s, bytes, 0, bytes.Length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public static void lua_pushnumber(IntPtr L, double number)
        {
            Native.lua_pushnumber(L, number);
        }

        /// <summary>
        /// Does not long-jump (a longjmp out of a C# callback is unsafe). As in xLua, it pushes the message and
        /// returns -1; the wrapper returns that, and the caller of every registered function (Utils.RegisterFunc)
        /// turns it into a real Lua error raised from Lua code.
        /// </summary>
        public static int luaL_error(IntPtr L, string message)
        {
            Native.PushString(L, message);
            return -1;
        }
    }
}
