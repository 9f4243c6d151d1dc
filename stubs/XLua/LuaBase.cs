// Stands in for the xLua library (XLua): the base of Lua references held from C#.
using System;

namespace XLua
{
    public abstract class LuaBase : IDisposable
    {
        internal readonly NLua.LuaBase reference;

        internal LuaBase(NLua.LuaBase reference)
        {
            this.reference = reference;
        }

        // Releases the C# side's reference; the Lua value lives on while Lua still uses it.
        public virtual void Dispose()
        {
            reference.Dispose();
        }
    }
}
