/*
 * Exposes ResProvider to Lua through xLua. __Register binds its five methods and a no-argument
 * constructor. Each callback takes self from stack slot 1, converts slot 2 to a string or resource
 * array, calls the matching C# method and pushes any result, with C# exceptions reported as Lua
 * errors.
 */
using System;
using UnityEngine;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

namespace XLua.CSObjectWrap {
	public class ResProviderWrap {
		public static void __Register(IntPtr L) {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
			Type type = typeof(ResProvider);
			// Five methods and no getters or setters, matching the five RegisterFunc calls.
			Utils.BeginObjectRegister (type, L, translator, 0, 5, 0, 0, -1);
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "GetSprite", new LuaCSFunction (_m_GetSprite));
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "GetAudioClip", new LuaCSFunction (_m_GetAudioClip));
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "SetSpriteResList", new LuaCSFunction (_m_SetSpriteResList));
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "SetAudioResList", new LuaCSFunction (_m_SetAudioResList));
			Utils.RegisterFunc (L, Utils.METHOD_IDX, "GetAllSprite", new LuaCSFunction (_m_GetAllSprite));
			Utils.EndObjectRegister (type, L, translator, null, null, null, null, null);
			Utils.BeginClassRegister (type, L, new LuaCSFunction (__CreateInstance), 1, 0, 0);
			Utils.EndClassRegister (type, L, translator);
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int __CreateInstance(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				// Only a constructor call with no arguments, leaving just the class table on the
				// stack, builds an instance.
				if (LuaAPI.lua_gettop (L) == 1) {
					ResProvider instance = new ResProvider ();
					translator.Push (L, instance);
					return 1;
				}
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
			return LuaAPI.luaL_error (L, "invalid arguments to ResProvider constructor!");
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_GetSprite(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				ResProvider self = (ResProvider)translator.FastGetCSObj (L, 1);
				// lua_tostring follows Lua's rule that a number converts to its text, so
				// GetSprite(3) looks up the name "3"; a nil yields null, which makes ContainsKey
				// in GetSprite throw and so returns a Lua error.
				string name = LuaAPI.lua_tostring (L, 2);
				Sprite sprite = self.GetSprite (name);
				// An unknown name yields null, which reaches Lua as nil.
				translator.Push (L, sprite);
				return 1;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_GetAudioClip(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				ResProvider self = (ResProvider)translator.FastGetCSObj (L, 1);
				// Same string conversion as in GetSprite.
				string name = LuaAPI.lua_tostring (L, 2);
				AudioClip clip = self.GetAudioClip (name);
				translator.Push (L, clip);
				return 1;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_SetSpriteResList(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				ResProvider self = (ResProvider)translator.FastGetCSObj (L, 1);
				// GetObject converts the Lua value in slot 2 to a SpriteRes array; a repeated
				// ResName makes SetSpriteResList throw partway, leaving the earlier entries added.
				SpriteRes[] resList = (SpriteRes[])translator.GetObject (L, 2, typeof(SpriteRes[]));
				self.SetSpriteResList (resList);
				return 0;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_SetAudioResList(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				ResProvider self = (ResProvider)translator.FastGetCSObj (L, 1);
				// As with sprites, entries before a repeated name remain after the error.
				AudioClipRes[] resList = (AudioClipRes[])translator.GetObject (L, 2, typeof(AudioClipRes[]));
				self.SetAudioResList (resList);
				return 0;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int _m_GetAllSprite(IntPtr L) {
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
				// GetAllSprite builds a new array on each call, so Lua gets a fresh array, not the
				// store itself.
				SpriteRes[] sprites = ((ResProvider)translator.FastGetCSObj (L, 1)).GetAllSprite ();
				translator.Push (L, sprites);
				return 1;
			} catch (Exception e) {
				return LuaAPI.luaL_error (L, "c# exception:" + e);
			}
		}
	}
}
