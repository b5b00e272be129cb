/*
 * Picks equipment automatically for the four equipment types and returns the picks through a
 * callback. Boot resets the pick lists, the theme and both main/sub toggles. The theme and toggle
 * buttons then change that shared state, and OnDecideButton runs either the overall-power pick or
 * the attribute pick. Both picks rank each type's items by the same multi-key order, take the top
 * item as main when main is on, and fill sub slots with the next unpicked items. The number of sub
 * slots comes from the player's generation count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// シーン武具枠変更、武具ランダム装着ポップアップクラス.
/// </summary>
public class PopupMainRandom : MonoBehaviour {

	/// <summary>
	/// ランダム装備用テーマ ※0は総攻撃力をもとに.
	/// </summary>
	private enum RandomTheme
	{
		/// <summary>
		///	総攻撃力.
		/// </summary>
		Total,

		/// <summary>
		/// 火属性.
		/// </summary>
		AttFire,

		/// <summary>
		/// 水属性.
		/// </summary>
		AttWater,

		/// <summary>
		///	木属性.
		/// </summary>
		AttWood,

		/// <summary>
		/// 金属性.
		/// </summary>
		AttMetal,

		/// <summary>
		/// 土属性.
		/// </summary>
		AttEarth,
	}

	/// <summary>
	/// メインメニュークラスをいっぱい参照すると泣きそうなので、武具シーンクラスを持つ
	/// </summary>
	private SceneEquipment sceneEquipment;

	/// <summary>
	///	テーマ選択ボタン点灯用オブジェクト.
	/// </summary>
	[SerializeField]
	List<GameObject> selectedThemeObject;

	/// <summary>
	/// メイン決定チェックマーク.
	/// </summary>
	[SerializeField]
	GameObject checkMarkMain;

	/// <summary>
	/// サブ決定チェックマーク.
	/// </summary>
	[SerializeField]
	GameObject checkMarkSub;

	/// <summary>
	/// 実行ボタン.
	/// </summary>
	[SerializeField]
	UIButton randomDecideButton;

	/// <summary>
	/// 選んだ武具の保持用.
	/// </summary>
	private List<EquipmentDetail> mainDetails = new List<EquipmentDetail>();
	/// <summary>
	/// Holds every pick, main and sub, across all types. It serves both as the result and as the
	/// check that keeps an item from being picked twice; mainDetails holds only the main picks.
	/// </summary>
	private List<EquipmentDetail> allDetails = new List<EquipmentDetail>();

	/// <summary>
	/// ランダム装備のテーマ選択用.
	/// </summary>
	RandomTheme theme;
	/// <summary>
	/// These flags decide whether main and sub items are picked; Boot resets both to true and the
	/// toggle buttons flip them.
	/// </summary>
	bool setMain = true;
	bool setSub = true;

	/// <summary>
	/// キャンセルボタン押下時のコールバック.
	/// </summary>
	System.Action callbackCancel;

	/// <summary>
	/// 装備なし時のコールバック.
	/// </summary>
	System.Action callbackNoEquip;

	/// <summary>
	/// OKボタン押下時のコールバック.
	/// </summary>
	System.Action< bool, bool, List<EquipmentDetail>, List<EquipmentDetail> > callbackDecide;

	/// <summary>
	/// ポップアップを開いた際の初期化.
	/// </summary>
	public void Boot(SceneEquipment _scene, System.Action<bool, bool, List<EquipmentDetail>, List<EquipmentDetail> > _callDecide, System.Action _callCancel, System.Action _callNone )
	{
		sceneEquipment = _scene;

		callbackDecide = _callDecide;
		callbackCancel = _callCancel;
		callbackNoEquip = _callNone;

		// The pick lists are emptied here, so each Boot starts from an empty selection.
		if ( mainDetails != null && mainDetails.Count > 0 ) {
			mainDetails.Clear();
		}
		if ( allDetails != null && allDetails.Count > 0 ) {
			allDetails.Clear();
		}

		//初期化
		theme = RandomTheme.Total;
		setMain = true;
		setSub = true;
		foreach ( GameObject obj in selectedThemeObject ) {
			obj.SetActive( false );
		}
		// selectedThemeObject is indexed by the RandomTheme value, so its entries must follow the
		// enum order, with the Total highlight at index 0.
		selectedThemeObject[(int)theme].SetActive( true );

		checkMarkMain.SetActive( setMain );
		checkMarkSub.SetActive( setSub );
	}

	/// <summary>
	/// 属性を使ってランダム装備をする.
	/// </summary>
	void ExecuteRandomEquip_Attribute()
	{
		// Keeps items whose attribute equals the theme value plus one; for example AttFire (1)
		// matches attribute 2. When none match, the no-equip callback runs and no decide callback
		// is made.
		List<EquipmentDetail> attributeEquip = sceneEquipment.equipmentList.FindAll(x => x.attribute == (int)theme + 1);
		if ( attributeEquip == null || attributeEquip.Count <= 0 ) {
			if ( callbackNoEquip != null ) {
				callbackNoEquip();
			}
			return;
		}

		List<EquipmentDetail> sorted = new List<EquipmentDetail>();
		List<EquipmentDetail> detail = new List<EquipmentDetail>();
		// i runs from 0 to 3, covering equipmentType 1 to 4.
		for ( int i = 0; i <= 3; i++ ) {
			sorted = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == (i + 1));
			// Ranking is highest totalPower first, then higher rarity, fewer evolutions, higher
			// sortId, and finally earlier createdAt. Here sorted holds every item of the type
			// regardless of attribute and serves as the fallback.
			sorted = sorted.OrderByDescending(x => x.totalPower)
				.ThenByDescending(x => x.rarity)
				.ThenBy(x => x.evolutedCount)
				.ThenByDescending(x => x.sortId)
				.ThenBy(x => DateTime.Parse(x.createdAt))
				.ToList();

			detail = attributeEquip.FindAll(x => x.equipmentType == (i + 1));
			if ( detail.Count > 0 ) {
				detail = detail.OrderByDescending(x => x.totalPower)
				.ThenByDescending(x => x.rarity)
				.ThenBy(x => x.evolutedCount)
				.ThenByDescending(x => x.sortId)
				.ThenBy(x => DateTime.Parse(x.createdAt)).ToList()
				.ToList();
			}


			//メインが付いている場合にする.
			if ( setMain ) {
				// The main pick prefers the best attribute match and falls back to the best item
				// of the type; a type with no items gets no main.
				EquipmentDetail choseEquip = null;
				if ( detail.Count > 0 ) {
					choseEquip = detail[0];
				} else if ( sorted.Count > 0 ) {
					choseEquip = sorted[0];
				}

				if ( choseEquip != null ) {
					allDetails.Add( choseEquip );
					mainDetails.Add( choseEquip );
				}
			}

			//サブがチェックされている場合のみ.
			if ( setSub ) {
				//派生回数に応じて武具枠の数を変させる
				//派生25回で武具枠5
				//派生50回で武具枠10
				//派生75回で武具枠15
				//派生99回で武具枠16
				bool isSelect;
				// enableSubEquipGen is walked in list order. It keeps the subEquipCount of each
				// entry whose genCount the generation count reaches and stops at the first entry
				// it does not reach, so the list must ascend by genCount. Example: with entries at
				// 25 and 50 and a count of 30, the first entry's count is used.
				int enable = 0;
				foreach ( EnableSubEquipGen subGen in sceneEquipment.enableSubEquipGen ) {
					if ( Header.GetInstance().GetGenerationCnt() >= subGen.genCount ) {
						enable = subGen.subEquipCount;
					} else {
						break;
					}
				}

				// Each sub slot takes the highest-ranked attribute match not already in
				// allDetails; only when none remains does it take the highest-ranked item of the
				// type.
				for ( int j = 0; j < enable; j++ ) {
					isSelect = false;
					//属性が選択されている場合で完全一致の属性付にする。一致するのが無いなら.
					if ( detail.Count > 0 ) {
						foreach ( EquipmentDetail equipment in detail ) {
							// With main off, items whose equippedType is 2 are never taken as sub.
							if(!setMain && equipment.equippedType == 2){
								//消しちゃった人は除外.
								continue;
							}

							// allDetails already holds this type's main pick, so sub picks start
							// from the next item.
							if ( !allDetails.Contains( equipment ) ) {
								allDetails.Add( equipment );//強い順で取れている中からサブをとる
								isSelect = true;
								break;
							}
						}

						if(isSelect){
							continue;
						}
					}

					//残りの数である表示文字列の攻撃力から抜粋する
					foreach ( EquipmentDetail equipment in sorted ) {
						if(!setMain && equipment.equippedType == 2){
							//消しちゃった人は除外.
							continue;
						}

						if ( !allDetails.Contains( equipment ) ) {
							allDetails.Add( equipment );//強い順で取れている中からサブをとる
							break;
						}
					}
				}
			}
		}

		//コールバックで選んだ武具をSceneEquipment側で設定してもらう
		if ( callbackDecide != null ) {
			// mainDetails is empty when main was off, and allDetails mixes main and sub picks.
			callbackDecide( setMain, setSub, mainDetails, allDetails );
		}
	}

	/// <summary>
	/// ランダム装備をする.
	/// </summary>
	void ExecuteRandomEquip()
	{
		List<EquipmentDetail> sorted = new List<EquipmentDetail>();
		for ( int i = 0; i <= 3; i++ ) {
			sorted.Clear();
			sorted = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == (i + 1));
			// A type with no items contributes neither a main nor a sub pick.
			if ( sorted != null && sorted.Count > 0 ) {
				sorted = sorted.OrderByDescending(x => x.totalPower)
					.ThenByDescending(x => x.rarity)
					.ThenBy(x => x.evolutedCount)
					.ThenByDescending(x => x.sortId)
					.ThenBy(x => DateTime.Parse(x.createdAt))
					.ToList();

				//メインが付いている場合にする.
				if ( setMain ) {
					// The top-ranked item of the type becomes the main pick.
					allDetails.Add( sorted[0] );
					mainDetails.Add( sorted[0] );
				}

				//サブがチェックされている場合のみ.
				if ( setSub ) {
					//派生回数に応じて武具枠の数を変させる
					//派生25回で武具枠5
					//派生50回で武具枠10
					//派生75回で武具枠15
					//派生99回で武具枠16
					int enable = 0;
					foreach ( EnableSubEquipGen subGen in sceneEquipment.enableSubEquipGen ) {
						if ( Header.GetInstance().GetGenerationCnt() >= subGen.genCount ) {
							enable = subGen.subEquipCount;
						} else {
							break;
						}
					}

					// Each slot takes the next ranked item not yet in allDetails; once all items
					// are taken, any remaining slots add nothing.
					for ( int j = 0; j < enable; j++ ) {
						//残りの数である表示文字列の攻撃力から抜粋する
						foreach ( EquipmentDetail equipment in sorted ) {
							if(!setMain && equipment.equippedType == 2){
								//消しちゃった人は除外.
								continue;
							}

							if ( !allDetails.Contains( equipment ) ) {
								allDetails.Add( equipment );//強い順で取れている中からサブをとる
								break;
							}
						}
					}
				}
			}
		}

		//コールバックで選んだ武具をSceneEquipment側で設定してもらう
		if ( callbackDecide != null ) {
			callbackDecide( setMain, setSub, mainDetails, allDetails );
		}
	}

	/// <summary>
	/// 実行ボタンのチェックのオンオフ見てオンオフの更新.
	/// </summary>
	void UpdateExecute()
	{
		// The execute button can be used only while at least one of main and sub is on.
		if ( !setMain && !setSub ) {
			randomDecideButton.isEnabled = false;
		} else {
			randomDecideButton.isEnabled = true;
		}
	}

	/// <summary>
	/// テーマを選択時の処理.
	/// </summary>
	/// <param name="obj">選択しているテーマのオブジェクトをもらって処理する.</param>
	public void OnThemeButton( GameObject obj )
	{
		// Button objects carry a Radio prefix, so RadioFire gives Fire and selects AttFire. An
		// unknown name keeps the current theme but still refreshes the highlight.
		string themeName = obj.name.Replace( "Radio", string.Empty );
		switch ( themeName ) {
		case "Syuryoku":
			theme = RandomTheme.Total;
			break;
		case "Fire":
			theme = RandomTheme.AttFire;
			break;
		case "Water":
			theme = RandomTheme.AttWater;
			break;
		case "Wood":
			theme = RandomTheme.AttWood;
			break;
		case "Metal":
			theme = RandomTheme.AttMetal;
			break;
		case "Earth":
			theme = RandomTheme.AttEarth;
			break;
		default:
			break;
		}

		foreach ( GameObject themeObject in selectedThemeObject ) {
			themeObject.SetActive( false );
		}

		selectedThemeObject[(int)theme].SetActive( true );
	}

	/// <summary>
	/// メイン武具を登録するオンオフ時の処理.
	/// </summary>
	public void OnSetMainButton()
	{
		if ( setMain ) {
			setMain = false;
		} else {
			setMain = true;
		}

		checkMarkMain.SetActive(setMain);

		UpdateExecute();
	}

	/// <summary>
	/// サブ装備を登録するオンオフ時の処理.
	/// </summary>
	public void OnSetSubButton()
	{
		if ( setSub ) {
			setSub = false;
		} else {
			setSub = true;
		}

		checkMarkSub.SetActive(setSub);

		UpdateExecute();
	}

	/// <summary>
	/// OKボタン押下時の処理.
	/// </summary>
	public void OnDecideButton()
	{
		// Total goes to ExecuteRandomEquip; every attribute theme goes to
		// ExecuteRandomEquip_Attribute.
		if ( (int)theme == (int)RandomTheme.Total ) {
			ExecuteRandomEquip();
		} else {
			ExecuteRandomEquip_Attribute();
		}
	}

	/// <summary>
	/// キャンセルボタン押下時の処理.
	/// </summary>
	public void OnCloseButton()
	{
		if ( callbackCancel != null )
		{
			callbackCancel();
		}
	}
}
