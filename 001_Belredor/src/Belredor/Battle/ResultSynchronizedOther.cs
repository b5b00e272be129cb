/*
 * Shows a panel listing synchro pairs other than the player's own, sliding it in from the right
 * and back out. SetBattleResultData must be called before Open. Open picks the Find layout when
 * the result data reports an achieved other synchro, and the None layout otherwise, then fills a
 * stacked list of pair rows. For Find it also starts two avatar requests, which Update polls each
 * frame to build both Spine sprites and play their motion once both avatars are ready. isPlaying
 * locks visibility changes and hides the back buttons while a slide tween runs, and
 * OnCompleteClose reports the close through CallbackBack.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Torteza;
using Torteza.Resource;
using MiniJSON;
using Belredor.Data;
using Belredor.UnitySpine;
using Torteza.Net;
using Web;

namespace Belredor.Battle
{
	/// <summary>
	/// シンクロ結果UI(他シンクロ)
	/// </summary>
	public class ResultSynchronizedOther : MonoBehaviour
	{
		/// <summary>
		/// Local x the panel sits at when off screen; the open tween moves from here to 0, and the
		/// close tween moves from 0 back to here.
		/// </summary>
		private const float	MOVE_RIGHT_POS_X = 960f;
		private const float MOVE_SECONDS = 0.5f;
		private const float FIND_SPINE_SCALE = 1.5f;
		/// <summary>
		/// Vertical step between rows in CreateOtherPairViewList.
		/// </summary>
		private const float PAIR_VIEW_HEIGHT = 110f;
		private const string SPINE_MOTION = "common_synchroresult_2_w";

		/// <summary>
		/// Invoked from OnCompleteClose after the close slide finishes and the panel has been
		/// hidden.
		/// </summary>
		public System.Action CallbackBack;

		[SerializeField] private GameObject	findRootObj = null;
		[SerializeField] private UIButton	findBackButton = null;
		[SerializeField] private Transform	findLeftSpineRoot = null;
		[SerializeField] private Transform	findRightSpineRoot = null;
		[SerializeField] private ResultSynchronizedPairView findPairView = null;
		[SerializeField] private Transform 	findOtherPairViewRoot = null;

		[SerializeField] private GameObject noneRootObj = null;
		[SerializeField] private UIButton	noneBackButton = null;
		[SerializeField] private Transform 	noneOtherPairViewRoot = null;

		[SerializeField] private GameObject	frendRootObj = null;
		[SerializeField] private UIButton	frendBackButton = null;
		[SerializeField] private Transform	frendOtherPairViewRoot = null;

		/// <summary>
		/// True while an open or close tween runs. SetVisible and both Play*Animation methods
		/// return early while it is set, and only the iTween completion callbacks clear it.
		/// </summary>
		private bool isPlaying = false;
		private BattleResultData resultData = null;

		private SpinePlayerSprite findLeftSprite = null;
		private SpinePlayerSprite findRightSprite = null;

		/// <summary>
		/// Pending avatar requests for the two characters of the found pair. Each is non-null while
		/// in flight and is set back to null by ProcessLeftApi or ProcessRightApi once the request
		/// is done, whatever its outcome.
		/// </summary>
		private ApiConnect leftCaharaApi  = null;
		private ApiConnect rightCaharaApi = null;

		/// <summary>
		/// Set once both sprites have been revealed, so Update runs that block a single time.
		/// </summary>
		private bool isDoneSpine = false;

		private BattleResultData.SynchroResult findSynchroResult = null;

		public enum Type
		{
			Find = 0,
			Frend,
			None,
		}

		public void SetBattleResultData( BattleResultData _resultData )
		{
			resultData = _resultData;
		}

		public void Open( bool isFrend = false )
		{
			// Without result data Open does nothing, and the panel stays in its current state.
			if ( resultData != null )
			{
				findSynchroResult = resultData.GetAchievedOtherSynchronized();
				if ( findSynchroResult != null )
				{
					string leftCharId, rightCharId;
					findSynchroResult.GetPairCharacterIds( out leftCharId, out rightCharId, false );

					// A request is started only when none is pending for that side, so a second
					// Open while one is in flight sends no duplicate.
					if ( leftCaharaApi == null )
					{
						leftCaharaApi = new ApiConnect();
						leftCaharaApi.Init( ApiUrl.API_ID.AVATAR_CACHE_INFO, true );
						leftCaharaApi.AddPostParam( "character_id", leftCharId );
						leftCaharaApi.Start( true, true );
					}
					if ( rightCaharaApi == null )
					{
						rightCaharaApi = new ApiConnect();
						rightCaharaApi.Init( ApiUrl.API_ID.AVATAR_CACHE_INFO, true );
						rightCaharaApi.AddPostParam( "character_id", rightCharId );
						rightCaharaApi.Start( true, true );
					}

					findPairView.SetPairData( findSynchroResult );
					// The found pair gets its own view and is passed as ignoreResult, so the list
					// below does not repeat it.
					CreateOtherPairViewList( findOtherPairViewRoot, findSynchroResult );
					SetVisible( Type.Find, true );
				}
				else
				{
					// There is no found pair to exclude here; only the player's propose and friend
					// targets are left out.
					CreateOtherPairViewList( noneOtherPairViewRoot, null );
					SetVisible( Type.None, true );
				}
			}
		}

		public void SetVisible( Type _type, bool _visible )
		{
			// Requests that arrive mid-slide are dropped entirely, including the activation of
			// this object.
			if ( isPlaying )
			{
				return;
			}

			this.gameObject.SetActive( _visible );

			switch( _type )
			{
			case Type.Find:
				this.findRootObj.SetActive( _visible );
				this.noneRootObj.SetActive( false );
				this.frendRootObj.SetActive( false );
				break;
			
			case Type.Frend:
				this.frendRootObj.SetActive( _visible );
				this.findRootObj.SetActive( false );
				this.noneRootObj.SetActive( false );
				break;
			case Type.None:
				this.findRootObj.SetActive( false );
				this.noneRootObj.SetActive( _visible );
				this.frendRootObj.SetActive( false );
				break;
			}

			// Only showing triggers the slide-in; hiding takes effect immediately.
			if (_visible) PlayOpenAnimation();
		}

		private void PlayOpenAnimation()
		{
			if ( this.isPlaying )
			{
				return;
			}

			// Snapping to the off-screen x first makes every slide-in start from the right edge.
			this.transform.localPosition = new Vector3( MOVE_RIGHT_POS_X, 0f, 0f );
			// iTween calls OnCompleteOpen by name on this GameObject when the 0.5 second ease-out
			// ends. That callback is what clears isPlaying, so renaming the method would leave the
			// panel locked.
			iTween.MoveTo( this.gameObject, iTween.Hash(
									"x", 0f,
									"islocal", true,
									"easetype", "easeOutQuad",
									"time",  MOVE_SECONDS,
									"oncomplete", "OnCompleteOpen",
									"oncompletetarget", this.gameObject
									) );
			this.isPlaying = true;
			// Back buttons stay hidden until the slide ends, so a close cannot start mid-tween.
			SetEnabledBackButton( false );
		}

		private void PlayCloseAnimation()
		{
			if ( this.isPlaying )
			{
				return;
			}

			this.transform.localPosition = Vector3.zero;
			// Mirror of the open tween, ending in OnCompleteClose.
			iTween.MoveTo( this.gameObject, iTween.Hash(
									"x", MOVE_RIGHT_POS_X,
									"islocal", true,
									"easetype", "easeOutQuad",
									"time",  MOVE_SECONDS,
									"oncomplete", "OnCompleteClose",
									"oncompletetarget", this.gameObject
									) );
			this.isPlaying = true;
			SetEnabledBackButton( false );
		}

		public void OnBack()
		{
			PlayCloseAnimation();
		}

		public void OnCompleteOpen()
		{
			this.isPlaying = false;
			SetEnabledBackButton( true );
		}

		public void OnCompleteClose()
		{
			// isPlaying must be cleared before SetVisible, or its early return would leave the
			// panel shown.
			this.isPlaying = false;
			SetEnabledBackButton( true );
			// Type.None with false deactivates this object and all three roots.
			this.SetVisible( Type.None, false );
			if ( this.CallbackBack != null )
			{
				this.CallbackBack();
			}
		}

		private void SetEnabledBackButton( bool _enabled )
		{
			this.findBackButton.gameObject.SetActive( _enabled );
			this.noneBackButton.gameObject.SetActive( _enabled );
			this.frendBackButton.gameObject.SetActive( _enabled );
		}

		// 成立シンクロ以外一覧表示
		private void CreateOtherPairViewList( Transform tf, BattleResultData.SynchroResult ignoreResult )
		{
			var synchroResultList = resultData.GetSynchronizedResultList();
			var proposeResult = resultData.GetMyselfProposeTargetResult();
			var frendResult = resultData.GetMyselfFrendTargetResult();

			// Rows stack downward from y = 0: the first kept result sits at 0, the second at -110
			// and the third at -220. Skipped results leave no gap.
			float py = 0f;
			foreach ( var result in synchroResultList )
			{
				// 成立シンクロ,申請してきたシンクロ,申請したシンクロを含めない
				if ( result != ignoreResult && result != proposeResult && result != frendResult )
				{
					// The row prefab is loaded and instantiated once per kept result, then
					// parented under tf with unit scale.
					var prefabObj = ResourceManager.LoadLocalPrefab( "Prefabs/Scene/MultiBattleResult/PairSynchroView" );
					var obj = MonoBehaviour.Instantiate( prefabObj ) as GameObject;
					obj.transform.parent = tf;
					obj.transform.localPosition = new Vector3( 0f, py, 0f );
					obj.transform.localScale = Vector3.one;
					var pairView = obj.GetComponent<ResultSynchronizedPairView>();
					pairView.SetPairData( result );

					py -= PAIR_VIEW_HEIGHT;
				}
			}
		}

		private void Start()
		{
		}

		private void ProcessLeftApi()
		{
			// Polled every frame from Update; the body runs once, when the request reports done.
			if ( leftCaharaApi != null && leftCaharaApi.IsDone )
			{
				// On failure no sprite is created, so findLeftSprite stays null and Update never
				// plays the pair motion.
				if ( leftCaharaApi.State == ApiConnect.STATE_SUCCESS )
				{
					var data = new PlayerData();
					var body = Json.Deserialize( leftCaharaApi.ResponseJson ) as IDictionary;
					data.Parse( body );

					// The sprite starts on layer 0 and hidden while its avatar loads; Update later
					// raises it to layer 2 and shows it.
					findLeftSprite = SpinePlayerSprite.Create( data, findLeftSpineRoot );
					findLeftSprite.gameObject.SetActive( true );
					findLeftSprite.Layer = 0;

					findLeftSprite.transform.localScale = new Vector3( FIND_SPINE_SCALE, FIND_SPINE_SCALE, FIND_SPINE_SCALE );

					findLeftSprite.LoadCommonSkeletonData();
					findLeftSprite.SetVisibleWeapon( false );
					findLeftSprite.SetVisible( false );
				}
				// Clearing the request marks this side as handled, whether it succeeded or not.
				leftCaharaApi = null;
			}
		}

		private void ProcessRightApi()
		{
			// Same handling as ProcessLeftApi, for the right character.
			if ( rightCaharaApi != null && rightCaharaApi.IsDone )
			{
				if ( rightCaharaApi.State == ApiConnect.STATE_SUCCESS )
				{
					var data = new PlayerData();
					var body = Json.Deserialize( rightCaharaApi.ResponseJson ) as IDictionary;
					data.Parse( body );

					findRightSprite = SpinePlayerSprite.Create( data, findRightSpineRoot );
					findRightSprite.gameObject.SetActive( true );
					findRightSprite.Layer = 0;

					findRightSprite.transform.localScale = new Vector3( FIND_SPINE_SCALE, FIND_SPINE_SCALE, FIND_SPINE_SCALE );

					findRightSprite.LoadCommonSkeletonData();
					findRightSprite.SetVisibleWeapon( false );
					findRightSprite.SetVisible( false );
				}
				rightCaharaApi = null;
			}
		}

		private void Update()
		{
			ProcessLeftApi();
			ProcessRightApi();

			// Runs on the first frame where both sprites exist and both report their avatars as
			// loaded, so the two characters appear and start SPINE_MOTION together.
			if ( !isDoneSpine
					&& findLeftSprite != null && findRightSprite != null
					&& findLeftSprite.IsDoneAvatar() && findRightSprite.IsDoneAvatar()
			   )
			{
				findLeftSprite.Layer = 2;
				findLeftSprite.SetVisible( true );
				findLeftSprite.PlayAnimation( SPINE_MOTION, false, 1f );

				findRightSprite.Layer = 2;
				findRightSprite.SetVisible( true );
				findRightSprite.PlayAnimation( SPINE_MOTION, false, 1f );

				// On low-spec devices, assets no longer referenced are released after the avatar
				// loading.
				if ( AppConfig.isLowSpec )
				{
					Resources.UnloadUnusedAssets();
				}

				isDoneSpine = true;
			}
		}
	}
}
