/*
 * Shows a present-count badge in the lobby. Awake hides the icon, marker and label, and Start
 * sends one notice request. The coroutine polls each fixed step and starts the request once login
 * is reported. When the request finishes, it reads present_cnt and shows the badge with the count,
 * or hides the badge when the count is zero or less.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza;

public class LobbyNoticeAPI : MonoBehaviour
{
	[SerializeField]		private GameObject			IconExc				 = null;						///告知
	[SerializeField]		private GameObject			ReceiptIcon			 = null;						///アイコン
	[SerializeField]		private UILabel				ReceiptLabel		 = null;						///数
	public					Notice						LobbyNotice			 = new Notice();			//API情報
	private Torteza.Net.ApiConnect						ConnectApiLobbyNotice= new Torteza.Net.ApiConnect();		//接続クラス
	private bool			apiLobbyNoticeAccessFlag	 = true;					//connectAPIの冗長アクセスチェック



	#region Change Area

	void Awake()
	{
		IconExc.SetActive( false ) ;
		ReceiptIcon.SetActive( false ) ;
		ReceiptLabel .gameObject.SetActive( false ) ;
	}
	void Start()
	{

		AccessLobbyNotice();
	}
	#endregion	//Change Area
	//--------------------------------------------------------------
	/// @brief API接続
	//--------------------------------------------------------------
	public void AccessLobbyNotice()
	{
		ConnectApiLobbyNotice	= new Torteza.Net.ApiConnect() ;
		StartCoroutine(ApiAccessLobbyNotice());
	}

	IEnumerator ApiAccessLobbyNotice()
	{
		apiLobbyNoticeAccessFlag = true;
		while (true)
		{
			yield return new WaitForFixedUpdate();
			if (!ConnectApiLobbyNotice.IsDone)
			{
				if (Account.Controller.IsLogon()){
					// The flag stops later polls from starting the request again.
					if (apiLobbyNoticeAccessFlag == true) {
						apiLobbyNoticeAccessFlag = false;
						ConnectApiLobbyNotice.Init(Web.ApiUrl.API_ID.LOBBY_NOTICE, true);
						ConnectApiLobbyNotice.Start(true, true);
					}
				}
			}
			else
			{
				string			jsonStr					= ConnectApiLobbyNotice.ResponseJson		;
				IDictionary json = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
				// If the response does not parse to a dictionary, presentCnt keeps its previous
				// value, which is 0 on the first call.
				if(json != null)
				{
					if(json.Contains("present_cnt")){
						LobbyNotice.		presentCnt						= JsonAccessor.TryGetValueJ(json, "present_cnt"	, 0);
					}
					else
					{
						LobbyNotice.		presentCnt						= 0;
					}
				}

				if(LobbyNotice.presentCnt > 0)
				{
					IconExc.SetActive( true ) ;
					ReceiptIcon.SetActive( true ) ;
					ReceiptLabel .gameObject.SetActive( true ) ;
					// Counts above 99 are capped in the label: 150 shows 99＋, while 42 shows 42.
					if(this.LobbyNotice.presentCnt > 99)
					{
						ReceiptLabel .text	= "99＋" ;
					}
					else
					{
						ReceiptLabel .text	= "" + this.LobbyNotice.presentCnt ;
					}
				}
				else
				{
					IconExc.SetActive( false ) ;
					ReceiptIcon.SetActive( false ) ;
					ReceiptLabel .gameObject.SetActive( false ) ;
				}
				break;
			}
		}
	}
	//--------------------------------------------------------------
	/// @brief Notice追加
	//--------------------------------------------------------------
	public class Notice
	{
		public 	int				presentCnt;	//通知
	}
	//--------------------------------------------------------------
}
