/*
 * Shows the tutorial's face-decoration parts as pages of thumbnail slots and equips the part the
 * player taps. SetDecorateList filters and sorts the scene's FaceDeco parts by the scene's
 * sortFilter and sortBase, resets to page 0, sets the arrows and calls PageRefresh; that call
 * fills pageList, which clicks read, so it must come first. Page 0 reserves the first slot for a
 * fixed label choice and therefore holds one part fewer than later pages. Both PageRefresh and the
 * click handler shift slot indices by one on that page. The arrow handlers step page between 0 and
 * maxPage and redraw.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Belredor.Avatar;
using Belredor.Data;

public class AvatarTutorialDecorate : MonoBehaviour {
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

	private SceneAvatarTutorial scene;
	[SerializeField] private GameObject arrowBtnRight;
	[SerializeField] private GameObject arrowBtnLeft;

	[SerializeField] private GameObject partsSelectFrame;
	[SerializeField] private UILabel nonDecorateLabel;

	[SerializeField] private List<GameObject> partsParentList;

	/// <summary>
	/// decoPartsList, partsParentList and partsThumbnailTexture are indexed in parallel by slot
	/// number.
	/// </summary>
	[SerializeField] private List<GameObject> decoPartsList;
	[SerializeField] private List<UITexture> partsThumbnailTexture;

	/// <summary>
	/// page is zero-based; maxPage is the highest page the right arrow can reach.
	/// </summary>
	private int page = 0;
	private int maxPage = 0;
	private List<AvatarEquipmentInfo.PartsInfo> pageList = new List<AvatarEquipmentInfo.PartsInfo>();
	private List<AvatarEquipmentInfo.PartsInfo> decorateList;
	private List<GameObject> partsSelectableObjList = new List<GameObject>();

	// 装備色用
	[HideInInspector] public string equipedDecorateFile;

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
		scene = _scene;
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

		int ofs = 0;
		int top = 0;

		// Page 0 takes one part fewer than there are slots, because slot 0 holds the label. With 6
		// slots, page 0 reads decorateList[0..4], page 1 reads [5..10] and page 2 reads [11..16],
		// so the ranges follow on without gaps.
		if (page == 0) {
			ofs = page * decoPartsList.Count;
			top = ofs + decoPartsList.Count - 1;
			this.nonDecorateLabel.gameObject.SetActive(true);

			UISprite colorBgUiSprite = this.decoPartsList[0].GetComponent<UISprite>();
			if (colorBgUiSprite != null)
			{
				//bg_item
				colorBgUiSprite.spriteName = ICON_BG_NORMAL;
			}
		}
		else {
			ofs = page * decoPartsList.Count - 1;
			top = ofs + decoPartsList.Count;
			this.nonDecorateLabel.gameObject.SetActive(false);
		}


		// The loop stops at the end of decorateList, so the last page may hold fewer parts than
		// slots.
		for (int i = ofs; i < top; i++)
		{
			if (i >= decorateList.Count)
			{
				break;
			}
			pageList.Add(decorateList[i]);
		}
		
		
		if (this.pageList != null && this.pageList.Count > 0)
		{
			// Hidden first, and shown again only if a slot on this page holds the equipped part.
			this.partsSelectFrame.SetActive(false);
			AvatarEquipmentInfo.PartsInfo beforeinfo = scene.GetPlayerData().avatarInfo.GetCategoryParts(scene.partsCategory);
			for(int i = 0; i < partsThumbnailTexture.Count; i++)
			{
				int arrayNum = i;
				// On page 0, pageList[i] is drawn in slot i+1, and the loop stops once that index
				// passes the last slot.
				if (page == 0) {
					arrayNum += 1;
				}

				if (arrayNum > partsThumbnailTexture.Count - 1) {
					break;
				}

				UISprite colorBgUiSprite = this.decoPartsList[arrayNum].GetComponent<UISprite>();
				UIButton colorUiButton = this.decoPartsList[arrayNum].GetComponent<UIButton>();

				if (i < pageList.Count)
				{
					partsThumbnailTexture[arrayNum].gameObject.SetActive(true);
					OmIconTextureAttach icon = partsThumbnailTexture[arrayNum].GetComponent<OmIconTextureAttach>();
					if (icon != null)
					{
						partsThumbnailTexture[arrayNum].mainTexture = null;
						icon.Load(pageList[i].GetIconInfo(PlayerData.PlayerSex.None), null);

						// Parts for the other gender are greyed and their button is disabled;
						// unisex parts and those of the scene's player gender stay selectable.
						if ((pageList[i].GetGender() == PlayerData.PlayerSex.None)
							|| (pageList[i].GetGender() == scene.GetPlayerGender()))
						{
							// 男女共に、もしくは操作中のキャラクターと同じ性別であれば選択可能
							partsThumbnailTexture[arrayNum].color = Color.white;
							if (colorUiButton != null)
							{
								colorUiButton.isEnabled = true;
							}
						} else {
							// 操作中のキャラクターとは違う性別向けのものの場合は選択不可
							partsThumbnailTexture[arrayNum].color = Color.gray;
							if (colorUiButton != null)
							{
								colorUiButton.isEnabled = false;
							}
						}
					}

					if (colorBgUiSprite != null)
					{
						// An empty sprite name removes the normal slot background behind a filled
						// thumbnail.
						colorBgUiSprite.spriteName = string.Empty;
					}
					
					if (beforeinfo.GetManageId().Equals(pageList[i].GetManageId()))
					{
						partsSelectFrame.SetActive(true);
						
						Vector3 createWorldPos = Vector3.zero;
						createWorldPos.x = partsParentList[arrayNum].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
						createWorldPos.y = partsParentList[arrayNum].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
						partsSelectFrame.transform.localPosition = createWorldPos;
					}
					// 未選択枠用に常時書いてある「もようなし」を考慮する
					else if (beforeinfo.GetManageId().Equals("f99999") && page == 0) {
						partsSelectFrame.SetActive(true);
						
						Vector3 createWorldPos = Vector3.zero;
						createWorldPos.x = partsParentList[0].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
						createWorldPos.y = partsParentList[0].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
						partsSelectFrame.transform.localPosition = createWorldPos;
					}
				}
				else
				{
					// Slots past the end of this page lose their thumbnail, get the normal
					// background and stay enabled.
					partsThumbnailTexture[arrayNum].gameObject.SetActive(false);
					
					if (colorBgUiSprite != null)
					{
						//bg_item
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
			// With no parts on the page, every thumbnail is hidden and every slot gets the normal
			// background.
			foreach (UITexture o in partsThumbnailTexture)
			{
				o.gameObject.SetActive(false);
			}
			
			foreach (GameObject o in decoPartsList)
			{
				UISprite colorBgUiSprite = o.GetComponent<UISprite>();
				
				if (colorBgUiSprite != null)
				{
					//bg_item
					colorBgUiSprite.spriteName = ICON_BG_NORMAL;
				}
			}
		}
	}

	public void SetDecorateList()
	{
		// Both arrows start hidden, and the right one is shown only when maxPage is above 0.
		arrowBtnRight.SetActive(false);
		arrowBtnLeft.SetActive(false);
		
		if (decorateList != null && decorateList.Count > 0)
		{
			decorateList.Clear();
		}
		
		SortDecoList();
		
		this.page = 0;
		// Integer division: with 6 slots, 11 parts give maxPage 1, and 4 parts give 0, so no arrow
		// shows.
		this.maxPage = decorateList.Count / decoPartsList.Count;
		if (maxPage > 0)
		{
			this.arrowBtnRight.SetActive(true);
			this.arrowBtnLeft.SetActive(false);
		}
		
		PageRefresh();
	}

	private void SortDecoList()
	{
		// Male and Female keep unisex parts as well; Collaborate keeps only collaboration parts,
		// and any other filter keeps every FaceDeco part.
		switch (scene.sortFilter)
		{
		case SceneAvatarTutorial.Filter.Male:
			decorateList = scene.GetPartsInfoList(Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco).FindAll(
				x => x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Man);
			break;
		case SceneAvatarTutorial.Filter.Female:
			decorateList = scene.GetPartsInfoList(Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco).FindAll(
				x => x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Woman);
			break;
		case SceneAvatarTutorial.Filter.Collaborate:
			decorateList = scene.GetPartsInfoList( Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco ).FindAll(
				x => x.IsCollaborate());
			break;
		default:
			decorateList = scene.GetPartsInfoList(Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco);
			break;
		}
		
		if (scene.sortBase == SceneAvatarTutorial.Sort.Date)
 		{
			// DateTime.Parse throws on a creation day it cannot read.
			decorateList = decorateList.OrderBy(x => DateTime.Parse(x.GetCreateDay())).ToList();
 		}
 		else
 		{
			decorateList = decorateList.OrderBy(x =>x.GetPartsId()).ToList();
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
	public void OnDecoPartsBtn(GameObject obj)
	{
		if (!scene.AvatarChangeIsDone())
		{
			// 前の着替えが終わっていない場合は着替えをキャンセルさせる
			return;
		}

		if (obj != null && partsSelectFrame != null)
		{
			// Slot buttons are named "IconBg" plus a 1-based number, so "IconBg3" gives ci 3 and
			// partsParentList[2]; int.Parse throws if the rest is not a number.
			string i = obj.name.Replace("IconBg", string.Empty);
			int ci = int.Parse(i);

			UILabel labelIcon = partsParentList[ci - 1].GetComponentInChildren<UILabel>();
			// A slot whose parent holds a UILabel is the fixed choice: the frame moves there and
			// the part with id "f99999" is equipped, with 1 as the second argument.
			if (labelIcon != null)
			{
				if (!partsSelectFrame.gameObject.activeSelf)
				{
					partsSelectFrame.gameObject.SetActive(true);
				}

				Vector3 selectPos = Vector3.zero;
				selectPos.x = partsParentList[ci - 1].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
				selectPos.y = partsParentList[ci - 1].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
				partsSelectFrame.transform.localPosition = selectPos;
				
				// ここで着替える
				scene.ChangeAvatarParts(
					"f99999",
					1
				);
			}
			else
			{
				UITexture icon = partsParentList[ci - 1].GetComponentInChildren<UITexture>();
				// Other slots act only while their thumbnail is shown, so empty slots past the
				// list end ignore taps.
				if (icon != null && icon.gameObject.activeSelf == true)
				{
					if (!partsSelectFrame.gameObject.activeSelf)
					{
						partsSelectFrame.gameObject.SetActive(true);
					}

					Vector3 selectPos = Vector3.zero;
					selectPos.x = partsParentList[ci - 1].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
					selectPos.y = partsParentList[ci - 1].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
					partsSelectFrame.transform.localPosition = selectPos;

					AvatarEquipmentInfo.PartsInfo selectInfo = null;

					// This undoes the page-0 shift: IconBg3 picks pageList[1] on page 0, but
					// pageList[2] on later pages.
					if (page == 0) {
						selectInfo = pageList[ci - 2];
					}
					else {
						selectInfo = pageList[ci - 1];
					}

					// ここで着替える
					scene.ChangeAvatarParts(
						selectInfo,
						1
					);
				}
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
