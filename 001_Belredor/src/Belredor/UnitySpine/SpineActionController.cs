/// <summary>
/// 状態遷移制御
/// </summary>
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Sprite制御
namespace  Belredor.UnitySpine {
	// ベーシックなアクションクラス
	public class SpineActionController : MonoBehaviour {
		// アクションに渡す辞書データ
		private IDictionary actionInfo;
		/// <summary>
		/// Actions run one at a time in list order; executeIndex points at the current one and is
		/// -1 when idle or finished.
		/// </summary>
		private List<SpineBaseAction> actionList;
		private string actionName = string.Empty;
		

		// 実行中のアクションインデックス
		public int executeIndex = -1;
		
		/// <summary>
		/// True while the current action's Start has yet to run; the next Update calls it before
		/// that action's first Execute.
		/// </summary>
		private bool isStartAction;
		
		/// <summary>
		/// Each callback fires at most once and is then cleared, so a caller must set it again for
		/// the next run.
		/// </summary>
		public Action<string,int> CallbackInterruptAction;
		public Action<string> CallbackCancelAction;

		#region Public Method
		public SpineActionController() {
		}
		
		//==================================================
		// アクションのリストを割り当て
		//==================================================
		public void SetActionList(string _actionName, List<SpineBaseAction> _actionList) {
			// Starting at 0 makes the first action current on the next Update.
			actionName = _actionName;
			actionList = _actionList;
			executeIndex = 0;
		}
		
		//==================================================
		// アクションの辞書を割り当て
		//==================================================
		public void SetActionInfo( IDictionary _actionInfo ) {
			actionInfo = _actionInfo;
		}
		
		public void CancelAction() {
			// Lets the current action finish, then stops the list instead of advancing.
			isCanceled = true;
		}
		
		public void EndAction() {
			// Stopping tweens keeps pending iTween callbacks from reaching an action after the
			// list has ended.
			iTween.Stop( this.gameObject );
			executeIndex = -1;
		}
		
		public bool IsEndAction() {
			return executeIndex < 0;
		}
		
		public bool IsInterruptedAction() {
			return isInterrupted;
		}
		
		public bool IsCanceledAction()
		{
			return isCanceled;
		}
		#endregion
		
		#region Receiver Action
		/// <summary>
		/// iTween-based actions aim their callbacks at this game object, and these receivers
		/// forward them to the current action.
		/// </summary>
		public void OnUpdteValueFloatiTween( float val ) {
			SpineBaseAction action = GetCurrentAction();
			if (action != null) {
				action.OnUpdteValueFloatiTween(val);
			}
		}
		
		public void OnCompleteiTween() {
			SpineBaseAction action = GetCurrentAction();
			if (action != null) {
				action.OnCompleteiTween();
			}
		}
		
		//==================================================
		// 通常攻撃コンボ用入力
		//==================================================
		public void OnComboInputNormalAttack() {
			SpineBaseAction action = GetCurrentAction();
			if (action != null) {
				PlayerInput input = new PlayerInput( PlayerInput.NORMAL );
				action.OnActionInput(input);
				// Counted only while a normal attack is current.
				if ( action.type == SpineBaseAction.Type.NormalAttack ) {
					// 通常攻撃タイプならコンボカウントアップ
					comboInputCount ++;
				}
			}
		}
		#endregion
		
		#region Update/Execute MonoBehaviour
		void Start () {
			isStartAction = true;
		}
		public int comboInputCount = 0;
		bool isInterrupted = false;
		bool isCanceled = false;

		void Update () {
			SpineBaseAction action = GetCurrentAction();
			if (action != null) {
				if ( isStartAction ) {
					// Each new action consumes one stored combo input and receives the rest in the
					// info.
					if ( comboInputCount > 0 ) {
						comboInputCount -= 1;
					}
					if ( actionInfo.Contains ( SpineAnimationPreset.INFO_KEY_COMBO_INPUT_COUNT ) ) {
						// The old entry is removed first because IDictionary.Add throws when the
						// key already exists.
						actionInfo.Remove (SpineAnimationPreset.INFO_KEY_COMBO_INPUT_COUNT);
					}
						actionInfo.Add ( SpineAnimationPreset.INFO_KEY_COMBO_INPUT_COUNT, comboInputCount );
					// 開始処理
					action.Start( gameObject, actionInfo );
					isStartAction = false;
				}
				// 更新
				action.Execute();
				
				// 中断書けの強制的な終了
				if (action.isInterruptAction == true) {
					// An interrupt ends the whole list at once and reports the action name with 0.
					executeIndex = -1;
					comboInputCount = 0;
					isInterrupted = true;
					if (CallbackInterruptAction != null ) {
						isCanceled = false;

						CallbackInterruptAction(actionName, 0);
						CallbackInterruptAction = null;
					}
				} else if (action.isCancelAction == true) {
					// A cancel also ends the whole list at once, but through the cancel callback.
					executeIndex = -1;
					comboInputCount = 0;
					if (CallbackCancelAction != null) {
						isCanceled = true;
						
						CallbackCancelAction(actionName);
						CallbackCancelAction = null;
					}
				} else if (action.isEndAction == true) {
					// 次のアクションへ
					executeIndex ++;
					// アクションのキャンセルが指示されていたか最後のアクションならアクション終了
					if ( this.isCanceled || executeIndex >= actionList.Count) {
						executeIndex = -1;
						comboInputCount = 0;
					} else {
						isStartAction = true;
					}
				}
			}
		}
		#endregion
		
		#region Private Method
		/// <summary>
		/// Returns null when no list is set or the index is out of range, which makes Update do
		/// nothing.
		/// </summary>
		private SpineBaseAction GetCurrentAction() {
			if ( actionList != null && actionList.Count > 0 &&
				executeIndex >= 0 && executeIndex < actionList.Count ) {
				return actionList[executeIndex];
			}
			return null;
		}
		#endregion
	}
}
