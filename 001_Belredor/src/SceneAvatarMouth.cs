/*
 * Shows the avatar editor's mouth parts as pages of thumbnail slots and equips the part the player
 * taps. SetMouthList filters and sorts the SceneAvatar's Mouth parts by its sortFilter and
 * sortBase, resets to page 0, works out maxPage, sets the arrows and calls PageRefresh.
 * PageRefresh fills pageList so that pageList[i] is drawn in slot i, which is what the click
 * handler reads. There is no reserved slot, so every full page holds as many parts as there are
 * slots. The arrow handlers step page and redraw.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Belredor.Avatar;
using Belredor.Data;

public class SceneAvatarMouth : MonoBehaviour
{
	// ---------------------------------------------------------------
	// 
	// 定数
	//
	// ---------------------------------------------------------------
	// ---------------------------------------------------------------
	// 定数
	// ---------------------------------------------------------------

	private const float SELECT_FRAME_POS_DELTA_Y_PARTS = -7.0f;
	private const float SELECT_FRAME_POS_DELTA_X_PARTS = 4.0f;

	private const string ICON_BG_NORMAL = "bg_item";
	private const string ICON_BG_COLLABO = "Icon_Collaboration_Bg";

	// ---------------------------------------------------------------
	// 変数
	// ---------------------------------------------------------------
	// ---------------------------------------------------------------
	// 変数
	// ---------------------------------------------------------------
	// Unityシリアライズ
	[SerializeField] private GameObject arrowBtnRight;
	[SerializeField] private GameObject arrowBtnLeft;

	[SerializeField] private GameObject partsSelectFrame;

	[SerializeField] private List<GameObject> partsParentList;

	/// <summary>
	/// mouthPartsList, partsParentList and partsThumbnailTexture are indexed in parallel by slot
	/// number.
	/// </summary>
	[SerializeField] private List<GameObject> mouthPartsList;
	[SerializeField] private List<GameObject> mouthPartsMordalList;
	[SerializeField] private List<UITexture> partsThumbnailTexture;

	// カスタム
	private SceneAvatar sceneAvatar;
	private List<GameObject> partsSelectableObjList = new List<GameObject>();
	/// <summary>
	/// page is zero-based; maxPage is the last page index, and it becomes -1 when mouthList is
	/// empty.
	/// </summary>
	private int page = 0;
	private int maxPage = 0;
	private List<AvatarEquipmentInfo.PartsInfo> pageList = new List<AvatarEquipmentInfo.PartsInfo>();
	private List<AvatarEquipmentInfo.PartsInfo> mouthList;

	// 装備色用
	[HideInInspector]
	public string equipedMouthFile;


	// ---------------------------------------------------------------
	// 
	// 初期化関連メソッド
	//
	// ---------------------------------------------------------------
	// ---------------------------------------------------------------
	// 初期化関連メソッド
	// @brief	初期化
	// ---------------------------------------------------------------
	public void Boot(SceneAvatar _scene)
	{
		sceneAvatar = _scene;
	}

	private void PageRefresh()
	{
		if (this.pageList != null && this.pageList.Count > 0)
		{
			this.pageList.Clear();
		}

		if (partsSelectableObjList != null && partsSelectableObjList.Count > 0)
		{
			foreach (GameObject o in partsSelectableObjList)
			{
				GameObject.Destroy(o);
			}

			partsSelectableObjList.Clear();
		}

		// With 6 slots, page 0 reads mouthList[0..5] and page 1 reads [6..11]; the loop stops at
		// the list end, so a last page may be only partly filled.
		int ofs = page * mouthPartsList.Count;
		int top = ofs + mouthPartsList.Count;

		for (int i = ofs; i < top; i++)
		{
			if (i >= mouthList.Count)
			{
				break;
			}
			pageList.Add(mouthList[i]);
		}


		if (this.pageList != null && this.pageList.Count > 0)
		{
			// Hidden first, and shown again only if the equipped mouth is on this page.
			this.partsSelectFrame.SetActive(false);
			var beforeinfo = sceneAvatar.GetPlayerData().avatarInfo.GetCategoryParts(sceneAvatar.partsCategory);
			for(int i = 0; i < partsThumbnailTexture.Count; i++)
			{
				UISprite colorBgUiSprite = this.mouthPartsList[i].GetComponent<UISprite>();
				UIButton colorUiButton = this.mouthPartsList[i].GetComponent<UIButton>();

				if (i < pageList.Count)
				{
					partsThumbnailTexture[i].gameObject.SetActive(true);
					OmIconTextureAttach icon = partsThumbnailTexture[i].GetComponent<OmIconTextureAttach>();
					if (icon != null)
					{
						partsThumbnailTexture[i].mainTexture = null;
						icon.Load(pageList[i].GetIconInfo(PlayerData.PlayerSex.None), null);

						// Gender is checked against the global player data's sex; parts for the
						// other gender are greyed and their button is disabled.
						if ((pageList[i].GetGender() == PlayerData.PlayerSex.None)
							|| (pageList[i].GetGender() == OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex))
						{
							// 男女共に、もしくは操作中のキャラクターと同じ性別であれば選択可能
							partsThumbnailTexture[i].color = Color.white;
							if (colorUiButton != null)
							{
								colorUiButton.isEnabled = true;
							}
						} else {
							// 操作中のキャラクターとは違う性別向けのものの場合は選択不可
							partsThumbnailTexture[i].color = Color.gray;
							if (colorUiButton != null)
							{
								colorUiButton.isEnabled = false;
							}
						}
					}

					if (colorBgUiSprite != null)
					{
						// An empty sprite name removes the normal background behind a filled
						// thumbnail.
						colorBgUiSprite.spriteName = string.Empty;
					}


					if (beforeinfo.GetManageId().Equals(pageList[i].GetManageId()))
					{
						partsSelectFrame.SetActive(true);

						Vector3 createWorldPos = Vector3.zero;
						createWorldPos.x = partsParentList[i].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
						createWorldPos.y = partsParentList[i].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
						partsSelectFrame.transform.localPosition = createWorldPos;
					}
				}
				else
				{
					// Unfilled slots lose their thumbnail, get the normal background and stay
					// enabled; taps on them do nothing, since OnMouthPartsBtn needs an active
					// thumbnail.
					partsThumbnailTexture[i].gameObject.SetActive(false);

					if (colorBgUiSprite != null)
					{
						colorBgUiSprite.spriteName = ICON_BG_NORMAL;
					}

					if (colorUiButton != null)
					{
						colorUiButton.isEnabled = true;
					}
				}
			}
		}
		else
		{
			for(int i = 0; i < partsThumbnailTexture.Count; i++)
			{
				partsThumbnailTexture[i].gameObject.SetActive(false);
			}

			foreach (GameObject o in mouthPartsList)
			{
				UISprite colorBgUiSprite = o.GetComponent<UISprite>();

				if (colorBgUiSprite != null)
				{
					colorBgUiSprite.spriteName = ICON_BG_NORMAL;
				}
			}
		}
	}

	public void SetMouthList()
	{
		arrowBtnRight.SetActive(false);
		arrowBtnLeft.SetActive(false);

		if (mouthList != null && mouthList.Count > 0)
		{
			mouthList.Clear();
		}

		SortMouthList();

		this.page = 0;
		// With 6 slots, 12 parts give 2, then 1 after the exact-multiple decrement, so pages 0 and
		// 1; 13 parts give 2; 0 parts give -1, so no arrow shows.
		this.maxPage = mouthList.Count / mouthPartsList.Count;
		if (mouthList.Count % mouthPartsList.Count == 0)
		{
			this.maxPage--;
		}

		if (this.maxPage > 0)
		{
			this.arrowBtnRight.SetActive(true);
			this.arrowBtnLeft.SetActive(false);
		}

		PageRefresh();
	}

	private void SortMouthList()
	{
		// Male and Female keep unisex parts as well; Collaborate keeps only collaboration parts,
		// and any other filter keeps every Mouth part.
		switch (sceneAvatar.sortFilter)
		{
			case SceneAvatar.Filter.Male:
				mouthList = sceneAvatar.GetPartsInfoList(Belredor.Avatar.AvatarEquipmentInfo.Category.Mouth).FindAll(
					x => x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Man);
				break;
			case SceneAvatar.Filter.Female:
				mouthList = sceneAvatar.GetPartsInfoList(Belredor.Avatar.AvatarEquipmentInfo.Category.Mouth).FindAll(
					x => x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Woman);
				break;
			case SceneAvatar.Filter.Collaborate:
				mouthList = sceneAvatar.GetPartsInfoList(Belredor.Avatar.AvatarEquipmentInfo.Category.Mouth).FindAll(
					x => x.IsCollaborate());
				break;
			default:
				mouthList = sceneAvatar.GetPartsInfoList(Belredor.Avatar.AvatarEquipmentInfo.Category.Mouth);
				break;
		}

		if (sceneAvatar.sortBase == SceneAvatar.Sort.Date)
		{
			// DateTime.Parse throws on a creation day it cannot read.
			mouthList = mouthList.OrderBy(x => DateTime.Parse(x.GetCreateDay())).ToList();
		}
		else
		{
			mouthList = mouthList.OrderBy(x => x.GetPartsId()).ToList();
		}
	}

	// ---------------------------------------------------------------
	// 
	// 系
	//
	// ---------------------------------------------------------------
	// ---------------------------------------------------------------
	// ボタン押下
	// ---------------------------------------------------------------
	public void OnMouthPartsBtn(GameObject obj)
	{
		if (!sceneAvatar.AvatarChangeIsDone())
		{
			// 前の着替えが終わっていない場合は着替えをキャンセルさせる
			return;
		}

		if (obj != null && partsSelectFrame != null)
		{
			// Slot buttons are named "IconBg" plus a 1-based number, so "IconBg4" maps to slot
			// index 3; int.Parse throws if the rest is not a number.
			string i = obj.name.Replace("IconBg", string.Empty);
			int ci = int.Parse(i);

			UITexture icon = partsParentList[ci - 1].GetComponentInChildren<UITexture>();
			if (icon != null && icon.gameObject.activeSelf == true)
			{
				if (!partsSelectFrame.activeSelf)
				{
					partsSelectFrame.SetActive(true);
				}

				Vector3 selectPos = Vector3.zero;
				selectPos.x = partsParentList[ci - 1].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
				selectPos.y = partsParentList[ci - 1].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
				partsSelectFrame.transform.localPosition = selectPos;

				// Slot ci-1 shows pageList[ci-1], so the tapped slot maps straight to its part.
				AvatarEquipmentInfo.PartsInfo selectInfo = pageList[ci - 1];

				// ここで着替える
				sceneAvatar.ChangeAvatarParts(
					selectInfo,
					1
				);
			}
		}
	}

	public void OnRightArrowButton()
	{
		// The right arrow hides once page reaches maxPage; the left arrow shows once page is past
		// 0.
		if (this.page < this.maxPage)
		{
			this.page++;
			PageRefresh();

			if (this.page >= this.maxPage)
			{
				this.arrowBtnRight.SetActive(false);
			}

			if (page > 0)
			{
				this.arrowBtnLeft.SetActive(true);
			}
		}
	}

	public void OnLeftArrowButton()
	{
		// Stepping back shows the right arrow again below maxPage and hides the left arrow at page
		// 0.
		if (this.page > 0)
		{
			this.page--;
			PageRefresh();

			if (this.page < this.maxPage)
			{
				this.arrowBtnRight.SetActive(true);
			}

			if (page <= 0)
			{
				this.arrowBtnLeft.SetActive(false);
			}
		}
	}

}
