// Stands in for the xLua library (XLua): marks a type for xLua's code generation; a marker only here.
using System;

namespace XLua
{
    public class LuaCallCSharpAttribute : Attribute
    {
    }
}
