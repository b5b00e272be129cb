/*
 * Runs the eyebrow and eye step of an avatar tutorial screen. A category button builds a filtered,
 * sorted parts list from the scene, which is then shown one page at a time in fixed thumbnail
 * slots, or a color palette is shown in its place. The scene given to Boot holds the shared state
 * read and written here: the parts-or-color select type, the current parts category, the filter
 * and sort settings, and the stored color numbers. Button handlers move the parts and color
 * highlight frames and pass the choice to the scene, but only after the scene reports that the
 * previous avatar change has finished. Boot must run first, because nearly every other method
 * reads the scene.
 */
using Belredor.Avatar;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Belredor.Data;

#pragma warning disable 0108

public class AvatarTutorialEye : MonoBehaviour
{
	#region //View定数
	public enum EyeCategory
	{                       //眉毛/目カテゴリ
		None = 0,//なし
		Eyebrow,//眉毛
		Eye,//目
	}

	/// <summary>
	/// Offsets added to a slot's local position so that the highlight frame lines up with it. The
	/// parts offsets apply to partsParentList entries and the color offsets apply to color buttons.
	/// </summary>
	private const float SELECT_FRAME_POS_DELTA_Y_PARTS = -7.0f;//パーツ→パーツ枠Yデルタ値
	private const float SELECT_FRAME_POS_DELTA_X_PARTS = 4.0f;//パーツ→パーツ枠Xデルタ値
	private const float SELECT_FRAME_POS_DELTA_Y_COLOR = 5.0f;//パーツ→カラー枠Yデルタ値
	private const float SELECT_FRAME_POS_DELTA_X_COLOR = -4.0f;//パーツ→カラー枠Xデルタ値

	/// <summary>
	/// The wide width is used only for color number 11, which is the number sent by the Original
	/// button; every other color uses the default width.
	/// </summary>
	private const float SELECT_COLOR_FRAME_WIDTH_DEF = 108f; //カラー枠：デフォルト幅
	private const float SELECT_COLOR_FRAME_WIDTH_ORI = 160f; //カラー枠：原色幅

	private const string ICON_BG_NORMAL     = "bg_item";                //標準
	private const string ICON_BG_COLLABO    = "Icon_Collaboration_Bg";  //コラボ
	#endregion

	#region //inspecter
	[SerializeField]
	private GameObject categoryBtns;
	[SerializeField]
	private GameObject arrowBtnRight;
	[SerializeField]
	private GameObject arrowBtnLeft;

	[SerializeField]
	[Header("パーツ選択")]
	private GameObject partsSelectView;
	[SerializeField]
	private GameObject partsSelectFrame;
	/// <summary>
	/// PageRefresh indexes this list, partsSelectFrameList and partsThumbnailTexture with the same
	/// slot number, so the first two need at least as many entries as the thumbnail list. The count
	/// of partsSelectFrameList sets the page size.
	/// </summary>
	[SerializeField]
	private List<GameObject> partsParentList;
	[SerializeField]
	private List<GameObject> partsSelectFrameList;
	[SerializeField]
	private List<UITexture> partsThumbnailTexture;

	[SerializeField]
	[Header("カラー選択")]
	private GameObject colorPalletView;
	[SerializeField]
	private GameObject colorSelectFrame;
	[SerializeField]
	private GameObject originColorGray;
	/// <summary>
	/// SetColorFrameSelect looks up color number n at index n-1 in this list.
	/// </summary>
	[SerializeField]
	private List<GameObject> colorSelectObjList;
	#endregion

	#region //member
	/// <summary>
	/// At the start of every PageRefresh, each object here is destroyed and the list is emptied.
	/// </summary>
	private List<GameObject> partsSelectableObjList = new List<GameObject>();

	private EyeCategory category;
	private SceneAvatarTutorial scene;
	/// <summary>
	/// page is a zero-based index, and maxPage is the last valid page index rather than a page
	/// count.
	/// </summary>
	private int page;
	private int maxPage;

	private List<AvatarEquipmentInfo.PartsInfo> eyeBrowList;
	private List<AvatarEquipmentInfo.PartsInfo> eyeList;
	/// <summary>
	/// Holds the parts drawn on the current page, with slot i showing pageList[i].
	/// OnPartsSelectButton reads it by slot, so it must match what PageRefresh last drew.
	/// </summary>
	private List<AvatarEquipmentInfo.PartsInfo> pageList = new List<AvatarEquipmentInfo.PartsInfo>();
	#endregion

	public void Boot(SceneAvatarTutorial _scene)
	{
		this.scene = _scene;
	}

	#region 描画
	public void ShowReset()
	{
		// Clearing the category makes PageRefresh return at once until a category button is
		// pressed again.
		this.category = EyeCategory.None;
		this.categoryBtns.SetActive(true);
		this.partsSelectView.SetActive(false);
		this.colorPalletView.SetActive(false);
	}

	/// <summary>
	/// Shows the view that matches scene.selectType and restarts at page 0. The arrows are set
	/// (right shown, left hidden) only when maxPage is above 0. With a single page, their state is
	/// left as it was, and color mode has already hidden both.
	/// </summary>
	public void ShowSelectObject()
	{
		if(this.category != EyeCategory.None)
		{
			if (this.scene.selectType == SceneAvatarTutorial.SelectType.Parts)
			{
				this.partsSelectView.SetActive(true);
				this.colorPalletView.SetActive(false);
			}
			else if (this.scene.selectType == SceneAvatarTutorial.SelectType.Color)
			{
				this.partsSelectView.SetActive(false);
				this.colorPalletView.SetActive(true);
				this.arrowBtnLeft.SetActive(false);
				this.arrowBtnRight.SetActive(false);

				if(this.category == EyeCategory.Eyebrow)
				{
					this.SetColorFrameSelect(this.scene.eyeBrowColorNum);
				}
				else if(this.category == EyeCategory.Eye)
				{
					this.SetColorFrameSelect(this.scene.eyeColorNum);
				}
			}
		}

		this.page = 0;

		if (this.maxPage > 0)
		{
			this.arrowBtnRight.SetActive(true);
			this.arrowBtnLeft.SetActive(false);
		}

		this.PageRefresh();
	}

	/// <summary>
	/// Copies up to one page of parts from the active category list into pageList, then fills each
	/// slot. Slots whose part is gender-neutral or matches the player's gender are tinted white and
	/// enabled; other filled slots are tinted gray and disabled. Filled slots get a blank
	/// background and empty slots get ICON_BG_NORMAL.
	/// </summary>
	private void PageRefresh()
	{
		if(this.category == EyeCategory.None)
		{
			return;
		}

		if(this.pageList != null && this.pageList.Count > 0)
		{
			this.pageList.Clear();
		}

		if (this.partsSelectableObjList != null && this.partsSelectableObjList.Count > 0)
		{
			foreach(GameObject obj in this.partsSelectableObjList)
			{
				Destroy(obj);
			}
			this.partsSelectableObjList.Clear();
		}

		// For example, with 8 frames, page 2 reads list indices 16 through 23, and the loop stops
		// early at the end of the list.
		int startIndex = this.page * this.partsSelectFrameList.Count;
		int endIndex = startIndex + this.partsSelectFrameList.Count;

		for (int i = startIndex; i < endIndex; i++)
		{
			if(this.category == EyeCategory.Eyebrow)
			{
				if (i >= this.eyeBrowList.Count)
					break;

				this.pageList.Add(this.eyeBrowList[i]);
			}
			else if(this.category == EyeCategory.Eye)
			{
				if (i >= this.eyeList.Count)
					break;

				this.pageList.Add(this.eyeList[i]);
			}
		}

		if(this.pageList != null && this.pageList.Count > 0)
		{
			this.partsSelectFrame.SetActive(false);
			// Gets the part currently equipped for scene.partsCategory. The select frame is hidden
			// first and shown again only if that part is on this page.
			AvatarEquipmentInfo.PartsInfo parts =  this.scene.GetPlayerData().avatarInfo.GetCategoryParts(this.scene.partsCategory);

			for (int i = 0; i < this.partsThumbnailTexture.Count; i++)
			{
				UISprite bg = this.partsSelectFrameList[i].GetComponent<UISprite>();
				UIButton sbtn = this.partsSelectFrameList[i].GetComponent<UIButton>();

				if (i < this.pageList.Count)
				{
					this.partsThumbnailTexture[i].gameObject.SetActive(true);
					OmIconTextureAttach icon = this.partsThumbnailTexture[i].GetComponent<OmIconTextureAttach>();

					if(icon != null)
					{
						this.partsThumbnailTexture[i].mainTexture = null;
						// The icon is always loaded with PlayerSex.None; the player's gender
						// affects only the tint and the button state.
						icon.Load(pageList[i].GetIconInfo(PlayerData.PlayerSex.None), null);

						if ((this.pageList[i].GetGender() == PlayerData.PlayerSex.None) || (this.pageList[i].GetGender() == this.scene.GetPlayerGender()))
						{
							this.partsThumbnailTexture[i].color = Color.white;

							if (sbtn != null)
							{
								sbtn.isEnabled = true;
							}
						}
						else
						{
							this.partsThumbnailTexture[i].color = Color.gray;

							if (sbtn != null)
							{
								sbtn.isEnabled = false;
							}
						}
					}

					if(bg != null)
					{
						bg.spriteName = string.Empty;
					}

					// Parts are matched by manage id, so the frame lands on the slot that holds
					// the equipped part.
					if (parts.GetManageId().Equals(pageList[i].GetManageId()))
					{
						this.partsSelectFrame.SetActive(true);
						Vector3 pos = Vector3.zero;
						pos.x = this.partsParentList[i].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
						pos.y = this.partsParentList[i].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
						this.partsSelectFrame.transform.localPosition = pos;
					}
				}
				else
				{
					this.partsThumbnailTexture[i].gameObject.SetActive(false);

					if(bg != null)
					{
						bg.spriteName = ICON_BG_NORMAL;
					}

					if(sbtn != null)
					{
						sbtn.isEnabled = true;
					}
				}
			}
		}
		else
		{
			// With an empty page, every thumbnail is hidden and every background is reset, while
			// the button enabled states are left unchanged.
			foreach (UITexture icon in this.partsThumbnailTexture)
			{
				icon.gameObject.SetActive(false);
			}

			foreach(GameObject go in this.partsSelectFrameList)
			{
				UISprite bg = go.GetComponent<UISprite>();

				if(bg != null)
				{
					bg.spriteName = ICON_BG_NORMAL;
				}
			}
		}
	}

	private void SetColorFrameSelect(int colorNum)
	{
		// Color numbers below 1 fall back to the first button: 0 and 1 both give index 0, and 3
		// gives index 2.
		GameObject obj = this.colorSelectObjList[Math.Max(colorNum, 1) - 1];

		if(obj != null)
		{
			Vector3 pos = Vector3.zero;
			pos.x = obj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR;
			pos.y = obj.transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_COLOR;
			this.colorSelectFrame.transform.localPosition = pos;

			UISprite spt = this.colorSelectFrame.gameObject.GetComponent<UISprite>();
			if (spt != null)
			{
				if (colorNum == 11)
				{
					spt.width = (int)SELECT_COLOR_FRAME_WIDTH_ORI;
				}
				else
				{
					spt.width = (int)SELECT_COLOR_FRAME_WIDTH_DEF;
				}
			}
		}
	}
	#endregion

	#region 並び替え
	/// <summary>
	/// 眉毛のリストを並べ替える関数
	/// </summary>
	private void SortEyeBrowList()
	{
		// フィルタ
		switch (this.scene.sortFilter)
		{
			// The Male and Female filters keep gender-neutral parts along with parts of that
			// gender. Collaborate keeps only collaboration parts, and any other filter takes the
			// scene's list as it is.
			case SceneAvatarTutorial.Filter.Male:
				this.eyeBrowList = this.scene.GetPartsInfoList(AvatarEquipmentInfo.Category.EyeBrow).FindAll(x => x.GetGender() == PlayerData.PlayerSex.None ||
																													x.GetGender() == PlayerData.PlayerSex.Man);

				break;
			case SceneAvatarTutorial.Filter.Female:
				this.eyeBrowList = this.scene.GetPartsInfoList(AvatarEquipmentInfo.Category.EyeBrow).FindAll(x => x.GetGender() == PlayerData.PlayerSex.None ||
																													x.GetGender() == PlayerData.PlayerSex.Woman);

				break;
			case SceneAvatarTutorial.Filter.Collaborate:
				this.eyeBrowList = this.scene.GetPartsInfoList(AvatarEquipmentInfo.Category.EyeBrow).FindAll(x => x.IsCollaborate() == true);
				break;
			default:
				this.eyeBrowList = this.scene.GetPartsInfoList(AvatarEquipmentInfo.Category.EyeBrow);
				break;
		}

		// ソート順
		if (this.scene.sortBase == SceneAvatarTutorial.Sort.Date)
		{
			// Date order parses each part's creation-day string; any other sort orders by parts
			// id. OrderBy is stable, so ties keep their filtered order, and ToList builds a new
			// list, leaving the scene's list in its own order.
			this.eyeBrowList = this.eyeBrowList.OrderBy(x => DateTime.Parse(x.GetCreateDay())).ToList();
		}
		else
		{
			this.eyeBrowList = this.eyeBrowList.OrderBy(x => x.GetPartsId()).ToList();
		}
	}

	/// <summary>
	/// 目のリストを並べ替える関数
	/// </summary>
	private void SortEyeList()
	{
		// フィルタ
		switch (this.scene.sortFilter)
		{
			case SceneAvatarTutorial.Filter.Male:
				// Uses the same filter and sort rules as the eyebrow list, applied to the eye
				// category.
				this.eyeList = this.scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Eye).FindAll(x => x.GetGender() == PlayerData.PlayerSex.None ||
																											x.GetGender() == PlayerData.PlayerSex.Man);


				break;
			case SceneAvatarTutorial.Filter.Female:
				this.eyeList = this.scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Eye).FindAll(x => x.GetGender() == PlayerData.PlayerSex.None ||
																											x.GetGender() == PlayerData.PlayerSex.Woman);

				break;
			case SceneAvatarTutorial.Filter.Collaborate:
				this.eyeList = this.scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Eye).FindAll(x => x.IsCollaborate() == true);
				break;
			default:
				this.eyeList = this.scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Eye);
				break;
		}

		// ソート順
		if (this.scene.sortBase == SceneAvatarTutorial.Sort.Date)
		{
			this.eyeList = this.eyeList.OrderBy(x => DateTime.Parse(x.GetCreateDay())).ToList();
		}
		else
		{
			this.eyeList = this.eyeList.OrderBy(x => x.GetPartsId()).ToList();
		}
	}

	/// <summary>
	/// 絞込、並び替えの更新とプレイヤー所持のアバター情報を取得・更新する関数
	/// </summary>
	public void UpdateEyeList()
	{
		// Reruns the handler for whichever of the two categories the scene holds, which reapplies
		// the filter and sort and goes back to page 0. Any other category does nothing.
		if(this.scene.partsCategory == AvatarEquipmentInfo.Category.EyeBrow)
		{
			this.OnCategoryEyebrowButton();
		}
		else if(this.scene.partsCategory == AvatarEquipmentInfo.Category.Eye)
		{
			this.OnCategoryEyeButton();
		}
	}
	#endregion

	#region ボタン押下
	/// <summary>
	/// Sets the category both here and on the scene, hides the category buttons, rebuilds the list
	/// and maxPage, and then shows page 0. If the palette is already visible, the color frame first
	/// moves to the stored eyebrow color.
	/// </summary>
	public void OnCategoryEyebrowButton()
	{
		this.category = EyeCategory.Eyebrow;
		this.scene.partsCategory = AvatarEquipmentInfo.Category.EyeBrow;
		this.categoryBtns.SetActive(false);

		if(this.eyeBrowList != null && this.eyeBrowList.Count > 0)
		{
			this.eyeBrowList.Clear();
		}

		this.SortEyeBrowList();

		// The last page index: with 8 frames, 16 parts give maxPage 1 and 17 parts give 2.
		this.maxPage = (this.eyeBrowList.Count - 1) / this.partsSelectFrameList.Count;

		if(this.colorPalletView.activeSelf)
		{
			this.SetColorFrameSelect(this.scene.eyeBrowColorNum);
		}

		this.ShowSelectObject();
	}

	public void OnCategoryEyeButton()
	{
		// Mirrors OnCategoryEyebrowButton for the eye list and the stored eye color.
		this.category = EyeCategory.Eye;
		this.scene.partsCategory = AvatarEquipmentInfo.Category.Eye;
		this.categoryBtns.SetActive(false);

		if (this.eyeList != null && this.eyeList.Count > 0)
		{
			this.eyeList.Clear();
		}

		this.SortEyeList();

		// Same rule as the eyebrow list: maxPage is the last page index.
		this.maxPage = (this.eyeList.Count - 1) / this.partsSelectFrameList.Count;

		if (this.colorPalletView.activeSelf)
		{
			this.SetColorFrameSelect(this.scene.eyeColorNum);
		}

		this.ShowSelectObject();
	}

	public void OnPartsSelectButton(GameObject obj)
	{
		if(!this.scene.AvatarChangeIsDone())
		{
			return;
		}

		if(obj != null && this.partsSelectFrame != null)
		{
			// The slot number comes from the clicked object's name: "IconBg3" gives 3, which is
			// index 2 in both partsParentList and pageList.
			string iconName = obj.name.Replace("IconBg", string.Empty);
			int slotNumber = int.Parse(iconName);
			UITexture icon = this.partsParentList[slotNumber - 1].GetComponentInChildren<UITexture>();

			// Only a slot with an active thumbnail responds, so empty slots on the last page
			// ignore clicks.
			if(icon != null && icon.gameObject.activeSelf)
			{
				if(!this.partsSelectFrame.activeSelf)
				{
					this.partsSelectFrame.SetActive(true);
				}

				Vector3 pos = Vector3.zero;
				pos.x = this.partsParentList[slotNumber - 1].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
				pos.y = this.partsParentList[slotNumber - 1].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
				this.partsSelectFrame.transform.localPosition = pos;

				// A stored color of 0 for the category is replaced by color 1 when the part is
				// sent to the scene.
				int colorNum = 1;

				if (this.category == EyeCategory.Eyebrow && this.scene.eyeBrowColorNum != 0)
				{
					colorNum = this.scene.eyeBrowColorNum;
				}
				else if(this.category == EyeCategory.Eye && this.scene.eyeColorNum != 0)
				{
					colorNum = this.scene.eyeColorNum;
				}

				AvatarEquipmentInfo.PartsInfo parts = this.pageList[slotNumber - 1];
				this.scene.ChangeAvatarParts(parts, colorNum);
			}
		}
	}

	public void OnColorSelectButton(GameObject obj)
	{
		if (!this.scene.AvatarChangeIsDone())
		{
			return;
		}

		if (obj != null && this.colorSelectFrame != null)
		{
			Vector3 pos = Vector3.zero;
			pos.x = obj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR;
			pos.y = obj.transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_COLOR;
			this.colorSelectFrame.transform.localPosition = pos;

			UISprite spt = this.colorSelectFrame.gameObject.GetComponent<UISprite>();
			// The name without "Color" decides the action. "Original" gives color 11 with the wide
			// frame, and a numeric name such as "Color4" gives 4 with the default width. A name
			// that is neither only moves the frame.
			string colorName = obj.name.Replace("Color", string.Empty);
			int colorNum = 1;

			if (colorName.Equals("Original"))
			{
				if(spt != null)
				{
					spt.width = (int)SELECT_COLOR_FRAME_WIDTH_ORI;
					this.scene.ChangeAvatarColor(11);
				}
			}
			else
			{
				if (int.TryParse(colorName, out colorNum))
				{
					if(spt != null)
					{
						spt.width = (int)SELECT_COLOR_FRAME_WIDTH_DEF;
					}

					this.scene.ChangeAvatarColor(colorNum);
				}
			}
		}
	}
	#endregion

	#region 矢印
	public void OnRightArrowButton()
	{
		// For example, with maxPage 2: going from page 0 to 1 shows both arrows, and going from 1
		// to 2 hides the right arrow.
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

	public void OnLeftArrowButton()
	{
		// Mirrors the right arrow. Going back shows the right arrow whenever the new page is below
		// maxPage, and the left arrow hides on reaching page 0.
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
	#endregion
}
