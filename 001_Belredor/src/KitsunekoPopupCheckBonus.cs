/*
 * Fills a bonus popup for one rank. Boot writes the rank and a multi-line effect text built by
 * GetBonusEffect, and the OK button only invokes callbackOk, which the opener assigns.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Torteza;

/// <summary>
/// 特典確認ポップアップ.
/// </summary>
public class KitsunekoPopupCheckBonus : MonoBehaviour {

	#region inspector

	/// <summary>対象VIPランク</summary>
	[SerializeField]
	private UILabel rankLabel;
	/// <summary>獲得効果</summary>
	[SerializeField]
	private UILabel bonusEfectLabel;

	#endregion

	/// <summary>ok処理のコールバック</summary>
	[HideInInspector]
	public System.Action callbackOk;

	/// <summary>
	/// 表示するデータの取得・表示
	/// </summary>
	/// <param name="_bonus">特典情報</param>
	public void Boot(VipBonusEffect _bonus){
		rankLabel.text = _bonus.rank.ToString();
		bonusEfectLabel.text = GetBonusEffect(_bonus.effects);
	}

	/// <summary>
	/// ボーナス効果の文字列取得
	/// </summary>
	/// <returns>獲得エフェクトの文字列</returns>
	/// <param name="_effects">バフ効果</param>
	private string GetBonusEffect(List<VipBonusEffectInfo> _effects){
		string effectsString = string.Empty;

		if (_effects != null && _effects.Count > 0){
			// Sorting by type fixes the line order whatever order the effects arrive in; the
			// sorted copy replaces only the local reference, so the caller's list is not
			// reordered.
			_effects = _effects.OrderBy(x => x.type).ToList();

			foreach(var effect in _effects){
				switch(effect.type){
				// Each known type picks its own localized format string; type 1 is filled from
				// valueFloat, and the others from value.
				case 1:
					effectsString += string.Format(Localize.GetWord("vip_bonus_effect_otona_gauge"), effect.valueFloat);
					break;
				case 2:
					effectsString += string.Format(Localize.GetWord("vip_bonus_effect_shikidama"), effect.value);
					break;
				case 3:
					effectsString += string.Format(Localize.GetWord("vip_bonus_effect_stamina_time"), effect.value);
					break;
				case 4:
					effectsString += string.Format(Localize.GetWord("vip_bonus_effect_stamina_recover"), effect.value);
					break;
				case 5:
					effectsString += string.Format(Localize.GetWord("vip_bonus_effect_soro_resurrect"), effect.value);
					break;
				case 6:
					effectsString += string.Format(Localize.GetWord("vip_bonus_effect_quest_reward"), effect.value);
					break;
				// An unrecognised type adds no text but still gets the newline below, which leaves
				// a blank line.
				default:
					break;
				}
				effectsString += "\n";
			}
		} else {
			// A null or empty list gives only the localized no-effect text, with no trailing
			// newline.
			effectsString += Localize.GetWord("vip_bonus_effect_none");
		}

		return effectsString;
	}
	/// <summary>
	/// OKボタンのタッチ
	/// </summary>
	public void OnOKButton(){
		if (callbackOk != null){
			callbackOk();
		}
	}
}
