/*
 * Drives a player's battle status panel: frame, HP and burst gauges, a synchro gauge, cycling
 * status icons, and timed pop-ups for the skill name, the own-player mark and the equipment info.
 * SetPlayerData fills the fixed labels and then calls UpdateUI, which redraws the gauges and asks
 * BattleManager for the own player's data to set the synchro gauge. Each pop-up shows its object
 * and starts a coroutine that hides it later. The skill name and own-player mark stop a running
 * coroutine and restart it, while the equipment panel ignores requests until its flag clears.
 * Pause and Resume also hold the synchro-max effect.
 */
using UnityEngine;
using System.Collections;
using Belredor.Data;
using Belredor.Battle;
using Belredor.UnitySpine;
using System.Collections.Generic;

public class SpineBattlePlayerAttachUI : SpinePlayerAttachUI
{
	const string BASE_FRAME_NAME_MAN = "battle_status_flame_m";
	const string BASE_FRAME_NAME_WOMAN = "battle_status_flame_w";

	/// <summary>
	/// Used by both the own-player mark and the equipment panel, so each hides after 3 seconds.
	/// </summary>
	const float AUTO_HIDDEN_EQUIP_STATUS_SECONDS = 3.0f;

	[SerializeField]
	private UISprite baseFrameSprite;

	[SerializeField]
	private UILabel hpValueLabel;

	[SerializeField]
	private UISprite burstGauge;

	[SerializeField]
	private GameObject synchroManGaugeRootObj;

	[SerializeField]
	private GameObject synchroWomanGaugeRootObj;

	[SerializeField]
	private UISprite synchroManGaugeSprite;

	[SerializeField]
	private UISprite synchroWomanGaugeSprite;

	[SerializeField]
	private Belredor.UnitySpine.SpineProductionUtility synchroMaxEffectUtil;

	[SerializeField]
	private UILabel skillNameLabel;

	[SerializeField]
	private List<iTweenPositionTo> equipMoveInTweenList = new List<iTweenPositionTo>();

	[SerializeField]
	private GameObject equipRootObj;

	[SerializeField]
	private UILabel equipPowerLabel;

	[SerializeField]
	private UILabel equipSkillLabel;

	[SerializeField]
	private UILabel equipWeaponTypeLabel;

	[SerializeField]
	private UISprite enterMarkSprite;

	[SerializeField]
	private UISprite myselfMarkSprite;

	/// <summary>
	/// Set in each UpdateUI to the man or woman synchro sprite that matches the player's sex,
	/// before its fill is set.
	/// </summary>
	private UISprite syncCurrentGaugeSprite;

	/// <summary>
	/// Buffer that GetBattleStatusIcon refills by ref on each icon refresh.
	/// </summary>
	private List<int> statusIdList = new List<int>();

	/// <summary>
	/// True while the equipment panel is up, so ShowEquipmentStatus ignores repeat calls until
	/// OnEndEquipmentStatus clears it.
	/// </summary>
	private bool isPlayingEquipmentStatus = false;

	private Coroutine skillAutoCoroutine;

	private Coroutine myselfMarkAutoCoroutine;

	/// <summary>
	/// The label's resting position, taken in Start and restored at the start of every skill-name
	/// animation.
	/// </summary>
	private Vector3 skillNamePos = Vector3.zero;

	/// <summary>
	/// Seconds left before the status icons switch page; each UpdateStatusIcon call lowers it by
	/// Time.deltaTime.
	/// </summary>
	private float statusIconUpdateSec = 0.0f;

	/// <summary>
	/// Start index into statusIdList for the next page of icons; moves in steps of 5.
	/// </summary>
	private int nextIconIndex = 0;

	private bool IsMySelf = false;

	void Start()
	{
		this.SetMode(Mode.Battle);

		// ステータスアイコン画像リストを作成
		if (this.statusIconRoot != null)
		{
			// Passing true includes inactive children, so hidden icon slots are in the list too.
			this.statusIconSpriteList = this.statusIconRoot.GetComponentsInChildren<UISprite>(true);
		}
		
		// The position is stored before any animation touches the label, so AutoHiddenSkillName
		// can return it there.
		if (this.skillNameLabel != null)
		{
			// 技名は非表示
			this.skillNameLabel.gameObject.SetActive(false);

			// 座標を保持
			this.skillNamePos = this.skillNameLabel.transform.localPosition;
		}
	}

	// データ確定タイミングで呼ばれる
	public override void SetPlayerData(PlayerData _playerData)
	{
		// The lines below read this.playerData rather than the argument, so they must follow the
		// base call.
		base.SetPlayerData(_playerData);

		// NPC names get a black label effect colour.
		if (this.playerData.IsNpcType() == true)
		{
			// NPC
			this.nameLabel.effectColor = new Color(0, 0, 0);
		}

		if (this.baseFrameSprite != null)
		{
			// Any sex value other than Man picks the woman frame.
			if (this.playerData.Sex == PlayerData.PlayerSex.Man)
			{
				this.baseFrameSprite.spriteName = BASE_FRAME_NAME_MAN;
			}
			else
			{
				this.baseFrameSprite.spriteName = BASE_FRAME_NAME_WOMAN;
			}
		}

		if (this.equipPowerLabel != null)
		{
			this.equipPowerLabel.text = Torteza.Localize.GetWord("player_power") + ":" + this.playerData.TotalPower;
		}

		if (this.equipSkillLabel != null)
		{
			// 必殺技の名前を表示
			this.equipSkillLabel.text = this.playerData.GetGenerationSkillName();
		}

		if (this.equipWeaponTypeLabel != null)
		{
			// 得意武器
			OmProjectSettings.WeaponType t = this.playerData.GetWeaponType();
			
			// A weapon type with no case below leaves this empty, and the label then ends at the
			// bare colon.
			string typeWord = string.Empty;

			switch (t)
			{
				case OmProjectSettings.WeaponType.Double:
					typeWord = Torteza.Localize.GetWord("weapon_type_double");
					break;

				case OmProjectSettings.WeaponType.Fight:
					typeWord = Torteza.Localize.GetWord("weapon_type_fight");
					break;

				case OmProjectSettings.WeaponType.Magic:
					typeWord = Torteza.Localize.GetWord("weapon_type_magic");
					break;

				case OmProjectSettings.WeaponType.Polearm:
					typeWord = Torteza.Localize.GetWord("weapon_type_polearm");
					break;

				case OmProjectSettings.WeaponType.TwoHanded:
					typeWord = Torteza.Localize.GetWord("weapon_type_twohanded");
					break;
			}

			this.equipWeaponTypeLabel.text = Torteza.Localize.GetWord("player_weapon_specialty") + ":" + typeWord;
		}

		// UI更新
		this.UpdateUI();
	}

	public override void ShowMyselfMark()
	{
		if (this.myselfMarkSprite != null)
		{
			// 一度強制停止
			if (this.myselfMarkAutoCoroutine != null)
			{
				// Stopping the old coroutine first keeps it from hiding the mark early, so each
				// call gets a fresh 3 seconds.
				StopCoroutine(this.myselfMarkAutoCoroutine);
				this.myselfMarkAutoCoroutine = null;
			}
			
			// 表示
			this.myselfMarkSprite.gameObject.SetActive(true);
			
			// 一定時間後に非表示
			this.myselfMarkAutoCoroutine = StartCoroutine(AutoHiddenMyselfMark());
		}
	}

	public override void Pause()
	{
		base.Pause();

		// アニメ停止
		if (this.synchroMaxEffectUtil != null)
		{
			// Holds the synchro-max Spine motion along with whatever the base pauses; Resume
			// restarts it.
			this.synchroMaxEffectUtil.Sprite.PauseMotion();
		}
	}

	public override void Resume()
	{
		base.Resume();

		// アニメ再生再開
		if (this.synchroMaxEffectUtil != null)
		{
			this.synchroMaxEffectUtil.Sprite.ResumeMotion();
		}
	}

	// とある時間後に自身マークを非表示にする
	private IEnumerator AutoHiddenMyselfMark()
	{
		// 指定時間待ち
		yield return new WaitForSeconds(AUTO_HIDDEN_EQUIP_STATUS_SECONDS);

		// 非表示
		this.myselfMarkSprite.gameObject.SetActive(false);
		// Cleared so ShowMyselfMark does not try to stop a coroutine that has finished.
		this.myselfMarkAutoCoroutine = null;
	}

	public void ShowSkillName(string skillName)
	{
		if (this.skillNameLabel != null)
		{
			// 一度強制停止
			if (this.skillAutoCoroutine != null)
			{
				StopCoroutine(this.skillAutoCoroutine);
				this.skillAutoCoroutine = null;
			}

			// 表示
			this.skillNameLabel.gameObject.SetActive(true);

			// ラベルをセット
			this.skillNameLabel.text = skillName;

			// 一定時間後に非表示
			this.skillAutoCoroutine = StartCoroutine(AutoHiddenSkillName());
		}
	}

	// とある時間後に技名を非表示にする
	private IEnumerator AutoHiddenSkillName()
	{
		// コルーチン開始時に初期状態にしておく
		this.skillNameLabel.transform.localPosition = this.skillNamePos;
		// Reset here so a restart plays from zero scale and full alpha, whatever state an
		// interrupted run left behind.
		this.skillNameLabel.transform.localScale = Vector3.zero;
		this.skillNameLabel.alpha = 1.0f;

		// 拡大を開始
		iTween.ScaleTo(this.skillNameLabel.gameObject, iTween.Hash("x", 1.2f, "y", 1.2f, "z", 1.2f, "islocal", true, "time", 0.2f));
		// Timeline: the label grows to 1.2 in 0.2 s. At 0.6 s it grows to 1.8 over 0.35 s while a
		// 0.3 s fade runs, so the fade ends at 0.9 s and the scale at 0.95 s, both before the 1 s
		// wait below.
		iTween.ScaleTo(this.skillNameLabel.gameObject, iTween.Hash("x", 1.8f, "y", 1.8f, "z", 1.8f, "islocal", true, "time", 0.35f, "delay", 0.6f));

		// 徐々に消してく
		iTween.ValueTo(this.skillNameLabel.gameObject, iTween.Hash(
			"from", 1.0f,
			"to", 0.0f,
			"time", 0.3f,
			"delay", 0.6f,
			"onupdate","OnUpdateSkillNameValue",
			"onupdatetarget", this.gameObject
		));

		// 指定時間待ち
		yield return new WaitForSeconds(1);

		// Tween強制停止
		iTween.Stop(this.skillNameLabel.gameObject);

		// 非表示
		this.skillNameLabel.gameObject.SetActive(false);
		this.skillAutoCoroutine = null;
	}

	// 消えていく
	public void OnUpdateSkillNameValue(float val)
	{
		// The ValueTo in AutoHiddenSkillName calls this by its string name with values from 1 down
		// to 0, so renaming it breaks the fade.
		this.skillNameLabel.alpha = val;
	}

	public override void PlaySynchronizedGaugeMax()
	{
		if (this.synchroMaxEffectUtil != null)
		{
			this.synchroMaxEffectUtil.PlayAnimationAt(0, true);
		}
	}

	// UIの更新
	protected override void UpdateUI()
	{
		// The base runs first; everything else waits until player data has been set.
		base.UpdateUI();

		// NULLだった場合は、UI上にまだ表示できない
		if (this.playerData != null)
		{
			// ステータス状態アイコン更新
			this.UpdateStatusIcon();

			// HPなど数値
			this.hpValueLabel.text = this.playerData.battleStatus.CurrentHp.ToString() + "/" + this.playerData.battleStatus.MaxHp.ToString();

			// 体力ゲージ
			this.hpGauge.fillAmount = (float)this.playerData.battleStatus.CurrentHp / this.playerData.battleStatus.MaxHp;

			// 激情ゲージ
			this.burstGauge.fillAmount = (float)this.playerData.battleStatus.SpecialGaugePercent / 100.0f;

			// まず男女絵にあったものを一旦クラス変数に登録
			if (this.playerData.Sex == PlayerData.PlayerSex.Man)
			{
				// Only the gauge root that matches the player's sex is toggled; the other root
				// keeps its current active state.
				this.syncCurrentGaugeSprite = this.synchroManGaugeSprite;

				// シンクロゲージ
				if (this.playerData.IsMyself() == true)
				{
					// 自分自身の場合は表示しない
					this.synchroManGaugeRootObj.SetActive(false);
				}
				else
				{
					// シンクロゲージは青を表示
					this.synchroManGaugeRootObj.SetActive(true);
					this.syncCurrentGaugeSprite.spriteName = "battle_heart_blue";
				}
			}
			else
			{
				this.syncCurrentGaugeSprite = this.synchroWomanGaugeSprite;

				if (this.playerData.IsMyself() == true)
				{
					// 自分自身の場合は表示しない
					this.synchroWomanGaugeRootObj.SetActive(false);

					// activeをfalseにしてるのでここは意味なし
					this.syncCurrentGaugeSprite.spriteName = "battle_heart_pink_off";
				}
				else
				{
					// シンクロゲージはピンクを表示
					this.synchroWomanGaugeRootObj.SetActive(true);
					this.syncCurrentGaugeSprite.spriteName = "battle_heart_pink";
				}
			}

			// This gauge shows the own player's synchro with this player, so BattleManager
			// supplies the own player's Spine and, through it, that player's data.
			BattleManager bm = BattleManager.GetInstance();
			
			if (bm != null)
			{
				// 主人公のゲームオブジェクトを取得
				SpineBattlePlayerSprite playerSprite = bm.GetMyselfSpine();
				
				// スプライトを取得できている場合のみ
				if (playerSprite != null)
				{
					// 主人公データを取得
					PlayerData myselfData = playerSprite.GetPlayerData();
					
					// 自分自身のデータだった場合は埋める
					if (ReferenceEquals(myselfData, this.playerData))
					{
						// When this panel belongs to the own player, its gauge is shown full.
						this.syncCurrentGaugeSprite.fillAmount = 1.0f;
					}
					else
					{
						// 現在のゲージ量を覚えておく
						float beforeFillAmount = this.syncCurrentGaugeSprite.fillAmount;
						
						// パーティメンバー配列からシンクロ度を取得する
						int syncedAt = myselfData.GetMemberSynchronizedAt(this.playerData.PositionNumber);
						
						// ゲージの表示量を決める
						float fillAmount = Mathf.Min(syncedAt / 100.0f, 1.0f);
						// Example: syncedAt 75 gives 0.75, and 130 is capped at 1.0.
						this.syncCurrentGaugeSprite.fillAmount = fillAmount;
						
						// The effect fires only when the gauge crosses to full. Going from 0.9 to
						// 1.0 plays it once; a later update that stays at 1.0 starts with
						// beforeFillAmount 1.0 and does not replay it.
						if (beforeFillAmount < 1.0f && fillAmount >= 1.0f)
						{
							// 最大になったらエフェクト再生する
							bm.GetPlayerSpineByPos(this.playerData.PositionNumber).PlaySynchronizedGaugeMax();
						}
					}
				}
			}
		}
	}

	// ステータス状態アイコン更新
	private void UpdateStatusIcon()
	{
		if (this.playerData != null && this.statusIconSpriteList != null)
		{
			// 子要素が無い場合はやらない
			if (this.statusIconSpriteList.Length == 0)
			{
				return;
			}

			// While time remains, this call only counts down and leaves the icons as they are.
			if (this.statusIconUpdateSec > 0.0f)
			{
				// ステータスアイコン切り替え時間を減らす
				this.statusIconUpdateSec -= Time.deltaTime;

				return;
			}

			// 表示対象ステータスアイコンのリストを取得
			this.playerData.GetBattleStatusIcon(ref this.statusIdList);

			// バトルステータスからアイコンを設定する
			this.SetBattleStatusIcon(this.nextIconIndex, this.statusIdList);

			// アイコンのインデックスを切り替え
			if (this.statusIdList.Count >= 5)
			{
				// 参照しているリスト数が、指定数より大きい場合
				// リストの参照位置を更新する
				this.nextIconIndex += 5;

				// 参照位置がリスト要素数を超えていた場合は０に戻す
				if (this.nextIconIndex >= this.statusIdList.Count)
				{
					// Paging example with 12 ids: the index goes 0, 5, 10, then 15 is past the end
					// and wraps to 0. With exactly 5 ids, 5 wraps to 0 at once.
					this.nextIconIndex = 0;
				}
			}
			else
			{
				// 指定数以下のアイコンなら、アイコン配置が変化しないので０でいい
				this.nextIconIndex = 0;
			}

			// 次の切り替え時間を設定
			this.statusIconUpdateSec = 2.0f;
		}
	}

	// 装備の解説
	public override void ShowEquipmentStatus(bool isEnter)
	{
		// 再生中の場合はキャンセル
		if (this.isPlayingEquipmentStatus == true) return;

		// 表示開始
		this.equipRootObj.SetActive(true);

		// 一時乗り降り表記
		this.enterMarkSprite.gameObject.SetActive(isEnter);

		// 指定時間後に全て非表示
		StartCoroutine(this.AutoHiddenEquipStatus());

		// While this is true, a second call returns at the top, so it neither restarts the
		// 3-second wait nor changes the enter mark.
		this.isPlayingEquipmentStatus = true;
	}

	// 指定時間後に全て非表示
	private IEnumerator AutoHiddenEquipStatus()
	{
		// 指定時間待ち
		yield return new WaitForSeconds(AUTO_HIDDEN_EQUIP_STATUS_SECONDS);

		// 表示終了
		this.OnEndEquipmentStatus();
	}

	// 保険
	public void OnEndEquipmentStatus()
	{
		// 非表示
		this.equipRootObj.SetActive(false);

		// It is also callable from outside, as a public method; clearing the flag lets the next
		// ShowEquipmentStatus call show the panel again.
		this.isPlayingEquipmentStatus = false;
	}
}
