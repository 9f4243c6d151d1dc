/*
 * Exposes StarProgress to Lua through xLua. __Register builds the instance metatable with three
 * methods and a class table whose constructor is __CreateInstance. Each callback looks up the
 * ObjectTranslator for the Lua state, reads the receiver from stack slot 1 and any arguments from
 * later slots, calls the C# method, and returns how many values it pushed. A C# exception is
 * caught and raised as a Lua error through luaL_error.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

namespace XLua.CSObjectWrap;

public class StarProgressWrap
{
    public static void __Register(IntPtr L)
    {
        ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
        Type type = typeof(StarProgress);

        // The 3 here must equal the number of RegisterFunc calls on OBJ_META_IDX below, and those
        // calls must sit between this Begin and the EndObjectRegister call.
        Utils.BeginObjectRegister(type, L, translator, 0, 3, 0, 0, -1);

        Utils.RegisterFunc(L, Utils.OBJ_META_IDX, "Init", _m_Init);
        Utils.RegisterFunc(L, Utils.OBJ_META_IDX, "SetCount", _m_SetCount);
        Utils.RegisterFunc(L, Utils.OBJ_META_IDX, "ShowStarGetAnima", _m_ShowStarGetAnima);

        Utils.EndObjectRegister(type, L, translator, null, null, null,
            null, null);

        // The class side is registered after the object side, with __CreateInstance as the
        // function Lua calls to construct a StarProgress.
        Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);

        Utils.EndClassRegister(type, L, translator);
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int __CreateInstance(IntPtr L)
    {
        try {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            {
                // Only a stack of exactly one slot builds an object, so the constructor takes no
                // Lua arguments. Any extra argument skips this block and reaches the
                // invalid-arguments error below.
                if(LuaDLL.Lua.lua_gettop(L) == 1)
                {
                    
                    StarProgress gen_ret = new StarProgress();
                    translator.Push(L, gen_ret);
                    return 1;
                }
                
            }
            
        } catch(System.Exception gen_e) {
            return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
        }
        return LuaDLL.Lua.luaL_error(L, "invalid arguments to StarProgress constructor!");
    }
    
    
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int _m_Init(IntPtr L)
    {
        try {
            
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
            // Slot 1 is the receiver, for example from obj:Init(3). If that value is not a
            // StarProgress, the cast throws and the catch reports it as a Lua error.
            StarProgress gen_to_be_invoked = (StarProgress)translator.FastGetCSObj(L, 1);
            {
                // Slot 2 is read as an integer with no type check and passed straight to Init.
                int _count = LuaAPI.xlua_tointeger(L, 2);
                
                gen_to_be_invoked.Init( _count );
                

                
                
                return 0;
            }
        } catch(System.Exception gen_e) {
            return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
        }
    }
    
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int _m_SetCount(IntPtr L)
    {
        try {
            
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
            StarProgress gen_to_be_invoked = (StarProgress)translator.FastGetCSObj(L, 1);
            {
                int _count = LuaAPI.xlua_tointeger(L, 2);
                
                gen_to_be_invoked.SetCount( _count );
                

                
                
                return 0;
            }
        } catch(System.Exception gen_e) {
            return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
        }
    }
    
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int _m_ShowStarGetAnima(IntPtr L)
    {
        try {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
            StarProgress gen_to_be_invoked = (StarProgress)translator.FastGetCSObj(L, 1);
            
            // The overload is picked by stack size. A size of 1 means only the receiver was
            // passed, so the no-argument version runs. A size of 2 with a Vector3 in slot 2 runs
            // the world-position version. Any other shape, such as a string in slot 2, falls
            // through to the error at the end.
            int gen_param_count = LuaDLL.Lua.lua_gettop(L);
            
            if(gen_param_count == 1)
            {
                
                float gen_ret = gen_to_be_invoked.ShowStarGetAnima(  );
                // The float result goes back to Lua as a number, and the return value of 1 counts
                // that single pushed value.
                LuaAPI.lua_pushnumber(L, gen_ret);
                
                
                
                
                return 1;
            }
            if(gen_param_count == 2&& translator.Assignable<UnityEngine.Vector3>(L, 2)) 
            {
                UnityEngine.Vector3 _starImage_normalWorldPos; translator.Get(L, 2, out _starImage_normalWorldPos);
                
                float gen_ret = gen_to_be_invoked.ShowStarGetAnima( _starImage_normalWorldPos );
                LuaAPI.lua_pushnumber(L, gen_ret);
                
                
                
                
                return 1;
            }
            
        } catch (System.Exception gen_e) {
            return LuaDLL.Lua.luaL_error(L, "c# exception:" + gen_e);
        }
        return LuaDLL.Lua.luaL_error(L, "invalid arguments to StarProgress.ShowStarGetAnima!");
    }
}
