using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 文字列リストから1つを選ぶプルダウン (選択中の文字列をラベルに表示).
/// </summary>
public class OmNguiLabelPulldown : MonoBehaviour
{
	[SerializeField]
	private UILabel label;

	private List<string> itemList = new List<string>();
	private Action<int> callbackSelected;
	private int selectedIndex = -1;

	/// <summary>
	/// Appends the strings and sets the callback that gets the chosen index; the first item added
	/// to an empty list is shown without calling it.
	/// </summary>
	public void AddListString(List<string> list, Action<int> _callbackSelected)
	{
		itemList.AddRange(list);
		callbackSelected = _callbackSelected;

		if (selectedIndex < 0 && itemList.Count > 0) {
			selectedIndex = 0;
			UpdateLabel();
		}
	}

	/// <summary>
	/// リストの項目を選んだ時 (項目のボタンから呼ぶ).
	/// </summary>
	public void Select(int index)
	{
		if (index < 0 || index >= itemList.Count) {
			return;
		}
		selectedIndex = index;
		UpdateLabel();

		if (callbackSelected != null) {
			callbackSelected(index);
		}
	}

	private void UpdateLabel()
	{
		if (label != null) {
			label.text = itemList[selectedIndex];
		}
	}
}
