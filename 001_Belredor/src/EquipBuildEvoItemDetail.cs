/*
 * Fills a detail panel with the name, description, capped count and icon of either a booster or an
 * evolution item, and passes close button presses on to a callback set by the caller. Boot reads
 * the icon loader from the texture's object, then fills the labels and requests the icon. If both
 * items are passed, the evolution item's values overwrite the booster's because its block runs
 * second.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 武器合成アイテム詳細表示クラス.
/// </summary>
public class EquipBuildEvoItemDetail : MonoBehaviour
{
	/// <summary>
	/// 表示の閉じるボタンが押された.
	/// </summary>
	[HideInInspector]
	public Action callbackClose = null;
	
	#region Private SerializeField

	/// <summary>
	/// 画像.
	/// </summary>
	[SerializeField]
	private UITexture itemTexture;

	/// <summary>
	/// テキスト.
	/// </summary>
	[SerializeField]
	private UILabel itemNameLabel;
	
	/// <summary>
	/// テキスト.
	/// </summary>
	[SerializeField]
	private UILabel itemCountLabel;

	/// <summary>
	/// テキスト.
	/// </summary>
	[SerializeField]
	private UILabel itemDescription;

	#endregion

	#region Private Variables

	/// <summary>
	/// Looked up in Boot from the texture's object; when it is null, the icon request is skipped
	/// and only the labels change.
	/// </summary>
	private OmIconTextureAttach textureAttach;
	/// <summary>
	/// Reused for each icon request and cleared before each fill, so keys from an earlier call
	/// never linger.
	/// </summary>
	private IDictionary iconInfo = new Dictionary<string, object>();

	#endregion

	public EquipBuildEvoItemDetail()
	{
	}

	/// <summary>
	/// Either argument may be null; with both null only the loader lookup runs and the labels keep
	/// their earlier text.
	/// </summary>
	public void Boot(Booster _booster = null,EvolutionItem _evoItem = null)
	{
		this.textureAttach = this.itemTexture.GetComponent<OmIconTextureAttach>();

		if (_booster != null) {
			string name = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.EquipmentBuildUpBooster, _booster.id.ToString());
			if (!string.IsNullOrEmpty (name)) {
				this.itemNameLabel.text = name;
			} else {
				this.itemNameLabel.text = string.Empty;
			}

			string description = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.EquipmentBuildUpBooster, _booster.id.ToString());
			if (!string.IsNullOrEmpty (description)) {
				this.itemDescription.text = description;
			} else {
				this.itemDescription.text = string.Empty;
			}

			int count = _booster.count;
			// The shown count is capped at max, e.g. count 12 with max 10 displays "10/10".
			if (count > _booster.max) {
				count = _booster.max;
			}
			this.itemCountLabel.text = count.ToString() + "/" + _booster.max.ToString();

			if (this.textureAttach != null) {
				// Drops the previous icon so it is not shown while the new one loads.
				this.itemTexture.mainTexture = null;
				this.iconInfo.Clear ();
				// The booster branch sends type 8 here, while the evolution item branch sends 9.
				this.iconInfo.Add ("item_type", 8);
				this.iconInfo.Add ("item_id", _booster.id);
				this.textureAttach.Load (this.iconInfo);
			}
		}
		// Runs after the booster block, so its texts and icon win when both are given.
		if (_evoItem != null) {
			string name = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.EquipmentPromoterBooster, _evoItem.id.ToString());
			if (!string.IsNullOrEmpty (name)) {
				this.itemNameLabel.text = name;
			} else {
				this.itemNameLabel.text = string.Empty;
			}

			string description = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.EquipmentPromoterBooster, _evoItem.id.ToString());
			if (!string.IsNullOrEmpty (description)) {
				this.itemDescription.text = description;
			} else {
				this.itemDescription.text = string.Empty;
			}

			int count = _evoItem.count;
			if (count > _evoItem.max) {
				count = _evoItem.max;
			}
			this.itemCountLabel.text = count.ToString() + "/" + _evoItem.max.ToString();

			if (this.textureAttach != null) {
				this.itemTexture.mainTexture = null;
				this.iconInfo.Clear ();
				this.iconInfo.Add ("item_type", 9);
				this.iconInfo.Add ("item_id", _evoItem.id);
				this.textureAttach.Load (this.iconInfo);
			}
		}
	}

	public void OnCloseButton()
	{
		// A press with no callback assigned does nothing.
		if (callbackClose != null) {
			callbackClose.Invoke ();
		}
	}
}
