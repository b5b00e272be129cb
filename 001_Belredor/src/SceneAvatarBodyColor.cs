/*
 * Keeps a body-colour picker in step with the avatar: Boot stores the parent scene and moves the
 * selection frame under the button of the equipped colour. Each colour button press moves the
 * frame and applies the colour through the scene. Once SetSkinList has filled the skin list, a
 * press re-equips the skin part that matches the player's sex in the chosen colour; before that,
 * only the colour is changed.
 */
using UnityEngine;
using System.Collections.Generic;
using Belredor.Avatar;
using Belredor.Data;
using Belredor;

public class SceneAvatarBodyColor : MonoBehaviour
{
	// ボディーカラー選択フレーム
	private const float SELECT_FRAME_POS_Y = -168;
	private const float SELECT_FRAME_POS_DELTA_X = -3f;

	[SerializeField] private List<GameObject> bodyColorList; /// < ボディカラー中ボタンリスト
	[SerializeField] private UISprite bodyColorSelectFrame; /// < ボディカラー中の選択フレーム


	// 親のアバターシーンスクリプト
	private SceneAvatar sceneAvatar;

	// 肌ベースのパーツリスト
	private List<AvatarEquipmentInfo.PartsInfo> skinList;
	private AvatarEquipmentInfo.PartsInfo skinInfo;

	public void Boot(SceneAvatar _scene)
	{
		this.sceneAvatar = _scene;

		this.PageRefresh();
	}

	/// <summary>
	/// ページリセット
	/// </summary>
	private void PageRefresh()
	{
		// If the scene has no part for its current category, the frame stays where it was.
		var info = this.sceneAvatar.GetPlayerData().avatarInfo.GetCategoryParts(this.sceneAvatar.partsCategory);
		if (info == null)
		{
			return;
		}

		// The colour number is 1-based, so colour 1 maps to the first button in bodyColorList; 0
		// (none chosen) shows colour 1.
		var frame_pos = this.bodyColorList[Mathf.Max(info.GetColorNumber(), 1) - 1].transform.localPosition;
		// Only X follows the button; Y is always the fixed row height.
		this.bodyColorSelectFrame.transform.localPosition = new Vector3(frame_pos.x + SELECT_FRAME_POS_DELTA_X, SELECT_FRAME_POS_Y, 0);
	}


	/// <summary>
	/// ボディーカラーボタン押したとき（ClickからMessageに変更）
	/// </summary>
	public void OnBodyColorButton(GameObject obj)
	{
		// Presses are ignored until the scene reports that its previous change has finished.
		if (!this.sceneAvatar.AvatarChangeIsDone())
		{
			return;
		}
		if (obj != null && this.bodyColorSelectFrame != null)
		{
			// 選択中的背景
			Vector3 pos = obj.transform.localPosition;
			this.bodyColorSelectFrame.transform.localPosition = new Vector3(pos.x + SELECT_FRAME_POS_DELTA_X, SELECT_FRAME_POS_Y, 0);

			// 体カラーチェンジ
			string name = obj.name.Replace("Color", string.Empty);
			int colorIdx = 0;
			if (int.TryParse(name, out colorIdx))
			{
				if (this.skinList != null)
				{
					// If the sex is neither value, skinInfo keeps whatever an earlier press found.
					if (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == PlayerData.PlayerSex.Man)
					{
						this.skinInfo = this.skinList.Find(x => (x.GetManageId() == "b00001"));
					}
					else if (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == PlayerData.PlayerSex.Woman)
					{
						this.skinInfo = this.skinList.Find(x => (x.GetManageId() == "b00002"));
					}

					if (this.skinInfo != null)
					{
						this.sceneAvatar.ChangeAvatarParts(this.skinInfo, colorIdx);
					}
				}
				else
				{
					this.sceneAvatar.ChangeAvatarColor(colorIdx);
				}
			}
		}
	}

	public void SetSkinList()
	{
		if (this.skinList != null && this.skinList.Count > 0)
		{
			this.skinList.Clear();
		}
		// Replaces the list with a fresh one from the scene; OnBodyColorButton uses the skin path
		// only after this has run.
		this.skinList = this.sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.Skin);
	}
}
