/*
 * Relays the decide and cancel button presses to optional callbacks, doing nothing when a callback
 * is unset.
 */
using System;
using UnityEngine;

public class GashaPopupCoinLess : MonoBehaviour
{
	[HideInInspector]
	public Action callbackCancel;

	[HideInInspector]
	public Action callbackDecide;

	public void OnDecideButton()
	{
		if (callbackDecide != null)
		{
			callbackDecide();
		}
	}

	public void OnCancelButton()
	{
		if (callbackCancel != null)
		{
			callbackCancel();
		}
	}
}
