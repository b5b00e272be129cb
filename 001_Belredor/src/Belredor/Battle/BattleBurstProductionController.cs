/*
 * Plays a chain of battle productions, one step per frame, driven by a state machine: each queued
 * party member gets a cut-in, moves to a fixed spot, plays a burst motion with an effect while
 * living enemies flinch, then moves back. When the queue is empty, a two-player resonance sequence
 * plays or the server is notified. Play fills the queue from players flagged for a special and
 * sets the starting state. Update then advances the State values, polling the sprite held in
 * currentProdSprite until its animation ends; iTween completion callbacks advance the member
 * moves. Resonance skeleton data is loaded once into a static table keyed by weapon type, and the
 * chosen type's entry decides which resonance layers appear. On finishing, the battle sprites are
 * reactivated and the end is reported over the battle socket with the session id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

namespace Belredor.Battle
{
public class BattleBurstProductionController : MonoBehaviour 
{
	/// <summary>
	/// Steps of the production. PlayingMemberMoveTo and PlayingMemberMoveBack have no case in
	/// UpdateState and wait for iTween callbacks; PlayingFadeIn does nothing per frame, and End is
	/// the idle state IsPlaying reports.
	/// </summary>
	public enum State
	{
		SetupMemberCutIn = 0,
		PlayingMemberCutIn,
		PlayingMemberMoveTo,
		PlayingMemberBurstSkill,
		PlayingMemberMoveBack,
		
		PlayingResonanceIn,
		PlayingResonanceAttack,
		
		PlayingFadeIn,
		UseResonance,
		
		End,
	}

	/// <summary>
	/// Keys for the four resonance layer sprites and their assets; the main and sub values equal
	/// RESONANCE_LAYER_PLAYER1 and RESONANCE_LAYER_PLAYER2, which are what actually get assigned.
	/// </summary>
	private enum SpineLayer
	{
		Back 				= 20,
		ResonancePlayerSub	= 21,
		ResonancePlayerMain	= 22,
		Front				= 23,
	}

	/// <summary>
	/// The {0} slot gets the burst level from GetGuardianInfo, and PlayMemberCutIn appends
	/// ".asset"; e.g. level 2 gives burst_skill_2_SkeletonData.asset in this folder.
	/// </summary>
	private const string BURST_SKELETON_PATH = "Prefabs/Spine/Battle/BurstSkill/burst_skill_{0}_SkeletonData";
	/// <summary>
	/// A layer asset is loaded from this prefix, then the name from GetWeaponTypeName, then the
	/// skeleton name from skeletonNameTable followed by "_SkeletonData.asset".
	/// </summary>
	private const string RESONANCE_PATH_PREFIX = "Prefabs/Spine/Battle/Resonance";
	
	private static readonly float RESONANCE_PLAYER_SCALE = 3f;
	/// <summary>
	/// Seconds counted down in PlayingResonanceIn, restarted by each PlayResonanceIn.
	/// </summary>
	private static readonly float RESONANCE_PLAYER_DELAY = 0.8f;
	
	/// <summary>
	/// Local position the member is tweened to for its burst motion; the burst effect is then
	/// placed at the member's world position.
	/// </summary>
	private static readonly Vector3	BURST_POSITION			= new Vector3(-50f, -100f, 0f);
	
	/// <summary>
	/// Layer number assigned to the main resonance sprite in PlayResonancePlayerAction; the sub
	/// sprite gets 21.
	/// </summary>
	private static readonly int RESONANCE_LAYER_PLAYER1		= 22;
	private static readonly Vector3	RESONANCE_POSITION_PLAYER1 = new Vector3(-100f, 0f, 0f);
	
	private static readonly int RESONANCE_LAYER_PLAYER2		= 21;
	private static readonly Vector3	RESONANCE_POSITION_PLAYER2 = new Vector3(-150f, -100f, 0f);
	
	/// <summary>
	/// For each weapon type, the skeleton name of each resonance layer; LoadSkeletonData turns
	/// every entry into a load path. A weapon type not listed here, such as None, never gets loaded
	/// data, so a resonance with that type leaves resonanceSkeletonTable null.
	/// </summary>
	private static readonly Dictionary<OmProjectSettings.WeaponType, Dictionary<SpineLayer, string>> skeletonNameTable
		= new Dictionary<OmProjectSettings.WeaponType, Dictionary<SpineLayer, string>>()
	{
		{
			OmProjectSettings.WeaponType.TwoHanded, 
			new Dictionary<SpineLayer, string>()
			{
				{ SpineLayer.Back, 					"AVT_tw_bg" },
				{ SpineLayer.ResonancePlayerMain,	"AVT_tw_main" },
				{ SpineLayer.ResonancePlayerSub,	"AVT_tw_sub" },
				{ SpineLayer.Front,					"AVT_tw_front" },
			}
		},
		{
			OmProjectSettings.WeaponType.Fight, 	
			new Dictionary<SpineLayer, string>()
			{
				{ SpineLayer.Back, 					"AVT_fi_bg" },
				{ SpineLayer.ResonancePlayerMain,	"AVT_fi_main" },
				{ SpineLayer.ResonancePlayerSub,	"AVT_fi_sub" },
				{ SpineLayer.Front,					"AVT_fi_front" },
			}
		},
		{
			OmProjectSettings.WeaponType.Polearm, 	
			new Dictionary<SpineLayer, string>()
			{
				{ SpineLayer.Back, 					"AVT_po_bg" },
				{ SpineLayer.ResonancePlayerMain,	"AVT_po_main" },
				{ SpineLayer.ResonancePlayerSub,	"AVT_po_sub" },
				{ SpineLayer.Front,					"AVT_po_front" },
			}
		},
		{
			OmProjectSettings.WeaponType.Magic, 	
			new Dictionary<SpineLayer, string>()
			{
				{ SpineLayer.Back, 					"AVT_ma_bg" },
				{ SpineLayer.ResonancePlayerMain,	"AVT_ma_main" },
				{ SpineLayer.ResonancePlayerSub,	"AVT_ma_sub" },
				{ SpineLayer.Front,					"AVT_ma_front" },
			}
		},
		{
			OmProjectSettings.WeaponType.Double, 	
			new Dictionary<SpineLayer, string>()
			{
				{ SpineLayer.Back, 					"AVT_do_bg" },
				{ SpineLayer.ResonancePlayerMain,	"AVT_do_main" },
				{ SpineLayer.ResonancePlayerSub,	"AVT_do_sub" },
				{ SpineLayer.Front,					"AVT_do_front" },
			}
		},
	};
	
	[SerializeField] 		private BattleGuardianCutInController 					guardianCutInCtrl;
	/// <summary>
	/// Cut-in production shown first for each member; PlayingMemberCutIn polls its sprite.
	/// </summary>
	[SerializeField] 		private Belredor.UnitySpine.SpineProductionUtility 			memberCutInUtil;
	
	/// <summary>
	/// Resonance opening production; PlayResonanceIn starts it and PlayingResonanceIn polls it.
	/// </summary>
	[SerializeField] 		private Belredor.UnitySpine.SpineProductionUtility 			resonanseInUtil;
	/// <summary>
	/// ClearAnimation deactivates this utility and the other serialized utilities without null
	/// checks, and it runs on the first Update, so all of them must be assigned.
	/// </summary>
	[SerializeField] 		private Belredor.UnitySpine.SpineProductionUtility 			resonanseBgUtil;
	[SerializeField] 		private Belredor.UnitySpine.SpineProductionUtility 			resonanseFrontUtil;
	[SerializeField] 		private Belredor.UnitySpine.SpineProductionUtility 			resonansePlayerMainUtil;
	[SerializeField] 		private Belredor.UnitySpine.SpineProductionUtility 			resonansePlayerSubUtil;
	
	/// <summary>
	/// Enabled at the start of each production step and disabled by ClearAnimation.
	/// </summary>
	[SerializeField]		private BoxCollider										bgBoxCol;
	
	[SerializeField]		private State											state				= State.End;
							/// <summary>
							/// Member whose cut-in and burst are in progress; cleared when its move
							/// back ends, and each move step returns early while it is null.
							/// </summary>
							private Belredor.UnitySpine.SpinePlayerSprite					currentPlayerSprite	= null;
							/// <summary>
							/// Sprite whose animation end advances the polled states; each step
							/// sets it before entering a state that calls IsPlayingAnimation on it.
							/// </summary>
							private Belredor.UnitySpine.SpineProductionSprite				currentProdSprite	= null;
	
							/// <summary>
							/// Supplied by Play. Its keys are used as indices by PlayMemberCutIn
							/// and PlayResonanceIn, while GetPlayerByPosition matches on
							/// PositionNumber instead.
							/// </summary>
							private Dictionary<int, Belredor.UnitySpine.SpineBattlePlayerSprite> 	playerSpineTable	= null;
							private Dictionary<int, Belredor.UnitySpine.SpineEnemySprite> 		enemySpineTable		= null;
							/// <summary>
							/// The resonance pair, found by position number; their hidden layer
							/// names and avatar material are applied to the main and sub layer
							/// sprites.
							/// </summary>
							private Belredor.UnitySpine.SpinePlayerSprite 				resonansePlayerMain = null;
							private Belredor.UnitySpine.SpinePlayerSprite					resonansePlayerSub  = null;
							private OmProjectSettings.WeaponType 					resonanseWeaponType	= OmProjectSettings.WeaponType.None;
							
							/// <summary>
							/// The chosen weapon type's layer-to-asset map from skeletonDataTable,
							/// or null when that type has no loaded data; its keys decide which
							/// layer sprites are shown.
							/// </summary>
							private Dictionary<SpineLayer, SkeletonDataAsset> resonanceSkeletonTable = null;
							/// <summary>
							/// Filled in LoadSkeletonData from the four layer utilities; a layer is
							/// absent when its utility is unassigned.
							/// </summary>
							private Dictionary<SpineLayer, Belredor.UnitySpine.SpineProductionSprite> resonanceSpriteList = new Dictionary<SpineLayer, Belredor.UnitySpine.SpineProductionSprite>();
							/// <summary>
							/// Reset to 0.8 and reduced by the frame time while the opening plays,
							/// then clamped at zero; e.g. at 60 frames per second it reaches zero
							/// after 48 frames.
							/// </summary>
							private float 											resonancePlayersDelay = 0;
							
							/// <summary>
							/// Queue of playerSpineTable keys still to perform. SetupMemberCutIn
							/// takes them from the front, so members play in the table's
							/// enumeration order.
							/// </summary>
							private List<int> 										attackMemberList = new List<int>();
							/// <summary>
							/// Texture from GetGuardianInfo, applied to burstSprite when the burst
							/// effect starts.
							/// </summary>
							private Texture2D 										burstTex = null;
							/// <summary>
							/// Burst effect created per member under this transform; the previous
							/// one is destroyed first, so at most one exists.
							/// </summary>
							private Belredor.UnitySpine.SpineProductionSprite				burstSprite = null;
							
							/// <summary>
							/// Static, so it is shared by every instance. LoadSkeletonData adds
							/// entries with Add, which throws on a weapon type already present, so
							/// a reload must follow the clear in OnDestroy.
							/// </summary>
							private static Dictionary<OmProjectSettings.WeaponType, Dictionary<SpineLayer, SkeletonDataAsset>> skeletonDataTable
								= new Dictionary<OmProjectSettings.WeaponType, Dictionary<SpineLayer, SkeletonDataAsset>>();
	
							/// <summary>
							/// Position numbers of the resonance pair. A value of -1 means unset
							/// and makes PlayResonanceIn choose a default pair; ToEnd resets both
							/// values.
							/// </summary>
							private int 											resonanceMainPos = -1;
							private int 											resonanceSubPos = -1;
	
							/// <summary>
							/// Rearmed by PlayResonanceAttack so that the hidden layers are applied
							/// once, on the first attack frame.
							/// </summary>
							private bool											isFirstResonanceUpdate = true;
							
							/// <summary>
							/// Used by the next resonance setup and then reset to None, so each
							/// resonance needs a fresh SetOnceResonanseWeaponType call.
							/// </summary>
							private OmProjectSettings.WeaponType 					onceResonanseWeaponType = OmProjectSettings.WeaponType.None;
							
							private bool											isFirstUpdate = true;
							/// <summary>
							/// Starts true and is false only while LoadSkeletonData is running.
							/// </summary>
							private bool											isDone = true;

	/// <summary>
	/// Clearing the shared table makes any later load start empty, including one by another
	/// instance.
	/// </summary>
	private void OnDestroy()
	{
		if(skeletonDataTable != null)
		{
			skeletonDataTable.Clear();
		}
	}
	
	/// <summary>
	/// Loading starts on the first frame, and the state machine also runs on that frame.
	/// </summary>
	private void Update()
	{			
		UpdateFirst();
		UpdateState();
	}

	/// <summary>
	/// Runs on the first frame only. ClearAnimation sets End, so a Play call made before this frame
	/// has its state overwritten and must come afterwards to take effect.
	/// </summary>
	private void UpdateFirst()
	{
		if(isFirstUpdate == false)
		{
			return;
		}
		ClearAnimation();
		StartCoroutine(LoadSkeletonData());
		isFirstUpdate = false;
	}
	
	/// <summary>
	/// Builds a map of the loaded layer assets for each weapon type, skipping missing assets, and
	/// waits 0.05 s after each loaded one so loading spans frames. For example, 5 types with 4
	/// assets each need 20 waits, about one second. The layer sprite list is filled only after
	/// every load has finished.
	/// </summary>
	public IEnumerator LoadSkeletonData()
	{
		isDone = false;
		//モード別のSkeletonDataを取得
		foreach(OmProjectSettings.WeaponType key in skeletonNameTable.Keys)
		{
			Dictionary<SpineLayer, string> layerTable = skeletonNameTable[key];
			Dictionary<SpineLayer, SkeletonDataAsset> assetTable = new Dictionary<SpineLayer, SkeletonDataAsset>();
			
			foreach(SpineLayer layer in layerTable.Keys)
			{
				// For example, TwoHanded and Back give the prefix, the name from
				// GetWeaponTypeName, and AVT_tw_bg_SkeletonData.asset.
				string filePath = RESONANCE_PATH_PREFIX + "/" + Belredor.Data.PlayerData.GetWeaponTypeName(key) + "/" + layerTable[layer] + "_SkeletonData.asset";
				SkeletonDataAsset asset = Torteza.Resource.ResourceManager.LoadLocalSkeletonDataAsseet(filePath);
				if(asset != null)
				{
					assetTable.Add(layer, asset);
					yield return new WaitForSeconds(0.05f);
				}
			}
			// A type with no loaded assets is left out of the table, so a resonance with that type
			// shows no layers.
			if (assetTable.Count > 0)
			{
				skeletonDataTable.Add(key, assetTable);
			}
		}
		if(resonanseBgUtil != null)
		{
			resonanceSpriteList.Add(SpineLayer.Back, resonanseBgUtil.Sprite);	
		}
		if(resonansePlayerMainUtil != null)
		{
			resonanceSpriteList.Add(SpineLayer.ResonancePlayerMain, resonansePlayerMainUtil.Sprite);
		}
		if(resonansePlayerSubUtil != null)
		{
			resonanceSpriteList.Add(SpineLayer.ResonancePlayerSub, resonansePlayerSubUtil.Sprite);
		}
		if(resonanseFrontUtil != null)
		{
			resonanceSpriteList.Add(SpineLayer.Front, resonanseFrontUtil.Sprite);
		}
		isDone = true;
		yield break;
	}
	
	/// <summary>
	/// Each polled state waits for currentProdSprite's animation to end and then calls the next
	/// step, which sets the new state.
	/// </summary>
	private void UpdateState()
	{
		switch (state)
		{
			case State.SetupMemberCutIn:
			{
				// Members are taken one at a time; OnEndMemberMoveBack returns to this state
				// before the next member starts.
				if(attackMemberList.Count > 0)
				{
					int playerIndex = attackMemberList[0];
					attackMemberList.RemoveAt(0);
					PlayMemberCutIn(playerIndex);
				}
				else
				{
					// In emulator mode an empty queue leads straight into the resonance. Otherwise
					// the battle sprites are deactivated, ToEnd reactivates them, and the server
					// is told the specials are finished.
					if(BattleManager.GetInstance().IsEmulatorMode == true)
					{
						PlayResonanceIn();
					}
					else
					{
						PauseSpineSprite();
						ToEnd();
						Dictionary<string, string> data = new Dictionary<string, string>();
						
						data.Add("sessionId", Account.Controller.SessionID);
						Belredor.Socket.BattleSocketManager.socketBattle.Emit("endSpecialSkill", data);	
					}
				}
				break;
			}
			case State.PlayingMemberCutIn:
			{	
				if(currentProdSprite.IsPlayingAnimation() == false)
				{
					PlayMoveToMember();
				}
				break;
			}
			case State.PlayingMemberBurstSkill:
			{
				if(currentProdSprite.IsPlayingAnimation() == false)
				{
					PlayMoveBackMember();
				}
				break;
			}
			case State.PlayingResonanceIn:
			{
				// Once the opening animation ends, the attack starts whatever delay is left; the
				// countdown only runs while the opening is still playing.
				if(currentProdSprite.IsPlayingAnimation() == false)
				{
					PlayResonanceAttack();
				}
				else if(resonancePlayersDelay > 0)
				{
					resonancePlayersDelay -= Time.deltaTime;
					if(resonancePlayersDelay <= 0)
					{
						resonancePlayersDelay = 0;
					}
				}
				break;
			}
			case State.PlayingResonanceAttack:
			{
				// Here currentProdSprite is the Back layer sprite, set by
				// PlayResonancePlayerAction when the weapon type has a Back asset.
				if(currentProdSprite.IsPlayingAnimation() == false)
				{
					ToEnd();
					Dictionary<string, string> data = new Dictionary<string, string>();
					
					data.Add("sessionId", Account.Controller.SessionID);
					Belredor.Socket.BattleSocketManager.socketBattle.Emit("endResonance", data);
				}
				else if(isFirstResonanceUpdate == true)
				{
					HiddenLayerByResonancePlayers();
					isFirstResonanceUpdate = false;
				}
				break;
			}
			case State.PlayingFadeIn:
			{
				break;
			}
			// Reached through Play's state argument. It skips the member cut-ins and leaves the
			// queue Play filled unplayed, although those members' special flags were already
			// reset.
			case State.UseResonance:
			{
				PauseSpineSprite();
				PlayResonanceIn();
				break;
			}
			default:
				break;
		}
	}
	
	/// <summary>
	/// Queues every living player flagged as having used a special, setting its gauge to 0 and
	/// clearing the flag; a dead flagged player only has its flag cleared. The given state,
	/// SetupMemberCutIn by default, starts the sequence on the next Update.
	/// </summary>
	public void Play(Dictionary<int, Belredor.UnitySpine.SpineBattlePlayerSprite> _playerSpineTable, Dictionary<int, Belredor.UnitySpine.SpineEnemySprite> _enemySpineTable, State _state = State.SetupMemberCutIn)
	{
		playerSpineTable		= _playerSpineTable;
		enemySpineTable			= _enemySpineTable;
		
		attackMemberList.Clear();
		
		foreach(KeyValuePair<int, Belredor.UnitySpine.SpineBattlePlayerSprite> item in playerSpineTable)
		{
			Belredor.UnitySpine.SpineBattlePlayerSprite tgtPlayer = item.Value;
			if(tgtPlayer.GetPlayerData().battleStatus.IsUsedSpecial == false)
			{
				continue;
			}
			if(tgtPlayer.IsDead() == true)
			{
				tgtPlayer.GetPlayerData().battleStatus.IsUsedSpecial = false;
				continue;
			}
			tgtPlayer.GetPlayerData().battleStatus.SpecialGaugePercent	= 0;
			tgtPlayer.GetPlayerData().battleStatus.IsUsedSpecial		= false;
			attackMemberList.Add(item.Key);
		}
		
		state = _state;
	}
		
	/// <summary>
	/// Every state except End counts as playing, including those that wait on iTween callbacks.
	/// </summary>
	public bool IsPlaying()
	{
		if (state == State.End)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Hides the productions and reactivates the battle sprites, leaving dead enemies hidden. It
	/// also resets the resonance pair, so the next resonance chooses a pair again.
	/// </summary>
	private void ToEnd()
	{
		ClearAnimation();
		ResumeSpineSprite();
		DestroyPlayerObject();
		resonanceMainPos = -1;
		resonanceSubPos = -1;
	}

	/// <summary>
	/// Called at the start of each step so that only that step's objects show. It also sets End, so
	/// each caller must set its next state afterwards. The burst sprite is hidden but kept.
	/// </summary>
	private void ClearAnimation()
	{
		memberCutInUtil.gameObject.SetActive(false);
		
		resonanseInUtil.gameObject.SetActive(false);
		resonanseBgUtil.gameObject.SetActive(false);
		resonanseFrontUtil.gameObject.SetActive(false);
		resonansePlayerMainUtil.gameObject.SetActive(false);
		resonansePlayerSubUtil.gameObject.SetActive(false);

		currentProdSprite	= null;
		bgBoxCol.enabled	= false;
		if(burstSprite != null)
		{
			burstSprite.SetActive(false);
		}
		state = State.End;
	}

	private void PlayMemberCutIn(int playerIndex)
	{
		ClearAnimation();
		
		currentPlayerSprite = playerSpineTable[playerIndex];
		Belredor.Data.PlayerData tgtData = currentPlayerSprite.GetPlayerData();
		Texture2D iconTex = null;
		Texture2D previewTex = null;
		string playerName = string.Empty;
		string weaponName = string.Empty;
		// These defaults remain if GetGuardianInfo leaves the refs unchanged; e.g. burstLv 1 loads
		// burst_skill_1_SkeletonData.asset.
		float Hp = 150;
		
		burstTex = null;
		int burstLv = 1;
		string cvName = "th_atk_lv1";
		
		tgtData.GetGuardianInfo(ref iconTex, ref previewTex, ref playerName, ref weaponName, ref Hp, ref burstTex, ref burstLv, ref cvName);

		// The preview texture is shown by overriding the cut-in skeleton's texture.
		memberCutInUtil.Sprite.ReplaceTextureOverride(previewTex);
		memberCutInUtil.gameObject.SetActive(true);
		memberCutInUtil.SetVisible(true);

		memberCutInUtil.PlayAnimationAt(0, false);
		guardianCutInCtrl.PlayCutIn(iconTex, playerName, weaponName);
		
		if(burstSprite != null)
		{
			Object.Destroy(burstSprite.gameObject);
			burstSprite = null;
		}
		
		// The burst effect is created here but stays hidden until the member reaches
		// BURST_POSITION.
		string burstPath = string.Format(BURST_SKELETON_PATH, burstLv) + ".asset";
		SkeletonDataAsset asset = Torteza.Resource.ResourceManager.LoadLocalSkeletonDataAsseet(burstPath);
		burstSprite = Belredor.UnitySpine.SpineProductionSprite.Create(asset, this.transform);
		burstSprite.SetModelScale(3f);
		burstSprite.name = "BurstSkill";
		
		currentProdSprite = memberCutInUtil.Sprite;
		bgBoxCol.enabled = true;
		state = State.PlayingMemberCutIn;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_29);
	}
	
	/// <summary>
	/// Tweens the member in local space to BURST_POSITION in 0.15 s. The new state has no poll, so
	/// iTween calling OnEndMemberMoveTo by name on this object is what continues the sequence.
	/// </summary>
	private void PlayMoveToMember()
	{
		if(currentPlayerSprite == null)
		{
			return;
		}
		Belredor.Data.PlayerData tgtData = currentPlayerSprite.GetPlayerData();
			
		string burstMotion = tgtData.GetBurstMotion();
				
		iTween.MoveTo(currentPlayerSprite.gameObject, iTween.Hash("x", BURST_POSITION.x, "y", BURST_POSITION.y, "z", BURST_POSITION.z, "islocal", true, "time", 0.15f, "easetype", "easeOutQuad", "oncomplete", "OnEndMemberMoveTo", "oncompletetarget", this.gameObject));
		state = State.PlayingMemberMoveTo;
	}
	
	/// <summary>
	/// The name must match the oncomplete string passed to iTween in PlayMoveToMember.
	/// </summary>
	private void OnEndMemberMoveTo()
	{
		PlayMemberBurstMotionWithEffect();
	}
	
	/// <summary>
	/// Plays the member's burst motion once and shows the burst effect on the member. It also plays
	/// a small damage motion on each living enemy. The state then waits for the effect's animation,
	/// not the member's motion, to end.
	/// </summary>
	private void PlayMemberBurstMotionWithEffect()
	{
		if(currentPlayerSprite == null)
		{
			return;
		}
		Belredor.Data.PlayerData tgtData = currentPlayerSprite.GetPlayerData();
			
		string burstMotion = tgtData.GetBurstMotion();

		//Player 
		currentPlayerSprite.PlayAnimation(burstMotion, false, 1.0f);
	
		//Burst 
		burstSprite.ReplaceTextureOverride(burstTex);
		burstSprite.SetActive(true);
		burstSprite.SetVisible(true);
		burstSprite.PlayAnimationAt(0, false);
		burstSprite.transform.position = currentPlayerSprite.transform.position;
		//Enemy
		foreach(KeyValuePair<int, Belredor.UnitySpine.SpineEnemySprite> item in enemySpineTable)
		{
			Belredor.UnitySpine.SpineEnemySprite tgtEnemy = item.Value;
			if(tgtEnemy.IsDead() == true)
			{
				continue;
			}
			tgtEnemy.PlayDamageSmallMotionOnly(2, 1f);
		}
		
		currentProdSprite = burstSprite;
		bgBoxCol.enabled = true;
		state = State.PlayingMemberBurstSkill;
		Sound.GetInstance().PlaySE(Sound.SE_ID.ID_30);
	}
	
	/// <summary>
	/// Returns the member to its defaultLocalPos in 0.2 s; OnEndMemberMoveBack then sets idling and
	/// loops back to SetupMemberCutIn.
	/// </summary>
	private void PlayMoveBackMember()
	{
		if(currentPlayerSprite == null)
		{
			return;
		}
		Belredor.Data.PlayerData tgtData = currentPlayerSprite.GetPlayerData();
			
		string burstMotion = tgtData.GetBurstMotion();
				
		iTween.MoveTo(currentPlayerSprite.gameObject, iTween.Hash("x", currentPlayerSprite.defaultLocalPos.x, "y", currentPlayerSprite.defaultLocalPos.y, "z", currentPlayerSprite.defaultLocalPos.z, "islocal", true, "time", 0.2f, "easetype", "easeOutQuad", "oncomplete", "OnEndMemberMoveBack", "oncompletetarget", this.gameObject));
		state = State.PlayingMemberMoveBack;
	}
	
	private void OnEndMemberMoveBack()
	{
		if(currentPlayerSprite != null)
		{
			currentPlayerSprite.PlayIdling(true);
			currentPlayerSprite = null;
		}
		state = State.SetupMemberCutIn;
	}

	/// <summary>
	/// Plays the resonance opening, restarts the delay and loads the pair's skeleton data onto the
	/// main and sub layer sprites, which are started in the attack step.
	/// </summary>
	private void PlayResonanceIn()
	{
		ClearAnimation();
		resonanseInUtil.gameObject.SetActive(true);
		resonanseInUtil.SetVisible(true);
		resonanseInUtil.PlayAnimationAt(0, false);
		
		currentProdSprite	= resonanseInUtil.Sprite;
		bgBoxCol.enabled	= true;
		
		resonancePlayersDelay = RESONANCE_PLAYER_DELAY;
		
		// If either position is unset, the pair is the players under keys 0 and Count - 1, so both
		// keys must exist. For example, with keys 0 to 2 these are keys 0 and 2, and their
		// PositionNumber values are stored.
		if(resonanceMainPos < 0 || resonanceSubPos < 0)
		{
			int firstIndex = 0;
			resonanceMainPos = playerSpineTable[firstIndex].GetPlayerData().PositionNumber;
			int secondIndex = playerSpineTable.Count - 1;
			resonanceSubPos = playerSpineTable[secondIndex].GetPlayerData().PositionNumber;
		}
		
		SetupResonancePairSkeletonData(resonanceMainPos, resonanceSubPos);
		
		state = State.PlayingResonanceIn;
	}

	/// <summary>
	/// ClearAnimation hides the opening at once, and the coroutine then shows it again for 0.1 s
	/// while the layer animations begin.
	/// </summary>
	private void PlayResonanceAttack()
	{
		ClearAnimation();
		StartCoroutine(HiddenResonanceInDelay());
		PlayResonancePlayerAction();
		
		bgBoxCol.enabled = true;
		isFirstResonanceUpdate = true;
											
		state = State.PlayingResonanceAttack;
	}
	
	/// <summary>
	/// Copies each resonance player's layer names onto the matching main or sub layer sprite,
	/// skipping layers the weapon type has no asset for; Back and Front are left unchanged.
	/// </summary>
	private void HiddenLayerByResonancePlayers()
	{
		List<string> hiddenLayerNames;
		
		foreach(KeyValuePair<SpineLayer, Belredor.UnitySpine.SpineProductionSprite> item in resonanceSpriteList)
		{
			SpineLayer tgtLayer = item.Key;
			Belredor.UnitySpine.SpineProductionSprite tgtSprite = item.Value;
			if(resonanceSkeletonTable.ContainsKey(item.Key) == false)
			{
				continue;
			}
			
			//Main
			if(tgtLayer == SpineLayer.ResonancePlayerMain)
			{
				hiddenLayerNames = resonansePlayerMain.GetHiddenLayerNamesRemoveWeapon();
				tgtSprite.SetHiddenLayer(hiddenLayerNames);
			}
			//Sub
			else if(tgtLayer == SpineLayer.ResonancePlayerSub)
			{
				hiddenLayerNames = resonansePlayerSub.GetHiddenLayerNamesRemoveWeapon();
				tgtSprite.SetHiddenLayer(hiddenLayerNames);
			}
		}
	}
	
	/// <summary>
	/// The value is used by the next resonance only and then reset to None.
	/// </summary>
	public void SetOnceResonanseWeaponType(OmProjectSettings.WeaponType _onceResonanseWeaponType)
	{
		onceResonanseWeaponType = _onceResonanseWeaponType;
	}
	
	/// <summary>
	/// Chooses the pair by PositionNumber; a negative value for either makes PlayResonanceIn choose
	/// the default pair instead.
	/// </summary>
	public void SetResonansePairUserPos(int mainPos, int subPos)
	{
		resonanceMainPos = mainPos;
		resonanceSubPos = subPos;
	}
	
	/// <summary>
	/// In emulator mode the weapon type is always TwoHanded, whatever the one-shot type is. Only
	/// the main and sub layer sprites receive skeleton data here; PlayResonancePlayerAction loads
	/// Back and Front.
	/// </summary>
	private void SetupResonancePairSkeletonData(int mainPos, int subPos)
	{		
		resonansePlayerMain = GetPlayerByPosition(mainPos);
		resonansePlayerSub  = GetPlayerByPosition(subPos);
		
		resonanseWeaponType	= onceResonanseWeaponType;
		if(BattleManager.GetInstance().IsEmulatorMode == true)
		{
			resonanseWeaponType	= OmProjectSettings.WeaponType.TwoHanded;
		}
		
		onceResonanseWeaponType = OmProjectSettings.WeaponType.None;
		
		if(skeletonDataTable.ContainsKey(resonanseWeaponType) == true)
		{
			resonanceSkeletonTable = skeletonDataTable[resonanseWeaponType];
	
			foreach(SpineLayer key in resonanceSkeletonTable.Keys)
			{
				SkeletonDataAsset asset = resonanceSkeletonTable[key];
				// The indexer needs a sprite for every layer this weapon type loaded, so that
				// layer's utility must be assigned.
				Belredor.UnitySpine.SpineProductionSprite tgtSprite = resonanceSpriteList[key];
			
				if(key == SpineLayer.ResonancePlayerMain || key == SpineLayer.ResonancePlayerSub)
				{
					tgtSprite.SetVisible(true);
					tgtSprite.LoadSkeletonData(asset, true);
				}
			}		
		}
		else
		{
			resonanceSkeletonTable = null;
		}
	}
	
	/// <summary>
	/// Hides the productions, sets End and starts a 0.5 s white fade-in with no completion
	/// callback.
	/// </summary>
	private void PlayFadeIn()
	{
		ClearAnimation();
		
		GameManager.PlayFade(GameManager.Fade.WhiteIn, 0.5f, null);
		
	}
	
	private void PauseSpineSprite()
	{
		foreach(KeyValuePair<int, Belredor.UnitySpine.SpineBattlePlayerSprite> item in playerSpineTable)
		{
			Belredor.UnitySpine.SpineBattlePlayerSprite tgtSprite = item.Value;
			tgtSprite.SetActive(false);
		}
		foreach(KeyValuePair<int, Belredor.UnitySpine.SpineEnemySprite> item in enemySpineTable)
		{
			Belredor.UnitySpine.SpineEnemySprite tgtSprite = item.Value;
			tgtSprite.SetActive(false);
		}
	}
	
	/// <summary>
	/// All players are reactivated, and living ones return to idling. Enemies are reactivated only
	/// if alive.
	/// </summary>
	private void ResumeSpineSprite()
	{
		foreach(KeyValuePair<int, Belredor.UnitySpine.SpineBattlePlayerSprite> item in playerSpineTable)
		{
			Belredor.UnitySpine.SpineBattlePlayerSprite tgtSprite = item.Value;
			tgtSprite.SetActive(true);
			if(tgtSprite.IsDead() == false)
			{
				tgtSprite.PlayIdling(true);
			}
		}
		foreach(KeyValuePair<int, Belredor.UnitySpine.SpineEnemySprite> item in enemySpineTable)
		{
			Belredor.UnitySpine.SpineEnemySprite tgtSprite = item.Value;
			if(tgtSprite.IsDead() == true)
			{
				tgtSprite.SetActive(false);
			}
			else
			{
				tgtSprite.SetActive(true);
			}
		}
	}
	
	private void DestroyPlayerObject()
	{
	}
	
	/// <summary>
	/// Starts each layer sprite whose layer has an asset for the weapon type and deactivates the
	/// rest. Main and sub keep the data loaded during setup and receive their player's avatar
	/// material and layer number. Back and Front load their data here, and Back becomes the sprite
	/// whose end finishes the resonance. With no table, nothing is shown.
	/// </summary>
	private void PlayResonancePlayerAction()
	{
		if(resonanceSkeletonTable != null)
		{
			foreach(KeyValuePair<SpineLayer, Belredor.UnitySpine.SpineProductionSprite> item in resonanceSpriteList)
			{
				SpineLayer layer = item.Key;
				Belredor.UnitySpine.SpineProductionSprite playerSprite = item.Value;
				if(resonanceSkeletonTable.ContainsKey(item.Key) == true)
				{
					SkeletonDataAsset asset = resonanceSkeletonTable[item.Key];
					//Main Player
					if(layer == SpineLayer.ResonancePlayerMain)
					{
						playerSprite.BindAvatarMaterial(resonansePlayerMain);
						playerSprite.Layer 			= RESONANCE_LAYER_PLAYER1;
					}
					//Sub Player
					else if(layer == SpineLayer.ResonancePlayerSub)
					{
						playerSprite.BindAvatarMaterial(resonansePlayerSub);
						playerSprite.Layer 			= RESONANCE_LAYER_PLAYER2;
					}
					//Back
					else if(layer == SpineLayer.Back)
					{
						currentProdSprite = playerSprite;
						playerSprite.LoadSkeletonData(asset, true);
					}
					else
					{
						playerSprite.LoadSkeletonData(asset, true);
					}
					
					playerSprite.transform.parent.gameObject.SetActive(true);
					playerSprite.SetActive(true);
					playerSprite.SetVisible(true);
					playerSprite.PlayAnimationAt(0, false);
				}
				else
				{
					item.Value.SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Keeps the opening object active for 0.1 s longer, then hides it.
	/// </summary>
	private IEnumerator HiddenResonanceInDelay()
	{
		resonanseInUtil.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		resonanseInUtil.gameObject.SetActive(false);

		yield break;
	}

	/// <summary>
	/// Returns the first player in table order whose PositionNumber equals pos, or null if none
	/// matches.
	/// </summary>
	private Belredor.UnitySpine.SpineBattlePlayerSprite GetPlayerByPosition(int pos)
	{
		foreach(KeyValuePair<int, Belredor.UnitySpine.SpineBattlePlayerSprite> item in playerSpineTable)
		{		
			Belredor.UnitySpine.SpineBattlePlayerSprite playerSprite = item.Value;
			if(playerSprite.GetPlayerData().PositionNumber == pos)
			{
				return playerSprite;
			}
		}
		return null;
	}
}
}
