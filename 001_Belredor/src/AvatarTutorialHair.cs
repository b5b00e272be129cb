/*
 * Drives the hair step of the avatar tutorial: the player picks a front or style category, pages
 * through a filtered and sorted grid of part thumbnails, or picks a hair colour from a palette.
 * Changes are passed on to the SceneAvatarTutorial given to Boot, which must be called first
 * because every other method reads it. Picking a category rebuilds that category's list and sets
 * maxPage, then ShowSelectObject chooses the parts or colour view, resets to page 0 and calls
 * PageRefresh. PageRefresh fills pageList with the current page's slice. OnPartsSelectButton later
 * reads pageList by slot number, so it must match what is on screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Belredor.Avatar;
using Belredor.Data;

public class AvatarTutorialHair : MonoBehaviour 
{
	[SerializeField]
	private GameObject categoryBtns = null;

	[SerializeField]
	private GameObject arrowBtnRight = null;

	[SerializeField]
	private GameObject arrowBtnLeft = null;

	[Header("パーツ選択")]

	[SerializeField]
	private GameObject partsSelectView = null;

	[SerializeField]
	private GameObject partsSelectFrame = null;


	[SerializeField]
	private List<UITexture> partsThumbnailTexture = new List<UITexture>();

	[SerializeField]
	private List<GameObject> partsParentList;

	/// <summary>
	/// Its Count is the page size used to slice lists and to compute maxPage.
	/// </summary>
	[SerializeField]
	private List<GameObject> partsSelectFrameList;


	[Header("カラー選択")]
	[SerializeField]
	private GameObject colorPalletView = null;

	[SerializeField]
	private GameObject colorSelectFrame = null;

	[SerializeField]
	private GameObject originColorGray = null;

	/// <summary>
	/// Palette entries in colour-number order: colour n is at index n - 1.
	/// </summary>
	[SerializeField]
	private List<GameObject> colorSelectObjList;



	/// <summary>
	/// Offsets from a slot or palette entry's local position to where the selection frame is
	/// placed.
	/// </summary>
	private const float SELECT_FRAME_POS_DELTA_Y_PARTS = -7f;
	private const float SELECT_FRAME_POS_DELTA_X_PARTS = 4f;
	private const float SELECT_FRAME_POS_DELTA_Y_COLOR = 5f;
	private const float SELECT_FRAME_POS_DELTA_X_COLOR = -4f;
	private const float SELECT_COLOR_FRAME_WIDTH_DEF = 108f;
	private const float SELECT_COLOR_FRAME_WIDTH_ORI = 160f;

	/// <summary>
	/// Colour number sent for the "Original" palette entry; this entry alone gets the wider frame
	/// (160 rather than 108).
	/// </summary>
	private const int ORIGINAL_COLOR_NUM = 11;


	private const string ICON_BG_NORMAL = "bg_item";
	private const string ICON_BG_COLLABO = "Icon_Collaboration_Bg";

	private HairCategory category;

	public enum HairCategory {
		None = 0, Front, Style
	}

	private SceneAvatarTutorial scene;

	private int page;
	/// <summary>
	/// Index of the last page, from 0. With 8 slots and 17 parts, (17 - 1) / 8 = 2. With no parts,
	/// (0 - 1) / 8 truncates to 0, giving one empty page.
	/// </summary>
	private int maxPage;

	private List<AvatarEquipmentInfo.PartsInfo> hairFrontList;
	private List<AvatarEquipmentInfo.PartsInfo> hairStyleList;

	private List<GameObject> partsSelectableObjList = new List<GameObject>();

	/// <summary>
	/// Parts shown on the current page; slot i shows pageList[i].
	/// </summary>
	private List<AvatarEquipmentInfo.PartsInfo> pageList = new List<AvatarEquipmentInfo.PartsInfo> ();



	public void Boot (SceneAvatarTutorial _scene) {
		scene = _scene;
	}

	/// <summary>
	/// Returns to category choice. With category None, PageRefresh does nothing until a category
	/// button is pressed.
	/// </summary>
	public void ShowReset () {
		category = HairCategory.None;
		categoryBtns.SetActive (true);
		arrowBtnRight.SetActive (false);
		arrowBtnLeft.SetActive (false);
		partsSelectView.SetActive (false);
		colorPalletView.SetActive (false);
	}

	public void ShowSelectObject () {
		if (category != HairCategory.None) {
			if (scene.selectType == SceneAvatarTutorial.SelectType.Parts) {
				partsSelectView.SetActive (true);
				colorPalletView.SetActive (false);
			} else if (scene.selectType == SceneAvatarTutorial.SelectType.Color) {
				partsSelectView.SetActive (false);
				colorPalletView.SetActive (true);
				arrowBtnLeft.SetActive (false);
				arrowBtnRight.SetActive (false);
				if (category == HairCategory.Front) {
					SetColorFrameSelect (scene.hairFrontColorNum);
				} else if (category == HairCategory.Style) {
					SetColorFrameSelect (scene.hairBackColorNum);
				}
			}
		}

		// Arrow visibility is only set here when there is more than one page.
		page = 0;
		if (maxPage > 0) {
			arrowBtnRight.SetActive (true);
			arrowBtnLeft.SetActive (false);
		}

		PageRefresh ();
	}


	/// <summary>
	/// Rebuilds the grid for the current page. If no slot matches the equipped part, the selection
	/// frame stays hidden.
	/// </summary>
	private void PageRefresh () {
		if (category == HairCategory.None) {
			return;
		}

		if (pageList != null && pageList.Count > 0) {
			pageList.Clear ();
		}

		if (partsSelectableObjList != null && partsSelectableObjList.Count > 0) {
			foreach (GameObject obj in partsSelectableObjList) {
				Destroy(obj);
			}
			partsSelectableObjList.Clear ();
		}

		foreach (UITexture tex in partsThumbnailTexture) {
			tex.mainTexture = null;
		}


		// With 8 slots, page 1 covers list indexes 8 to 15. The loops below stop early at the end
		// of the list.
		int start = page * partsSelectFrameList.Count;
		int end = start + partsSelectFrameList.Count;


		if (category == HairCategory.Front) {
			for (int i = start; i < end; i++) {
				if (i >= hairFrontList.Count) {
					break;
				}
				pageList.Add (hairFrontList[i]);
			}
		}
		else if (category == HairCategory.Style) {
			for (int i = start; i < end; i++) {
				if (i >= hairStyleList.Count) {
					break;
				}
				pageList.Add (hairStyleList[i]);
			}
		}



		if (pageList != null && pageList.Count > 0) {
			partsSelectFrame.SetActive (false);

			// The part currently equipped in the scene's category; its manage id decides which
			// slot gets the selection frame.
			AvatarEquipmentInfo.PartsInfo info = scene.GetPlayerData ().avatarInfo.GetCategoryParts (scene.partsCategory);
			for (int i = 0; i < partsThumbnailTexture.Count; i++) {
				UISprite partsBg = partsSelectFrameList[i].GetComponent<UISprite>();
				UIButton btn = partsSelectFrameList[i].GetComponent<UIButton>();

				if (i < pageList.Count) {
					partsThumbnailTexture[i].gameObject.SetActive (true);

					OmIconTextureAttach at = partsThumbnailTexture[i].GetComponent<OmIconTextureAttach> ();
					if (at != null) {
						partsThumbnailTexture[i].mainTexture = null;
						at.Load (pageList[i].GetIconInfo(PlayerData.PlayerSex.None), null);
					
						// Parts of the other gender are shown grey with their button disabled.
						// Parts with no gender, or the player's gender, stay selectable.
						if (pageList[i].GetGender() == PlayerData.PlayerSex.None || pageList[i].GetGender () == scene.GetPlayerGender()) {
							partsThumbnailTexture[i].color = Color.white;
							if (btn != null) { 
								btn.isEnabled = true;
							}
						} else {
							partsThumbnailTexture[i].color = Color.gray;
							if (btn != null) {
								btn.isEnabled = false;
							}
						}
					}
					if (partsBg != null) {
						partsBg.spriteName = string.Empty;
					}
					if (info.GetManageId ().Equals (pageList[i].GetManageId())) {
						partsSelectFrame.SetActive (true);

						Vector3 newPos = Vector3.zero;
						newPos.x = partsParentList[i].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
						newPos.y = partsParentList[i].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;

						partsSelectFrame.transform.localPosition = newPos;
					}
				} else {
					// Slots past the end of a short last page hide their thumbnail and show the
					// plain background.
					partsThumbnailTexture[i].gameObject.SetActive (false);
					if (partsBg != null) {
						partsBg.spriteName = ICON_BG_NORMAL;
					}
					if (btn != null) {
						btn.isEnabled = true;
					}
				}
			}
			
		} else {
			// An empty page hides every thumbnail and gives each slot the plain background.
			foreach (UITexture tex in partsThumbnailTexture) {
				tex.gameObject.SetActive (false);
			}
			foreach (GameObject obj in partsSelectFrameList) {
				UISprite partsBg = obj.GetComponent<UISprite>();
				if (partsBg != null) {
					partsBg.spriteName = ICON_BG_NORMAL;
				}
			}
		}
	}


	private void SetColorFrameSelect (int colorNum) {
		// colorNum is 1-based, 0 (none chosen) shows colour 1, and a value above the list count throws.
		GameObject targetObj = colorSelectObjList [(colorNum == 0 ? 1 : colorNum) - 1];
		if (targetObj != null) {
			Vector3 newPos = Vector3.zero;
			newPos.x = targetObj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR;
			newPos.y = targetObj.transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_COLOR;
			colorSelectFrame.transform.localPosition = newPos;

			UISprite uiSprite = colorSelectFrame.gameObject.GetComponent<UISprite>();
			if (uiSprite != null) {
				// Colour 0 moves the frame to colour 1 and keeps the default width.
				if (colorNum == ORIGINAL_COLOR_NUM) {
					uiSprite.width = (int)SELECT_COLOR_FRAME_WIDTH_ORI;
				} else {
					uiSprite.width = (int)SELECT_COLOR_FRAME_WIDTH_DEF;
				}
			}
		}
	}



	/// <summary>
	/// Re-runs the handler for the scene's current hair category, so the list is rebuilt with the
	/// current filter and sort. Other categories do nothing.
	/// </summary>
	public void UpdateHairList () {
		if (scene.partsCategory == AvatarEquipmentInfo.Category.HairFront) {
			OnCategoryFrontButton ();
		} else if (scene.partsCategory == AvatarEquipmentInfo.Category.HairStyle) {
			OnCategoryBackButton ();
		}
	}


	public void OnCategoryFrontButton () {
		category = HairCategory.Front;
		scene.partsCategory = AvatarEquipmentInfo.Category.HairFront;
		categoryBtns.SetActive(false);

		if (hairFrontList != null && hairFrontList.Count > 0) {
			hairFrontList.Clear ();
		}
		SortHairFrontList ();
		// Must be set before ShowSelectObject, which uses maxPage to decide the arrows.
		maxPage = (hairFrontList.Count - 1) / partsSelectFrameList.Count;
		// Only moves the colour frame when the palette is already open; ShowSelectObject also does
		// this in colour mode.
		if (colorPalletView.activeSelf) {
			SetColorFrameSelect (scene.hairFrontColorNum);
		}
		ShowSelectObject ();
	}


	public void OnCategoryBackButton () {
		category = HairCategory.Style;
		scene.partsCategory = AvatarEquipmentInfo.Category.HairStyle;
		categoryBtns.SetActive(false);

		if (hairStyleList != null && hairStyleList.Count > 0) {
			hairStyleList.Clear ();
		}
		SortHairStyleList ();
		maxPage = (hairStyleList.Count - 1) / partsSelectFrameList.Count;
		if (colorPalletView.activeSelf) {
			SetColorFrameSelect (scene.hairBackColorNum);
		}
		ShowSelectObject ();
	}
		

	public void OnPartsSelectButton (GameObject obj) {
		// Ignores taps while the scene reports an avatar change still in progress.
		if (! scene.AvatarChangeIsDone()) {
			return;
		}
		if (obj != null && partsSelectFrame != null) {
			// Button names carry a 1-based slot number: "IconBg3" gives 3, so index 2 in
			// partsParentList and pageList. A name with no number after the prefix makes int.Parse
			// throw.
			string slotNumberText = obj.name.Replace ("IconBg", string.Empty);
			int slotNumber = int.Parse (slotNumberText);

			UITexture tex = partsParentList[slotNumber - 1].GetComponentInChildren<UITexture>();
			// An inactive thumbnail means the slot is empty on this page, so the tap is ignored.
			if (tex != null && tex.gameObject.activeSelf) {
				if (!partsSelectFrame.activeSelf) {
					partsSelectFrame.SetActive (true);
				}
				Vector3 newPos = Vector3.zero;
				newPos.x = partsParentList[slotNumber - 1].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
				newPos.y = partsParentList[slotNumber - 1].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;

				partsSelectFrame.transform.localPosition = newPos;

				// The chosen part keeps the category's current colour; 0 (no colour yet) becomes
				// 1.
				int color = 1;
				if (category == HairCategory.Front && scene.hairFrontColorNum != 0) {
					color = scene.hairFrontColorNum;
				}
				else if (category == HairCategory.Style && scene.hairBackColorNum != 0) {
					color = scene.hairBackColorNum;
				}

				AvatarEquipmentInfo.PartsInfo info = pageList[slotNumber - 1];
				scene.ChangeAvatarParts (info, color);
			}
		}
	}


	public void OnColorSelectButton (GameObject obj) {
		if (! scene.AvatarChangeIsDone()) {
			return;
		}
		if (obj != null && colorSelectFrame != null) {
			UISprite uiSprite = colorSelectFrame.gameObject.GetComponent<UISprite>();

			Vector3 newPos = Vector3.zero;
			// The frame moves before the name is checked, so a name that is neither "Original" nor
			// a number moves the frame but changes nothing.
			newPos.x = obj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR;
			newPos.y = obj.transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_COLOR;
			colorSelectFrame.transform.localPosition = newPos;

			string colorName = obj.name.Replace("Color", string.Empty);

			int colorNum = 1;
			// "ColorOriginal" maps to ORIGINAL_COLOR_NUM. Here the colour change is made only when
			// the frame has a UISprite.
			if (colorName.Equals("Original")) {
				if (uiSprite != null) {
					uiSprite.width = (int)SELECT_COLOR_FRAME_WIDTH_ORI;
					scene.ChangeAvatarColor (ORIGINAL_COLOR_NUM);
				}
			}
			else {
				// "Color4" parses to 4 and is sent as colour 4.
				if (int.TryParse (colorName, out colorNum)) {
					if (uiSprite != null) {
						uiSprite.width = (int)SELECT_COLOR_FRAME_WIDTH_DEF;
					}
					scene.ChangeAvatarColor (colorNum);
				}

			}

		}
	}



	public void OnRightArrowButton () {
		// Page stays within 0..maxPage. With maxPage 2, going right from page 1 to 2 hides the
		// right arrow and shows the left one.
		if (page < maxPage) {
			page ++;
			PageRefresh ();
			if (page >= maxPage) {
				arrowBtnRight.SetActive (false);
			}
			if (page > 0) {
				arrowBtnLeft.SetActive (true);
			}
		}
	}


	public void OnLeftArrowButton () {
		// Going back to page 0 hides the left arrow. Any page below maxPage shows the right arrow
		// again.
		if (page > 0) {
			page --;
			PageRefresh();
			if (page < maxPage) {
				arrowBtnRight.SetActive (true);
			}
			if (page <= 0) {
				arrowBtnLeft.SetActive (false);
			}
		}
	}


	/// <summary>
	/// Rebuilds hairFrontList from the scene's parts for the chosen filter. Gender filters keep
	/// parts with no gender plus the chosen gender; Collaborate keeps collaboration parts; any
	/// other filter keeps all parts.
	/// </summary>
	private void SortHairFrontList (){
		switch (scene.sortFilter)
		{
		case SceneAvatarTutorial.Filter.Male:
			this.hairFrontList = scene.GetPartsInfoList (AvatarEquipmentInfo.Category.HairFront).FindAll (x => x.GetGender () == PlayerData.PlayerSex.None || x.GetGender () == PlayerData.PlayerSex.Man);
			break;
		case SceneAvatarTutorial.Filter.Female:
			this.hairFrontList = scene.GetPartsInfoList (AvatarEquipmentInfo.Category.HairFront).FindAll (x => x.GetGender () == PlayerData.PlayerSex.None || x.GetGender () == PlayerData.PlayerSex.Woman);
			break;
		case SceneAvatarTutorial.Filter.Collaborate:
			this.hairFrontList = scene.GetPartsInfoList (AvatarEquipmentInfo.Category.HairFront).FindAll (x => x.IsCollaborate ());
			break;
		default:
			this.hairFrontList = scene.GetPartsInfoList (AvatarEquipmentInfo.Category.HairFront);
			break;
		}
		
		if (this.hairFrontList.Count > 0) {
			if (scene.sortBase == SceneAvatarTutorial.Sort.Date) {
				// Create days are parsed with DateTime.Parse, which throws on text it cannot read.
				// OrderBy is stable, so parts with equal keys keep the scene's order.
				this.hairFrontList = this.hairFrontList.OrderBy (x => System.DateTime.Parse (x.GetCreateDay ())).ToList ();
			} else {
				this.hairFrontList = this.hairFrontList.OrderBy (x => x.GetPartsId ()).ToList ();
			}
		}
	}
	
	/// <summary>
	/// Same as SortHairFrontList, but for the HairStyle category, storing into hairStyleList.
	/// </summary>
	private void SortHairStyleList (){
		switch (scene.sortFilter)
		{
		case SceneAvatarTutorial.Filter.Male:
			this.hairStyleList = scene.GetPartsInfoList (AvatarEquipmentInfo.Category.HairStyle).FindAll (x => x.GetGender () == PlayerData.PlayerSex.None || x.GetGender () == PlayerData.PlayerSex.Man);
			break;
		case SceneAvatarTutorial.Filter.Female:
			this.hairStyleList = scene.GetPartsInfoList (AvatarEquipmentInfo.Category.HairStyle).FindAll (x => x.GetGender () == PlayerData.PlayerSex.None || x.GetGender () == PlayerData.PlayerSex.Woman);
			break;
		case SceneAvatarTutorial.Filter.Collaborate:
			this.hairStyleList = scene.GetPartsInfoList (AvatarEquipmentInfo.Category.HairStyle).FindAll (x => x.IsCollaborate ());
			break;
		default:
			this.hairStyleList = scene.GetPartsInfoList (AvatarEquipmentInfo.Category.HairStyle);
			break;
		}
		
		if (this.hairStyleList.Count > 0) {
			if (scene.sortBase == SceneAvatarTutorial.Sort.Date) {
				// Sorts by parsed create day when the scene's sort is Date, otherwise by parts id
				// ascending. Empty lists skip sorting.
				this.hairStyleList = this.hairStyleList.OrderBy (x => System.DateTime.Parse (x.GetCreateDay ())).ToList ();
			} else {
				this.hairStyleList = this.hairStyleList.OrderBy (x => x.GetPartsId ()).ToList ();
			}
		}
	}
}
