/*
 * Exposes NumberAudioPlayer to Lua through xLua: it registers Play, Stop and a no-argument
 * constructor, and each callback takes self from stack slot 1, calls the C# method and turns C#
 * exceptions into Lua errors.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

namespace XLua.CSObjectWrap {
	public class NumberAudioPlayerWrap {
		public static void __Register(IntPtr L) {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
			Type type = typeof(NumberAudioPlayer);
			// Two methods and no getters or setters, matching the two RegisterFunc calls.
			Utils.BeginObjectRegister (type, L, translator, 0, 2, 0, 0, -1);
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "Play", new LuaCSFunction (_m_Play));
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "Stop", new LuaCSFunction (_m_Stop));
			Utils.EndObjectRegister (type, L, translator, null, null, null, null, null);
			Utils.BeginClassRegister (type, L, new LuaCSFunction (__CreateInstance), 1, 0, 0);
			Utils.EndClassRegister (type, L, translator);
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int __CreateInstance(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				// Only the class table is on the stack when Lua calls the constructor with no
				// arguments.
				if (LuaAPI.lua_gettop (L) == 1) {
					NumberAudioPlayer instance = new NumberAudioPlayer ();
					translator.Push (L, instance);
					return 1;
				}
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			return LuaAPI.luaL_error (L, "invalid arguments to NumberAudioPlayer constructor!");
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_Play(IntPtr L) {
			try {
				NumberAudioPlayer self = (NumberAudioPlayer)ObjectTranslatorPool.Instance.Find (L).FastGetCSObj (L, 1);
				// Slot 2 is converted to an integer without a count or type test.
				int number = LuaAPI.xlua_tointeger (L, 2);
				float duration = self.Play (number);
				// The float from Play is pushed as the single Lua return value.
				LuaAPI.lua_pushnumber (L, duration);
				return 1;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_Stop(IntPtr L) {
			try {
				NumberAudioPlayer self = (NumberAudioPlayer)ObjectTranslatorPool.Instance.Find (L).FastGetCSObj (L, 1);
				self.Stop ();
				// Stop returns nothing to Lua.
				return 0;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}
	}
}
