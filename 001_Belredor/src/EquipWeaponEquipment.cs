/*
 * Drives an equipment screen that splits the shared sceneEquipment.equipmentList into main items
 * (equippedType 2), sub items (equippedType 3) and cosmetic items (equipedMainView), totals their
 * stats, fills icon and level widgets, and rebuilds a Spine avatar in a coroutine. Boot stores the
 * scene and calls CreateView, which resets the widgets and then reopens whichever tab openCategory
 * names, so every edit can simply call CreateView again. Picking items, sets or random gear
 * changes the flags on the shared list entries and sets isNoneSave. The saving coroutines pack
 * item ids into four five-slot lists for sceneEquipment.SetEquipment. isLoadedAvatar is false
 * while the avatar coroutine runs, and most buttons do nothing until it is true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belredor.Avatar;
using Belredor.Data;

public class EquipWeaponEquipment : MonoBehaviour {
	#region constant definition
	/// <summary>
	/// Tab that is open. CreateView reads it at its end to reopen the Sub or Appearance tab after a
	/// redraw, and ShowEquipmentList and Co_ChangeEquipment read it to decide which slot type an
	/// edit applies to.
	/// </summary>
	private enum OpenCategory
	{
		None = 0,
		Main,
		Sub,
		Appearance,
	}

	/// <summary>
	/// Each value is used directly as an index into mainPopupList, so the order here must match the
	/// order of the popup objects in that list.
	/// </summary>
	private enum MainPopup
	{
		EquipChangeConfirm = 0,
		EquipmentSet,
		CallEquipmentSet,
		SetEquipmentSet,
		FinishEquipmentSet,
		RandomEquip,
		NoneEquipment,
		SaveEquipConfirm,
		NoneSaveConfirm,
	}

	/// <summary>
	/// Each value is used directly as an index into appearancePopupList, so the order here must
	/// match that list.
	/// </summary>
	private enum AppearancePopup
	{
		ErrorAppearance = 0,
		ConfirmAppearanceOff,
		AppearanceSet,
		CallAppearanceSet,
		SetAppearanceSet,
		FinishAppearanceSet,
	}
	#endregion 

	/// <summary>
	/// Set by Boot. Almost every method reads this without a null check, so Boot must run before
	/// any button handler or popup callback fires.
	/// </summary>
	private SceneEquipment sceneEquipment = null;

	/// <summary>
	/// The field starts at Main, so the first CreateView stays on the main tab.
	/// </summary>
	private OpenCategory openCategory = OpenCategory.Main;

	/// <summary>
	/// One dictionary is reused for every icon request. It is cleared and refilled with the six
	/// keys just before each Load call.
	/// </summary>
	private IDictionary iconInfo = new Dictionary<string, object>();

	#region リファレンス
	[Header("Spine関連")]
	[SerializeField]
	private GameObject spineObject = null;
	[SerializeField]
	private Transform spineRoot = null;
	/// <summary>
	/// Created once, on the first run of CreateAvatarInfo. ChangeView_Appearance and the head
	/// toggles call it directly, so they rely on CreateView having already started that coroutine.
	/// </summary>
	private Belredor.UnitySpine.SpinePlayerSprite playerSprite = null;
	#endregion

	#region 装備-メイン装備リファレンス
	[Header("装備-メイン装備")]
	[SerializeField]
	private GameObject equipmentObject = null;

	/// <summary>
	/// Parent of the main-slot widgets. ChangeView_MainSub turns it on or off together with
	/// subEquipmentObject.
	/// </summary>
	[SerializeField]
	private GameObject mainEquipmentObject = null;

	/// <summary>
	/// 装備時の頭部装備OFFチェックマーク
	/// </summary>
	[SerializeField]
	private UISprite headEquipOffSprMain = null;

	/// <summary>
	/// メイン装備アイコンリスト
	/// </summary>
	[SerializeField]
	private List<UITexture> mainWeaponTexture = null;

	/// <summary>
	/// メイン装備カテゴリーのレベル強調ラベルリスト
	/// </summary>
	[SerializeField]
	private List<UILabel> mainWeaponLevelLabel = null;

	/// <summary>
	/// メイン装備カテゴリーのレベル数値ラベルリスト
	/// </summary>
	[SerializeField]
	private List<UILabel> mainWeaponLevelNumLabel = null;

	/// <summary>
	/// Shared backdrop shown behind any main popup; ClosePopupMain hides it again together with
	/// every entry of mainPopupList.
	/// </summary>
	[SerializeField]
	private GameObject mainPopupObject = null;

	/// <summary>
	/// Indexed by (int)MainPopup, so it needs at least as many entries as that enum has values.
	/// </summary>
	[SerializeField]
	private List<GameObject> mainPopupList = null;
	#endregion

	#region 装備-サブ装備リファレンス
	[Header("装備-サブ装備")]
	[SerializeField]
	private GameObject subEquipmentObject = null;

	/// <summary>
	/// Its spriteName is set to "Icon" plus the category name each time the sub tab opens.
	/// </summary>
	[SerializeField]
	private UISprite subEquipmentCategoryIcon = null;

	/// <summary>
	/// Indexed by (int)equCategory. Only the entry for the chosen category is left active.
	/// </summary>
	[SerializeField]
	private List<GameObject> subEquipmentCategory = null;
	/// <summary>
	/// subEquipment and subNoEquipment both hold four slot objects. For each slot,
	/// ChangeView_MainSub shows one of them, or neither when the slot is locked.
	/// </summary>
	[SerializeField]
	private List<GameObject> subEquipment = null;
	[SerializeField]
	private List<GameObject> subNoEquipment = null;
	/// <summary>
	/// Three lock overlays for sub slots 2, 3 and 4, in that order. OnChangeEquipment_Sub also
	/// reads their activeSelf to ignore taps on locked slots.
	/// </summary>
	[SerializeField]
	private List<GameObject> subEquipmentLock = null;

	[SerializeField]
	private List<UITexture> subWeaponTexture = null;
	[SerializeField]
	private List<UILabel> subWeaponLevelLabel = null;
	[SerializeField]
	private List<UILabel> subWeaponLevelNumLabel = null;
	/// <summary>
	/// Aligned with subEquipmentLock. Each label shows the generation count at which that slot
	/// opens.
	/// </summary>
	[SerializeField]
	private List<UILabel> subWeaponOpenGenCountLabel = null;
	#endregion

	#region 装備-ステータス表示リファレンス
	[Header("装備-ステータス表示")]
	[SerializeField]
	private UILabel statusLabelEqu_Total = null;
	[SerializeField]
	private UILabel statusLabelEqu_Attack = null;
	[SerializeField]
	private UILabel statusLabelEqu_Defance = null;
	[SerializeField]
	private UILabel statusLabelEqu_MAttack = null;
	[SerializeField]
	private UILabel statusLabelEqu_MDefence = null;
	[SerializeField]
	private UILabel statusLabelEqu_HP = null;
	#endregion

	#region 見た目-装備リファレンス
	[Header("見た目-装備")]
	[SerializeField]
	private GameObject appearanceObject = null;

	/// <summary>
	/// These three lists are indexed by equipmentType - 2, so head (2), tops (3) and bottoms (4)
	/// map to 0, 1 and 2. There is no weapon entry.
	/// </summary>
	[SerializeField]
	private List<UITexture> lookWeaponTexture = null;
	[SerializeField]
	private List<UILabel> lookWeaponLevelLabel = null;
	[SerializeField]
	private List<UILabel> lookWeaponLevelNumLabel = null;

	/// <summary>
	/// 見た目時の頭部装備OFFチェックマーク
	/// </summary>
	[SerializeField]
	private UISprite headEquipOffSprAppearance = null;

	/// <summary>
	/// 見た目アイテム装備ON状態
	/// </summary>
	[SerializeField]
	private UISprite viewSetEnableButtonOn = null;

	/// <summary>
	/// 見た目アイテム装備OFF時にスパインが無い時に表示シルエット
	/// </summary>
	[SerializeField]
	private GameObject noneAvatarSilhouette = null;

	/// <summary>
	/// Backdrop for the cosmetic popups. ClosePopupAppearance hides it together with every entry in
	/// appearancePopupList.
	/// </summary>
	[SerializeField]
	private GameObject appearancePopupObject = null;

	/// <summary>
	/// Indexed by (int)AppearancePopup.
	/// </summary>
	[SerializeField]
	private List<GameObject> appearancePopupList = null;
	#endregion

	#region 見た目-ステータス表示リファレンス
	[Header("見た目-ステータス表示")]
	[SerializeField]
	private UILabel statusLabelLook_Total = null;
	[SerializeField]
	private UILabel statusLabelLook_Attack = null;
	[SerializeField]
	private UILabel statusLabelLook_Defance = null;
	[SerializeField]
	private UILabel statusLabelLook_MAttack = null;
	[SerializeField]
	private UILabel statusLabelLook_MDefence = null;
	[SerializeField]
	private UILabel statusLabelLook_HP = null;
	#endregion

	#region 装備変更用リファレンス
	/// <summary>
	/// 装備一覧
	/// </summary>
	[Header("装備変更用リスト")]
	[SerializeField]
	private GameObject equipmentList = null;
	/// <summary>
	/// Category last chosen on the sub tab or from a thumbnail. The code assumes (int)equCategory +
	/// 1 equals the equipmentType of that category, both for filtering items and for picking the
	/// header in subEquipmentCategory.
	/// </summary>
	private PlayerEquipmentInfo.EquipmentCategory equCategory;
	#endregion

	#region プレイヤーアバター描画関連
	/// <summary>
	/// プレイヤーアバターデータ
	/// </summary>
	private Belredor.Data.PlayerData plData = null;

	/// <summary>
	/// トータル表示用のパワー値
	/// </summary>
	private int totalStatus = 0;
	/// <summary>
	/// These running sums are reset and rebuilt on every CreateView from the equipped items plus
	/// the ability bonus.
	/// </summary>
	private int totalAttack = 0;
	private int totalDefence = 0;
	private int totalMAttack = 0;
	private int totalMDefence = 0;
	private int totalHP = 0;

	// 装備画面から見た目画面へのトータルステータス値比較用
	[HideInInspector]
	public bool isSetBeforeTotal = false;
	/// <summary>
	/// Captured only on a CreateView that runs while isSetBeforeTotal is false. Later redraws leave
	/// it alone until that flag is cleared.
	/// </summary>
	private int beforeTotalStatus = 0;

	/// <summary>
	/// 頭表示切替用
	/// </summary>
	private bool isHeadOff = false;

	/// <summary>
	/// 見た目設定切替用
	/// </summary>
	private bool isAppearanceSet = false;

	// ページ遷移時に設定を保存させるか
	private bool isNoneSave = false;

	/// <summary>
	/// Non-null while the tutorial panel is open. Its close callback clears the field, and
	/// CallOnBackButton sends the back key to the panel while it is set.
	/// </summary>
	private GameObject tutorialPanel = null;

	/// <summary>
	/// Guards the one-time creation of plData and playerSprite in CreateAvatarInfo.
	/// </summary>
	private bool isBegin = false;

	/// <summary>
	/// False from the start of CreateAvatarInfo until the avatar has finished loading.
	/// OnBackButton, tab switches and slot buttons check it so that nothing is edited during a
	/// reload.
	/// </summary>
	private bool isLoadedAvatar = false;

	#endregion

	#region 装備リスト
	/// <summary>
	/// The three lists are rebuilt from sceneEquipment.equipmentList on each CreateView. They hold
	/// the same entry objects as that list, not copies, so changing a flag on an entry is visible
	/// through both.
	/// </summary>
	private List<EquipmentDetail> equipedMainEquipmentList = new List<EquipmentDetail>();
	private List<EquipmentDetail> equipedSubEquipmentList = new List<EquipmentDetail>();
	private List<EquipmentDetail> appearanceEquipmentList = new List<EquipmentDetail>();
	#endregion

	// View生成の流れ
	public void Boot(SceneEquipment _scene)
	{
		// Stored before CreateView runs, because CreateView and everything it calls read the
		// scene.
		sceneEquipment = _scene;

		// The tutorial panel opens only once. The scene flag is cleared straight away so that a
		// later Boot does not open it again.
		if (sceneEquipment.isTutorialEquipment)
		{
			// The close callback clears the field, which returns the back key to OnBackButton.
			tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(2, gameObject.transform, ()=>{
				tutorialPanel = null;
			});
			sceneEquipment.isTutorialEquipment = false;
		}
		else if (tutorialPanel != null)
		{
			tutorialPanel = null;
		}

		// A fresh boot starts with no unsaved edits, so the back button leaves the screen without
		// a confirm popup.
		isNoneSave = false;

		CreateView();
	}

	#region メイン関数( CreateView > DisplayEquipment)
	/// <summary>
	/// 装備画面表示
	/// </summary>
	private void CreateView()
	{
		// Both popup groups are closed and the layout is forced back to the main tab. The tab in
		// openCategory is restored at the end of this method.
		ClosePopupMain();
		ClosePopupAppearance();

		appearanceObject.SetActive(false);
		equipmentList.SetActive(false);

		equipmentObject.SetActive(true);
		subEquipmentObject.SetActive(false);
		mainEquipmentObject.SetActive(true);

		spineObject.SetActive(true);

		// The totals accumulate with +=, so they must be zeroed before the lists are summed again.
		totalStatus = 0;
		totalAttack = 0;
		totalDefence = 0;
		totalMAttack = 0;
		totalMDefence = 0;
		totalHP = 0;

		// メイン装備リスト生成
		if (equipedMainEquipmentList.Count > 0)
		{
			equipedMainEquipmentList.Clear();
		}
		// Main slots are the entries with equippedType 2, sorted by equipmentType. They are read
		// by index elsewhere as one item per category, 1 to 4.
		equipedMainEquipmentList = sceneEquipment.equipmentList.FindAll(x => x.equippedType == 2);
		equipedMainEquipmentList = equipedMainEquipmentList.OrderBy(x => x.equipmentType).ToList();

		foreach (var equipment in equipedMainEquipmentList)
		{
			// トータル算出用
			totalAttack += equipment.atk;
			totalDefence += equipment.def;
			totalMAttack += equipment.m_atk;
			totalMDefence += equipment.m_def;
			totalHP += equipment.hp;
		}

		// サブ装備リスト生成
		if (equipedSubEquipmentList.Count > 0)
		{
			equipedSubEquipmentList.Clear();
		}
		equipedSubEquipmentList = sceneEquipment.equipmentList.FindAll(x => x.equippedType == 3);
		// Sorting by type and then by id fixes the order of sub items within a category.
		// ChangeView_MainSub and OnChangeEquipment_Sub both map slot numbers onto this order.
		equipedSubEquipmentList = equipedSubEquipmentList.OrderBy(x => x.equipmentType).ThenBy(x => x.equipmentId).ToList();

		foreach (var equipment in equipedSubEquipmentList)
		{
			// トータル算出用
			totalAttack += equipment.atk;
			totalDefence += equipment.def;
			totalMAttack += equipment.m_atk;
			totalMDefence += equipment.m_def;
			totalHP += equipment.hp;
		}

		// 文字ステータス生成
		if (sceneEquipment.abilityParameter != null)
		{
			// The ability bonus is added only when the scene has one. A null abilityParameter
			// simply adds nothing.
			totalAttack += sceneEquipment.abilityParameter.atk;
			totalDefence += sceneEquipment.abilityParameter.def;
			totalMAttack += sceneEquipment.abilityParameter.mAtk;
			totalMDefence += sceneEquipment.abilityParameter.mDef;
			totalHP += sceneEquipment.abilityParameter.hp;
		}

		// パワー値の更新
		int beforePower = totalAttack + totalDefence + totalMAttack + totalMDefence;
		float genCount = 1 + Header.GetInstance().GetGenerationCnt() * 0.01f;
		totalStatus = Mathf.CeilToInt(beforePower * genCount);

		statusLabelEqu_Total.text = totalStatus.ToString();
		statusLabelEqu_Attack.text = totalAttack.ToString();
		statusLabelEqu_Defance.text = totalDefence.ToString();
		statusLabelEqu_MAttack.text = totalMAttack.ToString();
		statusLabelEqu_MDefence.text = totalMDefence.ToString();
		statusLabelEqu_HP.text = totalHP.ToString();

		// The cosmetic tab's labels show the same totals as the equipment tab, because cosmetic
		// items add nothing here.
		statusLabelLook_Total.text = totalStatus.ToString();
		statusLabelLook_Attack.text = totalAttack.ToString();
		statusLabelLook_Defance.text = totalDefence.ToString();
		statusLabelLook_MAttack.text = totalMAttack.ToString();
		statusLabelLook_MDefence.text = totalMDefence.ToString();
		statusLabelLook_HP.text = totalHP.ToString();

		// The first total is kept so a later screen can compare against it. Once captured, the
		// flag stops later redraws from overwriting it.
		if (!isSetBeforeTotal)
		{
			beforeTotalStatus = totalStatus;
			isSetBeforeTotal = true;
		}

		// 見た目装備取得
		if (appearanceEquipmentList.Count > 0)
		{
			appearanceEquipmentList.Clear();
		}
		// Cosmetic items are taken by flag alone, whatever their equippedType, so one entry can be
		// both a main item and a cosmetic item.
		appearanceEquipmentList = sceneEquipment.equipmentList.FindAll(x => x.equipedMainView);

		// メイン装備情報が存在する場合
		for (int i = 0; i < equipedMainEquipmentList.Count; i++)
		{
			// 装備カテゴリ名の下にレベル数値表示
			if (equipedMainEquipmentList[i].level >= equipedMainEquipmentList[i].maxLevel)
			{
				mainWeaponLevelLabel[equipedMainEquipmentList[i].equipmentType - 1].text = Torteza.Localize.GetWord("weapon_equipment_level_max");
				mainWeaponLevelNumLabel[equipedMainEquipmentList[i].equipmentType - 1].text = string.Format(Torteza.Localize.GetWord("weapon_equipment_level_max_num"), "MAX");
			}
			else
			{
				mainWeaponLevelLabel[equipedMainEquipmentList[i].equipmentType - 1].text = Torteza.Localize.GetWord("weapon_equipment_level");
				mainWeaponLevelNumLabel[equipedMainEquipmentList[i].equipmentType - 1].text = equipedMainEquipmentList[i].level.ToString();
			}

			// アイコン取得処理
			OmIconTextureAttach mAttach = mainWeaponTexture[equipedMainEquipmentList[i].equipmentType - 1].GetComponent<OmIconTextureAttach>();
			// The icon is loaded only when the texture carries an OmIconTextureAttach. The old
			// texture is cleared first, so a previous item's icon is not left showing.
			if (mAttach != null)
			{
				mainWeaponTexture[equipedMainEquipmentList[i].equipmentType - 1].mainTexture = null;

				iconInfo.Clear();
				iconInfo.Add("item_type", 1);
				iconInfo.Add("item_id", equipedMainEquipmentList[i].equipmentId);
				iconInfo.Add("mng_id", equipedMainEquipmentList[i].manageId_man);
				iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
				iconInfo.Add("avatar_category", equipedMainEquipmentList[i].equipmentType);
				iconInfo.Add("rarity", equipedMainEquipmentList[i].rarity);
				mAttach.Load(iconInfo);
			}
		}

		// デフォルトアバター情報を元に描画生成
		StartCoroutine(CreateAvatarInfo());

		// 頭部装備OFFチェック切り替え
		headEquipOffSprMain.gameObject.SetActive(!sceneEquipment.isShowHead);

		// パーツ表示・頭の表示・武器表示有効化
		playerSprite.SetEditPartsVisible(true);
		playerSprite.SetVisibleHead(sceneEquipment.isShowHead);
		playerSprite.SetVisibleWeapon(true);

		// カテゴリー持ち越し画面チェック(装備変更時等の遷移)
		if (openCategory == OpenCategory.Sub)
		{
			ChangeView_MainSub(true, equCategory);
		}
		else if (openCategory == OpenCategory.Appearance)
		{
			ChangeView_Appearance(true);
		}
	}

	private IEnumerator CreateAvatarInfo()
	{
		// Cleared first, so the guarded buttons stop working for as long as the coroutine runs.
		isLoadedAvatar = false;
		// Only the first call reads the player data and creates the sprite under spineRoot. Later
		// calls reuse the same sprite and edit its avatar info.
		if (!isBegin)
		{
			plData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
			playerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(plData, spineRoot);
			isBegin = true;
		}

		if (playerSprite != null)
		{
			// The sprite is hidden while parts are swapped, so a half-built avatar is never drawn.
			playerSprite.SetVisible(false);
			AvatarEquipmentInfo avaInfo = playerSprite.GetPlayerData().avatarInfo;
			if (avaInfo != null)
			{
				// With cosmetics enabled, only the main weapon is taken from the main list, and
				// every cosmetic item then overrides its own category. With cosmetics off, every
				// main item is applied. Each category is removed before it is added, so it ends up
				// holding exactly one part.
				if (sceneEquipment.enabledViewSet)
				{
					EquipmentDetail wep = equipedMainEquipmentList.Find(x => x.equipmentType == 1);
					if (wep != null)
					{
						avaInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)wep.equipmentType);
						avaInfo.AddCategoryParts((AvatarEquipmentInfo.Category)wep.equipmentType, wep.manageId_man, 1, wep.motionType);
					}
					List<EquipmentDetail> appearanceEquip = sceneEquipment.equipmentList.FindAll(x => x.equipedMainView);
					if (appearanceEquip != null && appearanceEquip.Count > 0)
					{
						foreach (var equ in appearanceEquip)
						{
							avaInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)equ.equipmentType);
							avaInfo.AddCategoryParts((AvatarEquipmentInfo.Category)equ.equipmentType, equ.manageId_man, 1, equ.motionType);
						}
					}
				}
				else
				{
					if (equipedMainEquipmentList != null && equipedMainEquipmentList.Count > 0)
					{
						foreach (var dat in equipedMainEquipmentList)
						{
							avaInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)dat.equipmentType);
							avaInfo.AddCategoryParts((AvatarEquipmentInfo.Category)dat.equipmentType, dat.manageId_man, 1, dat.motionType);
						}
					}
				}
			}

			// The weapon skeleton is loaded before ReloadAvatar, so the reload can use it.
			playerSprite.LoadWeaponSkeletonData();

			playerSprite.ReloadAvatar();
			
			// Polls once per frame until the avatar reports it is done. If the sprite was never
			// created, isLoadedAvatar stays false and the guarded buttons remain inactive.
			while (!playerSprite.IsDoneAvatar())
			{
				yield return null;
			}

			playerSprite.SetVisible(true);
			playerSprite.PlayLobbyIdling(1f);

			isLoadedAvatar = true;
		}
		yield break;
	}

	/// <summary>
	/// メイン装備、サブ装備各画面の表示切替
	/// toSubがtrueでサブ装備タブ表示,falseでメイン装備に切り替え
	/// </summary>
	public void ChangeView_MainSub(bool toSub, PlayerEquipmentInfo.EquipmentCategory _category)
	{
		if (toSub)
		{
			openCategory = OpenCategory.Sub;

			mainEquipmentObject.SetActive(false);
			subEquipmentObject.SetActive(true);

			equCategory = _category;

			// Sub items of the chosen category, in the type-then-id order from CreateView. Index 0
			// fills slot 1.
			List<EquipmentDetail> equipmentList = equipedSubEquipmentList.FindAll(x => x.equipmentType == (int)equCategory + 1);

			// 選択カテゴリ切り替え
			for (int i = 0; i < subEquipmentCategory.Count; i++)
			{
				if (i == (int)equCategory)
				{
					subEquipmentCategory[i].SetActive(true);
				}
				else
				{
					subEquipmentCategory[i].SetActive(false);
				}
			}

			// カテゴリ表示用アイコンのチェック
			string cName = "Icon";
			switch (equCategory)
			{
				case PlayerEquipmentInfo.EquipmentCategory.Weapon:
					cName += "Weapon";
					break;
				case PlayerEquipmentInfo.EquipmentCategory.Head:
					cName += "Head";
					break;
				case PlayerEquipmentInfo.EquipmentCategory.Tops:
					cName += "Tops";
					break;
				case PlayerEquipmentInfo.EquipmentCategory.Bottoms:
					cName += "Bottoms";
					break;
			}
			subEquipmentCategoryIcon.spriteName = cName;

			// The generation table is walked in list order, and the loop stops at the first entry
			// whose threshold is above the current generation, so the table must be sorted by
			// genCount. For example, with entries {0→1, 10→2, 20→3} and generation 15, the result
			// is 2. An empty table, or a first threshold above the generation, leaves the result
			// at 0.
			int maxSubEquip = 0;
			// 世代を元に、扱えるサブ装備の数を算出する
			foreach (var gene in sceneEquipment.enableSubEquipGen)
			{
				if (Header.GetInstance().GetGenerationCnt() >= gene.genCount)
				{
					maxSubEquip = gene.subEquipCount;
				}
				else
				{
					break;
				}
			}

			// サブ装備2個目の開放済み・未開放を切り替える
			if (maxSubEquip >= 2)
			{
				subEquipmentLock[0].SetActive(false);
			}
			else
			{
				subEquipmentLock[0].SetActive(true);

				EnableSubEquipGen genData = sceneEquipment.enableSubEquipGen.Find(x => x.subEquipCount == 2);
				if (genData != null)
				{
					subWeaponOpenGenCountLabel[0].text = genData.genCount.ToString();
				}
			}

			// サブ装備3個目の開放済み・未開放を切り替える
			if (maxSubEquip >= 3)
			{
				subEquipmentLock[1].SetActive(false);
			}
			else
			{
				subEquipmentLock[1].SetActive(true);

				EnableSubEquipGen genData = sceneEquipment.enableSubEquipGen.Find(x => x.subEquipCount == 3);
				if (genData != null)
				{
					subWeaponOpenGenCountLabel[1].text = genData.genCount.ToString();
				}
			}

			// サブ装備4個目の開放済み・未開放を切り替える
			if (maxSubEquip >= 4)
			{
				subEquipmentLock[2].SetActive(false);
			}
			else
			{
				subEquipmentLock[2].SetActive(true);

				EnableSubEquipGen genData = sceneEquipment.enableSubEquipGen.Find(x => x.subEquipCount == 4);
				if (genData != null)
				{
					subWeaponOpenGenCountLabel[2].text = genData.genCount.ToString();
				}
			}

			// Slot i (0-based) is hidden completely when the lock for that slot is active.
			// Otherwise it shows the i-th item of the category, or the empty marker if there are
			// fewer items. For example, with maxSubEquip 2 and one item, slot 1 shows the item,
			// slot 2 shows the empty marker, and slots 3 and 4 show only their locks.
			for (int i = 0; i < 4; i++)
			{
				if (i > 0 && subEquipmentLock[i-1].activeSelf)
				{
					subEquipment[i].SetActive(false);
					subNoEquipment[i].SetActive(false);
				}
				else if (equipmentList.Count >= i + 1)
				{
					subEquipment[i].SetActive(true);
					subNoEquipment[i].SetActive(false);

					// 装備レベル
					if (equipmentList[i].level >= equipmentList[i].maxLevel)
					{
						subWeaponLevelLabel[i].text = Torteza.Localize.GetWord("weapon_equipment_level_max");
						subWeaponLevelNumLabel[i].text = string.Format(Torteza.Localize.GetWord("weapon_equipment_level_max_num"), "MAX");
					}
					else
					{
						subWeaponLevelLabel[i].text = Torteza.Localize.GetWord("weapon_equipment_level");
						subWeaponLevelNumLabel[i].text = equipmentList[i].level.ToString();
					}

					// アイコン取得処理
					OmIconTextureAttach subAttach = subWeaponTexture[i].GetComponent<OmIconTextureAttach>();
					if (subAttach != null)
					{
						subWeaponTexture[i].mainTexture = null;

						iconInfo.Clear();
						iconInfo.Add("item_type", 1);
						iconInfo.Add("item_id", equipmentList[i].equipmentId);
						iconInfo.Add("mng_id", equipmentList[i].manageId_man);
						iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
						iconInfo.Add("avatar_category", equipmentList[i].equipmentType);
						iconInfo.Add("rarity", equipmentList[i].rarity);
						subAttach.Load(iconInfo);
					}
				}
				else
				{
					subEquipment[i].SetActive(false);
					subNoEquipment[i].SetActive(true);
				}
			}
		}
		else
		{
			// Switching back only swaps the two panels. The sub widgets keep their content until
			// the next ChangeView_MainSub call.
			openCategory = OpenCategory.Main;
			mainEquipmentObject.SetActive(true);
			subEquipmentObject.SetActive(false);
		}
	}

	/// <summary>
	/// 装備、見た目の切り替え
	/// isAppearanceがtrueで見た目に切り替え
	/// </summary>
	public void ChangeView_Appearance(bool isAppearance)
	{
		if (isAppearance)
		{
			openCategory = OpenCategory.Appearance;
			equipmentObject.SetActive(false);
			appearanceObject.SetActive(true);

			// 見た目アイテム装備OFF時
			Color c = viewSetEnableButtonOn.color;
			if (sceneEquipment.enabledViewSet)
			{
				c.a = 1;
			}
			else
			{
				c.a = 0;
			}
			viewSetEnableButtonOn.color = c;
			headEquipOffSprAppearance.gameObject.SetActive(!sceneEquipment.isShowHead);
			playerSprite.SetEditPartsVisible(true);
			playerSprite.SetVisibleHead(sceneEquipment.isShowHead);
			// When cosmetics are off, the Spine avatar is replaced by a plain silhouette.
			spineObject.SetActive(sceneEquipment.enabledViewSet);
			noneAvatarSilhouette.SetActive(!sceneEquipment.enabledViewSet);

			// 見た目
			for (int i = 1; i <= 3; i++)
			{
				EquipmentDetail lData = null;
				if (appearanceEquipmentList.Count > 0 && appearanceEquipmentList.Find(x => x.equipmentType == i + 1) != null)
				{
					lData = appearanceEquipmentList.Find(x => x.equipmentType == i + 1);
					if (lData.level >= lData.maxLevel)
					{
						lookWeaponLevelLabel[lData.equipmentType - 2].text = Torteza.Localize.GetWord("weapon_equipment_level_max");
						lookWeaponLevelNumLabel[lData.equipmentType - 2].text = string.Format(Torteza.Localize.GetWord("weapon_equipment_level_max_num"), "MAX");
					}
					else
					{
						lookWeaponLevelLabel[lData.equipmentType - 2].text = Torteza.Localize.GetWord("weapon_equipment_level");
						lookWeaponLevelNumLabel[lData.equipmentType - 2].text = lData.level.ToString();
					}
				}
				else
				{
					// If no cosmetic is set for the category, the main item is shown instead. A
					// category with neither a cosmetic nor a main item is skipped.
					lData = equipedMainEquipmentList.Find(x => x.equipmentType == i + 1);
					if (lData == null)
					{
						continue;
					}
					if (lData.level >= lData.maxLevel)
					{
						lookWeaponLevelLabel[lData.equipmentType - 2].text = Torteza.Localize.GetWord("weapon_equipment_level_max");
						lookWeaponLevelNumLabel[lData.equipmentType - 2].text = string.Format(Torteza.Localize.GetWord("weapon_equipment_level_max_num"), "MAX");
					}
					else
					{
						lookWeaponLevelLabel[lData.equipmentType - 2].text = Torteza.Localize.GetWord("weapon_equipment_level");
						lookWeaponLevelNumLabel[lData.equipmentType - 2].text = lData.level.ToString();
					}
				}

				// アイコン取得処理
				OmIconTextureAttach mAttach = lookWeaponTexture[lData.equipmentType - 2].GetComponent<OmIconTextureAttach>();
				if (mAttach != null)
				{
					lookWeaponTexture[lData.equipmentType - 2].mainTexture = null;

					this.iconInfo.Clear();
					iconInfo.Add("item_type", 1);
					iconInfo.Add("item_id", lData.equipmentId);
					iconInfo.Add("mng_id", lData.manageId_man);
					iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
					iconInfo.Add("avatar_category", lData.equipmentType);
					iconInfo.Add("rarity", lData.rarity);
					mAttach.Load(iconInfo);
				}
			}

			// ロード中はボタンが押せる状態にしない
			if (!noneAvatarSilhouette.activeSelf)
			{
				StartCoroutine(CreateAvatarInfo());
			}
			else
			{
				isLoadedAvatar = true;
			}
		}
		else
		{
			// On return to the main tab, the Spine object is turned back on if cosmetics-off had
			// hidden it. The avatar is then rebuilt, because the cosmetic view may have applied
			// cosmetic parts.
			openCategory = OpenCategory.Main;
			equipmentObject.SetActive(true);
			appearanceObject.SetActive(false);

			headEquipOffSprMain.gameObject.SetActive(!sceneEquipment.isShowHead);
			playerSprite.SetEditPartsVisible(true);
			playerSprite.SetVisibleHead(sceneEquipment.isShowHead);
			if (!spineObject.gameObject.activeSelf)
			{
				spineObject.gameObject.SetActive(true);
			}

			StartCoroutine(CreateAvatarInfo());
		}
	}
	#endregion

	#region Popup
	// 所持リスト表示
	private void ShowEquipmentList(EquipmentDetail _detail, PlayerEquipmentInfo.EquipmentCategory _category)
	{
		// The owned-items list takes over the screen. Every panel, the avatar and all popups of
		// both groups are hidden, and OnBackButton later closes the list and calls CreateView to
		// restore them.
		appearanceObject.SetActive(false);
		equipmentObject.SetActive(false);
		equipmentList.SetActive(true);

		spineObject.SetActive(false);

		foreach (var popup in mainPopupList)
		{
			popup.SetActive(false);
		}
		foreach (var popup in appearancePopupList)
		{
			popup.SetActive(false);
		}

		EquipWeaponEquipmentList resetDat = equipmentList.GetComponent<EquipWeaponEquipmentList>();
		EquipWeaponEquipmentList.EquipmentType listType = EquipWeaponEquipmentList.EquipmentType.None;
		// The list mode follows the open tab. Any other tab value leaves the mode as None.
		if (openCategory == OpenCategory.Main)
		{
			listType = EquipWeaponEquipmentList.EquipmentType.Main;
		}
		else if (openCategory == OpenCategory.Sub)
		{
			listType = EquipWeaponEquipmentList.EquipmentType.Sub;
		}
		else if (openCategory == OpenCategory.Appearance)
		{
			listType = EquipWeaponEquipmentList.EquipmentType.Appearance;
		}

		if (resetDat != null)
		{
			// The sort is reset before Boot, so each opening starts with the default order. The
			// list reports the chosen item through Co_ChangeEquipment.
			resetDat.ResetSortCondition();
			resetDat.Boot(sceneEquipment, listType, _detail, _category);
			resetDat.callbackDecideEquip = Co_ChangeEquipment;
		}
	}

	// 装備変更処理
	public void Co_ChangeEquipment(EquipmentDetail _before, EquipmentDetail _after)
	{
		// Both items are looked up by id in sceneEquipment.equipmentList. This way the flags
		// change on the shared entries that CreateView and the save code read.
		EquipmentDetail bfEquipment = null;
		if (_before != null)
		{
			bfEquipment = sceneEquipment.equipmentList.Find(x => x.id == _before.id);
		}
		EquipmentDetail afEquipment = sceneEquipment.equipmentList.Find(x => x.id == _after.id);

		// When the slot already held an item, the two items swap roles. On the main tab, a chosen
		// item that was a sub item puts the old main item into the sub slot; otherwise the old
		// main item is unequipped. On the sub tab, choosing the item already in the slot unequips
		// it, and choosing an item that is already a sub item changes nothing.
		if (bfEquipment != null && afEquipment != null)
		{
			switch (openCategory)
			{
				case OpenCategory.Main:
					if (afEquipment.equippedType == 3)
					{
						bfEquipment.equippedType = 3;
						afEquipment.equippedType = 2;
					}
					else
					{
						bfEquipment.equippedType = 0;
						afEquipment.equippedType = 2;
					}
					break;

				case OpenCategory.Sub:
					if (bfEquipment.id == afEquipment.id)
					{
						afEquipment.equippedType = 0;
					}
					else if (afEquipment.equippedType != 3)
					{
						// An item taken from a main slot into a sub slot sends the replaced sub
						// item to that main slot, so neither slot is left empty.
						if (afEquipment.equippedType == 2)
						{
							bfEquipment.equippedType = 2;
							afEquipment.equippedType = 3;
						}
						else
						{
							bfEquipment.equippedType = 0;
							afEquipment.equippedType = 3;
						}
					}
					break;

				case OpenCategory.Appearance:
					bfEquipment.equipedMainView = false;
					afEquipment.equipedMainView = true;
					break;
			}
		}
		else
		{
			// When no matching item was in the slot before, the chosen item simply takes the flag
			// for the open tab. On the sub tab, an item taken from a main slot this way leaves
			// that main slot empty.
			switch (openCategory)
			{
				case OpenCategory.Main:
					afEquipment.equippedType = 2;
					break;

				case OpenCategory.Sub:
					afEquipment.equippedType = 3;
					break;

				case OpenCategory.Appearance:
					afEquipment.equipedMainView = true;
					break;
			}
		}

		// The edit is kept only locally until saved. isNoneSave makes the back button ask before
		// leaving, and CreateView redraws and reopens the same tab.
		isNoneSave = true;
		CreateView();
	}

	// アバター生成用コルーチン
	private IEnumerator UploadAvatar()
	{
		if (playerSprite != null)
		{
			playerSprite.SetVisible(false);

			AvatarEquipmentInfo avaInfo = playerSprite.GetPlayerData().avatarInfo;
			if (avaInfo != null)
			{
				if (openCategory == OpenCategory.Appearance)
				{
					if (sceneEquipment.enabledViewSet)
					{
						EquipmentDetail wep = sceneEquipment.equipmentList.Find(x => x.equippedType == 2 && x.equipmentType == 1);
						if (wep != null)
						{
							avaInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)wep.equipmentType);
							avaInfo.AddCategoryParts((AvatarEquipmentInfo.Category)wep.equipmentType, wep.manageId_man, 1, 0);
						}

						List<EquipmentDetail> appDetails = sceneEquipment.equipmentList.FindAll(x => x.equipedMainView);
						if (appDetails.Count > 0)
						{
							foreach (var app in appDetails)
							{
								avaInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)app.equipmentType);
								avaInfo.AddCategoryParts((AvatarEquipmentInfo.Category)app.equipmentType, app.manageId_man, 1, 0);
							}
						}
					}
					else
					{
						yield break;
					}
				}
				else
				{
					if (!sceneEquipment.enabledViewSet)
					{
						List<EquipmentDetail> mainDetails = sceneEquipment.equipmentList.FindAll(x => x.equippedType == 2);
						if (mainDetails.Count > 0)
						{
							foreach (var main in mainDetails)
							{
								avaInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)main.equipmentType);
								avaInfo.AddCategoryParts((AvatarEquipmentInfo.Category)main.equipmentType, main.manageId_man, 1, 0);
							}
						}
					}
				}

				playerSprite.ReloadSkeletonData();
				playerSprite.ReloadAvatar();
			}

			while (!playerSprite.IsDoneAvatar())
			{
				yield return null;
			}
			playerSprite.SetActive(true);
		}
		yield break;
	}

	// トップページへ遷移
	private void ReturnTop(bool isSaved)
	{
		// isSaved selects which of the two scene calls runs before the screen returns to the top
		// page: UpdateDefaultEquipment for a save, ReloadDefaultEquipment otherwise.
		if (isSaved)
		{
			sceneEquipment.UpdateDefaultEquipment();
		}
		else
		{
			sceneEquipment.ReloadDefaultEquipment();
		}
		sceneEquipment.ShowBackTop();
	}
	#endregion

	#region ボタン
	// ×ボタン
	public void OnBackButton()
	{
		// The back button is ignored while the avatar is loading.
		if (isLoadedAvatar)
		{
			// When the owned-items list is open, back only closes it and redraws the screen.
			if (equipmentList.activeSelf)
			{
				equipmentList.SetActive(false);
				CreateView();
			}
			else
			{
				// With unsaved edits, back asks for confirmation first. The popup's decide button
				// leaves through Co_ReturnTop.
				if (isNoneSave)
				{
					OpenPopupMain(MainPopup.NoneSaveConfirm);
				}
				else
				{
					ReturnTop(false);
				}
			}
		}
	}

	// 決定ボタン
	public void OnEquipDecideButton()
	{
		// The confirm popup's decide button runs DecideSaveEquipment, which saves and then returns
		// to the top page.
		OpenPopupMain(MainPopup.SaveEquipConfirm);
	}

	// 着せ替え
	public void OnAvatarSceneChangeButton()
	{
		StartCoroutine(Co_AvatarSceneChange());
	}

	// 装備設定保存処理
	private void DecideSaveEquipment()
	{
		// Passing false makes SaveEquipment return to the top page once both sets are stored.
		StartCoroutine(SaveEquipment(false));
	}

	private IEnumerator Co_AvatarSceneChange()
	{
		// The equipment is saved first, with sceneChange true so that SaveEquipment does not also
		// call ReturnTop. Only then does the fade start.
		yield return StartCoroutine(SaveEquipment(true));

		// フェードイン・フェードアウト
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, () =>
		{
			// 着せ替え画面へ
			GameManager.ChangeScene(GameManager.Scene.Avatar, GameManager.Fade.None, 0.5f, 0f, true);
		});
	}

	// 装備設定保存コルーチン
	private IEnumerator SaveEquipment(bool sceneChange)
	{
		// One id list per category. Each list is sent as exactly five slots: the main item first,
		// then the sub items, then zero padding.
		List<int> weaponIdList = new List<int>();
		List<int> headIdList = new List<int>();
		List<int> topsIdList = new List<int>();
		List<int> bottomsIdList = new List<int>();

		// i runs from 0 to 3, so equipmentType runs from 1 to 4 (weapon, head, tops, bottoms). At
		// most one main item per category is taken, the first one the Find returns.
		for (int i = 0; i <= 3; i++)
		{
			EquipmentDetail mainEquip = new EquipmentDetail();
			List<EquipmentDetail> subEquipList = new List<EquipmentDetail>();
			mainEquip = sceneEquipment.equipmentList.Find(x => x.equipmentType == i + 1 && x.equippedType == 2);
			subEquipList = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == i + 1 && x.equippedType == 3);

			if (mainEquip != null)
			{
				switch (i)
				{
					case 0:
						weaponIdList.Add(mainEquip.id);
						break;
					case 1:
						headIdList.Add(mainEquip.id);
						break;
					case 2:
						topsIdList.Add(mainEquip.id);
						break;
					case 3:
						bottomsIdList.Add(mainEquip.id);
						break;
				}
			}

			// Sub ids are added only when the subEquipment widget list is assigned and not empty.
			// Their order is the order of the scene list, not the sorted display order.
			if (subEquipment != null && subEquipment.Count > 0)
			{
				foreach (var data in subEquipList)
				{
					switch (i)
					{
						case 0:
							weaponIdList.Add(data.id);
							break;
						case 1:
							headIdList.Add(data.id);
							break;
						case 2:
							topsIdList.Add(data.id);
							break;
						case 3:
							bottomsIdList.Add(data.id);
							break;
					}
				}
			}
		}

		// 余りの数を0で穴埋め
		if (weaponIdList != null && weaponIdList.Count < 5)
		{
			int finWeapon = 5 - weaponIdList.Count;
			for (int wep = 0; wep < finWeapon; wep++)
			{
				weaponIdList.Add(0);
			}
		}

		if (headIdList != null && headIdList.Count < 5)
		{
			int finhead = 5 - headIdList.Count;
			for (int hea = 0; hea < finhead; hea++)
			{
				headIdList.Add(0);
			}
		}

		if (topsIdList != null && topsIdList.Count < 5)
		{
			int finTop = 5 - topsIdList.Count;
			for (int top = 0; top < finTop; top++)
			{
				topsIdList.Add(0);
			}
		}

		if (bottomsIdList != null && bottomsIdList.Count < 5)
		{
			int finBottoms = 5 - bottomsIdList.Count;
			for (int bot = 0; bot < finBottoms; bot++)
			{
				bottomsIdList.Add(0);
			}
		}

		// デフォルトに装備保存
		yield return StartCoroutine(sceneEquipment.SetEquipment(1, 
																		weaponIdList, 
																		headIdList, 
																		topsIdList, 
																		bottomsIdList));

		// The lists are emptied for the cosmetic save. The weapon list gets no ids and is sent as
		// five zeros.
		weaponIdList.Clear();
		headIdList.Clear();
		topsIdList.Clear();
		bottomsIdList.Clear();

		List<EquipmentDetail> appearance = sceneEquipment.equipmentList.FindAll(x => x.equipedMainView);

		// app runs from 1 to 3, so equipmentType runs from 2 to 4. At most one cosmetic item per
		// category is stored, as the first id of its list.
		for (int app = 1; app <= 3; app++)
		{
			EquipmentDetail apperanceEquip = appearance.Find(x => x.equipmentType == app + 1);

			if (apperanceEquip != null)
			{
				switch (app)
				{
					case 1:
						headIdList.Add(apperanceEquip.id);
						break;
					case 2:
						topsIdList.Add(apperanceEquip.id);
						break;
					case 3:
						bottomsIdList.Add(apperanceEquip.id);
						break;
				}
			}
		}

		// 余りの数を0で穴埋め
		if (weaponIdList != null && weaponIdList.Count < 5)
		{
			int finWeapon = 5 - weaponIdList.Count;
			for (int wep = 0; wep < finWeapon; wep++)
			{
				weaponIdList.Add(0);
			}
		}

		if (headIdList != null && headIdList.Count < 5)
		{
			int finhead = 5 - headIdList.Count;
			for (int hea = 0; hea < finhead; hea++)
			{
				headIdList.Add(0);
			}
		}

		if (topsIdList != null && topsIdList.Count < 5)
		{
			int finTop = 5 - topsIdList.Count;
			for (int top = 0; top < finTop; top++)
			{
				topsIdList.Add(0);
			}
		}

		if (bottomsIdList != null && bottomsIdList.Count < 5)
		{
			int finBottoms = 5 - bottomsIdList.Count;
			for (int bot = 0; bot < finBottoms; bot++)
			{
				bottomsIdList.Add(0);
			}
		}

		// 見た目に装備保存
		yield return StartCoroutine(sceneEquipment.SetEquipment(4, 
																		weaponIdList, 
																		headIdList, 
																		topsIdList, 
																		bottomsIdList));

		// The header's total power is set from the totals of the last CreateView.
		Header.GetInstance().SetTotalPower(totalStatus);

		// When a scene change follows, Co_AvatarSceneChange handles navigation itself, so the
		// screen does not return to the top page here.
		if (!sceneChange && sceneEquipment != null)
		{
			ReturnTop(true);
		}
		yield break;
	}

	/// <summary>
	/// Seeds the cosmetic slots from the current main head, tops and bottoms before cosmetics are
	/// first enabled. The matching entries are flagged, added to appearanceEquipmentList, and sent
	/// to slot 4 without zero padding.
	/// </summary>
	private IEnumerator SaveFirstAppearance()
	{
		List<int> weaponIdList = new List<int>();
		List<int> headIdList = new List<int>();
		List<int> topsIdList = new List<int>();
		List<int> bottomsIdList = new List<int>();

		for (int app = 1; app <= 3; app++)
		{
			EquipmentDetail appearance = equipedMainEquipmentList.Find(x => x.equipmentType == app + 1);

			if (appearance != null)
			{
				EquipmentDetail equip = sceneEquipment.equipmentList.Find(x => x.id == appearance.id);
				if (equip != null)
				{
					equip.equipedMainView = true;
					appearanceEquipmentList.Add(equip);
				}

				switch (app)
				{
					case 1:
						headIdList.Add(equip.id);
						break;
					case 2:
						topsIdList.Add(equip.id);
						break;
					case 3:
						bottomsIdList.Add(equip.id);
						break;
				}
			}
		}

		// The scene's default cosmetic data is refreshed only from the completion callback, after
		// the slot-4 write.
		yield return StartCoroutine(sceneEquipment.SetEquipment(4, 
																		weaponIdList, 
																		headIdList, 
																		topsIdList, 
																		bottomsIdList, 
																		() =>
																		{
																			sceneEquipment.UpdateDefaultAppearanceEquipment();
																		}));
		yield break;
	}
	#endregion

	#region androidの戻るボタン
	public void CallOnBackButton()
	{
		// While the tutorial panel exists, the Android back key answers its dialog with yes if the
		// dialog is open, and otherwise does nothing. The normal back handling runs only once the
		// panel is gone.
		if(tutorialPanel != null)
		{
			OmModalDialog dialog = tutorialPanel.GetComponent<OmModalDialog>();
			if(dialog != null && dialog.IsOpened())
			{
				dialog.OnSelectedYes();
			}
		}
		else
		{
			OnBackButton();
		}
	}
	#endregion

	#region 見た目着せ替え
	public void UpdateAppearanceRef()
	{
		// Runs after UpdateLookingSetting has changed enabledViewSet. When cosmetics are enabled,
		// CreateView redraws everything and reopens the cosmetic tab through openCategory. When
		// they are off, only the silhouette replaces the avatar.
		ClosePopupAppearance();
		// 見た目アイテム装備ONに
		Color c = viewSetEnableButtonOn.color;
		if (sceneEquipment.enabledViewSet)
		{
			c.a = 1;
			noneAvatarSilhouette.SetActive(false);
			spineObject.SetActive(true);
			CreateView();
		}
		else
		{
			c.a = 0;
			noneAvatarSilhouette.SetActive(true);
			spineObject.SetActive(false);
		}
		viewSetEnableButtonOn.color = c;
	}
	#endregion

	#region 見た目ポップアップ処理
	private void OpenPopupAppearance(AppearancePopup _pop, List<EquipmentDetail> detailList = null, int setIndex = 0)
	{
		// All cosmetic popups are hidden before the requested one is shown, so only one is visible
		// at a time. Each case then connects that popup's buttons to handlers in this class.
		foreach (var popup in appearancePopupList)
		{
			popup.SetActive(false);
		}

		appearancePopupObject.SetActive(true);
		GameObject viewObject = appearancePopupList[(int)_pop];
		viewObject.SetActive(true);

		switch (_pop)
		{
			case AppearancePopup.ErrorAppearance:
				PopupAppearanceAlert resetDat = viewObject.GetComponent<PopupAppearanceAlert>();
				if (resetDat != null)
				{
					resetDat.callback = ClosePopupAppearance;
				}
				break;

			case AppearancePopup.ConfirmAppearanceOff:
				PopupAppearanceRefConfirm goOff = viewObject.GetComponent<PopupAppearanceRefConfirm>();
				if (goOff != null)
				{
					// Confirming turns cosmetics off on the scene and then calls
					// UpdateAppearanceRef to swap in the silhouette.
					goOff.Boot(() =>
					{
						StartCoroutine(sceneEquipment.UpdateLookingSetting(false, UpdateAppearanceRef));
					},
					ClosePopupAppearance);
				}
				break;

			case AppearancePopup.AppearanceSet:
				PopupAppearanceSetInfomation appSet = viewObject.GetComponent<PopupAppearanceSetInfomation>();
				if (appSet != null)
				{
					// The set popup reports a save request through Co_AppearanceSet and a recall
					// request through Co_AppearanceSetCall.
					appSet.Boot(sceneEquipment, ClosePopupAppearance, Co_AppearanceSet, Co_AppearanceSetCall);
				}
				break;

			case AppearancePopup.CallAppearanceSet:
				PopupAppearanceCallEquipSet callApp = viewObject.GetComponent<PopupAppearanceCallEquipSet>();
				if (callApp != null)
				{
					// Recalling a set hands the saved items and the current main list to the
					// popup. Confirming the popup calls Co_ChangeAppearanceFromSet.
					callApp.Boot(detailList, setIndex, equipedMainEquipmentList, Co_ChangeAppearanceFromSet, ClosePopupAppearance);
				}
				break;

			case AppearancePopup.SetAppearanceSet:
				PopupAppearanceSaveEquipSet setApp = viewObject.GetComponent<PopupAppearanceSaveEquipSet>();
				if (setApp != null)
				{
					setApp.Boot(sceneEquipment, setIndex, equipedMainEquipmentList, Co_SaveAppearanceSet, ClosePopupAppearance);
				}
				break;

			case AppearancePopup.FinishAppearanceSet:
				PopupMainAppSetSaveFinish finApp = viewObject.GetComponent<PopupMainAppSetSaveFinish>();
				if (finApp != null)
				{
					finApp.callback = ClosePopupAppearance;
				}
				break;
		}
	}

	public void ClosePopupAppearance()
	{
		foreach (var popup in appearancePopupList)
		{
			popup.SetActive(false);
		}

		appearancePopupObject.SetActive(false);
	}

	private void Co_AppearanceSet(int index)
	{
		// The save popup opens only when at least one cosmetic item is flagged. With none, the
		// popup chain simply closes.
		List<EquipmentDetail> equipList = sceneEquipment.equipmentList.FindAll(x => x.equipedMainView);
		if (equipList != null && equipList.Count > 0)
		{
			ClosePopupAppearance();
			int localIndex = index;
			OpenPopupAppearance(AppearancePopup.SetAppearanceSet, null, localIndex);
		}
		else
		{
			// 装備中の見た目アイテムが無かったら
			ClosePopupAppearance();
		}
	}

	private void Co_AppearanceSetCall(int index, List<EquipmentDetail> setDetails)
	{
		ClosePopupAppearance();
		OpenPopupAppearance(AppearancePopup.CallAppearanceSet, setDetails, index);
	}

	private void Co_ChangeAppearanceFromSet(List<EquipmentDetail> equipSet)
	{
		// Every cosmetic flag is cleared first, so categories missing from the recalled set end up
		// empty. Items in the set are then matched by id to the shared entries.
		foreach (var app in sceneEquipment.equipmentList)
		{
			if (app.equipedMainView)
			{
				app.equipedMainView = false;
			}
		}
		if (equipSet.Count > 0)
		{
			foreach (var item in equipSet)
			{
				EquipmentDetail e = sceneEquipment.equipmentList.Find(x => x.id == item.id);
				if (e != null)
				{
					e.equipedMainView = true;
				}
			}
		}

		ClosePopupAppearance();
		CreateView();
	}

	private void Co_SaveAppearanceSet(int index)
	{
		StartCoroutine(SaveAppearanceSet(index));
	}

	private IEnumerator SaveAppearanceSet(int setIndex)
	{
		List<int> weaponIdList = new List<int>();
		List<int> headIdList = new List<int>();
		List<int> topsIdList = new List<int>();
		List<int> bottomsIdList = new List<int>();

		// At most one cosmetic item per category goes into each list. The weapon list is always
		// five zeros.
		for (int i = 1; i <= 3; i++)
		{
			EquipmentDetail appEquip = new EquipmentDetail();
			appEquip = sceneEquipment.equipmentList.Find(x => x.equipmentType == i + 1 && x.equipedMainView);

			if (appEquip != null)
			{
				switch (i)
				{
					case 1:
						headIdList.Add(appEquip.id);
						break;
					case 2:
						topsIdList.Add(appEquip.id);
						break;
					case 3:
						bottomsIdList.Add(appEquip.id);
						break;
				}
			}
		}

		for (int wep = 0; wep < 5; wep++)
		{
			weaponIdList.Add(0);
		}

		if (headIdList != null && headIdList.Count < 5)
		{
			int finhead = 5 - headIdList.Count;
			for (int hea = 0; hea < finhead; hea++)
			{
				headIdList.Add(0);
			}
		}

		if (topsIdList != null && topsIdList.Count < 5)
		{
			int finTop = 5 - topsIdList.Count;
			for (int top = 0; top < finTop; top++)
			{
				topsIdList.Add(0);
			}
		}

		if (bottomsIdList != null && bottomsIdList.Count < 5)
		{
			int finBottoms = 5 - bottomsIdList.Count;
			for (int bot = 0; bot < finBottoms; bot++)
			{
				bottomsIdList.Add(0);
			}
		}

		// setIndex 1 maps to slot 5 and setIndex 2 to slot 6. Any other index leaves slot 0.
		int setNum = 0;
		if (setIndex == 1)
		{
			setNum = 5;
		}
		else if (setIndex == 2)
		{
			setNum = 6;
		}

		yield return StartCoroutine(sceneEquipment.SetEquipment(setNum, 
																weaponIdList, 
																headIdList, 
																topsIdList, 
																bottomsIdList, 
																() =>
				{
					ClosePopupAppearance();
					StartCoroutine(sceneEquipment.LoadEquipmentSet());
					OpenPopupAppearance(AppearancePopup.FinishAppearanceSet);
				}));
	}
	#endregion

	#region BtnOnClick
	// メインボタン
	public void OnMainButton()
	{
		// Switching back to main is allowed with cosmetics off, since no avatar load starts on the
		// cosmetic tab then, and otherwise only once the avatar has loaded.
		if (!sceneEquipment.enabledViewSet || isLoadedAvatar)
		{
			ChangeView_Appearance(false);
		}
	}

	// 見た目ボタン
	public void OnAppearanceButton()
	{
		if (isLoadedAvatar)
		{
			ChangeView_Appearance(true);
		}
	}

	// 見た目-頭アイテム装備-OFF
	public void OnHeadOffButtonAppearance()
	{
		// Most cosmetic-tab controls show the error popup while cosmetics are off, instead of
		// acting.
		if (!sceneEquipment.enabledViewSet)
		{
			// 見た目アイテム装備OFFを促す
			OpenPopupAppearance(AppearancePopup.ErrorAppearance);
		}
		else
		{
			// The head setting is changed through the scene, and the check mark and sprite head
			// are updated only in its callback.
			StartCoroutine(sceneEquipment.ShowHeadSettingChange(() =>
			{
				headEquipOffSprAppearance.gameObject.SetActive(!sceneEquipment.isShowHead);
				playerSprite.SetEditPartsVisible(true);
				playerSprite.SetVisibleHead(sceneEquipment.isShowHead);
			}));
		}
	}

	// 見た目-装備セットボタン
	public void OnAppearanceSetButton()
	{
		if (!sceneEquipment.enabledViewSet)
		{
			// 見た目アイテム装備OFFを促す
			OpenPopupAppearance(AppearancePopup.ErrorAppearance);
		}
		else
		{
			// ロード中にボタンを押せないようにする
			if (isLoadedAvatar)
			{
				OpenPopupAppearance(AppearancePopup.AppearanceSet);
			}
		}
	}

	// 見た目-アイテム装備-ON
	public void OnAppearanceRefButton()
	{
		// With cosmetics on, the button asks before turning them off. With cosmetics off, it turns
		// them on at once.
		if (sceneEquipment.enabledViewSet)
		{
			OpenPopupAppearance(AppearancePopup.ConfirmAppearanceOff);
		}
		else
		{
			StartCoroutine(ChangeLookingSetting());
		}
	}

	private IEnumerator ChangeLookingSetting()
	{
		// When no cosmetic items exist yet, the current main items are saved as the first
		// cosmetics before cosmetics are enabled.
		if (appearanceEquipmentList.Count <= 0)
		{
			yield return StartCoroutine(SaveFirstAppearance());
		}
		StartCoroutine(sceneEquipment.UpdateLookingSetting(true, UpdateAppearanceRef));
	}

	// 見た目-装備品ボタン
	public void OnChangeEquipment_Appearance(GameObject obj)
	{
		// ロード中にボタンを押せないようにする
		if (isLoadedAvatar)
		{
			if (!sceneEquipment.enabledViewSet)
			{
				OpenPopupAppearance(AppearancePopup.ErrorAppearance);
			}
			else
			{
				// The category comes from the button name with "Thumbnail" removed. An unknown
				// name leaves equCategory unchanged and the detail null, so the list opens for the
				// previous category.
				string btnName = obj.name.Replace("Thumbnail", string.Empty);
				EquipmentDetail equpDetail = null;

				switch (btnName)
				{
					case "Head":
						equpDetail = appearanceEquipmentList.Find(x => x.equipmentType == 2);
						equCategory = PlayerEquipmentInfo.EquipmentCategory.Head;
						break;
					case "Tops":
						equpDetail = appearanceEquipmentList.Find(x => x.equipmentType == 3);
						equCategory = PlayerEquipmentInfo.EquipmentCategory.Tops;
						break;
					case "Bottoms":
						equpDetail = appearanceEquipmentList.Find(x => x.equipmentType == 4);
						equCategory = PlayerEquipmentInfo.EquipmentCategory.Bottoms;
						break;
				}

				// 装備品があったら交換ポップアップを表示
				if (equpDetail != null)
				{
					// With an item in the slot, the change-confirm popup appears first. An empty
					// slot opens the owned-items list directly.
					OpenPopupMain(MainPopup.EquipChangeConfirm, equpDetail);
				}
				else // 存在しなかったら直接一覧画面へ
				{
					ShowEquipmentList(null, equCategory);
				}
			}
		}
	}
	#endregion

	#region 装備ポップアップ
	private void OpenPopupMain(MainPopup _pop, EquipmentDetail detail = null, List<EquipmentDetail> mainList = null, List<EquipmentDetail> detailList = null, int setIndex = 0)
	{
		// Unlike the cosmetic variant, the other main popups are not hidden first, so the
		// requested one is added on top. ClosePopupMain hides all of them.
		mainPopupObject.SetActive(true);
		GameObject viewObject = mainPopupList[(int)_pop];
		viewObject.SetActive(true);

		switch (_pop)
		{
			case MainPopup.EquipChangeConfirm:
				PopupMainChangeEquipment mainChange = viewObject.GetComponent<PopupMainChangeEquipment>();
				if (mainChange != null)
				{
					// The popup's first button opens the owned-items list for the current
					// category, the second closes the popup, and the third shows this item's
					// details through the scene.
					mainChange.Boot(sceneEquipment, detail, PopupMainChangeEquipment.ShowType.ChangeConfirm,
						() =>
						{
							ShowEquipmentList(detail, equCategory);
							ClosePopupMain();
						}, ClosePopupMain, () =>
						{
							sceneEquipment.ShowEquipmentDetail(detail, null);
						});
				}
				break;

			case MainPopup.EquipmentSet:
				PopupMainSetInfomation mainSet = viewObject.GetComponent<PopupMainSetInfomation>();
				if (mainSet != null)
				{
					mainSet.Boot(sceneEquipment, ClosePopupMain, Co_EquipmentSet, Co_EquipmentSetCall);
				}
				break;

			case MainPopup.CallEquipmentSet:
				PopupMainCallEquipSet callSet = viewObject.GetComponent<PopupMainCallEquipSet>();
				if (callSet != null)
				{
					callSet.Boot(sceneEquipment, setIndex, mainList, detailList, Co_ChangeEquipFromSet, ClosePopupMain);
				}
				break;

			case MainPopup.SetEquipmentSet:
				PopupMainSaveEquipSet setSet = viewObject.GetComponent<PopupMainSaveEquipSet>();
				if (setSet != null)
				{
					setSet.Boot(sceneEquipment, setIndex, Co_SaveEquipmentSet, ClosePopupMain);
				}
				break;

			case MainPopup.FinishEquipmentSet:
				PopupMainAppSetSaveFinish finSet = viewObject.GetComponent<PopupMainAppSetSaveFinish>();
				if (finSet != null)
				{
					finSet.callback = ClosePopupMain;
				}
				break;

			case MainPopup.RandomEquip:
				PopupMainRandom random = viewObject.GetComponent<PopupMainRandom>();
				if (random != null)
				{
					random.Boot(sceneEquipment, Co_ChangeEquipRandom, ClosePopupMain, Co_NoneEquipment);
				}
				break;

			case MainPopup.NoneEquipment:
				PopupMainNoneEquipment none = viewObject.GetComponent<PopupMainNoneEquipment>();
				if (none != null)
				{
					// This popup's close only deactivates its own object.
					none.callbackClose = () =>
					{
						none.gameObject.SetActive(false);
					};
				}
				break;

			// SaveEquipConfirm and NoneSaveConfirm use the same popup component with different
			// decide actions: SaveEquipConfirm saves and returns, while NoneSaveConfirm discards
			// the edits and returns.
			case MainPopup.SaveEquipConfirm:
				PopupMainSaveConfirm confirm = viewObject.GetComponent<PopupMainSaveConfirm>();
				if (confirm != null)
				{
					confirm.callbackDecide = DecideSaveEquipment;
					confirm.callbackCancel = ClosePopupMain;
				}
				break;

			case MainPopup.NoneSaveConfirm:
				PopupMainSaveConfirm end = viewObject.GetComponent<PopupMainSaveConfirm>();
				if (end != null)
				{
					end.callbackDecide = Co_ReturnTop;
					end.callbackCancel = ClosePopupMain;
				}
				break;
		}
	}

	public void ClosePopupMain()
	{
		foreach (var popup in mainPopupList)
		{
			popup.SetActive(false);
		}

		mainPopupObject.SetActive(false);
	}

	private void Co_ReturnTop()
	{
		ReturnTop(false);
	}

	private void Co_EquipmentSet(int index)
	{
		// The save-set popup opens only when some main or sub item is equipped.
		List<EquipmentDetail> equipList = sceneEquipment.equipmentList.FindAll(x => x.equippedType == 2 || x.equippedType == 3);
		if (equipList != null && equipList.Count > 0)
		{
			ClosePopupMain();
			int localIndex = index;
			OpenPopupMain(MainPopup.SetEquipmentSet, null, null, null, localIndex);
		}
		else
		{
			ClosePopupMain();
		}
	}

	private void Co_EquipmentSetCall(int index, List<EquipmentDetail> mainDetails, List<EquipmentDetail> allDetails)
	{
		ClosePopupMain();
		List<EquipmentDetail> argMainList = mainDetails;
		List<EquipmentDetail> argDetailList = allDetails;
		OpenPopupMain(MainPopup.CallEquipmentSet, null, argMainList, argDetailList, index);
	}

	private void Co_ChangeEquipFromSet(List<EquipmentDetail> mainEquip, List<EquipmentDetail> equipSet)
	{
		// Every main and sub flag is cleared first, so the recalled set replaces the whole
		// loadout. Items in mainEquip become main items and are removed from equipSet, and what
		// remains of equipSet becomes sub items.
		foreach (var item in sceneEquipment.equipmentList)
		{
			if (item.equippedType == 2 || item.equippedType == 3)
			{
				item.equippedType = 0;
			}
		}

		foreach (var main in mainEquip)
		{
			// Removing the main items from equipSet stops the next loop from marking them as sub
			// items again. This changes the list that the caller passed in.
			if (equipSet.Contains(main))
			{
				equipSet.Remove(main);
			}

			EquipmentDetail e = sceneEquipment.equipmentList.Find(x => x.id == main.id);
			if (e != null)
			{
				e.equippedType = 2;
			}
		}
		if (equipSet.Count > 0)
		{
			foreach (var sub in equipSet)
			{
				EquipmentDetail e = sceneEquipment.equipmentList.Find(x => x.id == sub.id);
				if (e != null)
				{
					e.equippedType = 3;
				}
			}
		}

		isNoneSave = true;
		ClosePopupMain();
		CreateView();
	}

	private void Co_ChangeEquipRandom(bool mainChange, bool subChange, List<EquipmentDetail> mainEquip, List<EquipmentDetail> equipSet)
	{
		// The two flags select which groups are cleared, so a random roll can replace only the
		// main items, only the sub items, or both. Items are then assigned the same way as for a
		// recalled set.
		if (mainChange)
		{
			foreach (var item in sceneEquipment.equipmentList)
			{
				if (item.equippedType == 2)
				{
					item.equippedType = 0;
				}
			}
		}
		if (subChange)
		{
			foreach (var item in sceneEquipment.equipmentList)
			{
				if (item.equippedType == 3)
				{
					item.equippedType = 0;
				}
			}
		}

		foreach (var main in mainEquip)
		{
			if (equipSet.Contains(main))
			{
				equipSet.Remove(main);
			}

			EquipmentDetail e = sceneEquipment.equipmentList.Find(x => x.id == main.id);
			if (e != null)
			{
				e.equippedType = 2;
			}
		}

		if (equipSet.Count > 0)
		{
			foreach (var sub in equipSet)
			{
				EquipmentDetail e = sceneEquipment.equipmentList.Find(x => x.id == sub.id);
				if (e != null)
				{
					e.equippedType = 3;
				}
			}
		}
		
		// Random gear counts as an unsaved edit, like any other change.
		isNoneSave = true;
		ClosePopupMain();
		CreateView();
	}

	private void Co_NoneEquipment()
	{
		OpenPopupMain(MainPopup.NoneEquipment);
	}

	private void Co_SaveEquipmentSet(int index)
	{
		StartCoroutine(SaveEquipmentSet(index));
	}

	private IEnumerator SaveEquipmentSet(int setIndex)
	{
		List<int> weaponIdList = new List<int>();
		List<int> headIdList = new List<int>();
		List<int> topsIdList = new List<int>();
		List<int> bottomsIdList = new List<int>();

		// Builds the same five-slot id lists as SaveEquipment, from the current main and sub
		// flags.
		for (int i = 0; i <= 3; i++)
		{
			EquipmentDetail mainEquip = new EquipmentDetail();
			List<EquipmentDetail> subEquipList = new List<EquipmentDetail>();
			mainEquip = sceneEquipment.equipmentList.Find(x => x.equipmentType == i + 1 && x.equippedType == 2);
			subEquipList = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == i + 1 && x.equippedType == 3);

			if (mainEquip != null)
			{
				switch (i)
				{
					case 0:
						weaponIdList.Add(mainEquip.id);
						break;
					case 1:
						headIdList.Add(mainEquip.id);
						break;
					case 2:
						topsIdList.Add(mainEquip.id);
						break;
					case 3:
						bottomsIdList.Add(mainEquip.id);
						break;
				}
			}

			if (subEquipment != null && subEquipment.Count > 0)
			{
				foreach (var data in subEquipList)
				{
					switch (i)
					{
						case 0:
							weaponIdList.Add(data.id);
							break;
						case 1:
							headIdList.Add(data.id);
							break;
						case 2:
							topsIdList.Add(data.id);
							break;
						case 3:
							bottomsIdList.Add(data.id);
							break;
					}
				}
			}
		}

		// 余りの数を0で穴埋め
		if (weaponIdList != null && weaponIdList.Count < 5)
		{
			int finWeapon = 5 - weaponIdList.Count;
			for (int wep = 0; wep < finWeapon; wep++)
			{
				weaponIdList.Add(0);
			}
		}

		if (headIdList != null && headIdList.Count < 5)
		{
			int finhead = 5 - headIdList.Count;
			for (int hea = 0; hea < finhead; hea++)
			{
				headIdList.Add(0);
			}
		}

		if (topsIdList != null && topsIdList.Count < 5)
		{
			int finTop = 5 - topsIdList.Count;
			for (int top = 0; top < finTop; top++)
			{
				topsIdList.Add(0);
			}
		}

		if (bottomsIdList != null && bottomsIdList.Count < 5)
		{
			int finBottoms = 5 - bottomsIdList.Count;
			for (int bot = 0; bot < finBottoms; bot++)
			{
				bottomsIdList.Add(0);
			}
		}

		// setIndex 1 maps to slot 2 and setIndex 2 to slot 3. Any other index leaves slot 0.
		int setNum = 0;
		if (setIndex == 1)
		{
			setNum = 2;
		}
		else if(setIndex == 2)
		{
			setNum = 3;
		}

		// 装備設定を適応してリロード
		yield return StartCoroutine(sceneEquipment.SetEquipment(setNum, 
																		weaponIdList, 
																		headIdList, 
																		topsIdList, 
																		bottomsIdList, 
																		() =>
		{
			// After the write, the popup chain closes, the saved sets are reloaded in the
			// background, and the finish popup opens.
			ClosePopupMain();
			StartCoroutine(sceneEquipment.LoadEquipmentSet());
			OpenPopupMain(MainPopup.FinishEquipmentSet);
		}));
	}
	#endregion

	#region BtnOnClick
	// 頭部装備非表示
	public void OnHeadOffButtonMain()
	{
		// The head setting is changed through the scene, and the check mark and sprite head are
		// updated only in its callback.
		StartCoroutine(sceneEquipment.ShowHeadSettingChange(() =>
		{
			headEquipOffSprMain.gameObject.SetActive(!sceneEquipment.isShowHead);
			playerSprite.SetEditPartsVisible(true);
			playerSprite.SetVisibleHead(sceneEquipment.isShowHead);
		}));
	}

	// 装備一式
	public void OnEquipmentSetButton()
	{
		// The set and random popups open only once the avatar has loaded.
		if (isLoadedAvatar)
		{
			OpenPopupMain(MainPopup.EquipmentSet);
		}
	}

	// ランダム装備
	public void OnRandomEquipmentButton()
	{
		if (isLoadedAvatar)
		{
			OpenPopupMain(MainPopup.RandomEquip);
		}
	}

	// 武器関連ボタン
	public void OnSubEquipButton(GameObject obj)
	{
		// The category comes from the button name with "BtnSub" removed. An unknown name does
		// nothing.
		string btnName = obj.name.Replace("BtnSub", string.Empty);
		switch (btnName)
		{
			case "Weapon":
				ChangeView_MainSub(true, PlayerEquipmentInfo.EquipmentCategory.Weapon);
				break;
			case "Head":
				ChangeView_MainSub(true, PlayerEquipmentInfo.EquipmentCategory.Head);
				break;
			case "Tops":
				ChangeView_MainSub(true, PlayerEquipmentInfo.EquipmentCategory.Tops);
				break;
			case "Bottoms":
				ChangeView_MainSub(true, PlayerEquipmentInfo.EquipmentCategory.Bottoms);
				break;
		}
	}

	// サブ装備画面からメイン装備画面へ
	public void OnMainEquipButton()
	{
		// Passing equCategory keeps the last category, so the next ChangeView_MainSub reopens it.
		ChangeView_MainSub(false, equCategory);
	}

	// メイン装備のサムネイルボタン
	public void OnChangeEquipment_Main(GameObject obj)
	{
		// ロード中にボタンを押せないようにする
		if (isLoadedAvatar)
		{
			// The category comes from the button name with "Thumbnail" removed. equCategory is
			// updated, so the list, and a later return to the sub tab, use this category.
			string btnName = obj.name.Replace("Thumbnail", string.Empty);
			EquipmentDetail equpDetail = null;

			switch (btnName)
			{
				case "Weapon":
					equpDetail = equipedMainEquipmentList.Find(x => x.equipmentType == 1);
					equCategory = PlayerEquipmentInfo.EquipmentCategory.Weapon;
					break;
				case "Head":
					equpDetail = equipedMainEquipmentList.Find(x => x.equipmentType == 2);
					equCategory = PlayerEquipmentInfo.EquipmentCategory.Head;
					break;
				case "Tops":
					equpDetail = equipedMainEquipmentList.Find(x => x.equipmentType == 3);
					equCategory = PlayerEquipmentInfo.EquipmentCategory.Tops;
					break;
				case "Bottoms":
					equpDetail = equipedMainEquipmentList.Find(x => x.equipmentType == 4);
					equCategory = PlayerEquipmentInfo.EquipmentCategory.Bottoms;
					break;
			}

			// 装備品があったら交換ポップアップを表示
			if (equpDetail != null)
			{
				OpenPopupMain(MainPopup.EquipChangeConfirm, equpDetail);
			}
			else // 存在しなかったら直接一覧画面へ
			{
				ShowEquipmentList(null, equCategory);
			}
		}
	}
	#endregion 

	#region サブ装備のサムネイルボタン
	public void OnChangeEquipment_Sub(GameObject obj)
	{
		// ロード中にボタンを押せないようにする
		if (isLoadedAvatar)
		{
			// The slot number comes from the button name with "SubEquip" removed. Taps on slots 2
			// to 4 are ignored while their lock overlay is active.
			string btnNum = obj.name.Replace("SubEquip", string.Empty);
			if ((btnNum.Equals("2") && subEquipmentLock[0].activeSelf) ||
				(btnNum.Equals("3") && subEquipmentLock[1].activeSelf) ||
				(btnNum.Equals("4") && subEquipmentLock[2].activeSelf))
			{
				return;
			}

			// The n-th button maps to the n-th item of the sorted category list, matching how
			// ChangeView_MainSub filled the slots. A slot beyond the list's length opens the
			// owned-items list.
			List<EquipmentDetail> equipmentList = equipedSubEquipmentList.FindAll(x => x.equipmentType == (int)equCategory + 1);
			EquipmentDetail equpDetail = null;
			switch (btnNum)
			{
				case "1":
					equpDetail = (equipmentList.Count >= 1 && equipmentList[0] != null) ? equipmentList[0] : null;
					break;
				case "2":
					equpDetail = (equipmentList.Count >= 2 && equipmentList[1] != null) ? equipmentList[1] : null;
					break;
				case "3":
					equpDetail = (equipmentList.Count >= 3 && equipmentList[2] != null) ? equipmentList[2] : null;
					break;
				case "4":
					equpDetail = (equipmentList.Count >= 4 && equipmentList[3] != null) ? equipmentList[3] : null;
					break;
			}

			if (equpDetail != null)
			{
				OpenPopupMain(MainPopup.EquipChangeConfirm, equpDetail);
			}
			else // 存在しなかったら直接一覧画面へ
			{
				ShowEquipmentList(null, equCategory);
			}
		}
	}
	#endregion
}
