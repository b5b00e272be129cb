/*
 * Drives the local player's battle HUD: the skill buttons, the special (burst) gauge, the switch
 * between battle and stamp input, and the tutorial tips. SyncPlayer takes the current player and
 * playing data, refreshes the skill buttons and the gauge fill, and moves the gauge state machine.
 * The state goes from Default to Loop when the gauge reaches 100, which makes the gauge tappable.
 * A tap asks the burst callback, and in emulator mode ToWaitExecuteBurstSkill moves the state to
 * WaitPlay. StartSpecialProduction resets it to Default. The owner supplies the skill, burst and
 * stamp callbacks through the Set methods.
 */
namespace Belredor.Battle
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	
	using Belredor.Data;
	using Belredor.UnitySpine;

	public class BattlePlayerStatusUI : MonoBehaviour
	{
		private const string				SP_START_NAME					 = "animation_open";
		private const string				SP_LOOP_NAME					 = "animation_roop";
		private const float					BACKGROUND_ANIMATION_SECONDS	 = 1.0f;

		private const string				TUTORIAL_BURST_TIPS_PATH		 = "Prefabs/Scene/MultiBattle/TutorialBurst";
		private const string				TUTORIAL_SKILL_TIPS_PATH		 = "Prefabs/Scene/MultiBattle/TutorialSkillButton";

		public enum InputMode
		{
			Battle 							 = 0,
			Stamp							 = 1,
		}

		public enum SpecialGaugeState
		{
			Default							 = 0,
			Playing							 = 1,
			Loop							 = 2,
			WaitPlay							=3,
		}

		[SerializeField]
		InputMode							inputMode;
		[SerializeField]
		SpecialGaugeState					spGaugeState;
		[SerializeField]
		SpineProductionUtility				specialGaugeEffectSpineUtil;
		[SerializeField]
		BoxCollider							spGaugeBoxCollider;
		[SerializeField]
		UISprite							spGaugeBar;

		[SerializeField]
		List<BattleEquipmentSkillButton>	skillButtonList							= new List<BattleEquipmentSkillButton>();

		[SerializeField]
		BattleStampInput					battleStampInput;
		[SerializeField]
		GameObject							battleStampWindowObj;

		[SerializeField]
		UISprite							bgSprite;

		[SerializeField]
		SpineProductionUtility				burstWaitSpineUtil;

		[SerializeField]
		UIPanel								skillPanel;

		/// <summary>
		/// Taken from specialGaugeEffectSpineUtil on the first SyncPlayer call.
		/// ToWaitExecuteBurstSkill and the stop branch of SyncPlayer use it without a null check,
		/// so SyncPlayer must have run first.
		/// </summary>
		SpineProductionSprite				spGaugeSpine;
		Func<int, bool>						callbackSelectedSkill;
		Func<bool>							callbackSelectedBurst;
		Action<int>							callbackSelectedStamp;
		/// <summary>
		/// Set when the burst wait sequence starts, so repeated calls to ToWaitExecuteBurstSkill do
		/// nothing. Only StartSpecialProduction clears it.
		/// </summary>
		bool								isStartSpine				 = false;
		GameObject							tutorialBurstTipsObj		 = null;
		UISprite							tapBurstSprite				 = null;
		GameObject							tutorialSkillTipsObj		 = null;
		UISprite[]							tapSkillSpriteLsit		     = null;

		private static Color				BG_ENABLED_COLOR			 = new Color(1.0f, 1.0f, 1.0f);
		private static Color				BG_DISABLE_COLOR			 = new Color(0.5f, 0.5f, 0.5f);

		/// <summary>
		/// Fill range that the 0–100 gauge value maps onto: 0 gives 0.28 and 100 gives 0.92, a span
		/// of 0.64.
		/// </summary>
		private static float				SP_GAUGE_UI_START_VALUE		 = 0.28f;
		private static float				SP_GAUGE_UI_END_VALUE		 = 0.92f;
		private static float				SP_GAUGE_UI_LENGTH_VALUE	 = SP_GAUGE_UI_END_VALUE - SP_GAUGE_UI_START_VALUE;

		public BattlePlayerStatusUI() { }

		/// <summary>
		/// The bar starts grey. PlaySpecialGaugeAnimation switches it to full colour once the gauge
		/// is full.
		/// </summary>
		void Start()
		{
			if (spGaugeBar != null)
			{
				spGaugeBar.color = BG_DISABLE_COLOR;
			}
		}
			
		/// <summary>
		/// Initializes the tutorial.
		/// </summary>
		/// <param name="isTutorial">If set to <c>true</c> is tutorial.</param>
		public void Initialize(bool isTutorial)
		{
			// remove skill panel if not tutorial
			if (!isTutorial && skillPanel != null)
			{
				// Destroys only the UIPanel component, not its GameObject. Clearing the field
				// keeps OpenSkillTutorialTips from re-enabling it later.
				GameObject.Destroy(skillPanel);
				skillPanel = null;	
			}
		}

		/// <summary>
		/// Sets the callback selected skill.
		/// </summary>
		/// <param name="_callback">Callback.</param>
		public void SetCallbackSelectedSkill(Func<int, bool> _callback)
		{
			callbackSelectedSkill = _callback;
		}
		/// <summary>
		/// Sets the callback selected special.
		/// </summary>
		/// <param name="_callback">Callback.</param>
		public void SetCallbackSelectedSpecial(Func<bool> _callback)
		{
			callbackSelectedBurst = _callback;
		}
		/// <summary>
		/// スタンプデータを設定
		/// </summary>
		/// <param name="stampData"></param>
		public void SetBattleStampData(BattleStampData stampData)
		{
			if (battleStampInput != null)
			{
				battleStampInput.Initialized(stampData);
			}
		}
		/// <summary>
		/// Sets the callback selected stamp.
		/// </summary>
		/// <param name="_callback">Callback.</param>
		public void SetCallbackSelectedStamp(Action<int> _callback)
		{
			callbackSelectedStamp = _callback;
		}

		/// <summary>
		/// Starts the special production.
		/// </summary>
		public void StartSpecialProduction()
		{
			// This is the only way out of WaitPlay, because SyncPlayer leaves that state alone.
			// The gauge animation starts again when a later sync sees the gauge at 100.
			isStartSpine = false;
			spGaugeState = SpecialGaugeState.Default;
			// reset burst effect
			if (burstWaitSpineUtil != null)
			{
				burstWaitSpineUtil.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// コールバック： スタンプ入力on/off
		/// </summary>
		public void OnToggleInput()
		{
			// Each call flips between the two modes. Stamp mode opens the stamp window, greys the
			// background and blocks skill taps.
			switch (inputMode)
			{
			case InputMode.Battle:
				ChangeInputMode(InputMode.Stamp);
				break;
			case InputMode.Stamp:
				ChangeInputMode(InputMode.Battle);
				break;
			default:
				break;
			}
		}
		/// <summary>
		/// コールバック： スキル
		/// </summary>
		public void OnSelectedSkill(GameObject gameObj)
		{
			// Skill taps are ignored while the stamp window is open.
			if (inputMode != InputMode.Battle)
			{
				return;
			}

			int						buttonIndex			= 1;
			BattleEquipmentSkillButton
									equipmentButton		= gameObj.GetComponent<BattleEquipmentSkillButton>();

			// The index comes from the last character of the button's GameObject name, so "Skill3"
			// gives 3. A name that does not end in a digit is ignored, and the callback's return
			// value is discarded.
			if (int.TryParse(equipmentButton.name.Substring(equipmentButton.name.Length - 1, 1), out buttonIndex))
			{
				if (callbackSelectedSkill != null)
				{
					callbackSelectedSkill(buttonIndex);
				}
			}
		}
		/// <summary>
		/// コールバック： 奥義(スペシャル)
		/// </summary>
		public void OnSelectedSpecial()
		{
			if (callbackSelectedBurst != null)
			{
				bool			ret			= callbackSelectedBurst();
				if (ret == true)
				{
					// 自分でできるようにするにはエミュでやらなければならない
					//		ので，ネットなら何もしない
					//      シングルならアニメする
					BattleManager
									battleManager			= BattleManager.GetInstance();
					if (battleManager.IsEmulatorMode)
					{
						ToWaitExecuteBurstSkill();
					}
				}
			}
		}

		/// <summary>
		/// 奥義発動待ち状態に遷移
		/// </summary>
		public void ToWaitExecuteBurstSkill()
		{
			// Repeated calls do nothing until StartSpecialProduction clears isStartSpine.
			if (isStartSpine == true)
			{
				return;
			}
			isStartSpine							 = true;

			// Hiding the gauge spine and disabling its collider stops further burst taps while
			// waiting. The bar is then greyed and emptied.
			spGaugeSpine.gameObject.SetActive(false);
			
			spGaugeBoxCollider.enabled				 = false;

			spGaugeBar.transform.parent.gameObject.SetActive(true);
			spGaugeBar.color						 = BG_DISABLE_COLOR;
			spGaugeBar.fillAmount					 = 0.0f;

			if (burstWaitSpineUtil != null)
			{
				burstWaitSpineUtil.gameObject.SetActive(true);
				burstWaitSpineUtil.PlayAnimationAt(0, false);
				
				// Animation 0 plays once, then the coroutine switches the spine to looping
				// animation 1 after it ends.
				StartCoroutine(ToNextBurstWaitLoopAnimation());

				Sound.GetInstance().PlaySE(Sound.SE_ID.ID_28);
			}

			if (tutorialBurstTipsObj != null)
			{
				// Starting the burst removes the burst tutorial tip if it is open.
				CloseBurstTutorialTips();
			}

			// In WaitPlay, SyncPlayer stops switching gauge states but still refreshes the bar
			// fill.
			spGaugeState							 = SpecialGaugeState.WaitPlay;
		}

		/// <summary>
		/// 同期処理.
		/// </summary>
		/// <param name="sprite"></param>
		public void SyncPlayer(SpinePlayerSprite sprite, BattlePlayingData playingData)
		{
			// The gauge spine is fetched once and starts hidden until the gauge fills.
			if (spGaugeSpine == null)
			{
				spGaugeSpine								 = specialGaugeEffectSpineUtil.Sprite;
				spGaugeSpine.gameObject.SetActive(false);
			}

			PlayerData	playerData = sprite.GetPlayerData();
			if (playerData != null)
			{
				// skill
				UpdateSkill(playerData);

				// gauge
				float	spGauge		= playingData.GetMyselfSpecialGauge();
				if (playerData.IsDead() == true)
				{
					// 死んでたらスペシャル以外のタイミングでもeffect出ないようにしておく
					spGauge										 = 0.0f;
				}
				if (spGaugeBar != null)
				{
					// The gauge value runs from 0 to 100 and maps onto the visible range, so 50 gives a fill of 0.6.
					spGaugeBar.fillAmount								 = SP_GAUGE_UI_START_VALUE + (spGauge / 100.0f) * SP_GAUGE_UI_LENGTH_VALUE;
				}

				// Only Default reacts to a full gauge, and only Playing or Loop react to a drop
				// below 100. A value of exactly 100 counts as full.
				switch (spGaugeState)
				{
				case SpecialGaugeState.Default:
					if (spGauge >= 100.0f)
					{
						// to play special
						PlaySpecialGaugeAnimation();
					}
					break;
				case SpecialGaugeState.Playing:
				case SpecialGaugeState.Loop:
					if (spGauge < 100.0f)
					{
						// out stock to stop
						spGaugeState											 = SpecialGaugeState.Default;

						// Returns the gauge to its idle look: the spine is hidden, tapping is
						// disabled and the bar is greyed and shown.
						spGaugeSpine.gameObject.SetActive(false);
						spGaugeBoxCollider.enabled								 = false;
						spGaugeBar.color										 = BG_DISABLE_COLOR;

						spGaugeBar.transform.parent.gameObject.SetActive(true);
					}
					break;
				case SpecialGaugeState.WaitPlay:
					break;
				default:
					break;
				}
			}
		}
		/// <summary>
		/// スペシャルゲージアニメーション開始
		/// </summary>
		public void PlaySpecialGaugeAnimation()
		{
			// Loops animation 0 on the gauge spine and enables the collider so the gauge can be
			// tapped. The state becomes Loop only when the spine exists; otherwise it stays
			// Default and the next full-gauge sync calls this again.
			if( spGaugeSpine != null )
			{
				spGaugeSpine.SetActive(true);
				spGaugeSpine.PlayAnimationAt(0, true);

				spGaugeState											 = SpecialGaugeState.Loop;
			}

			if( spGaugeBoxCollider != null )
			{
				spGaugeBoxCollider.enabled								 = true;
			}
			if( spGaugeBar != null )
			{
				spGaugeBar.color										 = BG_ENABLED_COLOR;
			}

			// The sound plays on every call, including repeated calls from the Default branch.
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_27);
		}

		/// <summary>
		/// Process to next burst animation
		/// </summary>
		/// <returns></returns>
		IEnumerator ToNextBurstWaitLoopAnimation()
		{
			// The check runs once per frame, starting the frame after the coroutine begins, so the
			// one-shot animation has been started before it is tested.
			while (true)
			{
				yield return null;

				if (!burstWaitSpineUtil.Sprite.IsPlayingAnimation())
				{
					break;
				}
			}

			burstWaitSpineUtil.PlayAnimationAt(1, true);

			yield break;
		}

		void Update()
		{
			UpdateSpecialGaugeState();
		}

		void UpdateSpecialGaugeState()
		{
			switch (spGaugeState)
			{
			case SpecialGaugeState.Default:
				break;
			case SpecialGaugeState.Playing:
				break;
			case SpecialGaugeState.Loop:
				break;
			case SpecialGaugeState.WaitPlay:
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// プレイヤーのスキルアイコンイメージをロードする
		/// </summary>
		/// <param name="data"></param>
		public void LoadSkillImages(PlayerData data)
		{
			if (data != null)
			{
				PlayerSkillInfo							skillInfo			= data.skillInfo;
				// Button i takes the skill-table entry keyed i + 1, so the first button shows
				// entry 1. Buttons at or beyond the table's count are left unchanged.
				for (int i = 0; i < skillButtonList.Count; ++i)
				{
					if (i < skillInfo.DataTable.Count)
					{
						skillButtonList[i].LoadImage(skillInfo.DataTable[i + 1]);
					}
				}
			}
		}

		/// <summary>
		/// スキルアイコンイメージがロード済みかどうかを取得
		/// </summary>
		/// <returns></returns>
		public bool IsDoneSkillImages()
		{
			// Returns true only when every button reports its images done, and also when the list
			// is empty.
			for (int i = 0; i < skillButtonList.Count; ++i)
			{
				if (!skillButtonList[i].IsDoneImages)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Updates the skill.
		/// </summary>
		/// <param name="data">Data.</param>
		void UpdateSkill(PlayerData data)
		{
			if (data == null)
			{
				return;
			}
			// Buttons are refreshed only when UpdateBattleSkill reports a change, so a change of
			// input mode alone does not re-flag them.
			bool								isUpdate				= data.UpdateBattleSkill();
			if (isUpdate == false)
			{
				// not update
				return;
			}

			// can used flag
			PlayerSkillInfo						skillInfo				= data.skillInfo;
			bool								useCanUsedFlag			= false;
			BattleManager						battleManager			= BattleManager.GetInstance();
			if (battleManager != null)
			{
				// A button is usable only if the battle manager allows skills and the HUD is in
				// battle mode. With no manager the flag stays false.
				useCanUsedFlag										= battleManager.CanUsedSkill();
			}
			if (inputMode != InputMode.Battle)
			{
				// battle mode only
				useCanUsedFlag										= false;
			}

			for (int i = 0; i < skillButtonList.Count; ++i)
			{
				if (i < skillInfo.DataTable.Count)
				{
					// Uses the same i + 1 keying as LoadSkillImages.
					skillButtonList[i].SetSkillInfo(useCanUsedFlag, skillInfo.DataTable[i + 1]);
				}
			}
		}

		/// <summary>
		/// Changes the input mode.
		/// </summary>
		/// <param name="_inputMode">Input mode.</param>
		void ChangeInputMode(InputMode _inputMode)
		{
			// The stamp callback is copied to the stamp input each time stamp mode is entered, so
			// a callback set later takes effect on the next entry.
			this.inputMode							= _inputMode;
			
			switch (inputMode)
			{
			case InputMode.Battle:
				battleStampWindowObj.SetActive(false);
				bgSprite.color						= BG_ENABLED_COLOR;
				break;
			case InputMode.Stamp:
				battleStampInput.CallbackSelectedStamp
													= callbackSelectedStamp;
				battleStampWindowObj.SetActive(true);
				bgSprite.color						= BG_DISABLE_COLOR;
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Opens the skill tutorial tips.
		/// </summary>
		public void OpenSkillTutorialTips()
		{
			if (tutorialSkillTipsObj == null)
			{
				// The tip is created on the first open and kept. The TapPanel sprites are gathered
				// once for the blink loop.
				tutorialSkillTipsObj					= GameObjectUtility.InstantiatePrefab(TUTORIAL_SKILL_TIPS_PATH, transform);

				Transform transObj						= tutorialSkillTipsObj.transform.FindChild("TapPanel");
				if (transObj != null)
				{
					tapSkillSpriteLsit					= transObj.GetComponentsInChildren<UISprite>();
				}
			}
			// A reopen reuses the existing tip object and restarts the blink.
			tutorialSkillTipsObj.SetActive(true);

			PlaySkillTapAnimation();


			if (skillPanel != null)
			{
				// The skill panel is re-enabled only if it survived Initialize, which keeps it in
				// tutorials alone.
				skillPanel.enabled						= true;
			}
		}
		/// <summary>
		/// Closes the skill tutorial tips.
		/// </summary>
		public void CloseSkillTutorialTips()
		{
			// Stops the blink before destroying the tip. Clearing the cached sprites makes the
			// next open instantiate a fresh copy.
			StopSkillTapAnimation();

			if (tutorialSkillTipsObj != null)
			{
				GameObject.Destroy(tutorialSkillTipsObj);
				tutorialSkillTipsObj					= null;
				tapSkillSpriteLsit						= null;
			}
		}
		/// <summary>
		/// Plays the skill tap animation.
		/// </summary>
		void PlaySkillTapAnimation()
		{
			if (tapSkillSpriteLsit != null)
			{
				foreach (UISprite sprite in tapSkillSpriteLsit)
				{
					iTweenUtility.PlaySpriteAlphaLoop(sprite, 0.0f, 1.0f, 0.4f);
				}
			}
		}
		/// <summary>
		/// Stops the skill tap animation.
		/// </summary>
		void StopSkillTapAnimation()
		{
			if (tapSkillSpriteLsit != null)
			{
				foreach (UISprite sprite in tapSkillSpriteLsit)
				{
					iTweenUtility.Stop(sprite);
				}
			}
		}

		/// <summary>
		/// Opens the burst tutorial tips.
		/// </summary>
		public void OpenBurstTutorialTips()
		{
			if (tutorialBurstTipsObj == null)
			{
				// Created once and kept until CloseBurstTutorialTips. "Panel/Tap" supplies the
				// single sprite that blinks.
				tutorialBurstTipsObj					= GameObjectUtility.InstantiatePrefab(TUTORIAL_BURST_TIPS_PATH, transform);

				Transform transObj						= tutorialBurstTipsObj.transform.FindChild("Panel/Tap");
				if (transObj != null)
				{
					tapBurstSprite						= transObj.gameObject.GetComponent<UISprite>();
				}
			}
			tutorialBurstTipsObj.SetActive(true);

			iTweenUtility.PlaySpriteAlphaLoop(tapBurstSprite, 0.0f, 1.0f, 0.4f);
		}

		/// <summary>
		/// Closes the burst tutorial tips.
		/// </summary>
		public void CloseBurstTutorialTips()
		{
			// Also called from ToWaitExecuteBurstSkill. The blink is stopped before the object is
			// destroyed so no tween outlives its sprite.
			if (tutorialBurstTipsObj != null)
			{
				iTweenUtility.Stop(tapBurstSprite);
				tapBurstSprite						= null;
				GameObject.Destroy(tutorialBurstTipsObj);
				tutorialBurstTipsObj				= null;
			}
		}
	}
}
