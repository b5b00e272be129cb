/*
 * Runs a battle scene as a per-frame state machine that loads the party, skill effects, enemies
 * and backgrounds, then plays waves until clear, game over or exit. Initialize sets the play mode
 * and, outside emulator mode, registers this object for socket messages; LoadModelData starts the
 * staged loading, and SetupWave, PlayWave and StartBattle are then called in that order for each
 * wave. Update waits out updateDelay, then dispatches on the State field through UpdateState and
 * checks mid-battle joiners through UpdateWaitPlayer. OnRecieve applies server messages such as
 * HP, gauges, synchro values, wave transitions and tutorial steps to the shared playerSpineTable,
 * enemyWaveTable and BattlePlayingData, and many of those messages also assign state directly. In
 * emulator mode, skills and specials resolve locally with dummy data, and keys or multi-touch
 * stand in for some server events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Torteza;
using Torteza.Net;
using Torteza.Resource;
using Torteza.SocketIO;
using Belredor.Data;
using Belredor.UnitySpine;
using Belredor.Socket;
using Account;

namespace Belredor.Battle
{
    /// <summary>
    /// Socket messages arrive through the IReceiveMessageObserver members (OnConnect, OnDisconnect,
    /// OnRecieve, OnError), and Unity drives Start, Update and OnDestroy; the single live instance
    /// is reachable through GetInstance.
    /// </summary>
    public class BattleManager : MonoBehaviour, IReceiveMessageObserver
    {
        /// <summary>
        /// Duration of the black fade-in that PlayWave starts; UpdateWaitFadeIn waits for that fade
        /// to finish before starting the wave animation.
        /// </summary>
        const float FADE_SECONDS = 1.2f;
        /// <summary>
        /// Assigned to updateDelay after the win or game-over animation ends, so UpdateState is
        /// skipped for two seconds before the final fade begins.
        /// </summary>
        const float CLEAR_WAIT_SECONDS = 2f;
        const int WAVE_SYNCRONIZE_UP = 20;
        
        /// <summary>
        /// Length of the burst input window in emulator mode: OnTapSpecialButton loads it into
        /// waitSpecialTime, and UpdateWaitBurstSkill counts it down toward zero.
        /// </summary>
        public const float WAIT_SPECIAL_TIME = 5f;
        
        public const int QTE_COMBO_COUNT = 1000;

		/// <summary>
		/// Damage passed to each wave enemy's small-damage motion for every QTE success round in
		/// SetupSuccessEffectsQte.
		/// </summary>
		public const int QTE_SYNCHRONIZE_DAMAGE = 1;
        public const int RESONANCE_DAMAGE = 5;
        public const int SPECIAL_ABILITY_DAMAGE = 2;
        /// <summary>
        /// Seconds for the local special gauge to go from 0 to 100 percent in _UpdateSpecialGauge:
        /// each frame adds deltaTime / 1 * 100, so at 30 fps (deltaTime about 0.033) a frame adds
        /// about 3.3 percent.
        /// </summary>
        public const float BURST_GAUGE_MAX_SECONDS = 1f;
        
        /// <summary>
        /// Synchro gain for a QTE group, chosen by GetQteSynchronizeByPlayerCount from the group
        /// size minus one: a pair (1) gets 90, a trio (2) gets 80, four players (3) get 70. Any
        /// other count also falls to 90.
        /// </summary>
        const int QTE_SYNCHRONIZE_ADD_3 = 70;
        const int QTE_SYNCHRONIZE_ADD_2 = 80;
        const int QTE_SYNCHRONIZE_ADD_1 = 90;

        /// <summary>
        /// Seconds a chat stamp stays open over its sender when a chatStamp message arrives.
        /// </summary>
        const float STAMP_VIEW_SECONDS = 3f;
        const float SPEC_MEASURE_TIME = 1.5f;
        
        /// <summary>
        /// Root prefab instantiated by Create; it must carry a BattleManager component on its root
        /// object.
        /// </summary>
        const string PREFAB_BASE = "Prefabs/Scene/BattleScene/BattleStage";
        /// <summary>
        /// Burst production prefab, created once under uiBaseRoot by LoadModelData when
        /// burstProdCtrl is not already set.
        /// </summary>
        const string PREFAB_BURST_PRODUCTION = "Prefabs/Scene/BattleScene/BattleBurstProduction";
        /// <summary>
        /// Folder of the wave controller prefab used for Solo, Multi and Tutorial; "/MultiWave" is
        /// appended when it is loaded.
        /// </summary>
        const string PREFAB_MULTI_PATH = "Prefabs/Scene/MultiBattle";
        /// <summary>
        /// Folder of the wave controller prefab used for Honeymoon; "/HoneymoonWave" is appended
        /// when it is loaded.
        /// </summary>
        const string PREFAB_HONEYMOON_PATH = "Prefabs/Scene/HoneymoonQuest";
        const string ATLAS_HONEYMOON_PATH = "Atlas/HoneymoonQuest";
        /// <summary>
        /// Skeleton data for the hit effect; each player sprite gets its own SpineProductionSprite
        /// built from it.
        /// </summary>
        const string HIT_EFFECT_PATH = "Prefabs/Spine/Battle/HitEffect/Hit_Effect_SkeletonData.asset";
        
        /// <summary>
        /// Starting values for _UpdateSpineObjectLayer, which counts down from each base. Enemy
        /// effect layers start at -10, players at -30 and enemies at -50, and each further sprite
        /// gets one less.
        /// </summary>
        const int SORT_LAYER_BASE_EFFECT = -10;
        const int SORT_LAYER_BASE_PLAYER = -30;
        const int SORT_LAYER_BASE_ENEMY = -50;

        /// <summary>
        /// Tutorial prefabs placed under uiBaseRoot: the target tip shown by
        /// OpenEnemyTargetTutorialTips and the cut-in with Skill and Synchro children.
        /// </summary>
        const string TUTORIAL_TARGET_PREFAB_PATH = "Prefabs/Scene/MultiBattle/TutorialTargetEnemy";
        const string TUTORIAL_CUT_IN_PREFAB_PATH = "Prefabs/Scene/MultiBattle/TutorialCutIn";
        
        /// <summary>
        /// Home placement for each party slot, indexed by the player's PositionNumber, so only
        /// positions 0 to 3 have an entry. Wave setup, QTE end, burst end and mid-battle joining
        /// all reset players to these positions, layers and the 2x model scale.
        /// </summary>
        public static List<PlayerDefaultInfo> playersBattleInfoList = new List<PlayerDefaultInfo>
        {
            new PlayerDefaultInfo {position = new Vector3(-115f, 200f, 0f), sortLayer = -4, modelScale = 2f},
            new PlayerDefaultInfo {position = new Vector3(-190f, 15f, 0f), sortLayer = -3, modelScale = 2f},
            new PlayerDefaultInfo {position = new Vector3(-115f, -155f, 0f), sortLayer = -2, modelScale = 2f},
            new PlayerDefaultInfo {position = new Vector3(-190f, -350f, 0f), sortLayer = -1, modelScale = 2f}
        };

        /// <summary>
        /// Positions that living players walk to, indexed by PositionNumber, while the synchro
        /// result between waves is shown (ToMoveSynchronizeResultPosition).
        /// </summary>
        public static List<Vector3> playersSyncResultPosList = new List<Vector3>
        {
            new Vector3(180f, 170f, 0f),
            new Vector3(-200f, 20f, 0f),
            new Vector3(180f, -160f, 0f),
            new Vector3(-200f, -350f, 0f)
        };
        
        public static List<PlayerSpecialInfo> playersSpecialInfoList = new List<PlayerSpecialInfo>
        {
            new PlayerSpecialInfo {setupPosition = new Vector3(-90f, -20f, 0f)},
            new PlayerSpecialInfo {setupPosition = new Vector3(-235f, -20f, 0f)},
            new PlayerSpecialInfo {setupPosition = new Vector3(60f, -20f, 0f)},
            new PlayerSpecialInfo {setupPosition = new Vector3(235f, -20f, 0f)}
        };

        /// <summary>
        /// Enemy placement slots used by _SetupWaveBase. Ordinary enemies take slots by their order
        /// in the wave, with two remaps: a lone enemy takes slot 1, and a pair takes slots 0 and 2.
        /// Slot 7 is reserved for a special-scale enemy.
        /// </summary>
        public static List<EnemyDefaultInfo> enemysBattleInfoList = new List<EnemyDefaultInfo>
        {
            new EnemyDefaultInfo {position = new Vector3(220f, 182f, 0f),  sortLayer = -16},
            new EnemyDefaultInfo {position = new Vector3(220f, 0f, 0f),    sortLayer = -15},
            new EnemyDefaultInfo {position = new Vector3(220f, -182f, 0f), sortLayer = -14},
            new EnemyDefaultInfo {position = new Vector3(186f, -49f, 0f), sortLayer = -15},
            new EnemyDefaultInfo {position = new Vector3(158f, -239f, 0f), sortLayer = -14},
            new EnemyDefaultInfo {position = new Vector3(186f, 49f, 0f),   sortLayer = -16},
            new EnemyDefaultInfo {position = new Vector3(198f, -182f, 0f), sortLayer = -15},
            new EnemyDefaultInfo {position = new Vector3(240f, -400f, 0f), sortLayer = -18}
        };

        //テスト用
        private bool isOnTapAuto = false;
        //テスト用

        static float PLAYER_SPINE_SCALE = 2f;

        /// <summary>
        /// Set in Start and cleared in OnDestroy, so GetInstance returns null between Create and
        /// Unity's first Start call, and again after destruction.
        /// </summary>
        static BattleManager instance = null;
        /// <summary>
        /// Current phase read by UpdateState, the Is... properties and OnRecieve; serialized so it
        /// can be watched in the inspector.
        /// </summary>
        [SerializeField] State state = State.None;
        /// <summary>
        /// Disabled by Initialize for Honeymoon and Tutorial play.
        /// </summary>
        [SerializeField] UIButton stampButton = null;
        /// <summary>
        /// Shown only in emulator mode, hidden otherwise, and only when assigned.
        /// </summary>
        [SerializeField] GameObject fpsLabelObj = null;
        [SerializeField] UILabel syncInfoLabel = null;

		/// <summary>
		/// Receives the current wave's background image in _SetupWaveBase.
		/// </summary>
		[SerializeField] UITexture bgTexture = null;
        [SerializeField] Transform insertFrontRoot = null; 
        private Camera battleFrontCamera = null;
        /// <summary>
        /// Parent for the burst production object and the tutorial tip prefabs.
        /// </summary>
        public Transform uiBaseRoot = null;
        /// <summary>
        /// Parent of every player, enemy, hit-effect and skill-effect sprite; new player sprites
        /// also copy its GameObject layer.
        /// </summary>
        public Transform spineBattleParent = null;
        /// <summary>
        /// Parent for per-sprite info UI and the synchro combo controllers.
        /// </summary>
        public Transform spineUiFrontParent = null;
        /// <summary>
        /// Parent for the shadows that player and enemy sprites attach.
        /// </summary>
        public Transform spineUiBackParent = null;

        /// <summary>
        /// Party sprites keyed by PositionNumber. Several loops (OnDestroy, the useSpecialSkill
        /// handler, the synchro combo bounds checks, skill-sprite loading) index it with
        /// 0..Count-1, so the keys are expected to run contiguously from 0.
        /// </summary>
        public Dictionary<int, SpineBattlePlayerSprite> playerSpineTable = new Dictionary<int, SpineBattlePlayerSprite>();
        /// <summary>
        /// Enemies of the wave now being played, taken from stageEnemyTable by _SetupWaveBase and
        /// keyed by enemy position. It stays null until the first SetupWave, and most battle
        /// methods iterate it without a null check.
        /// </summary>
        public Dictionary<int, SpineEnemySprite> enemyWaveTable = null;
        /// <summary>
        /// Placement slot chosen for each enemy position in the current wave; rebuilt by
        /// _SetupWaveBase and read back by ToDamageStateByEnemy.
        /// </summary>
        private Dictionary<int, EnemyDefaultInfo> enemyWaveDefInfoTable = new Dictionary<int, EnemyDefaultInfo>();
        /// <summary>
        /// Background loaders keyed by wave index; filled during stage loading, and each is
        /// disposed in OnDestroy.
        /// </summary>
        public Dictionary<int, AesBaseFileLoader> waveBgFileLoaderTable = new Dictionary<int, AesBaseFileLoader>();
        /// <summary>
        /// Enemy sprites for every loaded wave, keyed by wave index. Loading starts at the wave
        /// index current at load time, so earlier indexes have no entry.
        /// </summary>
        public Dictionary<int, Dictionary<int, SpineEnemySprite>> stageEnemyTable = new Dictionary<int, Dictionary<int, SpineEnemySprite>>();
        
        public BattleHeaderUI headerUI = null;
        public BattlePlayerStatusUI playerStatusUI = null;
        public BattleQteSelectUI qteSelectUI = null;
        public Animator tapAnimator = null;
        /// <summary>
        /// If no wave controller is assigned, LoadModelData creates one for the play mode;
        /// Honeymoon stores a HoneymoonWaveController in this field.
        /// </summary>
        public BattleWaveController waveCtrl = null;
        /// <summary>
        /// Plays the burst and resonance productions; UpdatePlayingSpecialSkill polls its IsPlaying
        /// to leave the burst phase.
        /// </summary>
        public BattleBurstProductionController burstProdCtrl = null;
        public OmModalDialog battleMenuDialog = null;
        public OmModalDialog exitConfirmDialog = null;
        
        /// <summary>
        /// Set by LoadModelData; nearly every query and update path dereferences these two, so they
        /// must be set before the first processed frame.
        /// </summary>
        private BattlePlayingData refPlayingData = null;
        private BattleStageData refStageData = null;
        /// <summary>
        /// Third field of the quest stage parameters, filled only for Solo and Multi; shown in the
        /// battle menu text.
        /// </summary>
        private string battleStageName = string.Empty;
        /// <summary>
        /// Position whose avatar is loading. StartPlayerLoading sets -1 during its wait, which
        /// makes UpdateLoadingPartyData return early until the next sprite exists.
        /// </summary>
        private int loadingPlayerPos = -1;
        /// <summary>
        /// Number of players whose avatar finished; its ratio to the party size is one third of
        /// GetLoadingPercent.
        /// </summary>
        private int donePlayerCount = 0;
        private int nowLoadingSkillIndex = -1;
        /// <summary>
        /// Next party position whose skill sprites UpdateLoadingSkillResources builds; one position
        /// is handled per processed frame.
        /// </summary>
        private int nextLoadingSkillIndex = 0;
        /// <summary>
        /// Next wave index to create enemies and a background loader for; one wave per processed
        /// frame.
        /// </summary>
        private int loadingWaveIndex = 0;
        /// <summary>
        /// Set by _SetupWaveBase. It picks the BGM in SetupWave and decides between the clear
        /// sequence and the next-wave sequence after a wave.
        /// </summary>
        private bool isFinalWave = false;
        /// <summary>
        /// While positive, Update only counts it down and skips UpdateState and UpdateWaitPlayer.
        /// For example, 0.1 seconds at 30 fps skips about three frames.
        /// </summary>
        private float updateDelay = 0f;
        /// <summary>
        /// Remaining burst input window in seconds; UpdateWaitBurstSkill counts it down.
        /// </summary>
        private float waitSpecialTime = 0f;

        /// <summary>
        /// Position in qteSelectMenuKeyList of the next QTE group to animate;
        /// SetupSuccessEffectsQte increments it.
        /// </summary>
        private int qteSelectIndex = 0;
        /// <summary>
        /// Maps each chosen QTE number to the sprites of the players who chose it; rebuilt in
        /// ToResultQte.
        /// </summary>
        private Dictionary<int, List<SpineBattlePlayerSprite>> qteSelectPlayerTable = new Dictionary<int, List<SpineBattlePlayerSprite>>();
        /// <summary>
        /// QTE numbers ordered by how many players chose them, most first.
        /// </summary>
        private List<int> qteSelectMenuKeyList = new List<int>();

        /// <summary>
        /// Scratch list reused by _UpdateSpineObjectLayer; it is cleared before and after each use.
        /// </summary>
        private List<SpineBaseSprite> spineSortList = new List<SpineBaseSprite>();
        private ApiConnect webConnect = null;

        /// <summary>
        /// Chosen in Initialize. It selects the stage parameter table, the wave controller prefab,
        /// the BGM, the special gauge behaviour and the route taken at a wave's end.
        /// </summary>
        private BattlePlayingData.Mode playMode = BattlePlayingData.Mode.Multi;
        /// <summary>
        /// When set, the socket observer is not registered, skill and special taps resolve locally,
        /// and UpdatePlaying detects wave clear and party loss itself.
        /// </summary>
        private bool _isEmulatorMode = false; // エミュレータモードフラグ
        /// <summary>
        /// Set by _SetupWaveBase from the wave index; UpdateWaitFadeIn uses it to choose the start,
        /// next or boss wave animation.
        /// </summary>
        private WaveType waveType = WaveType.Start;
        /// <summary>
        /// CanUsedSkill returns false while this is cleared; the tutorial messages in OnRecieve
        /// switch it on and off.
        /// </summary>
        public bool isEnabledSkill = true;     // プレイヤーのスキル正常時true
        
        /// <summary>
        /// Countdown in seconds set to 2.5 by the toWaitAttack message; when it drops below zero,
        /// UpdateWaitAttackForTutorial pauses the wave and shows the skill tip.
        /// </summary>
        private float waitAttackForTurorialPauseSynchroTime = 0f;

        /// <summary>
        /// Loading from LoadWaitingPlayer until every pending joiner sprite has been swapped in;
        /// End otherwise, and IsDoneLoadWaitPlayer reports that.
        /// </summary>
        private AddPlayerState addPlayerState = AddPlayerState.End;
        /// <summary>
        /// Cleared when joiner sprites exist and set by LoadSkillEffectAsyncForAddPlayer once their
        /// skill sprites are built; UpdateWaitPlayer waits on it.
        /// </summary>
        private bool isDoneSkillEffectForAddPlayers = true;
        /// <summary>
        /// Joiner sprites created but not yet swapped into playerSpineTable.
        /// </summary>
        private List<SpineBattlePlayerSprite> addPlayerSpriteList = new List<SpineBattlePlayerSprite>();

        /// <summary>
        /// Tutorial cut-ins slide from x = 400 to the local origin when opened, and back out when
        /// closed.
        /// </summary>
        private static Vector3 CUT_IN_FROM_POSITION = new Vector3 (400, 0, 0);
        private static Vector3 CUT_IN_TO_POSITION = new Vector3 (0, 0, 0);
        /// <summary>
        /// Instantiated on first use and destroyed on close; tapTargetSprite is its "Tap" child,
        /// whose alpha loops while the tip is open.
        /// </summary>
        private GameObject tutorialTargetTipsObj;
        private UISprite tapTargetSprite;
        /// <summary>
        /// Layer of the enemy at position 1 before the target tip raised it; restored on close, and
        /// -1 if the tip was never opened.
        /// </summary>
        private int targetEnemyBeforeLayer = -1;
        /// <summary>
        /// One cut-in object shared by the skill and synchro tips; it is created once and its
        /// children are switched on or off.
        /// </summary>
        private GameObject tutorialCutInTipsObj;
        private GameObject cutinSubSkillObj;
        private GameObject cutinSubSynchroObj;
        
        /// <summary>
        /// Declaration order matters: OnRecieve drops most messages while (int)state is below
        /// Playing and drops changeEnemyStatus below WaitFadeIn. States without a case in
        /// UpdateState change only when a public method or a server message assigns a new state.
        /// </summary>
        public enum State
        {
            None,
            LoadingPartyData,
            LoadingSkillData,
            LoadingStageData,
            WaitWaveStart,
            WaitFadeIn,
            WaitWaveAnimation,
            Playing,
            WaitSelectTagetForTutorial,
            WaitFirstAttackForTutorial,
            WaitFianceAttackForTutorial,
            WaitAttackForTutorial,
            WaitAttackForTutorial2,
            WaitClosePanelForTutorial,
            WaitSelectBurstSkill,
            WaitBurstSkill,
            StartBurstSkill,
            PlayingBurstSkill,
            EndBurstSkill,
            WaitPlayNotify,
            StartQteSelect,
            PlayingQteSelect,
            ResultQteSelect,
            StartQteSuccessEffects,
            PlayQteSuccessEffects,
            ToSynchronizePosition,
            SynchronizeWaveResult,
            WaitNextWave,
            ToNextWave,
            WaitClearStage,
            ClearBattleAnimation,
            WaitInputClearBattle,
            LoseWave,
            WaitLoseWave,
            WaitFadeOut,
            EndWave,
            ExitApi,
            WaitRetire,
            ExitEnd,
            ErrorModel,
        }

        /// <summary>
        /// Chosen per wave by _SetupWaveBase: the last wave index is Boss, index 0 is Start, and
        /// anything in between is Next.
        /// </summary>
        private enum WaveType
        {
            Start,
            Next,
            Boss
        }

        public enum HitType
        {
            Large = 0,
            Small = 1
        }

        public enum DamageType
        {
            Normal = 0,
            Regist = 1
        }

        /// <summary>
        /// Home placement of one party slot, read from playersBattleInfoList.
        /// </summary>
        public struct PlayerDefaultInfo
        {
            public Vector3 position; 
            public int sortLayer;
            public float modelScale;
        };

        public struct PlayerSpecialInfo
        {
            public Vector3 setupPosition; 
        };
        
        /// <summary>
        /// Placement of one enemy slot, read from enemysBattleInfoList.
        /// </summary>
        public struct EnemyDefaultInfo
        {
            public Vector3 position; 
            public int sortLayer;
        };

        /// <summary>
        /// Instantiates the base prefab under the given parent and resets its local position and
        /// scale, so the stage sits at the parent's origin at unit scale. It does not set the
        /// singleton; Start does that when Unity first runs it.
        /// </summary>
        public static BattleManager Create(GameObject parentObj)
        {
            var gameObj = UnityEngine.Object.Instantiate(ResourceManager.LoadLocalPrefab(PREFAB_BASE)) as GameObject;
            gameObj.transform.parent = parentObj.transform;
            gameObj.transform.localPosition = Vector3.zero;
            gameObj.transform.localScale = Vector3.one;
            return gameObj.GetComponent<BattleManager>();
        }

        /// <summary>
        /// Returns the instance registered in Start, or null before Start and after OnDestroy.
        /// </summary>
        public static BattleManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// True only while state is WaitWaveStart, the state reached when all loading phases
        /// finish. PlayWave moves past it, so callers should poll this before calling SetupWave and
        /// PlayWave.
        /// </summary>
        public bool IsDoneModelData
        {
            get { return state == State.WaitWaveStart; }
        }

        /// <summary>
        /// ErrorModel is set when skill resources report an error or when the current wave index is
        /// outside the stage's wave table.
        /// </summary>
        public bool IsErrorModelData
        {
            get { return state == State.ErrorModel; }
        }

        /// <summary>
        /// Fixed by Initialize for the lifetime of the battle.
        /// </summary>
        public bool IsEmulatorMode
        {
            get { return _isEmulatorMode; }
        }

        /// <summary>
        /// Called by the tutorial message handlers; CanUsedSkill returns false while this is
        /// cleared.
        /// </summary>
        public void setEnabledSkill(bool _isEnabledSkill) {
            isEnabledSkill = _isEnabledSkill;
        }

        /// <summary>
        /// Runs once when Unity starts this component; it registers the singleton and fixes the
        /// frame rate.
        /// </summary>
        void Start()
        {
            instance = this;

            //いま30fps、SkeletonAnimation側は30fpsが必須みたい。展開先で余計なアニメ再生プログラムが走る。
            Application.targetFrameRate = 30;
            // targetFrameRate is ignored while vSync is on in Unity, so vSyncCount must be 0 for
            // the 30 fps cap to take effect.
            QualitySettings.vSyncCount = 0;
        }

        /// <summary>
        /// Unregisters from the socket first, so no message is handled while the tables below are
        /// being torn down.
        /// </summary>
        void OnDestroy()
        {
            // ソケット
            if (!IsEmulatorMode) {
                BattleSocketManager.socketBattle.delObserver(this);
            }

            // Indexes by 0..Count-1, which relies on player keys being contiguous from 0. Player
            // objects only have their shadows detached here and are not destroyed.
            for (int i = 0; i < playerSpineTable.Count; i++)
            {
                playerSpineTable[i].DetachShadow();
            }
            playerSpineTable.Clear();
            
            // Walks every loaded wave, not only the current one, because all waves' enemies were
            // created up front by UpdateLoadingStageData.
            foreach (var dic in stageEnemyTable)
            {
                foreach (SpineEnemySprite spriteRef in dic.Value.Values)
                {
                    if (spriteRef != null)
                    {
                        spriteRef.DetachShadow();
                        UnityEngine.Object.Destroy(spriteRef.gameObject);
                    }
                }
            }
        
            // Each background loader is disposed with true before the table is cleared.
            foreach (var fileLoader in waveBgFileLoaderTable)
            {
                fileLoader.Value.Dispose(true);
            }
            waveBgFileLoaderTable.Clear();

            // Restores the same 30 fps and vSync-off settings that Start applied.
            Application.targetFrameRate = 30;
            QualitySettings.vSyncCount = 0;
        
            qteSelectPlayerTable.Clear();
        
            // Releases the statically held skill resources that LoadResources calls started during
            // loading.
            PlayerSkillInfo.DisposeResources();

            // Cleared last, so GetInstance still returns this object while the teardown above
            // runs.
            instance = null;
        }

        public State GetState()
        {
            return state;
        }

        public BattlePlayingData GetPlayingDataRef()
        {
            return refPlayingData;
        }

        /// <summary>
        /// Averages three ratios, each between 0 and 1, and scales the result to a percentage. For
        /// example, with 4 players and 2 done (0.5), skills pending (0) and 2 of 3 waves loaded
        /// (0.667), the result is (0.5 + 0 + 0.667) / 3 * 100, about 38.9.
        /// </summary>
        public float GetLoadingPercent()
        {
            float percent = 0f;

            float currentRate = 0f;
            
            // Requires LoadModelData to have stored refPlayingData and refStageData.
            int allCount = refPlayingData.GetPlayerData().Count;
            currentRate = (float)donePlayerCount / (float)allCount;

            float skillRate = 0f;
            // The skill share jumps from 0 to 1 at once, and only after every avatar is done and
            // the static skill resources report done.
            if (donePlayerCount == allCount)
            {
                skillRate = (PlayerSkillInfo.IsDoneResources()) ? 1.0f : 0f;
            }

            float stageRate;
            float waveRate = 0f;
            // For each loaded wave index, isWaveDone checks the enemies of all loaded waves
            // together, so waveRate becomes either the number of loaded waves or 0. One unfinished
            // enemy anywhere keeps the stage share at 0.
            for (int i = 0; i < refStageData.WaveDataTable.Count; i++)
            {
                if (i < stageEnemyTable.Count)
                {
                    bool isWaveDone = true;
                    foreach (var dic in stageEnemyTable) // Key == WaveIndex
                    {
                        foreach (var spriteRef in dic.Value.Values)
                        {
                            if (!spriteRef.IsDone())
                            {
                                isWaveDone = false;
                                break;
                            }
                        }
                    }

                    if (isWaveDone)
                    {
                        waveRate += 1f;
                    }
                }
            }
            
            // The divisor is the stage's total wave count, so waves before the starting index
            // never contribute to the stage share.
            stageRate = waveRate / refStageData.WaveDataTable.Count;

            // Equal weights: each of party, skills and stage contributes up to 33.3 percent.
            percent = (((currentRate + skillRate + stageRate) / 3f) * 100f);
            
            return percent;
        }

        /// <summary>
        /// Handles the device back key.
        /// </summary>
        public void OnBackKey()
        {
            // Tutorial and Honeymoon ignore the back key entirely.
            if (playMode == BattlePlayingData.Mode.Tutorial || playMode == BattlePlayingData.Mode.Honeymoon) {
                return;
            }

            // Ignored while either dialog is mid-animation, so a press cannot reverse an open or
            // close that is still playing.
            if (exitConfirmDialog.IsPlaying() || battleMenuDialog.IsPlaying())
            {
                return;
            }

            // Closes the topmost dialog first, the exit confirmation and then the battle menu;
            // only when neither is open, and the battle is in Playing, does it open the menu.
            if (exitConfirmDialog.IsOpened()) 
            {
                exitConfirmDialog.Close();
            }
            else if (battleMenuDialog.IsOpened())
            {
                battleMenuDialog.Close();
            }
            else if (state == State.Playing)
            {
                OnOpenBattleMenu();
            }
        }
        
        /// <summary>
        /// Must run before LoadModelData, which branches on playMode, and before any socket traffic
        /// is expected. quest and stage ids default to 1.
        /// </summary>
        public void Initialize(BattlePlayingData.Mode _playMode, int _questId = 1, int _stageId = 1, bool _isEmulatorMode = false)
        {
            playMode = _playMode;
            this._isEmulatorMode = _isEmulatorMode;

            List<string> stageInfo = null;
            // The stage name is the third entry of the parameter list found by the quest and stage
            // ids; with two or fewer entries, battleStageName stays empty.
            if (playMode == BattlePlayingData.Mode.Solo)
            {
                stageInfo = OmGlobalValues.GetInstance().GetParamStringAllByMultiKey(OmGlobalValues.ParamType.QuestStageSolo, _questId.ToString(), _stageId.ToString());
                if (stageInfo.Count > 2)
                {
                    battleStageName = stageInfo[2];
                }
            }
            else if (playMode == BattlePlayingData.Mode.Multi)
            {
                stageInfo = OmGlobalValues.GetInstance().GetParamStringAllByMultiKey(OmGlobalValues.ParamType.QuestStageMulti, _questId.ToString(), _stageId.ToString());
                if (stageInfo.Count > 2)
                {
                    battleStageName = stageInfo[2];
                }
            } else if(playMode == BattlePlayingData.Mode.Honeymoon) {
                // Stamps are disabled for Honeymoon and Tutorial; only Solo and Multi look up a
                // stage name.
                stampButton.isEnabled = false;
            } else if (playMode == BattlePlayingData.Mode.Tutorial) {
                stampButton.isEnabled = false;
            }

            // Emulator mode shows the fps label and skips observer registration, so OnRecieve is
            // not fed and local code paths stand in for server events.
            if (IsEmulatorMode)
            {
                if (fpsLabelObj != null){
                    fpsLabelObj.SetActive(true);
                }
            }
            else
            {
                // Outside emulator mode the label is hidden, and this object is registered with
                // the battle socket; OnDestroy removes it again.
                if (fpsLabelObj != null) {
                    fpsLabelObj.SetActive(false);
                }
                // ソケット
                BattleSocketManager.socketBattle.addObserver(this);
            }
            
            // The synchro info label starts hidden in every mode.
            if (syncInfoLabel != null)
            {
                syncInfoLabel.gameObject.SetActive(false);
            }
        }

        public BattlePlayingData.Mode GetPlayMode()
        {
            return playMode;
        }

        /// <summary>
        /// Entry point of loading: it stores the data, enters LoadingPartyData and starts position
        /// 0 loading. UpdateState then chains the party, skill and stage phases and ends in
        /// WaitWaveStart.
        /// </summary>
        public void LoadModelData(BattlePlayingData playingData, BattleStageData stageData)
        {
            refPlayingData = playingData;
            refStageData = stageData;

            // Must be set before the coroutine so that UpdateLoadingPartyData runs on the next
            // processed frame.
            state = State.LoadingPartyData;
            // The coroutine sets loadingPlayerPos to -1 at once, so the party phase waits until
            // the first sprite is actually created.
            StartCoroutine(StartPlayerLoading(0));

            // Holds UpdateState off for one second after loading starts.
            updateDelay = 1f;

            // Created only when a UI root exists and no controller is assigned yet, so repeated
            // calls reuse the first one.
            if (uiBaseRoot != null && burstProdCtrl == null)
            {
                var gameObj = UnityEngine.Object.Instantiate(ResourceManager.LoadLocalPrefab(PREFAB_BURST_PRODUCTION)) as GameObject;
                if (gameObj != null) {
                    gameObj.transform.parent = uiBaseRoot;
                    gameObj.transform.localPosition = Vector3.zero;
                    gameObj.transform.localScale = Vector3.one;

                    burstProdCtrl = gameObj.GetComponent<BattleBurstProductionController>();
                }
            }

            // The wave controller is created once per manager. Honeymoon uses its own prefab,
            // while the other three listed modes share the MultiWave prefab; both are parented
            // under insertFrontRoot.
            switch (playMode) {
            case BattlePlayingData.Mode.Honeymoon:
                if (waveCtrl == null)
                {
                    var gameObj = UnityEngine.Object.Instantiate(ResourceManager.LoadLocalPrefab(PREFAB_HONEYMOON_PATH + "/HoneymoonWave")) as GameObject;
                    if (gameObj != null)
                    {
                        gameObj.transform.parent = insertFrontRoot;
                        gameObj.transform.localScale = Vector3.one;
                        waveCtrl = gameObj.GetComponent<HoneymoonWaveController>();
                    }
                }
                break;
            
            case BattlePlayingData.Mode.Solo:
            case BattlePlayingData.Mode.Multi:
            case BattlePlayingData.Mode.Tutorial:{
                if (waveCtrl == null)
                {
                    var gameObj = UnityEngine.Object.Instantiate(ResourceManager.LoadLocalPrefab(PREFAB_MULTI_PATH + "/MultiWave")) as GameObject;
                    if (gameObj != null)
                    {
                        gameObj.transform.parent = insertFrontRoot;
                        gameObj.transform.localScale = Vector3.one;
                        waveCtrl = gameObj.GetComponent<BattleWaveController>();
                    }
                }
                break;
            }
            }
            
        }

        /// <summary>
        /// Delays each player's creation by a quarter second. During the wait loadingPlayerPos is
        /// -1, which makes UpdateLoadingPartyData return early.
        /// </summary>
        private IEnumerator StartPlayerLoading(int playerPos)
        {
            loadingPlayerPos = -1;

            yield return new WaitForSeconds(0.25f);

            LoadPlayerObjectByPosition(playerPos);
            
            yield break;
        }
        
        /// <summary>
        /// Creates one party member's sprite with its info UI, shadow and hit effect, and starts
        /// that member's skill resource load.
        /// </summary>
        private void LoadPlayerObjectByPosition(int pos)
        {
            var playerData = refPlayingData.GetPlayerDataByPos(pos);
            // With no data for the position, loadingPlayerPos stays -1, so UpdateLoadingPartyData
            // keeps returning early.
            if (playerData == null)
            {
                return;
            }

            loadingPlayerPos = pos;

            // Default情報作成
            PlayerDefaultInfo defInfo = playersBattleInfoList[playerData.PositionNumber];
            
            // The slot comes from the data's own PositionNumber rather than the pos argument, and
            // playersBattleInfoList has four entries.
            SpineBattlePlayerSprite playerSprite = SpineBattlePlayerSprite.Create(playerData, spineBattleParent);
            playerSprite.gameObject.SetActive(true);
            playerSprite.SetGameObjectLayer(spineBattleParent.gameObject.layer);
            playerSprite.AttachPlayerInfoUI(spineUiFrontParent);
            playerSprite.AttachShadow(spineUiBackParent, true);
            
            // The skeleton asset is loaded here for every player; each player receives its own
            // effect sprite instance.
            SkeletonDataAsset hitEffectData = ResourceManager.LoadLocalSkeletonDataAsseet(HIT_EFFECT_PATH);
            SpineProductionSprite hitEffectSprite = SpineProductionSprite.Create(hitEffectData, spineBattleParent, null);
            playerSprite.SetHitEffectSprite(hitEffectSprite);

            // defaultLocalPos is both the spawn point and the home position that later motions
            // return to.
            playerSprite.defaultLocalPos = defInfo.position;
            playerSprite.transform.localPosition = playerSprite.defaultLocalPos;
            playerSprite.SetModelScale(defInfo.modelScale);
            playerSprite.name = "Player" + loadingPlayerPos;

            // In emulator mode, position 0 gets the local player's dummy skills and every other
            // position gets NPC dummy skills.
            if (IsEmulatorMode)
            {
                if (loadingPlayerPos == 0)
                {
                    playerData.LoadDummySkillMyself();
                }
                else
                {
                    playerData.LoadDummySkillNpc();
                }
            }
            
            // Starts loading this member's skill resources; completion is checked through the
            // static PlayerSkillInfo.IsDoneResources in the skill phase.
            playerData.skillInfo.LoadResources();

            // Publishes the local player's data through the global values object.
            if (playerData.IsMyself())
            {
                OmGlobalValues.GetInstance().SetMyselfPlayerData(playerData);
            }
            
            // Keyed by PositionNumber; Dictionary.Add throws if two players share a position
            // number.
            playerSpineTable.Add(playerData.PositionNumber, playerSprite);

            // A short pause before UpdateState next looks at this player's avatar.
            updateDelay = 0.1f;
            
            // スキンの読み込み
            if (playerData.UserId.Equals(Account.Controller.LoginID))
            {
                // Only the logged-in user's skill images go to the status UI; both loading phases
                // wait on IsDoneSkillImages before finishing.
                playerStatusUI.LoadSkillImages(playerData);
            }
        }

        /// <summary>
        /// Prepares the current wave. The base setup runs first because it sets isFinalWave, which
        /// the Solo, Multi and Tutorial branches use to pick the BGM.
        /// </summary>
        public void SetupWave()
        {
            // ベース共通
            _SetupWaveBase();

            // Honeymoon has its own BGM; every other mode plays the final-wave BGM on the last
            // wave and the normal BGM otherwise.
            switch (playMode)
            {
            case BattlePlayingData.Mode.Honeymoon:
                Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_12);
                _SetupWaveHoneyMoon();
                break;
            case BattlePlayingData.Mode.Solo:
            case BattlePlayingData.Mode.Multi:
            case BattlePlayingData.Mode.Tutorial:
            default:
                if (isFinalWave) {
                    Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_06);
                } else {
                    Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_07);
                }
                _SetupWaveMulti();
                break;
            }
        }

        /// <summary>
        /// Swaps the displayed wave: it hides the previous enemies, places this wave's enemies into
        /// slots, points every player at one target, refreshes the UI and layers, and classifies
        /// the wave.
        /// </summary>
        private void _SetupWaveBase()
        {
            // On the first wave enemyWaveTable is still null and there is nothing to hide.
            if (enemyWaveTable != null) {
                foreach (KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable) {
                    var spriteEnemy = pair.Value;
                    spriteEnemy.SetActive(false);

                }
            }

            // The wave index comes from the playing data, which the caller advances between waves.
            int waveIndex = refPlayingData.GetWaveIndex();
            
            // An index past the wave table ends the setup in ErrorModel, which IsErrorModelData
            // reports.
            if (waveIndex >= refStageData.WaveDataTable.Count)
            {
                state = State.ErrorModel;
                return;
            }
            
            // 敵情報のリソースを表示上の前面に持ってくる
            enemyWaveTable = stageEnemyTable[waveIndex];
            // The wave's enemy data list is rebuilt below from the sprites actually placed.
            refPlayingData.ClearWaveEnemyData();

            // 状態のリセット
            SpineAnimationPreset.Initialized();

            // 背景をAPIから取得
            AesBaseFileLoader fileBg = waveBgFileLoaderTable[waveIndex];
            // The background was loaded during UpdateLoadingStageData, so the loader for this
            // index must exist.
            bgTexture.mainTexture = fileBg.GetImage();

            // 敵情報のセットアップ
            if (enemyWaveTable.Count > 0)
            {
                // Slots are recalculated from scratch on every wave.
                enemyWaveDefInfoTable.Clear();

                // Ordinal of the enemy in enumeration order; it picks the slot in
                // enemysBattleInfoList after the one- and two-enemy remaps.
                int enemyIndex = 0;
                // Tracks the lowest enemy position key below 3 as the shared starting target. For
                // keys 1 and 4 the target is the enemy at 1; keys 0 and 2 give 0.
                int minPositionNumber = 3;
                foreach (KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
                {
                    var spriteEnemy = pair.Value;
                    var positionNumber = pair.Key;
                    
                    // Enemies were deactivated at the end of stage loading; only the current
                    // wave's enemies are turned back on here.
                    spriteEnemy.SetVisible(true);
                    spriteEnemy.SetActive(true);

                    // A special-scale enemy clears any slots assigned earlier and takes slot 7
                    // alone, so only one such enemy per wave is expected.
                    if (spriteEnemy.enemyData.ModelScaleType == EnemyData.SCALE_TYPE_SPECIAL)
                    {
                        enemyWaveDefInfoTable.Clear();
                        enemyWaveDefInfoTable.Add(positionNumber, enemysBattleInfoList[7]);
                    }
                    else
                    {
                        // The remaps keep small waves in the middle. With two enemies the second
                        // jumps from slot 1 to slot 2, giving slots 0 and 2; a single enemy moves
                        // from slot 0 to slot 1.
                        if (enemyIndex == 1 && enemyWaveTable.Count == 2)
                        {
                            enemyIndex = 2;
                        }
                        else if (enemyIndex == 0 && enemyWaveTable.Count == 1)
                        {
                            enemyIndex = 1;
                        }
                        
                        enemyWaveDefInfoTable.Add(positionNumber, enemysBattleInfoList[enemyIndex]);
                    }
                    
                    // Home position and sort layer come from the slot just recorded;
                    // _UpdateSpineObjectLayer may replace the layer later.
                    spriteEnemy.defaultLocalPos = enemyWaveDefInfoTable[positionNumber].position;
                    spriteEnemy.Layer = enemyWaveDefInfoTable[positionNumber].sortLayer;
                    spriteEnemy.PlayIdling(true);
                    spriteEnemy.gameObject.name = "Enemy" + positionNumber;
                    spriteEnemy.AttachBattleUI(spineUiFrontParent);
                    spriteEnemy.AttachShadow(spineUiBackParent);
                    
                    // Registers the enemy's data with the playing data in enumeration order.
                    refPlayingData.AddWaveEnemyData(spriteEnemy.enemyData);
                    
                    if (pair.Key < minPositionNumber)
                    {
                        minPositionNumber = pair.Key;
                    }
                    
                    enemyIndex++;
                }

                // Players are reset to their home slots and every player targets the same enemy;
                // OnTapEnemy and OnDeadEnemy retarget later.
                foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
                {
                    var positionNumber = pair.Key;
                    var spritePlayer = pair.Value;

                    // Position and layer come from the table keyed by the player's position.
                    spritePlayer.defaultLocalPos = playersBattleInfoList[positionNumber].position;
                    spritePlayer.TargetEnemy = enemyWaveTable[minPositionNumber];
                    spritePlayer.Layer = playersBattleInfoList[positionNumber].sortLayer;
                    spritePlayer.SetVisible(true);
                }
            
                // 途中入場ポジションリセット
                foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
                {
                    // Players already dead before this wave, such as in a mid-battle rejoin,
                    // replay their death motion unless their sprite has reached End.
                    var playerSprite = pair.Value;
                    var playerData = playerSprite.GetPlayerData();
                    if (playerData.IsDead() && playerSprite.state != SpinePlayerSprite.State.End) {
                        playerSprite.PlayDeadMotion();
                    }
                }
            
                // Tutorial mode initialises the status UI in its tutorial form; skill, special and
                // stamp taps are routed back to this class.
                if (playerStatusUI != null)
                {
                    playerStatusUI.Initialize(playMode == BattlePlayingData.Mode.Tutorial ? true : false);
                    playerStatusUI.SetCallbackSelectedSkill(OnTapSkillButton);
                    playerStatusUI.SetCallbackSelectedSpecial(OnTapSpecialButton);
                    playerStatusUI.SetCallbackSelectedStamp(OnSelectedStamp);
            
                    // Requires the local player's sprite to exist; emulator mode fills the stamp
                    // data with dummy entries first.
                    var stampData = GetMyselfSpine().GetPlayerData().battleStampData;
                    if (IsEmulatorMode) {
                        stampData.SetDummyData();
                    }
                    playerStatusUI.SetBattleStampData(stampData);
                }
            
                // Syncs the header and status UI, then re-sorts sprite layers for the new
                // placement.
                _UpdatePlayingUI();
                _UpdateSpineObjectLayer();
            }
            
            // タイプ別のWave開始処理
            if (waveIndex >= refStageData.WaveDataTable.Count - 1)
            {
                // ボスWave
                waveType = WaveType.Boss;
                // The last index is checked first, so a single-wave stage counts as a Boss wave
                // and never as Start. With three waves, index 0 is Start, 1 is Next and 2 is Boss.
                isFinalWave = true;
            }
            else if (waveIndex == 0)
            {
                // 初期Wave
                waveType = WaveType.Start;
                isFinalWave = false;
            }
            else
            {
                // 途中Wave
                waveType = WaveType.Next;
                isFinalWave = false;
            }
        }

        private void _SetupWaveMulti()
        {
        }

        private void _SetupWaveHoneyMoon()
        {
        }

        /// <summary>
        /// Starts the wave's entrance: a black fade-in while living players walk in.
        /// UpdateWaitFadeIn continues once the fade ends.
        /// </summary>
        public void PlayWave()
        {
            // The null callback means the state machine, not a callback, notices when the fade
            // ends.
            GameManager.PlayFade(GameManager.Fade.BlackIn, FADE_SECONDS, null);
            // Dead players stay where they are; living players walk in over 0.6 seconds.
            foreach (var pair in playerSpineTable)
            {
                var playerSprite = pair.Value;
                if (!playerSprite.IsDead())
                {
                    playerSprite.PlayMoveToInWave(0.6f);

                    var ui = playerSprite.GetPlayerInfoUI();
                    if (ui != null)
                    {
                        // The own-player mark and equipment display are shown only on a human
                        // player's first wave; SetFirstWave(false) stops them from repeating on
                        // later waves.
                        if (playerSprite.IsFirstWave() && !playerSprite.IsNpcPlayer()) {
                            if (playerSprite.GetPlayerData().IsMyself())
                            {
                                ui.ShowMyselfMark();
                            }
                            ui.ShowEquipmentStatus(true);
                            playerSprite.SetFirstWave(false);
                        }
                    }
                }
            }
            
            // UpdateWaitFadeIn polls the global fade from here.
            state = State.WaitFadeIn;
        }
        
        /// <summary>
        /// Called from UpdateWaitWaveAnimation once the wave controller's animation ends; it
        /// activates the party and gives NPCs and enemies their opponents.
        /// </summary>
        public void StartBattle()
        {
            // NPC-controlled players start their own logic against the current wave's enemies.
            foreach (var pair in playerSpineTable)
            {
                pair.Value.SetActive(true);
                if (pair.Value.IsNpcPlayer())
                {
                    pair.Value.StartNpcPlayer(enemyWaveTable);
                }
            }

            // Only enemies not already dead start their AI against the party.
            foreach (var pair in enemyWaveTable)
            {
                var spriteEnemy = pair.Value;
                if (!spriteEnemy.IsDead())
                {
                    spriteEnemy.StartAi(playerSpineTable);
                    spriteEnemy.SetActive(true);
                }
            }
            
            // From Playing, UpdatePlaying runs each frame and most OnRecieve messages are
            // accepted.
            state = State.Playing;
        }

        /// <summary>
        /// EndWave is reached after any final fade-out, whether for the next wave, a clear or a
        /// game over; the owner decides what follows.
        /// </summary>
        public bool IsEndWave()
        {
            return (state == State.EndWave);
        }
        
        /// <summary>
        /// Polled by UpdateExitApi while in ExitApi; true moves the state to ExitEnd.
        /// </summary>
        public bool IsEndExitApi()
        {
            if (webConnect.IsDone)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ExitEnd is set only by UpdateExitApi.
        /// </summary>
        public bool IsExit()
        {
            return (state == State.ExitEnd);
        }

        /// <summary>
        /// Looks up the sprite by position key; the caller must pass a position that exists in
        /// playerSpineTable.
        /// </summary>
        public void StartSetupSpecial(int memberIndex)
        {
            SpineBattlePlayerSprite playerSprite = playerSpineTable[memberIndex];
            playerSprite.PlaySetupSpecial();
        }

        /// <summary>
        /// Builds the battle info dialog text from the stage name and a 1-based wave counter; the
        /// yes button opens the exit confirmation.
        /// </summary>
        public void OpenBattleMenu()
        {
            // The wave index is 0-based, so index 1 of a 3-wave stage reads "2 / 3".
            string stage = (refPlayingData.GetWaveIndex() + 1).ToString() + " / " + refStageData.WaveDataTable.Count.ToString();
            string message = string.Format("[000000][FF0000]バトル情報[-]\n{0}\nWave {1}[-]", battleStageName, stage);
            
            // OnOpenConfirmExit runs on the yes button; no close callback is given.
            battleMenuDialog.Open(OmModalDialog.Type.YesClose,
                                    message,
                                    () => OnOpenConfirmExit(),
                                    null,
                                    null,
                                    true);

            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
        }

        /// <summary>
        /// Toggles the battle menu, but only while Playing and only when the dialog is assigned.
        /// </summary>
        public void OnOpenBattleMenu()
        {
            // Outside Playing the call is ignored, so the menu cannot open during loading,
            // transitions or productions.
            if (battleMenuDialog != null && state == State.Playing)
            {
                if (battleMenuDialog.IsOpened())
                {
                    battleMenuDialog.Close();
                }
                else
                {
                    OpenBattleMenu();
                }
            }
        }

        /// <summary>
        /// Confirming the dialog runs OnExitBattle.
        /// </summary>
        public void OnOpenConfirmExit()
        {
            if (exitConfirmDialog != null)
            {
                exitConfirmDialog.OpenDefault(() => OnExitBattle());
            }
        }

        /// <summary>
        /// Closes both dialogs, including ones still animating. It runs before the synchro result,
        /// clear and game-over sequences take over the screen.
        /// </summary>
        private void CloseDialog()
        {
            // Checks IsPlaying as well as IsOpened, so a dialog caught mid-open is also closed.
            if (battleMenuDialog.IsOpened() || battleMenuDialog.IsPlaying())
            {
                battleMenuDialog.Close();
            }

            if (exitConfirmDialog.IsOpened() || exitConfirmDialog.IsPlaying())
            {
                exitConfirmDialog.Close();
            }
        }

        /// <summary>
        /// Sends the retire request and waits for the server's response; no local teardown happens
        /// here.
        /// </summary>
        public void OnExitBattle()
        {
            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
            
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("sessionId", Account.Controller.SessionID);
            // Only the session id is sent; this emit does not depend on emulator mode.
            BattleSocketManager.socketBattle.Emit("retire", param);
            
            // UpdateState has no case for WaitRetire, so the state holds until another assignment,
            // such as from OnRecieve.
            state = State.WaitRetire;
        }

        public void OnTapBackGround()
        {
        }
        
        /// <summary>
        /// Retargets the local player's attacks by tapping enemies during normal play, and confirms
        /// the forced target during the tutorial step.
        /// </summary>
        public void OnTapEnemy(SpineEnemySprite spEnemy)
        {
            SpineBattlePlayerSprite spMyself = GetMyselfSpine();
            
            // In Playing, the local player and the tapped enemy must both be alive.
            if (state == State.Playing && spMyself != null)
            {
                if (!spMyself.IsDead() && spEnemy != null && !spEnemy.IsDead())
                {
                    // Tapping the current target changes nothing. Tapping another enemy cancels
                    // the attack in progress before switching targets; the new target reaches the
                    // server through the useSkill parameters.
                    bool isEqual = (spMyself.TargetEnemy == spEnemy) ? true : false;
                    if (isEqual) {
                        OnTapBackGround();
                    } else {
                        // Cancelling first stops an attack already in progress from continuing
                        // against the old target.
                        spMyself.CancelAttack();
                        spMyself.TargetEnemy = spEnemy;
                        SpineEnemyAttachUI ui = spEnemy.GetAttachUI();
                        if (ui != null) {
                            ui.PlaySelectTargetAnimation();
                        }
                    }
                }
            }
            else if (state == State.WaitSelectTagetForTutorial && spMyself != null && spEnemy != null)
            {
                // In the tutorial step only the already assigned target is accepted; taps on other
                // enemies are ignored.
                bool isEqual = (spMyself.TargetEnemy == spEnemy) ? true : false;
                if(!isEqual) {
                    return;
                }
                 
                SpineEnemyAttachUI ui = spEnemy.GetAttachUI();
                if (ui != null) {
                    ui.PlaySelectTargetAnimation();
                }

                // The selectTarget event carries no parameters; the tip is closed right after it
                // is sent.
                Dictionary<string, string> param = new Dictionary<string, string>();

                BattleSocketManager.socketBattle.Emit("selectTarget", param);
                CloseEnemyTargetTutorialTips();
            }
        }
        
        /// <summary>
        /// Returns true when a skill request was issued, and false when the skill cannot be used
        /// now or the slot is missing; type is the key into the skill DataTable.
        /// </summary>
        public bool OnTapSkillButton(int type)
        {
            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
            
            // CanUsedSkill checks the skill switch, the phase, the sprite's own readiness and that
            // some enemy still has HP.
            if (!CanUsedSkill()) {
                return false;
            }

            // Emulator mode plays the skill at once with dummy damage values; online, the
            // animation waits for the server's useSkill message handled in OnRecieve.
            if (IsEmulatorMode)
            {
                    // In this branch the DataTable lookup is not guarded, so the emulator's dummy
                    // skills must contain the requested type.
                    PlayerSkillInfo.Data skillData = playerSprite.GetPlayerData().skillInfo.DataTable[type];
                    Dictionary<int, int> damageValueList = GetDummyDamages(skillData);
                    playerSprite.PlaySkillAction(skillData, damageValueList);
            }
            else
            {
                // Online, a missing skill table or slot rejects the tap instead of sending a
                // request.
                PlayerData data = playerSprite.GetPlayerData();
                if (data == null || data.skillInfo == null) {
                    return false;
                }
                if (!data.skillInfo.DataTable.ContainsKey(type)) {
                    return false;
                }
                PlayerSkillInfo.Data skillData = data.skillInfo.DataTable[type];

                // The request carries everything the server needs to resolve the skill: current
                // target, battle group, wave, slot and equipped skill id.
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("sessionId", Account.Controller.SessionID);
                // Requires the local player to have a target, which _SetupWaveBase assigns at wave
                // start.
                param.Add("targetEnemyPos", playerSprite.TargetEnemy.enemyData.PositionNumber.ToString());
                param.Add("battleGroupId", refPlayingData.BattleGroupId);
                param.Add("waveIndex", refPlayingData.GetWaveIndex().ToString());
                param.Add("skillIndex", type.ToString());
                param.Add("skillId", skillData.EquipSkillId.ToString());

                // The server answers with a useSkill message that supplies the actual damage list.
                BattleSocketManager.socketBattle.Emit("useSkill", param);

                // In the tutorial, using a skill closes the skill tip and resumes motions paused
                // by UpdateWaitAttackForTutorial.
                if (playMode == BattlePlayingData.Mode.Tutorial) {
                    CloseSkillTutorialTips();
                    ResumeWave();
                }
            }
            
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
            return true;
        }
        
        private Dictionary<int, int> GetDamageValueAll(PlayerSkillInfo.Data data, int damage)
        {
            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
            
            Dictionary<int, int> damageValueList = new Dictionary<int, int>();
            List<int> partyList = GetPartyAllPositionNumbers();
            List<int> enemyList = GetTargetEnemyAllPositionNumbers();
            if (data.IsAttackType())
            {
                switch (data.RangeType)
                {
                    case PlayerSkillInfo.RANGE_POP_ENEMY_SINGLE:
                        damageValueList.Add(playerSprite.TargetEnemy.enemyData.PositionNumber, damage);
                        break;

                    case PlayerSkillInfo.RANGE_POP_ENEMY_GROUP://全体
                        foreach (int enemyPosiotn in enemyList)
                        {
                            damageValueList.Add (enemyPosiotn, damage);
                        }
                        break;
                }
            } else {
                switch(data.RangeType)
                {
                    case PlayerSkillInfo.RANGE_POP_ENEMY_SINGLE:
                        damageValueList.Add (playerSprite.TargetEnemy.enemyData.PositionNumber, damage);
                        break;

                    case PlayerSkillInfo.RANGE_POP_ENEMY_GROUP://全体
                        foreach(int enemyPosiotn in enemyList) {
                            damageValueList.Add (enemyPosiotn, damage);
                        }
                        break;
                        
                    case PlayerSkillInfo.RANGE_MYSELF:
                        damageValueList.Add (playerSprite.GetPlayerData().PositionNumber, damage);
                        break;
                        
                    case PlayerSkillInfo.RANGE_PARTY:
                        foreach(int partyPosition in partyList) {
                            damageValueList.Add (partyPosition, damage);
                        } 
                        break;
                }
            }
            
            return damageValueList;
        }
        /// <summary>
        /// ダメージ表示用のダミー
        /// </summary>
        /// <returns>The dummy damages.</returns>
        /// <param name="data">Data.</param>
        private Dictionary<int, int> GetDummyDamages(PlayerSkillInfo.Data data) 
        {
            // Values are placeholders for display: 1 per target for attack skills and -1 for every
            // other kind. For example, a group attack with living enemies at 0 and 2 gives {0: 1,
            // 2: 1}.
            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();

            Dictionary<int, int> damageValueList = new Dictionary<int, int>();
            List<int> partyList = GetPartyAllPositionNumbers();
            List<int> enemyList = GetTargetEnemyAllPositionNumbers();
            // Attack skills only handle the two enemy ranges; an attack skill with a self or party
            // range yields an empty map.
            if (data.IsAttackType())
            {
                switch (data.RangeType)
                {
                    case PlayerSkillInfo.RANGE_POP_ENEMY_SINGLE:
                        damageValueList.Add(playerSprite.TargetEnemy.enemyData.PositionNumber, 1);
                        break;

                    case PlayerSkillInfo.RANGE_POP_ENEMY_GROUP://全体
                        foreach (int enemyPosiotn in enemyList)
                        {
                            damageValueList.Add (enemyPosiotn, 1);
                        }
                        break;
                }
            } else {
                // Support skills can target enemies, the caster or the party. Player and enemy
                // position numbers share one key space in the returned map, and the range decides
                // which kind is meant.
                switch(data.RangeType)
                {
                    case PlayerSkillInfo.RANGE_POP_ENEMY_SINGLE:
                        damageValueList.Add (playerSprite.TargetEnemy.enemyData.PositionNumber, -1);
                        break;

                    case PlayerSkillInfo.RANGE_POP_ENEMY_GROUP://全体
                        foreach(int enemyPosiotn in enemyList) {
                            damageValueList.Add (enemyPosiotn, -1);
                        }
                        break;
                        
                    // The self and party cases key by player PositionNumber; party includes only
                    // living members.
                    case PlayerSkillInfo.RANGE_MYSELF:
                        damageValueList.Add (playerSprite.GetPlayerData().PositionNumber, -1);
                        break;
                        
                    case PlayerSkillInfo.RANGE_PARTY:
                        foreach(int partyPosition in partyList) {
                            damageValueList.Add (partyPosition, -1);
                        }
                        break;
                }
            }
            
            return damageValueList;
        }
        
        private List<int> GetPartyAllPositionNumbers()
        {
            // Collects the PositionNumber of each party member that is not dead, in dictionary
            // order.
            List<int> positionList = new List<int>();
            
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                if (!playerSprite.IsDead())
                {
                    positionList.Add(playerSprite.GetPlayerData().PositionNumber);
                }
            }
            
            return positionList;
        }

        private List<int> GetTargetEnemyAllPositionNumbers()
        {
            // Collects enemyData.PositionNumber for each current-wave enemy that is not dead; used
            // for group-range targets.
            List<int> positionList = new List<int>();
            
            foreach (KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                if (!spriteEnemy.IsDead())
                {
                    positionList.Add(spriteEnemy.enemyData.PositionNumber);
                }
            }
            
            return positionList;
        }

        /// <summary>
        /// Used both for button handling and, through the status UI, for showing whether skills are
        /// available.
        /// </summary>
        public bool CanUsedSkill() {
            if (!isEnabledSkill) {
                return false;
            }
            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
            
            // Besides Playing, the four tutorial attack states also allow skills.
            if (state == State.Playing || state == State.WaitFirstAttackForTutorial || state == State.WaitFianceAttackForTutorial || state == State.WaitAttackForTutorial || state == State.WaitAttackForTutorial2)
            {
                // Once every wave enemy is at zero HP, skills are refused even while death motions
                // still play.
                if (playerSprite != null && playerSprite.CanUsedSkill() && !IsZeroHpWaveEnemy())
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Handles the burst button. Only the sprite's own readiness is checked, not the battle
        /// phase, and the local sprite must exist.
        /// </summary>
        public bool OnTapSpecialButton()
        {
            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
            
            // The local player's sprite must exist here, as it is used without a null check.
            if (!playerSprite.CanUsedSpecial())
            {
                return false;
            }
            
            // Emulator mode enters the burst wait directly with a five-second input window.
            if (IsEmulatorMode)
            {
                int memberIndex = GetMyselfPosition();
                StartSetupSpecial(memberIndex);
                // UpdateWaitBurstSkill now collects the players' burst inputs until everyone is
                // ready or the window runs out.
                state = State.WaitBurstSkill;
                waitSpecialTime = WAIT_SPECIAL_TIME;
            
                SyncPlayerStatusUI();
            }
            else
            {
                // Online, the server's useSpecialSkill message starts the burst wait, with the
                // window set to 0.
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("sessionId", Account.Controller.SessionID);
                param.Add("waveIndex", "" + refPlayingData.GetWaveIndex());
                BattleSocketManager.socketBattle.Emit("useSpecialSkill", param);
            }

            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_03);
            return true;
        }

        /// <summary>
        /// Called for each hit counted toward the combo. It refreshes the UI and opens the QTE when
        /// the gauge is full.
        /// </summary>
        public void OnAddComboCount(SpineEnemySprite targetEnemy)
        {
            if (refPlayingData != null)
            {
                // Adds one to the combo count; GetQtePercent below is derived from the playing
                // data.
                refPlayingData.AddComboCount(1);
            
                _UpdatePlayingUI();
                
                float percent = refPlayingData.GetQtePercent();
                // The QTE starts only in Playing, with at least one enemy still above 0 HP and at
                // least two living players; for example, two survivors of four at 100 percent
                // start it.
                if (state == State.Playing && percent >= 100f && !IsZeroHpWaveEnemy() && GetAlivePlayerCount() >= 2)
                {
                    ToStartQteSelect();
                }
            }
        }
        
        /// <summary>
        /// Moves every player that targeted the dead enemy to a fallback target; other players keep
        /// their targets.
        /// </summary>
        public void OnDeadEnemy(SpineEnemySprite enemy)
        {
            // The fallback is the first enemy in dictionary order that has not reached DeadEnd, or
            // null when none is left.
            SpineEnemySprite defaultInfo = GetDefaultTargetEnemySprite();
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                if (pair.Value.TargetEnemy == enemy)
                {
                    //欠員した敵を狙ってるキャラにデフォルトターゲットを
                    pair.Value.TargetEnemy = defaultInfo;
                }
            }
        }

        /// <summary>
        /// Sends the chosen stamp id; the stamp is displayed when the server's chatStamp message
        /// comes back.
        /// </summary>
        public void OnSelectedStamp(int stampNumber)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("stampId", stampNumber.ToString());
            BattleSocketManager.socketBattle.Emit("chatStamp", param);
        }

        /// <summary>
        /// Completion callback handed to BattleSynchroComboController.PlayAnimation: it shows the
        /// synchro gain on the receiving sprite and destroys the controller's object.
        /// </summary>
        public void OnEndSynchroComboAnimation(BattleSynchroComboController syncComboCtrl, 
                                                SpineBattlePlayerSprite sprite, 
                                                int syncValue)
        {
            // The false argument is passed the same way in SetupSuccessEffectsQte.
            sprite.PlaySynchronizedUp(syncValue, false);

            if (syncComboCtrl != null)
            {
                UnityEngine.Object.Destroy(syncComboCtrl.gameObject);
            }
        }

        /// <summary>
        /// Called by Unity each frame.
        /// </summary>
        void Update()
        {
            // Emulator input is read before the delay check, so it still works while updateDelay
            // holds the state machine.
            if (IsEmulatorMode)
            {
                //テスト用
                UpdateEmulatorMode();
            }

            // updateDelay is clamped at zero; the frame that consumes the last of it still returns
            // early.
            if (updateDelay > 0f)
            {
                updateDelay -= Time.deltaTime;
                if (updateDelay < 0f)
                {
                    updateDelay = 0f;
                }
                return;
            }
            
            // The main state machine runs first; the mid-battle joiner check follows.
            UpdateState();
            UpdateWaitPlayer();
        }

        /// <summary>
        /// Emulator test input, active only in Playing. F1 toggles auto-tapping, and F2 to F4 or
        /// two to four touches fire synchro combos toward position 0 with value 10.
        /// </summary>
        private void UpdateEmulatorMode() {
            // Outside Playing, no test input is read at all.
            if (state != State.Playing)
            {
                return;
            }
            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
            
            // The else-if chain handles at most one key or touch pattern per frame; F2 also shows
            // the countdown start on position 0.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                isOnTapAuto = !isOnTapAuto;
            }
            else if (Input.GetKeyDown(KeyCode.F2) || Input.touchCount == 2)
            {
                PlaySynchronizedComboStart(0);
                PlaySynchronizedComboAnimation(1, 0, 10);
            }
            else if (Input.GetKeyDown(KeyCode.F3) || Input.touchCount == 3)
            {
                PlaySynchronizedComboAnimation(2, 0, 10);
            }
            else if (Input.GetKeyDown(KeyCode.F4) || Input.touchCount == 4)
            {
                PlaySynchronizedComboAnimation(3, 0, 10);
            }
            
            // While auto is on, OnTapBackGround is called every Playing frame.
            if (isOnTapAuto) {
                OnTapBackGround();
            }
        }

        /// <summary>
        /// Returns null until playing data exists or when the local position has no sprite; many
        /// callers depend on that.
        /// </summary>
        public SpineBattlePlayerSprite GetMyselfSpine()
        {
            if (refPlayingData != null)
            {
                int myselfPosition = GetMyselfPosition();
                if (playerSpineTable.ContainsKey(myselfPosition)) {
                    return playerSpineTable[myselfPosition];
                }
            }
            
            return null;
        }

        public SpineBattlePlayerSprite GetPlayerSpine(int pos)
        {
            if (refPlayingData != null && playerSpineTable.ContainsKey(pos)) {
                return playerSpineTable[pos];
            }
            
            return null;
        }

        public SpineBattlePlayerSprite GetPlayerSpineByPos(int pos)
        {
            if (refPlayingData != null && playerSpineTable.ContainsKey(pos)) {
                return playerSpineTable[pos];
            }
            
            return null;
        }

        /// <summary>
        /// Matches by the player data's UserId string and returns the first match; it is used for
        /// server messages keyed by user id.
        /// </summary>
        public SpineBattlePlayerSprite GetPlayerSpine(string userId)
        {
            if (refPlayingData != null)
            {
                foreach (var pair in playerSpineTable)
                {
                    var data = pair.Value.GetPlayerData();
                    if (data != null && userId.Equals(data.UserId))
                    {
                        return pair.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unknown position, which the OnRecieve handlers use to skip entries;
        /// enemyWaveTable itself must already be set by SetupWave.
        /// </summary>
        public SpineEnemySprite GetEnemySpine(int pos)
        {
            if (enemyWaveTable.ContainsKey(pos)) {
                return enemyWaveTable[pos];
            }
            
            return null;
        }

        /// <summary>
        /// Shows the synchro countdown start on one player's info UI.
        /// </summary>
        private void PlaySynchronizedComboStart(int userPos)
        {
            // The range check uses the table's Count, assuming keys 0..Count-1; a missing or
            // negative position (for example -1 from absent JSON) is ignored.
            if (userPos < 0 || userPos >= playerSpineTable.Count)
            {
                return;
            }

            SpineBattlePlayerSprite fromSprite = playerSpineTable[userPos];
            fromSprite.GetPlayerInfoUI().PlaySynchronizedCountDownStart();
        }
        
        /// <summary>
        /// Plays the animation of synchro passing from one player to another; both positions must
        /// be inside 0..Count-1.
        /// </summary>
        private void PlaySynchronizedComboAnimation(int fromUserPos, int toUserPos, int syncValue)
        {
            if (fromUserPos < 0 || fromUserPos >= playerSpineTable.Count)
            {
                return;
            }
            
            if (toUserPos < 0 || toUserPos >= playerSpineTable.Count)
            {
                return;
            }

            // エミュレーターモード時は疎通確認で配列を加算しておく
            if (IsEmulatorMode)
            {
                // Without a server, emulator mode updates the synchro values locally in both
                // directions; for (1, 0, 10), player 1's value toward 0 and player 0's value
                // toward 1 each rise by 10.
                PlayerData fromData = refPlayingData.GetPlayerDataByPos(fromUserPos);
                fromData.AddMemberSynchronized(toUserPos, syncValue);
            
                PlayerData toData = refPlayingData.GetPlayerDataByPos(toUserPos);
                toData.AddMemberSynchronized(fromUserPos, syncValue);
            }

            // The controller is created under the front UI parent, and OnEndSynchroComboAnimation
            // destroys it when the animation finishes.
            BattleSynchroComboController ctrl = BattleSynchroComboController.Create(spineUiFrontParent);
            ctrl.PlayAnimation(playerSpineTable[fromUserPos], playerSpineTable[toUserPos], syncValue, OnEndSynchroComboAnimation);
        }

        /// <summary>
        /// Returns the live table itself, not a copy, so callers see later additions and
        /// replacements.
        /// </summary>
        public Dictionary<int, SpineBattlePlayerSprite> GetPartySpineTable()
        {
            return playerSpineTable;
        }

        /// <summary>
        /// Builds a new table each call with only the enemies that can currently receive an attack,
        /// keyed like enemyWaveTable.
        /// </summary>
        public Dictionary<int, SpineEnemySprite> GetCanAttackEnemySpineTable()
        {
            Dictionary<int, SpineEnemySprite> attackEnemyTable = new Dictionary<int, SpineEnemySprite>();
            foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                if (spriteEnemy.CanReceivedAttack())
                {
                    attackEnemyTable.Add(pair.Key, spriteEnemy);
                }
            }
            
            return attackEnemyTable;
        }

        /// <summary>
        /// Falls back to position 0 when no playing data is loaded.
        /// </summary>
        private int GetMyselfPosition()
        {
            if (refPlayingData != null)
            {
                return refPlayingData.GetMyselfPosition();
            }

            return 0;
        }
        
        /// <summary>
        /// Refreshes the special gauge, header and status UI; it runs every Playing frame and on
        /// every combo hit.
        /// </summary>
        private void _UpdatePlayingUI()
        {
            _UpdateSpecialGauge();

            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
            
            if (headerUI != null)
            {
                headerUI.SetBattleData(refPlayingData, refStageData);
            }
            
            SyncPlayerStatusUI();
        }
        
        /// <summary>
        /// Assigns sorting layers. Enemy effect layers count down from -10; players and then living
        /// enemies are each sorted by y and counted down from -30 and -50, respectively.
        /// </summary>
        private void _UpdateSpineObjectLayer()
        {
            int layerNumber = -1;
            spineSortList.Clear();

            // 敵
            layerNumber = SORT_LAYER_BASE_EFFECT;
            // Effect layers follow dictionary order, with no sorting: -10, -11, -12 and so on.
            foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;

                spriteEnemy.EffectLayer = layerNumber;
                layerNumber--;
            }
            
            // ソート用リスト作成
            foreach(KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                // Players are inserted in ascending y order; see _AddSortSpineSprite.
                _AddSortSpineSprite(ref spineSortList, pair.Value);
            }
            
            // リストソート後、順次レイアに設定する
            layerNumber = SORT_LAYER_BASE_PLAYER;
            // The lowest player on screen gets -30, and each higher one gets one less; players at
            // y -350, -155, 15 and 200 get -30, -31, -32 and -33.
            foreach(SpineBaseSprite spriteBase in spineSortList)
            {
                spriteBase.Layer = layerNumber;
                layerNumber--;
            }
            
            spineSortList.Clear();
            
            // 敵
            foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                // Enemies that have reached DeadEnd are left out and keep whatever layer they last
                // had.
                if (!spriteEnemy.IsDeadEnd())
                {
                    _AddSortSpineSprite(ref spineSortList, spriteEnemy);
                }
            }
            
            // Enemy sorting continues from -50 with the same lowest-first rule.
            layerNumber = SORT_LAYER_BASE_ENEMY;
            foreach(SpineBaseSprite spriteBase in spineSortList)
            {
                var targetEnemy = spriteBase as SpineEnemySprite;
                
                if (targetEnemy != null)
                {
                    // A negative layer configured on the enemy data overrides the computed one and
                    // does not use up a number from the countdown.
                    if (targetEnemy.enemyData.LayerNumber < 0)
                    {
                        spriteBase.Layer = targetEnemy.enemyData.LayerNumber;
                    }
                    else
                    {
                        spriteBase.Layer = layerNumber;
                        layerNumber--;
                    }
                }
                else
                {
                    spriteBase.Layer = layerNumber;
                    layerNumber--;
                }
            }
        }
        
        /// <summary>
        /// Grows the local special gauge over time, but only in emulator mode and outside Solo;
        /// online, the server messages set gauge values instead.
        /// </summary>
        private void _UpdateSpecialGauge(bool isAddPercent = true)
        {
            // Passing false skips the whole method.
            if (isAddPercent && playMode != BattlePlayingData.Mode.Solo)
            {
                // One second of play adds 100 percent; see BURST_GAUGE_MAX_SECONDS.
                float add = (Time.deltaTime / BURST_GAUGE_MAX_SECONDS) * 100;
                var myselfData = refPlayingData.GetMyselfData();
                // Only emulator mode adds locally, and only when the local player's data exists.
                if(IsEmulatorMode && myselfData != null) {
                    refPlayingData.AddMyselfSpecialGauge(add);
                } else {
                    // マルチではサーバー側から値変更通知が来ていない場合は何もしない
                }
            }
        }

        /// <summary>
        /// True when every party sprite has reached DeadEnd, or when the table is empty; emulator
        /// mode uses it to detect a loss.
        /// </summary>
        private bool IsDeadParty()
        {
            foreach (var pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                if (!playerSprite.IsDeadEnd())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks HP values, not animations, so it becomes true as soon as the last enemy's HP
        /// reaches 0; an empty wave also counts as all zero.
        /// </summary>
        private bool IsZeroHpWaveEnemy()
        {
            foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                if (spriteEnemy.enemyData.CurrentHp > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike IsZeroHpWaveEnemy, this waits for every enemy to reach DeadEnd, meaning their
        /// death motions have finished; emulator mode uses it to end a wave.
        /// </summary>
        private bool IsDeadWaveEnemy()
        {
            foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                if (!spriteEnemy.IsDeadEnd())
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Counts players that are not dead; OnAddComboCount needs at least two for a QTE.
        /// </summary>
        private int GetAlivePlayerCount()
        {
            int count = 0;
            foreach (var pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                if (!playerSprite.IsDead())
                {
                    count++;
                }
            }
            
            return count;
        }
        
        private void SetupPlaySpecialBoost(SpineBattlePlayerSprite currentSprite)
        {
            // プレイヤーセットアップ
            foreach (var pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;

                playerSprite.transform.localPosition = playersBattleInfoList[pair.Key].position;
                playerSprite.Layer = playersBattleInfoList[pair.Key].sortLayer;
                playerSprite.SetVisible(true);

                if (currentSprite == playerSprite)
                {
                    playerSprite.PlaySpecialBoost();
                }
                else
                {
                    playerSprite.PlaySpecialReceive();
                }
            }

            // 敵の非表示
            foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                spriteEnemy.SetVisible(false);
            }
        }

        /// <summary>
        /// Puts every player into QTE start and every enemy into waiting; on the next processed
        /// frame UpdateStartQteSelect opens the selection UI.
        /// </summary>
        private void ToStartQteSelect()
        {
            foreach (var pair in playerSpineTable)
            {
                pair.Value.ToStartQte();
            }
            
            foreach (var pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                spriteEnemy.ToWaitPlayerQte();
            }
            
            state = State.StartQteSelect;
        }

        /// <summary>
        /// Starts the QTE selection UI. Without a qteSelectUI the state stays StartQteSelect and
        /// this is retried each processed frame.
        /// </summary>
        private void ToPlayQteSelect()
        {
            if (qteSelectUI != null)
            {
                // Clears the previous round's choices; 0 means no choice, since ToResultQte counts
                // only numbers above 0.
                refPlayingData.ResetQteParams();
                var myselfData = refPlayingData.GetMyselfData();
                myselfData.battleStatus.SelectedQteNumber = 0;
                
                // The UI calls ToResultQte when selection ends; PlayingQteSelect has no per-frame
                // work of its own.
                qteSelectUI.StartQte(refPlayingData, ToResultQte);

                state = State.PlayingQteSelect;
            }
        }

        /// <summary>
        /// Groups the players by the QTE number they chose and ranks the choices by popularity.
        /// </summary>
        private void ToResultQte()
        {
            if (qteSelectUI != null)
            {
                qteSelectPlayerTable.Clear();
                qteSelectMenuKeyList.Clear();

                // Number of players per QTE choice, used only to build the ranking below.
                Dictionary<int, int> selectNumCountTable = new Dictionary<int, int>();

                // 選択状況の取得
                int positionNumber = 0;
                // positionNumber counts iterations and is used as the sprite key, so the playing
                // data's enumeration order must match sprite positions 0, 1, 2, ...
                foreach (KeyValuePair< int, PlayerData > pair in refPlayingData.GetPlayerData())
                {
                    PlayerBattleStatus status = pair.Value.battleStatus;
                    // For example, four players choosing 2, 2, 1 and 0 give {2: [p0, p1], 1: [p2]}
                    // with counts {2: 2, 1: 1}; the player who chose 0 is left out.
                    if (status.SelectedQteNumber > 0)
                    {
                        if (qteSelectPlayerTable.ContainsKey(status.SelectedQteNumber))
                        {
                            List<SpineBattlePlayerSprite> spriteList = qteSelectPlayerTable[status.SelectedQteNumber];
                            spriteList.Add(playerSpineTable[positionNumber]);
                            
                            selectNumCountTable[status.SelectedQteNumber] = selectNumCountTable[status.SelectedQteNumber] + 1;
                        }
                        else
                        {
                            List<SpineBattlePlayerSprite> spriteList = new List<SpineBattlePlayerSprite>();
                            spriteList.Add(playerSpineTable[positionNumber]);
                            qteSelectPlayerTable.Add(status.SelectedQteNumber, spriteList);

                            selectNumCountTable.Add(status.SelectedQteNumber, 1);
                        }
                    }

                    // Advances for every player, including those who made no choice, so the keys
                    // stay aligned with positions.
                    positionNumber++;
                }
                
                if (qteSelectPlayerTable.Count > 0)
                {
                    // 多い順にソートする
                    List<KeyValuePair<int, int>> list = new List<KeyValuePair<int, int>>(selectNumCountTable);
                    // Descending by count: the counts {2: 2, 1: 1} give the key list [2, 1].
                    // List.Sort is not stable, so the order of tied choices is not fixed.
                    list.Sort(delegate(KeyValuePair<int, int> kvp1, KeyValuePair<int, int> kvp2) { return kvp2.Value - kvp1.Value; });
                    
                    foreach (KeyValuePair< int, int > pair in list)
                    {
                        qteSelectMenuKeyList.Add(pair.Key);
                    }
                }

                state = State.ResultQteSelect;
            }
        }

        private void ToSuccessEffectsQte()
        {
            if (qteSelectMenuKeyList.Count > 0 && qteSelectPlayerTable[qteSelectMenuKeyList[0]].Count > 1)
            {
                ToEndQte();
            }
            else
            {
                ToEndQte();
            }
        }

        /// <summary>
        /// Decides whether another QTE group gets a success round. The first group needs more than
        /// one member; a later group plays only when it is as large as the previous one, which in
        /// the descending list means a tie.
        /// </summary>
        private bool CanSuccessEffectsQte()
        {
            if (qteSelectIndex >= qteSelectMenuKeyList.Count)
            {
                return false;
            }
            
            // With counts [2, 2] the second group also plays; with [2, 1] it stops after the
            // first.
            if (qteSelectIndex > 0)
            {
                int key = qteSelectMenuKeyList[qteSelectIndex];
                List<SpineBattlePlayerSprite> list = qteSelectPlayerTable[key];
                int beforeKey = qteSelectMenuKeyList[qteSelectIndex - 1];
                List<SpineBattlePlayerSprite> beforeList = qteSelectPlayerTable[beforeKey];
                if (list.Count < beforeList.Count)
                {
                    return false;
                }
            }
            else
            {
                // A top choice picked by a single player gets no success round.
                int key = qteSelectMenuKeyList[qteSelectIndex];
                List<SpineBattlePlayerSprite> list = qteSelectPlayerTable[key];
                if (list.Count <= 1)
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Plays one group's QTE attack: members attack and gain synchro, and every wave enemy
        /// takes a small hit.
        /// </summary>
        private void SetupSuccessEffectsQte()
        {
            int key = qteSelectMenuKeyList[qteSelectIndex];
            List<SpineBattlePlayerSprite> list = qteSelectPlayerTable[key];
            // Number of players outside the group; when exactly one is left out, that player plays
            // the QTE exit motion.
            int comboFinishCount = playerSpineTable.Count - list.Count;

            foreach(KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                if (list.Contains(playerSprite))
                {
                    playerSprite.PlayQteAttack(list.Count);
                    playerSprite.SetVisible(true);

                    // Group size minus one picks the synchro gain: a pair gets 90, a trio 80, four
                    // players 70.
                    int addSync = GetQteSynchronizeByPlayerCount(list.Count - 1);
                    playerSprite.PlaySynchronizedUp(addSync, false);
                }
                else if (comboFinishCount == 1)
                {
                    playerSprite.PlayQteExit();
                }
            }

            // Each group member raises the damage motion on every enemy, dead ones included, with
            // QTE_SYNCHRONIZE_DAMAGE.
            if (list.Count > 0)
            {
                // 全体にダメージ
                foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
                {
                    SpineEnemySprite spriteEnemy = pair.Value;
                    spriteEnemy.PlayDamageSmallMotionOnly(QTE_SYNCHRONIZE_DAMAGE, 1f);
                }
            }

            // UpdatePlayQteSuccessEffects waits for the attacks to finish, then asks
            // CanSuccessEffectsQte whether the next index gets a round.
            qteSelectIndex++;
            state = State.PlayQteSuccessEffects;
        }

        /// <summary>
        /// Ends the QTE: it restores every player's home position, layer and visibility, resumes
        /// motions and returns to Playing. Nothing changes when qteSelectUI is missing.
        /// </summary>
        private void ToEndQte()
        {
            if (qteSelectUI != null)
            {
                int index = 0;
                foreach(KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
                {
                    var playerSprite = pair.Value;
                    
                    playerSprite.SetVisible(true);
                    // The reset covers every player, dead ones included, because QTE motions may
                    // have moved or hidden them.
                    playerSprite.transform.localPosition = playersBattleInfoList[pair.Key].position;
                    playerSprite.Layer = playersBattleInfoList[pair.Key].sortLayer;
                    
                    if (!playerSprite.IsDead())
                    {
                        // A player who played the QTE exit walks back in over 0.3 seconds; the
                        // others return to idling in place.
                        if (playerSprite.IsPlayingQteExit())
                        {
                            playerSprite.PlayMoveToInWave(0.3f);
                        }
                        else
                        {
                            playerSprite.PlayIdling(true);
                        }
                        playerSprite.ResumeMotion();
                    } 
                    
                    index++;
                }
                
                // Enemies resume, and those that died during the QTE play their death motion now.
                foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
                {
                    SpineEnemySprite spriteEnemy = pair.Value;
                    spriteEnemy.ResumeMotion();
                    if (spriteEnemy.IsDead())
                    {
                        spriteEnemy.PlayDeadMotion();
                    }
                    else
                    {
                        spriteEnemy.PlayIdling(true);
                    }
                }
                
                // UpdatePlaying takes over again on the next processed frame.
                state = State.Playing;
            }
        }

        /// <summary>
        /// Starts the between-wave synchro result: combo counts stop, dead players are hidden and
        /// living players walk to their result positions.
        /// </summary>
        private void ToMoveSynchronizeResultPosition()
        {
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                // Stops each player's running synchro combo count before the move.
                playerSprite.StopSynchronizedComboCount();

                if (playerSprite.IsDead())
                {
                    playerSprite.SetVisible(false);
                }
                else
                {
                    PlayerData data = playerSprite.GetPlayerData();
                    // Positions are looked up by the player data's PositionNumber; the walk takes
                    // 0.4 seconds.
                    playerSprite.PlayMoveToTargetPosition(playersSyncResultPosList[data.PositionNumber], 0.4f);
                }
            }
            
            // Open dialogs are closed so they do not cover the result. UpdateToSynchronizePosition
            // waits for the walk to finish.
            CloseDialog();
            state = State.ToSynchronizePosition;
        }

        /// <summary>
        /// Starts the win animation on the wave controller, with living players playing their clear
        /// motion. Without a wave controller the state does not change.
        /// </summary>
        private void ToClearAnimation()
        {
            // waveCtrl is created by LoadModelData for the listed modes.
            if (waveCtrl != null)
            {
                foreach (var pair in playerSpineTable)
                {
                    if (!pair.Value.IsDead())
                    {
                        pair.Value.PlayClearAnimation();
                    }
                }
            
                // UpdateClearBattleAnimation waits for this animation before the final fade.
                waveCtrl.PlayWin();
                CloseDialog();

                state = State.ClearBattleAnimation;
            }
        }

        /// <summary>
        /// Walks living players out over 0.8 seconds; UpdateToNextWave waits until they are idle,
        /// then fades to black.
        /// </summary>
        private void ToNextWave()
        {
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                playerSprite.StopSynchronizedComboCount();
                // NPC logic stops here and is restarted by StartBattle in the next wave.
                playerSprite.StopNpcPlayer();

                if (!playerSprite.IsDead())
                {
                    playerSprite.PlayMoveToNextWave(0.8f);
                }
            }
            
            state = State.ToNextWave;
        }

        /// <summary>
        /// Plays the game-over animation and closes dialogs; UpdateGameOverAnimation waits for it.
        /// The wave controller must exist.
        /// </summary>
        private void ToLoseWave()
        {
            waveCtrl.PlayGameOver();
            CloseDialog();
            
            state = State.LoseWave;
        }
        
        /// <summary>
        /// Maps a QTE group size minus one to its synchro gain; counts other than 2 and 3 fall to
        /// the pair value.
        /// </summary>
        private int GetQteSynchronizeByPlayerCount(int count)
        {
            int result = 0;
            switch(count)
            {
                case 3:
                    result = QTE_SYNCHRONIZE_ADD_3;
                    break;
                case 2:
                    result = QTE_SYNCHRONIZE_ADD_2;
                    break;
                case 1:
                default:
                    result = QTE_SYNCHRONIZE_ADD_1;
                    break;
            }
            
            return result;
        }
        
        /// <summary>
        /// First enemy in dictionary order that has not reached DeadEnd; null when every enemy has.
        /// </summary>
        private SpineEnemySprite GetDefaultTargetEnemySprite()
        {
            foreach(KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                if (!spriteEnemy.IsDeadEnd())
                {
                    return spriteEnemy;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Inserts the sprite before the first entry with a greater local y, keeping the list in
        /// ascending y order.
        /// </summary>
        private void _AddSortSpineSprite(ref List<SpineBaseSprite>destList, SpineBaseSprite sprite)
        {
            bool isAdd = false;
            for (int index = 0; index < destList.Count; index++)
            {
                SpineBaseSprite value = destList[index];
                // The comparison is strict, so a sprite with the same y as an existing one goes
                // after it and insertion order is kept among equals.
                if (sprite.transform.localPosition.y < value.transform.localPosition.y)
                {
                    // valueリストのが小さい場合そこに挿入
                    destList.Insert(index, sprite);
                    isAdd = true;
                    break;
                }
            }
            
            // A sprite higher than everything already listed goes at the end.
            if (!isAdd)
            {
                destList.Add(sprite);
            }
        }

        /// <summary>
        /// Used after a burst in emulator mode: it restores each enemy's wave layer and home
        /// position, then shows death or a hit reaction.
        /// </summary>
        private void ToDamageStateByEnemy()
        {
            foreach (KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;

                int positionNumber = pair.Key;
                
                // The layer lookup happens before the position check, so every enemy key must be
                // present in enemyWaveDefInfoTable.
                spriteEnemy.Layer = enemyWaveDefInfoTable[positionNumber].sortLayer;
                // The home position is reset only for non-negative keys.
                if (positionNumber >= 0)
                {
                    spriteEnemy.defaultLocalPos = enemyWaveDefInfoTable[positionNumber].position;
                }

                // Enemies already at DeadEnd are left untouched; dead ones are reactivated to
                // replay the death motion, and living ones take a zero-damage hit reaction.
                if (spriteEnemy.IsDeadEnd())
                {
                }
                else if (spriteEnemy.IsDead())
                {
                    spriteEnemy.gameObject.SetActive(true);
                    spriteEnemy.PlayDeadMotion();
                }
                else
                {
                    spriteEnemy.gameObject.SetActive(true);
                    spriteEnemy.PlayDamageSmallMotion(0);
                }
            }
        }
        
        /// <summary>
        /// Pushes the local player's sprite and the playing data to the status UI; it does nothing
        /// without a status UI.
        /// </summary>
        private void SyncPlayerStatusUI()
        {
            if (playerStatusUI != null)
            {
                SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
                playerStatusUI.SyncPlayer(playerSprite, refPlayingData);
            }
        }
        
        private void RequestClearApi()
        {
            if (IsEmulatorMode)
            {
                return;
            }
        }

        /// <summary>
        /// Returns true in both branches, so UpdateWaitInputClearBattle fades out on its first
        /// processed frame.
        /// </summary>
        private bool IsDoneClearApi()
        {
            if (IsEmulatorMode)
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// UpdateState has no case for WaitClosePanelForTutorial; the state holds until a server
        /// message such as toPlay assigns another.
        /// </summary>
        public void toWaitClosePanelForTutorial() {
            state = State.WaitClosePanelForTutorial;
        }

        /// <summary>
        /// Compares the login id string with the decimal text of the numeric id; an empty or
        /// missing login id gives false.
        /// </summary>
        private bool EqualsMyselfUserId(int userId)
        {
            // For example, a login id of "123" matches userId 123.
            if (!String.IsNullOrEmpty(Account.Controller.LoginID))
            {
                return Account.Controller.LoginID.Equals(userId.ToString());
            }
            return false;
        }

        /// <summary>
        /// Stops synchro combo counting for the whole party; the tutorial calls it on its second
        /// synchro step.
        /// </summary>
        public void StopSynchronizedComboCount()
        {
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable) {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                playerSprite.StopSynchronizedComboCount();
            }
        }
        
        /// <summary>
            /// Waveの演出停止
            /// </summary>
        private void PauseWave()
        {
            // Freezes every player and enemy motion; used by UpdateWaitAttackForTutorial while the
            // skill tip is shown.
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable) {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                playerSprite.PauseMotion();
            }

            foreach (KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable) {
                SpineEnemySprite spriteEnemy = pair.Value;
                spriteEnemy.PauseMotion();
            }
        }

        /// <summary>
            /// Waveの演出再開
            /// </summary>
        private void ResumeWave()
        {
            // Undoes PauseWave; OnTapSkillButton calls it after a tutorial skill use.
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                playerSprite.ResumeMotion();
            }

            foreach (KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                spriteEnemy.ResumeMotion();
            }
        }

        /// <summary>
        /// Hides the remaining enemies when the server announces the next wave.
        /// </summary>
        public void InvisibleWaveEnemy() {
            foreach (KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable) {
                SpineEnemySprite spriteEnemy = pair.Value;
                spriteEnemy.Invisible();
            }
        }

        /// <summary>
        /// Connection events need no handling here.
        /// </summary>
        public void OnConnect() { }
        public void OnDisconnect() { }

        /// <summary>
        /// Parses one server JSON message and dispatches on its type field; messages without a type
        /// are dropped.
        /// </summary>
        public void OnRecieve(string jsonValue)
        {
            // The socket text is parsed as a JSON object and read through IDictionary.
            IDictionary jn = MiniJSON.Json.Deserialize(jsonValue) as IDictionary;
            if(!jn.Contains("type"))
            {
                return;
            }

            string type = jn["type"].ToString();
            // Before Playing, only gameOver, clearStage, currentBattle and the two status-change
            // messages are accepted; an attack arriving during WaitFadeIn, for example, is
            // dropped.
            if ((int)state < (int)State.Playing && (type.Equals("gameOver") || type.Equals("clearStage") || type.Equals("currentBattle") || type.Equals("changeEnemyStatus") || type.Equals("changeCharacterStatus")) == false) {
                return;
            }

            // Push notices are forwarded whole to the notification parser.
            if(type.Equals("pushNotice"))
            {
                if(jn.Contains("push_notice"))
                {
                    IDictionary jsonData = jn["push_notice"] as IDictionary;
                    Notification.OmNotification.ParseNotice(jsonData);
                }
            }
            else if(type.Equals("attack"))
            {
                // Shows another player's normal attack and applies the HP the server reports for
                // the target.
                int attackPos = JsonAccessor.TryGetValueJ(jn,"attackUserPos",-1);

                SpineBattlePlayerSprite attackPlayer = GetPlayerSpineByPos(attackPos);

                // Attacks are shown only in Playing and only for a known attacker; the target
                // enemy must exist in the current wave.
                if(state == State.Playing && attackPlayer != null)
                {
                    int value = JsonAccessor.TryGetValueJ(jn,"damage",0);
                    attackPlayer.PlayNormalAttack(0,0,false,0f);

                    int enemyPos = JsonAccessor.TryGetValueJ(jn,"targetEnemyPos",-1);
                    SpineEnemySprite targetEnemy = GetEnemySpine(enemyPos);
                    // A missing hp value keeps the enemy's current HP, and HP of 0 or less plays
                    // the death motion with the reported damage.
                    int hp = JsonAccessor.TryGetValueJ(jn,"hp",targetEnemy.enemyData.CurrentHp);
                    targetEnemy.enemyData.CurrentHp = hp;
                    if (hp <= 0) {
                        targetEnemy.PlayDeadMotion(value);
                    }
                }
            }
            else if (type.Equals("changeEnemyStatus"))
            {
                // Enemy status changes are ignored until the wave has at least reached WaitFadeIn,
                // because the current wave table is not in place before that.
                if ((int)state < (int)State.WaitFadeIn)
                {
                    return;
                }
                
                // 所持スキルによる補正
                IDictionary EnemyList = jn["enemyList"] as IDictionary;
                
                // 変更結果を反映
                foreach (string key in EnemyList.Keys) {
                    IDictionary enemyData = EnemyList[key] as IDictionary;

                    // Keys are enemy positions as strings; unknown positions are skipped.
                    SpineEnemySprite targetEnemy = GetEnemySpine(int.Parse(key));
                    if (targetEnemy == null) {
                        continue;
                    }

                    // Stays -1 when the entry has no damage; that value is then passed to the
                    // death motion.
                    int damage = -1;
                    if (enemyData.Contains("damage")) {
                        damage = JsonAccessor.TryGetValueJ(enemyData, "damage", -1);
                    }
                    // HP is written first, so a kill is recognised in the same message.
                    if (enemyData.Contains("hp")) {
                        int hp = JsonAccessor.TryGetValueJ(enemyData, "hp", targetEnemy.enemyData.CurrentHp);
                        targetEnemy.enemyData.CurrentHp = hp;

                        if (hp <= 0)
                        {
                            targetEnemy.PlayDeadMotion(damage);
                        }
                    }

                    // The buff list replaces the enemy's status icon indexes.
                    if (enemyData.Contains("buff_list")) {
                        IList buffList = enemyData["buff_list"] as IList;
                        // ステータスイコンのインデックスセット
                        targetEnemy.enemyData.SetBattleStatusIcon(buffList);
                    }
                }
                
                // Damage reactions for hits that were not fatal.
                if (jn.Contains("damageList"))
                {
                    // ダメージ特別補正
                    IDictionary dmgList = jn["damageList"] as IDictionary;
                    foreach (string dmgKey in dmgList.Keys) {
                        IDictionary enemyData = dmgList[dmgKey] as IDictionary;
                        
                        SpineEnemySprite targetEnemy = GetEnemySpine(int.Parse(dmgKey));
                        if (targetEnemy == null) {
                            continue;
                        }
                        
                        // ダメージ系
                        if (enemyData.Contains("damage")) {
                            int damage = JsonAccessor.TryGetValueJ(enemyData, "damage", -1);
                            // The comparison uses HP already updated above: with HP 30 and damage
                            // 10 the hit plays, but after a kill sets HP to 0 the same damage is
                            // not less than 0 and only the death motion shows.
                            if (damage < targetEnemy.enemyData.CurrentHp) {
                                targetEnemy.PlayDamageSmallMotion(damage);
                            }
                        }
                    }
                }
            }
            else if (type.Equals("addSpecialSkillGaugeRate"))
            {
                // Adds the reported rate to the local player's special gauge.
                float rate = JsonAccessor.TryGetValueJ(jn,"rate",0f);
                refPlayingData.AddMyselfSpecialGauge(rate);
            }
            else if (type.Equals("releaseSpecialSkill"))
            {
                // Sets the gauge of the player at pos to 100 percent; unknown positions are
                // ignored.
                int userPos = JsonAccessor.TryGetValueJ(jn, "pos", 0);
                float releaseRate = 100f;
                PlayerData pd = refPlayingData.GetPlayerDataByPos(userPos);
                if (pd != null) {
                    pd.battleStatus.SpecialGaugePercent = releaseRate;
                }
            }
            else if (type.Equals("setSpecialSkillGaugeRate"))
            {
                // Sets an absolute gauge value for the player at userPos; unknown positions are
                // ignored.
                int userPos = JsonAccessor.TryGetValueJ(jn, "userPos", 0);
                float rate = JsonAccessor.TryGetValueJ(jn, "rate", 0f);
                PlayerData pd = refPlayingData.GetPlayerDataByPos(userPos);
                if (pd != null) {
                    pd.battleStatus.SpecialGaugePercent = rate;
                }
            }
            else if (type.Equals("toNextWave"))
            {
                //残っている敵を消す
                InvisibleWaveEnemy();
                // Multi and Tutorial go through the synchro result before the next wave, and
                // Tutorial also slides its synchro cut-in out; other modes walk straight on to the
                // next wave.
                switch(playMode) {
                case BattlePlayingData.Mode.Multi:
                    ToMoveSynchronizeResultPosition();
                    break;
                case BattlePlayingData.Mode.Tutorial:
                    ToMoveSynchronizeResultPosition();
                    CloseCutInSynchronizedTips();
                    break;
                default:
                    ToNextWave();
                    break;
                }
            }
            else if (type.Equals("clearStage"))
            {
                // Starts the win sequence; the message is accepted even before Playing.
                ToClearAnimation();
            }
            else if (type.Equals("gameOver")){
                // Starts the loss sequence; the message is accepted even before Playing.
                ToLoseWave();
            }
            else if(type.Equals("changeCharacterStatus")) 
            {
                // 所持スキルによる補正
                IDictionary characterList = jn["characterList"] as IDictionary;
                
                // 変更結果を反映
                foreach (string key in characterList.Keys) {
                    IDictionary value = characterList[key] as IDictionary;
                    
                    // Character lists are keyed by user id, and players not found are skipped
                    // entry by entry.
                    SpineBattlePlayerSprite targetPlayer = GetPlayerSpine(key);

                    // HP is written before the check; at 0 or below the death motion is played,
                    // receiving the stored HP as its argument.
                    if (value.Contains("hp")) {
                        int hp = JsonAccessor.TryGetValueJ(value, "hp", -1);
                        if (targetPlayer != null){
                            targetPlayer.GetPlayerData().battleStatus.CurrentHp = hp;
                            if(hp <= 0)
                            {
                                targetPlayer.PlayDeadMotion(targetPlayer.GetPlayerData().battleStatus.CurrentHp);
                            }
                        }
                    }
                    if (value.Contains("buff_list")) 
                    {
                        IList buffList = value["buff_list"] as IList;
                        // ステータスイコンのインデックスセット
                        if (targetPlayer != null){
                            targetPlayer.GetPlayerData().SetBattleStatusIcon(buffList);
                        }
                    }
                }
            }
            else if (type.Equals("useSkill"))
            {
                // The server-confirmed skill use from any player: it sets the attacker's target
                // and plays the skill with the server's damage values.
                int userPos = JsonAccessor.TryGetValueJ(jn,"userPos",-1);

                SpineBattlePlayerSprite attackPlayer = GetPlayerSpineByPos(userPos);
                if (attackPlayer == null) {
                    return;
                }

                // Unknown attackers or targets drop the message before any state changes.
                int targetPos = JsonAccessor.TryGetValueJ(jn,"targetPos",-1);

                SpineEnemySprite targetEnemy = GetEnemySpine(targetPos);
                if (targetEnemy == null) {
                    return;
                }

                // The target is overwritten, so a local player's earlier tap is replaced by the
                // server's choice.
                attackPlayer.TargetEnemy = targetEnemy;

                int skillIndex = JsonAccessor.TryGetValueJ(jn,"skillIndex",-1);

                PlayerSkillInfo skillInfo = attackPlayer.GetPlayerData().skillInfo;

                // Built only from damageList entries whose enemy exists in this wave and that
                // carry a damage value; keys are the enemy positions.
                Dictionary<int, int> damageValueList = new Dictionary<int, int>();

                IDictionary dmgList = jn["damageList"] as IDictionary;
                foreach (string dmgKey in dmgList.Keys) {
                    IDictionary enemyData = dmgList[dmgKey] as IDictionary;

                    SpineEnemySprite damageTarget = GetEnemySpine(int.Parse(dmgKey));
                    if (damageTarget == null) {
                        continue;
                    }

                    // ダメージ系
                    if (enemyData.Contains("damage")) {
                        int damage = JsonAccessor.TryGetValueJ(enemyData, "damage", -1);
                        damageValueList.Add(int.Parse(dmgKey),damage);
                    }
                }


                // skillIndex must be a key of the attacker's DataTable; the default -1 is used
                // when the field is missing.
                attackPlayer.PlaySkillAction(skillInfo.DataTable[skillIndex], damageValueList);
            }
            else if (type.Equals("chatStamp"))
            {
                // Shows the stamp over the sender for STAMP_VIEW_SECONDS; an unknown sender is
                // ignored.
                string messageUserId  = JsonAccessor.TryGetValueJ(jn,"userId",string.Empty);
                int stampNumber = JsonAccessor.TryGetValueJ(jn,"stampId",-1);
                SpineBattlePlayerSprite stampSender = GetPlayerSpine(messageUserId);
                if (stampSender != null) {
                    stampSender.OpenStamp(stampNumber, STAMP_VIEW_SECONDS);
                }
            }
            else if (type.Equals("toWaitSpecialSkill"))
            {
                // Asks the local player for burst input, unless their sprite is already waiting to
                // execute.
                SpineBattlePlayerSprite senderSprite = GetMyselfSpine();
                
                if (senderSprite.state != SpinePlayerSprite.State.WaitExecuteSpecial)
                {
                    senderSprite.ToWaitInputBurst();
                }
            }
            else if (type.Equals("castSpecialSkill"))
            {
                // Another player's or the local player's burst cast. The status UI switches to its
                // executing view only for the local player.
                int userId  = JsonAccessor.TryGetValueJ(jn,"userId",-1);
                int userPos = JsonAccessor.TryGetValueJ(jn,"pos",-1);
                
                // if userId is myself
                if (EqualsMyselfUserId(userId))
                {
                    playerStatusUI.ToWaitExecuteBurstSkill();
                }
                
                // バフ演出は必ず発動させる
                SpineBattlePlayerSprite attackPlayer = GetPlayerSpineByPos(userPos);
                // The player at pos must exist, since its setup motion is played without a null
                // check.
                attackPlayer.PlaySetupSpecial();
            }
            else if (type.Equals("useSpecialSkill"))
            {
                // Begins the burst wait announced by the server, but only during Playing with some
                // enemy still above 0 HP.
                SpineBattlePlayerSprite playerSprite = GetMyselfSpine();
                
                // Outside those conditions the message changes nothing.
                if (state == State.Playing && playerSprite != null && !IsZeroHpWaveEnemy())
                {
                    if (!playerSprite.IsDead())
                    {
                        playerSprite.ToStopInputBurst();
                    }

                    // Finds the first position, scanning 0..Count-1, whose player is flagged as
                    // having used the special.
                    int playerAction = -1;
                    for(int index = 0; index < playerSpineTable.Count; index++)
                    {
                        var data = playerSpineTable[index].GetPlayerData();
                        if (data != null && data.battleStatus.IsUsedSpecial)
                        {
                            playerAction = index;
                            break;
                        }
                    }
                    
                    // A window of 0 means UpdateWaitBurstSkill ends the wait on its first frame in
                    // which no player is still in burst input or setup.
                    if (playerAction != -1)
                    {
                        StartSetupSpecial(playerAction);
                        state = State.WaitBurstSkill;
                        waitSpecialTime = 0f;
                    }
                }
            }
            else if (type.Equals("retireCharacter"))
            {
                //プレイヤーの処理は不要かな
            }
            else if (type.Equals("useQTE"))
            {
                //プレイヤーの処理は不要かな
            }
            else if (type.Equals("useResonance"))
            {
                // The list holds two player positions and a weapon type at indexes 0 to 2, read by
                // index; index 3 is parsed as well.
                IList resoneceArray = jn["resonanceList"] as IList;
                int userPosA = int.Parse(resoneceArray[0].ToString());
                int userPosB = int.Parse(resoneceArray[1].ToString());
                int weaponType = int.Parse(resoneceArray[2].ToString());
                int value = int.Parse(resoneceArray[3].ToString());

                if (playerStatusUI != null)
                {
                    playerStatusUI.StartSpecialProduction();
                }
                
                // Like a burst start, resonance resets the local gauge and plays the production,
                // here starting at its UseResonance stage.
                refPlayingData.ResetMyselfSpecialGauge();
                _UpdateSpecialGauge(false);

                if (burstProdCtrl != null)
                {
                    // The production needs the weapon type and the two paired positions before
                    // Play.
                    burstProdCtrl.SetOnceResonanseWeaponType((OmProjectSettings.WeaponType)weaponType);
                    burstProdCtrl.SetResonansePairUserPos(userPosA, userPosB);
                    burstProdCtrl.Play(playerSpineTable, enemyWaveTable, BattleBurstProductionController.State.UseResonance);
                }
            }
            else if (type.Equals("setSynchroNum"))
            {
                // Sets absolute synchro values in both directions; for fromPos 0, toPos 2 and 40,
                // player 0's value toward 2 and player 2's value toward 0 both become 40.
                IDictionary synchroList = jn["synchroList"] as IDictionary;
                foreach (string key in synchroList.Keys) {
                    IDictionary synchroData = synchroList[key] as IDictionary;
                    int fromPos = JsonAccessor.TryGetValueJ(synchroData, "fromPos", -1);
                    int toPos = JsonAccessor.TryGetValueJ(synchroData, "toPos", -1);
                    int synchroNum = JsonAccessor.TryGetValueJ(synchroData, "synchroNum", 0);
                    
                    SpineBattlePlayerSprite fromPlayerSprite = GetPlayerSpineByPos(fromPos);
                    SpineBattlePlayerSprite toPlayerSprite = GetPlayerSpineByPos(toPos);
                    // Both sprites must exist; entries are applied without a null check.
                    fromPlayerSprite.GetPlayerData().SetMemberSynchronizedAt(toPos, synchroNum);
                    toPlayerSprite.GetPlayerData().SetMemberSynchronizedAt(fromPos, synchroNum);
                }
            }
            else if (type.Equals("addSynchroNum"))
            {
                // Adds synchro in both directions and plays one combo animation per entry.
                IList synchroList = jn["addList"] as IList;
                for (int i = 0; i < synchroList.Count; i++) {
                    IDictionary synchroData = synchroList[i] as IDictionary;
                    int fromPos = JsonAccessor.TryGetValueJ(synchroData, "fromPos", 0);
                    int toPos = JsonAccessor.TryGetValueJ(synchroData, "toPos", 0);
                    int synchroNum = JsonAccessor.TryGetValueJ(synchroData, "addSynchroNum", 0);
                    
                    SpineBattlePlayerSprite fromPlayerSprite = GetPlayerSpineByPos(fromPos);
                    SpineBattlePlayerSprite toPlayerSprite = GetPlayerSpineByPos(toPos);
                    // Missing positions default to 0 here, unlike the -1 defaults in
                    // setSynchroNum.
                    fromPlayerSprite.GetPlayerData().AddMemberSynchronized(toPos, synchroNum);
                    toPlayerSprite.GetPlayerData().AddMemberSynchronized(fromPos, synchroNum);
                    
                    // The animation reads the values after they have been raised.
                    PlaySynchronizedComboAnimation(fromPos, toPos, synchroNum);
                }

                //チュートリアルシンクロ追加
                if (playMode == BattlePlayingData.Mode.Tutorial) {
                    // Tutorial script: the first synchro gain during WaitAttackForTutorial
                    // advances to the second step, and a gain in that step stops the combo counts.
                    if (state == State.WaitAttackForTutorial) {
                        state = State.WaitAttackForTutorial2;
                    } else if (state == State.WaitAttackForTutorial2) {
                        StopSynchronizedComboCount();
                    }
                }
                //チュートリアルシンクロ追加END
                
            } 
            else if (type.Equals("startSynchro"))
            {
                // Shows the synchro countdown start on the player at pos.
                int userPos = JsonAccessor.TryGetValueJ(jn,"pos",-1);
                PlaySynchronizedComboStart(userPos);
            }
            else if (type.Equals("endSynchro"))
            {
                int userId  = JsonAccessor.TryGetValueJ(jn,"userId",-1);
            }
            else if (type.Equals("toWaitSelectTarget")) {
                // Tutorial step messages from the server set the phase directly, switch skills on
                // or off and refresh the status UI before opening the matching tip. Here skills
                // are off until the marked enemy is tapped.
                state = State.WaitSelectTagetForTutorial;
                setEnabledSkill(false);
                SyncPlayerStatusUI();

                //黄色いアレ
                OpenEnemyTargetTutorialTips();
            }
            else if (type.Equals("toWaitFirstAttack")) {
                // The first attack step turns skills back on and shows the skill tip.
                state = State.WaitFirstAttackForTutorial;
                setEnabledSkill(true);
                SyncPlayerStatusUI();

                OpenSkillTutorialTips();
            }
            else if (type.Equals("toWaitFianceAttack")) {
                // Skills are turned off while the skill cut-in plays, and the local player's skill
                // parameters are reset.
                state = State.WaitFianceAttackForTutorial;
                setEnabledSkill(false);
                SyncPlayerStatusUI();

                OpenCutInSkillTips();
                GetMyselfSpine().GetPlayerData().ResetSkillParams();
            } else if (type.Equals("toWaitAttack")) {
                // This step lets play run for 2.5 seconds before UpdateWaitAttackForTutorial
                // pauses the wave and shows the tip again.
                state = State.WaitAttackForTutorial;
                setEnabledSkill(true);
                SyncPlayerStatusUI();

                waitAttackForTurorialPauseSynchroTime = 2.5f;
            } else if (type.Equals("toWaitSelectBurstSkill")) {
                // WaitSelectBurstSkill has no case in UpdateState, so only further messages move
                // it on.
                state = State.WaitSelectBurstSkill;
                setEnabledSkill(true);
                SyncPlayerStatusUI();
            } else if (type.Equals("toPlay")) {
                // Returns to normal play with skills enabled; it also ends the waiting states that
                // UpdateState does not handle.
                state = State.Playing;
                setEnabledSkill(true);
                SyncPlayerStatusUI();
            } else if (type.Equals("currentBattle")) {

                // Full snapshot of the battle, accepted even before Playing: it sets player and
                // enemy HP, gauges and buffs and then synchro values, all without playing
                // animations.
                IDictionary characterList = jn["characterList"] as IDictionary;
                foreach (string key in characterList.Keys) {
                    IDictionary value = characterList[key] as IDictionary;
                    
                    SpineBattlePlayerSprite targetPlayer = GetPlayerSpine(key);
                    if (targetPlayer == null) {
                        continue;
                    }

                    if (value.Contains("hp")) {
                        int hp = JsonAccessor.TryGetValueJ(value, "hp", -1);
                        targetPlayer.GetPlayerData().battleStatus.CurrentHp = hp;
                        if(hp <= 0)
                        {
                            // Death is set directly on the sprite state, without playing the death
                            // motion.
                            targetPlayer.state = SpinePlayerSprite.State.Dead;
                        }
                    }
                    if (value.Contains("specialSkillGaugeRate")) {
                        // The gauge is read as an integer, so fractional percentages are dropped.
                        int speicalRate = JsonAccessor.TryGetValueJ(value, "specialSkillGaugeRate", -1);
                        targetPlayer.GetPlayerData().battleStatus.SpecialGaugePercent = speicalRate;
                    }
                    if (value.Contains("buffList")) 
                    {
                        IList buffList = value["buffList"] as IList;
                        // ステータスイコンのインデックスセット
                        targetPlayer.GetPlayerData().SetBattleStatusIcon(buffList);
                    }
                }

                // Enemy keys are positions in the current wave; unknown ones are skipped.
                IDictionary EnemyList = jn["enemyList"] as IDictionary;
                foreach (string enemyKey in EnemyList.Keys) {
                    IDictionary value = EnemyList[enemyKey] as IDictionary;
                    
                    SpineEnemySprite targetEnemy = GetEnemySpine(int.Parse(enemyKey));
                    if (targetEnemy == null) {
                        continue;
                    }

                    if (value.Contains("hp")) {
                        int hp = JsonAccessor.TryGetValueJ(value, "hp", targetEnemy.enemyData.CurrentHp);
                        targetEnemy.enemyData.CurrentHp = hp;
                        if(hp <= 0)
                        {
                            // As with players, death is set directly on the sprite state.
                            targetEnemy.state = SpineEnemySprite.State.Dead;
                        }
                    }

                    if (value.Contains("buffList")) 
                    {
                        IList buffList = value["buffList"] as IList;
                        // ステータスイコンのインデックスセット
                        targetEnemy.enemyData.SetBattleStatusIcon(buffList);
                    }
                }
                                
                // プレイヤーとプレイヤーののシンクロ値
                IDictionary synchroList = jn["synchroList"] as IDictionary;
                // Synchro values are set absolutely in both directions, as in setSynchroNum.
                foreach (string synchroKey in synchroList.Keys) {
                    IDictionary synchroData = synchroList[synchroKey] as IDictionary;
                    int fromPos = JsonAccessor.TryGetValueJ(synchroData, "fromPos", -1);
                    int toPos = JsonAccessor.TryGetValueJ(synchroData, "toPos", -1);
                    int synchroNum = JsonAccessor.TryGetValueJ(synchroData, "synchroNum", 0);
                    
                    SpineBattlePlayerSprite fromPlayerSprite = GetPlayerSpineByPos(fromPos);
                    SpineBattlePlayerSprite toPlayerSprite = GetPlayerSpineByPos(toPos);
                    fromPlayerSprite.GetPlayerData().SetMemberSynchronizedAt(toPos, synchroNum);
                    toPlayerSprite.GetPlayerData().SetMemberSynchronizedAt(fromPos, synchroNum);
                }
            }
        }

        public void OnError(string jsonValue)
        {
        }
        
        // === 途中参戦 ===

        private enum AddPlayerState {
            /// <summary>
            /// Loading covers the time from LoadWaitingPlayer until every pending joiner has been
            /// swapped in.
            /// </summary>
            Loading,
            End
        };

        /// <summary>
        /// Treats any two BattleManager instances as equal, so equality-based collection operations
        /// see every BattleManager as the same item.
        /// </summary>
        public override bool Equals(object o)
        {
            return o is BattleManager; 
        }

        /// <summary>
        /// True while joiner sprites are still waiting to be swapped in.
        /// </summary>
        public bool isLoadWaitPlayer()
        {
            return addPlayerSpriteList.Count > 0;
        }

        /// <summary>
        /// Creates sprites for the players waiting to join, set up the same way as during initial
        /// party loading, and starts building their skill effects.
        /// </summary>
        public void LoadWaitingPlayer() 
        {
            addPlayerSpriteList.Clear();

            // Keyed by user id; each entry already carries the PositionNumber it will take.
            Dictionary<string, PlayerData> waitPlayersData = refPlayingData.GetWaitBattlePlayer();
            SkeletonDataAsset hitEffectData = ResourceManager.LoadLocalSkeletonDataAsseet(HIT_EFFECT_PATH);
            foreach (KeyValuePair<string, PlayerData> pair in waitPlayersData) {
                PlayerData playerData = pair.Value;
                int positionNumber = playerData.PositionNumber;
                // A position outside the four slots returns at once. Later joiners are skipped,
                // and the coroutine and Loading state below are not reached.
                if (positionNumber < 0 || positionNumber >= playersBattleInfoList.Count) {
                    //位置初期値以上で参加
                    return;
                }
                // Default情報作成
                PlayerDefaultInfo defInfo = playersBattleInfoList[positionNumber];
            
                // Same setup as LoadPlayerObjectByPosition, but the sprite is kept in
                // addPlayerSpriteList instead of playerSpineTable until its avatar is ready.
                SpineBattlePlayerSprite playerSprite = SpineBattlePlayerSprite.Create(playerData, spineBattleParent);
                playerSprite.gameObject.SetActive(true);
                playerSprite.SetGameObjectLayer(spineBattleParent.gameObject.layer);
                playerSprite.AttachPlayerInfoUI(spineUiFrontParent);
                playerSprite.AttachShadow(spineUiBackParent, true);
                
            
                SpineProductionSprite hitEffectSprite = SpineProductionSprite.Create(hitEffectData, spineBattleParent, null);
                playerSprite.SetHitEffectSprite(hitEffectSprite);

                playerSprite.defaultLocalPos = defInfo.position;
                playerSprite.transform.localPosition = playerSprite.defaultLocalPos;
                playerSprite.SetModelScale(defInfo.modelScale);
                // Named AddPlayer plus the position, to tell joiners apart from the initial Player
                // objects.
                playerSprite.name = "AddPlayer" + positionNumber;

                playerData.skillInfo.LoadResources();

                if (playerData.IsMyself()) {
                    OmGlobalValues.GetInstance().SetMyselfPlayerData(playerData);
                }

                // UpdateWaitPlayer later swaps this sprite in through ReplaceWaitPlayer.
                addPlayerSpriteList.Add(playerSprite);

                updateDelay = 0.1f;
            }

            // The skill effects need the static skill resources, so they are built in a coroutine
            // that waits for them.
            if (addPlayerSpriteList.Count > 0) {
                isDoneSkillEffectForAddPlayers = false;
                //スキルエフェクトの読み込み待機
                StartCoroutine(LoadSkillEffectAsyncForAddPlayer());
            }

            // Set even when no sprite was added; UpdateWaitPlayer then sets End on its next run.
            addPlayerState = AddPlayerState.Loading;
        }

        /// <summary>
        /// Waits for the shared skill resources, then builds the boost or attack effect sprites for
        /// each joiner, in the same way as UpdateLoadingSkillResources.
        /// </summary>
        private IEnumerator LoadSkillEffectAsyncForAddPlayer()
        {
            // Checks once per frame.
            while (!PlayerSkillInfo.IsDoneResources())
            {
                yield return null;
            }
            // Boost skills get a boost sprite; other skills with an effect resource get a textured
            // effect sprite at scale 4; skills with neither get nothing.
            foreach (SpineBattlePlayerSprite addSprite in addPlayerSpriteList) {
                PlayerData playerData = addSprite.GetPlayerData();
                Dictionary<int, PlayerSkillInfo.Data> skillDataList = playerData.skillInfo.DataTable;
                foreach (KeyValuePair<int, PlayerSkillInfo.Data> skillDatakeyPair in skillDataList) {
                    PlayerSkillInfo.Data skillData = skillDatakeyPair.Value;
                    if (SpineBoostPlayerSprite.IsBoostSkill(skillData))
                    {
                        SpineBoostPlayerSprite sprite = SpineBoostPlayerSprite.Create(skillData, spineBattleParent);
                        sprite.name = playerData.PlayerName + "_BoostSkill_" + skillDatakeyPair.Key;
                        addSprite.AddBoostSkillSprite(skillData, sprite);
                    }
                    else if (skillData.EffectResource != null)
                    {
                        SpineProductionSprite sprite = SpineProductionSprite.Create(
                            skillData.EffectResource.dataAsset,
                            spineBattleParent, null
                        );
                        sprite.ReplaceTexture(skillData.EffectResource.texture, true);
                        sprite.SetModelScale(4f);
                        sprite.name = playerData.PlayerName + "_AttackSkill_" + skillDatakeyPair.Key;
                        addSprite.AddAttackSkillSprite(skillData, sprite);
                    }
                }
            }
            // UpdateWaitPlayer may swap joiners in after this is set.
            isDoneSkillEffectForAddPlayers = true;
        }

        /// <summary>
        /// True once no joiner is pending, including before any join has been requested.
        /// </summary>
        public bool IsDoneLoadWaitPlayer()
        {
            return (addPlayerState == AddPlayerState.End);
        }

        /// <summary>
        /// Runs every processed frame; it swaps in joiners whose avatars are ready once both
        /// resources and effects are done.
        /// </summary>
        private void UpdateWaitPlayer()
        {
            // Only works while a join is loading.
            if (addPlayerState == AddPlayerState.Loading) {
                List<SpineBattlePlayerSprite> donePlayerList = new List<SpineBattlePlayerSprite>();
                // Both the shared skill resources and this join's effect sprites must be ready
                // before any swap.
                if (!PlayerSkillInfo.IsDoneResources()) {
                    //スキルローディング終わるまで待機
                    return;
                }
                if (!isDoneSkillEffectForAddPlayers) {
                    //スキルエフェクト終わるまで待機
                    return;
                }
                foreach (SpineBattlePlayerSprite addSprite in addPlayerSpriteList) {
                    //アバター終わるまで待機
                    if (addSprite.IsDoneAvatar()) {
                        donePlayerList.Add(addSprite);
                    }
                }

                // Collected first and removed afterwards, because removing from a List while a
                // foreach walks it throws.
                foreach (SpineBattlePlayerSprite donePlayerSprite in donePlayerList) {
                    ReplaceWaitPlayer(donePlayerSprite);
                    addPlayerSpriteList.Remove(donePlayerSprite);
                }
                // The join ends once no pending sprite remains.
                if (addPlayerSpriteList.Count == 0) {
                    addPlayerState = AddPlayerState.End;
                }
            }
        }

        /// <summary>
        /// Replaces the occupant of the joiner's position with the joiner, both in the playing data
        /// and in the sprite table.
        /// </summary>
        private void ReplaceWaitPlayer(SpineBattlePlayerSprite replaceSprite)
        {
            // The joiner's own PositionNumber decides which slot it takes over.
            PlayerData playerData = replaceSprite.GetPlayerData();
            int positionNumber = playerData.PositionNumber;
            //セットしているデータと現在のキャラのデータを入れ替える
            refPlayingData.ReplacePlayerData(positionNumber, playerData, true);
            
            //元々いるキャラのSpineを削除
            SpineBattlePlayerSprite removeSprite = null;
            // Only replaces an existing occupant: when no sprite holds the position, the table is
            // left unchanged.
            if (playerSpineTable.ContainsKey(positionNumber)) {
                removeSprite = playerSpineTable[positionNumber];
            }
            if (removeSprite == null) {
                return;
            }
            //前のキャラのオブジェクトを削除
            UnityEngine.Object.Destroy(removeSprite.gameObject);
            //新しいデータを入れ替える
            playerSpineTable.Remove(positionNumber);
            // The old occupant's object is destroyed before the joiner takes its key, and the
            // joiner starts idling.
            playerSpineTable.Add(positionNumber, replaceSprite);
            replaceSprite.PlayIdling(true);
        }

        //途中参加 ===
        
        private void UpdateState()
        {
            // States without a case do nothing per frame; they change only when a public method or
            // a message assigns a new state.
            switch (state)
            {
                case State.LoadingPartyData:
                    UpdateLoadingPartyData();
                    break;
                case State.LoadingSkillData:
                    UpdateLoadingSkillResources();
                    break;
                case State.LoadingStageData:
                    UpdateLoadingStageData();
                    break;
                case State.WaitFadeIn:
                    UpdateWaitFadeIn();
                    break;
                case State.WaitWaveAnimation:
                    UpdateWaitWaveAnimation();
                    break;
                case State.Playing:
                    UpdatePlaying();
                    break;
                case State.WaitAttackForTutorial:
                    UpdateWaitAttackForTutorial();
                    break;
                case State.WaitBurstSkill:
                    UpdateWaitBurstSkill();
                    break;
                case State.StartBurstSkill:
                    UpdateStartBurstSkill();
                    break;
                case State.PlayingBurstSkill:
                    UpdatePlayingSpecialSkill();
                    break;
                case State.EndBurstSkill:
                    UpdateEndSpecialSkill();
                    break;
                case State.StartQteSelect:
                    UpdateStartQteSelect();
                    break;
                case State.PlayingQteSelect:
                    UpdatePlayingQteSelect();
                    break;
                case State.ResultQteSelect:
                    UpdateResultQteSelect();
                    break;
                case State.StartQteSuccessEffects:
                    UpdateStartQteSuccessEffects();
                    break;
                case State.PlayQteSuccessEffects:
                    UpdatePlayQteSuccessEffects();
                    break;
                case State.ToSynchronizePosition:
                    UpdateToSynchronizePosition();
                    break;
                case State.SynchronizeWaveResult:
                    UpdateSynchronizeResult();
                    break;
                case State.ToNextWave:
                    UpdateToNextWave();
                    break;
                case State.ClearBattleAnimation:
                    UpdateClearBattleAnimation();
                    break;
                case State.LoseWave:
                    UpdateGameOverAnimation();
                    break;
                case State.WaitLoseWave:
                    UpdateWaitGameOver();
                    break;
                case State.WaitInputClearBattle:
                    UpdateWaitInputClearBattle();
                    break;
                case State.WaitFadeOut:
                    UpdateWaitFadeOut();
                    break;
                case State.ExitApi:
                    UpdateExitApi();
                    break;
            }
        }
        
        /// <summary>
        /// Loads party avatars one position at a time, starting the next position only after the
        /// current avatar is done.
        /// </summary>
        private void UpdateLoadingPartyData()
        {
            // -1 during the quarter-second wait in StartPlayerLoading.
            if (loadingPlayerPos < 0)
            {
                return;
            }

            Dictionary<int, PlayerData> refPlayerData = refPlayingData.GetPlayerData();
            // Once loadingPlayerPos has moved past the last key, the else branch finishes the
            // party phase.
            if (loadingPlayerPos >= 0 && refPlayerData.ContainsKey(loadingPlayerPos))
            {
                SpineBattlePlayerSprite playerSprite = playerSpineTable[loadingPlayerPos];
                // Waits frame by frame until the current avatar reports done.
                if (playerSprite.IsDoneAvatar())
                {
                    // Other players' cached avatar images are dropped, and unused assets are
                    // unloaded right after each of them loads; the local player's images are kept.
                    if (!playerSprite.GetPlayerData().IsMyself())
                    {
                        //自分のキャラの読み込み完了後、他のプレイヤーのイメージを破棄する
                        playerSprite.ClearCacheAvatarImages();
                        
                        Resources.UnloadUnusedAssets();
                        System.GC.Collect();
                    }
                    
                    // For three players, positions 0, 1 and 2 load in turn, then position 3 falls
                    // into the else branch.
                    loadingPlayerPos++;
                    donePlayerCount++;

                    // Starts the next position only if one remains; after the last, no coroutine
                    // runs and the next processed frame ends the phase.
                    if (loadingPlayerPos < refPlayerData.Count)
                    {
                        StartCoroutine(StartPlayerLoading(loadingPlayerPos));
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // The status UI's skill images must also be ready before moving on.
                if (! playerStatusUI.IsDoneSkillImages())
                {
                    return;
                }
                
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
                // Assets are unloaded and garbage collected before the skill phase starts.
                state = State.LoadingSkillData;
            }
        }
        
        /// <summary>
        /// Builds the skill effect sprites for one player per processed frame once the shared skill
        /// resources are ready, then moves on to stage loading.
        /// </summary>
        private void UpdateLoadingSkillResources()
        {
            // A resource error ends loading in ErrorModel.
            if (PlayerSkillInfo.IsErrorResources())
            {
                state = State.ErrorModel;
                return;
            }

            // Waits frame by frame for the static skill resources.
            if (!PlayerSkillInfo.IsDoneResources())
            {
                return;
            }

            Dictionary<int, PlayerData> refPlayerData = refPlayingData.GetPlayerData();
            // Uses nextLoadingSkillIndex as both the sprite key and the data key, so both tables
            // must be keyed 0..Count-1.
            if(nextLoadingSkillIndex < refPlayerData.Count)
            {
                // The sprite created for this position during the party phase receives the effect
                // sprites.
                SpineBattlePlayerSprite playerSprite = playerSpineTable[nextLoadingSkillIndex];
                PlayerData playerData = refPlayerData[nextLoadingSkillIndex];
                Dictionary<int, PlayerSkillInfo.Data> skillDataList = playerData.skillInfo.DataTable;
                int loopIndex = 1;

                foreach (KeyValuePair<int, PlayerSkillInfo.Data> skillDatakeyPair in skillDataList)
                {
                    PlayerSkillInfo.Data skillData = skillDatakeyPair.Value;
                    // Boost skills get a boost sprite built from the skill data.
                    if (SpineBoostPlayerSprite.IsBoostSkill(skillData))
                    {
                        SpineBoostPlayerSprite sprite = SpineBoostPlayerSprite.Create(skillData, spineBattleParent);
                        sprite.name = playerData.PlayerName + "_BoostSkill_" + skillDatakeyPair.Key;
                        playerSprite.AddBoostSkillSprite(skillData, sprite);
                    }
                    else if (skillData.EffectResource != null)
                    {
                        // Other skills with an effect resource get a production sprite with the
                        // resource's texture, at scale 4; skills with neither are skipped.
                        SpineProductionSprite sprite = SpineProductionSprite.Create(
                            skillData.EffectResource.dataAsset,
                            spineBattleParent, null
                            );
                        sprite.ReplaceTexture(skillData.EffectResource.texture, true);
                        // Scale 4 is applied to every attack effect sprite.
                        sprite.SetModelScale(4f);
                        sprite.name = playerData.PlayerName + "_AttackSkill_" + skillDatakeyPair.Key;
                        playerSprite.AddAttackSkillSprite(skillData, sprite);
                    }
                    
                    loopIndex++;
                }
                
                // One player per processed frame.
                nextLoadingSkillIndex++;
            }
            else
            {
                // After all players, assets are unloaded and garbage collected, and stage loading
                // starts from the current wave index.
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
                
                // Waves before the current index are never created, which matters for a battle
                // resumed mid-stage.
                loadingWaveIndex = refPlayingData.GetWaveIndex();
                state = State.LoadingStageData;
            }
        }
        
        /// <summary>
        /// Creates each wave's enemies and background loader, one wave per processed frame, then
        /// waits until everything is loaded.
        /// </summary>
        private void UpdateLoadingStageData()
        {
            // Creation phase: builds one wave's enemies and starts its background load.
            if (loadingWaveIndex < refStageData.WaveDataTable.Count)
            {
                var waveInfo = refStageData.WaveDataTable[loadingWaveIndex];
                // Enemies start hidden and respond to taps through OnTapEnemy; keys are their
                // position numbers.
                Dictionary<int, SpineEnemySprite> enemyTable = new Dictionary<int, SpineEnemySprite>();
                foreach(var enemyData in waveInfo.EnemyList)
                {
                    SpineEnemySprite spriteEnemy = SpineEnemySprite.Create(enemyData, spineBattleParent);
                    spriteEnemy.SetTapCallback(OnTapEnemy);
                    spriteEnemy.SetVisible(false);
                    enemyTable.Add(enemyData.PositionNumber, spriteEnemy);
                }
            
                // キャラ情報の追加
                stageEnemyTable.Add(loadingWaveIndex, enemyTable);
            
                // 背景をAPIから取得
                string bgFilePath = string.Format("{0}{1:D5}{2}",
                                                    "background/background_", 
                                                    waveInfo.backgroundId, 
                                                    AppConfig.AesAssetBundleExtension);
                
                // The path zero-pads the background id to five digits; id 12 gives
                // background/background_00012 followed by the asset bundle extension.
                AesBaseFileLoader fileLoadder = ResourceManager.LoadAssetFile(bgFilePath, null, null, false, false);
                waveBgFileLoaderTable.Add(loadingWaveIndex, fileLoadder);
                
                // Creation ends once the index passes the stage's wave count.
                loadingWaveIndex++;
            }
            else
            {
                // クラス情報の読み込みが終わっているか判定
                foreach (var dic in stageEnemyTable)
                {
                    foreach (var spriteRef in dic.Value.Values)
                    {
                        // キャラクラスごと一個ずつ
                        if (!spriteRef.IsDone())
                        {
                            return;
                        }
                    }
                }
                
                // 背景情報の読み込みが終わっているか判定
                foreach (var fileLoader in waveBgFileLoaderTable)
                {
                    // Waiting phase: it returns until every enemy sprite and every background
                    // loader reports done.
                    if (!(fileLoader.Value.IsDone()))
                    {
                        return;
                    }
                }
                
                // 全てが読み込み終わっている場合非表示に切り替え
                foreach (var dic in stageEnemyTable)
                {
                    foreach (var spriteRef in dic.Value.Values)
                    {
                        // Every loaded enemy is deactivated; _SetupWaveBase reactivates the
                        // current wave's enemies.
                        spriteRef.SetActive(false);
                    }
                }

                // Also waits for the status UI's skill images.
                if (!playerStatusUI.IsDoneSkillImages())
                {
                    return;
                }
                
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
                // Loading is complete; IsDoneModelData now reports true until PlayWave.
                state = State.WaitWaveStart;
            }
        }
        
        /// <summary>
        /// Per-frame work while playing. In emulator mode it also decides locally whether the wave
        /// is won or lost.
        /// </summary>
        private void UpdatePlaying()
        {
            SpineBattlePlayerSprite playerSprite = GetMyselfSpine();

            // Online, wave end comes from the server's toNextWave, clearStage and gameOver
            // messages.
            if (IsEmulatorMode)
            {
                if (IsDeadWaveEnemy())
                {
                    // Emulator mode: once every enemy has finished dying, Multi and Tutorial show
                    // the synchro result before a non-final next wave, and other modes walk on
                    // directly. The final wave goes to the clear animation in both.
                    if (playMode == BattlePlayingData.Mode.Multi || playMode == BattlePlayingData.Mode.Tutorial)
                    {
                        if (isFinalWave)
                        {
                            ToClearAnimation();
                        }
                        else
                        {
                            ToMoveSynchronizeResultPosition();
                        }
                    }
                    else
                    {
                        if (isFinalWave)
                        {
                            ToClearAnimation();
                        }
                        else
                        {
                            ToNextWave();
                        }
                    }
                }
                else if (IsDeadParty())
                {
                    // The party counts as lost only after every player has reached DeadEnd.
                    ToLoseWave();
                }
            }
            
            // UI refresh needs the local player's sprite; layer sorting runs every Playing frame
            // regardless.
            if (playerSprite != null)
            {
                _UpdatePlayingUI();
            }
            
            _UpdateSpineObjectLayer();
        }
        
        /// <summary>
        /// Waits for the global fade and for the wave controller, then starts the wave animation
        /// that matches waveType.
        /// </summary>
        private void UpdateWaitFadeIn()
        {
            // Without a wave controller the wave stays in WaitFadeIn.
            if (!GameManager.IsPlayingFade() && waveCtrl != null)
            {
                // The controller is told which position is the local player before the animation.
                waveCtrl.SetMyselfIndex(GetMyselfPosition());
                state = State.WaitWaveAnimation;
                
                // Start, boss and next animations receive the party table; the default branch
                // passes null.
                switch(waveType)
                {
                    case WaveType.Start:
                        waveCtrl.PlayStart(playerSpineTable);
                        break;

                    case WaveType.Boss:
                        waveCtrl.PlayBoss(playerSpineTable);
                        break;

                    case WaveType.Next:
                        waveCtrl.PlayNext(playerSpineTable);
                        break;

                    default:
                        waveCtrl.PlayNext (null);
                        break;
                }
            }
        }

        /// <summary>
        /// When the wave animation ends, StartBattle moves the state to Playing.
        /// </summary>
        private void UpdateWaitWaveAnimation()
        {
            if (!waveCtrl.IsPlaying())
            {
                StartBattle();
            }
        }
        
        /// <summary>
        /// Tutorial timer started by toWaitAttack: after 2.5 seconds (about 75 frames at 30 fps) it
        /// shows the skill tip, pauses all motions and moves to the second attack step.
        /// </summary>
        private void UpdateWaitAttackForTutorial()
        {
            // The subtraction runs once per processed frame.
            waitAttackForTurorialPauseSynchroTime -= Time.deltaTime;
            if (waitAttackForTurorialPauseSynchroTime < 0f) {
                OpenSkillTutorialTips();
                // Motions stay paused until OnTapSkillButton calls ResumeWave.
                PauseWave();
                state = State.WaitAttackForTutorial2;
            }
        }
        
        /// <summary>
        /// Collects the players' burst inputs. It ends when every player is waiting to execute or
        /// when the window runs out, and players who did not join are then stopped.
        /// </summary>
        private void UpdateWaitBurstSkill()
        {
            // Enemies are held in their special-wait state for the whole input window.
            foreach (KeyValuePair<int, SpineEnemySprite> pair in enemyWaveTable)
            {
                SpineEnemySprite spriteEnemy = pair.Value;
                
                if (spriteEnemy.state != SpineEnemySprite.State.WaitPlayerSpecial)
                {
                    spriteEnemy.ToWaitPlayerSpecial();
                }
            }
            
            // スペシャル発動待機
            int indexIncrease = 0;
            // 演出開始待機中ユーザーのIndexを格納
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite targetSprite = pair.Value;

                // Any player still in burst input or setup returns from the method before the
                // timer is touched; only in emulator mode do NPC players skip this by playing
                // their setup.
                switch(targetSprite.state)
                {
                    case SpinePlayerSprite.State.WaitInputSpecial:
                    case SpinePlayerSprite.State.SetupSpecial:
                        // For human players, and for everyone outside emulator mode, the frame
                        // ends here and the wait lasts as long as any player is still choosing.
                        if (IsEmulatorMode && targetSprite.IsNpcPlayer())
                        {
                            targetSprite.PlaySetupSpecial();
                        }
                        else
                        {
                            return;
                        }
                        break;
                    
                    // Players ready to execute are counted toward the all-ready check.
                    case SpinePlayerSprite.State.WaitExecuteSpecial:
                        indexIncrease ++;
                        break;
                    
                    case SpinePlayerSprite.State.Dead:
                    case SpinePlayerSprite.State.End:
                        break;
                    
                    // Other living players are pushed into burst input, and the local player's
                    // status UI is refreshed to show it.
                    default:
                        targetSprite.ToWaitInputBurst();
                        if (pair.Key == refPlayingData.GetMyselfPosition())
                        {
                            SyncPlayerStatusUI();
                        }
                        break;
                }
            }

            // The burst starts when every player is ready or when the window reaches 0.
            bool isLimitBurstSkill = false;
            // Dead players never count as ready, so with 4 players, 2 ready and 2 dead the count
            // is 2 of 4 and the timer decides.
            if (indexIncrease >= playerSpineTable.Count)
            {
                isLimitBurstSkill = true;
            }
            else
            {
                // The window is clamped at 0; a window that starts at 0 expires on the first frame
                // that reaches this point.
                waitSpecialTime -= Time.deltaTime;
                if (waitSpecialTime <= 0f) {
                    waitSpecialTime = 0f;
                    isLimitBurstSkill = true;
                }
            }

            // Living players who did not join the burst leave input mode.
            if (isLimitBurstSkill)
            {
                // バースト使わなかった人を待機状態に
                foreach (var pair in playerSpineTable)
                {
                    var playerSprite = pair.Value;
                    if (playerSprite.state != SpinePlayerSprite.State.WaitExecuteSpecial)
                    {
                        if (!playerSprite.IsDead())
                        {
                            playerSprite.ToStopInputBurst();
                        }
                        continue;
                    }
                }
                
                // The production starts on the next processed frame.
                state = State.StartBurstSkill;
            }
        }
        
        /// <summary>
        /// Starts the burst production in one frame: UI, gauge reset and the member cut-in
        /// production.
        /// </summary>
        private void UpdateStartBurstSkill()
        {
            if (playerStatusUI != null)
            {
                playerStatusUI.StartSpecialProduction();
            }
            
            // The local gauge is reset to empty; passing false keeps _UpdateSpecialGauge from
            // adding to it this frame.
            refPlayingData.ResetMyselfSpecialGauge();
            _UpdateSpecialGauge(false);
            
            if (burstProdCtrl != null)
            {
                // The production starts from its member cut-in stage and receives both tables.
                burstProdCtrl.Play(playerSpineTable, enemyWaveTable, BattleBurstProductionController.State.SetupMemberCutIn);
            }
            
            // UpdatePlayingSpecialSkill waits for the production to end.
            state = State.PlayingBurstSkill;
        }
        
        /// <summary>
        /// burstProdCtrl must exist while the production plays.
        /// </summary>
        private void UpdatePlayingSpecialSkill()
        {
            if (!burstProdCtrl.IsPlaying())
            {
                state = State.EndBurstSkill;
            }
        }
        
        /// <summary>
        /// After the production, it restores players to home scale, layer and position, then waits
        /// for the server to resume play.
        /// </summary>
        private void UpdateEndSpecialSkill()
        {
            // Waits for any fade started during the production.
            if (GameManager.IsPlayingFade())
            {
                return;
            }
            
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                int positionNumber = pair.Key;
                
                PlayerDefaultInfo defInfo = playersBattleInfoList[positionNumber];
                
                playerSprite.SetModelScale(defInfo.modelScale);
                playerSprite.Layer = defInfo.sortLayer;
                playerSprite.SetVisible(true);
                // Dead players not yet at DeadEnd replay their death at home; DeadEnd players are
                // left where they are; living players idle at home.
                if (playerSprite.IsDead())
                {
                    if (!playerSprite.IsDeadEnd())
                    {
                        playerSprite.transform.localPosition = defInfo.position;
                        playerSprite.PlayDeadMotion();
                    }
                }
                else
                {
                    playerSprite.transform.localPosition = defInfo.position;
                    playerSprite.PlayIdling(true);
                }
            }
            
            // Only emulator mode resets the enemies here.
            if (IsEmulatorMode)
            {
                ToDamageStateByEnemy();
            }
            
            // WaitPlayNotify has no case in UpdateState; a message such as toPlay assigns Playing.
            state = State.WaitPlayNotify;
        }
        
        /// <summary>
        /// One-frame step from StartQteSelect into the selection UI.
        /// </summary>
        private void UpdateStartQteSelect()
        {
            ToPlayQteSelect();
        }
        
        private void UpdatePlayingQteSelect()
        {
        }
        
        /// <summary>
        /// Runs once per processed frame while in ResultQteSelect.
        /// </summary>
        private void UpdateResultQteSelect()
        {
            ToSuccessEffectsQte();
        }
        
        /// <summary>
        /// One-frame step that plays the next group's success effects.
        /// </summary>
        private void UpdateStartQteSuccessEffects()
        {
            SetupSuccessEffectsQte();
        }
        
        /// <summary>
        /// Waits until no player is still in its QTE attack, then plays the next tied group or ends
        /// the QTE.
        /// </summary>
        private void UpdatePlayQteSuccessEffects()
        {
            foreach (var pair in playerSpineTable)
            {
                var spPlayer = pair.Value;
                if (spPlayer.IsPlayingQteAttack())
                {
                    return;
                }
            }

            // See CanSuccessEffectsQte for which groups qualify.
            bool isNextStart = CanSuccessEffectsQte();
            if (isNextStart)
            {
                state = State.StartQteSuccessEffects;
            }
            else
            {
                ToEndQte();
            }
        }

        /// <summary>
        /// Waits for every living player to finish the walk to the synchro result positions.
        /// </summary>
        private void UpdateToSynchronizePosition()
        {
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                if (!playerSprite.IsDead() && !playerSprite.IsPlayIdling())
                {
                    return;
                }
            }

            // The synchro result animation plays on the wave controller.
            waveCtrl.PlaySynchroResult();
            state = State.SynchronizeWaveResult;
        }
        
        /// <summary>
        /// After the synchro result, it goes to the clear animation, the clear wait or the next
        /// wave.
        /// </summary>
        private void UpdateSynchronizeResult()
        {
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                if (playerSprite.IsPlayingSynchronizedUp())
                {
                    return;
                }
            }

            // Waits for both the players' synchro-up animations and the wave controller.
            if (waveCtrl.IsPlaying())
            {
                return;
            }
            
            // Emulator mode runs the clear animation locally on the final wave.
            if (IsEmulatorMode)
            {
                if (isFinalWave)
                {
                    ToClearAnimation();
                }
                else
                {
                    ToNextWave();
                }
            }
            else
            {
                // Online, the final wave waits in WaitClearStage for the server's clearStage
                // message; earlier waves walk on to the next wave.
                if (isFinalWave)
                {
                    state = State.WaitClearStage;
                }
                else
                {
                    ToNextWave();
                }
            }
        }
        
        /// <summary>
        /// Waits for every living player to finish walking out, then fades to black over one
        /// second.
        /// </summary>
        private void UpdateToNextWave()
        {
            foreach (KeyValuePair<int, SpineBattlePlayerSprite> pair in playerSpineTable)
            {
                SpineBattlePlayerSprite playerSprite = pair.Value;
                if (playerSprite.IsDead())
                {
                    continue;
                }
                
                if (!playerSprite.IsPlayIdling())
                {
                    return;
                }
            }
            
            // WaitFadeOut leads to EndWave, and the owner then sets up the next wave.
            GameManager.PlayFade(GameManager.Fade.BlackOut, 1f, null);
            state = State.WaitFadeOut;
        }


        /// <summary>
        /// After the win animation, it waits CLEAR_WAIT_SECONDS through updateDelay and then fades
        /// out.
        /// </summary>
        private void UpdateClearBattleAnimation()
        {
            if (!waveCtrl.IsPlaying())
            {
                // Returns at once in emulator mode.
                RequestClearApi();

                // The next state is handled only after the two-second delay.
                updateDelay = CLEAR_WAIT_SECONDS;

                state = State.WaitInputClearBattle;
            }
        }

        /// <summary>
        /// IsDoneClearApi returns true, so the white fade starts on the first processed frame.
        /// </summary>
        private void UpdateWaitInputClearBattle()
        {
            // A half-second white fade, then WaitFadeOut leads to EndWave.
            if (IsDoneClearApi())
            {
                GameManager.PlayFade(GameManager.Fade.WhiteOut, 0.5f, null);
                state = State.WaitFadeOut;
            }
        }

        /// <summary>
        /// After the game-over animation, waits two seconds through updateDelay.
        /// </summary>
        private void UpdateGameOverAnimation()
        {
            if (!waveCtrl.IsPlaying())
            {
                // WaitLoseWave is handled only after the delay.
                updateDelay = CLEAR_WAIT_SECONDS;
                state = State.WaitLoseWave;
            }
        }
        
        /// <summary>
        /// Starts a half-second black fade in a single frame.
        /// </summary>
        private void UpdateWaitGameOver()
        {
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.5f, null);
            state = State.WaitFadeOut;
        }

        /// <summary>
        /// Every ending (next wave, clear, game over) goes through here to EndWave.
        /// </summary>
        private void UpdateWaitFadeOut()
        {
            if (!GameManager.IsPlayingFade())
            {
                state = State.EndWave;
            }
        }

        /// <summary>
        /// Moves to ExitEnd once IsEndExitApi reports done.
        /// </summary>
        private void UpdateExitApi()
        {
            if (IsEndExitApi())
            {
                state = State.ExitEnd;
            }
        }

        /// <summary>
        /// Shows the tutorial tap tip and lifts the enemy at position 1 above the others; that
        /// enemy must exist in the current wave.
        /// </summary>
        public void OpenEnemyTargetTutorialTips() {
            // The tip object and its Tap sprite are created once and reused while they exist.
            if (tutorialTargetTipsObj == null) {
                tutorialTargetTipsObj = GameObjectUtility.InstantiatePrefab(TUTORIAL_TARGET_PREFAB_PATH, uiBaseRoot);
                Transform tapTransform = tutorialTargetTipsObj.transform.FindChild("Tap");
                if (tapTransform != null) {
                    tapTargetSprite = tapTransform.gameObject.GetComponent<UISprite>();
                }
            }
            
            tutorialTargetTipsObj.SetActive(true);
            // The Tap sprite's alpha loops between 0 and 1 with a 0.4-second step.
            iTweenUtility.PlaySpriteAlphaLoop(tapTargetSprite, 0f, 1f, 0.4f);
            int positionNumber = 1;
            // The previous layer is saved so that CloseEnemyTargetTutorialTips can restore it;
            // while the tip is open the enemy uses layer 15.
            targetEnemyBeforeLayer = enemyWaveTable[positionNumber].Layer;
            enemyWaveTable[positionNumber].Layer = 15;
        }

        /// <summary>
        /// Destroys the tip and restores the raised enemy's layer.
        /// </summary>
        public void CloseEnemyTargetTutorialTips() {
            if (tutorialTargetTipsObj != null) {
                iTweenUtility.Stop(tapTargetSprite);
                tapTargetSprite = null;
                UnityEngine.Object.Destroy(tutorialTargetTipsObj);
                tutorialTargetTipsObj = null;
            }
            // The layer is restored even when no tip object existed, using the saved value (-1 if
            // the tip never opened).
            int positionNumber = 1;
            enemyWaveTable[positionNumber].Layer = targetEnemyBeforeLayer;
        }

        /// <summary>
        /// Forwards to the status UI when one is assigned.
        /// </summary>
        public void OpenSkillTutorialTips() {

            if (playerStatusUI != null) {
                playerStatusUI.OpenSkillTutorialTips();
            }
        }

        /// <summary>
        /// Forwards to the status UI when one is assigned.
        /// </summary>
        public void CloseSkillTutorialTips() {
            if (playerStatusUI != null) {
                playerStatusUI.CloseSkillTutorialTips();
            }
        }

        /// <summary>
        /// Shows the Skill child of the shared cut-in, sliding it in from the right over 0.8
        /// seconds; the Synchro child is hidden.
        /// </summary>
        public void OpenCutInSkillTips() {
            // Both tutorial cut-ins share one instance, so whichever opens first creates it and
            // looks up both children.
            if (tutorialCutInTipsObj == null) {
                tutorialCutInTipsObj = GameObjectUtility.InstantiatePrefab(TUTORIAL_CUT_IN_PREFAB_PATH, uiBaseRoot);
                cutinSubSkillObj = tutorialCutInTipsObj.transform.FindChild("Skill").gameObject;
                cutinSubSynchroObj = tutorialCutInTipsObj.transform.FindChild("Synchro").gameObject;
            }
            tutorialCutInTipsObj.SetActive(true);
            cutinSubSkillObj.SetActive(true);
            // Moves from CUT_IN_FROM_POSITION to CUT_IN_TO_POSITION in local space.
            iTweenUtility.PlayMoveToForLocal(cutinSubSkillObj, CUT_IN_FROM_POSITION, CUT_IN_TO_POSITION, 0.8f, null);
            cutinSubSynchroObj.SetActive(false);
        }

        /// <summary>
        /// Slides the Skill child back out over 0.2 seconds, then deactivates the whole cut-in in
        /// the completion callback.
        /// </summary>
        public void CloseCutInSkillTips() {
            if (tutorialCutInTipsObj != null) {
                // Deactivating the root also hides the Synchro child.
                iTweenUtility.PlayMoveToForLocal(cutinSubSkillObj, CUT_IN_TO_POSITION, CUT_IN_FROM_POSITION, 0.2f, ()=>{
                    tutorialCutInTipsObj.SetActive(false);
                });
            }
        }

        /// <summary>
        /// Same as OpenCutInSkillTips but for the Synchro child; ToMoveSynchronizeResultPosition's
        /// tutorial path closes it through CloseCutInSynchronizedTips.
        /// </summary>
        public void OpenCutInSynchronizedTips() {
            if (tutorialCutInTipsObj == null) {
                tutorialCutInTipsObj = GameObjectUtility.InstantiatePrefab(TUTORIAL_CUT_IN_PREFAB_PATH, uiBaseRoot);
                cutinSubSkillObj = tutorialCutInTipsObj.transform.FindChild("Skill").gameObject;
                cutinSubSynchroObj = tutorialCutInTipsObj.transform.FindChild("Synchro").gameObject;
            }
            tutorialCutInTipsObj.SetActive(true);
            // Only one child is visible at a time.
            cutinSubSkillObj.SetActive(false);
            cutinSubSynchroObj.SetActive(true);
            iTweenUtility.PlayMoveToForLocal(cutinSubSynchroObj, CUT_IN_FROM_POSITION, CUT_IN_TO_POSITION, 0.8f, null);
        }

        /// <summary>
        /// Slides the Synchro child out over 0.2 seconds, then deactivates the cut-in.
        /// </summary>
        public void CloseCutInSynchronizedTips() {
            if (tutorialCutInTipsObj != null) {
                iTweenUtility.PlayMoveToForLocal(cutinSubSynchroObj, CUT_IN_TO_POSITION, CUT_IN_FROM_POSITION, 0.2f, ()=>{
                    tutorialCutInTipsObj.SetActive(false);
                });
            }
        }

        /// <summary>
        /// Forwards to the status UI when one is assigned.
        /// </summary>
        public void OpenBurstTutorialTips() {
            if (playerStatusUI != null) {
                playerStatusUI.OpenBurstTutorialTips();
            }
        }

    }

}
