/*
 * Chooses which of three synchro result panels to show for a battle result, and forwards button
 * state, back-key handling and the propose action to them. The propose panel takes priority over
 * the friend panel, which takes priority over the none panel. The friend panel is optional and
 * null-checked everywhere, while setting result data assumes the find and none panels are
 * assigned.
 */
using System;
using UnityEngine;
using Belredor.Data;
using Torteza;
using Torteza.Net;

namespace Belredor.Battle
{
	/// <summary>
	/// シンクロ結果UI
	/// </summary>
	public class ResultSynchronizedUI : MonoBehaviour
	{
		/// <summary>
		/// Invoked by OnProposeToOther when set; if left null, a propose press does nothing here.
		/// </summary>
		public System.Action callbackPropose = null;

		[SerializeField] private ResultSynchronizedFind findComponent = null;
		[SerializeField] private ResultSynchronizedNone noneComponent = null;
		[SerializeField] private ResultSynchronizedFrend frendComponent = null;
		public GameObject noneTargetObj = null;

		/// <summary>
		/// バトル結果からUIを設定します
		/// </summary>
		public void SetBattleResultData( BattleResultData resultData, bool isTutorial = false )
		{
			// Each branch shows its panel before handing it the result data, and hides the other
			// two.
			if ( resultData.HasProposeInfo() )
			{
				findComponent.SetVisible( true );
				findComponent.SetBattleResultData( resultData, isTutorial );
				noneComponent.SetVisible( false );
				if ( frendComponent != null )
				{
					frendComponent.SetVisible( false );
				}
			}
			else if ( resultData.HasFrendInfo() )
			{
				// If no friend panel is assigned, this branch leaves all three panels hidden.
				if ( frendComponent != null )
				{
					frendComponent.SetVisible( true );
					frendComponent.SetBattleResultData( resultData, isTutorial );
				}
				findComponent.SetVisible( false );
				noneComponent.SetVisible( false );
			}
			else
			{
				if(frendComponent != null)
				{
					frendComponent.SetVisible( false );
				}
				findComponent.SetVisible( false );
				noneComponent.SetVisible( true );
				noneComponent.SetBattleResultData( resultData, isTutorial );
			}
		}

		/// <summary>
		/// 申請ボタンを活性化します。
		/// </summary>
		public void EnablePropose()
		{
			if ( findComponent != null )
			{
				findComponent.EnabledProposeButton();
			}
		}

		/// <summary>
		/// 申請ボタンを非活性化します。
		/// </summary>
		public void DisablePropose()
		{
			if ( findComponent != null )
			{
				findComponent.DisableProposeButton();
			}
		}


		/// <summary>
		/// 発見時_その他の結果ボタンを非活性にする
		/// </summary>
		public void DisableOtherResultForFind()
		{
			if( findComponent != null )
			{
				findComponent.DisableOtherResultButton();
			}
		}

		/// <summary>
		/// その他の結果表示中はtrue.
		/// </summary>
		public bool IsDispOther()
		{
			bool isOpen = false;
			// Only the first active panel, checked in the order find, friend, none, is asked.
			// activeSelf reads the panel's own flag, not its parents'. Returns false when no panel
			// is active.
			if ( findComponent != null && findComponent.gameObject.activeSelf )
			{
				isOpen = findComponent.IsDispOther();
			}
			else if ( frendComponent != null && frendComponent.gameObject.activeSelf )
			{
				isOpen = frendComponent.IsDispOther();
			}
			else if ( noneComponent != null && noneComponent.gameObject.activeSelf )
			{
				isOpen = noneComponent.IsDispOther();
			}
			return isOpen;
		}

		/// <summary>
		/// 他結果表示を閉じる
		/// </summary>
		public void OtherBackKey()
		{
			// Routed to the same panel that IsDispOther would ask.
			if ( findComponent != null && findComponent.gameObject.activeSelf )
			{
				findComponent.OtherBackKey();
			}
			else if ( frendComponent != null && frendComponent.gameObject.activeSelf )
			{
				frendComponent.OtherBackKey();
			}
			else if ( noneComponent != null && noneComponent.gameObject.activeSelf )
			{
				noneComponent.OtherBackKey();
			}
		}

		public bool IsFindMarkAnimationEnd()
		{
			// Reads the find panel directly, so findComponent must be assigned.
			return findComponent.isFindMarkAnimationEnd;
		}

		// 発見パネル.申請ボタンが押された
		public void OnProposeToOther()
		{
			if ( callbackPropose != null )
			{
				callbackPropose();
			}
		}

		private void Update()
		{
		}
	}

}
