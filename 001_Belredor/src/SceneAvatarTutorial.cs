/*
 * Runs the avatar customization step of a tutorial. Start waits for login, fetches the selectable
 * parts, head visibility and the player's character from the server, then builds a Spine avatar
 * and boots five customization components that call back into the public methods here. The shared
 * field partsCategory decides which category ChangeAvatarParts, ChangeAvatarColor and
 * SortAvatarPartsItem work on, and selectParts decides which tab's buttons are shown. One
 * ApiConnect field serves the load, head-visibility and save requests in turn. Saving goes through
 * the decide popup, posts the equipped parts, and changes scene only after a successful response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJSON;

public class SceneAvatarTutorial : NativeBaseScene
{
	// ズーム時のアバターデータ
	const float SCALE_ZOOMIN = 3.5f;
	const float SCALE_ZOOMOUT = 1.75f;
	const float POSITION_Y_ZOOMIN = -195f;
	const float POSITION_Y_ZOOMOUT = 110f;

	[SerializeField]
	private GameObject parentObject;
	[SerializeField]
	private Transform spineRoot;
	[SerializeField] private UILabel avatarPartsNumberLabel;
	[SerializeField] private UILabel avatarPartsNameLabel;
	[SerializeField] private GameObject showHeadOffObj; // 装備表示切替ボタンを表示させるか
	[SerializeField] private GameObject shieldObject; // 武器を出さない場合に盾を装着するか

	[SerializeField, Header("右下のカテゴリ変更部分")]
	private GameObject selectPartsBtn;
	[SerializeField]
	private GameObject selectPartsBtn_gray;
	[SerializeField]
	private GameObject selectColorBtn;
	[SerializeField]
	private GameObject selectColorBtn_gray;

	[SerializeField, Header("ポップアップ関連")]
	private GameObject avatarPopupObj;
	[SerializeField]
	private List<OmModalDialog> avatarPopupList;

	[SerializeField, Header("ズームイン/アウト")]
	private UIButton zoomInButton;
	[SerializeField]
	private UIButton zoomOutButton;

	[SerializeField, Header("カスタマイズ項目関連")]
	private AvatarTutorialBodyColor	bodyColor;
	[SerializeField]
	private AvatarTutorialHair	hair;
	[SerializeField]
	private AvatarTutorialEye	eye;
	[SerializeField]
	private AvatarTutorialMouth	mouth;
	[SerializeField]
	private AvatarTutorialDecorate decorate;

	/// <summary>
	/// Written by OnPartsButton and OnColorButton before they ask the hair or eye component to show
	/// its selection object.
	/// </summary>
	[HideInInspector]
	public SelectType selectType = SelectType.Parts;
	/// <summary>
	/// Active customization tab; drives ChangeCategoryView and which component OnPartsButton and
	/// OnColorButton address. Starts as BodyColor to match the skin list that CreateScene shows.
	/// </summary>
	private SelectParts selectParts = SelectParts.BodyColor;

	/// <summary>
	/// Category edited by ChangeAvatarParts, ChangeAvatarColor and SortAvatarPartsItem. This class
	/// assigns only Skin, Mouth and FaceDeco itself; OnHairButton and OnEyeButton leave it
	/// unchanged, so under those tabs it holds whatever another object wrote to this public field,
	/// or the previous value.
	/// </summary>
	[HideInInspector]
	public Belredor.Avatar.AvatarEquipmentInfo.Category	partsCategory = Belredor.Avatar.AvatarEquipmentInfo.Category.Skin;
	/// <summary>
	/// Handed to the sort popup when it opens, and overwritten only when a sort matches at least
	/// one part.
	/// </summary>
	[HideInInspector]
	public Sort						sortBase = Sort.Date;
	[HideInInspector]
	public Filter						sortFilter = Filter.All;
	
	private Belredor.UnitySpine.SpinePlayerSprite playerSprite;
	/// <summary>
	/// Filled once by LoadAvatarPartsInfo; stays empty if the request fails or carries no part
	/// entries.
	/// </summary>
	private List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo> partsInfoList = new List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo>();
	/// <summary>
	/// Stays null when the response has no self_character, in which case CreateAvatar builds a
	/// default male avatar.
	/// </summary>
	private IDictionary userData;
	private Belredor.Data.PlayerData plData;
	private GameObject tutorialPanel;	// 操作チュートリアルのパネル
	/// <summary>
	/// Set from the server response; if the request fails or has no tutorial key it keeps its
	/// default of false.
	/// </summary>
	private bool isShowHead;
	/// <summary>
	/// Guards OnBackKey until CreateScene has finished.
	/// </summary>
	private bool isInit = false;		// 初期化フラグ
	/// <summary>
	/// Set while saving so the back key is ignored; Co_SaveAvatar clears it again when the save
	/// fails.
	/// </summary>
	private bool isFinished = false;	// 次シーンに遷移フラグ
	/// <summary>
	/// Shared by the load, head-visibility and save coroutines; the latter two replace it with a
	/// fresh instance, and Co_SaveAvatar reads the State of whichever instance SaveAvatarData left
	/// here.
	/// </summary>
	private Torteza.Net.ApiConnect connect = new Torteza.Net.ApiConnect();

	/// <summary>
	/// Color numbers start at 1 and are updated only through SetPartsColorNum.
	/// </summary>
	[HideInInspector]
	public int bodyColorNum = 1;
	[HideInInspector]
	public int hairFrontColorNum = 1;
	[HideInInspector]
	public int hairBackColorNum = 1;
	[HideInInspector]
	public int eyeBrowColorNum = 1;
	[HideInInspector]
	public int eyeColorNum = 1;

	/// <summary>
	/// Values double as indices into avatarPopupList, so that list must hold the Sort, NoneItem and
	/// Save dialogs in this order.
	/// </summary>
	private enum Popup {
		Sort,				// ソート
		NoneItem,			// 項目無し
		Save,				// 保存の確認
	}

	private enum SelectParts {
		BodyColor,
		Hair,
		Eye,
		Mouth,
		Decorate,
	}

	public enum SelectType {
		Parts,
		Color,
	}

	public enum Sort {
		Date,
		Number,
	}

	public enum Filter {
		Male,
		Female,
		Collaborate,
		All,
	}

	private void Start()
	{
		StartCoroutine(CreateScene());
	}

	private IEnumerator CreateScene()
	{
		// Waiting here makes partsInfoList, isShowHead and userData ready before anything below
		// reads them.
		yield return StartCoroutine(LoadAvatarPartsInfo());

		showHeadOffObj.SetActive(!isShowHead);

		// The close callback clears tutorialPanel so OnBackKey stops forwarding the back key to
		// it.
		tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(-7, this.parentObject.transform, ()=>
		{
			tutorialPanel = null;
		});

		// Not awaited, but StartCoroutine runs CreateAvatar up to its first yield at once, so
		// plData and playerSprite are already assigned when the Boot calls below run.
		StartCoroutine(CreateAvatar());

		avatarPartsNumberLabel.gameObject.SetActive(false);
		avatarPartsNameLabel.gameObject.SetActive(false);

		if (bodyColor) {
			bodyColor.Boot(this);
		}
		if (hair) {
			hair.Boot(this);
		}
		if (eye) {
			eye.Boot(this);
		}
		if (mouth) {
			mouth.Boot(this);
		}
		if (decorate) {
			decorate.Boot(this);
		}
		zoomInButton.isEnabled = false;
		zoomOutButton.isEnabled = true;

		bodyColor.SetSkinList();
		ChangeCategoryView();

		// From here on OnBackKey responds.
		isInit = true;
	}

	private IEnumerator CreateAvatar()
	{
		//アバター生成
		plData = new Belredor.Data.PlayerData();
		// Without a self_character entry the avatar falls back to a man with the avatar series
		// loaded by that call.
		if (userData == null){
			plData.Sex = Belredor.Data.PlayerData.PlayerSex.Man;
			plData.LoadAvatarSeries("j00001");
		}else{
			plData.Parse(userData);
		}

		playerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(plData, spineRoot);
		shieldObject.SetActive(false);

		// Kept hidden until the avatar reports it is built, then shown with edit parts on, weapon
		// off and the head per isShowHead.
		playerSprite.SetVisible(false);

		while (playerSprite.IsDoneAvatar() == false) {
			yield return null;
		}

		playerSprite.SetEditPartsVisible((true));
		playerSprite.SetVisibleWeapon(false);
		playerSprite.SetVisibleHead(isShowHead);
		playerSprite.SetVisible(true);
	}

	/// <summary>
	/// プレイヤーデータを取得
	/// </summary>
	public Belredor.Data.PlayerData GetPlayerData()
	{
		// Depends on playerSprite, which CreateScene assigns through CreateAvatar.
		return playerSprite.GetPlayerData();
	}

	/// <summary>
	/// アバターの変更が完了したか
	/// </summary>
	public bool AvatarChangeIsDone()
	{
		return playerSprite.IsDoneAvatar();
	}

	/// <summary>
	/// カテゴリ変更時のボタン表示切替
	/// </summary>
	private void ChangeCategoryView()
	{
		// Hides all four buttons, then shows a set per tab: BodyColor shows only the gray parts
		// button, Mouth and Decorate only the gray color button, Hair and Eye both active buttons.
		selectPartsBtn_gray.gameObject.SetActive(false);
		selectColorBtn_gray.gameObject.SetActive(false);
		selectPartsBtn.SetActive(false);
		selectColorBtn.SetActive(false);

		if (selectParts == SelectParts.BodyColor) {
			selectPartsBtn_gray.gameObject.SetActive(true);
		}
		else if (selectParts == SelectParts.Mouth || selectParts == SelectParts.Decorate)
		{
			selectColorBtn_gray.gameObject.SetActive(true);
		}
		else
		{
			selectPartsBtn.SetActive(true);
			selectColorBtn.SetActive(true);
		}
	}

	/// <summary>
	/// パーツ名を変更する
	/// </summary>
	private void AvatarPartsNameChange(int num)
	{
		// Skin parts show no labels. Otherwise the id is zero-padded to five digits, so 42 gives
		// "No.00042", and the name comes from the global parameter table, with an empty string
		// when no name is found.
		if (partsCategory == Belredor.Avatar.AvatarEquipmentInfo.Category.Skin)
		{
			avatarPartsNumberLabel.gameObject.SetActive(false);
			avatarPartsNameLabel.gameObject.SetActive(false);
		}
		else
		{
			avatarPartsNumberLabel.gameObject.SetActive(true);
			avatarPartsNameLabel.gameObject.SetActive(true);
			avatarPartsNumberLabel.text = "No."+string.Format("{0:00000}", num);

			string tmpStr = OmGlobalValues.GetInstance().GetParamNameById( OmGlobalValues.ParamType.AvatarBody, num.ToString());
			if ( string.IsNullOrEmpty(tmpStr))
				tmpStr = "";
			avatarPartsNameLabel.text = tmpStr;
		}
	}

	/// <summary>
	/// Does not change label visibility; with the default num of 0 the number label reads
	/// "No.00000".
	/// </summary>
	private void AvatarPartsNameChange_ManageId(string partsName, int num = 0)
	{
		avatarPartsNumberLabel.text = "No."+string.Format("{0:00000}", num);
		avatarPartsNameLabel.text = partsName;
	}
	/// <summary>
	/// 各パーツ情報を返す
	/// </summary>
	public List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo> GetPartsInfoList(Belredor.Avatar.AvatarEquipmentInfo.Category category)
	{
		if (partsInfoList != null)
		{
			// Returns a new list on each call, empty when no part has that category. The null
			// branch would only run if partsInfoList were null, and the shown code never sets it
			// to null.
			return partsInfoList.FindAll(x => x.GetCategory() == category).ToList();
		}
		return null;
	}

	/// <summary>
	/// プレイヤーの性別を返す
	/// </summary>
	public Belredor.Data.PlayerData.PlayerSex GetPlayerGender()
	{
		// plData is created in CreateAvatar, so this is valid once CreateScene has begun.
		return plData.Sex;
	}

	private IEnumerator Co_SaveAvatar()
	{
		// Set before the request so back-key presses are ignored while the save is in flight.
		isFinished = true;
		
		yield return StartCoroutine(SaveAvatarData());

		// A null connect or a non-success state leaves the player in this scene able to save
		// again.
		if (connect == null || connect.State != Torteza.Net.ApiConnect.STATE_SUCCESS) {
			isFinished = false;
			yield break;
		}

		// The white-out fade runs after SaveAvatarData has returned, and the scene changes in the
		// fade callback. A failed save leaves the scene open.
		GameManager.EndFade();
		GameManager.PlayFade(GameManager.Fade.WhiteOut, 0.15f, () =>
		                     {
			//世代交代チュートリアルに戻る
			GameManager.ChangeScene(GameManager.Scene.ChangeGenerationTutorial2, GameManager.Fade.None, 0.5f, 0f);
		});
	}

	//装備表示切替ボタン
	public void OnHeadOffButton()
	{
		// The callback runs after the request whether it succeeded or not; on failure isShowHead
		// is unchanged, so the button and sprite are simply re-applied to the old state.
		StartCoroutine(SetHeadEquipViewing(()=>
	         {
				showHeadOffObj.SetActive(!isShowHead);
				playerSprite.SetEditPartsVisible((true));
				playerSprite.SetVisibleHead(isShowHead);
			}));
	}

	//決定押下
	public void OnAvatarDecideButton()
	{
		CallPopup(Popup.Save);
	}
	//パーツソート押下
	public void OnAvatarPartsSortButton()
	{
		CallPopup(Popup.Sort);
	}
	//拡大押下
	public void OnAvatarZoomInButton()
	{
		// Scale and Y offset move together so the enlarged avatar stays framed; only one of the
		// two zoom buttons is enabled at a time.
		this.spineRoot.transform.localScale = new Vector3 (SCALE_ZOOMIN,SCALE_ZOOMIN, 1f);
		this.spineRoot.transform.localPosition = new Vector3 (0f,POSITION_Y_ZOOMIN, 0f);
		zoomInButton.isEnabled = false;
		zoomOutButton.isEnabled = true;
	}
	//縮小押下
	public void OnAvatarZoomOutButton()
	{
		this.spineRoot.transform.localScale = new Vector3 (SCALE_ZOOMOUT, SCALE_ZOOMOUT, 1f);
		this.spineRoot.transform.localPosition = new Vector3 (0f, POSITION_Y_ZOOMOUT, 0f);
		zoomInButton.isEnabled = true;
		zoomOutButton.isEnabled = false;
	}

	/// <summary>
	/// ボディ色変更を押下
	/// </summary>
	public void OnBodyColorButton()
	{
		//ボディカラー変更でなければカテゴリを変更
		if(selectParts != SelectParts.BodyColor)
		{
			// Acts only when switching from another tab, so pressing the active tab again does not
			// rebuild the skin list.
			selectParts			= SelectParts.BodyColor;
			partsCategory		= Belredor.Avatar.AvatarEquipmentInfo.Category.Skin;
			bodyColor.SetSkinList();
			ChangeCategoryView();
		}
	}

	/// <summary>
	/// 髪型変更を押下
	/// </summary>
	public void OnHairButton()
	{
		//髪型変更でなければカテゴリを変更
		if (selectParts != SelectParts.Hair)
		{
			// Unlike the body, mouth and decorate buttons, this and OnEyeButton reset the
			// component and refresh the buttons even when the tab is already selected.
			selectParts			= SelectParts.Hair;
		}
		hair.ShowReset();
		ChangeCategoryView();
	}

	/// <summary>
	/// 目型変更を押下
	/// </summary>
	public void OnEyeButton()
	{
		//目型変更でなければカテゴリを変更
		if (selectParts != SelectParts.Eye)
		{
			selectParts			= SelectParts.Eye;
		}
		eye.ShowReset();
		ChangeCategoryView();
	}

	/// <summary>
	/// 口型変更を押下
	/// </summary>
	public void OnMouthButton()
	{
		//口型変更でなければカテゴリを変更
		if(selectParts != SelectParts.Mouth)
		{
			selectParts			= SelectParts.Mouth;
			partsCategory		= Belredor.Avatar.AvatarEquipmentInfo.Category.Mouth;
			mouth.SetMouthList();
			ChangeCategoryView();
		}
	}

	/// <summary>
	/// 装飾変更を押下
	/// </summary>
	public void OnDecorateButton()
	{
		//装飾変更でなければカテゴリを変更
		if(selectParts != SelectParts.Decorate)
		{
			selectParts			= SelectParts.Decorate;
			partsCategory		= Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco;
			decorate.SetDecorateList();
			ChangeCategoryView();
		}
	}

	/// <summary>
	/// パーツ変更から押下
	/// </summary>
	public void OnPartsButton()
	{
		// Only the hair and eye tabs have separate parts and color views; under other tabs only
		// selectType changes.
		selectType = SelectType.Parts;

		switch (selectParts) {
		case SelectParts.Hair:
			hair.ShowSelectObject();
			break;
		case SelectParts.Eye:
			eye.ShowSelectObject();
			break;
		}
	}

	/// <summary>
	/// 色変更から押下
	/// </summary>
	public void OnColorButton()
	{
		selectType = SelectType.Color;

		switch (selectParts) {
		case SelectParts.Hair:
			hair.ShowSelectObject();
			break;
		case SelectParts.Eye:
			eye.ShowSelectObject();
			break;
		}
	}

	/// <summary>
	/// ポップアップ表示中なら閉じる
	/// </summary>
	private bool OpenPopupCheck(){
		//ポップアップ表示中なら閉じる
		bool bRet = false;
		// Closes at most one popup per back press, the first in list order whose isBackKey is
		// true; returns false when none matched.
		foreach (var popup in avatarPopupList) {
			if (popup.isBackKey()) {
				popup.Close(null);
				return true;
			}
		}
		return bRet;
	}

	//Backキーを押されたらチュートリアルをreturn
	//ポップアップが開かれてたら、ポップアップを閉じる
	public override void OnBackKey()
	{
		// Priority order: ignore during startup or saving, then answer the tutorial panel, then
		// close an open popup, and only then fall through to the base scene's handling.
		if ( isInit == false || isFinished == true)
			return;
		
		if(tutorialPanel != null){
			OmModalDialog popup = tutorialPanel.GetComponent<OmModalDialog>();
			if(popup != null && popup.isBackKey()){
				popup.OnSelectedYes();
				return;
			}
		}

		if(!OpenPopupCheck()){
			base.OnBackKey();
		}
	}

	/// <summary>
	/// アバター編集用のデータを受信
	/// </summary>
	private IEnumerator LoadAvatarPartsInfo()
	{
		// 認証完了まで待機
		while( Account.Controller.IsLogon() == false)
		{
			yield return null;
		}

		connect.Init( Web.ApiUrl.API_ID.TUTOTIAL_GEN_AVATAR,true);
		connect.Start(true, true);

		GameManager.OpenIndicator();
		
		while (connect.IsDone == false) {
			yield return null;
		}
		
		if (connect.State == Torteza.Net.ApiConnect.STATE_SUCCESS) {
			string jsonStr = connect.ResponseJson;
			// Expects tutorial.user_avatar_body to map string keys to part dictionaries; each
			// field is parsed with int.Parse, which throws on a non-integer value.
			IDictionary data = (IDictionary)Json.Deserialize(jsonStr);
			if (data != null) {
				IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
				if (dic != null) {

					if(dic.Contains("tutorial")){
						IDictionary tutorialDic = dic["tutorial"] as IDictionary;

						if(tutorialDic.Contains("user_avatar_body")){
							IDictionary userDic = tutorialDic["user_avatar_body"] as IDictionary;
							if(userDic != null){
								foreach(string partsStr in userDic.Keys){
									IDictionary partsInfo = userDic[partsStr] as IDictionary;

									List<int> colorList = new List<int>();
									IDictionary colorDic = partsInfo["colors"] as IDictionary;
									// A part with no colors entry, or an empty one, gets the
									// single color 1.
									if(colorDic!=null && colorDic.Count > 0)
									{
										foreach(string colorStr in colorDic.Keys){
											colorList.Add( int.Parse(colorDic[colorStr].ToString()));
										}
									}else{
										colorList.Add(1);
									}
									Belredor.Avatar.AvatarEquipmentInfo.PartsInfo loadPartsInfo = new Belredor.Avatar.AvatarEquipmentInfo.PartsInfo();
									loadPartsInfo.SetPartsInfoData(
										int.Parse(partsInfo["id"].ToString()),
										partsInfo["created_at"].ToString(),
										int.Parse(partsInfo["type"].ToString()),
										int.Parse(partsInfo["rarity"].ToString()),
										int.Parse(partsInfo["gender"].ToString()),
										int.Parse(partsInfo["img_icon_id"].ToString()),
										int.Parse(partsInfo["avatar_theme_id"].ToString()),
										colorList,
										partsInfo["mng_id"].ToString()
										);

									partsInfoList.Add(loadPartsInfo);
								}
							}
						}
						// A visible_head of 1 shows the head, any other integer hides it, and a
						// missing key shows it.
						if(tutorialDic.Contains("visible_head") ){
							isShowHead = int.Parse(tutorialDic["visible_head"].ToString()) == 1 ? true : false;
						}else{
							isShowHead = true;
						}			
						if(tutorialDic.Contains("self_character") ){
							userData = tutorialDic["self_character"] as IDictionary;
						}
					}
				}
			}
		}
		
		// Reached on success and on failure alike, so the indicator always closes.
		GameManager.CloseIndicator();
	}

	/// <summary>
	/// アバター情報を保存する
	/// </summary>
	private IEnumerator SaveAvatarData()
	{
		// 認証完了まで待機
		while( Account.Controller.IsLogon() == false)
		{
			yield return null;
		}

		if ( connect != null) {
			connect = null;
		}

		Belredor.Avatar.AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
		
		List<int> type = new List<int>();
		List<int> avatar_id = new List<int>();
		List<int> color = new List<int>();
		
		// Walks categories 5 through 11 and sends only the occupied ones as three parallel arrays
		// where index k of type, avatar_id and color describe the same part; for example, parts
		// only in categories 5 and 7 give type = [5, 7].
		const int startCategory = 5;
		
		for (int i = startCategory; i < 12; ++i)
		{
			Belredor.Avatar.AvatarEquipmentInfo.PartsInfo partsInfo = avatarInfo.GetCategoryParts((Belredor.Avatar.AvatarEquipmentInfo.Category)i);
			if (partsInfo != null)
			{
				type.Add(i);
				avatar_id.Add(partsInfo.GetPartsId());
				color.Add(partsInfo.GetColorNumber());
			}
		}
		
		connect = new Torteza.Net.ApiConnect();
		connect.Init(Web.ApiUrl.API_ID.TUTOTIAL_GEN_AVATAR_SAVE, true);
		// 1はチュートリアルのアバター保存を意味すする数字
		connect.AddPostParam("set_type", 1);
		connect.AddPostParam("type",type.ToArray());
		connect.AddPostParam("avatar_id",avatar_id.ToArray());
		connect.AddPostParam("color", color.ToArray());
		connect.Start(true, true);
		
		GameManager.OpenIndicator();
		
		while (connect.IsDone == false) {
			yield return null;
		}
		
		// The caller checks connect.State afterwards; nothing here reacts to failure.
		GameManager.CloseIndicator();
		yield return null;
	}

	/// <summary>
	/// 装備表示変更
	/// </summary>
	private IEnumerator SetHeadEquipViewing(System.Action callback)
	{
		// 認証完了まで待機
		while( Account.Controller.IsLogon() == false)
		{
			yield return null;
		}
		
		if ( connect != null) {
			connect = null;
		}

		// Sends the inverse of the current state, so a shown head posts 0 and a hidden one posts
		// 1, matching the flip applied below on success.
		int index = isShowHead?0:1;
		connect = new Torteza.Net.ApiConnect();
		connect.Init( Web.ApiUrl.API_ID.HEAD_EQUIP_VIEW_SETTING, true);

		connect.AddPostParam("visible", index);
		
		connect.Start(true, true);
		
		GameManager.OpenIndicator();
		
		while (connect.IsDone == false) {
			yield return null;
		}

		// Only a successful response flips isShowHead; the callback runs in both branches so the
		// UI is re-synced either way.
		if (connect.State == Torteza.Net.ApiConnect.STATE_SUCCESS) {
			if (isShowHead) {
				isShowHead = false;
			} else {
				isShowHead = true;
			}
			if(callback!=null){
				callback();
			}
		}else{
			if(callback!=null){
				callback();
			}
		}
		
		GameManager.CloseIndicator();	
		yield return null;
	}

	/// <summary>
	/// アバターのパーツを変更する
	/// 下記は3Dモデルを変更する場合に限り使用する事。
	/// マネージIDが絡むパーツは下部にあるChangeAvatarParts(string manageId, int colorNumber)
	/// を使用する
	/// </summary>
	public void ChangeAvatarParts(Belredor.Avatar.AvatarEquipmentInfo.PartsInfo info, int colorNumber)
	{
		// Does nothing before playerSprite exists. The old part in partsCategory is removed before
		// the new one is added, so the category holds a single part; Category.None and an empty
		// manage id mean the part comes from info.
		if (playerSprite != null)
		{
			Belredor.Avatar.AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			
			Belredor.Avatar.AvatarEquipmentInfo.PartsInfo checkPartInfo = avatarInfo.GetCategoryParts(partsCategory);
			//髪パーツは被りチェックをしない
			
			avatarInfo.RemoveCategoryParts(partsCategory);
			avatarInfo.AddCategoryPartsFace(info, colorNumber, Belredor.Avatar.AvatarEquipmentInfo.Category.None ,"");
			
			SetPartsColorNum(partsCategory, colorNumber);
			AvatarPartsNameChange(info.GetPartsId());
			
			playerSprite.ReloadAvatar();
		}
	}
	
	public void ChangeAvatarParts(string manageId, int colorNumber)
	{
		if (playerSprite != null)
		{
			Belredor.Avatar.AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			
			Belredor.Avatar.AvatarEquipmentInfo.PartsInfo checkPartInfo = avatarInfo.GetCategoryParts(partsCategory);
			//髪パーツは被りチェックをしない
			
			avatarInfo.RemoveCategoryParts(partsCategory);
			// Here the part is described only by the category and manage id, with null info. The
			// labels get a localized word and number 0, so the number reads "No.00000".
			avatarInfo.AddCategoryPartsFace(null, colorNumber, partsCategory, manageId);
			
			SetPartsColorNum(partsCategory, colorNumber);
			AvatarPartsNameChange_ManageId(Torteza.Localize.GetWord("avatar_parts_none_decorate"));
			
			playerSprite.ReloadAvatar();
		}
	}

	/// <summary>
	/// アバターのパーツの色を変更する
	/// </summary>
	public void ChangeAvatarColor(int colorNumber)
	{
		if (playerSprite != null)
		{
			Belredor.Avatar.AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			
			// No-op when the current category is empty; otherwise the same part is re-added with
			// the new color number.
			Belredor.Avatar.AvatarEquipmentInfo.PartsInfo partsInfo = avatarInfo.GetCategoryParts(partsCategory);
			
			if (partsInfo == null) {
				return;
			}
			string managerId = partsInfo.GetManageId();
			
			avatarInfo.RemoveCategoryParts(partsCategory);
			avatarInfo.AddCategoryPartsFace(partsInfo, colorNumber, Belredor.Avatar.AvatarEquipmentInfo.Category.None ,"");

			SetPartsColorNum(partsCategory, colorNumber);
			
			playerSprite.ReloadAvatar();
		}
	}

	/// <summary>
	/// 顔装飾の削除
	/// </summary>
	public void ChangeAvatarFaceDecoRemove()
	{
		if (playerSprite != null)
		{
			// Always clears FaceDeco regardless of partsCategory, and leaves the labels and stored
			// color numbers untouched.
			Belredor.Avatar.AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			avatarInfo.RemoveCategoryParts(Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco);

			playerSprite.ReloadAvatar();
		}
	}

	/// <summary>
	/// パーツ別に色の番号(チップのA,B,C)を保存する
	/// </summary>
	private void SetPartsColorNum(Belredor.Avatar.AvatarEquipmentInfo.Category category, int colorNum)
	{
		// Only these five categories keep a stored color number; Mouth, FaceDeco and any other
		// category fall through without effect.
		switch (category) {
		case Belredor.Avatar.AvatarEquipmentInfo.Category.Skin:
			this.bodyColorNum = colorNum;
			break;
		case Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront:
			this.hairFrontColorNum = colorNum;
			break;
		case Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle:
			this.hairBackColorNum = colorNum;
			break;
		case Belredor.Avatar.AvatarEquipmentInfo.Category.EyeBrow:
			this.eyeBrowColorNum = colorNum;
			break;
		case Belredor.Avatar.AvatarEquipmentInfo.Category.Eye:
			this.eyeColorNum = colorNum;
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// ボタンが押された時にポップアップを呼び出す
	/// </summary>
	private void CallPopup(Popup category)
	{
		// The sort popup is booted with the current sort settings and reports back through
		// SortAvatarPartsItem; the save popup reports through SaveAvatar.
		switch (category) {
		case Popup.Sort:
			avatarPopupList[(int)Popup.Sort].OpenDefaultOnClose();
			AvatarTutorialSortPopup _Script = avatarPopupList[(int)Popup.Sort].GetComponent<AvatarTutorialSortPopup>();
			if (_Script != null) {
				_Script.Boot(this, sortBase, sortFilter);
				_Script.callbackDecide = SortAvatarPartsItem;
			}
			break;
		case Popup.NoneItem:
			avatarPopupList[(int)Popup.NoneItem].OpenDefault(null, null, null, true);
			break;
		case Popup.Save:
			avatarPopupList[(int)Popup.Save].OpenDefaultOnClose();
			AvatarTutorialDecidePopup	decidePopup = avatarPopupList[(int)Popup.Save].GetComponent<AvatarTutorialDecidePopup>();
			if (decidePopup != null) {
				decidePopup.callbackDecide = SaveAvatar;
			}
			break;
		}
	}

	private void SortAvatarPartsItem(Sort _sort, Filter _filter)
	{
		List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo> tmpParts = new List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo>();
		List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo> resultParts = new List<Belredor.Avatar.AvatarEquipmentInfo.PartsInfo>();

		// A partsCategory outside these seven leaves tmpParts empty, which ends in the NoneItem
		// popup.
		switch (partsCategory) {
		case Belredor.Avatar.AvatarEquipmentInfo.Category.Skin:
			tmpParts	= partsInfoList.FindAll(x => x.GetCategory() == Belredor.Avatar.AvatarEquipmentInfo.Category.Skin);
			break;
			
		case Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront:
			tmpParts	= partsInfoList.FindAll(x => x.GetCategory() == Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront);
			break;
			
		case Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle:
			tmpParts	= partsInfoList.FindAll(x => x.GetCategory() == Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle);
			break;
			
		case Belredor.Avatar.AvatarEquipmentInfo.Category.EyeBrow:
			tmpParts	= partsInfoList.FindAll(x => x.GetCategory() == Belredor.Avatar.AvatarEquipmentInfo.Category.EyeBrow);
			break;
			
		case Belredor.Avatar.AvatarEquipmentInfo.Category.Eye:
			tmpParts	= partsInfoList.FindAll(x => x.GetCategory() == Belredor.Avatar.AvatarEquipmentInfo.Category.Eye);
			break;
			
		case Belredor.Avatar.AvatarEquipmentInfo.Category.Mouth:
			tmpParts	= partsInfoList.FindAll(x => x.GetCategory() == Belredor.Avatar.AvatarEquipmentInfo.Category.Mouth);
			break;
			
		case Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco:
			tmpParts	= partsInfoList.FindAll(x => x.GetCategory() == Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco);
			break;
		}
		
		if (_filter != Filter.All) {
			switch (_filter) {
			case Filter.Male:
				// Parts whose gender is 0 are kept under both the Male and Female filters.
				resultParts	= tmpParts.FindAll(x => x.GetGender() == 0 || x.GetGender() == Belredor.Data.PlayerData.PlayerSex.Man);
				break;
				
			case Filter.Female:
				resultParts	= tmpParts.FindAll(x => x.GetGender() == 0 || x.GetGender() == Belredor.Data.PlayerData.PlayerSex.Woman);
				break;
				
			case Filter.Collaborate:
				resultParts	= tmpParts.FindAll(x => x.IsCollaborate());
				break;
			}
			
		} else {
			resultParts	= tmpParts;
		}
		
		// resultParts only decides whether anything matches. With no match the NoneItem popup
		// opens over the still-open sort popup and the stored settings stay as they were;
		// otherwise the new settings are stored before the component rebuilds its list, and Skin
		// gets no rebuild.
		if (resultParts.Count <= 0) {
			CallPopup(Popup.NoneItem);
		} else {
			avatarPopupList[(int)Popup.Sort].Close(null);

			sortBase = _sort;
			sortFilter = _filter;

			//髪型
			switch (partsCategory) {
			case Belredor.Avatar.AvatarEquipmentInfo.Category.HairFront:
			case Belredor.Avatar.AvatarEquipmentInfo.Category.HairStyle:
				hair.UpdateHairList();
				break;

			case Belredor.Avatar.AvatarEquipmentInfo.Category.EyeBrow:
			case Belredor.Avatar.AvatarEquipmentInfo.Category.Eye:
				eye.UpdateEyeList();
				break;

			case Belredor.Avatar.AvatarEquipmentInfo.Category.Mouth:
				mouth.SetMouthList();
				break;

			case Belredor.Avatar.AvatarEquipmentInfo.Category.FaceDeco:
				decorate.SetDecorateList();
				break;
			}
		}
	}

	private void SaveAvatar()
	{
		// Runs as the decide popup's callback, so saving starts only after the player confirms.
		StartCoroutine(Co_SaveAvatar());
	}
}
