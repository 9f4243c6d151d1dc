/*
 * Holds sprites and audio clips keyed by name: the Set methods fill the maps from resource arrays,
 * and the Get methods look up by name and return null for an unknown name.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;

[LuaCallCSharp]
public class ResProvider {

	private Dictionary<string, Sprite> spriteDic = new Dictionary<string, Sprite> ();
	private Dictionary<string, AudioClip> audioDic = new Dictionary<string, AudioClip> ();

	public Sprite GetSprite(string aName) {
		// A null name throws ArgumentNullException from ContainsKey.
		if (spriteDic.ContainsKey (aName)) {
			return spriteDic [aName];
		}
		return null;
	}

	public AudioClip GetAudioClip(string aName) {
		if (audioDic.ContainsKey (aName)) {
			return audioDic [aName];
		}
		return null;
	}

	public void SetSpriteResList(SpriteRes[] aRes) {
		foreach (SpriteRes item in aRes) {
			// Add throws on a repeated ResName, also across calls, and the entries added before
			// the repeat stay.
			spriteDic.Add (item.ResName, item.Res);
		}
	}

	public void SetAudioResList(AudioClipRes[] aRes) {
		foreach (AudioClipRes item in aRes) {
			audioDic.Add (item.ResName, item.Res);
		}
	}
		
	public SpriteRes[] GetAllSprite() {
		SpriteRes[] result = new SpriteRes[spriteDic.Count];
		int i = 0;
		// The order of the result follows dictionary enumeration.
		foreach (KeyValuePair<string, Sprite>  item in spriteDic) {
			result[i] = new SpriteRes { ResName = item.Key, Res = item.Value };
			i++;
		}
		return result;
	}
}
