/*
 * Item list scene. Start attaches the header and footer, picks the music and starts CreateScene,
 * which waits for other connections, fetches the items from the server, sorts them and builds the
 * grid. The items are kept in two lists, one per tab. The tab buttons switch showCategory and
 * rebuild the grid from the matching list. Every grid cell opens the shared detail popup through
 * OpenItemDerail, and the back key closes that popup before it leaves the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Torteza;
using Web;
using Torteza.Net;

public class SceneItemList : NativeBaseScene {

	#region inspector
	[SerializeField]
	private GameObject parentCamera;
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UITable table;
	[SerializeField]
	private GameObject listItemObject;
	[SerializeField]
	private GameObject itemDetailPopup;
	[SerializeField]
	private GameObject equipItemTabOff;
	[SerializeField]
	private GameObject equipItemTabOn;
	[SerializeField]
	private GameObject otherItemTabOff;
	[SerializeField]
	private GameObject otherItemTabOn;
	[SerializeField]
	private UIWidget widget;
	#endregion

	/// <summary>
	/// Selects which list the grid shows; EquipItems is the field's default, so it is the tab shown
	/// first.
	/// </summary>
	private enum ShowCategory{
		EquipItems = 0,
		Others = 1,
	}
	private const int WIDGET_HEIGHT_BASE = 180;

	/// <summary>カテゴリ表示</summary>
	private ShowCategory showCategory;
	/// <summary>テーブルに表示するアイテムリスト</summary>
	private List<GameObject> itemListItemList;
	/// <summary>API通信</summary>
	private ApiConnect connect;
	/// <summary>通信中フラグ</summary>
	private bool isConnecting;
	/// <summary>装備アイテムリスト</summary>
	private List<ItemListDetail> equipItemList;
	/// <summary>その他アイテムリスト</summary>
	private List<ItemListDetail> otherItemList;

	public SceneItemList(){
		equipItemList = new List<ItemListDetail>();
		otherItemList = new List<ItemListDetail>();
		itemListItemList = new List<GameObject>();
	}

	private void Start(){
		AttachHeaderObject(parentCamera.transform);
		AttachFooterObject(parentCamera.transform);

		//depthの修正
		Header.GetInstance().SetPanelDepth(1);
		Footer.GetInstance().SetPanelDepth(1);

		// The music choice depends on whether the gauge lies within 60 to 70 inclusive.
		if (Header.GetInstance().GetProposeGeuge() >= 60 && Header.GetInstance().GetProposeGeuge() <= 70){
			Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_03);
		} else {
			Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_02);
		}

		// Hides the popup at start so that OnBackKey does not treat it as open.
		CloseItemDetail();

		StartCoroutine(CreateScene());
	}

	/// <summary>
	/// シーン内容の作成
	/// </summary>
	private IEnumerator CreateScene(){

		// Waits until GameManager reports no connection in progress before this scene starts its
		// own request.
		while(GameManager.IsConnectingArrive()){
			yield return null;
		}

		//アイテムリスト取得
		yield return StartCoroutine(LoadItemList());

		// Sorts by type, then by id, so the grid order does not depend on the order of the JSON
		// keys.
		equipItemList = equipItemList.OrderBy(x => x.type).ThenBy(x => x.id).ToList();
		otherItemList = otherItemList.OrderBy(x => x.type).ThenBy(x => x.id).ToList();

		// Sets the tabs to the equipment state to match the default showCategory before the first
		// build.
		equipItemTabOff.SetActive(false);
		equipItemTabOn.SetActive(true);
		otherItemTabOff.SetActive(true);
		otherItemTabOn.SetActive(false);

		//テーブル生成
		CreateTable();
	}

	/// <summary>
	/// テーブル内容の作成
	/// </summary>
	private void CreateTable(){
		// Old rows are detached before Destroy because Unity destroys objects only at the end of
		// the frame, and a row still under the table would be laid out by the Reposition below.
		if (itemListItemList != null && itemListItemList.Count > 0){
			foreach(GameObject obj in itemListItemList){
				obj.transform.parent = null;
				Destroy(obj);
			}
			itemListItemList.Clear();
		}

		table.Reposition();
		scrollView.ResetPosition();

		//表示するリストの決定
		List<ItemListDetail> targetList = new List<ItemListDetail>();
		if (showCategory == ShowCategory.EquipItems){
			targetList = equipItemList;
		} else {
			targetList = otherItemList;
		}

		foreach(ItemListDetail itemDetail in targetList){
			GameObject listObject = Instantiate(listItemObject) as GameObject;
			listObject.transform.parent = table.transform;
			listObject.transform.localScale = Vector3.one;
			listObject.transform.localPosition = Vector3.zero;

			ItemListItem listItem = listObject.GetComponent<ItemListItem>();
			if (listItem != null){
				// Each row gets OpenItemDerail as its tap handler, so any row opens the shared
				// popup with its own record.
				listItem.Boot(itemDetail, OpenItemDerail);
			}

			itemListItemList.Add(listObject);
		}
		
		table.Reposition();
		scrollView.ResetPosition();
		
		if (widget != null){
			// Rows hold four cells, so the row count rounds up: 9 items give 3 rows and a height
			// of 540, and an empty list gives a height of 0.
			int lineCount = targetList.Count / 4;
			if (targetList.Count % 4 >0){
				lineCount++;
			}
			widget.height = WIDGET_HEIGHT_BASE * lineCount;
		}
	}

	/// <summary>
	/// アイテム詳細ポップアップ
	/// </summary>
	private void OpenItemDerail(ItemListDetail detail){
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01, -1f);
		itemDetailPopup.SetActive(true);
		// The popup is activated before Boot, and Boot receives CloseItemDetail so the popup's
		// close button hides it again.
		PopupItemDetail detailScript = itemDetailPopup.GetComponent<PopupItemDetail>();
		if (detailScript != null){
			detailScript.Boot(detail, CloseItemDetail);
		}
	}

	/// <summary>
	/// アイテム詳細を閉じます
	/// </summary>
	private void CloseItemDetail(){
		itemDetailPopup.SetActive(false);
	}

	public void OnBackButton(){
		// Fades to black over 0.15 seconds and changes scene only afterwards, with OpenBeforeScene
		// as the fade's callback.
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, OpenBeforeScene);
	}

	private void OpenBeforeScene(){
		GameManager.ChangeBeforeScene(GameManager.Fade.None, 0.5f, 0.0f, true);

	}

	public void OnChangeEquipButton(){
		showCategory = ShowCategory.EquipItems;

		equipItemTabOff.SetActive(false);
		equipItemTabOn.SetActive(true);
		otherItemTabOff.SetActive(true);
		otherItemTabOn.SetActive(false);

		CreateTable();
	}

	public void OnChangeOtherButton(){

		showCategory = ShowCategory.Others;

		equipItemTabOff.SetActive(true);
		equipItemTabOn.SetActive(false);
		otherItemTabOff.SetActive(false);
		otherItemTabOn.SetActive(true);

		CreateTable();
	}

	public override void OnBackKey(){
		if (OnBackKeyHeader()){
			return;
		}

		if (itemDetailPopup.activeSelf){
			CloseItemDetail();
		return;
		}

		OnBackButton();
	}

	#region ApiConnect

	public IEnumerator LoadItemList(){
		// Waits until the account is logged on and no request from this scene is running.
		while(!(Account.Controller.IsLogon() && isConnecting == false)){
			yield return null;
		}

		if (connect != null){
			connect = null;
		}
		connect = new ApiConnect();
		connect.Init(ApiUrl.API_ID.ITEM_LIST, true);
		connect.Start(true, true);

		// isConnecting stays true until the response is handled, so a second LoadItemList call
		// would wait in the loop above.
		isConnecting = true;

		GameManager.OpenIndicator();

		while(connect.IsDone == false){
			yield return null;
		}

		if (connect.State == ApiConnect.STATE_SUCCESS){
			string jsonStr = connect.ResponseJson;
			System.Collections.IDictionary data = MiniJSON.Json.Deserialize(jsonStr) as System.Collections.IDictionary;

			if (data != null){
				System.Collections.IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as System.Collections.IDictionary;
				if (dic != null){
					// Both sections are dictionaries whose keys are ignored. Each value is a
					// record with present_type, id, cnt and max, parsed from its string form, e.g.
					// cnt "3" becomes count 3. Records are appended to the existing lists rather
					// than replacing them.
					if (dic.Contains("items")){
						System.Collections.IDictionary equipItemDic = dic["items"] as System.Collections.IDictionary;
						if (equipItemDic != null){
							foreach(string equipItemStr in equipItemDic.Keys){
								System.Collections.IDictionary equipItemInfo = equipItemDic[equipItemStr] as System.Collections.IDictionary;
								ItemListDetail equDetail = new ItemListDetail();
								equDetail.type = int.Parse(equipItemInfo["present_type"].ToString());
								equDetail.id = int.Parse(equipItemInfo["id"].ToString());
								equDetail.count = int.Parse(equipItemInfo["cnt"].ToString());
								equDetail.max = int.Parse(equipItemInfo["max"].ToString());
								equipItemList.Add(equDetail);
							}
						}
					}
					if (dic.Contains("others")){
						System.Collections.IDictionary otherItemDic = dic["others"] as System.Collections.IDictionary;
						if (otherItemDic != null){
							foreach(string otherItemStr in otherItemDic.Keys){
								System.Collections.IDictionary otherItemInfo = otherItemDic[otherItemStr] as System.Collections.IDictionary;
								ItemListDetail othDetail = new ItemListDetail();
								othDetail.type = int.Parse(otherItemInfo["present_type"].ToString());
								othDetail.id = int.Parse(otherItemInfo["id"].ToString());
								othDetail.count = int.Parse(otherItemInfo["cnt"].ToString());
								othDetail.max = int.Parse(otherItemInfo["max"].ToString());
								otherItemList.Add(othDetail);
							}
						}
					}
				}
			}
		}
		// The flag and indicator are reset whatever the result, and a failed request leaves the
		// lists as they were.
		isConnecting = false;
		GameManager.CloseIndicator();

	}
	#endregion

}

/// <summary>
/// Record for one item: its type and id as sent by the server, the owned count and its max;
/// PopupItemDetail uses type and id to look up the name, description and icon.
/// </summary>
public class ItemListDetail{
	public int type;
	public int id;
	public int count;
	public int max;
}
