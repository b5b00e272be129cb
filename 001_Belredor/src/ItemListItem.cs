/*
 * One cell of the item grid. Boot stores an item record and a tap handler, shows the owned count
 * and starts loading the item's icon, and OnOpenDetail later passes the stored record back through
 * that handler.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ItemListItem : MonoBehaviour {

	#region inspector
	[SerializeField]
	private UITexture itemTexture;
	[SerializeField]
	private UILabel itemCountLabel;

	#endregion

	#region private

	private ItemListDetail itemDetail;
	private Action<ItemListDetail> callback = null;

	#endregion

	#region Member variable

	private bool isScroll = false;
	#endregion

	#region private variable
	private Coroutine coroutine;
	#endregion

	/// <summary>
	/// アイテム詳細データのセット
	/// </summary>
	public void Boot(ItemListDetail detail, Action<ItemListDetail> callback){
		itemDetail = detail;
		this.callback = callback;
		itemCountLabel.text = itemDetail.count.ToString();
		// The icon is loaded only when the texture carries this component; the texture is cleared
		// first, and the load is keyed by the item's type and id with no completion callback.
		OmIconTextureAttach attach = itemTexture.GetComponent<OmIconTextureAttach>();
		if (attach != null){
			itemTexture.mainTexture = null;
			System.Collections.IDictionary iconInfo = new Dictionary<string, object>();
			iconInfo.Add("item_type", detail.type);
			iconInfo.Add("item_id", detail.id);
			attach.Load(iconInfo, null);
		}
		UIWidget widget = gameObject.GetComponent<UIWidget>();
		if (widget != null){
			widget.depth = 10;
		}
	}

	public void OnOpenDetail(){
		if (callback != null){
			callback(itemDetail);
		}
	}

}
