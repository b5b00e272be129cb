/*
 * Holds a sort key, a sort direction and a set of element filters while the player edits them,
 * showing each choice on icon lists indexed by enum or element value. Boot loads the current
 * settings, the button handlers change them by the tapped object's name, and OnDecideButton hands
 * all three to callbackDecide.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class EquipListSortPopup : MonoBehaviour
{
	[SerializeField]
	private List<GameObject> sortIcon;
	[SerializeField]
	private List<GameObject> sortTypeIcon;
	[SerializeField]
	List<GameObject> filterIcon;
	[SerializeField]
	private UIButton decideButton;

	private EquipPartsListView.EquipSort sort;
	private EquipPartsListView.EquipSortType sortType;
	/// <summary>
	/// A private list that Boot fills from the caller's values, so toggles here leave the caller's
	/// list unchanged.
	/// </summary>
	private List<int> filter = new List<int>();

	[HideInInspector]
	public Action<EquipPartsListView.EquipSort, EquipPartsListView.EquipSortType, List<int>> callbackDecide;
	[HideInInspector]
	public Action callbackClose;

	public void Boot(EquipPartsListView.EquipSort _sort, EquipPartsListView.EquipSortType _sortType, List<int> _filter )
	{
		sort = _sort;
		sortType = _sortType;
		if ( filter.Count > 0 ) {
			filter.Clear();
		}
		foreach ( int type in _filter ) {
			filter.Add(type);
		}

		UpdateSortIcon();
		UpdateSortTypeIcon();
		UpdateFilterIcon();
	}

	private void UpdateSortIcon()
	{
		foreach (GameObject icon in sortIcon) {
			icon.SetActive(false);
		}

		// The icon list order must match EquipSort, since the enum value is the index.
		sortIcon[(int)sort].SetActive(true);
	}

	private void UpdateSortTypeIcon()
	{
		foreach (GameObject icon in sortTypeIcon) {
			icon.SetActive(false);
		}

		sortTypeIcon[(int)sortType].SetActive(true);
	}

	private void UpdateFilterIcon()
	{
		foreach(GameObject icon in filterIcon ) {
			icon.SetActive(false);
		}

		foreach ( int type in filter ) {
			// Filter value n lights filterIcon[n - 1], so value 1 uses the first icon.
			filterIcon[type - 1].SetActive(true);
		}
	}

	public void OnDecideButton()
	{
		if ( callbackDecide != null ) {
			callbackDecide (sort, sortType, filter);
		}
	}

	public void OnCloseButton()
	{
		if ( callbackClose != null ) {
			callbackClose();
		}
	}

	public void OnSortButton( GameObject obj )
	{
		// The name minus "Radio" picks the key, so "LevelRadio" gives Level; an unknown name keeps
		// the current key but still refreshes the icons.
		switch ( obj.name.Replace( "Radio", string.Empty ) ) {
		case "Equipped":
			sort	= EquipPartsListView.EquipSort.Equipped;
			break;
		case "Number":
			sort	= EquipPartsListView.EquipSort.Number;
			break;
		case "Level":
			sort	= EquipPartsListView.EquipSort.Level;
			break;
		case "Day":
			sort	= EquipPartsListView.EquipSort.Day;
			break;
		case "Rarity":
			sort	= EquipPartsListView.EquipSort.Rarity;
			break;
		default:
			break;
		}
		UpdateSortIcon();
	}

	public void OnSortTypeButton( GameObject obj )
	{
		switch ( obj.name.Replace( "Radio", string.Empty ) ) {
		case "Ascending":
			sortType	= EquipPartsListView.EquipSortType.Ascending;
			break;
		case "Decending":
			sortType	= EquipPartsListView.EquipSortType.Decending;
			break;
		default:
			break;
		}
		UpdateSortTypeIcon();
	}

	public void OnFilterButton( GameObject obj )
	{
		int filterType = 0;

		// filterType stays 0 when no element matches the name minus "CheckBox", and then the
		// toggle is skipped.
		switch ( obj.name.Replace( "CheckBox", string.Empty ) ) {
		case "Fire":		filterType = (int)CommonElements.Type.Fire;		break;
		case "Water":		filterType = (int)CommonElements.Type.Water;	break;
		case "Wood":		filterType = (int)CommonElements.Type.Wood;		break;
		case "Metal":		filterType = (int)CommonElements.Type.Metal;	break;
		case "Earth":		filterType = (int)CommonElements.Type.Earth;	break;
		default:
			break;
		}

		if (filterType != 0) {
			if (filter.Contains (filterType)) {
				filter.Remove (filterType);
			}
			else {
				filter.Add (filterType);
			}
		}

		// Decide is disabled while no element is chosen; otherwise the list is kept ascending, so
		// adding 2 to [1, 3] gives [1, 2, 3] rather than [1, 3, 2].
		if (filter.Count <= 0) {
			decideButton.isEnabled = false;
		}
		else {
			decideButton.isEnabled = true;
			filter = filter.OrderBy (x => x).ToList ();
		}

		UpdateFilterIcon();
	}
}
