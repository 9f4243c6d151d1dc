// Stands in for the xLua library (XLua): a Lua 5.4 state (NLua on KeraLua's native Lua).
using System;
using System.Text;

namespace XLua
{
    public class LuaEnv : IDisposable
    {
        private readonly NLua.Lua lua;
        private readonly ObjectTranslator translator;

        public LuaEnv()
        {
            lua = new NLua.Lua();
            lua.State.Encoding = Encoding.UTF8;
            translator = new ObjectTranslator(lua);
            Global = new LuaTable(translator, translator.GlobalTable);
        }

        public LuaTable Global { get; }

        public LuaTable NewTable()
        {
            return new LuaTable(translator, (NLua.LuaTable)translator.NewTableFunction.Call()[0]);
        }

        // Runs the chunk as Lua 5.4's load(chunk, chunkName, "t", env) would, env nil meaning the global
        // table, and returns its results. A syntax or runtime error comes out as NLua's LuaScriptException.
        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            object[] results = translator.DoStringFunction.Call(chunk, chunkName, env?.table) ?? new object[0];
            for (int i = 0; i < results.Length; i++)
            {
                if (results[i] is NLua.LuaTable table)
                {
                    results[i] = new LuaTable(translator, table);
                }
            }
            return results;
        }

        // One incremental step of the Lua garbage collector.
        public void Tick()
        {
            lua.State.GarbageCollector(KeraLua.LuaGC.Step, 0);
        }

        public void Dispose()
        {
            ObjectTranslatorPool.Instance.Remove(translator.main);
            lua.Dispose();
        }
    }
}
