/*
 * Lua-callable pass-through to the AudioSys singleton for playing a number's audio and stopping
 * all audio.
 */
using UnityEngine;
using XLua;

[LuaCallCSharp]
public class NumberAudioPlayer {
	public float Play(int aint) {
		float result = AudioSys.Instance.PlayAudioNumber (aint);
		return result;
	}

	public void Stop() {
		 AudioSys.Instance.StopAll ();
	}
}
