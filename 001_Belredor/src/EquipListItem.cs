/*
 * Drives one cell of an equipment list. Boot stores the item, list mode and selection state, then
 * sets the level or max badge, the equipped markers, a gray tint for items the mode rejects and,
 * when a base item is given, the skill growth marker. OnCountStart, OnScrollAction and OnCountStop
 * together tell a long press, a scroll and a tap apart. A tap goes to OnListItemSelect, which
 * applies the same mode rules as the tint before it reports the item or toggles its selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EquipListItem : MonoBehaviour
{
	/// <summary>
	/// Chooses which selectability rules and which callback apply; with None, CheckSelectable
	/// passes and OnListItemSelect does nothing.
	/// </summary>
	public enum ListMode
	{
		None,
		Equipment,
		BasementBuildup,
		BasementEvolution,
		BuildupMaterial,
		Sale,
		Rebirth,
		Archive,
	}

	[HideInInspector]
	public Action<EquipmentDetail>	callbackSelectEquipment;
	[HideInInspector]
	public Action<EquipmentDetail>	callbackSelectBasement;
	[HideInInspector]
	public Action<EquipmentDetail>	callbackSelectMaterial;
	[HideInInspector]
	public Action<EquipmentDetail>	callbackLongTap;

	private SceneEquipment				sceneEquipent;
	private EquipmentDetail				detail;

	[SerializeField]
	private UITexture					equipmentTexture;
	[SerializeField]
	private UISprite					equipedMainIcon;
	[SerializeField]
	private UISprite					equipedSubIcon;
	[SerializeField]
	private UILabel						equipNumLabel;
	[SerializeField]
	private UILabel						levelLabel;
	[SerializeField]
	private GameObject					levelMaxObject;
	[SerializeField]
	private GameObject					selectedFrame;
	[SerializeField]
	private GameObject					skillGrowthIcon;
	[SerializeField]
	private GameObject					basementMordal;

	private ListMode					mode						= ListMode.None;
	private bool						selected					= false;
	private bool						isBasement					= false;

	private OmIconTextureAttach			textureAttach;
	private EquipPartsListView			listView;
	private EquipmentDetail				basementDetail;

	private const	string				LEVEL_LABEL_HEADER			= "Lv.";

	/// <summary>
	/// Reused for every icon request, so it is cleared before each fill because Dictionary.Add
	/// throws on a key that is already present.
	/// </summary>
	Dictionary<string, object>			iconInfo					= new Dictionary<string, object>();

	const float							LONG_PRESS_ACTION_TIME		= 1.5f;
	float								pressTime					= 0.0f;
	/// <summary>
	/// Handle of the running LongPressCount, kept so OnCountStop and OnScrollAction can cancel it.
	/// </summary>
	Coroutine							coroutine					= null;

	/// <summary>
	/// Set by OnScrollAction so that the release ending a drag is not taken as a tap; OnCountStop
	/// clears it again.
	/// </summary>
	bool								isScroll					= false;

	/// <summary>
	/// Must run before the other methods, which read the fields set here. With a null _detail only
	/// the selection frame is updated and textureAttach stays null; a non-null basement needs a
	/// non-null _detail, since CheckSkillGrowth reads both.
	/// </summary>
	public void		Boot(
		SceneEquipment	_scene,
		EquipmentDetail	_detail,
		ListMode		_mode,
		bool			_selected	= false,
		bool			_basement	= false,
		EquipPartsListView _listView = null,
		EquipmentDetail	basement	= null
	)
	{
		sceneEquipent		= _scene;
		detail				= _detail;
		mode				= _mode;
		selected			= _selected;
		isBasement			= _basement;
		listView			= _listView;
		basementDetail 		= basement;

		if (detail != null) {

			// An item at or past its cap shows the max badge instead of the level, so level 10 of
			// max 10 hides the label while level 9 shows "Lv.9".
			if (detail.level >= detail.maxLevel) {
				levelLabel.gameObject.SetActive(false);
				levelMaxObject.SetActive( true );
			} else {
				levelLabel.gameObject.SetActive(true);
				levelLabel.text		= LEVEL_LABEL_HEADER + detail.level.ToString();
				levelMaxObject.SetActive( false );
			}

			// equippedType 2 shows the main marker and 3 the sub marker; any other value hides
			// both.
			switch (detail.equippedType) {
			case 2:		equipedMainIcon.gameObject.SetActive(true);		equipedSubIcon.gameObject.SetActive(false);		break;
			case 3:		equipedMainIcon.gameObject.SetActive(false);	equipedSubIcon.gameObject.SetActive(true);		break;
			default:	equipedMainIcon.gameObject.SetActive(false);	equipedSubIcon.gameObject.SetActive(false);		break;
			}

			// The gray tint marks items the current mode rejects; OnListItemSelect runs the same
			// test, so tapping them does nothing.
			if ( !CheckSelectable() )
				equipmentTexture.color		= Color.gray;

			textureAttach		= equipmentTexture.GetComponent<OmIconTextureAttach> ();
		}

		selectedFrame.SetActive (selected);
		UpdateSelected ();

		if ( basementDetail != null ) {
			skillGrowthIcon.gameObject.SetActive( CheckSkillGrowth() );
		}
	}

	/// <summary>
	/// Starts from true and lets each mode rule veto it; BasementEvolution, Rebirth and Archive
	/// have no rule and always pass. Example: in Sale an unlocked, unequipped item that is not on
	/// main view passes even as the base item, which BuildupMaterial would reject.
	/// </summary>
	bool	CheckSelectable()
	{
		bool	ret		= true;

		if ( mode == ListMode.BasementBuildup && detail.level >= detail.maxLevel && detail.skillRank >= detail.maxSkillRank) {
			ret = false;
		}

		if ( mode == ListMode.BuildupMaterial ) {
			if ( isBasement || detail.equippedType != 0 || detail.isLocked || detail.equipedMainView) {
				ret = false;
			}
		}

		if ( mode == ListMode.Sale ) {
			if (detail.equippedType != 0 || detail.isLocked || detail.equipedMainView) {
				ret = false;
			}
		}

		if ( mode == ListMode.Equipment && isBasement ) {
			ret = false;
		}

		return 	ret;
	}

	/// <summary>
	/// Requires a selectable item that matches the base item by sortId, or by equipmentType, where
	/// type 1 must also share weaponType. Example: two type 1 items with different sortId and
	/// weaponType give false; two type 2 items give true.
	/// </summary>
	bool	CheckSkillGrowth()
	{
		if ( !CheckSelectable() ) {
			return 	false;
		}

		if ( detail.sortId == basementDetail.sortId ) {
			return 	true;
		} else {
			if ( detail.equipmentType == basementDetail.equipmentType ) {
				if ( detail.equipmentType == 1 ) {
					if ( detail.weaponType == basementDetail.weaponType ) {
						return 	true;
					}
				} else {
					return 	true;
				}
			}
		}
		return 	false;
	}

	void UpdateSelected ()
	{
		if (selected) {
			selectedFrame.SetActive (true);
		} else {
			selectedFrame.SetActive (false);
		}
	}

	/// <summary>
	/// Reloads the icon for the chosen gender. The texture is cleared first so the old design is
	/// not shown while loading. mng_id is the chosen gender's manage id.
	/// </summary>
	public void ChangeGenderDesign(bool isMan )
	{
		// textureAttach is set only when Boot received a detail, so for an empty cell this does
		// nothing.
		if ( textureAttach != null ) {
			equipmentTexture.mainTexture = null;
			iconInfo.Clear();
			iconInfo.Add("item_type", 1);
			iconInfo.Add("item_id", detail.equipmentId);
			iconInfo.Add("mng_id", isMan ? detail.manageId_man : detail.manageId_woman);
			if ( isMan ) {
				iconInfo.Add("gender", 1);
			} else {
				iconInfo.Add("gender", 2);
			}
			iconInfo.Add("avatar_category", detail.equipmentType);
			iconInfo.Add("rarity", detail.rarity);
			textureAttach.Load(iconInfo, null);
		}
	}

	public void RemoveSelect()
	{
		selected = false;
		selectedFrame.SetActive (false);
	}


	/// <summary>
	/// Clears the selection and sets the tint from the favorite flag alone, so white here replaces
	/// a gray set by Boot.
	/// </summary>
	public void		ShowSettingFavorite( bool isFavorite )
	{
		selected	= false;
		selectedFrame.SetActive (false);

		if ( isFavorite == true ) {
			equipmentTexture.color		= Color.gray;
		} else {
			equipmentTexture.color		= Color.white;
		}
	}

	public EquipmentDetail GetDetail()
	{
		return detail;
	}

	/// <summary>
	/// Adds Time.fixedDeltaTime once per frame until 1.5 is reached, so the wait counts frames;
	/// with a step of 0.02 the long tap fires after 75 frames.
	/// </summary>
	IEnumerator LongPressCount()
	{
		while ( pressTime < LONG_PRESS_ACTION_TIME ) {
			pressTime += Time.fixedDeltaTime;
			yield return null;
		}
		if ( callbackLongTap != null ) {
			callbackLongTap( detail );
		}
		yield break;
	}

	public void 	OnCountStart()
	{
		pressTime = 0.0f;
		coroutine			= StartCoroutine( LongPressCount() );
	}

	/// <summary>
	/// A release after a scroll only clears the scroll flag; otherwise a release while the count is
	/// at or under the threshold is handled as a tap.
	/// </summary>
	public void 	OnCountStop()
	{
		StopCoroutine ( coroutine );
		if ( !isScroll ) {
			if ( pressTime <= LONG_PRESS_ACTION_TIME ) {
				OnListItemSelect ();
			}
		} else {
			isScroll = false;
		}
	}

	/// <summary>
	/// Cancels the pending long tap once the list moves and marks the press so its release is
	/// ignored.
	/// </summary>
	public void OnScrollAction()
	{
		isScroll = true;
		StopCoroutine ( coroutine );
	}

	public void OnListItemSelect()
	{
		if ( !CheckSelectable() ) {
			return;
		}

		switch ( mode )	{

			case ListMode.Equipment:
				// The select sound plays only when a listener is set.
				if ( callbackSelectEquipment != null ) {
					callbackSelectEquipment(detail);
					Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01, -1f);
				}
				break;

			case ListMode.BasementBuildup:
			case ListMode.BasementEvolution:
				if ( callbackSelectBasement != null ) {
					callbackSelectBasement(detail);
					Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01, -1f);
				}
				break;

			case ListMode.BuildupMaterial:
			case ListMode.Sale:

				// 10個しか選択できない
				if ( listView != null ) {
					// The cap holds only when Boot got a listView; at 10 selected, a selected item
					// can still be tapped to deselect.
					if ( listView.GetMaterialSelectedCount() >= 10 && !selected) {
						return;
					}
				}

				Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03, -1f);
				// callbackSelectMaterial fires after both selecting and deselecting.
				if (selected) {
					selected = false;
				} else {
					selected = true;
				}
				UpdateSelected ();
				if ( callbackSelectMaterial != null ) {
					callbackSelectMaterial( detail );
				}
				break;

			default:
				break;
		}
	}



}
