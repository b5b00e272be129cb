/*
 * One tile of the multi-draw result list. Boot shows the new marker and loads the item icon;
 * press-start and press-stop handlers run and stop a counting coroutine, and if the count reaches
 * 1.5 the callback receives the item. The count adds Time.fixedDeltaTime once per frame, so with a
 * step of 0.02 it fires after 75 frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GashaMultiResultItem : MonoBehaviour
{
	private const float LONG_PRESS_ACTION_TIME = 1.5f;

	private SceneGasha sceneGasha;

	private GashaResultItem resultItem;

	[SerializeField]
	private UITexture itemTexture;

	[SerializeField]
	private UISprite newItemIcon;

	[HideInInspector]
	public Action<GashaResultItem> callback;

	private float pressTime;

	private IDictionary iconInfo = new Dictionary<string, object>();

	private OmIconTextureAttach textureAttach;

	private Coroutine coroutine;

	/// <summary>
	/// Builds the same icon keys as the draw animation, with the gender taken from the player's own
	/// data.
	/// </summary>
	public void Boot(SceneGasha _scene, GashaResultItem itemData)
	{
		sceneGasha = _scene;
		resultItem = itemData;
		newItemIcon.gameObject.SetActive(itemData.isNew);
		textureAttach = itemTexture.GetComponent<OmIconTextureAttach>();
		if (textureAttach != null)
		{
			itemTexture.mainTexture = null;
			iconInfo.Clear();
			iconInfo.Add("item_type", 1);
			iconInfo.Add("item_id", itemData.itemId);
			iconInfo.Add("mng_id", itemData.manageId);
			iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
			iconInfo.Add("avatar_category", itemData.equipmentType);
			iconInfo.Add("rarity", itemData.rarity);
			textureAttach.Load(iconInfo);
		}
	}

	/// <summary>
	/// The handle is kept so OnCountStop can stop this coroutine.
	/// </summary>
	public void OnCountStart()
	{
		pressTime = 0f;
		coroutine = StartCoroutine(LongPressCount());
	}

	private IEnumerator LongPressCount()
	{
		while (pressTime < LONG_PRESS_ACTION_TIME)
		{
			pressTime += Time.fixedDeltaTime;
			yield return null;
		}
		if (callback != null)
		{
			callback(resultItem);
		}
	}

	/// <summary>
	/// Stopping before the count reaches 1.5 means the callback is never invoked for that press.
	/// </summary>
	public void OnCountStop()
	{
		StopCoroutine(coroutine);
	}
}
