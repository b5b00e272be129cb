/*
 * Shows the received-present history: Init creates one row per ReceivedList entry, stacked 136
 * units apart, turns scrolling on from four rows up and shows the empty notice when there are
 * none. The back button refreshes the lobby notice, destroys the rows, closes this popup and
 * reopens the present box.
 */
using UnityEngine;
using System.Collections.Generic;

public class PresentHistoryPopup : MonoBehaviour
{

	[SerializeField]
	private PresentBox PreBox;

	[SerializeField]
	private GameObject ScrollViewObj;
	[SerializeField]
	private UIScrollView ScrollView;
	[SerializeField]
	private UIScrollBar ScrollBar;
	[SerializeField]
	private GameObject ScrollTouch;
	[SerializeField]
	private GameObject PresentHistoryItem;
	[SerializeField]
	private GameObject NoPresent;

	private List<GameObject> ItemList = new List<GameObject>();
	private Vector3 ItemStartPositon = new Vector3(0, 0, 0);
	private float ItemSpace = 136;

	//=============================================
	//============ ポップアップ画面起動時の動作 ============
	//=============================================
	public void Init()
	{

		// Rows from an earlier opening are not removed here; OnBtnBack destroys them when the user
		// leaves.
		for (int List = 0; List < PreBox.PresentData.ReceivedList.Count; List++)
		{
			GameObject ItemPrefab = Instantiate(PresentHistoryItem);
			ItemPrefab.SetActive(true);
			ItemPrefab.transform.SetParent(ScrollViewObj.transform, false);
			ItemPrefab.transform.localPosition = new Vector3(ItemStartPositon.x, ItemStartPositon.y - (ItemSpace*List), ItemStartPositon.z);
			ItemPrefab.GetComponent<PresentHistoryItem>().Init(List);
			ItemList.Add(ItemPrefab);
		}
		// Up to three rows fit without scrolling, so the scroll view, bar and touch area are
		// disabled below four entries.
		if (PreBox.PresentData.ReceivedList.Count < 4)
		{
			ScrollView.enabled = false;
			ScrollBar.enabled = false;
			ScrollTouch.SetActive(false);
		}
		else
		{
			ScrollView.enabled = true;
			ScrollBar.enabled = true;
			ScrollTouch.SetActive(true);
		}
		ScrollBar.gameObject.SetActive(true);
		if (ItemList.Count > 0)
		{
			NoPresent.SetActive(false);
		}
		else
		{
			NoPresent.SetActive(true);
		}
	}

	public void OnBtnBack()
	{
        if (PreBox != null)
        {
            PreBox.NoticeAPI.AccessLobbyNotice();
        }
		// Rows are destroyed before the popup closes and the present box is requested again.
		for (int i = 0; i < ItemList.Count; i++)
		{
			Destroy(ItemList[i]);
		}

		PreBox.ClosePopup(PresentBox.Popup.PRESENT_HISTORY_POPUP);
		PreBox.AccessPresentBox();
	}
}
