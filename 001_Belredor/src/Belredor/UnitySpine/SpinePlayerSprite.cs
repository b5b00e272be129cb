/*
 * Builds and drives a Spine-rendered player character: it creates the object hierarchy, loads
 * skeleton data from a PlayerData, and clones the skeleton's atlas materials into per-instance
 * working textures that avatar equipment images are painted into. Control flows from Create or
 * Start into UpdateState, which runs InitializeState once and then each frame polls the async
 * avatar image load, writes part images a few per frame, and uploads each working texture at
 * 0.1-second intervals before EndAttachAvatarTexture finishes. The two index fields
 * avatarPartsIndex and avatarAttachTexIndex act as phase markers, with -1 meaning idle.
 * cloneTexBytesList, cloneBaseTexList and avatarMaterialList hold the shared texture state, and
 * Clone hands the same dictionaries to the copy. The class also manages the shadow, the player
 * info UI, hidden layers, motion-name fixing and tap or long-press input.
 */
namespace Belredor.UnitySpine
{
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using Belredor.Data;
	using Torteza;
	using Torteza.Resource;
	using Belredor.Avatar;
	using Spine;
	using Spine.Unity;
	using UnityEngine;
	using UnityEngineObject = UnityEngine.Object;

	public class SpinePlayerSprite : SpineBaseSprite
	{
		/// <summary>
		/// Within this class, state is only set to Initialize in StartComponent and to Idle in
		/// PlayIdling, and PauseMotion/ResumeMotion save and restore it; the other values are
		/// assigned elsewhere.
		/// </summary>
		public enum State
		{
			None,
			Initialize,
			Idle,
			CancelAttack,
			NormalAttack,
			PlaySkill,
			WaitInputSpecial,
			StopInputSpecial,
			SetupSpecial,
			WaitExecuteSpecial,
			PlaySpecial,
			EndSpecial,
			PlayResonance,
			StartQteSelect,
			PlayQteAtatck,
			EndQteAttack,
			ExitQteAttack,
			MoveTo,
			Damage,
			BlowOff,
			Dead,
			End,
		}

		/// <summary>
		/// Only WaitMatching lets OnClickPlayer forward a tap to callbackClick.
		/// </summary>
		public enum MatchingStatus
		{
			Default,
			WaitMatching,
		}

		/// <summary>
		/// OnPressPlayer loads remainingPressedTime with this value and UpdateTouch counts it down
		/// by Time.deltaTime; at about 60 frames per second the long press fires after roughly 12
		/// frames.
		/// </summary>
		private const float LONG_PRESSED_SECONDS = 0.2f;
		/// <summary>
		/// Thresholds for GetSynchronizedUpAnimationIndex: 0 to 4 give index 0, 5 to 10 give 1, and
		/// 11 or more give 2.
		/// </summary>
		private const int SYNCRO_UP_ANIMATION_L_VALUE = 11;
		private const int SYNCRO_UP_ANIMATION_M_VALUE = 5;
		/// <summary>
		/// Cap on how many part images UpdateBindAvatarTexture writes per frame; the low-spec value
		/// spreads the work over more frames.
		/// </summary>
		protected const int LOAD_AVATAR_COUNT_LOW_SPEC = 1;
		protected const int LOAD_AVATAR_COUNT_HIGH_SPEC = 3;
		/// <summary>
		/// Compared against motionPrefix by IsEquipedLongRangeWeaponMotion.
		/// </summary>
		protected static List<string> weaponLongRangePrefixs = new List<string>
		{
			"mf", "ms"
		};

		/// <summary>
		/// Built by CreateBaseGameObject as the middle link of root, skin link and renderer;
		/// rendererObject is the one that hosts SkeletonAnimation and SkeletonUtility.
		/// </summary>
		public GameObject skinObject;
		public GameObject rendererObject;
		public State state;
		/// <summary>
		/// Holds the state saved by PauseMotion; None means ResumeMotion has nothing to restore.
		/// </summary>
		protected State pauseState = State.None;
		public Vector3 deltaAttackPos = Vector3.zero;

		/// <summary>
		/// Gates InitializeState so it runs once from UpdateState; ReloadAvatar is ignored until
		/// this is true.
		/// </summary>
		protected bool isInitializedState = false;

		/// <summary>
		/// Applied to playerData.Sex in StartComponent when not None.
		/// </summary>
		public PlayerData.PlayerSex initSex = PlayerData.PlayerSex.None;
		public bool useAuto = false;
		protected bool isEditVisibleParts;
		public bool isCloneTexture = false;

		/// <summary>
		/// Keyed by material name; holds the per-instance texture for each non-RGBA32 atlas
		/// material, or null for a skin material kept local. Clone shares this dictionary by
		/// reference.
		/// </summary>
		public Dictionary<string, Texture2D> cloneBaseTexList = new Dictionary<string, Texture2D>();
		/// <summary>
		/// Maps each non-RGBA32 working material to its raw texture bytes; a null value marks the
		/// local skin material, which the upload step skips.
		/// </summary>
		protected Dictionary<Material, byte[]> cloneTexBytesList = new Dictionary<Material, byte[]>();
		/// <summary>
		/// Every working material, in skeletonMaterials order; index 0 is what
		/// StartAttachAvatarTexture reads.
		/// </summary>
		protected List<Material> avatarMaterialList = new List<Material>();
		protected Material avatarSkinMaterialRef = null;

		/// <summary>
		/// Position in atlasRectKeys during the part-writing phase; -1 when no binding is running.
		/// </summary>
		protected int avatarPartsIndex = -1;
		/// <summary>
		/// Position in cloneTexBytesList during the upload phase; -1 until part writing ends, and
		/// reset to -1 by EndAttachAvatarTexture.
		/// </summary>
		protected int avatarAttachTexIndex = -1;

		protected AvatarEquipmentInfo avatarEquipInfo = null;
		protected Dictionary<string, Texture2D> avatarPartsTextureTable = null;
		protected bool isLoadingAvatarImage = false;
		protected bool isEndAvatarImage = false;
		protected bool isErrorAvatarImage = false;
		/// <summary>
		/// Non-null only while a bind is running; UpdateBindAvatarTexture does nothing when it is
		/// null.
		/// </summary>
		protected Texture2D avatarTex = null;
		/// <summary>
		/// Countdown in seconds between texture uploads in UpdateAttachAvatarTexture.
		/// </summary>
		protected float avatarAttachDelay = 0f;
		/// <summary>
		/// Set on copies made by Clone so their InitializeState does not rebuild textures or start
		/// an avatar load, since they share the source's lists.
		/// </summary>
		protected bool isCloneObject = false;

		protected PlayerData playerData = new PlayerData();

		protected Vector3 beforePos = Vector3.zero;
		protected string overrideIdlingName = string.Empty;

		protected bool isVisibleWeapon = true;
		protected bool isVisibleHead = true;

		private MatchingStatus matchingStatus = MatchingStatus.Default;

		protected SpinePlayerAttachUI attachUi = null;
		/// <summary>
		/// Local offset and size of the tap collider added on the shadow object by AddCollider2d.
		/// </summary>
		private static Vector2 playerColider2dOffset = new Vector2(0f, 80f);
		private static Vector2 playerColider2dSize = new Vector2(85f, 170f);

		private bool isPressedPlayer = false;
		private float remainingPressedTime = 0f;
		private System.Action<string> callbackLongPress = null;
		private System.Action<PlayerData> callbackClick = null;

		/// <summary>
		/// Set only by ReloadAvatar and invoked once, either when the part table is empty or when
		/// the upload phase ends, then cleared.
		/// </summary>
		private System.Action callbackDoneAvatar = null;

		/// <summary>
		/// Static, so the first instance to wake loads the base avatar image and every later
		/// instance reuses it.
		/// </summary>
		private static Texture2D baseAvatarTex = null;
		private static byte[] baseAvatarTexBytes = null;


#region Static methods

		/// <summary>
		/// Builds a fresh sprite under _parent; with no parent the layer falls back to the one
		/// named "3D UI". playerData is assigned last, so it equals _playerData whether or not
		/// LoadPlayerData ran.
		/// </summary>
		public static SpinePlayerSprite Create(PlayerData _playerData, Transform _parent)
		{
			SpinePlayerSprite sprite = null;
			int parentLayer = LayerMask.NameToLayer("3D UI");
			if (_parent != null) { parentLayer = _parent.gameObject.layer; }

			GameObject baseGameObject = CreateBaseGameObject();
			// Setting Transform.parent keeps the world transform, so the fresh object's local
			// position, rotation and scale are saved and reapplied relative to the new parent.
			Vector3 localPosition = baseGameObject.transform.localPosition;
			Quaternion localRotation = baseGameObject.transform.localRotation;
			Vector3 localScale = baseGameObject.transform.localScale;
			baseGameObject.transform.parent = _parent;
			baseGameObject.transform.localPosition = localPosition;
			baseGameObject.transform.localRotation = localRotation;
			baseGameObject.transform.localScale = localScale;

			// CreateBaseGameObject always adds this component and sets rendererObject, so the
			// check only turns on _playerData.
			sprite = baseGameObject.GetComponent<SpinePlayerSprite>();
			if (_playerData != null && sprite.rendererObject != null)
			{
				// At this point playerData still holds the default PlayerData created by the field
				// initializer, so the reference check passes and the SkeletonAsset comparison
				// decides whether the skeleton loads.
				sprite.LoadPlayerData(_playerData);
				if (!string.IsNullOrEmpty(_playerData.PlayerName))
				{
					baseGameObject.name = _playerData.PlayerName;
				}
			}

			sprite.SetGameObjectLayer(parentLayer);
			sprite.playerData = _playerData;

			return sprite;
		}

		/// <summary>
		/// Creates the root, a skin-link child scaled by SKIN_SCALE, and a renderer grandchild
		/// scaled by SPINE_SCALE, and puts the component on the root with both children wired in.
		/// </summary>
		private static GameObject CreateBaseGameObject()
		{
			GameObject baseObject = new GameObject();
			 
			GameObject skinLinkObject = new GameObject(SpineBaseSprite.SKIN_OBJ_NAME);
			skinLinkObject.transform.parent = baseObject.transform;
			skinLinkObject.transform.localPosition = Vector3.zero;
			skinLinkObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
			skinLinkObject.transform.localScale = SpineBaseSprite.SKIN_SCALE;

			GameObject rendererObject = new GameObject(SpineBaseSprite.RENDERER_OBJ_NAME);
			rendererObject.transform.parent = skinLinkObject.transform;
			rendererObject.transform.localPosition = Vector3.zero;
			rendererObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
			rendererObject.transform.localScale = SpineBaseSprite.SPINE_SCALE;

			SpinePlayerSprite sprite = baseObject.AddComponent<SpinePlayerSprite>();
			sprite.skinObject = skinLinkObject;
			sprite.rendererObject = rendererObject;

			return baseObject;
		}

		// synchro up animation switchインデックス取得
		public static int GetSynchronizedUpAnimationIndex( int syncValue )
		{
			// Example: 7 is below 11 but at least 5, so the index is 1; negative values fall
			// through to 0.
			int index = 0;
			if ( syncValue >= SYNCRO_UP_ANIMATION_L_VALUE )
			{
				index = 2;
			}
			else if ( syncValue >= SYNCRO_UP_ANIMATION_M_VALUE )
			{
				index = 1;
			}

			return index;
		}

#endregion


		private void Awake()
		{
			// Only the first instance loads; later instances see the static field already set.
			if ( baseAvatarTex == null )
			{
				var result = ResourceManager.LoadLocalImage( "Prefabs/Spine/WeaponMotion/base/AVT/avatar", true );
				baseAvatarTex = result as Texture2D;
				baseAvatarTexBytes = baseAvatarTex.GetRawTextureData();
			}
		}

		private void Start()
		{
			StartComponent();
		}

		/// <summary>
		/// State is set before the base Initialize runs, and initSex is applied afterwards so it
		/// overrides whatever sex playerData already has.
		/// </summary>
		protected void StartComponent()
		{
			state = State.Initialize;
			this.Initialize();

			if (initSex != PlayerData.PlayerSex.None)
			{
				playerData.Sex = initSex;
			}

		}

		/// <summary>
		/// Runs from the first UpdateState. CreateAvatarWorkTexture itself returns when avatarInfo
		/// is null, so it only builds textures when avatar info exists. Weapon and head hiding are
		/// reapplied only when switched off, because visible is the default.
		/// </summary>
		private void InitializeState()
		{
			if (isCloneObject == false)
			{
				if ((playerData != null) && ((isCloneTexture == true) || (playerData.avatarInfo != null)))
				{
					this.CreateAvatarWorkTexture();
				}
				if ((playerData != null) && (playerData.avatarInfo != null))
				{
					this.LoadAvatar(playerData.avatarInfo);
				}
			}

			if ( isVisibleWeapon == false ) { SetVisibleWeapon(isVisibleWeapon); }
			if ( isVisibleHead == false ) { SetVisibleHead(isVisibleHead); }

			isInitializedState = true;
		}

		// アバター用にキャラ専用の作業用テクスチャを作成
		private void CreateAvatarWorkTexture()
		{
			if (playerData.avatarInfo == null) {
				return;
			}
			if (skeletonMaterials != null)
			{
				this.cloneTexBytesList.Clear();
				this.cloneBaseTexList.Clear();
				this.avatarMaterialList.Clear();
				this.avatarSkinMaterialRef = null;

				string skinLayerName = AvatarEquipmentInfo.GetCategoryName(AvatarEquipmentInfo.Category.Skin);
				AvatarEquipmentInfo.PartsInfo skinPartsInfo = playerData.avatarInfo.GetCategoryParts(AvatarEquipmentInfo.Category.Skin);

				// オリジナルマテリアルから作業用マテリアル/テクスチャを作成する
				foreach (Material orgMaterial in skeletonMaterials)
				{
					if (orgMaterial.mainTexture != null)
					{
						Material material = new Material(orgMaterial);
						Texture2D orgTex = orgMaterial.mainTexture as Texture2D;
						Texture2D newTex = null;
						if (orgTex.format == TextureFormat.RGBA32)
						{
							newTex = new Texture2D(orgTex.width, orgTex.height, orgTex.format, false);
							newTex.SetPixels(orgTex.GetPixels());
							newTex.Apply();
						}
						else
						{
							// スキン(アトラス)はプレイヤーのみ成りすまし
							byte[] rawData = null;
							// Material copies keep the source name, so the name's suffix tells
							// whether this is the skin atlas.
							if (material.name.EndsWith(skinLayerName))
							{
								// プレイヤー以外のスキンテクスチャはローカルテクスチャ表示
								if (skinPartsInfo == null || skinPartsInfo.IsUsedSkinLocal())
								{
									// ローカル用のテクスチャ残して保存
									avatarSkinMaterialRef = material;
								}
								else
								{
									newTex = new Texture2D(orgTex.width, orgTex.height, orgTex.format, false);
									rawData = orgTex.GetRawTextureData();
								}
							}
							else
							{
								newTex = new Texture2D(orgTex.width, orgTex.height, orgTex.format, false);
								rawData = orgTex.GetRawTextureData();
							}
							// Dictionary.Add throws on a repeated key, so material names must be
							// unique among skeletonMaterials for cloneBaseTexList.
							cloneTexBytesList.Add(material, rawData);
							// 新しいテクスチャリストキー名(アトラス名)
							cloneBaseTexList.Add(material.name, newTex);
						}
						// For non-RGBA32 formats the new texture has no pixel data loaded yet; its
						// content arrives when its bytes are uploaded.
						material.mainTexture = newTex;
						avatarMaterialList.Add(material);
					}
				}
				ReplaceMaterials(avatarMaterialList);
			}
		}


		/// <summary>
		/// After the base teardown, it drops the texture caches and destroys the shadow and info UI
		/// objects this sprite created.
		/// </summary>
		protected override void Destroy()
		{
			base.Destroy();

			cloneBaseTexList.Clear();
			cloneTexBytesList.Clear();
			avatarTex = null;
			if (avatarPartsTextureTable != null)
			{
				avatarPartsTextureTable.Clear();
				avatarPartsTextureTable = null;
			}

			DetachShadow();
			DetachPlayerInfoUI();
		}

		
		/// <summary>
		/// The dictionaries are cleared in place, and Clone shares them by reference, so copies
		/// made with Clone lose their entries too.
		/// </summary>
		public void ClearCacheAvatarImages()
		{
			cloneBaseTexList.Clear();
			cloneTexBytesList.Clear();
			if (avatarPartsTextureTable != null)
			{
				avatarPartsTextureTable.Clear();
				avatarPartsTextureTable = null;
			}
			avatarEquipInfo.DisposeImage();
		}

		// 複製
		public SpinePlayerSprite Clone(Transform tf)
		{
			var newObject = GameObject.Instantiate(this.gameObject) as GameObject;
			newObject.transform.parent = tf;
			newObject.transform.localPosition = Vector3.zero;
			newObject.transform.localScale = Vector3.one;
			var script = newObject.GetComponent<SpinePlayerSprite>();
			script.playerData = this.playerData;

			script.avatarEquipInfo = this.avatarEquipInfo;
			script.cloneBaseTexList = this.cloneBaseTexList;
			script.cloneTexBytesList = this.cloneTexBytesList;
			script.ReplaceMaterials(avatarMaterialList);

			script.isCloneObject = true;
			script.SetGameObjectLayer( tf.gameObject.layer );

			return script;
		}

		// 親transform設定
		public void SetParentTransform(Transform tf)
		{
			int layer = this.gameObject.layer;
			if (tf != null)
			{
				layer = tf.gameObject.layer;
			}
			
			Vector3 localPosition = gameObject.transform.localPosition;
			Quaternion localRotation = gameObject.transform.localRotation;
			Vector3 localScale = gameObject.transform.localScale;
			gameObject.transform.parent = tf;
			gameObject.transform.localPosition = localPosition;
			gameObject.transform.localRotation = localRotation;
			gameObject.transform.localScale = localScale;
			this.SetGameObjectLayer(layer);
		}

		//プレイヤーデータセット
		public void LoadPlayerData(PlayerData _playerData)
		{
			if ((_playerData != null)
				&& (playerData != _playerData) 
				&& (rendererObject != null))
			{
				SkeletonAnimation skeletonAnimation = rendererObject.GetComponent<SkeletonAnimation>();
				if (skeletonAnimation == null)
				{
					skeletonAnimation = rendererObject.AddComponent<SkeletonAnimation>();
				}

				// スキンが異なっていたらリロード
				if (playerData == null || (playerData.SkeletonAsset != _playerData.SkeletonAsset))
				{
					playerData = _playerData;
					playerData.RemakeWeaponEquipInfoForAvatar();
					ReloadSkeletonData();
				}
			}
		}

		// 共通スケルトンデータロード
		public void LoadCommonSkeletonData()
		{
			playerData.LoadCommonSkeletonAsset();
			ReloadSkeletonData();
			ReloadAvatar();
		}

		// 武器スケルトンデータロード
		public void LoadWeaponSkeletonData()
		{
			bool isReload = playerData.LoadWeaponSkeletonAsset();
			if (isReload)
			{
				ReloadSkeletonData();
				ReloadAvatar();
			}
		}

		// アセットが変わったので再読み込みが必要
		public void ReloadSkeletonData()
		{
			SkeletonUtility skeletonUtility = rendererObject.GetComponent<SkeletonUtility>();
			SkeletonAnimation skeletonAnimation = rendererObject.GetComponent<SkeletonAnimation>();

			// 再作成が必要
			if (skeletonUtility != null)
			{
				headTransform = null;

				// 今あるスポーン出来上がったのを削除
				if (spineHierarchyObj != null)
				{
					// This Destroy(obj) is UnityEngine.Object.Destroy, not the parameterless
					// override of this class.
					Destroy(spineHierarchyObj);
					spineHierarchyObj = null;
				}
				Destroy(skeletonUtility);
				// Nulling the local makes the creation branch below run, so a fresh
				// SkeletonUtility is built for the new skeleton.
				skeletonUtility = null;
			}

			if (playerData.SkeletonAsset != null)
			{
				// exist assets.
				if (skeletonAnimation.skeletonDataAsset != null)
				{
					// 参照削減
					foreach (AtlasAsset atlasAsset in skeletonAnimation.skeletonDataAsset.atlasAssets)
					{
						if (atlasAsset != null)
						{
							atlasAsset.Reset();
						}
					}
					skeletonAnimation.skeletonDataAsset.Reset();

					// The old working materials belong to the previous asset;
					// CreateAvatarWorkTexture refills the list below.
					avatarMaterialList.Clear();
				}

				if (skeletonAnimation.valid)
				{
					skeletonAnimation.AnimationName = string.Empty;
				}
				skeletonAnimation.skeletonDataAsset = playerData.SkeletonAsset;
				skeletonAnimation.CustomMaterialOverride.Clear();
				skeletonAnimation.Initialize(true);

				this.skeletonAnimation = skeletonAnimation;

				// prefix
				string skeletonName = skeletonAnimation.skeletonDataAsset.name.Replace("AVT_", string.Empty).Replace("_SkeletonData", string.Empty);
				if (skeletonName.Length == 2)
				{
					motionPrefix = skeletonName;
				}
				else
				{
					motionPrefix = string.Empty;
				}

				// atlas参照取得
				LoadAtlasInfo(skeletonAnimation, out this.atlasRectKeys, out this.atlasMaterialTable, out this.atlasRectTable, true);
				// Rendererの取得
				this.skeletonRenderer = rendererObject.GetComponentInChildren<SkeletonRenderer>();
				if (this.skeletonRenderer != null)
				{
					this.InitializeRendererMesh(false);
				}

				// アバター用にキャラ専用の作業用テクスチャを作成
				this.CreateAvatarWorkTexture();

				if (skeletonUtility == null)
				{
					// new
					skeletonUtility = rendererObject.AddComponent<SkeletonUtility>();
					skeletonUtility.skeletonRenderer = skeletonRenderer;
					// 後でも動的生成出来るように実行時にBoneを作る
					spineHierarchyObj = skeletonUtility.SpawnHierarchy(SkeletonUtilityBone.Mode.Follow, true, true, true).transform.parent.gameObject;

					rootTransform = skeletonUtility.GetBoneRoot();
					// These paths must match bone names in the skeleton; FindChild yields null
					// when a path is absent.
					headTransform = spineHierarchyObj.transform.FindChild("root/Move/Rot/hip/spine/head");
					hipTransform = spineHierarchyObj.transform.FindChild("root/Move/Rot/hip");

				}

				isMakedAttachList = false;
				// A zero-time update applies the new skeleton without advancing the animation.
				skeletonAnimation.Update(0.0f);
			}
		}

		// プレイヤーデータを設定
		public void SetPlayerData(PlayerData _playerData)
		{
			this.playerData = _playerData;
		}

		// プレイヤーデータを取得
		public PlayerData GetPlayerData()
		{
			return this.playerData;
		}

#region (PlayerAttachUIで作る) 当たり判定とプレイヤー情報UIをアタッチ

		// 当たり判定追加
		public virtual BoxCollider2D AddCollider2d()
		{
			var collider = (shadowAttach != null)
				? shadowAttach.gameObject.AddComponent<BoxCollider2D>() : null;
			if (collider != null)
			{
				collider.offset = playerColider2dOffset;
				collider.size = playerColider2dSize;
				var trigger = shadowAttach.gameObject.AddComponent<UIEventTrigger>();
				trigger.onClick.Add(new EventDelegate(this, "OnClickPlayer"));
				trigger.onPress.Add(new EventDelegate(this, "OnPressPlayer"));
				trigger.onRelease.Add(new EventDelegate(this, "OnReleasePlayer"));
			}

			return collider;
		}

		// プレイヤー情報UI追加
		public virtual SpinePlayerAttachUI AttachPlayerInfoUI( Transform parentTf )
		{
			var res = ResourceManager.LoadLocalPrefab("Prefabs/Scene/Common/SpinePlayerAttachUI");
			var go = GameObject.Instantiate(res) as GameObject;
			go.transform.parent = parentTf;
			GameObjectUtility.SetLayer( go, parentTf.gameObject.layer );

			attachUi = go.GetComponent<SpinePlayerAttachUI>();
			if ( attachUi != null )
			{
				attachUi.SetPlayerData( playerData );
			}

			return attachUi;
		}

		// プレイヤー情報UI削除
		public void DetachPlayerInfoUI()
		{
			if ( attachUi != null )
			{
				Destroy( attachUi.gameObject );
				attachUi = null;
			}
		}

		// プレイヤー情報UI取得
		public SpinePlayerAttachUI GetPlayerInfoUI()
		{
			return attachUi;
		}

		// プレイヤー情報UIを更新
		public void UpdatePlayerInfoUI()
		{
			if ( attachUi != null )
			{
				attachUi.SetPlayerData( playerData );
			}
		}

		// マッチング中ステータスをセット
		public void SetMatchingStatus(MatchingStatus status)
		{
			matchingStatus = status;

			if ( attachUi != null )
			{
				attachUi.SetMatchingStatus(matchingStatus);
				attachUi.gameObject.SetActive(true);
			}
		}

		// マッチング中ステータスを取得
		public MatchingStatus GetMatchingStatus()
		{
			return matchingStatus;
		}
#endregion

		// シャドウアタッチ
		public void AttachShadow(Transform parentTf, bool useHipRoot = true)
		{
			if ( shadowAttach == null )
			{
				var res = ResourceManager.LoadLocalPrefab("Prefabs/Scene/Common/SpinePlayerShadow");
				var go = GameObject.Instantiate(res) as GameObject;
				go.transform.parent = parentTf;
				go.layer = parentTf.gameObject.layer;
				foreach (Transform tf in go.transform)
				{
					tf.gameObject.layer = go.layer;
				}

				shadowAttach = go.GetComponent<SpineShadowAttach>();
				shadowAttach.TargetSprite = this;
			}
		}

		// シャドウをデタッチ
		public void DetachShadow()
		{
			if (shadowAttach != null)
			{
				Destroy(shadowAttach.gameObject);
				shadowAttach = null;
			}
		}

		// オート操作のプレイヤーか
		public bool IsNpcPlayer()
		{
			if ( playerData != null )
			{
				return playerData.battleStatus.IsUsedAutoMode;
			}

			return false;
		}

		public bool IsFirstWave()
		{
			if ( playerData != null )
			{
				return playerData.battleStatus.IsFirstWave;
			}

			return false;
		}

		public void SetFirstWave( bool _isFirstWave )
		{
			if ( playerData != null )
			{
				playerData.battleStatus.IsFirstWave = _isFirstWave;
			}
		}

		// オートでプレイヤーを動かす場合
		public void StartNpcPlayer( IDictionary targetTable )
		{
			if ( battleAi != null )
			{
				battleAi.Start( this, targetTable );
				battleAi.SetEnabled( true );
			}
		}

		public void StopNpcPlayer()
		{
			if ( battleAi != null )
			{
				battleAi.Pause();
			}
		}

		public List<Material> GetAvatarMaterials() {
			return this.avatarMaterialList;
		}

		/// <summary>
		/// A null argument is ignored. Otherwise the previous info is disposed, an async image load
		/// starts, and UpdateLoadAvatarImages polls it.
		/// </summary>
		public void LoadAvatar(AvatarEquipmentInfo _avatarEquipInfo)
		{
			if (_avatarEquipInfo != null)
			{
				if (this.avatarEquipInfo != null)
				{
					this.avatarEquipInfo.Dispose();
					this.avatarEquipInfo = null;
				}
				this.avatarEquipInfo = _avatarEquipInfo;
				this.avatarEquipInfo.LoadSpineImageAsync();
				this.isLoadingAvatarImage = true;
				this.isEndAvatarImage = false;
			}
		}

		//デフォルト装備を再ロード
		public void ReloadAvatar(System.Action callback = null)
		{
			if (this.isInitializedState && this.playerData.avatarInfo != null) {
				this.avatarEquipInfo = this.playerData.avatarInfo;
				this.avatarEquipInfo.LoadSpineImageAsync();
				this.isLoadingAvatarImage = true;
				this.isEndAvatarImage = false;
				this.callbackDoneAvatar = callback;
			}
		}

		//初期化完了フラグ
		public bool IsDoneInitialize()
		{
			return this.isInitializedState;
		}

		public bool IsDoneAvatar()
		{
			// Also true after the empty-table path, where isErrorAvatarImage is set as well.
			return this.avatarEquipInfo != null && this.isEndAvatarImage;
		}

		/// <summary>
		/// Acts only after a finished load. It rebuilds cloneTexBytesList from each working
		/// texture's current raw data, reloading that data into the same texture. A new dictionary
		/// is built because changing the one being enumerated would throw. The local skin material
		/// keeps a null entry.
		/// </summary>
		public void ResetAvatar()
		{
			if (this.avatarEquipInfo != null && this.isEndAvatarImage) {
				this.avatarEquipInfo.Dispose();
				this.avatarEquipInfo = null;
				this.isEndAvatarImage = false;
				if (cloneTexBytesList.Count > 0)
				{
					Dictionary<Material, byte[]> newTextureList = new Dictionary<Material, byte[]>();
					foreach (KeyValuePair<Material, byte[]> pair in cloneTexBytesList)
					{
						Texture2D cloneTex = cloneBaseTexList[pair.Key.name];
						byte[] rawData = (cloneTex != null) ? cloneTex.GetRawTextureData() : null;
						if (rawData != null) { ChangeAvatarTextureRGBA16(pair.Key, rawData); }
						newTextureList.Add(pair.Key, rawData);
					}
					cloneTexBytesList = newTextureList;
				}
			}
		}

		//Avatarのテクスチャから武器のデフォルトを読み込む(NPC用)
		public void EquipDefaultWeapon()
		{
			var weaponParts = avatarEquipInfo.GetCategoryParts(AvatarEquipmentInfo.Category.Weapon);

			if (weaponParts != null)
			{
				var images = weaponParts.GetImages();
				var imageTable = new Dictionary<string, Texture2D>();
				foreach (var image in images)
				{
					imageTable.Add(image.name, image);
				}
				OverrideTextureRGBA16ArrayNow(imageTable);
			}
		}

		//PlayIdlingでモーションをオーバーライドがあるなら名前を設定
		public void SetIdlingAnimationName(string name)
		{
			overrideIdlingName = name;
		}

		/// <summary>
		/// Hidden layers are reapplied after every animation change.
		/// </summary>
		public override void PlayAnimation(string _name, bool _isLoop, float _timeScale = 1.0f)
		{
			base.PlayAnimation(_name, _isLoop, _timeScale);
			UpdateHiddenLayers();
		}

		// 待機の再生
		public override void PlayIdling(bool withState = true)
		{
			string name = "th_idle_m";

			// カスタムモーション優先
			if (string.IsNullOrEmpty(overrideIdlingName) == false)
			{
				name = overrideIdlingName;
			}

			PlayAnimation(name, true, 1.0f);
			if (withState == true)
			{
				this.state = State.Idle;
			}
		}

		public override bool IsPlayIdling()
		{
			return (this.state == State.Idle);
		}

		// モーションを一時停止させる
		public override void PauseMotion()
		{
			base.PauseMotion();

			// Example: pausing during Damage saves Damage, and ResumeMotion puts it back and
			// clears pauseState to None.
			this.pauseState = this.state;

			if ( attachUi != null )
			{
				attachUi.Pause();
			}
		}

		// モーションを再開させる
		public override void ResumeMotion()
		{
			base.ResumeMotion();

			if (pauseState != State.None)
			{
				this.state = this.pauseState;
				this.pauseState = State.None;
			}

			if ( attachUi != null )
			{
				attachUi.Resume();
			}
		}

		// レンダラーオブジェクトの有効/無効
		public void SetActiveRendererObject(bool _active)
		{
			if (rendererObject != null)
			{
				rendererObject.SetActive(_active);
			}
		}

		// 表示/非表示
		public override void SetVisible(bool _visible)
		{
			base.SetVisible(_visible);
			SetVisibleAttachUI(_visible);
			if ( attachUi != null )
			{
				attachUi.gameObject.SetActive(_visible);
			}
		}

		// パーツ表示を外部から設定するか
		public void SetEditPartsVisible(bool _edit)
		{
			isEditVisibleParts = _edit;
		}

		// 武器の表示/非表示
		public void SetVisibleWeapon(bool _visible)
		{
			isVisibleWeapon = _visible;
			UpdateHiddenLayers();
		}

		// 頭部パーツの表示/非表示
		public void SetVisibleHead(bool _visible)
		{
			isVisibleHead = _visible;
			UpdateHiddenLayers();
		}

		// カテゴリ単位でパーツの表示/非表示
		public void SetVisibleParts(AvatarEquipmentInfo.Category category, bool _visible)
		{
			if (skeletonRenderer != null)
			{
				var layerNames = AvatarEquipmentInfo.GetCategoryLayerNameList(category);
				if (layerNames != null)
				{
					foreach (var layerName in layerNames)
					{
						SetVisibleSlot(layerName, _visible);
					}
				}
			}
		}

		// プレイヤー情報UI 表示/非表示
		public void SetVisibleAttachUI(bool _visible)
		{
			if ( attachUi != null )
			{
				attachUi.gameObject.SetActive(_visible);
			}
		}

		// ベース位置、プレフィックス
		// preset時の拡張情報辞書を作成
		protected override Dictionary<string, object> CreateDefaultPresetInfo()
		{
			var info = new Dictionary<string, object>();
			info.Add( SpineAnimationPreset.INFO_KEY_DEFAULT_POSITION, defaultLocalPos );
			if ( string.IsNullOrEmpty( motionPrefix ) == false )
			{
				info.Add( SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX, motionPrefix );
			}

			return info;
		}

		// ターゲット位置を上書き
		protected void OverrideTargetPosition( Dictionary<string, object> info, Vector3 pos )
		{
			if ( info.ContainsKey( SpineAnimationPreset.INFO_KEY_TARGET_POSITION ) )
			{
				info.Remove( SpineAnimationPreset.INFO_KEY_TARGET_POSITION );
			}

			info.Add( SpineAnimationPreset.INFO_KEY_TARGET_POSITION, pos );
		}

		// 攻撃アニメーションの再生時間を上書き
		protected void OverrideActionSeconds( Dictionary<string, object> info, float seconds )
		{
			if ( info.ContainsKey( SpineAnimationPreset.INFO_KEY_ACTION_SECONDS ) )
			{
				info.Remove( SpineAnimationPreset.INFO_KEY_ACTION_SECONDS );
			}

			info.Add( SpineAnimationPreset.INFO_KEY_ACTION_SECONDS, seconds );
		}

		// スタンプ再生
		public void OpenStamp( int stampNumber, float seconds=SpinePlayerAttachUI.STAMP_VIEW_DEFAULT_SECONDS )
		{
			if ( attachUi != null )
			{
				attachUi.OpenStamp( stampNumber, playerData.Sex, seconds );
			}
		}

		// 連携コンボカウント
		public void StopSynchronizedComboCount()
		{
			if ( attachUi != null )
			{
				attachUi.StopSynchronizedCount();
			}
		}

		// 連携コンボ達成演出
		public void PlaySynchronizedUp( int syncValue, bool isEmulatorMode = false, int targetPos = -1 )
		{
			if ( attachUi != null )
			{
				int lastIndex = GetSynchronizedUpAnimationIndex( syncValue );
				attachUi.PlaySynchronizedUp( lastIndex );
				// エミュレータなら連携ゲージ更新
				if ( isEmulatorMode )
				{
					if ( targetPos >= 0 )
					{
						PlayerData playerData = GetPlayerData();
						playerData.AddMemberSynchronized( targetPos, syncValue );
					}
				}
			}
		}

		// ゲージ満タンエフェクト再生
		public void PlaySynchronizedGaugeMax()
		{
			if( attachUi != null )
			{
				attachUi.PlaySynchronizedGaugeMax();
			}
		}

		// 連携中
		public bool IsPlayingSynchronizedUp()
		{
			if ( attachUi != null )
			{
				return attachUi.IsPlayingSynchronizedUp();
			}
			return false;
		}

		// ロビー画面は専用のidleじゃないとlayerが崩れるので
		public void PlayLobbyIdling(float _timeScale=1.0f)
		{
			PlayAnimation("th_lobby_idle_m", true, _timeScale);

		}
		public void PlayLobbyIdlingLong(float _timeScale=1.0f)
		{
			// loop指定しないと表示が崩れてしまう
			PlayAnimation("th_lobby_lidle_m", true, _timeScale);
		}
		public void PlayLobbyWalk(float _timeScale=1.0f)
		{
			PlayAnimation("th_lobby_walk_m", true, _timeScale);

		}


		/// <summary>
		/// Order matters: a load that completes this frame sets avatarTex before the bind step
		/// runs, so part writing starts in the same frame.
		/// </summary>
		protected override void UpdateState()
		{

			if (isInitializedState == false)
			{
				this.InitializeState();
			}

			this.UpdateLoadAvatarImages();

			this.UpdateBindAvatarTexture();

			this.UpdateAttachUI();
		}

		/// <summary>
		/// Once the async load is done, a non-empty part table starts binding and an empty one
		/// finishes at once with the error flag and callback. isLoadingAvatarImage is cleared
		/// either way, so polling stops.
		/// </summary>
		private void UpdateLoadAvatarImages()
		{
			if (this.isLoadingAvatarImage && this.avatarEquipInfo != null && this.avatarEquipInfo.IsDoneLoadSpineImage())
			{
				this.avatarPartsTextureTable = this.avatarEquipInfo.GetPartsSpineImages();
				if (this.avatarPartsTextureTable.Count > 0)
				{
					this.StartAttachAvatarTexture();
					// Binding still needs avatarTex, which StartAttachAvatarTexture leaves null
					// when the first material has no Texture2D.
					this.avatarPartsIndex = 0;
				}
				else
				{
					this.isEndAvatarImage = true;
					this.isErrorAvatarImage = true;
					if (this.callbackDoneAvatar != null) {
						this.callbackDoneAvatar();
						this.callbackDoneAvatar = null;
					}
				}
				this.isLoadingAvatarImage = false;
			}
		}

		/// <summary>
		/// Walks atlasRectKeys, skipping skin layers and names without a part image, and writes at
		/// most doCountMax parts per frame; skipped names do not count. Example: with 4 matching
		/// parts on a high-spec device, the first frame writes 3 and the next writes the fourth and
		/// reaches the end. The index then moves to the upload phase.
		/// </summary>
		private void UpdateBindAvatarTexture()
		{
			if (this.avatarTex != null && this.avatarPartsIndex >= 0)
			{
				if (this.avatarAttachTexIndex >= 0)
				{
					this.UpdateAttachAvatarTexture();
				}
				else if (this.avatarPartsIndex >= 0)
				{
					int doCount = 0;
					int doCountMax = Torteza.AppConfig.isLowSpec ? LOAD_AVATAR_COUNT_LOW_SPEC : LOAD_AVATAR_COUNT_HIGH_SPEC;
					while (this.avatarPartsIndex < this.atlasRectTable.Count)
					{
						string imageName = this.atlasRectKeys[this.avatarPartsIndex].ToString();
						if (AvatarEquipmentInfo.IsSkinLayerName(imageName))
						{
							this.avatarPartsIndex++;
							continue;
						}
						if (this.avatarPartsTextureTable.ContainsKey(imageName) == true)
						{
							Texture2D partsTexture = this.avatarPartsTextureTable[imageName];
							Rect atlasRect = this.atlasRectTable[imageName];
							Material targetMaterial = this.GetMaterialByImageName(imageName);
							byte[] targetTextureBytes = this.GetTextureBytesByImageName(imageName);
							// The target bytes are the material's entry in cloneTexBytesList, the
							// same array UpdateAttachAvatarTexture later uploads.
							this.OverrideTextureRGBA16(targetMaterial, targetTextureBytes, partsTexture, atlasRect);

							this.avatarPartsIndex++;

							doCount++;
							if (doCount >= doCountMax)
							{
								break;
							}
						}
						else
						{
							this.avatarPartsIndex++;
						}
					}
					if (this.avatarPartsIndex >= this.atlasRectKeys.Count)
					{
						this.avatarAttachTexIndex = 0;
					}
				}
			}
		}

		/// <summary>
		/// Each frame the UI snaps to the head bone's world position, is moved 60 local units down,
		/// and has its scale reset to one.
		/// </summary>
		protected virtual void UpdateAttachUI()
		{
			if ( attachUi != null )
			{
				attachUi.transform.position = headTransform.position;
				Vector3 pos = attachUi.transform.localPosition;
				pos.y -= 60.0f;
				attachUi.transform.localPosition = pos;
				attachUi.transform.localScale = Vector3.one;

			}
		}

		private void OverrideTextureRGBA32(Material material, Texture2D overrideTex, Rect rect)
		{
			if (material == null)
			{
				return;
			}
			var orgTex = material.mainTexture as Texture2D;
			// Converts a top-origin atlas rect to Texture2D's bottom-origin rows: texture height
			// 1024, rect y 100 and height 50 give row 874. No Apply is called here.
			int rectY = orgTex.height - (int)(rect.y + rect.height);
			orgTex.SetPixels((int)rect.x, rectY, overrideTex.width, overrideTex.height, overrideTex.GetPixels());
		}


		/// <summary>
		/// Uses the first working material's texture as the marker that binding is running;
		/// avatarMaterialList must be non-empty.
		/// </summary>
		private void StartAttachAvatarTexture()
		{
			var material = this.avatarMaterialList[0];
			var orgTexture = material.mainTexture as Texture2D;
			if (orgTexture == null) {
				return;
			}
			this.avatarTex = orgTexture;
			this.avatarPartsIndex = 0;
		}

		// cloneをリストへアタッチ
		private void UpdateAttachAvatarTexture()
		{
			// もともとスリープ入ってたがDelayに使っていいかな
			avatarAttachDelay -= Time.deltaTime;

			// 指定時間に満たないならスキップ
			if ( avatarAttachDelay > 0.0f )
			{
				return;
			}

			// テクスチャアタッチ処理
			if ( avatarAttachTexIndex < cloneTexBytesList.Count )
			{
				List<Material> keys = new List<Material>( cloneTexBytesList.Keys );
				// バイナリ情報
				Material material = keys[avatarAttachTexIndex];
				byte[] rawData    = cloneTexBytesList[ material ];

				// 着てないパーツ(アトラス)はデフォルト画像で上書きしないように
				if ( rawData != null )
				{
					ChangeAvatarTextureRGBA16( material, rawData );
				}

				avatarAttachTexIndex += 1;
				avatarAttachDelay = 0.1f;
			}
			// 終了
			else
			{
				EndAttachAvatarTexture();
			}
		}


		/// <summary>
		/// Gives the local skin material its image, built from the skin part's manage id and color
		/// number, or a fixed default when there is no skin part. It then marks completion, fires
		/// the callback once and sets every phase index to -1 so the bind steps stop.
		/// </summary>
		private void EndAttachAvatarTexture()
		{
			if (this.avatarSkinMaterialRef != null)
			{
				AvatarEquipmentInfo.PartsInfo skin = avatarEquipInfo.GetCategoryParts(AvatarEquipmentInfo.Category.Skin);
				string imageName = null;
				if (skin != null)
				{
					imageName = "Avatar/Skin/" + skin.GetManageId() + "_" + skin.GetColorNumber();
				}
				else
				{
					imageName = "Avatar/Skin/b00001_1";
				}
				var obj = ResourceManager.LoadLocalImage(imageName, true);
				var tex = obj as Texture2D;
				this.avatarSkinMaterialRef.mainTexture = tex;
			}
			this.isEndAvatarImage = true;
			this.isErrorAvatarImage = false;
			if (this.callbackDoneAvatar != null) {
				this.callbackDoneAvatar();
				this.callbackDoneAvatar = null;
			}

			this.avatarPartsIndex = -1;
			this.avatarTex = null;
			this.avatarPartsIndex = -1;
			this.avatarAttachTexIndex = -1;
			this.avatarAttachDelay = 0.0f;

			// 複製後にhidden layerの更新
			UpdateHiddenLayers();
		}


		/// <summary>
		/// Copies every pixel into the first working texture, so the source must have the same
		/// dimensions.
		/// </summary>
		private void ChangeAvatarTextureRGBA32(Texture2D srcTex)
		{
			if (this.avatarMaterialList != null)
			{
				var material = this.avatarMaterialList[0];
				var dstTexture = material.mainTexture as Texture2D;
				if (dstTexture != null)
				{
					dstTexture.SetPixels(srcTex.GetPixels());
					dstTexture.Apply();
				}
			}
		}

		// RGBA16テクスチャのまま変更したい場合
		private void ChangeAvatarTextureRGBA16(Material material, byte[] rawData)
		{
			if (material != null)
			{
				var orgTexture = material.mainTexture as Texture2D;
				if (orgTexture != null)
				{
					orgTexture.LoadRawTextureData(rawData);
					orgTexture.Apply();
				}
			}
		}


		// 非表示スロット取得
		public List<string> GetHiddenLayerNames()
		{
			bool isHideHead = false;
			// 設定なら外部からの設定で
			if ( isEditVisibleParts )
			{
				isHideHead = !isVisibleHead;
			}
			// でなければプレイヤーデータの判定で
			else
			{
				isHideHead = !playerData.IsShowHeadParts;
			}
			bool isHideWeapon = !isVisibleWeapon;

			var slots = avatarEquipInfo.GetHiddenLayerNameList(isHideHead, isHideWeapon);
			// 表示優先度
			// 前髪分を先に表示して前頭葉より後に表示しなければ髪型が被る
			if ( isHideHead )
			{
				var headSlots = avatarEquipInfo.GetHeadLayerNameList();
				if (headSlots != null)
				{
					foreach( var slot in headSlots )
					{
						if ( !slots.Contains( slot ) )
						{
							slots.Add( slot );
						}
					}
				}
			}
			// ロングレンジ用武器はガードポーズ時に隠すとおかしくなるので
			if(isHideWeapon){
				var weaponSlots = avatarEquipInfo.GetWeaponLayerNameList();
				if (weaponSlots != null)
				{
					foreach( var slot in weaponSlots )
					{
						if ( !slots.Contains( slot ) )
						{
							slots.Add( slot );
						}
					}
				}
			}

			return slots;
		}

		/// <summary>
		/// Keeps head hiding but drops every weapon slot, so weapons are never hidden in the
		/// result.
		/// </summary>
		public List<string> GetHiddenLayerNamesRemoveWeapon()
		{
			var slots = GetHiddenLayerNames();
			var weaponSlots = avatarEquipInfo.GetWeaponLayerNameList();
			foreach (var slot in weaponSlots){
				if (slots.Contains(slot))
				{
					slots.Remove(slot);
				}
			}

			return slots;
		}
		// 非表示リストの更新
		public void UpdateHiddenLayers()
		{
			if (avatarEquipInfo != null)
			{
				var slots = GetHiddenLayerNames();
				SetHiddenLayer( slots );
			}
		}

		/// <summary>
		/// Builds the working material name from the atlas file name, an underscore and the table
		/// value, then searches cloneTexBytesList keys. Example: atlasJson Hero.txt with value
		/// Atlas_b looks for Hero_Atlas_b. RGBA32 materials are not in that dictionary, so they
		/// never match.
		/// </summary>
		protected override Material GetMaterialByImageName(string imgName)
		{
			// 例：Maria_Atlas_a_00 -> Maria_Atlas
			string atlasName = string.Empty;
			if ( atlasJson != null )
			{
				atlasName = Path.GetFileNameWithoutExtension(atlasJson.name) + "_";
			}
			
			if (atlasMaterialTable.ContainsKey(imgName))
			{
				var targetName = atlasName + atlasMaterialTable[imgName];
				foreach (var key in cloneTexBytesList.Keys)
				{
					if (key.name.Equals(targetName))
					{
						return key;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null for unmapped names and RGBA32 materials, and the stored null for the local
		/// skin material.
		/// </summary>
		protected override byte[] GetTextureBytesByImageName(string imgName)
		{
			// Hidden layerならbase textureを
			var material = GetMaterialByImageName( imgName );
			if ( material != null )
			{
				// キャラクタなど着ていない場合は含まれていない
				if ( cloneTexBytesList.ContainsKey( material ) )
				{
					return this.cloneTexBytesList[material];
				}
			}

			return null;
		}

		/// <summary>
		/// First swaps the gender suffix, then applies the weapon prefix by dropping the first
		/// three characters. Example: th_idle_m for a Woman becomes th_idle_w, and with prefix ms
		/// becomes ms_idle_w. Names shorter than three characters make Substring throw when a
		/// prefix is set.
		/// </summary>
		public override string GetFixMotionName(string baseMotionName)
		{
			string motionName = string.Copy(baseMotionName);

			if (playerData != null)
			{
				if (motionName.EndsWith("_m") && playerData.Sex == PlayerData.PlayerSex.Woman)
				{
					motionName = motionName.Substring(0, motionName.Length - 2);
					motionName += "_w";
				}
				else if (motionName.EndsWith("_w") && playerData.Sex == PlayerData.PlayerSex.Man)
				{
					motionName = motionName.Substring(0, motionName.Length - 2);
					motionName += "_m";
				}
			}

			// カスタム武器スケルトンが適用されていたらプレフィックス付
			if ( string.IsNullOrEmpty (motionPrefix) )
			{
				return motionName;
			}

			// プレフィックスが付くとスケルトンの名前になるので th_... より後ろだけ取る
			string suffix = motionName.Substring(3);
			motionName = motionPrefix + "_" + suffix;

			return motionName;
		}

		// ロングレンジ武器を装備しているか
		private bool IsEquipedLongRangeWeaponMotion()
		{
			if ( !string.IsNullOrEmpty( motionPrefix ) && weaponLongRangePrefixs.Contains( motionPrefix ) )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// After firing, remainingPressedTime stays at or below zero, so the outer test fails and
		/// the callback fires once per press.
		/// </summary>
		protected override void UpdateTouch()
		{
			// 長押し判定
			if ( isPressedPlayer && remainingPressedTime > 0.0f )
			{
				remainingPressedTime -= Time.deltaTime;

				// どうしてもうまくいかなかったので、いったんisPressedPlayerのフラグOFFせずに
				// remainingPressedTimeが0.0f以下になったら発火する
				if ( remainingPressedTime <= 0.0f )
				{
					if ( callbackLongPress != null )
					{
						callbackLongPress.Invoke( playerData.UserId );
					}
				}
			}
		}

		// 長押したときのコールバック
		public void SetCallbackLongPress(System.Action<string> _callback)
		{
			callbackLongPress = _callback;
		}

		// タップしたときのコールバック
		public void SetCallbackClick(System.Action<PlayerData> _callback)
		{
			callbackClick = _callback;
		}

		// マッチング前の選択時だけコールバック
		public void OnClickPlayer()
		{
			if ( callbackClick != null && matchingStatus == MatchingStatus.WaitMatching )
			{
				callbackClick.Invoke( playerData );
			}
		}

		// 長押し判定
		public void OnPressPlayer()
		{
			isPressedPlayer = true;
			remainingPressedTime = LONG_PRESSED_SECONDS;
		}

		// 長押し判定
		public void OnReleasePlayer()
		{
			isPressedPlayer = false;
			remainingPressedTime = 0.0f;
		}
	}

}
