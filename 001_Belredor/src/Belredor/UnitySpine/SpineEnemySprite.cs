/*
 * Drives one Spine-based battle enemy. Create builds a root object with skin, body-renderer and
 * effect children, and LoadData binds the skeleton assets and starts loading an attribute texture
 * in the background. Each frame, UpdateState advances the State machine, runs the battle AI, binds
 * a late-arriving texture, drains the combo timer and moves the attached UI. The Play methods
 * start preset animation sequences through SpineAnimationPreset, keep the returned controller and
 * set state, and the battle manager is told about deaths and combos. The targetPlayers table,
 * keyed by player position number, is shared by the attack, hit-effect and preset-info code.
 */
using System;
using System.Collections.Generic;
using Belredor.Battle;
using Belredor.Data;
using UnityEngine;

namespace Belredor.UnitySpine
{
	/// <summary>
	/// スパインエネミースプライトを管理するクラスです.
	/// </summary>
	public class SpineEnemySprite : SpineBaseSprite
	{
		//コンボ入力待ち時間
		private const float COMBO_INPUT_TIME = 2.5f;

		/// <summary>
		/// エネミースプライトの状態値.
		/// </summary>
		public enum State
		{
			None = 0,				// 初期化.
			Pop,					// 登場.
			Idle,					// 待機.
			Damage,					// 被ダメ.
			Dead,					// 死亡.
			NormalAttack,			// 通常攻撃.
			AllAttack,				// 全体攻撃.
			SpecialAttack,			// 秘奥義.
			WaitPlayerQte,			// プレイヤーのQTEを待機.
			WaitPlayerSpecial,		// プレイヤーの秘奥義を待機.
			End,					// 終了.
		}

		/// <summary>
		/// 再生用レンダラオブジェクト.
		/// </summary>
		[SerializeField]
		private GameObject rendererObject;

		/// <summary>
		/// エフェクトオブジェクト.
		/// </summary>
		[SerializeField]
		private GameObject effectObject;

		/// <summary>
		/// エフェクト用スケルトンデータ.
		/// </summary>
		private Spine.Unity.SkeletonAnimation effectAnimation;

		/// <summary>
		/// エフェクト用メッシュレンダラー.
		/// </summary>
		private MeshRenderer effectMeshRenderer;

		/// <summary>
		/// エネミーデータ.
		/// </summary>
		public EnemyData enemyData;

		/// <summary>
		/// エネミーUI用アタッチ.
		/// </summary>
		public SpineEnemyAttachUI attachUi;

		/// <summary>
		/// エネミースプライトの状態値.
		/// </summary>
		public State state;

		/// <summary>
		/// コンボの猶予時間.
		/// </summary>
		private float comboTime;

		/// <summary>
		/// コンボ回数.
		/// </summary>
		private int comboCount;

		/// <summary>
		/// ポーズ時の状態退避値.
		/// </summary>
		private State pauseState;

		/// <summary>
		/// タップ時コールバック.
		/// </summary>
		private Action<SpineEnemySprite> tapCallback;

		/// <summary>
		/// 属性テクスチャローダー.
		/// </summary>
		private Torteza.Resource.AesBaseFileLoader attrTexLoader;

		/// <summary>
		/// 属性テクスチャをバインドか.
		/// </summary>
		private bool isBindAttrTexture;

		/// <summary>
		/// 読み込み終わったか.
		/// </summary>
		private bool isDone;

		/// <summary>
		/// エフェクトのアニメーション名リスト
		/// </summary>
		private List<string> effectAnimationNameList = new List<string>();

		/// <summary>
		/// エフェクト用のスパインのイベントデリゲート.
		/// </summary>
		private Spine.AnimationState.EventDelegate effectEventDel;

		/// <summary>
		/// エフェクトの描画レイヤー.
		/// </summary>
		protected int effectLayer = 1;

		/// <summary>
		/// エフェクトの描画レイヤー設定.
		/// </summary>
		public int EffectLayer
		{
			get { return effectLayer; }
			set
			{
				effectLayer = value;
				// The effect renderer is only fetched by LoadData when an effect skeleton exists,
				// so before that the value is kept in the field alone.
				if (effectMeshRenderer != null)
				{
					effectMeshRenderer.sortingOrder = value;
				}
			}
		}

		/// <summary>
		/// ターゲット対象のプレイヤースプライト(複数指定可能).
		/// </summary>
		private Dictionary<int, SpinePlayerSprite> targetPlayers = new Dictionary<int, SpinePlayerSprite>();

		#region ファクトリ

		/// <summary>
		/// スパインエネミースプライトの生成処理.
		/// </summary>
		/// <param name="_enemyData">ターゲットになるエネミーデータ.</param>
		/// <param name="_parent">親オブジェクト.</param>
		public static SpineEnemySprite Create(EnemyData _enemyData, Transform _parent)
		{
			SpineEnemySprite retSprite;

			// A null parent, or a parent on the "3D UI" layer, uses this layer and gets a 3D
			// BoxCollider below; any other parent layer gets a BoxCollider2D.
			int base2DFlagLayer = LayerMask.NameToLayer("3D UI");
			int layerNumber = base2DFlagLayer;
			if (_parent != null)
			{
				layerNumber = _parent.gameObject.layer;
			}

			// Local transform values are read before reparenting and written back after it,
			// because assigning transform.parent keeps the world pose and would otherwise change
			// them.
			GameObject baseObj = CreateBaseGameObject();
			Vector3 localPos = baseObj.transform.localPosition;
			Quaternion localRot = baseObj.transform.localRotation;
			Vector3 localScale = baseObj.transform.localScale;
			baseObj.transform.parent = _parent;
			baseObj.transform.localPosition = localPos;
			baseObj.transform.localRotation = localRot;
			baseObj.transform.localScale = localScale;

			retSprite = baseObj.GetComponent<SpineEnemySprite>();
			// Without enemy data (or a renderer object) no collider or tap trigger is added, so
			// the sprite cannot be tapped.
			if (_enemyData != null && retSprite.rendererObject != null)
			{
				retSprite.LoadData(_enemyData);

				if (!string.IsNullOrEmpty(_enemyData.Name))
				{
					baseObj.name = _enemyData.Name;
				}

				// 当たり判定設定
				if (layerNumber == base2DFlagLayer)
				{
					BoxCollider boxColl = baseObj.AddComponent<BoxCollider>();
					boxColl.center = _enemyData.BoxBounds.center;
					boxColl.size = _enemyData.BoxBounds.size;
				}
				else
				{
					// On 2D layers only the x and y of the data's box bounds are used; z is
					// dropped.
					BoxCollider2D boxColl = baseObj.AddComponent<BoxCollider2D>();
					boxColl.offset = new Vector2(_enemyData.BoxBounds.center.x, _enemyData.BoxBounds.center.y);
					boxColl.size = new Vector2(_enemyData.BoxBounds.size.x, _enemyData.BoxBounds.size.y);
				}

				UIEventTrigger uiEventTrigger = baseObj.AddComponent<UIEventTrigger>();
				// The delegate binds by method name, so renaming OnTapSprite breaks tapping
				// without a compile error.
				EventDelegate onTapDelegate = new EventDelegate(retSprite, "OnTapSprite");
				uiEventTrigger.onPress.Add(onTapDelegate);
			}

			// レイヤー設定
			retSprite.SetGameObjectLayer(layerNumber);
			// LoadData has already set enemyData when data was given; this line also stores the
			// value when LoadData was skipped.
			retSprite.enemyData = _enemyData;
			return retSprite;
		}

		/// <summary>
		/// スパインエネミースプライトの空オブジェクト作成処理.
		/// </summary>
		private static GameObject CreateBaseGameObject()
		{
			// Builds root, then a skin child at SKIN_SCALE, then renderer and effect siblings
			// under it at SPINE_SCALE, all at zero local position and rotation, and wires the two
			// leaf objects into the new component's fields.
			GameObject retObject = new GameObject();

			GameObject skinObj = new GameObject(SKIN_OBJ_NAME);
			skinObj.transform.parent = retObject.transform;
			skinObj.transform.localPosition = Vector3.zero;
			skinObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
			skinObj.transform.localScale = SKIN_SCALE;

			GameObject rendererObj = new GameObject(RENDERER_OBJ_NAME);
			rendererObj.transform.parent = skinObj.transform;
			rendererObj.transform.localPosition = Vector3.zero;
			rendererObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
			rendererObj.transform.localScale = SPINE_SCALE;

			GameObject effectObj = new GameObject(EFFECT_OBJ_NAME);
			effectObj.transform.parent = skinObj.transform;
			effectObj.transform.localPosition = Vector3.zero;
			effectObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
			effectObj.transform.localScale = SPINE_SCALE;

			SpineEnemySprite retSprite = retObject.AddComponent<SpineEnemySprite>();
			retSprite.rendererObject = rendererObj;
			retSprite.effectObject = effectObj;

			return retObject;
		}
		#endregion

		#region 基底オーバーライド

		/// <summary>
		/// 初期化のオーバーライド.
		/// </summary>
		private void Awake()
		{
			// 戦闘AIクラスを生成する
			battleAi = new EnemyBattleAi();
		}

		/// <summary>
		/// 初期化処理.
		/// </summary>
		private void Start()
		{
			// Awake runs first and creates battleAi, which this method and UpdateState rely on;
			// with null enemyData the AI's enabled flag is left unchanged.
			Initialize();

			// AI処理をここで有効化する
			if (enemyData != null)
			{
				battleAi.SetEnabled(enemyData.EnabledAi);
			}

			// Only a sprite already set to Idle before its first frame starts the idle loop here;
			// other states keep whatever was requested.
			if (state == State.Idle)
			{
				PlayIdling();
			}
		}

		/// <summary>
		/// 終了処理のオーバーライド.
		/// </summary>
		protected override void Destroy()
		{
			// Disposes the attribute texture loader and drops it along with the enemy data.
			base.Destroy();

			if (attrTexLoader != null)
			{
				attrTexLoader.Dispose(true);
				attrTexLoader = null;
			}

			if (enemyData != null)
			{
				enemyData = null;
			}
		}
		#endregion

		#region パブリックメソッド

		/// <summary>
		/// ターゲットプレイヤーの設定.
		/// </summary>
		/// <param name="sprite">プレイヤースプライト.</param>
		public void SetTargetPlayer(SpinePlayerSprite sprite)
		{
			// Replaces the whole target set; a null sprite leaves no target, which makes
			// PlayNormalAttack and PlayAllAttack do nothing.
			targetPlayers.Clear();

			if (sprite != null)
			{
				targetPlayers.Add(sprite.GetPlayerData().PositionNumber, sprite);
			}
		}

		/// <summary>
		/// ターゲットプレイヤー一覧の取得.
		/// </summary>
		/// <returns>ターゲットプレイヤー一覧.</returns>
		public Dictionary<int, SpinePlayerSprite> GetTargetPlayers()
		{
			return targetPlayers;
		}

		/// <summary>
		/// ターゲットを生存プレイヤー全員に設定する.
		/// </summary>
		public void SetTargetPlayerAll()
		{
			// Targets every player not yet in its end state, keyed by the battle manager's table
			// key; with no battle manager the table stays empty.
			targetPlayers.Clear();
			BattleManager battleManager = BattleManager.GetInstance();
			if (battleManager != null)
			{
				foreach (var player in battleManager.playerSpineTable)
				{
					if (player.Value.IsDeadEnd() == false)
					{
						targetPlayers.Add(player.Key, player.Value);
					}
				}
			}
		}

		/// <summary>
		/// HIT演出の座標を取得.
		/// </summary>
		/// <param name="isRandomRange">ランダムな位置か.</param>
		/// <returns>ローカル座標.</returns>
		public override Vector3 GetHitEffectLocalPosition(bool isRandomRange = true)
		{
			// ローカル座標で取る
			Vector3 localPos = transform.localPosition;
			// Default spread for scale types not listed below.
			float halfLength = 20;	// 攻撃演出エフェクトの設定する位置のプラスマイナス整数

			float fixEffectPosX = localPos.x;
			float fixEffectPosY = localPos.y;
			// Spread half-width grows with the model scale type: 20 small, 50 large, 80 special.
			switch (enemyData.ModelScaleType)
			{
				case EnemyData.SCALE_TYPE_SMALL:
					halfLength = 20;
					break;
				case EnemyData.SCALE_TYPE_LARGE:
					halfLength = 50;
					break;
				case EnemyData.SCALE_TYPE_SPECIAL:
					halfLength = 80;
					break;
			}

			// 当たり判定の中心値を設定する
			fixEffectPosY += enemyData.BoxBounds.size.y / 2;
			if (isRandomRange)
			{
				// E.g. a large enemy at local (100, 50) with box height 120 centers at (100, 110)
				// and lands between x 50 and 150, y 60 and 160.
				fixEffectPosX += UnityEngine.Random.Range(-halfLength, halfLength);
				fixEffectPosY += UnityEngine.Random.Range(-halfLength, halfLength);
			}

			localPos.x = fixEffectPosX;
			localPos.y = fixEffectPosY;
			return localPos;
		}

		/// <summary>
		/// 近距離攻撃のデフォルト座標からの相対座標を取得.
		/// </summary>
		/// <param name="playerLocalPos">対象のプレイヤーローカル座標.</param>
		/// <returns>相対座標.</returns>
		public Vector3 GetShortRangeAttackDeltaPosition(Vector3 playerLocalPos)
		{
			// どれだけ下がるか
			float nearDist = 0;
			float nearDeltaY = 0;
			// SMALL and LARGE step a fixed distance left of the default position and move a tenth
			// of the vertical gap; SPECIAL moves the full way to the player. E.g. SMALL with
			// player y -40 and default y 10 gives (-140, -5, 0). Unlisted types return zero.
			switch (enemyData.ModelScaleType)
			{
				case EnemyData.SCALE_TYPE_SMALL:
					nearDist = -140;
					nearDeltaY = (playerLocalPos.y - defaultLocalPos.y) * 0.1f;
					break;
				case EnemyData.SCALE_TYPE_LARGE:
					nearDist = -200;
					nearDeltaY = (playerLocalPos.y - defaultLocalPos.y) * 0.1f;
					break;
				case EnemyData.SCALE_TYPE_SPECIAL:
					nearDist = playerLocalPos.x - defaultLocalPos.x;
					nearDeltaY = playerLocalPos.y - defaultLocalPos.y;
					break;
			}

			return new Vector3(nearDist, nearDeltaY,0);
		}

		/// <summary>
		/// プレイヤーまでの座標を取得.
		/// </summary>
		/// <param name="playerLocalPos">対象のプレイヤーローカル座標.</param>
		/// <returns>相対座標.</returns>
		public Vector3 GetLongRangeAttackDeltaPosition(Vector3 playerLocalPos)
		{
			// どれだけ下がるか
			float farDist = 0;
			float farDeltaY = 0;
			// Same scheme as the short-range version with larger steps (-300 small, -350 large);
			// SPECIAL still returns the full offset to the player.
			switch (enemyData.ModelScaleType)
			{
				case EnemyData.SCALE_TYPE_SMALL:
					farDist = -300;
					farDeltaY = (playerLocalPos.y - defaultLocalPos.y) * 0.1f;
					break;
				case EnemyData.SCALE_TYPE_LARGE:
					farDist = -350;
					farDeltaY = (playerLocalPos.y - defaultLocalPos.y) * 0.1f;
					break;
				case EnemyData.SCALE_TYPE_SPECIAL:
					farDist = playerLocalPos.x - defaultLocalPos.x;
					farDeltaY = playerLocalPos.y - defaultLocalPos.y;
					break;
			}

			return new Vector3(farDist, farDeltaY, 0);
		}

		/// <summary>
		/// 元データの読み込み.
		/// </summary>
		/// <param name="_enemyData">スキンのデータ.</param>
		public void LoadData(EnemyData _enemyData)
		{
			// Runs only for non-null data that differs from the current data, and only when a
			// renderer object exists; passing the same instance again does nothing.
			if (_enemyData != null && enemyData != _enemyData && rendererObject != null)
			{
				// 古いパラメータ
				EnemyData oldEnemyData = enemyData;
				enemyData = _enemyData;

				// スケルトンユーティリティ
				var skelUtil = rendererObject.GetComponent<Spine.Unity.SkeletonUtility>();

				// スケールタイプに応じてスケールを設定する
				SetModelScale(enemyData.ModelScale);

				// アニメーション
				var skelAnim = rendererObject.GetComponent<Spine.Unity.SkeletonAnimation>();
				// A SkeletonAnimation already on the renderer object is reused; otherwise one is
				// added here.
				if (skelAnim == null)
				{
					skelAnim = rendererObject.AddComponent<Spine.Unity.SkeletonAnimation>();
				}

				// エフェクト用アニメーション
				if (effectObject != null && effectAnimation == null)
				{
					effectAnimation = effectObject.GetComponent<Spine.Unity.SkeletonAnimation>();
					if (effectAnimation == null)
					{
						effectAnimation = effectObject.AddComponent<Spine.Unity.SkeletonAnimation>();
					}
				}

				// スケルトン更新
				if (oldEnemyData == null || enemyData.SkeletonAssetChara != oldEnemyData.SkeletonAssetChara)
				{
					// The skeleton, effects and attribute texture are rebuilt only on first load
					// or when the body skeleton asset changes; new data with the same asset keeps
					// all of them, including isDone.
					if (enemyData.SkeletonAssetChara != null)
					{
						// スケルトン再作成
						skelAnim.skeletonDataAsset = enemyData.SkeletonAssetChara;
						skelAnim.Initialize(false);

						#region Prefixの設定

						// モーションのプレフィックス設定
						if (string.IsNullOrEmpty(enemyData.CustomMotionPrefix))
						{
							// Without a custom prefix the prefix is the asset name minus
							// "_SkeletonData", e.g. "slime_SkeletonData" gives "slime";
							// GetFixMotionName and CreateDefaultPresetInfo read it.
							string skinName = enemyData.SkeletonAssetChara.name.Replace("_SkeletonData", string.Empty);
							motionPrefix = skinName;
						}
						else
						{
							// カスタムした値を使用する
							motionPrefix = string.Copy(enemyData.CustomMotionPrefix);
						}
						#endregion

						#region スケルトンユーティリティの初期化

						// ユーティリティが無い場合は生成する
						if (skelUtil == null)
						{
							// The utility and its bone hierarchy are spawned once; later skeleton
							// swaps keep the existing utility and rootTransform.
							skelUtil = rendererObject.AddComponent<Spine.Unity.SkeletonUtility>();
							skelUtil.skeletonRenderer = rendererObject.GetComponentInChildren<Spine.Unity.SkeletonRenderer>();
							spineHierarchyObj = skelUtil.SpawnRoot(Spine.Unity.SkeletonUtilityBone.Mode.Follow, true, true, true);
							rootTransform = skelUtil.GetBoneRoot();
						}
						#endregion
					}

					// エフェクト用スケルトン
					if (effectAnimation != null && enemyData.SkeletonAssetEffect != null)
					{
						// スケルトン再作成
						effectAnimation.skeletonDataAsset = enemyData.SkeletonAssetEffect;
						effectAnimation.Initialize(false);

						// モーション名の格納
						effectAnimationNameList.Clear();
						// Effect animation names are cached so PlayEffectAnimtion can test for a
						// matching "_ef" animation without querying the skeleton.
						Spine.ExposedList<Spine.Animation> animList = effectAnimation.Skeleton.Data.Animations;
						foreach (Spine.Animation anim in animList)
						{
							effectAnimationNameList.Add(anim.Name);
						}

						// エフェクト用のメッシュレンダラーを取っておく
						effectMeshRenderer = effectAnimation.GetComponent<MeshRenderer>();

						#region Spine用のシェーダーを再指定

						// When the resource manager serves cached asset bundles, every effect
						// material gets the "Spine/Skeleton" shader looked up again by name.
						if (Torteza.Resource.ResourceManager.IsUsedCacheAssetBundle())
						{
							foreach (var mat in effectMeshRenderer.sharedMaterials)
							{
								mat.shader = Shader.Find("Spine/Skeleton");
							}
						}
						#endregion
					}

					#region 属性テクスチャの設定

					// 属性テクスチャ
					string attrTexPath = enemyData.GetAttributeTexturePath();
					// isDone stays false from here until OnLoadAttributeTexture runs; IsDone lets
					// callers wait on that.
					if (!string.IsNullOrEmpty(attrTexPath))
					{
						// 読み込みだけ行っておく(Update処理にて使用される)
						isDone = false;
						// OnLoadAttributeTexture is the completion callback.
						attrTexLoader = Torteza.Resource.ResourceManager.LoadAssetFile(attrTexPath, null, OnLoadAttributeTexture, false, false);
					}
					else
					{
						// No attribute texture path means loading counts as complete at once.
						isDone = true;
					}
					#endregion
				}
			}
		}

		/// <summary>
		/// 読み込み済みか.
		/// </summary>
		/// <returns>trueで完了.</returns>
		public bool IsDone()
		{
			return isDone;
		}

		/// <summary>
		/// 属性テクスチャのロード完了時コールバック.
		/// </summary>
		/// <param name="isResult">取得結果.</param>
		/// <param name="doneLoader">ローダー.</param>
		private void OnLoadAttributeTexture(bool isResult, Torteza.Resource.AesBaseFileLoader doneLoader)
		{
			// isDone is set whether or not the load succeeded; on failure the original textures
			// stay.
			if (isResult)
			{
				// If skeleton materials are not ready yet, binding is deferred through
				// isBindAttrTexture, which UpdateBindAttributeTexture checks every frame.
				if (enemyData != null && skeletonMaterials != null)
				{
					BindAttributeTexture(doneLoader);
				}
				else
				{
					isBindAttrTexture = true;
				}
			}
			isDone = true;
		}

		/// <summary>
		/// 属性テクスチャのバインド.
		/// </summary>
		/// <param name="doneLoader">ロード完了したローダー.</param>
		private void BindAttributeTexture(Torteza.Resource.AesBaseFileLoader doneLoader)
		{
			// Only materials whose name starts with the skeleton name are swapped, each for a new
			// copy with the loaded image as main texture, so the source material is not modified;
			// unused assets are unloaded afterwards.
			foreach (Material mat in skeletonMaterials)
			{
				if (mat.name.StartsWith(enemyData.SkeletonName))
				{
					Material newMat = new Material(mat);
					// 属性テクスチャを設定
					newMat.mainTexture = doneLoader.GetImage() as Texture;
					ReplaceMaterialOne(mat, newMat, false);
				}
			}
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// モーションプレフィックスを反映させて取得.
		/// </summary>
		/// <param name="baseMotionName">ベースモーション名.</param>
		/// <returns>fixモーション名.</returns>
		public override string GetFixMotionName(string baseMotionName)
		{
			// Drops the first two underscore-separated parts and prepends motionPrefix, e.g.
			// prefix "slime" turns "m_fight_idle" into "slime_idle". A name with no underscore
			// stays whole, since IndexOf gives -1 and Substring(0) keeps it.
			string motionName = string.Copy(baseMotionName);
			if (string.IsNullOrEmpty(motionPrefix))
			{
				return motionName;
			}

			// 先頭から2つ分のプレフィックスを切り詰める
			int endCount = 2;
			for (int i = 0; i < endCount; i++)
			{
				// まずは、先頭に登場するプレフィックス名を切り落とす
				motionName = motionName.Substring(motionName.IndexOf("_") + 1);
			}

			// 次に、固有プレフィックスを再設定
			string retName = motionPrefix + "_" + motionName;
			return retName;
		}

		/// <summary>
		/// タップ時コールバックの設定.
		/// </summary>
		/// <param name="_tapCallback">コールバック.</param>
		public void SetTapCallback(Action<SpineEnemySprite> _tapCallback)
		{
			tapCallback = _tapCallback;
		}

		/// <summary>
		/// タップされた際の処理
		/// </summary>
		private void OnTapSprite()
		{
			// Tapping does nothing until SetTapCallback has supplied a callback.
			if (tapCallback != null)
			{
				tapCallback.Invoke(this);
			}
		}
		#endregion

		/// <summary>
		/// 更新処理のオーバーライド.
		/// </summary>
		protected override void UpdateState()
		{
			// The base update runs first; the switch then advances finished animations, and AI,
			// texture binding, combo and UI updates follow every frame.
			base.UpdateState();

			switch (state)
			{
				case State.Pop:
					// Pop ends with HP restored to max, undoing the zero HP set by PlayPopMotion;
					// PlayIdling then switches state to Idle.
					if (IsEndAction())
					{
						// アニメーションが停止したら待機アニメーションを再生
						// 念の為、HPを再設定する
						enemyData.CurrentHp = enemyData.MaxHp;
						PlayIdling();
					}
					break;
				case State.Damage: 
					if (IsEndAction())
					{
						// アニメーションが停止したら待機アニメーションを再生
						PlayIdling();
						state = State.Idle;
					}
					break;
				// Attacks only return to Idle here; no idle animation is started in this branch.
				case State.NormalAttack:
				case State.AllAttack:
					if (IsEndAction())
					{
						// アニメーションが停止したら待機状態に戻す
						state = State.Idle;
					}
					break;
				// When the death animation ends the AI is paused, body and shadow hidden, state
				// set to End (making IsDeadEnd true), the battle manager told and the UI removed.
				case State.Dead:
					if (IsEndAction())
					{
						// 消滅自体はここで処理する
						if (battleAi != null)
						{
							battleAi.Pause();
						}

						rendererObject.SetActive(false);
						if (shadowAttach != null)
						{
							shadowAttach.gameObject.SetActive(false);
						}
						state = State.End;
						SetActive(false);

						BattleManager battleManager = BattleManager.GetInstance();
						if (battleManager != null)
						{
							battleManager.OnDeadEnemy(this);
						}

						if (attachUi != null)
						{
							DetachBattleUI();
						}

					}
					break;
				case State.End:
					break;
			}

			// 戦闘AIの実行
			if (battleAi != null)
			{
				// The AI runs every frame whatever the state; ToWaitPlayerQte and the death branch
				// stop it through Pause.
				battleAi.Execute();
			}

			// 属性テクスチャのバインド
			UpdateBindAttributeTexture();

			// コンボ更新
			UpdateCombo();

			// UI更新
			UpdateUI();
		}

		/// <summary>
		/// 遅延ロードした属性テクスチャの常時更新処理.
		/// </summary>
		private void UpdateBindAttributeTexture()
		{
			// Retries a binding deferred by OnLoadAttributeTexture once the loader is done and
			// materials exist, then clears the flag so it binds only once.
			if (isBindAttrTexture && attrTexLoader != null && attrTexLoader.IsDone() && enemyData != null && skeletonMaterials != null)
			{
				BindAttributeTexture(attrTexLoader);
				isBindAttrTexture = false;
			}
		}

		/// <summary>
		/// コンボの更新処理.
		/// </summary>
		private void UpdateCombo()
		{
			// comboTime counts down from COMBO_INPUT_TIME (2.5 s), which each hit sets again; at
			// zero the combo count resets, so hits more than 2.5 s apart start a new combo.
			if (comboTime > 0)
			{
				comboTime -= Time.deltaTime;
				if (comboTime <= 0)
				{
					comboTime = 0;
					comboCount = 0;
				}
			}
		}

		/// <summary>
		/// UI更新処理.
		/// </summary>
		private void UpdateUI()
		{
			if (attachUi != null)
			{
				// ユニット外部でUIを追跡させる
				if (enemyData.ModelScaleType == EnemyData.SCALE_TYPE_SPECIAL)
				{
					// Lサイズの場合はエフェクトの座標の手前を指定する
					attachUi.transform.position = transform.position;
					Vector3 hitEffPos = GetHitEffectLocalPosition(false);
					hitEffPos.x -= 40;
					attachUi.transform.localPosition = hitEffPos;
				}
				else
				{
					attachUi.transform.position = transform.position;
				}

				// UI自身のスケール値を戻しておく
				attachUi.transform.localScale = Vector3.one;
			}
		}

		/// <summary>
		/// UIアタッチ.
		/// </summary>
		/// <param name="parentTf">親.</param>
		public void AttachBattleUI(Transform parentTf)
		{
			UnityEngine.Object ui;
			// SPECIAL scale loads the boss UI prefab; every other type loads the normal enemy UI.
			if (enemyData.ModelScaleType == EnemyData.SCALE_TYPE_SPECIAL)
			{
				// ボス用
				ui = Torteza.Resource.ResourceManager.LoadLocalPrefab("Prefabs/Scene/BattleScene/SpineBossAttachUI");
			}
			else
			{
				// 通常エネミー用
				ui = Torteza.Resource.ResourceManager.LoadLocalPrefab("Prefabs/Scene/BattleScene/SpineEnemyAttachUI");
			}
			GameObject attachObject = UnityEngine.Object.Instantiate(ui) as GameObject;
			attachObject.transform.parent = parentTf;
			attachUi = attachObject.GetComponent<SpineEnemyAttachUI>();
			if (attachUi != null)
			{
				// Links the UI back to this sprite and hands it the enemy data; UpdateUI then
				// keeps it positioned.
				attachUi.targetSprite = this;
				attachUi.SetEnemyData(enemyData);
			}
		}

		/// <summary>
		/// UIデタッチ.
		/// </summary>
		public void DetachBattleUI()
		{
			if (attachUi != null)
			{
				UnityEngine.Object.Destroy(attachUi.gameObject);
				attachUi = null;
			}
		}

		/// <summary>
		/// アタッチされているUIを取得する.
		/// </summary>
		/// <returns>アタッチされているUI.</returns>
		public SpineEnemyAttachUI GetAttachUI()
		{
			return attachUi;
		}

		/// <summary>
		/// キャラに追従する影.
		/// </summary>
		/// <param name="parentTf">親.</param>
		public void AttachShadow(Transform parentTf)
		{
			// Only one shadow is attached: NONE scale gets none, LARGE the large prefab, and SMALL
			// and SPECIAL the small one.
			if (shadowAttach == null)
			{
				// 影を付けないスケールタイプ
				if (enemyData.ModelScaleType == EnemyData.SCALE_TYPE_NONE)
				{
					return;
				}

				UnityEngine.Object shadow;
				if (enemyData.ModelScaleType == EnemyData.SCALE_TYPE_LARGE)
				{
					shadow = Torteza.Resource.ResourceManager.LoadLocalPrefab("Prefabs/Scene/Common/SpineEnemyShadowL");
				}
				else
				{
					shadow = Torteza.Resource.ResourceManager.LoadLocalPrefab("Prefabs/Scene/Common/SpineEnemyShadowS");
				}
				GameObject attachObject = UnityEngine.Object.Instantiate(shadow) as GameObject;
				attachObject.transform.parent = parentTf;
				shadowAttach = attachObject.GetComponent<SpineShadowAttach>();
				shadowAttach.TargetSprite = this;
			}
		}

		/// <summary>
		/// 影のデタッチ.
		/// </summary>
		public void DetachShadow()
		{
			if (shadowAttach != null)
			{
				UnityEngine.Object.Destroy(shadowAttach.gameObject);
				shadowAttach = null;
			}
		}

		/// <summary>
		/// 戦闘AIの開始.
		/// </summary>
		/// <param name="taregeSpriteTable">ターゲット候補リスト.</param>
		public void StartAi(System.Collections.IDictionary taregeSpriteTable)
		{
			// Relies on battleAi from Awake; the table is passed to the AI as its target
			// candidates.
			battleAi.Start(this, taregeSpriteTable);
		}

		/// <summary>
		/// アニメーションの再生処理.
		/// </summary>
		/// <param name="_name">アニメーション名.</param>
		/// <param name="_isLoop">ループさせるか.</param>
		/// <param name="_timeScale">アニメ再生に掛ける係数(再生速度倍率).</param>
		public override void PlayAnimation(string _name, bool _isLoop, float _timeScale = 1.0f)
		{
			// 敵本体のアニメーション
			base.PlayAnimation(_name, _isLoop, _timeScale);

			// エフェクト用アニメーションの再生
			// セットが飛ぶタイミングの都合上、直接セットはできないので、コルーチンで次のフレームに設定するようにする
			effectAnimation.AnimationName = string.Empty;
			// The effect name is cleared now, and the coroutine sets the matching effect one frame
			// later, after the body animation name has settled.
			StartCoroutine(PlayEffectAnimtion(_isLoop, _timeScale));
		}
		/// <summary>
		/// 本体と同名のエフェクトがあった場合に、それを再生する
		/// </summary>
		/// <param name="_isLoop">ループ再生をさせるか.</param>
		/// <param name="_timeScale">再生速度倍率.</param>
		private System.Collections.IEnumerator PlayEffectAnimtion(bool _isLoop, float _timeScale)
		{
			// 処理が走るまで1フレーム待つ
			yield return null;

			// Plays "<body animation>_ef" when the effect skeleton has it, e.g. "slime_idle_ef";
			// otherwise the effect object is hidden.
			if (effectAnimation != null && effectAnimation.skeletonDataAsset != null && !string.IsNullOrEmpty(playingAnimName))
			{
				// 本体アニメの名前 + 「_ef」をエフェクトのアニメ名として使用する
				string effectAnimName = playingAnimName + "_ef";
				if (effectAnimationNameList.Contains(effectAnimName))
				{
					effectObject.SetActive(true);
					effectAnimation.AnimationName = effectAnimName;
					effectAnimation.loop = _isLoop;
					effectAnimation.timeScale = _timeScale;
					
					// すぐに再生が開始されないので、Updateを指示しておく
					effectAnimation.Update(0);
					
					// イベントデリゲートを付け替える
					if (effectEventDel != null)
					{
						// The previous sound-event handler is removed before
						// GameManager.OnSpineEventSound is added again, so repeated plays don't
						// stack duplicate handlers.
						effectAnimation.state.Event -= this.effectEventDel;
						effectEventDel = null;
					}
					effectEventDel = GameManager.OnSpineEventSound;
					effectAnimation.state.Event += effectEventDel;
				}
				else
				{
					effectObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// 一時停止処理.
		/// </summary>
		public override void PauseMotion()
		{
			// Saves state so ResumeMotion can restore it; any state change made while paused is
			// overwritten on resume.
			base.PauseMotion();

			// 自身の状態をポーズ時退避値へ代入する
			pauseState = state;
		}

		/// <summary>
		/// 再開処理.
		/// </summary>
		public override void ResumeMotion()
		{
			base.ResumeMotion();

			// ポーズ時退避値をゲーム本体に反映させる
			if (pauseState != State.None)
			{
				// None marks that nothing is saved, so a resume without a prior pause leaves state
				// alone; the saved value is cleared after use.
				state = pauseState;
				pauseState = State.None;
			}
		}

		#region アニメーション再生

		/// <summary>
		/// 待機アニメーションの再生.
		/// </summary>
		/// <param name="withState">ステータスを連動させるか.</param>
		public override void PlayIdling(bool withState = true)
		{
			// アクティブになっていない場合は何もしない
			if (gameObject.activeSelf == false)
			{
				// Skipping inactive objects also keeps PlayAnimation from calling StartCoroutine,
				// which Unity refuses on an inactive GameObject.
				return;
			}

			// Idle always snaps the sprite back to its default position, undoing any offset.
			transform.localPosition = defaultLocalPos;
			PlayAnimation("m_fight_idle", true);
			if (withState)
			{
				state = State.Idle;
			}
		}

		/// <summary>
		/// 攻撃アニメーションの再生(対象はターゲットプレイヤーで設定されている).
		/// </summary>
		/// <param name="damage">ダメージ値.</param>
		/// <param name="autoAttackCount">行動回数.</param>
		/// <param name="isContinue">先頭で待機モーションから開始するか.</param>
		/// <param name="damageDelay">ダメージが返るまでの調整秒数.</param>
		public override void PlayNormalAttack(int damage = 0, int autoAttackCount = 0, bool isContinue = false, float damageDelay = 0)
		{
			if (targetPlayers.Count > 0)
			{
				// Only the first target in the dictionary's value order is attacked; its damage is
				// keyed by that target's position number.
				SpinePlayerSprite target = new List<SpinePlayerSprite>(targetPlayers.Values)[0];

				// 前のアクションが終了している場合のみ再生する
				if (controller == null || controller.IsEndAction())
				{
					// While a previous preset controller is still running, or the target cannot
					// receive attacks, neither animation nor state changes.
					if (target.CanReceivedAttack())
					{
						// プリセット用情報を作成
						Dictionary<string, object> playPresetInfo = CreateDefaultPresetInfo();

						Dictionary<int, int> damages = new Dictionary<int, int>();
						damages.Add(target.GetPlayerData().PositionNumber, damage);
						playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DAMAGE_ALL, damages);//まとめて代入する
						playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DELAY_DAMAGE_SECONDS, damageDelay);
						playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_AUTO_ATTACK_COUNT, autoAttackCount);

						controller = SpineAnimationPreset.Play(this, "enemy_attack_normal", playPresetInfo);
						// NormalAttack makes IsPlayingAttack true until UpdateState sees the
						// action end.
						state = State.NormalAttack;
					}
				}
			}
		}

		/// <summary>
		/// 全体攻撃アニメーション再生.
		/// </summary>
		public void PlayAllAttack(Dictionary<int, int> damages, float damageDelay = 0)
		{
			// With no damage table every current target gets 1 damage, keyed by position number.
			if (damages == null)
			{
				// 未設定時は代入しておく
				damages = new Dictionary<int, int>();
				foreach (KeyValuePair<int, SpinePlayerSprite> sp in targetPlayers)
				{
					damages.Add(sp.Key, 1);
				}
			}

			// No targets means no animation and no state change.
			if (targetPlayers.Count > 0)
			{
				Dictionary<string, object> playPresetInfo = CreateDefaultPresetInfo();
				playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DAMAGE_ALL, damages);
				playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DELAY_DAMAGE_SECONDS, damageDelay);

				controller = SpineAnimationPreset.Play(this, "enemy_attack_all", playPresetInfo);
				state = State.AllAttack;
			}
		}

		/// <summary>
		/// 小ダメージ.
		/// </summary>
		/// <param name="damage">ダメージ数.</param>
		/// <param name="delay">ダメージ反映に掛ける遅延値.</param>
		/// <param name="isCountUpCombo">コンボを加算するか.</param>
		public override void PlayDamageSmallMotion(int damage, float delay = 0f, bool isCountUpCombo = true)
		{
			Dictionary<string, object> playPresetInfo = CreateDefaultPresetInfo();
			playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DELAY_DAMAGE_SECONDS, delay);

			// Each call adds one to the combo and restarts the 2.5 s window, even for zero damage
			// or when isCountUpCombo is false; that flag only governs the battle manager
			// notification.
			if (enemyData != null)
			{
				// ダメージ時にコンボを加算させる
				comboCount++;

				// コンボの猶予時間をリセットする
				comboTime = COMBO_INPUT_TIME;

				BattleManager bm = BattleManager.GetInstance();
				// エミュレーターモード時のみダメージ計算を行う
				if (bm != null && bm.IsEmulatorMode)
				{
					// HP is reduced locally only in emulator mode and clamped at zero, e.g. 30 HP
					// taking 50 damage becomes 0 and takes the death branch below.
					int amout = enemyData.CurrentHp - damage;
					enemyData.CurrentHp = Mathf.Max(amout, 0);
				}

				// UIが設定されていれば、ダメージ値も表示させる
				if (attachUi != null)
				{
					// 別途ダメージUI再生
					attachUi.PlayDamage(damage);
				}

				// While alive, the damage reaction is skipped during an attack, so the attack
				// keeps its state.
				if (enemyData.CurrentHp > 0)
				{
					// 攻撃モーション再生中なら処理をスキップする
					if (IsPlayingAttack() == false)
					{
						// ダメージアニメーションを再生する
						controller = SpineAnimationPreset.Play(this, "enemy_damage", playPresetInfo);
						state = State.Damage;
					}
				}
				else
				{
					// 生存ルートとは別に倒れたルートのモーションを再生する
					controller = SpineAnimationPreset.Play(this, "enemy_damage_width_dead", playPresetInfo);
					// State goes straight to Dead; UpdateState finishes the removal when the
					// animation ends.
					enemyData.CurrentHp = 0;
					state = State.Dead;		// 倒れたステータスへ直接遷移する
				}

				// 1以上のダメージが入っている場合はコンボ.
				if (bm != null && damage > 0 && isCountUpCombo)
				{
					// Only positive damage with isCountUpCombo reports a combo to the battle
					// manager.
					bm.OnAddComboCount(this);
				}
			}
		}

		/// <summary>
		/// 小ダメージ(演出のみ行う.ダメージ反映は行わない).
		/// </summary>
		/// <param name="damage">ダメージ.</param>
		/// <param name="delay">ダメージ演出に掛ける遅延値.</param>
		public void PlayDamageSmallMotionOnly(int damage, float delay)
		{
			// Plays only the damage animation: no HP, combo, UI or state change, and nothing once
			// the enemy is in End state.
			if (enemyData != null)
			{
				//倒れている場合は再生しない
				if(!IsDeadEnd())
				{
					Dictionary<string, object> playPresetInfo = CreateDefaultPresetInfo();
					playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DELAY_DAMAGE_SECONDS, delay);

					controller = SpineAnimationPreset.Play(this, "enemy_damage", playPresetInfo);
				}

			}
		}

		/// <summary>
		/// ターゲットに対するHIT演出を再生.
		/// </summary>
		/// <param name="hitType">ヒットタイプ.</param>
		/// <param name="delay">HIT演出が開始するまでの遅延値.</param>
		public override void PlayHitEffectToTarget(Belredor.Battle.BattleManager.HitType hitType, float delay = 0)
		{
			// Any hit effect still playing blocks the new one entirely, including delayed ones.
			if (hitEffectSpriteList.Exists(s => s.IsPlayingAnimation()))
			{
				// エフェクト再生中の場合、新規の演出を入れない
				return;
			}

			if (delay > 0)
			{
				// With a delay the work is handed to _PlayHitEffectDelay.
				StartCoroutine(_PlayHitEffectDelay(hitType, delay));
			}
			else if (targetPlayers.Count > 0)
			{
				for (int i = 0; i < hitEffectSpriteList.Count; i++)
				{
					// Effect sprites are paired with targets by index i, which is used as the key
					// into targetPlayers; effect sprites beyond the target count are left alone.
					if (i < targetPlayers.Count)
					{
						SpineProductionSprite effectSprite = hitEffectSpriteList[i];
						effectSprite.transform.localPosition = targetPlayers[i].GetHitEffectLocalPosition(true);
						effectSprite.SetVisible(true);
						// エフェクト番号はヒットタイプで代用
						effectSprite.PlayAnimationAt((int)hitType, false);
					}
				}
			}
		}

		/// <summary>
		/// ダメージにより死亡したモーション.
		/// </summary>
		/// <param name="damage">ダメージ値.指定なし=-1.</param>
		public override void PlayDeadMotion(int damage = -1)
		{
			// Dead and End ignore the call so a death sequence isn't restarted; any other state
			// clears queued animations and plays the death preset.
			switch (state)
			{
				case State.Dead:
				case State.End:
					// 死亡演出再生中は何もしない.
					break;
				default:
					// アニメーションキューを消去する
					RemoveAnimationController();

					// 死亡演出を直接再生する
					Dictionary<string, object> playPresetInfo = CreateDefaultPresetInfo();
					if (damage > 0)
					{
						// Positive damage is shown after 1 s, keyed by this enemy's own position
						// number; the default -1 shows none.
						playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DELAY_DAMAGE_SECONDS, 1.0f);
						Dictionary<int, int> damages = new Dictionary<int, int>();
						damages.Add(enemyData.PositionNumber, damage);
						playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DAMAGE_ALL, damages);
					}
					controller = SpineAnimationPreset.Play(this, "enemy_damage_dead", playPresetInfo);
					state = State.Dead;
					break;

			}
		}

		/// <summary>
		/// 登場演出再生.
		/// </summary>
		public void PlayPopMotion()
		{
			// HP stays 0 during the pop animation, so IsDead is true and CanReceivedAttack false
			// until UpdateState restores max HP when it ends.
			enemyData.CurrentHp = 0;//HPを0にしておく

			Dictionary<string, object> playPresetInfo = CreateDefaultPresetInfo();

			// すぐに敵の行動が始まるため、演出をある程度時間を置く
			playPresetInfo.Add(SpineAnimationPreset.INFO_KEY_DELAY_SECONDS, "1.0");
			controller = SpineAnimationPreset.Play(this, "enemy_pop", playPresetInfo);
			state = State.Pop;
		}

		/// <summary>
		/// プレイヤーのQTE待機状態に入る.
		/// </summary>
		public void ToWaitPlayerQte()
		{
			// QTEに入ったらAI処理を止める
			if (battleAi != null)
			{
				// The AI is paused in every state, even Dead or End.
				battleAi.Pause();
			}

			switch (state)
			{
				case State.Dead:
				case State.End:
					// 死亡演出再生中は何もしない.
					break;
				default:
					// アニメーションキューを消去する
					RemoveAnimationController();
					// PlayIdling sets Idle first, and the next line then overrides it.
					PlayIdling();
					state = State.WaitPlayerQte;
					break;
			}
		}

		/// <summary>
		/// プレイヤーの秘奥義入力待ち.
		/// </summary>
		public void ToWaitPlayerSpecial()
		{
			// 死亡中は無視する
			if (IsDead() == false)
			{
				// アニメーションキューを消去する
				RemoveAnimationController();
				// Unlike ToWaitPlayerQte this checks HP through IsDead rather than the state, and
				// it does not pause the AI.
				PlayIdling();
				state = State.WaitPlayerSpecial;
			}
		}

		#endregion

		#region ステータス確認

		/// <summary>
		/// 死亡判定.hpが0以下の場合に返される.
		/// </summary>
		/// <returns>trueが死亡.</returns>
		public override bool IsDead()
		{
			// True from zero HP, which includes the pop phase; IsDeadEnd is true only once the
			// death animation has finished and state is End.
			if (enemyData != null && enemyData.CurrentHp <= 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 完全に死亡させているか.
		/// </summary>
		/// <returns>trueが死亡.</returns>
		public override bool IsDeadEnd()
		{
			if (state == State.End)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Spriteが攻撃演出か判定する.
		/// </summary>
		/// <returns>true=行動中/false=行動していない.</returns>
		public override bool IsPlayingAttack()
		{
			if (state == State.NormalAttack || state == State.AllAttack || state == State.SpecialAttack)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 攻撃を受ける状態にあるか.
		/// </summary>
		/// <returns>true=攻撃を受けられる.</returns>
		public override bool CanReceivedAttack()
		{
			// Needs HP above zero, a battle manager in Playing and a state of Idle, Damage or any
			// attack; Pop, both wait states, Dead, End and None refuse.
			if (enemyData.CurrentHp > 0)
			{
				BattleManager bm = BattleManager.GetInstance();
				if (bm == null || bm.GetState() != BattleManager.State.Playing)
				{
					// 戦闘がプレイ中でなければfalse
					return false;
				}

				switch (state)
				{
					case State.Idle:
					case State.Damage:
					case State.NormalAttack:
					case State.AllAttack:
					case State.SpecialAttack:
					{
						// 攻撃を受けられる状態
						return true;
					}
					default:
					{
						return false;
					}
				}
			}

			return false;
		}

		#endregion

		#region プライベートメソッド(他クラスへ渡さない))
		/// <summary>
		/// デフォルトのアニメプリセット用情報を作成する.
		/// </summary>
		/// <returns>アニメプリセット用情報.</returns>
		protected override Dictionary<string, object> CreateDefaultPresetInfo()
		{
			// Every preset gets the default position and this sprite; the target table and custom
			// prefix are added when present, and callers add damage and delay keys to the returned
			// table.
			Dictionary<string, object> retTable = new Dictionary<string, object>();
			retTable.Add(SpineAnimationPreset.INFO_KEY_DEFAULT_POSITION, defaultLocalPos);
			retTable.Add(SpineAnimationPreset.INFO_KEY_MYSELF_SPRITE, this);
			if (targetPlayers != null)
			{
				retTable.Add(SpineAnimationPreset.INFO_KEY_TARGET_SPRITE, targetPlayers);
			}
			if (!string.IsNullOrEmpty(motionPrefix))
			{
				retTable.Add(SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX, motionPrefix);
			}
			return retTable;
		}

        #endregion

        /// <summary>
        /// 不可視に設定
        /// </summary>
        public void Invisible()
		{
			// Same hiding as the death branch of UpdateState but immediate, without pausing the AI
			// or notifying the battle manager.
			rendererObject.SetActive(false);
			if (shadowAttach != null)
			{
				shadowAttach.gameObject.SetActive(false);
			}
			state = State.End;
			SetActive(false);
			if (attachUi != null)
			{
				DetachBattleUI();
			}
		}
    }
}
