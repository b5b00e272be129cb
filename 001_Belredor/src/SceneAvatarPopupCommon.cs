/*
 * Stores the decide and cancel callbacks given to Boot and runs each from its button handler; a
 * null callback makes that button do nothing.
 */
using UnityEngine;

public class SceneAvatarPopupCommon : MonoBehaviour {
	System.Action callbackDecide;
	System.Action callbackCancel;

	public void Boot(System.Action _decide = null, System.Action _cancel = null) {
		callbackDecide = _decide;
		callbackCancel = _cancel;
	}

	public void OnDecideButton()
	{
		if (null != callbackDecide) {
			callbackDecide();
		}
	}

	public void OnCancelButton()
	{
		if (null != callbackCancel) {
			callbackCancel();
		}
	}
}
