/*
 * Tracks a single cache-clear confirmation dialog. Opening it records CACHE_CLEAR in nowPopup and
 * hands ResourceManager.ClearAllCacheAssetFile to the dialog's OpenDefault; closing it or pressing
 * back resets nowPopup to END.
 */
using UnityEngine;

public class TitlePopupCacheClear : MonoBehaviour
{
	/// <summary>
	/// Indexed by (int)Popup, so the first entry must be the cache-clear dialog.
	/// </summary>
	[SerializeField]	OmModalDialog[]					PopupList;
	/// <summary>
	/// END means no popup is open; SceneTitle.OnBackKey checks this before the takeover popups.
	/// </summary>
	[SerializeField]	Popup							nowPopup = Popup.END;

	public enum Popup
	{
		CACHE_CLEAR,
		END,
	}

	// 引き継ぎ内容ポップアップを開く
	public void OnOpenCacheClear()
	{
		OpenPopup( Popup.CACHE_CLEAR );

	}

	public void OpenPopup( Popup selectPopup )
	{
		nowPopup = selectPopup;
		if ( selectPopup != Popup.END )
		{
			PopupList[ (int)selectPopup ].OpenDefault( Torteza.Resource.ResourceManager.ClearAllCacheAssetFile );
		}
	}

	// 引き継ぎ内容ポップアップを閉じる
	public void OnCloseCacheClear()
	{
		ClosePopup( Popup.CACHE_CLEAR );
	}

	public void ClosePopup( Popup selectPopup )
	{
		if ( selectPopup != Popup.END )
		{
			PopupList[ (int)selectPopup ].Close( null );
 			if ( selectPopup == Popup.CACHE_CLEAR )
			{
				nowPopup = Popup.END;
			}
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
		switch( nowPopup )
		{



			case Popup.CACHE_CLEAR:
			{
				ClosePopup( Popup.CACHE_CLEAR );
				Sound.GetInstance().PlaySE( Sound.SE_ID.ID_02 );
				break;
			}
			
		}
	}	
}
