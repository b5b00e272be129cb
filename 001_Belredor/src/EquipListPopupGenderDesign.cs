/*
 * Fills a popup showing one equipment item's men's and women's designs side by side. Boot titles
 * it with the item's name and requests both icons; closing, by button or back key, calls the
 * callback given to Boot.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EquipListPopupGenderDesign : MonoBehaviour
{
	#region	[[ SerializeField ]]

	[SerializeField]	UILabel					titleLabel;
	[SerializeField]	UITexture				equipmentTexture_Man;
	[SerializeField]	UITexture				equipmentTexture_Woman;

	#endregion	//	[[ SerializeField ]]


	#region	[[ privateメンバー ]]

	Action			callbackClose;

	OmIconTextureAttach		equipTextureAttach_man;
	OmIconTextureAttach		equipTextureAttach_woman;
	Dictionary<string, object>			iconInfo 					= new Dictionary<string, object>();

	#endregion	//	[[ privateメンバー ]]

	public void		Boot( EquipmentDetail detail, Action _callback )
	{
		callbackClose	= _callback;


		string		name		= OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Equipment, detail.equipmentId.ToString());

		// If no name is found, the title label keeps the text it already had.
		if(! string.IsNullOrEmpty(name) )
		{
			titleLabel.text			= string.Format( Torteza.Localize.GetWord("weapon_equipment_popup_gender_design", null ), name );
		}

		// Each request clears the texture, then sets the gender (1 for men, 2 for women) with the
		// matching manage id; the shared dictionary is cleared first because Dictionary.Add throws
		// on a repeated key.
		equipTextureAttach_man			= equipmentTexture_Man.GetComponent<OmIconTextureAttach> ();
		if ( equipTextureAttach_man != null ) {
			equipmentTexture_Man.mainTexture = null;
			iconInfo.Clear();
			iconInfo.Add("item_type", 1);
			iconInfo.Add("item_id", detail.equipmentId);
			iconInfo.Add("mng_id", detail.manageId_man);
			iconInfo.Add("gender", 1);

			iconInfo.Add("avatar_category", detail.equipmentType);
			iconInfo.Add("rarity", detail.rarity);
			equipTextureAttach_man.Load(iconInfo, null);
		}

		equipTextureAttach_woman			= equipmentTexture_Woman.GetComponent<OmIconTextureAttach> ();
		if ( equipTextureAttach_woman != null ) {
			equipmentTexture_Woman.mainTexture = null;
			iconInfo.Clear();
			iconInfo.Add("item_type", 1);
			iconInfo.Add("item_id", detail.equipmentId);
			iconInfo.Add("mng_id", detail.manageId_woman);
			iconInfo.Add("gender", 2);

			iconInfo.Add("avatar_category", detail.equipmentType);
			iconInfo.Add("rarity", detail.rarity);
			equipTextureAttach_woman.Load(iconInfo, null);
		}
	}

	/// <summary>
	/// Sends the back key through the same close path as the button.
	/// </summary>
	public void		CallOnBackKey()
	{
		OnCloseButton();
	}

	public void		OnCloseButton()
	{
		if ( callbackClose != null ) {
			callbackClose();
		}
	}
}
