/*
 * Drives the eyebrow and eye step of avatar editing. Picking a category builds a filtered, sorted
 * list of parts from the SceneAvatar passed to Boot and splits it into pages the size of the slot
 * list. It then shows either the parts grid or the colour palette, according to
 * sceneAvatar.selectType. Slot taps and colour taps move a highlight frame and pass the choice to
 * SceneAvatar. SceneAvatar also holds the chosen colour numbers and the equipped parts, which
 * PageRefresh reads back to place the frame, so Boot must run before anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belredor;
using Belredor.Avatar;
using Belredor.Data;
using UnityEngine;

public class SceneAvatarEye : MonoBehaviour
{
	/// <summary>
	/// None means no category has been picked; PageRefresh does nothing while it is set, and
	/// ShowSelectObject leaves both views untouched.
	/// </summary>
	public enum EyeCategory
	{
		None,
		Eyebrow,
		Eye
	}

	/// <summary>
	/// Offsets added to a slot's or swatch's local position to place the highlight frame; the PARTS
	/// pair is used for the parts grid and the COLOR pair for the palette.
	/// </summary>
	private const float SELECT_FRAME_POS_DELTA_Y_PARTS = -7f;

	private const float SELECT_FRAME_POS_DELTA_X_PARTS = 4f;

	private const float SELECT_FRAME_POS_DELTA_Y_COLOR = 5f;

	private const float SELECT_FRAME_POS_DELTA_X_COLOR = -4f;

	/// <summary>
	/// Colour frame widths: ORI is used for colour 11, which OnColorSelectButton sends for the
	/// Original button, and DEF for every other colour.
	/// </summary>
	private const float SELECT_COLOR_FRAME_WIDTH_DEF = 108f;

	private const float SELECT_COLOR_FRAME_WIDTH_ORI = 160f;

	/// <summary>
	/// bg_item is the background sprite of an empty slot; filled slots get an empty sprite name
	/// instead.
	/// </summary>
	private const string ICON_BG_NORMAL = "bg_item";

	private const string ICON_BG_COLLABO = "Icon_Collaboration_Bg";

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
	/// partsParentList, partsSelectFrameList and partsThumbnailTexture are parallel by slot index.
	/// PageRefresh indexes the first two with each thumbnail index, so they must hold at least as
	/// many entries as partsThumbnailTexture.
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
	/// Swatches in colour-number order, with element 0 being colour 1. The last element is shown
	/// only while a collaboration part is highlighted, and originColorGray is shown otherwise.
	/// </summary>
	[SerializeField]
	private List<GameObject> colorSelectObjList;

	private EyeCategory category;

	private SceneAvatar sceneAvatar;

	/// <summary>
	/// Zero-based current page; maxPage is the last valid page index and is -1 when the list is
	/// empty.
	/// </summary>
	private int page;

	private int maxPage;

	private List<AvatarEquipmentInfo.PartsInfo> eyeBrowList;

	private List<AvatarEquipmentInfo.PartsInfo> eyeList;

	private List<GameObject> partsSelectableObjList = new List<GameObject>();

	/// <summary>
	/// Parts shown on the current page, with slot n holding element n-1; OnPartsSelectButton relies
	/// on that mapping.
	/// </summary>
	private List<AvatarEquipmentInfo.PartsInfo> pageList = new List<AvatarEquipmentInfo.PartsInfo>();

	[HideInInspector]
	public string equipedEyebrowFile;

	[HideInInspector]
	public string equipedEyeFile;

	public void Boot(SceneAvatar _scene)
	{
		sceneAvatar = _scene;
	}

	/// <summary>
	/// Returns to the category buttons; setting category to None makes a later PageRefresh a no-op
	/// until a category is picked again.
	/// </summary>
	public void ShowReset()
	{
		category = EyeCategory.None;
		categoryBtns.SetActive(true);
		partsSelectView.SetActive(false);
		colorPalletView.SetActive(false);
	}

	/// <summary>
	/// Always restarts at page 0 before refilling. In colour mode both arrows are hidden; in parts
	/// mode they are only set when a second page exists (maxPage &gt; 0), with the left one hidden
	/// because page 0 has no predecessor.
	/// </summary>
	public void ShowSelectObject()
	{
		if (category != EyeCategory.None)
		{
			if (sceneAvatar.selectType == SceneAvatar.SelectType.Parts)
			{
				partsSelectView.SetActive(true);
				colorPalletView.SetActive(false);
			}
			else if (sceneAvatar.selectType == SceneAvatar.SelectType.Color)
			{
				partsSelectView.SetActive(false);
				colorPalletView.SetActive(true);
				arrowBtnLeft.SetActive(false);
				arrowBtnRight.SetActive(false);
				if (category == EyeCategory.Eyebrow)
				{
					SetColorFrameSelect(sceneAvatar.eyeBrowColorNum);
				}
				else if (category == EyeCategory.Eye)
				{
					SetColorFrameSelect(sceneAvatar.eyeColorNum);
				}
			}
		}
		page = 0;
		if (sceneAvatar.selectType == SceneAvatar.SelectType.Parts && maxPage > 0)
		{
			arrowBtnRight.SetActive(true);
			arrowBtnLeft.SetActive(false);
		}
		PageRefresh();
	}

	private void PageRefresh()
	{
		if (category == EyeCategory.None)
		{
			return;
		}
		if (pageList != null && pageList.Count > 0)
		{
			pageList.Clear();
		}
		if (partsSelectableObjList != null && partsSelectableObjList.Count > 0)
		{
			foreach (GameObject partsSelectableObj in partsSelectableObjList)
			{
				UnityEngine.Object.Destroy(partsSelectableObj);
			}
			partsSelectableObjList.Clear();
		}
		// Slice for the current page: with 6 slots, page 1 covers indexes 6 to 11, and the loop
		// stops early at the end of the list.
		int pageStart = page * partsSelectFrameList.Count;
		int pageEnd = pageStart + partsSelectFrameList.Count;
		for (int i = pageStart; i < pageEnd; i++)
		{
			if (category == EyeCategory.Eyebrow)
			{
				if (i >= eyeBrowList.Count)
				{
					break;
				}
				pageList.Add(eyeBrowList[i]);
			}
			else
			{
				if (category != EyeCategory.Eye)
				{
					continue;
				}
				if (i >= eyeList.Count)
				{
					break;
				}
				pageList.Add(eyeList[i]);
			}
		}
		if (pageList != null && pageList.Count > 0)
		{
			// Hidden first so that it stays hidden when the worn part is not on this page.
			partsSelectFrame.SetActive(false);
			// The part currently worn in this category; it is compared by manage id below to find
			// the slot to highlight.
			AvatarEquipmentInfo.PartsInfo categoryParts = sceneAvatar.GetPlayerData().avatarInfo.GetCategoryParts(sceneAvatar.partsCategory);
			for (int j = 0; j < partsThumbnailTexture.Count; j++)
			{
				UISprite selectFrameBg = partsSelectFrameList[j].GetComponent<UISprite>();
				UIButton button = partsSelectFrameList[j].GetComponent<UIButton>();
				if (j < pageList.Count)
				{
					partsThumbnailTexture[j].gameObject.SetActive(true);
					OmIconTextureAttach iconAttach = partsThumbnailTexture[j].GetComponent<OmIconTextureAttach>();
					if (iconAttach != null)
					{
						// Clearing the texture first keeps the slot from showing the previous
						// page's icon while the new one loads.
						partsThumbnailTexture[j].mainTexture = null;
						iconAttach.Load(pageList[j].GetIconInfo());
						// Parts with no gender or the player's own sex are white and tappable;
						// other parts are greyed and their button disabled, though the filter may
						// still list them.
						if (pageList[j].GetGender() == PlayerData.PlayerSex.None || pageList[j].GetGender() == OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex)
						{
							partsThumbnailTexture[j].color = Color.white;
							if (button != null)
							{
								button.isEnabled = true;
							}
						}
						else
						{
							partsThumbnailTexture[j].color = Color.gray;
							if (button != null)
							{
								button.isEnabled = false;
							}
						}
					}
					if (selectFrameBg != null)
					{
						selectFrameBg.spriteName = string.Empty;
					}
					if (categoryParts.GetManageId().Equals(pageList[j].GetManageId()))
					{
						partsSelectFrame.SetActive(true);
						Vector3 localPosition = Vector3.zero;
						// The same offsets as OnPartsSelectButton.
						localPosition.x = partsParentList[j].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
						localPosition.y = partsParentList[j].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
						partsSelectFrame.transform.localPosition = localPosition;
						// A worn collaboration part shows the last swatch and hides
						// originColorGray; any other part does the reverse.
						if (pageList[j].IsCollaborate())
						{
							originColorGray.SetActive(false);
							colorSelectObjList[colorSelectObjList.Count - 1].SetActive(true);
						}
						else
						{
							originColorGray.SetActive(true);
							colorSelectObjList[colorSelectObjList.Count - 1].SetActive(false);
						}
					}
				}
				else
				{
					// Slots past the end of the page are hidden and get the plain background.
					// Their button is re-enabled because a greyed part may have disabled it on an
					// earlier page.
					partsThumbnailTexture[j].gameObject.SetActive(false);
					if (selectFrameBg != null)
					{
						selectFrameBg.spriteName = ICON_BG_NORMAL;
					}
					if (button != null)
					{
						button.isEnabled = true;
					}
				}
			}
			return;
		}
		// No parts on this page: every slot is hidden and reset, and partsSelectFrame keeps its
		// previous state.
		foreach (UITexture thumbnail in partsThumbnailTexture)
		{
			thumbnail.gameObject.SetActive(false);
		}
		foreach (GameObject selectFrameObj in partsSelectFrameList)
		{
			UISprite selectFrameBg = selectFrameObj.GetComponent<UISprite>();
			if (selectFrameBg != null)
			{
				selectFrameBg.spriteName = ICON_BG_NORMAL;
			}
		}
	}

	public void SetColorFrameSelect(int colorNum)
	{
		// colorNum is 1-based, so 1 maps to element 0. A value of 0 (none chosen) shows colour 1.
		GameObject selectObj = colorSelectObjList[Mathf.Max(colorNum, 1) - 1];
		if (selectObj != null)
		{
			Vector3 localPosition = Vector3.zero;
			localPosition.x = selectObj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR;
			// Colour 11 gets a frame one unit further right and the wider ORI width, matching the
			// Original branch of OnColorSelectButton.
			if (colorNum == 11)
			{
				localPosition.x += 1f;
			}
			localPosition.y = selectObj.transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_COLOR;
			colorSelectFrame.transform.localPosition = localPosition;
			UISprite selectFrame = colorSelectFrame.gameObject.GetComponent<UISprite>();
			if (selectFrame != null)
			{
				if (colorNum == 11)
				{
					selectFrame.width = (int)SELECT_COLOR_FRAME_WIDTH_ORI;
				}
				else
				{
					selectFrame.width = (int)SELECT_COLOR_FRAME_WIDTH_DEF;
				}
			}
		}
	}

	private void SortEyeBrowList()
	{
		// Male and Female keep parts whose gender matches or is None; Collaborate keeps only
		// collaboration parts; any other filter keeps every part.
		switch (sceneAvatar.sortFilter)
		{
		case SceneAvatar.Filter.Male:
			eyeBrowList = sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.EyeBrow).FindAll((AvatarEquipmentInfo.PartsInfo x) => x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Man);
			break;
		case SceneAvatar.Filter.Female:
			eyeBrowList = sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.EyeBrow).FindAll((AvatarEquipmentInfo.PartsInfo x) => x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Woman);
			break;
		case SceneAvatar.Filter.Collaborate:
			eyeBrowList = sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.EyeBrow).FindAll((AvatarEquipmentInfo.PartsInfo x) => x.IsCollaborate());
			break;
		default:
			eyeBrowList = sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.EyeBrow);
			break;
		}
		// OrderBy is stable and ToList builds a new list, so eyeBrowList never shares the list
		// returned by GetPartsInfoList. The Clear in OnCategoryEyebrowButton therefore only
		// empties this copy. DateTime.Parse throws FormatException on a create day it cannot read.
		if (sceneAvatar.sortBase == SceneAvatar.Sort.Date)
		{
			eyeBrowList = eyeBrowList.OrderBy((AvatarEquipmentInfo.PartsInfo x) => DateTime.Parse(x.GetCreateDay())).ToList();
		}
		else
		{
			eyeBrowList = eyeBrowList.OrderBy((AvatarEquipmentInfo.PartsInfo x) => x.GetPartsId()).ToList();
		}
	}

	/// <summary>
	/// Same filtering and ordering as SortEyeBrowList, applied to the eye category.
	/// </summary>
	private void SortEyeList()
	{
		switch (sceneAvatar.sortFilter)
		{
		case SceneAvatar.Filter.Male:
			eyeList = sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.Eye).FindAll((AvatarEquipmentInfo.PartsInfo x) => x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Man);
			break;
		case SceneAvatar.Filter.Female:
			eyeList = sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.Eye).FindAll((AvatarEquipmentInfo.PartsInfo x) => x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Woman);
			break;
		case SceneAvatar.Filter.Collaborate:
			eyeList = sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.Eye).FindAll((AvatarEquipmentInfo.PartsInfo x) => x.IsCollaborate());
			break;
		default:
			eyeList = sceneAvatar.GetPartsInfoList(AvatarEquipmentInfo.Category.Eye);
			break;
		}
		if (sceneAvatar.sortBase == SceneAvatar.Sort.Date)
		{
			eyeList = eyeList.OrderBy((AvatarEquipmentInfo.PartsInfo x) => DateTime.Parse(x.GetCreateDay())).ToList();
		}
		else
		{
			eyeList = eyeList.OrderBy((AvatarEquipmentInfo.PartsInfo x) => x.GetPartsId()).ToList();
		}
	}

	/// <summary>
	/// Rebuilds the list and page for whichever of the two categories sceneAvatar.partsCategory
	/// names, picking up a changed filter or sort; any other category does nothing.
	/// </summary>
	public void UpdateEyeList()
	{
		if (sceneAvatar.partsCategory == AvatarEquipmentInfo.Category.EyeBrow)
		{
			OnCategoryEyebrowButton();
		}
		else if (sceneAvatar.partsCategory == AvatarEquipmentInfo.Category.Eye)
		{
			OnCategoryEyeButton();
		}
	}

	public void OnCategoryEyebrowButton()
	{
		category = EyeCategory.Eyebrow;
		sceneAvatar.partsCategory = AvatarEquipmentInfo.Category.EyeBrow;
		categoryBtns.SetActive(false);
		if (eyeBrowList != null && eyeBrowList.Count > 0)
		{
			eyeBrowList.Clear();
		}
		SortEyeBrowList();
		// maxPage is the last page index. With 6 slots, 12 parts give 12/6 = 2 and then 1 (pages 0
		// and 1), 13 parts give 2 (pages 0 to 2), and 0 parts give -1, which keeps the arrows from
		// being shown.
		maxPage = eyeBrowList.Count / partsSelectFrameList.Count;
		if (eyeBrowList.Count % partsSelectFrameList.Count == 0)
		{
			maxPage--;
		}
		if (colorPalletView.activeSelf)
		{
			SetColorFrameSelect(sceneAvatar.eyeBrowColorNum);
		}
		ShowSelectObject();
	}

	public void OnCategoryEyeButton()
	{
		category = EyeCategory.Eye;
		sceneAvatar.partsCategory = AvatarEquipmentInfo.Category.Eye;
		categoryBtns.SetActive(false);
		if (eyeList != null && eyeList.Count > 0)
		{
			eyeList.Clear();
		}
		SortEyeList();
		// Same page computation as the eyebrow case.
		maxPage = eyeList.Count / partsSelectFrameList.Count;
		if (eyeList.Count % partsSelectFrameList.Count == 0)
		{
			maxPage--;
		}
		if (colorPalletView.activeSelf)
		{
			SetColorFrameSelect(sceneAvatar.eyeColorNum);
		}
		ShowSelectObject();
	}

	public void OnPartsSelectButton(GameObject obj)
	{
		// Taps are ignored while SceneAvatar reports an avatar change still in progress.
		if (!sceneAvatar.AvatarChangeIsDone())
		{
			return;
		}
		if (obj != null && partsSelectFrame != null)
		{
			// The slot number comes from the object name: IconBg3 gives 3 and index 2. int.Parse
			// throws if anything other than digits remains.
			string slotNumberText = obj.name.Replace("IconBg", string.Empty);
			int slotNumber = int.Parse(slotNumberText);
			UITexture thumbnail = partsParentList[slotNumber - 1].GetComponentInChildren<UITexture>();
			// Empty slots have a hidden thumbnail and are ignored.
			if (thumbnail == null || !thumbnail.gameObject.activeSelf)
			{
				return;
			}
			if (!partsSelectFrame.activeSelf)
			{
				partsSelectFrame.SetActive(true);
			}
			Vector3 localPosition = Vector3.zero;
			localPosition.x = partsParentList[slotNumber - 1].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
			localPosition.y = partsParentList[slotNumber - 1].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;
			partsSelectFrame.transform.localPosition = localPosition;
			AvatarEquipmentInfo.PartsInfo partsInfo = pageList[slotNumber - 1];
			// Colour applied with the new part. It starts at 1, and a nonzero current colour then
			// gives one of three results: 11 for a collaboration part, 1 for a normal part when
			// the current colour is 11, or the current colour kept. For example, eyeColorNum 4 on
			// a normal part stays 4, eyeColorNum 11 on a normal part becomes 1, and a current
			// colour of 0 always gives 1.
			int colorNum = 1;
			if (category == EyeCategory.Eyebrow && sceneAvatar.eyeBrowColorNum != 0)
			{
				if (partsInfo.IsCollaborate())
				{
					colorNum = 11;
				}
				else if (sceneAvatar.eyeBrowColorNum != 11)
				{
					colorNum = sceneAvatar.eyeBrowColorNum;
				}
			}
			else if (category == EyeCategory.Eye && sceneAvatar.eyeColorNum != 0)
			{
				if (partsInfo.IsCollaborate())
				{
					colorNum = 11;
				}
				else if (sceneAvatar.eyeColorNum != 11)
				{
					colorNum = sceneAvatar.eyeColorNum;
				}
			}
			if (partsInfo.IsCollaborate())
			{
				originColorGray.SetActive(false);
				colorSelectObjList[colorSelectObjList.Count - 1].SetActive(true);
			}
			else
			{
				originColorGray.SetActive(true);
				colorSelectObjList[colorSelectObjList.Count - 1].SetActive(false);
			}
			sceneAvatar.ChangeAvatarParts(partsInfo, colorNum);
		}
	}

	public void OnColorSelectButton(GameObject obj)
	{
		if (!sceneAvatar.AvatarChangeIsDone())
		{
			return;
		}
		if (obj != null && colorSelectFrame != null)
		{
			Vector3 localPosition = Vector3.zero;
			UISprite selectFrame = colorSelectFrame.gameObject.GetComponent<UISprite>();
			// Names are Color followed by a number or by Original: Color5 applies 5 with the
			// default frame, and ColorOriginal applies 11 with the wide frame.
			string colorName = obj.name.Replace("Color", string.Empty);
			int colorNum = 1;
			if (colorName.Equals("Original"))
			{
				if (selectFrame != null)
				{
					selectFrame.width = (int)SELECT_COLOR_FRAME_WIDTH_ORI;
					sceneAvatar.ChangeAvatarColor(11);
					localPosition.x = obj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR + 1f;
				}
			}
			else if (int.TryParse(colorName, out colorNum))
			{
				if (selectFrame != null)
				{
					selectFrame.width = (int)SELECT_COLOR_FRAME_WIDTH_DEF;
				}
				sceneAvatar.ChangeAvatarColor(colorNum);
				localPosition.x = obj.transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_COLOR;
			}
			localPosition.y = obj.transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_COLOR;
			colorSelectFrame.transform.localPosition = localPosition;
		}
	}

	public void OnRightArrowButton()
	{
		// page stays within 0..maxPage; the right arrow is hidden once the last page is reached.
		if (page < maxPage)
		{
			page++;
			PageRefresh();
			if (page >= maxPage)
			{
				arrowBtnRight.SetActive(false);
			}
			if (page > 0)
			{
				arrowBtnLeft.SetActive(true);
			}
		}
	}

	public void OnLeftArrowButton()
	{
		// Mirror of OnRightArrowButton: the left arrow is hidden again once page 0 is reached.
		if (page > 0)
		{
			page--;
			PageRefresh();
			if (page < maxPage)
			{
				arrowBtnRight.SetActive(true);
			}
			if (page <= 0)
			{
				arrowBtnLeft.SetActive(false);
			}
		}
	}
}
