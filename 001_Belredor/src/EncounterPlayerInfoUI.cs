/*
 * Shows one opponent slot in the encounter dialog. Parse takes that opponent's JSON text,
 * deserializes it with MiniJSON into a dictionary and copies the name, gender, generation and user
 * id into a MemberInfo. It then writes the labels and turns on the icon that matches the gender. A
 * null string marks an empty slot: the labels are cleared and only the empty icon is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;

/**
 * @brief メインホーム遭遇ダイアログに表示する対戦相手ユーザーのUI制御クラス。
 */
public class EncounterPlayerInfoUI : MonoBehaviour
{
	public class MemberInfo
	{
		public string	Name;
		public int	Gender;
		public int	Generation;
		public int	UserId;

		/**
		 * @brief 対戦相手１人用情報構造作成コンストラクター
		 */
		public MemberInfo()
		{
			// UserId keeps its default of 0 here and is set only by Parse.
			Name = "Dummy";
			Gender = 1;
			Generation = 1;
		}

		/**
		 * @brief 情報を渡してパースする
		 */
		public void Parse(IDictionary info)
		{
			Name = JsonAccessor.TryGetValueJ(info, "name", string.Empty); 
			Gender = JsonAccessor.TryGetValueJ(info, "gender", 1);
			Generation = JsonAccessor.TryGetValueJ(info, "generationCnt", 1);
			UserId = JsonAccessor.TryGetValueJ(info, "userId", 1);
		}
	}
	
	
	// クエスト参照などで、対戦相手（１人）の情報を表示する制御クラス
	
	[SerializeField]
	private UILabel			nameLabel;
	[SerializeField]
	private UILabel			generationLabel;
	[SerializeField]
	private UISprite		man;
	[SerializeField]
	private UISprite		woman;
	[SerializeField]
	private UISprite		empty;

	/**
	 * @brief 対戦相手の情報を受け取って表示する。
	 */
	public void Parse(string infoValue)
	{
		if(infoValue == null) // 相手がいないかどうか。
		{
			generationLabel.text = string.Empty;
			nameLabel.text = string.Empty;

			man.gameObject.SetActive(false);
			woman.gameObject.SetActive(false);
			empty.gameObject.SetActive(true);
			return;
		}
		IDictionary json		= MiniJSON.Json.Deserialize(infoValue) as IDictionary;
		var         memberInfo	= new MemberInfo();
		memberInfo.Parse(json);
		nameLabel.text = memberInfo.Name;
		int generation = memberInfo.Generation;
		// The displayed generation is capped at 999, so a value of 1234 shows as "999".
		if(999<generation)
		{
			generation = 999;
		}
		generationLabel.text = generation.ToString();
		
		// Only the matching icon is turned on and the others are not turned off here, so a slot
		// should be reset with Parse(null) first, as OpenEncounterDialog does.
		switch(memberInfo.Gender)
		{
		case 1:// 男
			empty.gameObject.SetActive(false);
			man.gameObject.SetActive(true);
			break;
		case 2:// 女
			empty.gameObject.SetActive(false);
			woman.gameObject.SetActive(true);
			break;
		default:
			empty.gameObject.SetActive(true);
			break;
		}
	}
}
