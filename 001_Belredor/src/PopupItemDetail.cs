/*
 * Item detail popup. Boot loads the icon, looks up the name and description by type and id, and
 * shows the count against its max; the close button calls the handler given to Boot.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PopupItemDetail : MonoBehaviour {

	[SerializeField]
	private UITexture itemTexture;
	[SerializeField]
	private UILabel itemNameLabel;
	[SerializeField]
	private UILabel itemCountLabel;
	[SerializeField]
	private UILabel itemDescriptionLabel;

	private Action callbackClose;

	private OmIconTextureAttach textureAttach;

	/// <summary>
	/// Reused across Boot calls, so it is cleared before the type and id keys are added again.
	/// </summary>
	private System.Collections.IDictionary iconInfo = new Dictionary<string, object>();

	public void Boot (ItemListDetail detail, Action callback){
		callbackClose = callback;

		textureAttach = itemTexture.GetComponent<OmIconTextureAttach>();
		if (textureAttach != null){
			itemTexture.mainTexture = null;
		iconInfo.Clear();
		iconInfo.Add("item_type", detail.type);
		iconInfo.Add("item_id", detail.id);
			textureAttach.Load(iconInfo, null);
		}

		string name = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)detail.type, detail.id.ToString());
		if (string.IsNullOrEmpty(name)){
			name = string.Empty;
		}
		itemNameLabel.text = name;
		string description = OmGlobalValues.GetInstance().GetParamDescriptionById((OmGlobalValues.ParamType)detail.type, detail.id.ToString());
		// An empty description leaves the label's earlier text in place, so a reused popup can
		// keep showing the previous item's description.
		if (!string.IsNullOrEmpty(description)){
			itemDescriptionLabel.text = description;
		}
		int count = detail.count;
		// The shown count is capped at max, e.g. 12 owned with max 10 shows 10/10.
		if (count > detail.max){
			count = detail.max;
		}
		itemCountLabel.text = count.ToString() + "/" + detail.max.ToString();
	}

	public void OnCloseButton(){
		if (callbackClose != null){
			callbackClose();
		}
	}
}
