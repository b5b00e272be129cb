/*
 * Battle UI attached to a character. It spawns floating damage numbers by copying a template
 * controller, and fills a fixed row of status-icon sprites from a list of icon IDs.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Belredor.Battle;
using Belredor.UnitySpine;


public class SpineBaseAttachUI : MonoBehaviour {

	protected const float		AUTO_HIDDEN_SKILL_NAME_SECONDS = 1.0f;
	protected const float		AUTO_UPDATE_STATUS_ICON_SECONDS = 2.0f;
	protected const int			STATUS_ICON_VIEW_MAX = 5;
	protected const string		BATTLE_STATUS_ICON_NAME_FORMAT = "battle_status_icon_{0:D3}";

	[SerializeField] protected UILabel nameLabel;
	[SerializeField] protected UISprite hpGauge;
	[SerializeField] protected Transform statusIconRoot;
	[SerializeField] protected UISprite[] statusIconSpriteList;
	[SerializeField] protected Belredor.Battle.BattleDamageViewController damageViewCtrl;
	
	/// <summary>
	/// Does nothing when no template is assigned. Otherwise it instantiates a copy placed under the
	/// same parent with the template's local position and scale, and plays the number on the copy.
	/// </summary>
	public void PlayDamage(int damage)
	{
		if ( damageViewCtrl != null ) {
			GameObject		go;
			go = GameObject.Instantiate(damageViewCtrl.gameObject) as GameObject;
			go.SetActive(true);
			go.transform.parent = damageViewCtrl.transform.parent;
			go.transform.localPosition = damageViewCtrl.transform.localPosition;
			go.transform.localScale = damageViewCtrl.transform.localScale;
			BattleDamageViewController	ctrl;
			ctrl = go.GetComponent<BattleDamageViewController>();
			ctrl.PlayOneShot(damage, 1);
		}
	}

	/// <summary>
	/// Fills the five slots from idList starting at startIndex and hides slots with no ID. For
	/// example, startIndex 5 with seven IDs shows IDs 5 and 6 and hides slots 2 to 4. ID 7 gives
	/// the sprite "battle_status_icon_007".
	/// </summary>
	protected void SetBattleStatusIcon(int startIndex, List<int> idList)
	{
		for ( int i = 0; i < STATUS_ICON_VIEW_MAX; ++i ) {
			int		index = startIndex + i;
			if ( index < idList.Count ) {
				string	spriteName;
				spriteName = string.Format( BATTLE_STATUS_ICON_NAME_FORMAT, idList[index] );
				statusIconSpriteList[i].spriteName = spriteName;
				statusIconSpriteList[i].gameObject.SetActive(true);
			} else {
				statusIconSpriteList[i].gameObject.SetActive(false);
			}
		}
	}


}
