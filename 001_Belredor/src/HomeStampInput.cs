/*
 * Drives a stamp picker window. On the first Update it closes the window and fetches the stamp
 * list. Entries are sorted into normal (type 1) and special (type 2) lists, and per-tab unread
 * flags drive a badge on the open button. Two coroutines then build one page of up to ten icons
 * for each list, and each icon is wired by method name to OnSelectedStamp or
 * OnSelectedStamp_Special. Page buttons change a page index and rebuild that tab; switching tabs,
 * closing and leaving for the stamp scene post a mark-as-read request for one tab's type. Both
 * send handlers share one timestamp that spaces out sends, and a popup opens when a send is
 * refused or the stamp is disabled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Belredor;
using Belredor.Gui;
using Belredor.UnitySpine;
using Torteza;
using Torteza.Resource;

/// <summary>
/// スタンプ入力ウインドウ
/// </summary>
public class HomeStampInput : OmBaseStampInput
{
	/// <summary>
	/// Compared against this component's own layer: layer 8 gives each icon a 2D collider, layer 9
	/// a 3D one, and any other layer gives none.
	/// </summary>
	private const int	CAMERA_LAYER_2DUI			= 8;
	private const int	CAMERA_LAYER_3DUI			= 9;
	private const int	STAMP_MAX_IN_PAGE			= 10;								///< 1ページに表示する最大のスタンプ数
	private const int	STAMP_COLUMN_IN_PAGE		= 5;								///< 1ページの列数

	//配置調整用パラメータ
	private const float	STAMP_TOP_LEFT				= -221f;							///< 左上の位置指定
	/// <summary>
	/// Step between icon centres; with five columns starting at STAMP_TOP_LEFT, the columns sit at
	/// x = -221, -111, -1, 109 and 219.
	/// </summary>
	private const float	STAMP_BLANK_WIDTH			= 110f;							///< 横方向の空白スペース
	private const float	STAMP_BLANK_HEIGHT			= 110f;							///< 縦方向の空白スペース

	private const string PREFAB_STAMP_ICON			= "Prefabs/Scene/Common/Stamp/StampIcon";		///< スタンプアイコンのプレハブ
	private const string PREFAB_STAMP_ICON_EVENT	= "Prefabs/Scene/Common/Stamp/StampIconEvent";	///< スタンプアイコンのプレハブ

	/// <summary>
	/// Only OnSelectedStamp applies this spacing; OnSelectedStamp_Special uses a 9 second gap
	/// instead.
	/// </summary>
	private const float	STAMP_LATENCY_TIME			= 1.5f;							///< スタンプ連続送信の待ち時間(秒)

	/// <summary>
	/// Zero-based page indexes, one per tab; page p shows list entries p*10 through p*10+9.
	/// </summary>
	private int						nowSelectStampIconPage		= 0;											///< 現在選択している通常スタンプのページ数
	private int						nowSelectStampIconEventPage	= 0;											///< 現在選択している特殊スタンプのページ数

	[SerializeField]	private	GameObject						openButtonObj		= null;							///< スタンプウインドウ開くボタンオブジェクト
	[SerializeField]	private	GameObject						windowObj			= null;							///< スタンプウインドウオブジェクト
	[SerializeField]	private	Transform						stampIconRoot		= null;							///< スタンプアイコンルートオブジェクト
	[SerializeField]	private	Transform						stampEventIconRoot	= null;							///< スタンプIVENTアイコンルートオブジェクト
	/// <summary>
	/// Each toggle needs a BoxCollider, which Open and the tab handlers switch so that only the
	/// unselected tab stays clickable.
	/// </summary>
	[SerializeField]	private	UIToggle[]						stampTabToggles		= null;							///< 0:スタンプトグル1:特殊スタンプトグル
	[SerializeField]	private	GameObject						LeftButton			= null;							///< ←ボタン
	[SerializeField]	private	GameObject						RightButton			= null;							///< →ボタン
	[SerializeField]	private	GameObject						LeftEventButton		= null;							///< 特殊←ボタン
	[SerializeField]	private	GameObject						RightEventButton	= null;							///< 特殊→ボタン
	[SerializeField]	private	GameObject						NotLabel			= null;							///< 特殊空のGO

	[SerializeField]	private	GameObject						NewIconStamp		= null;							///< スタンプ既読アイコン
	[SerializeField]	private	GameObject						NewIconStampEvent	= null;							///< 特殊スタンプ既読アイコン

	/// <summary>
	/// Starts at Initialize so the first Update runs Initialize; Close moves the state to Closed,
	/// after which UpdateState does no more work.
	/// </summary>
	State state = State.Initialize;

	/// <summary>
	/// ApiAccessHomeStamp appends to these lists in the order the response dictionary yields its
	/// entries; entries whose type is neither 1 nor 2 go into neither list.
	/// </summary>
	public List<StampAll> StampAllList			= new List<StampAll>();		//API通常スタンプ
	public List<StampAll> StampAllEventList		= new List<StampAll>();		//API特殊スタンプ
	private Torteza.Net.ApiConnect ConnectApiHomeStamp	= new Torteza.Net.ApiConnect();								//接続クラス
	private bool	apiAccessHomeStampFlag		= true;					//connectAPIの冗長アクセスチェック
	/// <summary>
	/// Lets the stamp-list request start only once per coroutine run, even though the loop keeps
	/// polling every fixed step until the request is done.
	/// </summary>
	private bool	homeStampLoginFlag			= true;					//connectAPIのログインチェック

	/// <summary>
	/// The type field stays 0 unless is_new_list holds an entry for that type, and
	/// AccessStampNewIcon called with 0 clears no flag.
	/// </summary>
	public NewIcon StampNewIcon 				= new NewIcon();			//API別タブスタンプ
	public NewIcon StampEventNewIcon 			= new NewIcon();			//API別タブ特殊スタンプ
	private Torteza.Net.ApiConnect ConnectApiHomeStampNewIcon	= new Torteza.Net.ApiConnect();		//接続クラス
	private bool	apiAccessHomeStampNewIconFlag = true;					//connectAPIの冗長アクセスチェック
	private bool	homeStampNewIconLoginFlag	= true;					//connectAPIのログインチェック

	private 	int		pageStampIndex	= 0;



	[SerializeField]	private GameObject			PopupObject				= null;							//ポップ表示
	/// <summary>
	/// Indexed by the Popup value: element 0 is the error dialog and element 1 the availability
	/// dialog.
	/// </summary>
	[SerializeField]	private OmModalDialog[]		PopupList				= null;							//

	/// <summary>
	/// END counts the real popups; OpenPopup opens nothing for it.
	/// </summary>
	public enum Popup
	{
		ERROR,
		AVAILABLE,
		END
	};
	/// <summary>
	/// Records the last popup opened, so that OnCloseStampInputWindow can close that one.
	/// </summary>
	Popup nowPopup = Popup.END;//現在のﾎﾟｯﾌﾟ

	private enum State
	{
		Initialize,
		Closed,
		Opened
	};

	private float STAMP_BOX_COLLIDER_SIZE_X = 90;								///< スタンプアイコンのBoxColliderのサイズ(x)
	private float STAMP_BOX_COLLIDER_SIZE_Y = 90;								///< スタンプアイコンのBoxColliderのサイズ(y)

	/// <summary>
	/// Holds only the current page's icons; each rebuild destroys and clears them before creating
	/// new ones.
	/// </summary>
	private List<GameObject>		stampIconList		= new List<GameObject>();				///< 生成済みのスタンプアイコンリスト
	private List<GameObject>		stampIconEventList	= new List<GameObject>();				///< 生成済みのスタンプIVENTアイコンリスト

	/// <summary>
	/// One entry parsed from stamp_list; missing numeric keys become 0 and missing dates become
	/// empty strings.
	/// </summary>
	public class StampAll
	{
		public int		category;		///< 全タブで番号を割り振る。
		public int		enabled;		///< 使えない:0,使える:1
		public int		type;			///< 通常スタンプ=1,特殊スタンプ=2
		public int		id;				///< 個別でスタンプ番号を割り振る。
		public string	startedAt;		///<開始日時
		public string	endedAt;		///<終了日時
		public StampAll() {}
	}
	/// <summary>
	/// isNew is tested for equal to 1 by the open-button badge but for non-zero by the tab's New
	/// marker.
	/// </summary>
	public class NewIcon
	{
		public int		type;			///< 通常スタンプ=1,特殊スタンプ=2
		public int		isNew;				///< new表示有無
		public NewIcon() {}
	}


	//--------------------------------------------------------------
	/// @brief 一度だけ呼ばれる初期化処理（コンポーネント処理順序用）
	//--------------------------------------------------------------
	void Start()
	{
	}

	//--------------------------------------------------------------
	/// @brief Update
	//--------------------------------------------------------------
	void Update()
	{
		UpdateState();
	}

	/// <summary>
	/// Only the Initialize state does work here; Closed and Opened do nothing.
	/// </summary>
	void UpdateState()
	{
		switch( state )
		{
		// 初期化
		case State.Initialize:
			Initialize();
			break;
		// 閉じた状態
		case State.Closed:
			break;
		// 開いた状態
		case State.Opened:
			break;

		default:
			break;
		}
	}

	//--------------------------------------------------------------
	/// @brief 初期化
	//--------------------------------------------------------------
	void Initialize()
	{
		// Close runs first, so the window starts hidden and the state leaves Initialize before the
		// request begins, which stops Initialize from running again on the next frame.
		Close();
		AccessHomeStamp();
	}

	//--------------------------------------------------------------
	/// @brief 開く
	//--------------------------------------------------------------
	void Open()
	{
		openButtonObj.SetActive(false);
		// The selected tab's collider is turned off so clicking it again does nothing, and the
		// other tab's collider is turned on.
		if(stampTabToggles[0].value == true)
		{
			stampTabToggles[0].gameObject.GetComponent<BoxCollider>().enabled = false;
			stampTabToggles[1].gameObject.GetComponent<BoxCollider>().enabled = true;
		}
		else
		{
			stampTabToggles[0].gameObject.GetComponent<BoxCollider>().enabled = true;
			stampTabToggles[1].gameObject.GetComponent<BoxCollider>().enabled = false;
		}
		windowObj.SetActive( true );
		state = State.Opened;
	}


	//--------------------------------------------------------------
	/// @brief 閉じる
	//--------------------------------------------------------------
	override protected void Close()
	{
		openButtonObj.SetActive( true );
		windowObj.SetActive( false );
		state = State.Closed;
	}

	//--------------------------------------------------------------
	/// @brief API接続
	//--------------------------------------------------------------
	public void AccessHomeStamp()
	{
		// A new connection object replaces the previous one, and the coroutine then polls the new
		// one.
		ConnectApiHomeStamp	= new Torteza.Net.ApiConnect() ;
		StartCoroutine(ApiAccessHomeStamp());
	}

	IEnumerator ApiAccessHomeStamp()
	{
		homeStampLoginFlag = true;
		while (true)
		{
			// Polls once per fixed step. While the request is not done, it is sent once login is
			// reported; if login never happens, the loop keeps waiting.
			yield return new WaitForFixedUpdate();
			if (!ConnectApiHomeStamp.IsDone)
			{
				if (Account.Controller.IsLogon()){
					if (homeStampLoginFlag == true) {
						homeStampLoginFlag = false;
						ConnectApiHomeStamp.Init(Web.ApiUrl.API_ID.STAMP_LIST, true);
						ConnectApiHomeStamp.Start(true, true);
					}
				}
			}
			else
			{
				// Reached once the request reports done; the loop breaks after this block whatever
				// the response held.
				string			jsonStr					= ConnectApiHomeStamp.ResponseJson		;
				IDictionary		json;
				json = (IDictionary)MiniJSON.Json.Deserialize(jsonStr);
				if (json != null)
				{
					// A second parse of the same text, used only for ContainsKey; the values
					// themselves are read from json.
					Dictionary<string, object> dic = MiniJSON.Json.Deserialize(jsonStr) as Dictionary<string, object>;
					if (dic != null)
					{
						bool hasStampList		= dic.ContainsKey("stamp_list")						;
						if(hasStampList == true)
						{
							IDictionary list		= json["stamp_list"] as IDictionary;
							if (list != null && list.Count > 0)
							{
								foreach (object key in list.Keys) {
									string keyStr = key.ToString();
									IDictionary valueDate = list[keyStr] as IDictionary;
									if(valueDate != null)
									{
										StampAll Stamp	= new StampAll();
										Stamp.category	= JsonAccessor.TryGetValueJ(valueDate, "category", 0)		;
										Stamp.enabled	= JsonAccessor.TryGetValueJ(valueDate, "enabled", 0)		;
										Stamp.type		= JsonAccessor.TryGetValueJ(valueDate, "type", 0)			;
										Stamp.id		= JsonAccessor.TryGetValueJ(valueDate, "id", 0)				;
										Stamp.startedAt	= JsonAccessor.TryGetValueJ(valueDate, "started_at", ""	);
										Stamp.endedAt	= JsonAccessor.TryGetValueJ(valueDate, "ended_at", ""		);
										// Example: an entry with type 2 and id 7 goes into
										// StampAllEventList, while type 3 or a missing type (read
										// as 0) is dropped.
										if(Stamp.type == 1)
										{
											StampAllList.Add(Stamp);
										}
										else if(Stamp.type == 2)
										{
											StampAllEventList.Add(Stamp);
										}
									}
								}
							}
						}
						bool hasNewList		= dic.ContainsKey("is_new_list")					;
						if(hasNewList == true)
						{
							IDictionary newList		= json["is_new_list"] as IDictionary;
							if (newList != null && newList.Count > 0)
							{
								foreach (object key in newList.Keys) {
									string keyStr = key.ToString();
									IDictionary valueDate = newList[keyStr] as IDictionary;
									if(valueDate != null)
									{
										int	type		= JsonAccessor.TryGetValueJ(valueDate, "type", 0)			;
										// Each type's flag is overwritten by the last entry of
										// that type, and the badge is refreshed only when
										// is_new_list is non-empty.
										if(type == 1)
										{
											StampNewIcon.type	= type																			;
											StampNewIcon.isNew	= JsonAccessor.TryGetValueJ(valueDate, "is_new", 0)		;
										}
										else if (type == 2)
										{
											StampEventNewIcon.type	= type																			;
											StampEventNewIcon.isNew	= JsonAccessor.TryGetValueJ(valueDate, "is_new", 0)		;
										}
									}
								}
								setBtnStampBadge();
							}
						}
					}
				}
				break;
			}
		}
		// Icon building starts whatever the parse produced; with empty lists both builders only
		// set the page buttons and markers, and the special builder shows NotLabel.
		StartCoroutine(ProcessIconObjectLoading());
		StartCoroutine(ProcessEventIconObjectLoading());
	}

	//--------------------------------------------------------------
	/// @brief アイコンアイコンのボタン初期化
	/// @brief ※スタンプウインドウ初めて開いた時1度判定
	//--------------------------------------------------------------
	GameObject btnStampBadgeObj;
	/// <summary>
	/// Finds the child named Footer under the open button once and caches it; the badge shows when
	/// either tab's isNew equals 1.
	/// </summary>
	void setBtnStampBadge()
	{
		if(btnStampBadgeObj == null)
		{
			btnStampBadgeObj = openButtonObj.transform.Find("Footer").gameObject;
		}
		if(StampNewIcon.isNew == 1 || StampEventNewIcon.isNew == 1)
		{
			btnStampBadgeObj.SetActive(true);
		}
		else
		{
			btnStampBadgeObj.SetActive(false);
		}
	}

	//--------------------------------------------------------------
	/// @brief API接続
	//--------------------------------------------------------------
	public void AccessStampNewIcon(int tyep)
	{
		// Replaces the connection object and starts the mark-as-read coroutine for the given type.
		ConnectApiHomeStampNewIcon	= new Torteza.Net.ApiConnect() ;
		StartCoroutine(ApiAccessStampNewIcon(tyep));
	}


	//--------------------------------------------------------------
	/// @brief タブ選択時にIconを消す
	//--------------------------------------------------------------
	IEnumerator ApiAccessStampNewIcon(int tyep)
	{
		homeStampNewIconLoginFlag = true;
		while (true)
		{
			// Polls every frame, not every fixed step as the list request does.
			yield return null;
			if (!ConnectApiHomeStampNewIcon.IsDone)
			{
				if (Account.Controller.IsLogon()){
					if (homeStampNewIconLoginFlag == true) {
						homeStampNewIconLoginFlag = false;
						ConnectApiHomeStampNewIcon.Init(Web.ApiUrl.API_ID.STAMP_UPDATE_NEW, true);
						ConnectApiHomeStampNewIcon.AddPostParam("type", tyep);	//既読にするスタンプの種類
						ConnectApiHomeStampNewIcon.Start(true, true);
					}
				}
			}
			else
			{
				// Once the request is done, the local flag, the badge and the tab's New marker are
				// cleared without reading the response; a type other than 1 or 2 changes nothing.
				if(tyep == 1)
				{
					StampNewIcon.isNew = 0;
					setBtnStampBadge();
					NewIconStamp.SetActive(false);
				}
				else if (tyep == 2)
				{
					StampEventNewIcon.isNew = 0;
					setBtnStampBadge();
					NewIconStampEvent.SetActive(false);
				}
				break;
			}
		}
	}


	//--------------------------------------------------------------
	/// @brief スタンプアイコンオブジェクトを生成
	//--------------------------------------------------------------
	IEnumerator ProcessIconObjectLoading()
	{
		//--------はじめにまず、現在あるオブジェクトを消去する--------
		for (int i = 0; i < stampIconList.Count; i++)
		{
			// Old icons are destroyed first so the previous page's icons do not stay under the
			// root.
			Destroy(stampIconList[i]);
			stampIconList[i] = null;	//現在のスタンプで初期化
		}
		stampIconList.Clear();

		//--------スタンプリストのデータから最大表示数分のオブジェクトを作成する--------


		for (int i = 0; i < STAMP_MAX_IN_PAGE; ++i)	//10回			//Ref:ステージ入力画面作成スクリプト
		{
			// Yields one frame before each icon, so a full page of ten icons appears over ten
			// frames.
			yield return null;

			if(i >= STAMP_MAX_IN_PAGE) break;	//10消去を防ぐ

			// Stops at the end of the list; with 23 stamps on page 2, indexes 20, 21 and 22 are
			// built and the loop ends at i = 3.
			if(nowSelectStampIconPage * STAMP_MAX_IN_PAGE + i >= StampAllList.Count)
			{
				break;
			}

			GameObject iconObj = GameObject.Instantiate( ResourceManager.LoadLocalPrefab(PREFAB_STAMP_ICON) ) as GameObject;
			iconObj.transform.parent   = this.stampIconRoot;	//tranceform同士の接続
			iconObj.transform.localScale = Vector3.one;
			// Five icons per row: i = 7 gives column 2, so x = -221 + 2*110 = -1, and row 1, so y
			// = -110.
			float x = STAMP_TOP_LEFT + (i % STAMP_COLUMN_IN_PAGE) * STAMP_BLANK_WIDTH;
			float y = 0.0f - (i / STAMP_COLUMN_IN_PAGE) * STAMP_BLANK_HEIGHT;
			iconObj.transform.localPosition = new Vector3(x, y, 0.0f);
			UISprite sprite = iconObj.GetComponent<UISprite>();
			if(sprite != null)
			{
				// A disabled stamp gets the _graw sprite but the same collider and trigger as an
				// enabled one, so its click reaches OnSelectedStamp, which opens the availability
				// popup.
				if(StampAllList[nowSelectStampIconPage * STAMP_MAX_IN_PAGE + i].enabled == 1) //0か1を分岐
				{
					sprite.spriteName  = iconObj.name = string.Format("stamp_{0}",StampAllList[nowSelectStampIconPage * STAMP_MAX_IN_PAGE + i].id);
				}
				else
				{
					sprite.spriteName  = iconObj.name = string.Format("stamp_{0}_graw",StampAllList[nowSelectStampIconPage * STAMP_MAX_IN_PAGE + i].id);
				}
				if(gameObject.layer == CAMERA_LAYER_2DUI)
				{
					iconObj.AddComponent<BoxCollider2D>();
					iconObj.GetComponent<BoxCollider2D>().size = new Vector2(STAMP_BOX_COLLIDER_SIZE_X,STAMP_BOX_COLLIDER_SIZE_Y);
				}
				//Ref:ホーム画面
				else if(gameObject.layer == CAMERA_LAYER_3DUI)
				{
					iconObj.AddComponent<BoxCollider>();
					iconObj.GetComponent<BoxCollider>().size = new Vector3(STAMP_BOX_COLLIDER_SIZE_X,STAMP_BOX_COLLIDER_SIZE_Y,0);
				}
			}
			UIEventTrigger trigger = iconObj.AddComponent<UIEventTrigger>();
			// The handler is looked up by name and receives the stamp id as its single parameter;
			// renaming OnSelectedStamp means changing this string too.
			EventDelegate del = new EventDelegate(this, "OnSelectedStamp");
			del.parameters[0].value = StampAllList[nowSelectStampIconPage * STAMP_MAX_IN_PAGE + i].id;
			trigger.onClick.Add(del);
			stampIconList.Add(iconObj);
		}
		//--------ページ送り設定--------

		if(nowSelectStampIconPage == 0)
		{
			LeftButton.SetActive(false);
		}
		else
		{
			LeftButton.SetActive(true);
		}
		// The right button shows while a later page has entries: with 25 stamps, page 1 checks 20
		// < 25 and shows it, and page 2 checks 30 < 25 and hides it.
		if(nowSelectStampIconPage * STAMP_MAX_IN_PAGE + STAMP_MAX_IN_PAGE < StampAllList.Count)
		{
			RightButton.SetActive(true);
		}
		else
		{
			RightButton.SetActive(false);
		}

		//--------Newアイコン表示非表示--------

		if(StampNewIcon.isNew != 0)
		{
			// The tab's New marker follows the flag set by the list response or cleared by a
			// finished mark-as-read request.
			NewIconStamp.SetActive(true);
		}
		else
		{
			NewIconStamp.SetActive(false);
		}
	}

	//--------------------------------------------------------------
	/// @brief スタンプアイコンオブジェクトを生成
	//--------------------------------------------------------------
	IEnumerator ProcessEventIconObjectLoading()
	{
		// NotLabel shows only when the response held no special stamps.
		if(StampAllEventList.Count > 0)
		{
			NotLabel.gameObject.SetActive(false);
		}
		else
		{
			NotLabel.gameObject.SetActive(true);
		}

		for (int i = 0; i < stampIconEventList.Count; i++)
		{
			Destroy(stampIconEventList[i]);
			stampIconEventList[i] = null;	//現在のスタンプで初期化
		}
		stampIconEventList.Clear();
		for (int i = 0; i < STAMP_MAX_IN_PAGE; ++i)	//10回			//Ref:ステージ入力画面作成スクリプト
		{
			yield return null;

			if(i >= STAMP_MAX_IN_PAGE) break;	//10消去を防ぐ

			if(nowSelectStampIconEventPage * STAMP_MAX_IN_PAGE + i >= StampAllEventList.Count)
			{
				break;
			}

			GameObject iconEventObj = GameObject.Instantiate( ResourceManager.LoadLocalPrefab(PREFAB_STAMP_ICON_EVENT) ) as GameObject;
			iconEventObj.transform.parent = this.stampEventIconRoot;
			iconEventObj.transform.localScale = Vector3.one;
			float x = STAMP_TOP_LEFT + (i % STAMP_COLUMN_IN_PAGE) * STAMP_BLANK_WIDTH;
			float y = 0.0f - (i / STAMP_COLUMN_IN_PAGE) * STAMP_BLANK_HEIGHT;
			iconEventObj.transform.localPosition = new Vector3(x, y, 0.0f);
			UISprite sprite = iconEventObj.GetComponent<UISprite>();
			if(sprite != null)
			{
				if(StampAllEventList[nowSelectStampIconEventPage * STAMP_MAX_IN_PAGE + i].enabled == 1)
				{
					// Special sprite names pad the id to two digits, so id 7 gives stamp_07,
					// whereas a normal icon would be stamp_7.
					sprite.spriteName  = iconEventObj.name = string.Format("stamp_{0:D2}",StampAllEventList[nowSelectStampIconEventPage * STAMP_MAX_IN_PAGE + i].id);
					// Special icons get a collider only when enabled, so disabled special icons
					// have none, unlike disabled normal icons.
					if(gameObject.layer == CAMERA_LAYER_2DUI)
					{
						iconEventObj.AddComponent<BoxCollider2D>();
						iconEventObj.GetComponent<BoxCollider2D>().size = new Vector2(STAMP_BOX_COLLIDER_SIZE_X,STAMP_BOX_COLLIDER_SIZE_Y);
					}
					else if(gameObject.layer == CAMERA_LAYER_3DUI)
					{
						iconEventObj.AddComponent<BoxCollider>();
						iconEventObj.GetComponent<BoxCollider>().size = new Vector3(STAMP_BOX_COLLIDER_SIZE_X,STAMP_BOX_COLLIDER_SIZE_Y,0);
					}
				}
				else
				{
					sprite.spriteName  = iconEventObj.name = string.Format("stamp_{0:D2}_graw",StampAllEventList[nowSelectStampIconEventPage * STAMP_MAX_IN_PAGE + i].id);
				}
			}
			UIEventTrigger trigger = iconEventObj.AddComponent<UIEventTrigger>();
			// Clicks go to OnSelectedStamp_Special, which does no enabled check and uses a 9
			// second gap.
			EventDelegate del = new EventDelegate(this, "OnSelectedStamp_Special");
			del.parameters[0].value = StampAllEventList[nowSelectStampIconEventPage * STAMP_MAX_IN_PAGE + i].id;
			trigger.onClick.Add(del);
			stampIconEventList.Add(iconEventObj);
		}
		//--------ページ送り設定--------

		if(nowSelectStampIconEventPage == 0)
		{
			LeftEventButton.SetActive(false);
		}
		else
		{
			LeftEventButton.SetActive(true);
		}
		// Uses the same page rule as the normal tab, applied to the special list's count.
		if(nowSelectStampIconEventPage * STAMP_MAX_IN_PAGE + STAMP_MAX_IN_PAGE < StampAllEventList.Count)
		{
			RightEventButton.SetActive(true);
		}
		else
		{
			RightEventButton.SetActive(false);
		}

		//--------Newアイコン表示非表示--------

		if(StampEventNewIcon.isNew != 0)
		{
			NewIconStampEvent.SetActive(true);
		}
		else
		{
			NewIconStampEvent.SetActive(false);
		}
	}

	//--------------------------------------------------------------
	/// @brief 左ボタン押したさい＞ページ処理
	//--------------------------------------------------------------
	public void OnLeftButton()
	{
		// The page never drops below 0; the rebuild runs even when the page did not change.
		if(nowSelectStampIconPage > 0)
		{
			nowSelectStampIconPage--;
		}
		StartCoroutine(ProcessIconObjectLoading());
	}

	//--------------------------------------------------------------
	/// @brief 右ボタン押したさい＞ページ処理
	//--------------------------------------------------------------
	public void OnRightButton()
	{
		// Advances only if the next page starts inside the list: with exactly 10 stamps, page 0
		// checks 10 < 10 and stays put.
		if(((nowSelectStampIconPage + 1) * STAMP_MAX_IN_PAGE) < StampAllList.Count)
		{
			nowSelectStampIconPage++;
		}
		StartCoroutine(ProcessIconObjectLoading());
	}

	//--------------------------------------------------------------
	///  @brief 特殊左ボタン押したさい＞ページ処理
	//--------------------------------------------------------------
	public void OnLeftEventButton() 
	{
		if(nowSelectStampIconEventPage > 0)
		{
			nowSelectStampIconEventPage--;
		}
		StartCoroutine(ProcessEventIconObjectLoading());
	}
	//--------------------------------------------------------------
	///  @brief 特殊右ボタン押したさい＞ページ処理
	//--------------------------------------------------------------
	public void OnRightEventButton()
	{
		// The same test as OnRightButton, written as page*10+10.
		if((nowSelectStampIconEventPage * STAMP_MAX_IN_PAGE + STAMP_MAX_IN_PAGE) < StampAllEventList.Count)
		{
			nowSelectStampIconEventPage++;
		}
		StartCoroutine(ProcessEventIconObjectLoading());
	}

	//--------------------------------------------------------------
	/// @brief 通常ｽﾀﾝﾌﾟﾄｸﾞﾙ初回ON
	//--------------------------------------------------------------
	public void OnTabBtnNomalStampOff()
	{
		// Runs when the normal tab turns on. It marks the special type read, since that is the tab
		// being left, and leaves only the special tab clickable.
		if(stampTabToggles[0].value == true)
		{
			AccessStampNewIcon(StampEventNewIcon.type);
			stampTabToggles[0].gameObject.GetComponent<BoxCollider>().enabled = false;
			stampTabToggles[1].gameObject.GetComponent<BoxCollider>().enabled = true;
		}
	}

	//--------------------------------------------------------------
	/// @brief 特殊ｽﾀﾝﾌﾟﾄｸﾞﾙ初回ON
	//--------------------------------------------------------------
	public void OnTabBtnLimitStampOff()
	{
		// Mirror of the normal-tab handler: it marks the normal type read and leaves only the
		// normal tab clickable.
		if(stampTabToggles[1].value == true)
		{
			AccessStampNewIcon(StampNewIcon.type);
			stampTabToggles[0].gameObject.GetComponent<BoxCollider>().enabled = true;
			stampTabToggles[1].gameObject.GetComponent<BoxCollider>().enabled = false;
		}
	}
						
	//--------------------------------------------------------------
	/// @brief スタンプウインドウ開くボタン押したさい
	//--------------------------------------------------------------
	public void OnOpenStampInputWindow()
	{
		// 開く
		Open();
	}
	//--------------------------------------------------------------
	///  @brief スタンプウインドウ閉じるボタン押したさい
	//--------------------------------------------------------------
	public void OnCloseStampInputWindow()
	{
		// With a popup open, the close button dismisses only the popup and leaves the window open.
		if(PopupObject.activeSelf == true)//ポップが開かれていたら閉じて戻る
		{
			CloseDialog(nowPopup);
		}
		else
		{
			// Closing marks the currently shown tab's type read before hiding the window.
			if(stampTabToggles[0].value == true)
			{
				AccessStampNewIcon(StampNewIcon.type);
			}
			else
			{
				AccessStampNewIcon(StampEventNewIcon.type);
			}
			// 閉じる
			Close();
		}
	}

	//--------------------------------------------------------------
	/// @brief ショップへのシーン遷移ロジック
	//--------------------------------------------------------------
	public void OnSceneChengeStampButton()
	{
		if(stampTabToggles[0].value == true)
		{
			AccessStampNewIcon(StampNewIcon.type);
		}
		else
		{
			AccessStampNewIcon(StampEventNewIcon.type);
		}
		// Any current fade is ended first, then a 0.15 s black-out runs, and its completion calls
		// OnSceneChengeStamp.
		GameManager.EndFade();
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, OnSceneChengeStamp);
	}
	//--------------------------------------------------------------
	/// @brief ショップへのシーン遷移ロジック
	//--------------------------------------------------------------
	private void OnSceneChengeStamp()
	{
		GameManager.ChangeScene(GameManager.Scene.Stamp, GameManager.Fade.None, 0.5f, 0f, true);
	}
						
	//--------------------------------------------------------------
	//選択したﾌﾗｸﾞ状態を取得
	//--------------------------------------------------------------
	public bool isStampWindowShow()
	{
		// Reports visibility through the window object's active flag, which Open and Close set.
		return windowObj.activeSelf;
	}

	/// <summary>
	/// Shared by both send handlers and starts at DateTime's default, so the first send passes.
	/// After that, a normal send blocks special stamps for 9 s, and a special send blocks normal
	/// stamps for 1.5 s.
	/// </summary>
	private	DateTime time;
	//--------------------------------------------------------------
	/// @brief スタンプ選択したさい
	//--------------------------------------------------------------
	override public void OnSelectedStamp( int stampNumber )
	{
		// Only normal stamps are searched, so an id missing from StampAllList does nothing; a
		// matching stamp that is disabled opens the availability popup.
		foreach(StampAll all in StampAllList){
			if(all.id == stampNumber )
			{
				if(all.enabled == 0)
				{
					PopupObject.SetActive(true);
					OnOpenAvilable();
					break;
				}
				else if((DateTime.Now - time).TotalSeconds >= STAMP_LATENCY_TIME)
				{
					// Example: after a send at 10.0 s, a click at 11.0 s gives 1.0 < 1.5, so the
					// error popup opens and time is not updated.
					time = DateTime.Now;
					base.OnSelectedStamp(stampNumber);		//スタンプウインドウの既読消去＆nowIconID = stampNumber;セット
					// After a send, the visible tab's type is marked read.
					if(stampTabToggles[0].value == true)
					{
						AccessStampNewIcon(StampNewIcon.type);
					}
					else
					{
						AccessStampNewIcon(StampEventNewIcon.type);
					}
				}
				else
				{
					PopupObject.SetActive(true);
					OnOpenError();
				}
			}
		}
	}
	public void OnSelectedStamp_Special( int stampNumber )
	{
		// The test is strictly more than 9 s, whereas the normal check accepts exactly 1.5 s.
		if((DateTime.Now - time).TotalSeconds > 9)
		{
			time = DateTime.Now;
			base.OnSelectedStamp(stampNumber);		//スタンプウインドウの既読消去＆nowIconID = stampNumber;セット
		}
		else
		{
			PopupObject.SetActive(true);
			OnOpenError();
		}
	}

	//--------------------------------------------------------------
	/// @brief エラーポップを開く
	//--------------------------------------------------------------
	public void OnOpenError()
	{
		OpenPopup(Popup.ERROR);
	}
	//--------------------------------------------------------------
	/// @brief 利用可能ポップを開く
	//--------------------------------------------------------------
	public void OnOpenAvilable() 
	{
		OpenPopup(Popup.AVAILABLE);
	}


	//--------------------------------------------------------------
	///  @brief ポップを開く
	//--------------------------------------------------------------
	public void OpenPopup(Popup selectPopup)
	{
		nowPopup = selectPopup;
		// nowPopup is stored before the range check, so END is recorded but opens nothing.
		if((int)selectPopup < (int)Popup.END)	//2未満のとき
		{
			PopupList[(int)selectPopup].OpenDefault();
		}
	}

	//--------------------------------------------------------------
	/// @brief エラーポップを閉じる
	//--------------------------------------------------------------
	public void OnCloseError()
	{
		CloseDialog(Popup.ERROR);
	}
	//--------------------------------------------------------------
	//  @brief 利用可能ポップを閉じる
	//--------------------------------------------------------------
	public void OnCloseAvilable()
	{
		CloseDialog(Popup.AVAILABLE);
	}

	/// @brief ポップを閉じる
	public void CloseDialog(Popup selectPopup)
	{
		// Plays a sound and closes the dialog, then hides both the dialog and the shared container
		// that the send handlers activated.
		Sound.GetInstance().PlaySE (Sound.SE_ID.ID_02, -1);
		PopupList[(int)selectPopup].Close();
		PopupList[(int)selectPopup].gameObject.SetActive(false);
		PopupObject.SetActive(false);
	}
}
