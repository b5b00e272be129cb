/*
 * Debug scene that asks the server to trigger each known error dialog. On the first Update it
 * probes error codes 0 to 3012 through OmErrorDialogManager.HasErrorCode and adds one clickable
 * label per code found. Each label passes its code as a string to OnSelectedDialog, which starts a
 * single DEBUG_ERROR_DIALOG API request with that code as err_id. Update polls the request and
 * clears connect once it is done, and that is what lets the next click start a new request. Clicks
 * while a request is in flight only append a note to the status log.
 */
using UnityEngine;
using System.Collections.Generic;

using Torteza;
using Torteza.Net;
using Torteza.Resource;
using Web;

using Belredor.Gui;
using Belredor.Data;
using System.Linq;
using System.Text;


/// <summary>
/// シーン：Debug用Menu（調整用）
/// </summary>
public class SceneDebugErrorDialog : NativeBaseScene {
	//********************************************
	[SerializeField] private Transform menuRoot;    // メニュー
	/// <summary>
	/// Template cloned for each code label and destroyed once the menu is built.
	/// </summary>
	[SerializeField] private UILabel baseLabel;        // 基準ラベル（ほかのラベルを生成するために使用）
	//********************************************
	[SerializeField] private UILabel statusLabel;
	//********************************************
	private ApiConnect connect;
	/// <summary>
	/// Makes sure the menu is built only once, on the first Update rather than in Start.
	/// </summary>
	private bool isInitialized = false;
	/// <summary>
	/// Accumulated status text shown in statusLabel; Start seeds it with the label's initial text.
	/// </summary>
	private StringBuilder logSb = new StringBuilder();
	//********************************************

	/// <summary>
	/// Sceneを開始する.
	/// 
	/// ※以下のタイミングで呼ばれる
	/// ・自動ログインが有効な場合、ログインが行われたタイミングで呼ばれる
	/// ・自動ログインが無効な場合、start とほぼ同タイミングで呼ばれる
	/// 
	/// ※SceneAPIが読み込まれた後に呼ばれる
	/// </summary>
	public override void StartScene()
	{
		//========================================
		// ベースのシーン開始処理を呼ぶ
		//========================================
		base.StartScene();
	}
	/// <summary>
	/// Sceneを破棄する（オーバーライド）
	/// </summary>
	public override void DestroyScene()
	{
		//========================================
		// ベースの削除
		base.DestroyScene();
	}

	//========================================
	// Startはベースで呼ばれるので、最初のStartで呼ばれる場所を記述
	//========================================
	/// <summary>
	/// シーン初期化：Start
	/// </summary>
	void Start()
	{
		if( statusLabel != null )
		{
			logSb.Append(statusLabel.text);
		}
	}

	/// <summary>
	/// シーン更新：Update
	/// </summary>
	void Update()
	{
		//========================================
		// エラーダイアログを準備
		//========================================
		if( this.isInitialized == false )
		{
			// The flag is set after building, so later frames never rebuild the menu.
			this.InitializeMenu();
			this.isInitialized = true;
		}


		//========================================
		// API処理
		//========================================
		if( this.connect != null )
		{
			if (this.connect.IsDone == true)
			{
				bool isStateGood = false;

				isStateGood = (this.connect.State == ApiConnect.STATE_SUCCESS) ? true : false;

				// Dropping the finished request is the only thing that lets OnSelectedDialog start
				// another one.
				this.connect = null;
			}
		}
	}

	/// <summary>
	/// メニュー生成.
	/// </summary>
	void InitializeMenu()
	{
		//========================================
		// メニューを生成
		//========================================
		float menuY = 0.0f;
		// menuY is local here and passed by ref, so each AddMenuLabel call moves the next label
		// down, and a rebuild would restart at 0.
		for( int i = 0, n = 3013; i < n; ++i )
		{
			if( OmErrorDialogManager.HasErrorCode( i ) )
			{
				// 動作ボタンを生成
				this.AddMenuLabel( menuRoot, baseLabel, ref menuY, "ErrorCode:"+i, "OnSelectedDialog", i.ToString() );
			}
		}
		//********************************************
		// ベースラベルを破棄
		if( baseLabel != null )
		{
			GameObject.Destroy( baseLabel.gameObject );
			baseLabel = null;
		}
	}

	/// <summary>
	/// ラベル生成.
	/// </summary>
	/// <param name="root"></param>
	/// <param name="baseLabel"></param>
	/// <param name="menuY"></param>
	/// <param name="callbackMethod"></param>
	void AddMenuLabel( Transform root, UILabel baseLabel, ref float menuY, string labelName, string callbackMethod, string value = null )
	{
		// オブジェクト生成
		GameObject cgObj = GameObject.Instantiate( baseLabel.gameObject ) as GameObject;    // cgObj ... character generate object
		cgObj.transform.parent = root;
		cgObj.transform.localScale = Vector3.one;
		cgObj.transform.localPosition = new Vector3( 0.0f, menuY, 0.0f );
		// ラベル取得
		UILabel label = cgObj.GetComponent<UILabel>();
		label.name = labelName;// 名前を設定
		label.text = labelName;// テキスト表示

		UIEventTrigger trigger = cgObj.GetComponent<UIEventTrigger>();
		if( trigger == null )
		{
			trigger = cgObj.AddComponent<UIEventTrigger>();
			var eventDeterget = new EventDelegate( this, callbackMethod );
			// The code travels as the delegate's first parameter value, which relies on the
			// callback taking a parameter, as OnSelectedDialog(string) does. For example, the
			// label for code 12 invokes OnSelectedDialog("12").
			eventDeterget.parameters[0].value = value;
			trigger.onClick.Add( (EventDelegate)eventDeterget );
		}

		// Same spacing as the other debug menus: the template height plus 10 per entry.
		menuY -= ( baseLabel.height + 10 );
	}

	/// <summary>
	/// メニュー.
	/// </summary>
	public void OnSelectedMenu( string val )
	{
		// The passed value is ignored; this always returns to the debug menu.
		GameManager.ChangeScene( GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0.0f );
	}

	/// <summary>
	/// ダイアログ表示.
	/// </summary>
	public void OnSelectedDialog( string val )
	{
		// Only one request runs at a time: a new ApiConnect is created only when none is pending.
		if( this.connect == null )
		{
			this.connect = new ApiConnect();
			this.connect.Init( ApiUrl.API_ID.DEBUG_ERROR_DIALOG, true );
			this.connect.AddPostParam( "err_id", val );
			this.connect.Start( true, true );
			this.statusLabel.text = "Process Api";
			// The log is emptied when a request starts, so the seeded start text and earlier notes
			// are dropped.
			this.logSb.Remove( 0, this.logSb.Length );
		}
		else
		{
			this.AddLog( "[SceneDebugErrorDialog] Processing Api" );
		}
	}

	/// <summary>
	/// ログ追加.
	/// </summary>
	/// <param name="log"></param>
	void AddLog( string log )
	{
		// Messages are appended with no separator, and the whole accumulated text replaces the
		// label each time.
		this.logSb.Append( log );

		string resultString = this.logSb.ToString();
		this.statusLabel.text = resultString;
	}
}
