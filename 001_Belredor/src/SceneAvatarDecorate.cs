/*
 * Shows the face-decoration parts as a paged grid of buttons and applies the one pressed.
 * SetDecorateList filters and sorts the parts by the scene's filter and sort settings, goes back
 * to page 0, works out the last page and sets up the arrows. PageRefresh then fills the buttons
 * for the current page and puts the selection frame on the equipped part. On page 0 the first
 * button removes the decoration, so that page holds one part fewer and its parts are shifted one
 * slot along. Boot must run first, because every other method reads the stored scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Belredor.Avatar;
using Belredor.Data;
using Belredor;

public class SceneAvatarDecorate : MonoBehaviour
{
	private const float SELECT_FRAME_POS_DELTA_Y_PARTS = -7f;
	private const float SELECT_FRAME_POS_DELTA_X_PARTS = 4f;
	private const string ICON_BG_NORMAL = "bg_item";
	private const string ICON_BG_COLLABO = "Icon_Collaboration_Bg";

	[SerializeField] private GameObject arrowBtnRight;
	[SerializeField] private GameObject arrowBtnLeft;
	[SerializeField] private GameObject partsSelectFrame; /// <パーツの選択中フレーム

	[SerializeField] private UILabel nonDecorateLabel; /// <非装備ラベル
	[SerializeField] private List<GameObject> partsParentList; /// <アイテムのボタン
	[SerializeField] private List<GameObject> decoPartsList; /// <アイテムのボタン
	[SerializeField] private List<UITexture> partsThumbnailTexture; /// <アイテムのサムネイル

	private SceneAvatar sceneAvatar;

	/// <summary>
	/// Every page refresh destroys the objects in this list and empties it.
	/// </summary>
	private List<GameObject> partsSelectableObjList = new List<GameObject>(); /// <生成されるプレハブ達
	/// <summary>
	/// Parts shown on the current page, rebuilt by each PageRefresh; OnDecoPartsBtn maps a button
	/// to its entry here.
	/// </summary>
	private List<AvatarEquipmentInfo.PartsInfo> pageList = new List<AvatarEquipmentInfo.PartsInfo>();
	/// <summary>
	/// page is zero-based, and maxPage is the index of the last page.
	/// </summary>
	private int page;
	private int maxPage;

	private List<AvatarEquipmentInfo.PartsInfo> decorateList;

	[HideInInspector]
	public string equipedDecorateFile;

	public void Boot(SceneAvatar _scene)
	{
		this.sceneAvatar = _scene;
	}


	// リフレッシュページ
	private void PageRefresh()
	{
		if (this.pageList != null && this.pageList.Count > 0)
		{
			this.pageList.Clear();
		}

		if (this.partsSelectableObjList != null && this.partsSelectableObjList.Count > 0)
		{
			// 生成したオブジェクトを削除
			foreach (GameObject DecorateObj in this.partsSelectableObjList)
			{
				Destroy(DecorateObj);
			}
			this.partsSelectableObjList.Clear();
		}

		// With N buttons, page 0 takes parts 0 to N-2 and page p takes N parts from p*N-1. With N
		// = 8, page 0 shows parts 0-6 and page 1 shows parts 7-14, so no part is skipped or shown
		// twice.
		int firstIdx = 0;
		int lastIdx = 0;
		if (this.page == 0)
		{
			firstIdx = this.page * this.decoPartsList.Count;
			lastIdx = firstIdx + this.decoPartsList.Count - 1;

			nonDecorateLabel.gameObject.SetActive(true);

			// 背景を通常に戻す
			UISprite bgSprite = this.decoPartsList[0].GetComponent<UISprite>();
			if (bgSprite != null)
			{
				bgSprite.spriteName = ICON_BG_NORMAL;
			}
		}
		else
		{
			firstIdx = ((this.page * this.decoPartsList.Count) - 1);
			lastIdx = firstIdx + this.decoPartsList.Count;

			nonDecorateLabel.gameObject.SetActive(false);
		}

		for (int i = firstIdx; i < lastIdx; i++)
		{
			// The last page may be only partly filled.
			if (i >= this.decorateList.Count)
			{
				break;
			}
			this.pageList.Add(this.decorateList[i]);
		}

		if (this.pageList != null && pageList.Count > 0)
		{
			// 全て消して、着けているものだけをつける
			this.partsSelectFrame.SetActive(false);

			AvatarEquipmentInfo.PartsInfo equipedInfo = this.sceneAvatar.GetPlayerData().avatarInfo.GetCategoryParts(this.sceneAvatar.partsCategory);
			for (int i = 0; i < this.partsThumbnailTexture.Count; i++)
			{
				// On page 0, part i goes into slot i+1. Once the slot passes the last texture the
				// loop stops, so page 0 fills slots 1 onward.
				int idx = i;
				if (this.page == 0)
				{
					idx += 1;
				}

				if (idx > this.partsThumbnailTexture.Count - 1)
				{
					break;
				}

				// アイテムのアイコンをセット
				UISprite bgSprite = this.decoPartsList[idx].GetComponent<UISprite>();
				UIButton partsButton = this.decoPartsList[idx].GetComponent<UIButton>();

				if (i < this.pageList.Count)
				{
					this.partsThumbnailTexture[idx].gameObject.SetActive(true);

					OmIconTextureAttach texAttach = this.partsThumbnailTexture[idx].GetComponent<OmIconTextureAttach>();
					if (texAttach != null)
					{
						// Clears the previous page's icon before the new one is loaded.
						this.partsThumbnailTexture[idx].mainTexture = null;
						texAttach.Load(this.pageList[i].GetIconInfo(PlayerData.PlayerSex.None), null);
						// Parts with no sex, or with the player's sex, are drawn white and can be
						// pressed; parts for the other sex are grayed and their button disabled.
						if (this.pageList[i].GetGender() == PlayerData.PlayerSex.None
							|| this.pageList[i].GetGender() == OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex)
						{
							this.partsThumbnailTexture[idx].color = Color.white;

							if (partsButton != null)
							{
								partsButton.isEnabled = true;
							}
						}
						else
						{
							this.partsThumbnailTexture[idx].color = Color.gray;

							if (partsButton != null)
							{
								partsButton.isEnabled = false;
							}
						}
					}

					if (bgSprite != null)
					{
						bgSprite.spriteName = string.Empty;
					}

					// The frame sits on the slot's parent, moved by the two offsets.
					if (equipedInfo.GetManageId().Equals(this.pageList[i].GetManageId()))
					{
						this.partsSelectFrame.SetActive(true);

						Vector3 pos = Vector3.zero;
						pos.x = this.partsParentList[idx].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
						pos.y = this.partsParentList[idx].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;	// 縦配置の横長なのでずらす
						this.partsSelectFrame.transform.localPosition = pos;
					}
					// 非装備
					else if (equipedInfo.GetManageId().Equals("f99999") && this.page == 0)
					{
						this.partsSelectFrame.SetActive(true);

						Vector3 pos = Vector3.zero;
						pos.x = this.partsParentList[0].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
						pos.y = this.partsParentList[0].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;	// 縦配置の横長なのでずらす
						this.partsSelectFrame.transform.localPosition = pos;
					}
				}
				else
				{
					// Unused slots are hidden, get the normal background and keep an enabled
					// button.
					this.partsThumbnailTexture[idx].gameObject.SetActive(false);

					//表示しない場合は、通常背景枠にしておく
					if (bgSprite != null)
					{
						bgSprite.spriteName = ICON_BG_NORMAL;
					}

					if (partsButton != null)
					{
						partsButton.isEnabled = true;
					}
				}
			}
		}
		else
		{
			// When the page is empty, every thumbnail is hidden and every background reset.
			foreach (UITexture tex in this.partsThumbnailTexture)
			{
				tex.gameObject.SetActive(false);
			}

			foreach (GameObject decoObj in this.decoPartsList)
			{
				UISprite bgSprite = decoObj.GetComponent<UISprite>();
				if (bgSprite != null)
				{
					bgSprite.spriteName = ICON_BG_NORMAL;
				}
			}
		}
	}


	public void SetDecorateList()
	{
		this.arrowBtnRight.SetActive(false);
		this.arrowBtnLeft.SetActive(false);

		// SortDecoList assigns a new list afterwards, so this clear only empties the old one.
		if (this.decorateList != null && this.decorateList.Count > 0)
		{
			this.decorateList.Clear();
		}

		this.SortDecoList();

		this.page = 0;
		// Page 0 holds one part fewer, so integer division gives the last page index. 20 parts
		// with 8 buttons gives 2, with pages holding parts 0-6, 7-14 and 15-19; 7 parts give 0,
		// and no arrow is shown.
		this.maxPage = this.decorateList.Count / this.decoPartsList.Count;

		if (this.maxPage > 0)
		{
			this.arrowBtnRight.SetActive(true);
			this.arrowBtnLeft.SetActive(false);
		}

		this.PageRefresh();
	}


	/// <summary>
	/// Male and Female keep parts with no sex or with that sex, Collaborate keeps collaboration
	/// parts, and any other filter keeps all parts.
	/// </summary>
	private void SortDecoList()
	{
		// フィルター
		switch (this.sceneAvatar.sortFilter)
		{
			case SceneAvatar.Filter.Male:
				this.decorateList = this.sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.FaceDeco).FindAll(x => (x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Man));
				break;
			case SceneAvatar.Filter.Female:
				this.decorateList = this.sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.FaceDeco).FindAll(x => (x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Woman));
				break;
			case SceneAvatar.Filter.Collaborate:
				this.decorateList = this.sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.FaceDeco).FindAll(x => x.IsCollaborate());
				break;
			default:
				this.decorateList = this.sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.FaceDeco);
				break;
		}

		// ソート
		if (this.sceneAvatar.sortBase == SceneAvatar.Sort.Date)
		{
			// Each create-day string goes through DateTime.Parse, which throws on a string it
			// cannot read; OrderBy is stable, so ties keep the filtered order.
			this.decorateList = this.decorateList.OrderBy(x => DateTime.Parse(x.GetCreateDay())).ToList();
		}
		else
		{
			this.decorateList = this.decorateList.OrderBy(x => x.GetPartsId()).ToList();
		}
	}


	/// <summary>
	/// アバター作成用デコパーツボタンを押したとき
	/// </summary>
	public void OnDecoPartsBtn(GameObject obj)
	{
		if (!this.sceneAvatar.AvatarChangeIsDone())
		{
			return;
		}
		if (obj != null && this.partsSelectFrame != null)
		{
			// Buttons are named "IconBg" plus a 1-based number; button K uses parent K-1.
			// int.Parse throws if the rest is not a number.
			string name = obj.name.Replace("IconBg", string.Empty);
			int idx = int.Parse(name);
			// A label under the parent marks the remove button, which moves the frame and takes
			// the decoration off.
			UILabel label = this.partsParentList[idx - 1].GetComponentInChildren<UILabel>();
			if (label != null)
			{
				if (!this.partsSelectFrame.activeSelf)
				{
					this.partsSelectFrame.SetActive(true);
				}

				Vector3 pos = Vector3.zero;
				pos.x = this.partsParentList[idx - 1].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
				pos.y = this.partsParentList[idx - 1].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;	// 縦配置の横長なのでずらす
				this.partsSelectFrame.transform.localPosition = pos;

				this.sceneAvatar.ChangeAvatarFaceDecoRemove();
			}
			else
			{
				UITexture tex = this.partsParentList[idx - 1].GetComponentInChildren<UITexture>();
				// Only slots with a visible thumbnail react, so empty slots on the last page do
				// nothing.
				if (tex != null && tex.gameObject.activeSelf)
				{
					if (!this.partsSelectFrame.gameObject.activeSelf)
					{
						this.partsSelectFrame.gameObject.SetActive(true);
					}

					Vector3 pos = Vector3.zero;
					pos.x = this.partsParentList[idx - 1].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
					pos.y = this.partsParentList[idx - 1].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;	// 縦配置の横長なのでずらす
					this.partsSelectFrame.transform.localPosition = pos;

					AvatarEquipmentInfo.PartsInfo partsInfo = null;
					// Page 0's parts start in the second slot, so IconBg2 maps to pageList[0]; on
					// other pages IconBg1 maps to pageList[0].
					if (this.page == 0)
					{
						partsInfo = pageList[idx - 2];
					}
					else
					{
						partsInfo = pageList[idx - 1];
					}

					// Decorations are always applied with colour number 1.
					this.sceneAvatar.ChangeAvatarParts(partsInfo, 1);
				}
			}
		}
	}


	/// <summary>
	/// 右矢印ボタン
	/// </summary>
	public void OnRightArrowButton()
	{
		// Moves forward only while below maxPage; the right arrow hides on reaching the last page,
		// and the left arrow appears.
		if (this.page < this.maxPage)
		{
			this.page++;
			this.PageRefresh();

			if (this.page >= this.maxPage)
			{
				this.arrowBtnRight.SetActive(false);
			}
			if (this.page > 0)
			{
				this.arrowBtnLeft.SetActive(true);
			}
		}
	}


	/// <summary>
	/// 左矢印ボタン
	/// </summary>
	public void OnLeftArrowButton()
	{
		// Moves back only while above page 0; the left arrow hides on reaching page 0, and the
		// right arrow reappears.
		if (this.page > 0)
		{
			this.page--;
			this.PageRefresh();

			if (this.page < this.maxPage)
			{
				this.arrowBtnRight.SetActive(true);
			}
			if (this.page <= 0)
			{
				this.arrowBtnLeft.SetActive(false);
			}
		}
	}
}
