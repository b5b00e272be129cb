/*
 * Shows the player's equipment for one category as a grid of rows, filtered by attribute and
 * sorted, and turns taps on those rows into confirmation popups. Boot stores the scene, the slot
 * type, the currently equipped item and the category, reads the player's sex, then calls
 * CreateEquipList. CreateEquipList rebuilds the rows from GetViewList and wires each row to the
 * selection and long-tap handlers. A tap goes through CheckOpenGenderPopup, an optional gender
 * popup, SelectedEquipment and PopupMainChangeEquipment, ending in DecideChangeEquipment. The sort
 * popup changes sort, sortType and filtering through SetSortCondition, which rebuilds the list.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Belredor.Data;

public class EquipWeaponEquipmentList : MonoBehaviour
{
	/***** Property *****/
	public enum EquipmentType
	{
		None,
		Main,
		Sub,
		Appearance,
	}

	/// <summary>
	/// Chooses the primary key in GetViewList; each key has its own fixed tie-breakers.
	/// </summary>
	public enum EquipSort
	{
		Equipped,
		Number,
		Level,
		Day,
		Rarity
	}

	/// <summary>
	/// Sets the direction of the primary key only; the secondary keys keep fixed directions.
	/// </summary>
	public enum EquipSortType
	{
		Ascending,
		Decending
	}

	/// <summary>
	/// {0} receives the "count/max" text, and the result is used only when the bag is full.
	/// </summary>
	const string FORMAT_MAX_SELECT = "[F9E900]{0}[-]";
	/// <summary>
	/// Height per row of four items, so nine items need three rows and 540 units.
	/// </summary>
	const int WIDGET_HEIGHT_BASE = 180;

	SceneEquipment sceneEquipment;
	List<EquipmentDetail> equipmentList = new List<EquipmentDetail>();
	[SerializeField] GameObject listPrefab;
	[SerializeField] UITable table;
	[SerializeField] UILabel selectableCountLabel;
	/// <summary>
	/// Both sprite lists are indexed 0 to 3 by category, so each needs at least four entries.
	/// </summary>
	[SerializeField] List<UISprite> CategoryObject;
	[SerializeField] List<UISprite> selectedCategoryObject;
	/// <summary>
	/// Holds the instantiated row objects, which CreateEquipList destroys and rebuilds.
	/// </summary>
	List<GameObject> itemList = new List<GameObject>();
	[SerializeField] UIScrollView scrollView;

	[SerializeField] GameObject popupObjectEquip;
	[SerializeField] PopupMainChangeEquipment popupChangeEquip;
	[SerializeField] GameObject popupGenderDesign;

	[SerializeField] GameObject popupObjectSort;
	[SerializeField] GameObject popupSort;
	[SerializeField] GameObject popupNoneItem;
	/// <summary>
	/// Starts as Decending, and ResetSortCondition restores it to Decending.
	/// </summary>
	EquipSortType sortType = EquipSortType.Decending;
	/// <summary>
	/// Attribute filter values: an item matches value v when its attribute equals v + 1. While this
	/// list is empty, GetViewList returns an empty list.
	/// </summary>
	List<int> filtering = new List<int>();

	[SerializeField] GameObject genderViewer_man;
	[SerializeField] GameObject genderViewer_woman;
	/// <summary>
	/// Selects which gender's design the rows show; Boot seeds it from the player's sex and
	/// OnGenderButton toggles it.
	/// </summary>
	bool genderIsMan = true;

	[SerializeField]
	UIWidget widget;

	// externalize
	[HideInInspector] public System.Action<EquipmentDetail, EquipmentDetail> callbackDecideEquip;
	/***** Property *****/

	/***** Private method. *****/

	// Equip Category
	EquipmentType type;
	/// <summary>
	/// SelectedEquipment compares this by reference to decide whether the tapped item is already
	/// equipped.
	/// </summary>
	EquipmentDetail equipped;	// equipping item
	PlayerEquipmentInfo.EquipmentCategory equCategory;

	// Sort condition
	EquipSort sort = EquipSort.Equipped;

	// selecting item at bag
	EquipmentDetail changeEquip; // equipping selected item

	/***** boot *****/
	public void Boot(SceneEquipment _scene, EquipmentType _type, EquipmentDetail _equiped, PlayerEquipmentInfo.EquipmentCategory _equCategory)
	{
		sceneEquipment = _scene;
		type = _type;
		equipped = _equiped;
		equCategory = _equCategory;

		// get gender 
		PlayerData data = OmGlobalValues.GetInstance().GetMyselfPlayerData();
		// Any sex other than Man, including None, starts the rows on the woman design.
		this.genderIsMan = (data.Sex == Belredor.Data.PlayerData.PlayerSex.Man);

		// create list
		CreateEquipList();
	}

	private void CreateEquipList()
	{
		// Rebuilds the whole list: it clears the old rows, highlights the category tab, creates
		// the rows in GetViewList order, updates the possession count and sizes the widget.
		scrollView.ResetPosition();

		if (itemList != null && itemList.Count > 0)
		{
			foreach (GameObject obj in itemList)
			{
				// Destroy only takes effect at the end of the frame, so each row is detached first
				// to keep table.Reposition from laying out rows that are about to go.
				obj.transform.parent = null;
				Destroy(obj);
			}
			itemList.Clear();
		}
		table.Reposition();

		if (equipmentList.Count > 0)
		{
			equipmentList.Clear();
		}

		// The tab whose index equals the category shows its selected sprite, and every other tab
		// is greyed out.
		for (int ix = 0; ix < 4; ix++)
		{
			if ((int)equCategory == ix)
			{
				CategoryObject[ix].gameObject.SetActive(false);
				selectedCategoryObject[ix].gameObject.SetActive(true);
			}
			else
			{
				selectedCategoryObject[ix].gameObject.SetActive(false);
				CategoryObject[ix].gameObject.SetActive(true);
				CategoryObject[ix].color = Color.gray; // not selected object set gray color
			}
		}

		// get list
		equipmentList = GetViewList();

		// create item
		foreach (EquipmentDetail data in equipmentList)
		{
			GameObject child = Instantiate(listPrefab) as GameObject;
			child.transform.parent = table.transform;
			child.transform.localScale = Vector3.one;

			EquipListItem listItem = child.GetComponent<EquipListItem>();
			if (listItem != null)
			{
				bool isReinforceShow = false;
				// The reinforce marker appears only in the Sub slot when nothing is equipped
				// there, and only on an item whose equippedType is 2.
				if (type == EquipmentType.Sub && this.equipped == null && data.equippedType == 2)
				{
					isReinforceShow = true;
				}

				listItem.Boot(sceneEquipment, data, EquipListItem.ListMode.Equipment, false, isReinforceShow);
				listItem.ChangeGenderDesign(this.genderIsMan);
				listItem.callbackSelectEquipment = Co_SelecterEquipment;
				listItem.callbackLongTap = Co_LongTap;
			}

			itemList.Add(child);
		}

		// select max show
		string cnt = sceneEquipment.equipmentList.Count + "/" + sceneEquipment.possessionMaxCnt;
		if (sceneEquipment.equipmentList.Count >= sceneEquipment.possessionMaxCnt)
		{
			cnt = string.Format(FORMAT_MAX_SELECT, cnt);
		}
		selectableCountLabel.text = cnt;

		table.Reposition();
		scrollView.ResetPosition();
		if (widget != null)
		{
			// Ceiling division by four: ten items give 2 rows plus a remainder, so 3 rows.
			int row = equipmentList.Count / 4;
			if (equipmentList.Count % 4 > 0)
			{
				row++;
			}
			widget.height = WIDGET_HEIGHT_BASE * row;
		}

		// The man viewer is hidden and the woman viewer shown while the design is man, which
		// matches OnGenderButton.
		if (genderIsMan)
		{
			genderViewer_man.SetActive(false);
			genderViewer_woman.SetActive(true);
		}
		else
		{
			genderViewer_man.SetActive(true);
			genderViewer_woman.SetActive(false);
		}
	}

	/// <summary>
	/// Collects the bag items of the current category whose attribute matches any filter value,
	/// then orders them by the current sort and direction.
	/// </summary>
	private List<EquipmentDetail> GetViewList()
	{
		List<EquipmentDetail> viewList = new List<EquipmentDetail>();
		// filter item of category
		List<EquipmentDetail> filterList = new List<EquipmentDetail>();
		List<EquipmentDetail> existList = new List<EquipmentDetail>();
		// The result is a union over the filter values, so a value that appears twice adds its
		// items twice.
		foreach (int filterType in filtering)
		{
			int fil = filterType;
			// A category's index plus one equals the equipmentType stored on its items.
			filterList = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == (int)equCategory + 1	// 武器防具スタンプ切り替えのボタン
				&& x.attribute == (fil + 1));
			if (filterList != null && filterList.Count > 0) 
			{
				foreach (EquipmentDetail data in filterList)
				{
					existList.Add(data);
				}
			}
			filterList.Clear();
		}
		if (existList != null && existList.Count > 0) 
		{
			// sort item
			switch (sort)
			{
				// Equipped order puts the first item with equippedType 2 first, then the items
				// with equippedType 3 by id, then the rest by rarity in the chosen direction, with
				// level descending and id ascending.
				case EquipSort.Equipped:	// typeで装備しているものを上に持ってくる
					// no3r)武器一覧では強化ベースを選択させないので不要、型指定で先に拾う
					EquipmentDetail mainData = existList.Find(x => x.equippedType == 2);
					if (mainData != null)
					{
						viewList.Add(mainData);
						existList.Remove(mainData);
					}

					List<EquipmentDetail> equippedList = existList.FindAll(x => x.equippedType == 3);
					equippedList = equippedList.OrderBy(x => x.equipmentId).ToList();
					if (equippedList != null && equippedList.Count > 0)
					{
						foreach (EquipmentDetail data in equippedList)
						{
							viewList.Add(data);
							existList.Remove(data);
						}
					}

					if (sortType == EquipSortType.Ascending)
					{
						existList = existList
							.OrderBy(x => x.rarity)
							.ThenByDescending(x => x.level)
							.ThenBy(x => x.equipmentId).ToList();
					}
					else if (sortType == EquipSortType.Decending)
					{
						existList = existList
							.OrderByDescending(x => x.rarity)
							.ThenByDescending(x => x.level)
							.ThenBy(x => x.equipmentId).ToList();
					}

					foreach (EquipmentDetail data in existList)
					{
						viewList.Add(data);
					}
					break;
				case EquipSort.Number:
					if (sortType == EquipSortType.Ascending)
					{
						viewList = existList.OrderBy(x => x.equipmentId)
							.ThenByDescending(x => x.level).ToList();
					}
					else if (sortType == EquipSortType.Decending)
					{
						viewList = existList.OrderByDescending(x => x.equipmentId)
							.ThenByDescending(x => x.level).ToList();
					}
					break;
				case EquipSort.Level:
					if (sortType == EquipSortType.Ascending)
					{
						viewList = existList.OrderBy(x => x.level)
							.ThenByDescending(x => x.rarity)
							.ThenBy(x => x.equipmentId).ToList();
					}
					else if (sortType == EquipSortType.Decending)
					{
						viewList = existList.OrderByDescending(x => x.level)
							.ThenByDescending(x => x.rarity)
							.ThenBy(x => x.equipmentId).ToList();
					}
					break;
				case EquipSort.Day:	// 入手日
					if (sortType == EquipSortType.Ascending)
					{
						// DateTime.Parse throws FormatException when createdAt cannot be parsed.
						viewList = existList.OrderBy(x => DateTime.Parse(x.createdAt))
							.ThenByDescending(x => x.rarity)
							.ThenByDescending(x => x.level)
							.ThenBy(x => x.equipmentId).ToList();
					}
					else if (sortType == EquipSortType.Decending)
					{
						viewList = existList.OrderByDescending(x => DateTime.Parse(x.createdAt))
							.ThenByDescending(x => x.rarity)
							.ThenByDescending(x => x.level)
							.ThenBy(x => x.equipmentId).ToList();
					}
					break;
				case EquipSort.Rarity:
					if (sortType == EquipSortType.Ascending)
					{
						viewList = existList.OrderBy(x => x.rarity)
							.ThenByDescending(x => x.level)
							.ThenBy(x => x.equipmentId).ToList();

					}
					else if (sortType == EquipSortType.Decending)
					{
						viewList = existList.OrderByDescending(x => x.rarity)
							.ThenByDescending(x => x.level)
							.ThenBy(x => x.equipmentId).ToList();
					}
					break;
			}
		}
		return viewList;
	}
	/***** boot *****/

	/*** longtap ***/
	private void Co_LongTap(EquipmentDetail _detail) 
	{
		// A long tap skips the popups and opens the scene's detail view for the item.
		sceneEquipment.ShowEquipmentDetail(_detail);
	}
	/*** longtap ***/

	private void ClosePopupEquip()
	{
		popupObjectEquip.SetActive(false);
		popupChangeEquip.gameObject.SetActive(false);
		popupGenderDesign.SetActive(false);
		popupObjectSort.SetActive(false);
	}

	/*** touch select ***/
	public void Co_SelecterEquipment(EquipmentDetail _detail)
	{
		PlayerData playerData = OmGlobalValues.GetInstance().GetMyselfPlayerData();

		// The gender popup sits in front of the equip flow; confirming it closes the popups and
		// continues to SelectedEquipment with the same item.
		if (CheckOpenGenderPopup(_detail))
		{
			popupObjectEquip.SetActive(true);
			popupGenderDesign.gameObject.SetActive(true);

			EquipListPopupGenderDesign gender = popupGenderDesign.GetComponent<EquipListPopupGenderDesign>();
			if (gender != null)
			{
				gender.Boot(_detail, delegate ()
				{
					ClosePopupEquip();
					SelectedEquipment(_detail);
				});
			}
		}
		else
		{
			SelectedEquipment(_detail);
		}
	}
	/// <summary>
	/// Returns true when the displayed design gender differs from the player's sex. It also returns
	/// true when there is no player data, and false for sex None or a common design.
	/// </summary>
	private bool CheckOpenGenderPopup(EquipmentDetail _detail)
	{
		PlayerData playerData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
		if (playerData == null) 
		{
			return true;
		}

		if (playerData.Sex == PlayerData.PlayerSex.None)
		{
			return false;
		}

		if (_detail.isCommonDesign) {
			return false;
		}

		if (playerData.Sex == PlayerData.PlayerSex.Man && genderIsMan == false)
		{
			return true;
		}
		else if (playerData.Sex == PlayerData.PlayerSex.Woman && genderIsMan == true)
		{
			return true;
		}

		return false;
	}

	public void SelectedEquipment(EquipmentDetail _detail)
	{
		this.changeEquip = _detail;

		popupObjectEquip.SetActive(true);
		popupChangeEquip.gameObject.SetActive(true);

		// 装備中か判断
		bool isEquip = false;
		if (this.equipped != null)
		{
			// Reference equality, so the item counts as equipped only if it is the same object
			// passed to Boot.
			isEquip = this.changeEquip == this.equipped;
		}
		// ChangeConfirm remains only when type is None, because every other type overwrites it.
		PopupMainChangeEquipment.ShowType showType = PopupMainChangeEquipment.ShowType.ChangeConfirm;
		switch (type)
		{
			case EquipmentType.Main:
			case EquipmentType.Appearance:
				if (isEquip)
				{
					showType = PopupMainChangeEquipment.ShowType.EquippedMain;
				} 
				else
				{
					showType = PopupMainChangeEquipment.ShowType.DecideConfirm;
				}
				break;
			case EquipmentType.Sub:
				if (isEquip)
				{
					showType = PopupMainChangeEquipment.ShowType.EquippedSub;
				}
				else
				{
					showType = PopupMainChangeEquipment.ShowType.DecideConfirm;
				}
				break;
		}
		// The three callbacks are confirm (decide), close, and open the item detail.
		popupChangeEquip.Boot(sceneEquipment, _detail, showType, DecideChangeEquipment, ClosePopupEquip, delegate()
		{
			sceneEquipment.ShowEquipmentDetail(_detail);
		});
	}

	// equip decide
	public void DecideChangeEquipment()
	{
		// The popups close first; the callback then receives the old item, which may be null, and
		// the chosen item.
		ClosePopupEquip();

		if (callbackDecideEquip != null)
		{
			callbackDecideEquip(this.equipped, this.changeEquip);
		}
	}
	/*** touch select ***/

	/*** sort popup ***/
	private void OpenPopupSort(bool isNoneItem)
	{
		// sortはOpenと一緒に初期化される
		popupObjectSort.SetActive(true);
		// isNoneItem shows the notice that no items match in place of the sort settings; closing
		// that notice closes the sort overlay.
		if (isNoneItem)
		{
			popupNoneItem.SetActive(true);
			EquipListNoneEquipPopup none = popupNoneItem.GetComponent<EquipListNoneEquipPopup>();
			if (none != null)
			{
				none.callback = ClosePopupSort;
			}
		}
		else
		{
			popupSort.SetActive(true);
			EquipWeaponSortPopup sort = popupSort.GetComponent<EquipWeaponSortPopup>();
			if (sort != null)
			{
				// The popup is seeded with the current conditions and reports its choice back
				// through SetSortCondition.
				sort.Boot(this.sort, this.sortType, this.filtering);
				sort.callbackDecide = SetSortCondition;
				sort.callbackClose = ClosePopupSort;
			}
		}
	}
	private void ClosePopupSort()
	{
		popupObjectSort.SetActive(false);
		popupSort.SetActive(false);
		popupNoneItem.SetActive(false);
	}

	/// <summary>
	/// Checks the proposed filter with the same category and attribute match as GetViewList before
	/// committing anything. If nothing matches, the old conditions stay in place and the no-item
	/// notice opens.
	/// </summary>
	private void SetSortCondition(EquipSort _sort, EquipSortType _type, List<int> _filter)
	{
		List<EquipmentDetail> filterList = new List<EquipmentDetail>();
		List<EquipmentDetail> existList = new List<EquipmentDetail>();
		foreach (int filterType in _filter)
		{
			int fil = filterType;
			filterList = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == (int)equCategory + 1	// 武器防具スタンプ切り替えのボタン
				&& x.attribute == (fil + 1));
			if (filterList != null && filterList.Count > 0) 
			{
				foreach (EquipmentDetail data in filterList)
				{
					existList.Add(data);
				}
			}
			filterList.Clear();
		}
		if (existList != null && existList.Count > 0) 
		{
			this.sort = _sort;
			this.sortType = _type;
			// The stored filter is replaced only when it already holds values; otherwise the list
			// rebuilds with the new sort but the old, empty filter.
			if (filtering != null && filtering.Count > 0)
			{
				filtering.Clear();
				foreach(int filType in _filter)
				{
					filtering.Add(filType);
				}
			}
			ClosePopupSort();
			CreateEquipList();
		}
		else
		{
			ClosePopupSort();
			OpenPopupSort(true);
		}
	}
	// Sort ボタンの整備
	public void ResetSortCondition() 
	{
		this.sort = EquipSort.Equipped;
		this.sortType = EquipSortType.Decending;
		filtering.Clear();
		// Fills the filter with the values 1 through 5, which match items with attributes 2
		// through 6.
		for (int ix = 1; ix <= 5; ix ++)
		{
			filtering.Add(ix);
		}
	}
	/*** sort popup ***/

	/*** gender button ***/
	public void OnSortButton()
	{
		OpenPopupSort(false);
	}
	public void OnGenderButton(GameObject obj)
	{
		// The button is identified by its GameObject name, so the names "Man" and "Woman" must
		// match exactly.
		if (obj.name.Equals("Man")) //  武器リストの性別ボタン
		{
			genderViewer_man.SetActive(false);
			genderViewer_woman.SetActive(true);
			genderIsMan = true;
		}
		else if (obj.name.Equals("Woman"))
		{
			genderViewer_man.SetActive(true);
			genderViewer_woman.SetActive(false);
			genderIsMan = false;
		}

		// The existing rows switch their design in place without being rebuilt or re-sorted.
		foreach (GameObject item in itemList)
		{
			EquipListItem equipitem = item.GetComponent<EquipListItem>();
			if (equipitem != null)
			{
				equipitem.ChangeGenderDesign(genderIsMan);
			}
		}
	}
	/*** gender button ***/
	/***** Private method. *****/
}
