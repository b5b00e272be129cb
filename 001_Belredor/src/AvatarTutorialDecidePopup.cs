/*
 * Forwards the decide button press to callbackDecide, or does nothing when it is unset.
 */
using UnityEngine;
using System;

public class AvatarTutorialDecidePopup : MonoBehaviour {
	// 確定ボタンを押した時の処理
	[HideInInspector] public System.Action callbackDecide;
	
	public void OnDecideButton()
	{
		if (callbackDecide != null)
		{
			callbackDecide();
		}
	}
}
