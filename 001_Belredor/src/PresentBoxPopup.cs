/*
 * Builds the scrolling present-box list, with one PresentBoxItem row per PresentList entry, and
 * shows either the empty notice or an enabled receive-all button. Setting ButtonReceiptAllFlag
 * makes the next Update start a coroutine chain that spans two frame ends: first it refreshes the
 * scroll view, then it decides whether scrolling is needed and tints the button. The history and
 * receive-all buttons close this popup and pass control to PresentBox.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

   public class PresentBoxPopup : MonoBehaviour
	{
		private const int itemCountMax = 100;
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
		private GameObject PresentBoxItem;
		[SerializeField]
		private GameObject PresentBoxPageSpace;
		[SerializeField]
		private GameObject NoPresent;                // プレゼントがない場合表示するオブジェクト
		[SerializeField]
		private UISprite BtnReceiptAllUISprite;      // 全て受け取るボタンスプライト
		[SerializeField]
		private UIButton BtnReceiptAllUIButton;      // 全て受け取るボタンボタン

		private GameObject UpSpace;            // プレゼントのスペース 上
		private GameObject DownSpace;          // プレゼントのスペース 下
		private bool UpDownFlag;
		private List<GameObject> ItemList = new List<GameObject>();        // プレゼントのアイテム情報をスクロールビューにシリアライズする（アイテムリスト）
		private Vector3 ItemStartPosition = new Vector3(0, 0, 0);          // スクロールビューのアイテムリストの初指定座標
		/// <summary>
		/// Rows are stacked downward ItemSpace apart, so row i sits at y = -136 × i; the third row
		/// (i = 2) is at -272.
		/// </summary>
		private float ItemSpace = 136.0f;                                  // アイテムリストのスペース 高さ+8
		private float PageSpace = 40.0f;

        private bool ScrollResetFlag = false;
        private bool ScrollResetForTop = false;

		[HideInInspector]
		public bool ButtonReceiptAllFlag = true;		// 全て受け取るボタン起動フラグ

		public void Init()
		{
			// Removes the rows from an earlier Init so that reopening the box does not stack
			// duplicates on top of them.
			for (int i = 0; i < ItemList.Count; i++)
			{
				Destroy(ItemList[i]);
			}
			ItemList.Clear();


			for (int List = 0; List < PreBox.PresentData.PresentList.Count; List++)
			{
				GameObject ItemPrefab = Instantiate(PresentBoxItem);
				ItemPrefab.SetActive(true);
				ItemPrefab.transform.SetParent(ScrollViewObj.transform, false);
				ItemPrefab.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - (ItemSpace * List), ItemStartPosition.z);
				ItemPrefab.GetComponent<PresentBoxItem>().Init(List);
				// Appends the index so each row's name is distinct in the hierarchy.
				ItemPrefab.name = ItemPrefab.name + List.ToString();
				ItemList.Add(ItemPrefab);
			}
            if (ItemList.Count > 0)
            {
                NoPresent.SetActive(false);
                BtnReceiptAllUIButton.enabled = true;
            }
            else
            {
                NoPresent.SetActive(true);
                BtnReceiptAllUIButton.enabled = false;
            }
			// Re-arms the deferred scroll setup. Scrolling stays disabled until that setup
			// decides, a frame or more later.
			ButtonReceiptAllFlag = true;
			ScrollView.enabled = false;
			ScrollBar.enabled = true;
			ScrollTouch.SetActive(false);
			ScrollBar.gameObject.SetActive(true);
		}

		private void  Update()
		{
			ButtonReceiptAll();
		}

		private void ButtonReceiptAll()
		{
			// Clearing the flag right after starting the coroutine keeps it to one start per Init.
			if (ButtonReceiptAllFlag)
			{
				StartCoroutine(ScrollViewUpdate());
				ButtonReceiptAllFlag = false;
			}
		}

		private IEnumerator ScrollViewUpdate()
		{
			// Waits for the end of the frame so the rows created in Init are in place before the
			// scroll view recomputes its position and scrollbars.
			yield return new WaitForEndOfFrame();
			ScrollView.UpdatePosition();
			ScrollView.UpdateScrollbars();
			StartCoroutine(ScrollViewUpdateLater());
		}

		private IEnumerator ScrollViewUpdateLater()
		{
			yield return new WaitForEndOfFrame();
			// With fewer than four presents, the list fits: the bar is shown full-size and
			// dragging is off. With four or more, scrolling is turned on and the view is reset to
			// its start.
			if (PreBox.PresentData.PresentList.Count < 4)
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
				ScrollTouch.SetActive(true);
				ScrollView.ResetPosition();
			}
			ScrollBar.gameObject.SetActive(true);
			// An empty box greys out the receive-all sprite; Init has already disabled its button
			// component.
			if (PreBox.PresentData.PresentList.Count == 0)
			{
				BtnReceiptAllUISprite.color = new Color(0.5f, 0.5f, 0.5f, 1);
			}
			else
			{
				BtnReceiptAllUISprite.color = new Color(1, 1, 1, 1);
			}


		}

		public void OnBtnReceiptHistory()
		{
			PreBox.ClosePopup(PresentBox.Popup.PRESENT_BOX_POPUP);
			PreBox.AccessPresentHistory();
		}
		public void OnBtnReceiptAll()
		{
			PreBox.ClosePopup(PresentBox.Popup.PRESENT_BOX_POPUP);
			PreBox.AccessPresentReceiveAll();
		}




	}
