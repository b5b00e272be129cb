/*
 * Builds the result page shown after the generation change. Boot stores the shared
 * SceneChangeGeneration, starts a coroutine that creates the new-generation Spine avatar, and then
 * fills the labels and icons in MakingView. The avatar comes from newGenerationData when it is
 * present, otherwise from a fixed sample setup. It stays hidden until IsDoneAvatar reports it
 * finished. MakingView reads the generation count, stats, weapon aptitude, coin and newly gained
 * avatar parts from the scene object. The home and skill-board buttons fade out, then change scene
 * from the fade callback.
 */
using Belredor.Avatar;
using Belredor.Data;
using Belredor.UnitySpine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChangeGenerationSikiban : MonoBehaviour {
	private SceneChangeGeneration ChangeGeneration;

	[SerializeField] private Transform spineRoot;
	private SpinePlayerSprite playerSprite;

	[SerializeField] private UILabel playerNameLabel;
	[SerializeField] private UILabel dexterityLabel;
	[SerializeField] private UILabel getCoinCountLabel;
	[SerializeField] private GameObject getCoinFieldObject;

	[Header("Before")]
	[SerializeField] private UILabel beforeGenerateCntLabel;
	[SerializeField] private UILabel beforeHpLabel;
	[SerializeField] private UILabel beforeStaminaLabel;
	[SerializeField] private UILabel beforeDexLabel;
	[SerializeField] private UILabel beforeSubEquipSpaceLabel;

	[Header("After")]
	[SerializeField] private UISprite afterGenerateCntSpr_100;
	[SerializeField] private UISprite afterGenerateCntSpr_10;
	[SerializeField] private UISprite afterGenerateCntSpr_1;
	[SerializeField] private UILabel afterHpLabel;
	[SerializeField] private UILabel afterStaminaLabel;
	[SerializeField] private UILabel afterDexLabel;
	[SerializeField] private UILabel afterSubEquipSpaceLabel;

	[Header("NewAvatarIcon")]
	[SerializeField] private GameObject newAvatarIconObject;
	[SerializeField] private List<GameObject> newAvatarIconBg;
	[SerializeField] private List<UITexture> newAvatarIconTexture;

	/// <summary>
	/// Reused for every icon: it is cleared and refilled before each Load call.
	/// </summary>
	private IDictionary iconInfo = new Dictionary<string, object>();
	private PlayerData plData = new PlayerData();
	private int nextGen;
	private string dexWeapon;
	private OmProjectSettings.WeaponType weaponType;

	public void Boot(SceneChangeGeneration _scene) {
		ChangeGeneration = _scene;
		// StartCoroutine runs CreateAvatar up to its first yield at once, so plData is already
		// filled when MakingView reads plData.Sex for the icons.
		StartCoroutine(CreateAvatar());
		MakingView();
	}

	IEnumerator CreateAvatar(){
		if(ChangeGeneration.newGenerationData != null){
			plData.Parse(ChangeGeneration.newGenerationData);
		} else {
			plData.Sex = PlayerData.PlayerSex.Man;
			plData.LoadDummyNpc("NPC3");
			plData.LoadCommonSkeletonAsset();
			plData.LoadAvatarSeries("j00001");
		}

		// 新世代アバターの生成を行う
		playerSprite = SpinePlayerSprite.Create(plData, spineRoot);
		// Kept invisible while the parts load, so a half-built avatar is not seen.
		playerSprite.SetVisible(false);

		// 生成されるまで待機する
		while (!playerSprite.IsDoneAvatar())
		{
			yield return null;
		}

		playerSprite.SetEditPartsVisible(true);

		playerSprite.SetVisibleHead(plData.IsShowHeadParts);
		playerSprite.SetVisible(true);
	}

	void MakingView(){
		
		// When money is zero or negative the coin area is hidden, and the activeSelf check below
		// then skips setting its text.
		if (ChangeGeneration.money <= 0) {
			getCoinFieldObject.SetActive (false);
		}

		// 新アバターパーツがなかったならアイコン部分を非表示にする
		if(ChangeGeneration.newGetAvatarPartsInfoList.Count <= 0){
			newAvatarIconObject.SetActive(false);
		}

		// 世代数表示
		nextGen = ChangeGeneration.generationCnt;
		// generationCnt is the new count, so the before label shows one less.
		beforeGenerateCntLabel.text = (nextGen - 1).ToString();
		int first = 0;
		int sec = 0;

		// The count is split into three digit sprites. For 105, first is 1 and sec is 0, and the
		// tens sprite still shows 0 because first is nonzero; the ones digit is 5. For 7, the
		// hundreds and tens sprites are both hidden and only the ones sprite shows 7.
		first = nextGen / 100;
		if (first > 0) {
			afterGenerateCntSpr_100.spriteName = first.ToString ();
		}else {
			afterGenerateCntSpr_100.gameObject.SetActive (false);
		}

		nextGen = nextGen % 100;
		sec = nextGen / 10;
		if (sec > 0) {
			afterGenerateCntSpr_10.spriteName = sec.ToString ();
		} else if(first > 0) {
			afterGenerateCntSpr_10.spriteName = sec.ToString ();
		}else {
			afterGenerateCntSpr_10.gameObject.SetActive(false);
		}
		nextGen = nextGen % 10;
		afterGenerateCntSpr_1.spriteName = nextGen.ToString ();

		//武器適正
		weaponType = (OmProjectSettings.WeaponType)ChangeGeneration.dexterityType;
		switch (weaponType) {
		case OmProjectSettings.WeaponType.TwoHanded:
			dexWeapon = Torteza.Localize.GetWord("weapon_type_twohanded");
			break;
		case OmProjectSettings.WeaponType.Fight:
			dexWeapon = Torteza.Localize.GetWord("weapon_type_fight");
			break;
		case OmProjectSettings.WeaponType.Polearm:
			dexWeapon = Torteza.Localize.GetWord("weapon_type_polearm");
			break;
		case OmProjectSettings.WeaponType.Magic:
			dexWeapon = Torteza.Localize.GetWord("weapon_type_magic");
			break;
		case OmProjectSettings.WeaponType.Double:
			dexWeapon = Torteza.Localize.GetWord("weapon_type_double");
			break;
		}
		dexterityLabel.text = string.Format(Torteza.Localize.GetWord("change_generation_weapon_dexterity"),dexWeapon);
		playerNameLabel.text = ChangeGeneration.name;

		// パラメータ表示
		beforeHpLabel.text = ChangeGeneration.beforeHP.ToString();
		beforeStaminaLabel.text = ChangeGeneration.beforeStamina.ToString();
		beforeDexLabel.text = ChangeGeneration.beforeDexterityCnt.ToString();
		beforeSubEquipSpaceLabel.text = ChangeGeneration.beforeSubEquipCnt.ToString();

		afterHpLabel.text = ChangeGeneration.afterHP.ToString();
		afterStaminaLabel.text = ChangeGeneration.afterStamina.ToString();
		afterDexLabel.text = ChangeGeneration.afterDexterityCnt.ToString();
		afterSubEquipSpaceLabel.text = ChangeGeneration.afterSubEquipCnt.ToString();

		//継承金貨
		if (getCoinFieldObject.activeSelf) {
			getCoinCountLabel.text = ChangeGeneration.money.ToString();
		}

		// 新アバターパーツアイコン
		if(newAvatarIconObject.activeSelf){
			// Slots below the number of gained parts load an icon and hide their background. Later
			// slots hide the texture and show the background instead. With 3 slots and 1 part,
			// slot 0 loads and slots 1 and 2 show backgrounds. newAvatarIconBg needs at least as
			// many entries as newAvatarIconTexture.
			for(int cnt = 0; cnt < newAvatarIconTexture.Count ; cnt++){
				// 獲得パーツが見つかった場合はアイコンに表示
				if(cnt < ChangeGeneration.newGetAvatarPartsInfoList.Count){
					OmIconTextureAttach icon = newAvatarIconTexture[cnt].GetComponent<OmIconTextureAttach>();
					newAvatarIconBg[cnt].SetActive(false);
					if(icon != null){
						iconInfo.Clear();
						iconInfo.Add("item_type",2);												// 種別はアバター固定
						iconInfo.Add("item_id",ChangeGeneration.newGetAvatarPartsInfoList[cnt].id);				// アイテムID
						iconInfo.Add("gender",plData.Sex);											// プレイヤー性別
						iconInfo.Add("mng_id",ChangeGeneration.newGetAvatarPartsInfoList[cnt].manageId);			// 管理ID
						iconInfo.Add("avatar_category",ChangeGeneration.newGetAvatarPartsInfoList[cnt].category);	// アバターカテゴリ
						iconInfo.Add("rarity",ChangeGeneration.newGetAvatarPartsInfoList[cnt].rarity);			// レアリティ
						icon.Load(iconInfo);
					}
				// 見つからなかった場合はサムネイル画像を非表示
				}else{
					newAvatarIconTexture[cnt].gameObject.SetActive(false);
					newAvatarIconBg[cnt].SetActive(true);
				}
				

			}
		}
	}
		
	/// <summary>
	/// EndFade is called first, then a 0.15-second BlackOut fade runs, and its completion callback
	/// changes to Lobby with no further fade.
	/// </summary>
	public void OnHomeButton() {
		GameManager.EndFade();
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeLobby);
	}
	private void ChengeLobby(){
		// アバターシーンに移行
		GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0.0f, true);
	}

	/// <summary>
	/// Same pattern as the home button, but with a WhiteOut fade leading to the AbirityBord scene.
	/// </summary>
	public void OnSkillBoardButton() {
		GameManager.EndFade();
		GameManager.PlayFade(GameManager.Fade.WhiteOut, 0.15f, ChengeAbirityBord);
	}
	private void ChengeAbirityBord(){
		// 力の書画面を残るため開く
		GameManager.ChangeScene(GameManager.Scene.AbirityBord,GameManager.Fade.None, 0.5f, 0.0f, true);
	}

	/// <summary>
	/// The back key behaves as the home button.
	/// </summary>
	public void CallBackKey() {
		OnHomeButton();
	}
}
