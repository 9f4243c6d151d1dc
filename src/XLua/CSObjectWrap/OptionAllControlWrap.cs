/*
 * Exposes OptionAllControl to Lua through xLua. __Register binds ResetPos, OptionAccess and
 * OptionQuit plus a constructor. The callbacks read self from stack slot 1, pick an overload by
 * argument count and Lua type, pass omitted actions as null, and turn C# exceptions into Lua
 * errors.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

namespace XLua.CSObjectWrap {
	public class OptionAllControlWrap {
		public static void __Register(IntPtr L) {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
			Type type = typeof(OptionAllControl);
			// Three methods and no getters or setters; OptionAccess covers both C# overloads under
			// one name.
			Utils.BeginObjectRegister (type, L, translator, 0, 3, 0, 0, -1);
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "ResetPos", new LuaCSFunction (_m_ResetPos));
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "OptionAccess", new LuaCSFunction (_m_OptionAccess));
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "OptionQuit", new LuaCSFunction (_m_OptionQuit));
			Utils.EndObjectRegister (type, L, translator, null, null, null, null, null);
			Utils.BeginClassRegister (type, L, new LuaCSFunction (__CreateInstance), 1, 0, 0);
			Utils.EndClassRegister (type, L, translator);
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int __CreateInstance(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				// Only the class table is on the stack for a no-argument constructor call.
				if (LuaAPI.lua_gettop (L) == 1) {
					OptionAllControl instance = new OptionAllControl ();
					translator.Push (L, instance);
					return 1;
				}
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			return LuaAPI.luaL_error (L, "invalid arguments to OptionAllControl constructor!");
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_ResetPos(IntPtr L) {
			try {
				// ResetPos takes no further arguments and no count is checked.
				OptionAllControl self = (OptionAllControl)ObjectTranslatorPool.Instance.Find (L).FastGetCSObj (L, 1);
				self.ResetPos ();
				return 0;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_OptionAccess(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				OptionAllControl self = (OptionAllControl)translator.FastGetCSObj (L, 1);
				int argCount = LuaAPI.lua_gettop (L);
				// A Lua boolean in slot 2 selects the bool overload, and a Vector3 value fails
				// this type test and falls to the later branches; slot 3 must be convertible to
				// UnityAction.
				if (argCount == 3 && LuaTypes.LUA_TBOOLEAN == LuaAPI.lua_type (L, 2) && translator.Assignable<UnityAction> (L, 3)) {
					bool isActive = LuaAPI.lua_toboolean (L, 2);
					UnityAction action = translator.GetDelegate<UnityAction> (L, 3);
					self.OptionAccess (isActive, action);
					return 0;
				}
				// With no action given, as in OptionAccess(true), null is passed as the action.
				if (argCount == 2 && LuaTypes.LUA_TBOOLEAN == LuaAPI.lua_type (L, 2)) {
					bool isActive = LuaAPI.lua_toboolean (L, 2);
					self.OptionAccess (isActive, (UnityAction)null);
					return 0;
				}
				// The position forms are tried after the boolean forms, and a position call always
				// also shows the access in OptionAllControl.
				if (argCount == 3 && translator.Assignable<Vector3> (L, 2) && translator.Assignable<UnityAction> (L, 3)) {
					Vector3 pos;
					translator.Get (L, 2, out pos);
					UnityAction action = translator.GetDelegate<UnityAction> (L, 3);
					self.OptionAccess (pos, action);
					return 0;
				}
				// For example, OptionAccess(pos) moves and shows the access but sets a null
				// action.
				if (argCount == 2 && translator.Assignable<Vector3> (L, 2)) {
					Vector3 pos;
					translator.Get (L, 2, out pos);
					self.OptionAccess (pos, (UnityAction)null);
					return 0;
				}
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			return LuaAPI.luaL_error (L, "invalid arguments to OptionAllControl.OptionAccess!");
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_OptionQuit(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				OptionAllControl self = (OptionAllControl)translator.FastGetCSObj (L, 1);
				int argCount = LuaAPI.lua_gettop (L);
				// With a UnityAction in slot 2 the action is passed on; with only self on the
				// stack, null is passed instead.
				if (argCount == 2 && translator.Assignable<UnityAction> (L, 2)) {
					UnityAction action = translator.GetDelegate<UnityAction> (L, 2);
					self.OptionQuit (action);
					return 0;
				}
				if (argCount == 1) {
					self.OptionQuit (null);
					return 0;
				}
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			// Any other shape, such as two arguments where slot 2 is not a UnityAction, ends here.
			return LuaAPI.luaL_error (L, "invalid arguments to OptionAllControl.OptionQuit!");
		}
	}
}
