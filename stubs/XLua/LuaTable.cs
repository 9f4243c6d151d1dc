// Stands in for the xLua library (XLua): a Lua table held from C#. Reads and writes go through small Lua
// functions called in protected mode, so a metamethod's error surfaces as a C# exception (NLua's
// LuaScriptException).
using System;

namespace XLua
{
    public class LuaTable : LuaBase
    {
        internal readonly NLua.LuaTable table;
        private readonly ObjectTranslator translator;

        internal LuaTable(ObjectTranslator translator, NLua.LuaTable table) : base(table)
        {
            this.translator = translator;
            this.table = table;
        }

        // table[key] (metamethods apply), converted to TValue; a Lua function becomes a delegate of TValue that
        // calls it, nil becomes null (or default).
        public void Get<TValue>(string key, out TValue value)
        {
            Get<string, TValue>(key, out value);
        }

        public void Get<TKey, TValue>(TKey key, out TValue value)
        {
            object[] results = translator.GetFunction.Call(table, translator.ToLua(key));
            value = (TValue)translator.Convert(results != null && results.Length > 0 ? results[0] : null, typeof(TValue));
        }

        // table[key] = value; a C# object becomes a userdata whose members Lua reaches by reflection, or through
        // its generated wrapper where one exists.
        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            translator.SetFunction.Call(table, translator.ToLua(key), translator.ToLua(value));
        }

        public void SetMetaTable(LuaTable metaTable)
        {
            translator.SetMetaTableFunction.Call(table, metaTable?.table);
        }
    }
}
