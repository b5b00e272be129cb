/*
 * Debug scene for the avatar system. Start builds a male player from fixed NPC and avatar data,
 * creates its Spine sprite under spineRoot, and hooks this scene's handlers into the
 * AvatarSelectedDebugMenu. Part and colour taps in that menu then replace entries in the player's
 * AvatarEquipmentInfo and reload the sprite. Update shows attach progress on a status label, and
 * buttons toggle the head, reset the avatar, cycle attack animations or fade back to the debug
 * menu.
 */
using UnityEngine;
using Belredor;
using Belredor.Avatar;
using Belredor.Data;
using Belredor.UnitySpine;
using System.IO;


/// <summary>
/// アバター新システムテストシーン
/// </summary>
public class SceneDebugAvatar : NativeBaseScene
{

	/// <summary>
	/// アバター情報
	/// </summary>
  
	public UILabel avatarStatus = null;			// アバターの状態を表示
	public GameObject avatarMenuObj;			// アバター選択するメニュー
	public Transform spineRoot;					// 描写対象のスパインを生成する場所
	public AvatarSelectedDebugMenu avatarSelectedMenu = null;	// パーツ選択用小メニュー
	public UILabel weaponAttributeLabel = null;	// 武器属性テキスト



	private SpinePlayerSprite playerSprite = null; 
	private PlayerEquipmentInfo equipmentInfo = null;



	private int attackNumber = 1;		// 切り替えアニメーション番号
	private bool isVisibleHead = true;	// 頭を表示するかどうか

	// 起動
	void Start()
	{
		if(avatarSelectedMenu != null)
		{
			// 選択通知デリゲート設定
			avatarSelectedMenu.onSelectedParts = OnChangeAvatarParts;
			avatarSelectedMenu.onChangeColor = OnChangeAvatarColor;
		}

		PlayerData pdata = new PlayerData();
		pdata.Sex = PlayerData.PlayerSex.Man;
		pdata.LoadDummyNpc("NPC3");
		pdata.LoadCommonSkeletonAsset();
		pdata.LoadAvatarSeries("j00004");
		// The sprite is created from pdata after all of its loads are requested.
		playerSprite = SpinePlayerSprite.Create(pdata, spineRoot);
		playerSprite.SetEditPartsVisible(true);
		playerSprite.SetVisibleHead(isVisibleHead);
	}


	// 更新
	void Update()
	{
		UpdatePlayer();
	}

	private void UpdatePlayer()
	{
		if(playerSprite != null && playerSprite.IsDoneInitialize())
		{
		}
		if(playerSprite != null && avatarStatus != null)
		{
			// The status text is rewritten every frame from the sprite's current attach state.
			if(playerSprite.IsDoneAvatar())
			{
				avatarStatus.text = "Avatar Attached";
			}
			else
			{
				avatarStatus.text = "Avatar Loading...";
			}
		}
	}

	/// <summary>
	/// アバターの再ロード
	/// </summary>
	public void OnLoadAvatar()
	{
	}


	/// <summary>
	/// アバターのリセット
	/// </summary>
	public void OnResetAvatar()
	{
		// The avatar is reset only after it has finished attaching.
		if(playerSprite != null && playerSprite.IsDoneAvatar())
		{
			playerSprite.ResetAvatar();
		}
	}


	/// <summary>
	/// メニュー戻り
	/// </summary>
	public void OnEndScene()
	{
		// OnEndFade runs when the white fade-out completes.
		GameManager.PlayFade(GameManager.Fade.WhiteOut, 1.0f, OnEndFade);
	}

	public void OnEndFade()
	{
		GameManager.ChangeScene(GameManager.Scene.DebugMenu,
								GameManager.Fade.None,
								_isUsedSceneLoading: true);
	}


	/// <summary>
	/// 頭パーツの表示切り替え
	/// </summary>
	public void OnChangeVisibleHead()
	{
		// Ignored until the sprite has initialised, so the flag and the sprite stay in step.
		if(playerSprite != null && playerSprite.IsDoneInitialize())
		{
			isVisibleHead = !isVisibleHead;
			playerSprite.SetEditPartsVisible(true);
			playerSprite.SetVisibleHead(isVisibleHead);
		}
	}


	/// <summary>
	/// アバターパーツの更新
	/// </summary>
	public void OnChangeAvatarParts(AvatarEquipmentInfo.Category category, string manageId, int colorNumber, PlayerData.PlayerSex sex)
	{
		if(playerSprite != null)
		{
			AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			AvatarEquipmentInfo.PartsInfo partsInfo = avatarInfo.GetCategoryParts(category);

			// The category's current part is removed first, then one entry with the new manage id
			// is added; ReloadAvatar applies the change.
			avatarInfo.RemoveCategoryParts(category);
			// A None sex from the menu, sent for files without an "_m" or "_w" suffix, falls back
			// to the player's sex.
			if(sex == PlayerData.PlayerSex.None)
			{
				sex = playerSprite.GetPlayerData().Sex;
			}

			avatarInfo.AddCategoryPartsWithSex(category, manageId, colorNumber, 0, sex);

			playerSprite.ReloadAvatar();
		}
	}


	/// <summary>
	/// アバター色の更新
	/// </summary>
	public void OnChangeAvatarColor(AvatarEquipmentInfo.Category category, int colorNumber)
	{
		if(playerSprite != null)
		{
			AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
			AvatarEquipmentInfo.PartsInfo partsInfo = avatarInfo.GetCategoryParts(category);

			// A colour change needs a part already in that category; otherwise nothing happens.
			if(partsInfo == null)
			{
				return;
			}

			// Keeps the manage id and swaps only the colour; unlike a part change, it passes no
			// sex.
			string manageId = partsInfo.GetManageId();
			avatarInfo.RemoveCategoryParts(category);
			avatarInfo.AddCategoryParts(category, manageId, colorNumber, 0);

			playerSprite.ReloadAvatar();
		}
	}


	/// <summary>
	/// アタックモーション
	/// </summary>
	public void OnAttackMotion()
	{
		if(playerSprite != null)
		{
			// Cycles through ds_atk1 to ds_atk4; after 4, the counter wraps back to 1.
			string attackAnimName = string.Format("ds_atk{0}", attackNumber);
			playerSprite.PlayAnimation(attackAnimName, false, 1.0f);

			attackNumber++;
			if(attackNumber > 4)
			{
				attackNumber = 1;
			}
		}
	}


	/// <summary>
	/// 武器属性を検証用に替える
	/// </summary>
	public void OnNextWeaponAttribute()
	{
	}
}
