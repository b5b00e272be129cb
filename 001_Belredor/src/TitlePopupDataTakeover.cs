/*
 * Manages the takeover dialogs: one OmModalDialog per Popup value, indexed by the enum's integer,
 * with nowPopup recording the open one, or END for none. OnBtnData logs in behind the indicator,
 * then opens the explanation popup if the account has user data, or the no-data dialog otherwise.
 * The On handlers each open or close a single popup. SceneTitle's takeover API calls open their
 * result popups through OpenPopup and ClosePopup. The back key acts only when the current dialog
 * allows it, then returns to the select popup, to code input or to no popup, or reloads the title
 * scene from the completion popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TitlePopupDataTakeover : MonoBehaviour
{
	/// <summary>
	/// Needs ten entries in enum order, EXPLANATION through CODE_INPUT_ERROR; END has no entry.
	/// </summary>
	[SerializeField]	OmModalDialog[]					PopupList;
	[SerializeField]	Popup							nowPopup = Popup.END;

	[SerializeField]	OmModalDialog ErrorNoneData; 

	public enum Popup
	{
		EXPLANATION,
		TAKEOVER_SELECT,
		SECRET_CODE_JUDGE,
		SECRET_CODE,
		SECRET_CODE_ERROR,
		CODE_INPUT,
		CONFILRMATION,
		COMPLET,
		COMPLET_ERROR,
		CODE_INPUT_ERROR,
		END,
	}


	public void OnBtnData()
	{
        // Set before the login wait, so isOpenPopup already reports true and SceneTitle routes the
        // back key here while the indicator is up.
        nowPopup = Popup.EXPLANATION;
        StartCoroutine(OnBtnDataCoroutine());
    }

    private IEnumerator OnBtnDataCoroutine()
    {
        GameManager.OpenIndicator();

        // ログイン
        Account.Controller.StartLogin(false);
        while (!Account.Controller.IsLogon())
        {
            yield return null;
        }

        // 引き継ぎ情報あるか判定
        if (Account.Controller.IsFoundUserData)
        {
            OpenPopup(Popup.EXPLANATION);
        }
        else
        {
            this.ErrorNoneData.OpenDefault(null);
            // Reset because the explanation popup was never opened.
            nowPopup = Popup.END;
        }

        GameManager.CloseIndicator();
        yield break;
    }



	// 引き継ぎ内容ポップアップを開く
	public void OnOpenExplanation()
	{
		OpenPopup( Popup.EXPLANATION );

	}

	// 引き継ぎ確認ポップアップを開く
	public void OnOpenTakeoverSelect()
	{
		OpenPopup( Popup.TAKEOVER_SELECT );
	}

	// 引き継ぎ用紙に記入してくださいポップアップを開く
	public void OnOpenSecretCode()
	{
		OpenPopup( Popup.SECRET_CODE );	
	}

	// パスワード入力して判定
	public void OnOpenSecretCodeJudge()
	{
		OpenPopup( Popup.SECRET_CODE_JUDGE );
	}

	// パスワードが一致しませんでしたポップアップを開く
	public void OnOpenSecretCodeError()
	{
		OpenPopup( Popup.SECRET_CODE_ERROR );	
	}

	// 引き継ぎコードのご入力ポップアップを開く
	public void OnOpenCodeInput()
	{
		OpenPopup( Popup.CODE_INPUT );	
	}

	// 確認用引き継ぎボップポップアップを開く
	public void OnOpenConfirmation()
	{
		OpenPopup( Popup.CONFILRMATION );	
	}

	// 引き継ぎ完了ポップアップを開く
	public void OnOpenComplet()
	{
		OpenPopup( Popup.COMPLET );	
	}

	// 引き継ぎ完了(失敗)ポップアップを開く
	public void OnOpenCompletError()
	{
		OpenPopup( Popup.COMPLET_ERROR );	
	}

	// 引き継ぎコード(失敗)ポップアップを開く
	public void OnOpenCodeInputError()
	{
		OpenPopup( Popup.CODE_INPUT_ERROR );	
	}





	/// <summary>
	/// Does not close the previously recorded popup; the back-key cases close it first and then
	/// open the next one.
	/// </summary>
	public void OpenPopup( Popup selectPopup )
	{
		nowPopup = selectPopup;
		if ( selectPopup != Popup.END )
		{
			PopupList[ (int)selectPopup ].OpenDefault( null );
		}
	}


	// 引き継ぎ内容ポップアップを閉じる
	public void OnCloseExplanation()
	{
		ClosePopup( Popup.EXPLANATION );

	}

	// 引き継ぎ確認ポップアップを閉じる
	public void OnCloseTakeoverSelect()
	{
		ClosePopup( Popup.TAKEOVER_SELECT );
	}

	// 引き継ぎ用紙に記入してくださいポップアップを閉じる
	public void OnCloseSecretCode()
	{
		ClosePopup( Popup.SECRET_CODE );	
	}

	// パスワード入力して判定
	public void OnCloseSecretCodeJudge()
	{
		ClosePopup( Popup.SECRET_CODE_JUDGE );
	}

	// パスワードが一致しませんでしたポップアップを閉じる
	public void OnCloseSecretCodeError()
	{
		ClosePopup( Popup.SECRET_CODE_ERROR );	
	}

	// 引き継ぎコードのご入力ポップアップを閉じる
	public void OnCloseCodeInput()
	{
		ClosePopup( Popup.CODE_INPUT );	
	}

	// 確認用引き継ぎボップポップアップを閉じる
	public void OnCloseConfirmation()
	{
		ClosePopup( Popup.CONFILRMATION );	
	}

	// 引き継ぎ完了ポップアップを閉じる
	public void OnCloseComplet()
	{
		ClosePopup( Popup.COMPLET );	
	}

	// 引き継ぎ完了(失敗)ポップアップを閉じる
	public void OnCloseCompletError()
	{
		ClosePopup( Popup.COMPLET_ERROR );	
	}

	// 引き継ぎコード(失敗)ポップアップを閉じる
	public void OnCloseCodeInputError()
	{
		ClosePopup( Popup.CODE_INPUT_ERROR );	
	}


	/// <summary>
	/// Closing the open popup resets nowPopup to END; callers that go on to another popup open it after.
	/// </summary>
	public void ClosePopup( Popup selectPopup )
	{
		if ( selectPopup != Popup.END )
		{
			PopupList[ (int)selectPopup ].Close( null );
			if ( nowPopup == selectPopup ) nowPopup = Popup.END;
 		}
	}
	

	// 開いているポップアップがあるかどうか
	internal bool isOpenPopup()
	{
		return ( nowPopup != Popup.END )?  true: false;
	}


	// バックキー入力時処理
	internal void OnBackKey()
	{
		// When the open dialog's isBackKey is false, the case does nothing; SceneTitle still
		// routes the key here instead of to the base scene.
		switch( nowPopup )
		{
			// 引き継ぎ内容ポップアップ
			case Popup.EXPLANATION :
			{
				if( PopupList[ (int)Popup.EXPLANATION ].isBackKey() )
				{
					OnCloseExplanation();
					nowPopup = Popup.END;
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
					break;
				}
				break;
			}
			// 引き継ぎ確認ポップアップ
			case Popup.TAKEOVER_SELECT :
			{
				if( PopupList[ (int)Popup.TAKEOVER_SELECT ].isBackKey() )
				{
					OnCloseTakeoverSelect();
					nowPopup = Popup.END;
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
					break;
				}
				break;
			}
			// パスワード入力して判定ポップアップ
			case Popup.SECRET_CODE_JUDGE :
			{
				if( PopupList[ (int)Popup.SECRET_CODE_JUDGE ].isBackKey() )
				{
					OnCloseSecretCodeJudge();
					// Back from the judge, secret-code, secret-code-error and code-input popups
					// returns to the takeover select popup.
					OnOpenTakeoverSelect();
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
					break;
				}
				break;
			}
			// 引き継ぎ用紙に記入してくださいポップアップ
			case Popup.SECRET_CODE :
			{
				if( PopupList[ (int)Popup.SECRET_CODE ].isBackKey() )
				{
					OnCloseSecretCode();
					OnOpenTakeoverSelect();
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
					break;
				}
				break;
			}
			// パスワードが一致しませんでしたポップアップ
			case Popup.SECRET_CODE_ERROR :
			{
				if( PopupList[ (int)Popup.SECRET_CODE_ERROR ].isBackKey() )
				{
					OnCloseSecretCodeError();
					OnOpenTakeoverSelect();
					// The three error popups play SE ID_01 on back; the others play ID_02.
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_01 );
					break;
				}
				break;
			}
			// 引き継ぎコードのご入力ポップアップ
			case Popup.CODE_INPUT :
			{
				if( PopupList[ (int)Popup.CODE_INPUT ].isBackKey() )
				{
					OnCloseCodeInput();
					OnOpenTakeoverSelect();
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
					break;
				}
				break;
			}
			// 引き継ぎ完了ポップアップ
			case Popup.COMPLET :
			{
				if( PopupList[ (int)Popup.COMPLET ].isBackKey() )
				{
					ClosePopup( Popup.COMPLET );
					// Reloads the title scene; AccessFinish pushed KEY_RELOGIN before opening this
					// popup.
					GameManager.ChangeScene( GameManager.Scene.Title , GameManager.Fade.None , 0.5f, 0f);
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
					break;
				}
				break;
			}
			// 確認用引き継ぎボップポップアップ
			case Popup.CONFILRMATION :
			{
				if( PopupList[ (int)Popup.CONFILRMATION ].isBackKey() )
				{
					OnCloseConfirmation();
					// Back from confirmation returns to code input rather than to the select
					// popup.
					OnOpenCodeInput();
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
					break;
				}
				break;
			}
			// 引き継ぎ完了(失敗)ポップアップ
			case Popup.COMPLET_ERROR :
			{
				if( PopupList[ (int)Popup.COMPLET_ERROR ].isBackKey() )
				{
					OnCloseCompletError();
					nowPopup = Popup.END;
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_01 );
					break;
				}
				break;
			}
			// 引き継ぎコード(失敗)ポップアップ
			case Popup.CODE_INPUT_ERROR :
			{
				if( PopupList[ (int)Popup.CODE_INPUT_ERROR ].isBackKey() )
				{
					OnCloseCodeInputError();
					nowPopup = Popup.END;
					Sound.GetInstance().PlaySE( Sound.SE_ID.ID_01 );
					break;
				}
				break;
			}
		}
	}
}
