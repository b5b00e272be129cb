/*
 * Drives the skin-colour step of the avatar tutorial. Boot stores the scene and places a selection
 * frame over the swatch that matches the equipped colour. Each swatch click then moves that frame
 * and recolours the avatar. Once SetSkinList has loaded the skin parts, a click swaps in the
 * gender-specific skin part with the chosen number; until then it falls back to the scene's plain
 * colour change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Belredor.Avatar;
using Belredor.Data;

public class AvatarTutorialBodyColor : MonoBehaviour {
	
	// ---------------------------------------------------------------
	// 
	// 定数
	//
	// ---------------------------------------------------------------
	// ---------------------------------------------------------------
	// 定数
	// ---------------------------------------------------------------
	
	private const float SELECT_FRAME_POS_Y = -168f;
	/// <summary>
	/// The frame always sits at a fixed Y, this far left of the swatch it marks.
	/// </summary>
	private const float SELECT_FRAME_POS_DELTA_X = -3.0f;
	
	
	// ---------------------------------------------------------------
	// 変数
	// ---------------------------------------------------------------
	// ---------------------------------------------------------------
	// 変数
	// ---------------------------------------------------------------
	
	private SceneAvatarTutorial scene;
	[SerializeField] private List<GameObject> bodyColorList;
	[SerializeField] private UISprite bodyColorSelectFrame;

	/// <summary>
	/// Stays null until SetSkinList runs, and that null decides which colour path OnBodyColorButton
	/// takes.
	/// </summary>
	private List<AvatarEquipmentInfo.PartsInfo> skinList;
	private AvatarEquipmentInfo.PartsInfo skinInfo;

	// ---------------------------------------------------------------
	// 
	// 初期化関連メソッド
	//
	// ---------------------------------------------------------------
	// ---------------------------------------------------------------
	// 初期化関連メソッド
	// @brief	初期化
	// ---------------------------------------------------------------
	public void Boot(SceneAvatarTutorial _scene)
	{
		this.scene = _scene;
		PageRefresh();
	}

	private void PageRefresh()
	{
		AvatarEquipmentInfo.PartsInfo info = scene.GetPlayerData().avatarInfo.GetCategoryParts(scene.partsCategory);
		if(info != null) {
			// Colour numbers are 1-based and values below 1 are clamped, so 0 and 1 both mark
			// bodyColorList[0], while 3 marks bodyColorList[2].
			Vector3 pos = this.bodyColorList[Mathf.Max(info.GetColorNumber(), 1) - 1].transform.localPosition;
			bodyColorSelectFrame.transform.localPosition = new Vector3(pos.x + SELECT_FRAME_POS_DELTA_X, SELECT_FRAME_POS_Y, 0f);
		}		
	}
	public void OnBodyColorButton(GameObject obj)
	{
		// Clicks are ignored while an earlier avatar change is still running.
		if (!scene.AvatarChangeIsDone())
		{
			return;
		}

		if (obj != null && bodyColorSelectFrame != null)
		{
			// シーンにある肌色選択フレームを移動してから
			Vector3 pos = obj.transform.localPosition;
			bodyColorSelectFrame.transform.localPosition = new Vector3(pos.x + SELECT_FRAME_POS_DELTA_X, SELECT_FRAME_POS_Y, 0f);

			// 着色
			string k = obj.name.Replace("Color", string.Empty);
			int i;
			if (Int32.TryParse(k, out i))
			{
				if (this.skinList != null)
				{
					// 肌はパーツ扱いになったので着替え
					if (scene.GetPlayerGender() == PlayerData.PlayerSex.Man)
					{
						// マンか
						this.skinInfo = skinList.Find(x => x.GetManageId() == "b00001");
					}
					else
					{
						this.skinInfo = skinList.Find(x => x.GetManageId() == "b00002");
					}

					// Without an entry of the matching id, nothing is changed.
					if (skinInfo != null)
					{
						scene.ChangeAvatarParts(this.skinInfo, i);
					}
				}
				else
				{
					// nullならとりあえず従来の処理を行う
					this.scene.ChangeAvatarColor(i);
				}
			}
		}
	}

	public void SetSkinList()
	{
		if (skinList != null && skinList.Count > 0)
		{
			// The previous list is emptied before the scene's list replaces it.
			skinList.Clear();
		}

		this.skinList = this.scene.GetPartsInfoList(Belredor.Avatar
		                                                    .AvatarEquipmentInfo.Category.Skin);
	}
}
