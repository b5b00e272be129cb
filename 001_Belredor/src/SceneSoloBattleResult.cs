/*
 * Solo battle result screen. The return button stays hidden while results are set. When the base
 * result presentation ends, it is shown with a short scale-up, after which a scale component on
 * closeToNextButton is enabled. The back key works only while that button is active: it closes the
 * battle socket, removes this scene as an observer and fades out to the battle select scene.
 */
using UnityEngine;
using MiniJSON;
using Web;
using Torteza;
using Torteza.Net;

/// <summary>
/// ソロ用バトルリザルト画面
/// </summary>
public class SceneSoloBattleResult : SceneBaseBattleResult
{
	#region variables

	/// <summary> 次へ遷移ボタン </summary>
	[SerializeField] private UISprite toBattleSelectButton = null;

	#endregion

	#region referense methods

	/// <summary>
	/// リザルト情報のセット
	/// </summary>
	protected override void SetResultInfo()
	{
		// リザルト情報のセット
		base.SetResultInfo();
		
		// ボタンの初期表示非表示
		if (toBattleSelectButton != null)
		{
			// Hidden until OnEndResultView runs, and OnBackKey checks activeSelf, so the back key
			// does nothing during the result presentation.
			toBattleSelectButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// リザルト獲得演出終了イベント（※バトルリザルトから呼ばれるイベント）
	/// </summary>
	protected override void OnEndResultView()
	{
		// 親クラスの処理
		base.OnEndResultView();

		// ボタン表示開始
		ShowButtons();
	}

	/// <summary>
	/// 端末の戻るボタンを押した時のアクション
	/// </summary>
	public override void OnBackKey()
	{
		// 画面有効チェック
		if (toBattleSelectButton != null &&
		    toBattleSelectButton.gameObject.activeSelf)
		{
			// バトル選択画面へ戻る
			OnClickBattleSelect();
		}
	}

	#endregion


	#region method

	/// <summary>
	/// ボタン表示開始
	/// </summary>
	private void ShowButtons()
	{
		// Activation must come before the tween so the scale-up is visible.
		toBattleSelectButton.gameObject.SetActive(true);
		// Starting from zero scale makes iTween grow the button from invisible to full size over
		// 0.1 seconds.
		toBattleSelectButton.transform.localScale = Vector3.zero;
		// iTween calls OnCompleteShowButtons by name on this gameObject when the tween ends, so
		// renaming that method silently drops the callback.
		iTween.ScaleTo(toBattleSelectButton.gameObject, iTween.Hash("x", 1, "y", 1, "z", 1,
		                                                            "time", 0.1f, "islocal", true, "oncomplete", "OnCompleteShowButtons", "oncompletetarget", gameObject));
		// The state changes as soon as the tween starts, not when it completes.
		state = State.WaitNext;
	}

	/// <summary>
	/// ボタン表示完了時の処理
	/// </summary>
	private void OnCompleteShowButtons()
	{
		if (closeToNextButton != null)
		{
			// The button scale component is switched on only after the tween, and only if the
			// object has one.
			Belredor.Gui.OmNguiButtonScale button = closeToNextButton.GetComponent<Belredor.Gui.OmNguiButtonScale>();
			if (button != null)
			{
				button.enabled = true;
			}
		}
	}

	/// <summary>
	/// バトル選択画面へ戻る
	/// </summary>
	public void OnClickBattleSelect()
	{
		// クエスト用ソケット切断
		Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
		// Removing the observer after closing stops this scene from getting further socket
		// notifications once it is left.
		Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
		
		// バトル選択画面へ戻る
		GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.BlackOut, 0.5f);
	}
	
	/// <summary>
	/// バトル再挑戦
	/// </summary>
	public void OnClickBattleRetry()
	{
		// クエスト用ソケット切断
		Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
		// Performs the same three steps as OnClickBattleSelect.
		Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
		
		// バトル選択画面へ戻る
		GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.BlackOut, 0.5f);
	}
		
	#endregion
}
