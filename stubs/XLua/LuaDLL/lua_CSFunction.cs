// Stands in for the xLua library (XLua.LuaDLL): a C# function that native Lua calls with its state.
using System;
using System.Runtime.InteropServices;

namespace XLua.LuaDLL
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int lua_CSFunction(IntPtr L);
}
