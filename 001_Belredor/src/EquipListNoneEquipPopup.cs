/*
 * Relays a button press to the callback its owner set, if any.
 */
using System;
using UnityEngine;

public class EquipListNoneEquipPopup : MonoBehaviour
{
	[HideInInspector]	public Action	callback;

	public void		OnCallbackButton()
	{
		if ( callback != null ) {
			callback();
		}
	}
}
