/*
 * Exposes GuideDrag to Lua through xLua: __Register binds the two methods, the HandleSprites
 * getter and setter, and a constructor for state L. Each callback finds the translator for L,
 * reads the C# object from stack slot 1, converts the remaining slots, calls the member and
 * returns how many values it pushed. Any C# exception is turned into a Lua error carrying the
 * exception text.
 */
using System;
using UnityEngine;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

namespace XLua.CSObjectWrap {
	public class GuideDragWrap {
		public static void __Register(IntPtr L) {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
			Type type = typeof(GuideDrag);
			// The counts 0, 2, 1, 1 are metamethods, methods, getters and setters, and they match
			// the RegisterFunc calls below, so change them together.
			Utils.BeginObjectRegister (type, L, translator, 0, 2, 1, 1, -1);
			// The method, getter and setter slots are separate. That is why
			// HandleSprites is registered twice.
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "OpenGuide", new LuaCSFunction (_m_OpenGuide));
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "CloseGuide", new LuaCSFunction (_m_CloseGuide));
			Utils.RegisterFunc (L, Utils.GETTER_IDX, "HandleSprites", new LuaCSFunction (_g_get_HandleSprites));
			Utils.RegisterFunc (L, Utils.SETTER_IDX, "HandleSprites", new LuaCSFunction (_s_set_HandleSprites));
			Utils.EndObjectRegister (type, L, translator, null, null, null, null, null);
			Utils.BeginClassRegister (type, L, new LuaCSFunction (__CreateInstance), 1, 0, 0);
			Utils.EndClassRegister (type, L, translator);
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int __CreateInstance(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				// Only a call with no arguments besides the class table itself creates an
				// instance.
				if (LuaAPI.lua_gettop (L) == 1) {
					GuideDrag instance = new GuideDrag ();
					translator.Push (L, instance);
					return 1;
				}
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			return LuaAPI.luaL_error (L, "invalid arguments to GuideDrag constructor!");
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_OpenGuide(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				GuideDrag self = (GuideDrag)translator.FastGetCSObj (L, 1);
				int argCount = LuaAPI.lua_gettop (L);
				// Overloads are chosen by stack size: 5 is self, two Vector3 values, interval and
				// mask alpha, and each smaller count drops the trailing numbers.
				if (argCount == 5 && translator.Assignable<Vector3> (L, 2) && translator.Assignable<Vector3> (L, 3) && LuaTypes.LUA_TNUMBER == LuaAPI.lua_type (L, 4) && LuaTypes.LUA_TNUMBER == LuaAPI.lua_type (L, 5)) {
					Vector3 beginPos;
					translator.Get (L, 2, out beginPos);
					Vector3 endPos;
					translator.Get (L, 3, out endPos);
					float interval = (float)LuaAPI.lua_tonumber (L, 4);
					float maskAlpha = (float)LuaAPI.lua_tonumber (L, 5);
					self.OpenGuide (beginPos, endPos, interval, maskAlpha);
					return 0;
				}
				if (argCount == 4 && translator.Assignable<Vector3> (L, 2) && translator.Assignable<Vector3> (L, 3) && LuaTypes.LUA_TNUMBER == LuaAPI.lua_type (L, 4)) {
					Vector3 beginPos;
					translator.Get (L, 2, out beginPos);
					Vector3 endPos;
					translator.Get (L, 3, out endPos);
					float interval = (float)LuaAPI.lua_tonumber (L, 4);
					// The missing mask alpha gets 0.7, the same default OpenGuide declares.
					self.OpenGuide (beginPos, endPos, interval, 0.7f);
					return 0;
				}
				if (argCount == 3 && translator.Assignable<Vector3> (L, 2) && translator.Assignable<Vector3> (L, 3)) {
					Vector3 beginPos;
					translator.Get (L, 2, out beginPos);
					Vector3 endPos;
					translator.Get (L, 3, out endPos);
					// Both numbers take their defaults, 7 and 0.7, so the stored delay becomes 6.8
					// seconds.
					self.OpenGuide (beginPos, endPos, 7f, 0.7f);
					return 0;
				}
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			// Reached by any other count or types, for example a string in slot 4.
			return LuaAPI.luaL_error (L, "invalid arguments to GuideDrag.OpenGuide!");
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_CloseGuide(IntPtr L) {
			try {
				// There is no argument check here; a wrong or missing self surfaces as a C#
				// exception and so as a Lua error.
				GuideDrag self = (GuideDrag)ObjectTranslatorPool.Instance.Find (L).FastGetCSObj (L, 1);
				self.CloseGuide ();
				return 0;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _g_get_HandleSprites(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				GuideDrag self = (GuideDrag)translator.FastGetCSObj (L, 1);
				translator.Push (L, self.HandleSprites);
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			// One value, the array, is left for Lua.
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _s_set_HandleSprites(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				GuideDrag self = (GuideDrag)translator.FastGetCSObj (L, 1);
				// GetObject converts slot 2 to a Sprite array before it is stored.
				self.HandleSprites = (Sprite[])translator.GetObject (L, 2, typeof(Sprite[]));
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			return 0;
		}
	}
}
