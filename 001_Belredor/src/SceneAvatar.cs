/*
 * Runs an avatar face-editing screen. It fetches the owned parts catalog from the server and
 * builds a Spine avatar from a clone of the player's data. Five sub-panels (body color, hair, eye,
 * mouth, decoration) then swap parts and colors on that clone. Every server request is a coroutine
 * that waits on the shared isConnecting flag and then uses the single connect field, so requests
 * run one at a time. Edits set isNoneSave, which makes leaving ask for confirmation. Saving sends
 * the edited categories to the server and, for a normal save, copies them into the global player
 * data; popups are reached by casting the Popup enum to an index into avatarPopupList.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belredor.Avatar;
using Belredor.UnitySpine;
using Belredor.Data;
using Web;
using MiniJSON;
using Torteza;
using Torteza.Net;

public class SceneAvatar : NativeBaseScene {

	[SerializeField]
	private GameObject parentCamera;

	[SerializeField]
	private Transform spineRoot;

	[SerializeField]
	private UILabel avatarPartsNumberLabel;
	[SerializeField]
	private UILabel avatarPartsNameLabel;
	[SerializeField]
	private UIButton avatarUndoButton;

	[SerializeField]
	private GameObject showHeadOffObj;
    [SerializeField]
    private GameObject shieldObject;

	[Header("ズームインとズームアウト")]
	[SerializeField]
	private UIButton zoomInButton;
	[SerializeField]
	private UIButton zoomOutButton;
	/// <summary>
	/// Zooming in scales spineRoot to 3.5 and moves it to y -195. Zooming out halves the scale to
	/// 1.75 and moves it to y 110. Which of the two zoom buttons is disabled shows the current
	/// mode.
	/// </summary>
	const float SCALE_ZOOMIN = 3.5f;
	const float SCALE_ZOOMOUT = 1.75f;
	const float POSITION_Y_ZOOMIN = -195f;
	const float POSITION_Y_ZOOMOUT = 110f;
	bool isZoomIn = true;

	[Header("右下のカテゴリ変更部分")]
	[SerializeField]
	private GameObject selectPartsBtn;
	[SerializeField]
	private GameObject selectPartsBtn_gray;
	[SerializeField]
	private GameObject selectColorBtn;
	[SerializeField]
	private GameObject selectColorBtn_gray;

    public enum SelectType {
        Parts,
        Color,
    }
    /// <summary>
    /// Set by OnPartsButton and OnColorButton before the hair or eye panel is refreshed.
    /// </summary>
    [HideInInspector]
    public SelectType selectType;

    /// <summary>
    /// Tracks which sub-panel is active; ChangeCategoryView reads it to pick which category buttons
    /// to show.
    /// </summary>
    enum SelectParts {
        BodyColor,
        Hair,
        Eye,
        Mouth,
        Decorate,
    }
    SelectParts selectParts;

    [HideInInspector]
    public AvatarEquipmentInfo.Category partsCategory = AvatarEquipmentInfo.Category.Skin;

    public enum Sort {
        Date,
        Number,
    }
    [HideInInspector]
    public Sort sortBase;

	public enum Filter {
		Male,
		Female,
		Collaborate,
		All,
	}
	[HideInInspector]
    public Filter sortFilter = Filter.All;

    [Header("ポップアップ関連")]
    [SerializeField]
    private GameObject avatarPopupObj;
    /// <summary>
    /// CallPopup and the callbacks index avatarPopupList with (int)Popup. The serialized list must
    /// therefore follow this enum's order and hold at least 14 dialogs.
    /// </summary>
    enum Popup {
        Sort,
        Menu,
        NoneItem,
        Omakase,
        Default,
        DefaultError,
        FavoriteNone,
        Favorite,
        LoadAvatar,
        FavoriteSet,
        FavoriteCheck,
        Save,
        SaveNone,
        AvatarHold,
    }
    [SerializeField]
    private List<OmModalDialog> avatarPopupList;

    [Header("カスタマイズ項目関連")]
    [SerializeField]
    private SceneAvatarBodyColor bodyColor;
    [SerializeField]
    private SceneAvatarHair hair;
    [SerializeField]
    private SceneAvatarEye eye;
    [SerializeField]
    private SceneAvatarMouth mouth;
    [SerializeField]
    private SceneAvatarDecorate decorate;

    //呼ばれたシーンのenum
    [HideInInspector]
    public GameManager.Scene beforeScene;

    /// <summary>
    /// Filled from default_gender in the parts-list response. OnDefaultButton offers the default
    /// look only when this equals the player's sex.
    /// </summary>
    PlayerData.PlayerSex defaultGender = PlayerData.PlayerSex.Man;
    PlayerData plData;

    /// <summary>
    /// Places the shared header and footer under the scene camera, hides the part number and name
    /// labels until a part is picked, picks the music, and starts loading.
    /// </summary>
    void Start() {
        AttachHeaderObject(parentCamera.transform);
        AttachFooterObject(parentCamera.transform);

        Header.GetInstance().SetPanelDepth(1);
        Footer.GetInstance().SetPanelDepth(1);

        avatarPartsNumberLabel.gameObject.SetActive(false);
        avatarPartsNameLabel.gameObject.SetActive(false);

        // A propose gauge from 60 to 70 inclusive plays ID_03; any other value, such as 59 or 71,
        // plays ID_02.
        if (Header.GetInstance().GetProposeGeuge() >= 60 && Header.GetInstance().GetProposeGeuge() <= 70) {
        	Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_03);
        } else {
        	Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_02);
        }

        StartCoroutine(LoadInfo());

    }

	/// <summary>
	/// Waits for any global connection to end, then loads the parts catalog before anything else.
	/// isShowHead and the catalog come from that response, so the head toggle and the sub-panels
	/// must wait for it.
	/// </summary>
	IEnumerator LoadInfo() {
		while (GameManager.IsConnectingArrive()) {
			yield return null;
		}
        yield return StartCoroutine (LoadAvatarPartsInfo());
        showHeadOffObj.SetActive(!isShowHead);

        //アバター生成
        StartCoroutine(CreateAvatar());
        shieldObject.SetActive(false);

		bodyColor.Boot(this);
		hair.Boot(this);
		eye.Boot(this);
		mouth.Boot(this);
		decorate.Boot(this);

        // The screen opens in the zoomed-in state, so only zoom-out is clickable.
        zoomInButton.isEnabled = false;
        zoomOutButton.isEnabled = true;

        bodyColor.SetSkinList();
        // Undo stays disabled until lastChangeCategory, lastChangeManageId and lastChangeColorNum
        // all hold a change.
        avatarUndoButton.isEnabled = false;

        ChangeCategoryView();
        yield break;
	}

	private Belredor.UnitySpine.SpinePlayerSprite playerSprite;

	/// <summary>
	/// Edits a clone, so the global player data changes only through UpdateUserAvatarFace after a
	/// successful normal save. The sprite stays hidden until the avatar finishes building. Then
	/// weapon and head visibility are set and the per-category color caches are seeded.
	/// </summary>
	IEnumerator CreateAvatar() {
		plData = OmGlobalValues.GetInstance().GetMyselfPlayerData().Clone();

		playerSprite = SpinePlayerSprite.Create(plData, spineRoot);
		playerSprite.SetVisible(false);

		while (!playerSprite.IsDoneAvatar()) {
			yield return null;
		}

		playerSprite.SetEditPartsVisible(true);
		playerSprite.SetVisibleWeapon(false);
		playerSprite.SetVisibleHead(isShowHead);

        playerSprite.SetVisible(true);

        SetPartsDefaultColorNum();

        yield break;
	}

    /// <summary>
    /// Returns a new list of catalog parts in the given category; it is empty when nothing matches.
    /// </summary>
    public List<AvatarEquipmentInfo.PartsInfo> GetPartsInfoList(AvatarEquipmentInfo.Category category) {
		if (partsInfoList != null) {
			return partsInfoList.FindAll(x => x.GetCategory() == category).ToList();
		}

		return null;
	}

    public List<AvatarEquipmentInfo.PartsInfo> GetAvatarPartsList(AvatarEquipmentInfo.Category category) {
		List<AvatarEquipmentInfo.PartsInfo> tmpList = new List<AvatarEquipmentInfo.PartsInfo>();

		return tmpList;
	}

	/// <summary>
	/// Returns the data the sprite is rendering, which is the edited copy and not the global player
	/// data.
	/// </summary>
	public PlayerData GetPlayerData() {
        return playerSprite.GetPlayerData();
	}

	public bool AvatarChangeIsDone() {
		return playerSprite.IsDoneAvatar();
	}

	/// <summary>
	/// Fades to white over one second, then switches to the DebugMenu scene.
	/// </summary>
	public void OnEndScene() {
        GameManager.PlayFade(GameManager.Fade.WhiteOut, 1.0f, OnEndFade);
	}

	public void OnEndFade() {
		GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0.0f, true);
	}

	/// <summary>
	/// Hides all four buttons, then shows one of three layouts. Body color shows only the gray
	/// parts button, mouth and decoration show only the gray color button, and hair and eye show
	/// both active buttons.
	/// </summary>
	void ChangeCategoryView() {
		selectPartsBtn_gray.gameObject.SetActive(false);
		selectColorBtn_gray.gameObject.SetActive(false);
		selectPartsBtn.SetActive(false);
		selectColorBtn.SetActive(false);

		if (selectParts == SelectParts.BodyColor) {
			selectPartsBtn_gray.gameObject.SetActive(true);
		} else {
			if (selectParts == SelectParts.Mouth || selectParts == SelectParts.Decorate) {
				selectColorBtn_gray.gameObject.SetActive(true);
			} else {
				selectPartsBtn.SetActive(true);
				selectColorBtn.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Skin parts hide both labels. Any other category shows the id zero-padded to five digits, so
	/// 123 becomes "No.00123", next to its AvatarBody parameter name, or an empty name when none is
	/// found.
	/// </summary>
	void AvatarPartsNameChange(int num) {
		if (partsCategory == AvatarEquipmentInfo.Category.Skin) {
			avatarPartsNumberLabel.gameObject.SetActive(false);
			avatarPartsNameLabel.gameObject.SetActive(false);
		} else {
			avatarPartsNumberLabel.gameObject.SetActive(true);
			avatarPartsNameLabel.gameObject.SetActive(true);

			avatarPartsNumberLabel.text = "No." + string.Format("{0:00000}", num);

			string name = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.AvatarBody, num.ToString());
			if (string.IsNullOrEmpty(name)) {
				name = string.Empty;
			}

			avatarPartsNameLabel.text = name;
		}
	}

	/// <summary>
	/// With the default num of 0 the number label reads "No.00000".
	/// </summary>
	void AvatarPartsNameChange_ManageId(string partsName, int num = 0) {
		avatarPartsNumberLabel.gameObject.SetActive(true);
		avatarPartsNameLabel.gameObject.SetActive(true);

		avatarPartsNumberLabel.text = "No." + string.Format("{0:00000}", num);
		avatarPartsNameLabel.text = partsName;
	}

	void AvatarPresetSetting() {
	}

    #region　アバター保持
    [SerializeField]
    UISprite avatarHoldButton_on;
    /// <summary>
    /// Keeps the sprite's RGB and changes only alpha: fully opaque when the avatar is held,
    /// invisible otherwise.
    /// </summary>
    void ChangeAvaterHoldButton () {
        var holdtxt = avatarHoldButton_on.color;

        if (isAvatarHold) {
            holdtxt.a = 1.0f;
        } else {
            holdtxt.a = 0f;
        }
        
        avatarHoldButton_on.color = holdtxt;
    }

    /// <summary>
    /// Runs after a successful type 1 save. It copies each category from 5 to 11 that the edited
    /// avatar has into the global player data, replacing that category there. Categories absent
    /// from the edited avatar stay as they were globally.
    /// </summary>
    void UpdateUserAvatarFace () {
        //顔の服を持ってくる
        var currentAvatarInfo = playerSprite.GetPlayerData().avatarInfo;

        int startCategory = 5;
        for (int i = startCategory; i < 12; i++) {
            AvatarEquipmentInfo.PartsInfo info = currentAvatarInfo.GetCategoryParts((AvatarEquipmentInfo.Category)i);
            if (info != null) {
                AvatarEquipmentInfo currentInfo = OmGlobalValues.GetInstance().GetMyselfPlayerData().avatarInfo;
                if (currentInfo != null) {
                    currentInfo.RemoveCategoryParts(info.GetCategory());
                    currentInfo.AddCategoryPartsFace(info, info.GetColorNumber(), AvatarEquipmentInfo.Category.None, string.Empty);
                }
            }
        }
    }

    #endregion　
    //戻る
    public void OnBackButton() {
		// Unsaved edits open the SaveNone popup, whose confirm leaves without saving; with no
		// edits the scene is left at once.
		if (isNoneSave) {
			CallPopup(Popup.SaveNone);
		} else {
			GoToNextScene();
		}
	}

	//頭オフボタン
	[HideInInspector]
	public bool isShowHead;
	/// <summary>
	/// The head flag is flipped only when the server call succeeds. The callback runs either way,
	/// so the marker and sprite are set from whatever isShowHead ends up being.
	/// </summary>
	public void OnHeadOffButton() {
		StartCoroutine(
			SetHeadEquipViewing(
				delegate () {
					showHeadOffObj.SetActive(!isShowHead);

					playerSprite.SetEditPartsVisible(true);
					playerSprite.SetVisibleHead(isShowHead);
				}
			)
		);
	}

    //鉛筆アイコンボタン
    bool isAvatarHold;
    /// <summary>
    /// Holding first asks for confirmation, and AvatarHoldDecide sets the flag. Releasing clears
    /// the flag here and then sends it; SetAvatarHold puts the flag back if the request fails.
    /// </summary>
    public void OnAvatarHoldButton() {
        if (!isAvatarHold) {
            CallPopup(Popup.AvatarHold);
        } else {
            isAvatarHold = false;
            StartCoroutine(SetAvatarHold());
        }
	}

	//メニューボタン
	public void OnAvatarMenuButton() {
		CallPopup(Popup.Menu);
	}

	//○ボタン
	public void OnAvatarDecideButton() {
		CallPopup(Popup.Save);
	}

	//戻るボタン
	public void OnAvatarUndoButton() {
		ChangeAvatarPartsUndo();
	}

	//並び替えボタン
	public void OnAvatarPartsSortButton() {
		CallPopup(Popup.Sort);
	}

	public void OnAvatarZoomInButton() {
		spineRoot.transform.localScale = new Vector3(SCALE_ZOOMIN, SCALE_ZOOMIN, 1.0f);
		spineRoot.transform.localPosition = new Vector3(0, POSITION_Y_ZOOMIN, 0.0f);

		zoomInButton.isEnabled = false;
		zoomOutButton.isEnabled = true;
	}

	public void OnAvatarZoomOutButton() {
        spineRoot.transform.localScale = new Vector3(SCALE_ZOOMOUT, SCALE_ZOOMOUT, 1.0f);
		spineRoot.transform.localPosition = new Vector3(0, POSITION_Y_ZOOMOUT, 0.0f);

        zoomInButton.isEnabled = true;
        zoomOutButton.isEnabled = false;
    }

	/// <summary>
	/// Acts only when the panel changes. It moves partsCategory back to Skin and rebuilds the skin
	/// list.
	/// </summary>
	public void OnBodyColorButton() {
		if (selectParts != SelectParts.BodyColor) {
			selectParts = SelectParts.BodyColor;
			partsCategory = AvatarEquipmentInfo.Category.Skin;
			bodyColor.SetSkinList();
			ChangeCategoryView();
		}
	}

	/// <summary>
	/// Unlike the body color, mouth and decoration buttons, this resets the panel even when hair is
	/// already selected, and it leaves partsCategory unchanged.
	/// </summary>
	public void OnHairButton() {
		if (selectParts != SelectParts.Hair) {
			selectParts = SelectParts.Hair;
		}
		
		hair.ShowReset();
		ChangeCategoryView();
	}

	public void OnEyeButton() {
		if (selectParts != SelectParts.Eye) {
			selectParts = SelectParts.Eye;
		}
		
		eye.ShowReset();
		ChangeCategoryView();
	}

	public void OnMouthButton() {
		if (selectParts != SelectParts.Mouth) {
			selectParts = SelectParts.Mouth;
			partsCategory = AvatarEquipmentInfo.Category.Mouth;
			mouth.SetMouthList();
			ChangeCategoryView();
		}
	}

	public void OnDecorateButton() {
		if (selectParts != SelectParts.Decorate) {
			selectParts = SelectParts.Decorate;
			partsCategory = AvatarEquipmentInfo.Category.FaceDeco;
			decorate.SetDecorateList();
			ChangeCategoryView();
		}
	}

	/// <summary>
	/// selectType is stored for every panel, but only the hair and eye panels are refreshed; other
	/// panels ignore the press.
	/// </summary>
	public void OnPartsButton() {
		selectType = SelectType.Parts;

		switch (selectParts) {
		case SelectParts.Hair:
			hair.ShowSelectObject();
			break;
		case SelectParts.Eye:
			eye.ShowSelectObject();
			break;
		default:
			break;
		}
	}
	public void OnColorButton() {
		selectType = SelectType.Color;

		switch (selectParts) {
		case SelectParts.Hair:
			hair.ShowSelectObject();
			break;
		case SelectParts.Eye:
			eye.ShowSelectObject();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Returns true as soon as any dialog reports it handles the back key; otherwise returns false.
	/// </summary>
	bool OpenPopupCheck() {
		bool check = false;

		foreach (OmModalDialog ommodal in avatarPopupList) {
			if (ommodal.isBackKey()) {
				return true;
			}
		}

		return check;
	}

	/// <summary>
	/// The header handles the back key first. Next, every dialog that handles the back key is
	/// closed, not only the first. With none open it acts like the on-screen back button.
	/// </summary>
	public override void OnBackKey() {
		if (OnBackKeyHeader()) {
			return;
		}

        if (OpenPopupCheck()) {
			foreach (OmModalDialog ommodal in avatarPopupList) {
				if (ommodal.isBackKey()) {
					ommodal.Close();
				}
			}

		} else {
			OnBackButton();
		}
	}

	/// <summary>
	/// Finds the return target by matching the footer's current scene name against six known
	/// scenes. For any other name it returns without leaving.
	/// </summary>
	void ChangeBackScene() {
		GameManager.Scene nextScene = GameManager.Scene.None;

		string sceneName = Footer.GetInstance().GetNowSceneName();

		if (sceneName.Equals(GameManager.GetSceneName(GameManager.Scene.Lobby))) {
			nextScene = GameManager.Scene.Lobby;
		} else if (sceneName.Equals(GameManager.GetSceneName(GameManager.Scene.BattleSelect))) {
			nextScene = GameManager.Scene.BattleSelect;
		} else if (sceneName.Equals(GameManager.GetSceneName(GameManager.Scene.Equipment))) {
			nextScene = GameManager.Scene.Equipment;
		} else if (sceneName.Equals(GameManager.GetSceneName(GameManager.Scene.Gasha))) {
			nextScene = GameManager.Scene.Gasha;
		} else if (sceneName.Equals(GameManager.GetSceneName(GameManager.Scene.AbirityBord))) {
			nextScene = GameManager.Scene.AbirityBord;
		} else if (sceneName.Equals(GameManager.GetSceneName(GameManager.Scene.Shop))) {
			nextScene = GameManager.Scene.Shop;
		}

		if (nextScene == GameManager.Scene.None) {
			return;
		}

		// A 0.15 second black fade runs before the scene change; nextScene is captured by the
		// lambda.
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, () => {
			GameManager.ChangeScene(nextScene, GameManager.Fade.None, 0.5f, 0.0f, true);
		});
	}

	//パーツの一覧
	List<AvatarEquipmentInfo.PartsInfo> partsInfoList = new List<AvatarEquipmentInfo.PartsInfo>();

    public List<int> equippedAvatarPartsId = new List<int>();
    public List<int> equippedAvatarPartsColor = new List<int>();

    /// <summary>
    /// Waits for logon and for no request in flight, then uses the connect instance created at
    /// field initialization. On a failed request partsInfoList stays empty, but the indicator is
    /// still closed and the flag is still cleared.
    /// </summary>
    IEnumerator LoadAvatarPartsInfo() {
		while (!Account.Controller.IsLogon() || isConnecting) {
			yield return null;
		}

		connect.Init(Web.ApiUrl.API_ID.AVATAR_PARTS_LIST, true);
		connect.Start(true, true);

		isConnecting = true;

		GameManager.OpenIndicator();

		while (!connect.IsDone) {
			yield return null;
		}

		if (connect.State == ApiConnect.STATE_SUCCESS) {
			string jsonStr = connect.ResponseJson;
			IDictionary data = (IDictionary)Json.Deserialize (jsonStr);

			if (data != null) {
                // The server sends 1 when avatar changes are enabled, which means not held. Any
                // other number means held, and a value that does not parse means not held.
                string avatarHold = data["enabled_avatar_change"].ToString();
                int hold = 0;
                if (int.TryParse(avatarHold, out hold)) {
                    isAvatarHold = (hold == 1 ? false : true);
                } else {
                    isAvatarHold = false;
                }
                ChangeAvaterHoldButton();

                // visible_head is optional; without it the head is shown. With it, only 1 shows
                // the head.
                if (data.Contains("visible_head")) {
					isShowHead = int.Parse(data["visible_head"].ToString()) == 1;
				} else {
					isShowHead = true;
				}

				// A default_gender that does not parse falls back to Man.
				string defGender = data["default_gender"].ToString();
				int gend = 0;
				if (int.TryParse(defGender, out gend)) {
					defaultGender = (PlayerData.PlayerSex)gend;
				} else {
					defaultGender = PlayerData.PlayerSex.Man;
				}

                IDictionary dic = Json.Deserialize (jsonStr) as IDictionary;
                if (dic != null && dic.Contains("user_avatar_body")) {
					IDictionary userDic = dic["user_avatar_body"] as IDictionary;
					if (userDic != null) {
						foreach (string partsStr in userDic.Keys) {
							IDictionary partsInfo = userDic[partsStr] as IDictionary;
							//色のラストをリストの最後に入れる
							List<int> colorList = new List<int>();
							IDictionary colorDic = partsInfo["colors"] as IDictionary;
							// Color values are read in key enumeration order, so {"a":3,"b":5}
							// gives [3,5]. A part with no colors gets the single color 1.
							if (colorDic != null && colorDic.Count > 0) {
								foreach (string colorStr in colorDic.Keys) {
									colorList.Add(int.Parse(colorDic[colorStr].ToString()));
								}
							} else {
								colorList.Add(1);
							}

							AvatarEquipmentInfo.PartsInfo loadPartsInfo = new AvatarEquipmentInfo.PartsInfo();
							// Each numeric field goes through int.Parse, so a missing or
							// non-numeric field throws here instead of skipping the part.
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
			}
		}

		isConnecting = false;
		GameManager.CloseIndicator();
		yield break;
	}

    /// <summary>
    /// saveType 1 is the normal save used before leaving, and 2 is the favorite save. isSaveSuccess
    /// is cleared first, so callers that wait for this coroutine read only this run's result.
    /// </summary>
    IEnumerator SaveAvatarData(int saveType) {
		while (isConnecting) {
			yield return null;
		}

		if (isSaveSuccess) {
			isSaveSuccess = false;
		}

		if (connect != null) {
			connect = null;
		}

		AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
		List<int> type = new List<int>();
		List<int> avatar_id = new List<int>();
		List<int> color = new List<int>();

		// Builds three parallel arrays for categories 5 to 11, skipping empty ones. If only
		// categories 5 and 7 hold parts, type is [5,7], and avatar_id and color hold those two
		// parts' ids and colors in the same order.
		int startCategory = 5;
		for (int i = startCategory; i < 12; i++) {
			AvatarEquipmentInfo.PartsInfo partsInfo = avatarInfo.GetCategoryParts((AvatarEquipmentInfo.Category)i);
			if (partsInfo != null) {
				type.Add (i);
				avatar_id.Add (partsInfo.GetPartsId());
				color.Add (partsInfo.GetColorNumber());
			}
		}
		#region apidata
		connect = new Torteza.Net.ApiConnect();

		//saveType
		connect.Init(Web.ApiUrl.API_ID.AVATAR_SAVE, true);
		connect.AddPostParam ("set_type",	(int)saveType);
		connect.AddPostParam ("type",		(int[])type.ToArray ());
		connect.AddPostParam ("avatar_id",	(int[])avatar_id.ToArray ());
		connect.AddPostParam ("color",		(int[])color.ToArray ());
		connect.Start(true, true);

		isConnecting = true;
		GameManager.OpenIndicator();

		while (!connect.IsDone) {
			yield return null;
		}

		if (connect.State == ApiConnect.STATE_SUCCESS) {
			// Only the normal save copies the edited face into the global player data; a favorite
			// save leaves it unchanged.
			if (saveType == 1) {
				UpdateUserAvatarFace();
			}

			isSaveSuccess = true;
		} else {
			isFavoriteSaved = false;
		}
#endregion

		if (isConnectedFavorite) {
			isConnectedFavorite = false;
		}

		isConnecting = false;
		GameManager.CloseIndicator();
		yield return null;
	}

	/// <summary>
	/// Cached color numbers for five categories, updated by SetPartsColorNum and used by
	/// AvatarPresetSetting to reselect the color frame.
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

    bool isConnectedFavorite;
    [HideInInspector]
	public AvatarEquipmentInfo favoriteAvatarInfo;
	bool isFavoriteSaved;
	/// <summary>
	/// Builds favoriteAvatarInfo from the server's equipped_avatar_body. No indicator is shown,
	/// unlike the save and parts-list calls.
	/// </summary>
	public IEnumerator LoadFavoriteData() {
		if (isConnectedFavorite) {
			yield break;
		}

		while (isConnecting) {
			yield return null;
		}

		if (connect != null) {
			connect = null;
		}
		connect = new Torteza.Net.ApiConnect();
		connect.Init(Web.ApiUrl.API_ID.AVATAR_LOAD_FAVORITE, true);
		connect.Start(true, true);

		isConnecting = true;

		while (!connect.IsDone) {
			yield return null;
		}

		if (connect.State == ApiConnect.STATE_SUCCESS) {
			string jsonStr = connect.ResponseJson;
			IDictionary data = (IDictionary)Json.Deserialize (jsonStr);

			IDictionary dic = Json.Deserialize (jsonStr) as IDictionary;
			if (dic != null && dic.Contains("equipped_avatar_body")) {
				IDictionary equDic = dic["equipped_avatar_body"] as IDictionary;
				if (equDic != null) {
					favoriteAvatarInfo = new AvatarEquipmentInfo();
					// Each entry's id is looked up in partsInfoList, and only the first match is
					// taken. Ids missing from the catalog are skipped silently, and the entry's
					// own color is used.
					foreach (string partsStr in equDic.Keys) {
						IDictionary info = equDic[partsStr] as IDictionary;

						//IDとカラーが入っているのでそれをもとに取り込み
						foreach(AvatarEquipmentInfo.PartsInfo parts in partsInfoList) {
							if (parts.GetPartsId () == int.Parse (info ["id"].ToString ())) {
								favoriteAvatarInfo.RemoveCategoryParts(parts.GetCategory());
								favoriteAvatarInfo.AddCategoryPartsFace(parts, int.Parse (info ["color"].ToString ()), AvatarEquipmentInfo.Category.None, string.Empty);
								break;
							}
						}
					}

					// Set true whenever the body is a dictionary, even an empty one. If the key is
					// missing on a successful reply, isFavoriteSaved keeps its earlier value.
					isFavoriteSaved = true;

				} else {
					isFavoriteSaved = false;
				}
			}
		} else {
			isFavoriteSaved = false;
		}

		isConnecting = false;

		yield return null;
	}

	[HideInInspector]
    public AvatarEquipmentInfo defaultAvatarInfo;
    /// <summary>
    /// Matches server ids against the catalog the same way LoadDefaultData's favorite counterpart
    /// does.
    /// </summary>
    IEnumerator LoadDefaultData() {
		while (isConnecting) {
			yield return null;
		}

		if (connect != null) {
			connect = null;
		}
		connect = new Torteza.Net.ApiConnect();
		connect.Init(Web.ApiUrl.API_ID.AVATAR_LOAD_DEFAULT, true);
		connect.Start(true, true);

		isConnecting = true;

		while (!connect.IsDone) {
			yield return null;
		}

		if (connect.State == ApiConnect.STATE_SUCCESS) {
			string jsonStr = connect.ResponseJson;
			IDictionary data = (IDictionary)Json.Deserialize (jsonStr);

			// Created on any successful reply, even one without a body, so Co_OnDefaultButton
			// never fetches again after a success. After a failure it stays null, and the next
			// press retries.
			defaultAvatarInfo = new AvatarEquipmentInfo();

			IDictionary dic = Json.Deserialize (jsonStr) as IDictionary;
			if (dic != null && dic.Contains("equipped_avatar_body")) {
				IDictionary equDic = dic["equipped_avatar_body"] as IDictionary;
				if (equDic != null) {
					foreach (string partsStr in equDic.Keys) {
						IDictionary info = equDic[partsStr] as IDictionary;

						//IDとカラーが入っているのでそれをもとに取り込み
						foreach(AvatarEquipmentInfo.PartsInfo parts in partsInfoList) {
							if (parts.GetPartsId () == int.Parse (info ["id"].ToString ())) {
								defaultAvatarInfo.RemoveCategoryParts(parts.GetCategory());
								defaultAvatarInfo.AddCategoryPartsFace(parts, int.Parse (info ["color"].ToString ()), AvatarEquipmentInfo.Category.None, string.Empty);
								break;
							}
						}
					}
				}
			}
		}

		isConnecting = false;
		yield return null;
	}
	/// <summary>
	/// Sends the already-updated isAvatarHold to the server, and on success only redraws the
	/// button.
	/// </summary>
	IEnumerator SetAvatarHold() {
		while (isConnecting) {
			yield return null;
		}

		if (connect != null) {
			connect = null;
		}

        // Matches the load mapping: a held avatar sends 0 and an unheld one sends 1.
        int hold = isAvatarHold ? 0 : 1;

        connect = new Torteza.Net.ApiConnect();
		connect.Init(Web.ApiUrl.API_ID.AVATAR_HOLD, true);
        connect.AddPostParam("value", hold);
        connect.Start(true, true);

		isConnecting = true;

		while (!connect.IsDone) {
			yield return null;
		}

		if (connect.State == ApiConnect.STATE_SUCCESS) {
		    ChangeAvaterHoldButton();
		} else {
            // On failure the flag is flipped back, so the button shows the state the server still
            // has.
            if (isAvatarHold) {
                isAvatarHold = false;
            } else {
                isAvatarHold = true;
            }

            ChangeAvaterHoldButton();
        }

		isConnecting = false;
		yield return null;
	}

    //headオフ
    IEnumerator SetHeadEquipViewing(Action callback) {
        while (isConnecting) {
            yield return null;
        }

        if (connect != null) {
            connect = null;
        }

        int index = isShowHead ? 0 : 1;

        connect = new Torteza.Net.ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.HEAD_EQUIP_VIEW_SETTING, true);
        connect.AddPostParam("visible", index);
        connect.Start(true, true);

        isConnecting = true;

        GameManager.OpenIndicator();

        while (!connect.IsDone) {
            yield return null;
        }

        if (connect.State == ApiConnect.STATE_SUCCESS) {
            if (isShowHead) {
                isShowHead = false;
            } else {
                isShowHead = true;
            }

            if (callback != null) {
                callback();
            }
		} else {
            if (callback != null) {
                callback();
            }
        }

        GameManager.CloseIndicator();
        isConnecting = false;
        yield return null;
    }

    /// <summary>
    /// State for the undo button; ChangeAvatarPartsUndo treats None, an empty id or a color of 0 as
    /// having nothing to undo.
    /// </summary>
    AvatarEquipmentInfo.Category lastChangeCategory;
    string lastChangeManageId = string.Empty;
    int lastChangeColorNum;

    //プリセットパーツ変更
    public void ChangeAvatarPresetParts(AvatarEquipmentInfo.PartsInfo info, int colorNumber) {
		if (playerSprite != null) {
			AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;

			avatarInfo.RemoveCategoryParts(info.GetCategory());
			avatarInfo.AddCategoryPartsFace(info, colorNumber, AvatarEquipmentInfo.Category.None, string.Empty);

			SetPartsColorNum(info.GetCategory(), colorNumber);
            isNoneSave = true;
        }
	}

	//パーツ変更
	public void ChangeAvatarParts (AvatarEquipmentInfo.PartsInfo info, int colorNumber) {
		if (playerSprite != null) {
			AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			AvatarEquipmentInfo.PartsInfo nowInfo = avatarInfo.GetCategoryParts(partsCategory);

			if (partsCategory != AvatarEquipmentInfo.Category.Skin) {
				if (!info.GetManageId().Equals(nowInfo.GetManageId())) {
					isNoneSave = true;
				}
			} else {
				if (colorNumber != nowInfo.GetColorNumber()) {
					isNoneSave = true;
				}
			}

			// Removes whatever is in partsCategory before adding, so each category holds at most
			// one part.
			avatarInfo.RemoveCategoryParts(partsCategory);
			avatarInfo.AddCategoryPartsFace(info, colorNumber, AvatarEquipmentInfo.Category.None, string.Empty);

			SetPartsColorNum(partsCategory, colorNumber);
			AvatarPartsNameChange(info.GetPartsId());
			playerSprite.ReloadAvatar();
		}
	}
	//デコレーションはmanageId判定
	public void ChangeAvatarParts (string manageId, int colorNumber) {
		// Used by the decoration panel, which passes a manage id instead of a catalog entry. The
		// name label shows the localized "none decorate" word with number 00000.
		if (playerSprite != null) {
			AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			AvatarEquipmentInfo.PartsInfo nowInfo = avatarInfo.GetCategoryParts(partsCategory);

			// Like the other overload, only a different manage id marks the look unsaved.
			if (nowInfo == null || !manageId.Equals(nowInfo.GetManageId())) {
				isNoneSave = true;
			}

			avatarInfo.RemoveCategoryParts(partsCategory);
			avatarInfo.AddCategoryParts(partsCategory, manageId, colorNumber, 0);

			SetPartsColorNum(partsCategory, colorNumber);
			AvatarPartsNameChange_ManageId(Torteza.Localize.GetWord("avatar_parts_none_decorate"));
			playerSprite.ReloadAvatar();
		}
	}

	//色のみの変更
	public void ChangeAvatarColor (int colorNumber) {
		if (playerSprite != null) {
			AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			AvatarEquipmentInfo.PartsInfo nowInfo = avatarInfo.GetCategoryParts(partsCategory);

			if (nowInfo == null) {
				return;
			}

			if (colorNumber != nowInfo.GetColorNumber()) {
				isNoneSave = true;
			}

			avatarInfo.RemoveCategoryParts(partsCategory);
			avatarInfo.AddCategoryPartsFace(nowInfo, colorNumber, AvatarEquipmentInfo.Category.None, string.Empty);

			SetPartsColorNum(partsCategory, colorNumber);
			playerSprite.ReloadAvatar();
		}
	}

	//デコレーションの削除
	public void ChangeAvatarFaceDecoRemove() {
		if (playerSprite != null) {
			AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			AvatarEquipmentInfo.PartsInfo nowInfo = avatarInfo.GetCategoryParts(AvatarEquipmentInfo.Category.FaceDeco);

			if (!nowInfo.GetManageId().Equals("f99999")) {
				isNoneSave = true;
			}

			avatarInfo.RemoveCategoryParts(AvatarEquipmentInfo.Category.FaceDeco);
			avatarInfo.AddCategoryParts(AvatarEquipmentInfo.Category.FaceDeco, "f99999", 1, 0);
			AvatarPartsNameChange_ManageId(Torteza.Localize.GetWord("avatar_parts_none_decorate"));
			playerSprite.ReloadAvatar();
		}
	}

	//三角矢印ボタン
	void ChangeAvatarPartsUndo() {
		if (lastChangeCategory != AvatarEquipmentInfo.Category.None) {
			if (!string.IsNullOrEmpty (lastChangeManageId)) {
				if (lastChangeColorNum != 0) {
					if (playerSprite != null) {
						AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
						avatarInfo.RemoveCategoryParts(lastChangeCategory);
						avatarInfo.AddCategoryParts(lastChangeCategory, lastChangeManageId, lastChangeColorNum, 0);
						SetPartsColorNum(lastChangeCategory, lastChangeColorNum);

						playerSprite.ReloadAvatar();

						lastChangeCategory = AvatarEquipmentInfo.Category.None;
						lastChangeManageId = string.Empty;
						lastChangeColorNum = 0;
						avatarUndoButton.isEnabled = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies the loaded avatar's colors into the caches so the color frames start at the current
	/// colors.
	/// </summary>
	void SetPartsDefaultColorNum() {
        int startCategory = 5;
        for (int i = startCategory; i < 12; i++) {
            AvatarEquipmentInfo.PartsInfo categoryParts = playerSprite.GetPlayerData().avatarInfo.GetCategoryParts((AvatarEquipmentInfo.Category)i);
            if (categoryParts != null) {
                SetPartsColorNum((AvatarEquipmentInfo.Category)i, categoryParts.GetColorNumber());
            }
        }
    }

	/// <summary>
	/// Only skin, both hair categories, eyebrow and eye are cached; the mouth, decoration and other
	/// categories are ignored.
	/// </summary>
	void SetPartsColorNum(AvatarEquipmentInfo.Category category, int colorNum) {
		switch (category) {
		case AvatarEquipmentInfo.Category.Skin:
			bodyColorNum = colorNum;
			break;
		case AvatarEquipmentInfo.Category.HairFront:
			hairFrontColorNum = colorNum;
			break;
		case AvatarEquipmentInfo.Category.HairStyle:
			hairBackColorNum = colorNum;
			break;
		case AvatarEquipmentInfo.Category.EyeBrow:
			eyeBrowColorNum = colorNum;
			break;
		case AvatarEquipmentInfo.Category.Eye:
			eyeColorNum = colorNum;
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Turns on the shared popup container, then opens the chosen dialog. The player's sex word
	/// fills the favorite messages, and any sex other than Man or Woman gives an empty word.
	/// </summary>
	void CallPopup(Popup category) {
		avatarPopupObj.gameObject.SetActive(true);

		string sex = string.Empty;

		if (plData.Sex == PlayerData.PlayerSex.Man) {
			sex = Torteza.Localize.GetWord("player_sex_man");
		} else {
			if (plData.Sex == PlayerData.PlayerSex.Woman) {
				sex = Torteza.Localize.GetWord("player_sex_woman");
			}
		}

		switch (category) {
		case Popup.Sort :
			// The sort dialog opens with the current sort and filter. Its decide button goes to
			// SortAvatarPartsItem, which decides whether it closes.
			avatarPopupList[(int)Popup.Sort].OpenDefaultOnClose();
			SceneAvatarPopupSort sort = avatarPopupList[(int)Popup.Sort].GetComponent<SceneAvatarPopupSort>();
			if (sort != null) {
				sort.Boot(this, sortBase, sortFilter);
				sort.callbackDecide = SortAvatarPartsItem;
			}
			break;
		case Popup.Menu :
			// The menu's default-look action runs OnDefaultButton. The omakase and favorite
			// actions come through OnOmakaseButton and OnFavoriteSetButton.
			avatarPopupList[(int)Popup.Menu].OpenDefault(OnDefaultButton);
			break;
		case Popup.NoneItem :
			avatarPopupList[(int)Popup.NoneItem].OpenDefault();
			break;
		case Popup.Omakase:
			avatarPopupList[(int)Popup.Omakase].OpenDefault();

			SceneAvatarPopupOmakase omakase = avatarPopupList[(int)Popup.Omakase].GetComponent<SceneAvatarPopupOmakase>();
			if (omakase != null) {
				omakase.Boot (this);
			}

			break;

		case Popup.Default:
			string defaultText = Torteza.Localize.GetWord("message_avatar_face_default");
			SceneAvatarPopupDefault defaultAvatar = avatarPopupList[(int)Popup.Default].GetComponent<SceneAvatarPopupDefault>();
			avatarPopupList[(int)Popup.Default].Open(OmModalDialog.Type.YesNo, defaultText, defaultAvatar.SetDefaultAvatarSetting);
			if (defaultAvatar != null) {
				defaultAvatar.Boot(this);
			}
			break;

		case Popup.DefaultError:
			avatarPopupList[(int)Popup.DefaultError].OpenDefault();

			break;

		case Popup.FavoriteNone:
			string favoriteNoneText = string.Format (Torteza.Localize.GetWord("message_avatar_favorite_none"), sex);
			// Confirming the empty-favorite message saves the current look as the favorite.
			avatarPopupList[(int)Popup.FavoriteNone].Open(OmModalDialog.Type.YesClose, favoriteNoneText, Co_SaveFavoriteAvatar);
			break;

		case Popup.Favorite:
			string favText = string.Format (Torteza.Localize.GetWord("message_avatar_favorite_none"), sex);
			SceneAvatarPopupFavorite favorite = avatarPopupList[(int)Popup.Favorite].GetComponent<SceneAvatarPopupFavorite>();
			avatarPopupList[(int)Popup.Favorite].Open(OmModalDialog.Type.YesNoClose, favText);
			if (favorite != null) {
				favorite.Boot(this, favoriteAvatarInfo);
				favorite.callbackLoad = CallFavoriteLoad;
				favorite.callbackOverWrite = CallFavoriteOverwrite;
			}
			break;

		case Popup.LoadAvatar:
			string loadText = string.Format (Torteza.Localize.GetWord("message_avatar_favorite_load"), sex);
			SceneAvatarPopupFavoriteLoad loadAvatar = avatarPopupList[(int)Popup.LoadAvatar].GetComponent<SceneAvatarPopupFavoriteLoad>();
			avatarPopupList[(int)Popup.LoadAvatar].Open(OmModalDialog.Type.YesNo, loadText);
			if (loadAvatar != null) {
				loadAvatar.Boot(this, favoriteAvatarInfo);
				loadAvatar.callback = SetFavoriteAvatarData;
			}
			break;

		case Popup.FavoriteSet:
			avatarPopupList[(int)Popup.FavoriteSet].OpenDefault();
			break;

		case Popup.FavoriteCheck:
			string favoriteCheckText = string.Format (Torteza.Localize.GetWord("message_avatar_favorite_over"), sex);
			SceneAvatarPopupFavoriteOver favoriteOver = avatarPopupList[(int)Popup.FavoriteCheck].GetComponent<SceneAvatarPopupFavoriteOver>();
			avatarPopupList[(int)Popup.FavoriteCheck].Open(OmModalDialog.Type.YesNo, favoriteCheckText);
			if (favoriteOver != null) {
				favoriteOver.Boot(this, playerSprite.GetPlayerData().avatarInfo);
				favoriteOver.callback = Co_SaveFavoriteAvatar;
			}

			break;

		case Popup.Save:
			// Confirming Save runs the normal save and leaves only if it succeeds.
			avatarPopupList[(int)Popup.Save].OpenDefault(CallGoToHomeWithSave);
			break;

		case Popup.SaveNone:
			// Confirming SaveNone discards the edits and leaves.
			avatarPopupList[(int)Popup.SaveNone].OpenDefault(GoToNextScene);
			break;
        case Popup.AvatarHold:
            // Confirming the hold popup sets the hold flag and sends it.
            avatarPopupList[(int)Popup.AvatarHold].OpenDefault(AvatarHoldDecide);
            break;
        default :
			break;
		}
	}

	/// <summary>
	/// Stores the sort and filter directly, without the emptiness check in SortAvatarPartsItem.
	/// </summary>
	public void SetAvatarPartsSortSetting (Sort _sort, Filter _filter) {
		sortBase = _sort;
		sortFilter = _filter;
	}

	//戻るボタン
	void GoToNextScene() {
		ChangeBackScene();
	}

	void CallGoToHomeWithSave() {
		StartCoroutine(GoToHomeWithSave());
	}

	/// <summary>
	/// When the save fails the scene stays open, so the user can retry.
	/// </summary>
	IEnumerator GoToHomeWithSave() {
		yield return StartCoroutine (SaveAvatarData(1));

		if (isSaveSuccess) {
			ChangeBackScene();
		}
	}

	/// <summary>
	/// Applies each category from 5 to 11 that the preset holds. The sprite is reloaded once, then
	/// the panel for the current partsCategory is refreshed. The hair and eye color frames are
	/// reselected from the caches that ChangeAvatarPresetParts just updated.
	/// </summary>
	public void AvatarPresetSetting(AvatarEquipmentInfo avatarInfo) {
		int startCategory = 5;
		for (int i = startCategory; i < 12; i++) {
			AvatarEquipmentInfo.PartsInfo categoryParts = avatarInfo.GetCategoryParts((AvatarEquipmentInfo.Category)i);
			if (categoryParts != null) {
				ChangeAvatarPresetParts(categoryParts, categoryParts.GetColorNumber());
			}
		}

		playerSprite.ReloadAvatar();

		switch (partsCategory) {
		case AvatarEquipmentInfo.Category.HairFront:
		case AvatarEquipmentInfo.Category.HairStyle:
			hair.UpdateHairList();
			if (partsCategory == AvatarEquipmentInfo.Category.HairFront) {
				hair.SetColorFrameSelect(hairFrontColorNum);
			} else if (partsCategory == AvatarEquipmentInfo.Category.HairStyle) {
				hair.SetColorFrameSelect(hairBackColorNum);
			}
			break;
		case AvatarEquipmentInfo.Category.EyeBrow:
		case AvatarEquipmentInfo.Category.Eye:
			eye.UpdateEyeList();
			if (partsCategory == AvatarEquipmentInfo.Category.EyeBrow) {
				eye.SetColorFrameSelect(eyeBrowColorNum);
			} else if (partsCategory == AvatarEquipmentInfo.Category.Eye) {
				eye.SetColorFrameSelect(eyeColorNum);
			}
			break;
		case AvatarEquipmentInfo.Category.Mouth:
			mouth.SetMouthList();
			break;
		case AvatarEquipmentInfo.Category.FaceDeco:
			decorate.SetDecorateList();
			break;
		default:
			break;
		}
	}

    /// <summary>
    /// Closes whichever confirm dialog led here, empty favorite or overwrite check, before saving.
    /// </summary>
    void Co_SaveFavoriteAvatar() {
		if (avatarPopupList[(int)Popup.FavoriteNone].IsOpened()) {
			avatarPopupList[(int)Popup.FavoriteNone].Close();
		}

		if (avatarPopupList[(int)Popup.FavoriteCheck].IsOpened()) {
			avatarPopupList[(int)Popup.FavoriteCheck].Close();
		}

        StartCoroutine(SaveFavoriteAvatar());
    }

    /// <summary>
    /// Runs a type 2 save and shows the FavoriteSet notice only on success.
    /// </summary>
    IEnumerator SaveFavoriteAvatar() {
        yield return StartCoroutine(SaveAvatarData(2));
        if (isSaveSuccess) {
            CallPopup(Popup.FavoriteSet);
        }

        yield break;
    }

    /// <summary>
    /// Closes the load confirm and applies the fetched favorite the same way as any other preset.
    /// </summary>
    void SetFavoriteAvatarData() {
        avatarPopupList[(int)Popup.LoadAvatar].Close();
		AvatarPresetSetting(favoriteAvatarInfo);
    }

    /// <summary>
    /// Runs after the hold confirm popup. The flag is set before sending, and SetAvatarHold flips
    /// it back on failure.
    /// </summary>
    void AvatarHoldDecide () {
        isAvatarHold = true;
        StartCoroutine(SetAvatarHold());
    }

    /// <summary>
    /// The filtered list only serves to check that something would remain. Skin, hair, eye, mouth
    /// and decoration are the categories collected. An empty result shows NoneItem and keeps the
    /// sort dialog open with the old settings.
    /// </summary>
    void SortAvatarPartsItem (Sort _sort, Filter _filter) {
        List<AvatarEquipmentInfo.PartsInfo> sortList = new List<AvatarEquipmentInfo.PartsInfo>();
        List<AvatarEquipmentInfo.PartsInfo> filterList = new List<AvatarEquipmentInfo.PartsInfo>();

        switch (partsCategory) {
			case AvatarEquipmentInfo.Category.Skin :
				sortList = partsInfoList.FindAll(x => x.GetCategory() == AvatarEquipmentInfo.Category.Skin);
				break;
			case AvatarEquipmentInfo.Category.HairFront :
				sortList = partsInfoList.FindAll(x => x.GetCategory() == AvatarEquipmentInfo.Category.HairFront);
				break;
			case AvatarEquipmentInfo.Category.HairStyle :
				sortList = partsInfoList.FindAll(x => x.GetCategory() == AvatarEquipmentInfo.Category.HairStyle);
				break;
			case AvatarEquipmentInfo.Category.EyeBrow :
				sortList = partsInfoList.FindAll(x => x.GetCategory() == AvatarEquipmentInfo.Category.EyeBrow);
				break;
			case AvatarEquipmentInfo.Category.Eye :
				sortList = partsInfoList.FindAll(x => x.GetCategory() == AvatarEquipmentInfo.Category.Eye);
				break;
			case AvatarEquipmentInfo.Category.Mouth :
				sortList = partsInfoList.FindAll(x => x.GetCategory() == AvatarEquipmentInfo.Category.Mouth);
				break;
			case AvatarEquipmentInfo.Category.FaceDeco :
				sortList = partsInfoList.FindAll(x => x.GetCategory() == AvatarEquipmentInfo.Category.FaceDeco);
				break;
            default :
                break;
		}

		// The Male and Female filters also keep parts whose gender is None. Collaborate keeps
		// parts that report IsCollaborate.
		if (_filter != Filter.All) {
			switch (_filter) {
			case Filter.Male :
				filterList = sortList.FindAll(x => (x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Man));
				break;
			case Filter.Female :
				filterList = sortList.FindAll(x => (x.GetGender() == PlayerData.PlayerSex.None || x.GetGender() == PlayerData.PlayerSex.Woman));
				break;
			case Filter.Collaborate :
				filterList = sortList.FindAll(x => x.IsCollaborate());
				break;
			default :
				break;
			}
		} else {
			filterList = sortList;
		}

		if (filterList.Count <= 0) {
			CallPopup(Popup.NoneItem);
		} else {
            avatarPopupList[(int)Popup.Sort].Close();

			sortBase = _sort;
			sortFilter = _filter;

			// The panels are refreshed only after sortBase and sortFilter are stored. Skin has no
			// refresh here.
			switch (partsCategory) {
			case AvatarEquipmentInfo.Category.HairFront :
			case AvatarEquipmentInfo.Category.HairStyle :
				hair.UpdateHairList();
				break;
			case AvatarEquipmentInfo.Category.EyeBrow :
			case AvatarEquipmentInfo.Category.Eye :
				eye.UpdateEyeList();
				break;
			case AvatarEquipmentInfo.Category.Mouth :
				mouth.SetMouthList();
				break;
			case AvatarEquipmentInfo.Category.FaceDeco :
				decorate.SetDecorateList();
				break;
			default :
				break;
			}
		}
	}

	/// <summary>
	/// The default look is offered only when the server's default gender matches the player's sex;
	/// otherwise DefaultError is shown. In both cases the menu must still be open.
	/// </summary>
	public void OnDefaultButton() {
		if (defaultGender == plData.Sex) {
			StartCoroutine(Co_OnDefaultButton());
		} else {
			if (avatarPopupList[(int)Popup.Menu].gameObject.activeSelf) {
				avatarPopupList[(int)Popup.Menu].Close();
				CallPopup(Popup.DefaultError);
			}
		}
	}
	/// <summary>
	/// Fetches default data only on the first successful use. The next popup opens only if the menu
	/// was not closed during the wait.
	/// </summary>
	IEnumerator Co_OnDefaultButton() {
		if (defaultAvatarInfo == null) {
			yield return StartCoroutine (LoadDefaultData());
		}

		if (avatarPopupList[(int)Popup.Menu].gameObject.activeSelf) {
			avatarPopupList[(int)Popup.Menu].Close();
			CallPopup(Popup.Default);
		}
	}

	public void OnOmakaseButton() {
		if (avatarPopupList[(int)Popup.Menu].gameObject.activeSelf) {
			avatarPopupList[(int)Popup.Menu].Close();
			CallPopup(Popup.Omakase);
		}
	}

	public void OnFavoriteSetButton() {
		StartCoroutine(Co_OnFavoriteSetButton());
	}

	/// <summary>
	/// Waits for the favorite fetch before choosing between Favorite and FavoriteNone. Nothing
	/// opens if the menu closed during the wait.
	/// </summary>
	IEnumerator Co_OnFavoriteSetButton() {
		yield return StartCoroutine (LoadFavoriteData());

		if (avatarPopupList[(int)Popup.Menu].gameObject.activeSelf) {
			avatarPopupList[(int)Popup.Menu].Close();
			if (isFavoriteSaved) {
				CallPopup(Popup.Favorite);
			} else {
				//まだ保存してないからおかしい状態
				CallPopup(Popup.FavoriteNone);
			}
		}
	}

	/// <summary>
	/// Moves from the favorite dialog to the overwrite confirm, whose yes saves the current look as
	/// the favorite.
	/// </summary>
	public void CallFavoriteOverwrite() {
		avatarPopupList[(int)Popup.Favorite].Close();
		CallPopup(Popup.FavoriteCheck);
	}

	/// <summary>
	/// Moves from the favorite dialog to the load confirm, whose yes applies favoriteAvatarInfo.
	/// </summary>
	public void CallFavoriteLoad() {
		//ポップアップ発動
		avatarPopupList[(int)Popup.Favorite].Close();
		CallPopup(Popup.LoadAvatar);
	}

	/// <summary>
	/// Set by edits and read by OnBackButton to decide whether to ask before leaving.
	/// </summary>
	bool isNoneSave;
	/// <summary>
	/// Shared gate for all request coroutines. Each one waits while it is true and sets it with no
	/// yield in between, so on Unity's single thread only one request runs at a time.
	/// </summary>
	bool isConnecting;
	bool isSaveSuccess;
	/// <summary>
	/// This first instance serves the parts-list load; every later request discards it and creates
	/// a new one.
	/// </summary>
	Torteza.Net.ApiConnect connect = new Torteza.Net.ApiConnect();
}
