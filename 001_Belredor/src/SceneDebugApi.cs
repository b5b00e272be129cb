/*
 * Debug scene that lists test actions as labels cloned from baseLabel under menuRoot. Each label
 * is wired by method name to a public handler here, and the template label is destroyed once the
 * menu is built. The handlers go back to the debug menu, start an account login, or parse a fixed
 * JSON sample and walk its two avatar maps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Belredor;
using Torteza;
using Torteza.Net;
using Web;

/// <summary>
/// APIのテスト用シーン
/// </summary>
public class SceneDebugApi : NativeBaseScene
{

	public Transform menuRoot;			// メニュールート
	public UILabel baseLabel;			// テキストベース
	/// <summary>
	/// Holds the next row's y, starting at 0 and moving down by the label height plus 10 for each
	/// row.
	/// </summary>
	private float menuY;				// メニューの高さ


	public List<UILabel> labelList = new List<UILabel>(); // メニューリスト

	#region ### クリエイト関係処理(削除関係) ###

	/// <summary>
	/// デストロイ
	/// </summary>
	public override void DestroyScene()
	{
		base.DestroyScene();
	}

	#endregion

	#region ### 起動、更新 ###

	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
		// Without both references, no menu is built.
		if(menuRoot != null && baseLabel != null)
		{
			InitializeMenu();
		}
	}


	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
	}

	#endregion

	#region ### 初期化 ###

	/// <summary>
	/// 選択メニューのセットアップ
	/// </summary>
	private void InitializeMenu()
	{
		// Callback names must match public methods of this class, because EventDelegate resolves
		// them by name.
		AddMenuLabel("Back To Meun", "OnSelectedMenu");

		AddMenuLabel("Login API", "OnSelectedApiLogin");


		AddMenuLabel("Test Json", "OnSelectedTestJsonParse");

		// ベースのラベルは消す
		if(baseLabel != null)
		{
			// Destroyed only after all rows are cloned, because AddMenuLabel copies and measures
			// it.
			GameObject.Destroy(baseLabel.gameObject);
			baseLabel = null;
		}
	}


	/// <summary>
	/// メニューラベルを追加
	/// </summary>
	private void AddMenuLabel(string labelName, string callbackMethod)
	{
		GameObject obj = GameObject.Instantiate<GameObject>(baseLabel.gameObject) as GameObject;
		obj.transform.parent = menuRoot;
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = new Vector3(0, menuY);

		UILabel label = obj.GetComponent<UILabel>();
		// Setting the component's name renames the clone's GameObject to the menu text.
		label.name = labelName;
		label.text = labelName;

		UIEventTrigger eventTrigger = obj.GetComponent<UIEventTrigger>();
		// A trigger is bound only when the template carries none.
		if(eventTrigger == null)
		{
			eventTrigger = obj.AddComponent<UIEventTrigger>();
			EventDelegate eventDelegate = new EventDelegate(this, callbackMethod);
			eventTrigger.onClick.Add(eventDelegate);
		}

		labelList.Add(label);
		
		// For example, with a label height of 30, the rows sit at 0, -40 and -80.
		menuY -= (baseLabel.height + 10);
	}

	#endregion



	/// <summary>
	/// アカウント鯖へログイン
	/// </summary>
	public void OnSelectedApiLogin()
	{
		// Starts a login as a non-guest account.
		Account.Controller.StartLogin(/* is_guest */ false);
	}


	/// <summary>
	/// メニューに戻る
	/// </summary>
	public void OnSelectedMenu()
	{
		GameManager.ChangeScene(GameManager.Scene.DebugMenu,
								GameManager.Fade.None,
								_isUsedSceneLoading: true);
	}






	#region ### デバッグ検証メニュー線 ###

	/// <summary>
	/// JSONのパースメニュー
	/// </summary>
	public void OnSelectedTestJsonParse()
	{
		// テストjson
		string json = "{\"equipped_avatar_body\":{\"id_0\":{\"id\":\"1\",\"color\":\"1\"}},\"user_avatar_body\":{\"id_0\":{\"id\":\"1\",\"type\":\"1\",\"rarity\":\"1\",\"img_icon_id\":\"1\",\"avatar_theme_id\":\"0\",\"colors\":{\"1\":\"1\",\"2\":\"2\",\"3\":\"3\"},\"gender\":\"0\",\"created_at\":\"2016-10-13 11:36:59\"},\"id_1\":{\"id\":\"2\",\"type\":\"1\",\"rarity\":\"2\",\"img_icon_id\":\"1\",\"avatar_theme_id\":\"0\",\"colors\":{\"1\":\"1\",\"3\":\"3\"},\"gender\":\"1\",\"created_at\":\"2016-10-13 11:40:51\"},\"id_2\":{\"id\":\"3\",\"type\":\"1\",\"rarity\":\"3\",\"img_icon_id\":\"1\",\"avatar_theme_id\":\"0\",\"colors\":{},\"gender\":\"2\",\"created_at\":\"2016-10-13 11:40:51\"}},\"result\":1}";

		// MiniJSON returns nested objects as IDictionary, so each entry under the two map keys is
		// cast with as, giving null for any non-object value.
		IDictionary data = MiniJSON.Json.Deserialize (json) as IDictionary;
		if (data != null) {
			// マップ系だったら
			if (data.Contains ("equipped_avatar_body")) {
				IDictionary dic = data ["equipped_avatar_body"] as IDictionary;
				if (dic != null) {
					foreach (string item in dic.Keys) {
						IDictionary d = dic [item] as IDictionary;
					}
				}
			}
			if (data.Contains ("user_avatar_body")) {
				IDictionary dic = data ["user_avatar_body"] as IDictionary;
				if (dic != null) {
					foreach (string item in dic.Keys) {
						IDictionary dic2 = dic [item] as IDictionary;
					}
				}
			}
		}
	}

	#endregion
}
