/*
 * Shows the result of receive-all: the total item count and one row per granted item, with extra
 * space under every name that wraps to two lines. The last row's Y position decides, after two
 * deferred frames, whether scrolling is needed. OK leads to the stamina-max-up screen if any
 * granted item has type 12, and otherwise back to the present box.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PresentReceiptAllPopup : MonoBehaviour
{
	/// <summary>
	/// Scrolling is turned on only when the last row's Y position falls below -415.
	/// </summary>
	private const int ScrollLine = -415;       // スクロールバー表示させる指標
	private const float GetItemSpace = 42.0f;  // 付与アイテム情報リスト　間隔　高さ+9(二行は12.0f)
	private const float TwoLineSpace = 12.0f;  // 付与アイテム情報リスト　二行時の間隔追加
	private const int TYPE_MAX_STAMINA = 12;   // スタミナ数の最大値

	[SerializeField]
	private PresentBox PreBox;
	[SerializeField]
	private PresentStaminaUpPopup StaminaUpPopup;    // スタミナ最大値UP画面

	[SerializeField]
	private GameObject ItemNumberObj;      // 受け取るアイテムの個数の表示オブジェクト
	[SerializeField]
	private UILabel ItemNumber;            // 受け取るアイテムの個数の表示ラベル
	[SerializeField]
	private GameObject ScrollViewObj;
	[SerializeField]
	private UIScrollView ScrollView;
	[SerializeField]
	private UIScrollBar ScrollBar;
	[SerializeField]
	private GameObject ScrollTouch;
	[SerializeField]
	private GameObject GetItem;                      // 付与アイテムのプレハブ
	private bool ScrollViewUpadteFlag = true;
	private int ItemLastPositionY;
	private List<GameObject> ItemList = new List<GameObject>();        // 付与アイテム情報リスト　アイテムリスト
	private Vector3 ItemNumberStartPosition = new Vector3(-183, -35, 0);     // 受け取るアイテムの個数の初期起動座標
	private Vector3 GetItemStartPosition = new Vector3(47, -196, 0);            // 付与アイテム情報リスト　初期起動座標
	/// <summary>
	/// Running total of extra gaps, added to every row from the first wrapped one onward.
	/// </summary>
	private float addTwoLineSpace = 0;						//プラスする2行用のスペース

	//=============================================
	//============ ポップアップ画面起動時の動作 ============
	//=============================================
	public void Init()
	{
		ItemNumber.text = "全" + PreBox.PreReceive.ItemList.Count.ToString() + "アイテム";
		ItemNumberObj.transform.localPosition = ItemNumberStartPosition;
		// Clears the rows and scroll state of an earlier result before the new rows are built.
		for (int i = 0; i < ItemList.Count; i++)
		{
			Destroy(ItemList[i]);
		}
		ItemList.Clear();
		ScrollBar.value = 0;
		ItemLastPositionY = 0;
		addTwoLineSpace = 0;
		for (int List = 0; List < PreBox.PreReceive.ItemList.Count; List++)
		{
			GameObject ItemPrefab = Instantiate(GetItem);
			ItemPrefab.SetActive(true);
			ItemPrefab.transform.SetParent(ScrollViewObj.transform, false);
			ItemList.Add(ItemPrefab);
			ItemPrefab.GetComponent<PresentReceiptAllPopupGetItem>().Init(
				PreBox.PreReceive.ItemList[List].itemType,
				PreBox.PreReceive.ItemList[List].itemID,
				PreBox.PreReceive.ItemList[List].itemCnt);

			// A name label taller than its font size is treated as wrapped. For example, if row 1
			// wraps, the rows sit at -196, -250 (that is, -196 - 42 - 12) and -292.
			if ((List != 0) &&(ItemPrefab.GetComponent<PresentReceiptAllPopupGetItem>().GetItemName.height > ItemPrefab.GetComponent<PresentReceiptAllPopupGetItem>().GetItemName.fontSize))
			{
				addTwoLineSpace += TwoLineSpace;
			}

			ItemPrefab.transform.localPosition = new Vector3(GetItemStartPosition.x, GetItemStartPosition.y - GetItemSpace * List - addTwoLineSpace, GetItemStartPosition.z);
			// Only the last row's position matters here, truncated to int for the comparison with
			// ScrollLine.
			ItemLastPositionY = (int)ItemPrefab.transform.localPosition.y;
		}
		// The next Update starts the scroll refresh after the new rows exist.
		ScrollViewUpadteFlag = true;

	}

	private void Update()
	{
		if (ScrollViewUpadteFlag)
		{
			StartCoroutine(ScrollViewUpdate());
			ScrollViewUpadteFlag = false;
		}
	}

	private IEnumerator ScrollViewUpdate()
	{
		// Waits one frame (null) so the freshly placed rows are in the layout before the scroll
		// view updates.
		yield return null;
		ScrollView.UpdatePosition();
		ScrollView.UpdateScrollbars();
		StartCoroutine(ScrollViewUpdateLater());
	}

	private IEnumerator ScrollViewUpdateLater()
	{
		yield return null;
		// With no wrapping, six items end at -406 and do not scroll, while seven end at -448 and
		// do. An empty list leaves the value at 0, so it does not scroll either.
		if (ItemLastPositionY >= ScrollLine)
		{
			ScrollBar.barSize = 1f;
			ScrollView.enabled = false;
			ScrollBar.enabled = false;
			ScrollTouch.SetActive(false);
		}
		else
		{
			ScrollView.enabled = true;
			ScrollBar.enabled = true;
			ScrollView.ResetPosition();
			ScrollTouch.SetActive(true);
		}
		ScrollBar.gameObject.SetActive(true);



	}

	public void OnBtnOK()
	{
        if (PreBox != null)
        {
            PreBox.NoticeAPI.AccessLobbyNotice();
        }
		bool StaminaUpFlag = false;
		// One item of type 12 is enough to take the stamina-max-up route.
		for (int i = 0; i < PreBox.PreReceive.ItemList.Count; i++)
		{
			if (PreBox.PreReceive.ItemList[i].itemType == TYPE_MAX_STAMINA)
			{
				StaminaUpFlag = true;
				break;
			}
		}
		
		if (!StaminaUpFlag)
		{
			PreBox.ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_ALL_POPUP);
			PreBox.AccessPresentBox();
		}
		else
		{
			// The stamina screen is filled before it is opened, and stamina recovery data goes to
			// the header only when PresentBox holds some.
			StaminaUpPopup.Init();
			PreBox.ClosePopup(PresentBox.Popup.PRESENT_RECEIPT_ALL_POPUP);
			PreBox.OpenPopup(PresentBox.Popup.PRESENT_RECEIPT_STAMINA_UP_POPUP);
            if (PreBox.StaminaRecovery.Count > 0)
            {
                Header.GetInstance().StaminaRecoverySet(PreBox.StaminaRecovery);
            }
		}
	}
}
