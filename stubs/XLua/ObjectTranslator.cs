// Stands in for the xLua library (XLua): moves values between C# and the Lua stack of one LuaEnv, and hooks the
// generated wrappers in.
//
// C# objects reach Lua as NLua userdata: Lua reaches their methods, fields and properties by reflection
// (obj:Method(args), obj.field). When a type (or a base type) has a class XLua.CSObjectWrap.<FullName without
// dots>Wrap in a loaded assembly, its __Register runs the first time such an object reaches Lua (once per
// LuaEnv; an object a member or method gives back reaches Lua then), and the functions it registers come first:
// methods and OBJ_META_IDX entries for obj:Name(...), getters for obj.Name, setters for obj.Name = v; other
// members still go through reflection. The wrapper's creator is reachable as CS.<TypeName>(...) for wrapped types
// of the global namespace.
//
// A Vector3 in Lua: a C# Vector3 reaches Lua as a userdata of the boxed struct (v.x, v.y, v.z readable); Lua
// passes one either as such a userdata or as a table {x = .., y = .., z = ..} (z may be left out: 0).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;
using XLua.LuaDLL;

namespace XLua
{
    public class ObjectTranslator
    {
        // Run once per LuaEnv. Wrapper functions are native C functions that return (true, results...) or
        // (false, message) (see Utils.RegisterFunc); tramp wraps each one in a Lua function that raises the
        // message with error(), so no C# frame is ever long-jumped over.
        private const string Bootstrap = @"
local nlua_index, find_wrap, method_meta = ...
local wraps, hooked = {}, setmetatable({}, { __mode = 'k' })
local function ret(ok, ...)
    if ok then return ... end
    error((...), 2)
end
local function tramp(t)
    for k, f in pairs(t) do
        t[k] = function(...) return ret(f(...)) end
    end
    return t
end
local function load_wrap(x)
    local key, meta, methods, getters, setters, cls, clsmeta = find_wrap(x)
    if key and meta then
        wraps[key] = { meta = tramp(meta), methods = tramp(methods), getters = tramp(getters),
            setters = tramp(setters), cls = setmetatable(cls, tramp(clsmeta)) }
    end
    return key and wraps[key]
end
local function hook(obj)
    local mt = getmetatable(obj)
    if mt == nil then return false end
    local w = hooked[mt]
    if w == nil then
        w = load_wrap(obj) or false
        hooked[mt] = w
        if w then
            local nlua_newindex = mt.__newindex
            mt.__newindex = function(o, k, v)
                local s = w.setters[k]
                if s then s(o, v) else nlua_newindex(o, k, v) end
            end
        end
    end
    return w
end
local function hook_all(...)
    for i = 1, select('#', ...) do
        local v = select(i, ...)
        if type(v) == 'userdata' then hook(v) end
    end
    return ...
end
local function index(obj, key)
    local w = hook(obj)
    if w then
        local f = w.methods[key] or w.meta[key]
        if f ~= nil then return f end
        local g = w.getters[key]
        if g ~= nil then return g(obj) end
    end
    local v = nlua_index(obj, key)
    if getmetatable(v) == method_meta then
        return function(...) return hook_all(v(...)) end
    end
    return hook_all(v)
end
CS = setmetatable({}, { __index = function(t, name)
    local w = load_wrap(name)
    local cls = w and w.cls
    rawset(t, name, cls)
    return cls
end })
local function get(t, k) return t[k] end
local function set(t, k, v)
    if type(v) == 'userdata' then hook(v) end
    t[k] = v
end
local function dostring(chunk, name, env)
    local f, err
    if env == nil then f, err = load(chunk, name, 't') else f, err = load(chunk, name, 't', env) end
    if not f then error(err, 0) end
    return f()
end
return index, hook, get, set, setmetatable, dostring, function() return {} end, _G
";

        private static readonly lua_CSFunction findWrap = FindWrap;
        private static readonly IntPtr findWrapPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(findWrap);
        private static readonly Dictionary<Type, MethodInfo> registers = new Dictionary<Type, MethodInfo>();
        private static readonly Dictionary<Type, Func<LuaCall, Delegate>> delegateMakers = new Dictionary<Type, Func<LuaCall, Delegate>>();

        internal readonly NLua.Lua lua;
        internal readonly IntPtr main;
        internal readonly NLua.LuaFunction HookFunction;
        internal readonly NLua.LuaFunction GetFunction;
        internal readonly NLua.LuaFunction SetFunction;
        internal readonly NLua.LuaFunction SetMetaTableFunction;
        internal readonly NLua.LuaFunction DoStringFunction;
        internal readonly NLua.LuaFunction NewTableFunction;
        internal readonly NLua.LuaTable GlobalTable;
        private readonly Dictionary<Type, string> registered = new Dictionary<Type, string>();

        internal ObjectTranslator(NLua.Lua lua)
        {
            this.lua = lua;
            main = lua.State.Handle;
            ObjectTranslatorPool.Instance.Add(main, this);

            lua.State.GetField(KeraLua.LuaRegistry.Index, "luaNet_indexfunction");
            object nluaIndex = lua.Pop();
            Native.lua_pushcclosure(main, findWrapPointer, 0);
            object findWrapFunction = lua.Pop();
            // The meta table of the callable userdata by which NLua gives a C# method to Lua.
            lua.State.GetField(KeraLua.LuaRegistry.Index, "luaNet_function");
            object methodMeta = lua.Pop();
            object[] r = lua.LoadString(Bootstrap, "xlua").Call(nluaIndex, findWrapFunction, methodMeta);
            // NLua reads this registry entry when it makes the meta table of a C# type: from now on every C#
            // type's __index is the index function above.
            lua.Push(r[0]);
            lua.State.SetField((int)KeraLua.LuaRegistry.Index, "luaNet_indexfunction");
            HookFunction = (NLua.LuaFunction)r[1];
            GetFunction = (NLua.LuaFunction)r[2];
            SetFunction = (NLua.LuaFunction)r[3];
            SetMetaTableFunction = (NLua.LuaFunction)r[4];
            DoStringFunction = (NLua.LuaFunction)r[5];
            NewTableFunction = (NLua.LuaFunction)r[6];
            GlobalTable = (NLua.LuaTable)r[7];
        }

        public void Push(IntPtr L, object o)
        {
            lua.Push(ToLua(o));
            Native.lua_xmove(main, L, 1);
            if (Native.lua_type(L, -1) == (int)LuaTypes.LUA_TUSERDATA)
            {
                // Registers the type's wrapper now, so that its setters apply from the first assignment.
                lua.Push(HookFunction);
                Native.lua_xmove(main, L, 1);
                Native.lua_pushvalue(L, -2);
                if (Native.lua_pcallk(L, 1, 0, 0, IntPtr.Zero, IntPtr.Zero) != 0)
                {
                    Native.lua_settop(L, -2);
                }
            }
        }

        public object FastGetCSObj(IntPtr L, int index)
        {
            return Native.lua_type(L, index) == (int)LuaTypes.LUA_TUSERDATA ? GetRaw(L, index) : null;
        }

        public object GetObject(IntPtr L, int index, Type type)
        {
            return Convert(GetRaw(L, index), type);
        }

        public void Get(IntPtr L, int index, out Vector3 val)
        {
            val = (Vector3)Convert(GetRaw(L, index), typeof(Vector3));
        }

        public bool Assignable<T>(IntPtr L, int index)
        {
            object value = GetRaw(L, index);
            bool assignable = Assignable(value, typeof(T));
            if (!(value is NLua.LuaFunction))
            {
                (value as NLua.LuaBase)?.Dispose();
            }
            return assignable;
        }

        public T GetDelegate<T>(IntPtr L, int index)
        {
            return (T)Convert(GetRaw(L, index), typeof(T));
        }

        // The value at index as NLua gives it: nil -> null, boolean -> bool, integer -> long, float -> double,
        // string, table -> NLua.LuaTable, function -> NLua.LuaFunction, C# userdata -> the object.
        internal object GetRaw(IntPtr L, int index)
        {
            Native.lua_pushvalue(L, index);
            Native.lua_xmove(L, main, 1);
            return lua.Pop();
        }

        internal object ToLua(object value)
        {
            return value is LuaTable table ? table.table : value;
        }

        internal object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is NLua.LuaFunction function && typeof(Delegate).IsAssignableFrom(type))
            {
                return MakeDelegate(type, function);
            }
            if (value is NLua.LuaTable table)
            {
                if (type == typeof(LuaTable))
                {
                    return new LuaTable(this, table);
                }
                if (type == typeof(Vector3))
                {
                    return new Vector3(Number(table["x"]), Number(table["y"]), Number(table["z"]));
                }
                if (type.IsArray)
                {
                    var items = new List<object>();
                    for (object item; (item = table[(long)(items.Count + 1)]) != null;)
                    {
                        items.Add(Convert(item, type.GetElementType()));
                    }
                    Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        private bool Assignable(object value, Type type)
        {
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            if (value is NLua.LuaFunction)
            {
                return typeof(Delegate).IsAssignableFrom(type);
            }
            if (value is NLua.LuaTable table)
            {
                return type == typeof(LuaTable) || type.IsArray
                    || type == typeof(Vector3) && IsNumber(table["x"]) && IsNumber(table["y"]);
            }
            if (IsNumber(value))
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                return type.IsEnum || type.IsPrimitive && type != typeof(bool) && type != typeof(char);
            }
            return false;
        }

        private static bool IsNumber(object value)
        {
            return value is long || value is double;
        }

        private static float Number(object value)
        {
            return IsNumber(value) ? System.Convert.ToSingle(value, CultureInfo.InvariantCulture) : 0f;
        }

        // A C# delegate of the given type that calls the Lua function (in protected mode: a Lua error comes out as
        // NLua's LuaScriptException).
        private Delegate MakeDelegate(Type type, NLua.LuaFunction function)
        {
            Func<LuaCall, Delegate> maker;
            lock (delegateMakers)
            {
                if (!delegateMakers.TryGetValue(type, out maker))
                {
                    MethodInfo invoke = type.GetMethod("Invoke");
                    ParameterExpression call = Expression.Parameter(typeof(LuaCall), "call");
                    ParameterExpression[] parameters = invoke.GetParameters()
                        .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                    Expression body = Expression.Call(call, typeof(LuaCall).GetMethod(nameof(LuaCall.Invoke)),
                        Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))),
                        Expression.Constant(invoke.ReturnType, typeof(Type)));
                    if (invoke.ReturnType != typeof(void))
                    {
                        body = Expression.Convert(body, invoke.ReturnType);
                    }
                    maker = Expression.Lambda<Func<LuaCall, Delegate>>(Expression.Lambda(type, body, parameters), call).Compile();
                    delegateMakers.Add(type, maker);
                }
            }
            return maker(new LuaCall(this, function));
        }

        private sealed class LuaCall
        {
            private readonly ObjectTranslator translator;
            private readonly NLua.LuaFunction function;

            public LuaCall(ObjectTranslator translator, NLua.LuaFunction function)
            {
                this.translator = translator;
                this.function = function;
            }

            public object Invoke(object[] args, Type returnType)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = translator.ToLua(args[i]);
                }
                object[] results = function.Call(args);
                if (returnType == typeof(void))
                {
                    return null;
                }
                return translator.Convert(results != null && results.Length > 0 ? results[0] : null, returnType);
            }
        }

        // Called from Lua with a C# object or a type name. Returns nothing when no wrapper applies; the key of the
        // wrapped type when its wrapper is already registered in this LuaEnv; else the key followed by the six
        // tables the wrapper's __Register left on the stack (meta, methods, getters, setters, class, class meta).
        private static int FindWrap(IntPtr L)
        {
            int top = Native.lua_gettop(L);
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                object x = translator.GetRaw(L, 1);
                Type type = null;
                if (x is string name)
                {
                    type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                    type = type != null && FindRegister(type) != null ? type : null;
                }
                else if (x != null)
                {
                    type = x.GetType();
                    while (type != null && FindRegister(type) == null)
                    {
                        type = type.BaseType;
                    }
                }
                if (type == null)
                {
                    return 0;
                }
                if (translator.registered.TryGetValue(type, out string key))
                {
                    Native.PushString(L, key);
                    return 1;
                }
                key = type.FullName;
                Native.PushString(L, key);
                FindRegister(type).Invoke(null, new object[] { L });
                if (Native.lua_gettop(L) != top + 7)
                {
                    throw new InvalidOperationException(type + "Wrap.__Register left an unexpected stack");
                }
                translator.registered.Add(type, key);
                return 7;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("xlua: wrapper registration failed: " + e);
                Native.lua_settop(L, top);
                return 0;
            }
        }

        // __Register of XLua.CSObjectWrap.<type's full name without dots>Wrap, found in the loaded assemblies.
        private static MethodInfo FindRegister(Type type)
        {
            lock (registers)
            {
                if (!registers.TryGetValue(type, out MethodInfo register))
                {
                    string name = "XLua.CSObjectWrap." + type.FullName.Replace(".", "").Replace("+", "") + "Wrap";
                    Type wrap = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                    register = wrap?.GetMethod("__Register", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(IntPtr) }, null);
                    registers.Add(type, register);
                }
                return register;
            }
        }
    }
}
