/*
 * Lua-callable pass-through that sets the PlayerOption singleton's option-access position,
 * visibility and action, and its quit action.
 */
using UnityEngine;
using XLua;

[LuaCallCSharp]
public class OptionAllControl {
	
	public void ResetPos() {
		PlayerOption.Instance.SetOptionAccessPos (Vector3.zero);
	}

	public void OptionAccess(bool anIsActive, UnityEngine.Events.UnityAction aAction) {
		PlayerOption.Instance.SetOptionAccessActive (anIsActive);
		PlayerOption.Instance.SetOptionAccessAction(aAction);
	}

	/// <summary>
	/// Unlike the bool overload, this one always makes the access visible after moving it.
	/// </summary>
	public void OptionAccess(Vector3 aPos, UnityEngine.Events.UnityAction aAction) {
		PlayerOption.Instance.SetOptionAccessPos (aPos);
		PlayerOption.Instance.SetOptionAccessActive (true);
		PlayerOption.Instance.SetOptionAccessAction(aAction);
	}

	public void OptionQuit(UnityEngine.Events.UnityAction aAction) {
		PlayerOption.Instance.SetOptionQuitAction (aAction);

	}
}
