/*
 * Runs the home notice popup and the three sub-popups opened from it: present box, propose list
 * and lobby notice. Opening shows the background and the dialog. Each sub-popup button closes the
 * notice dialog, registers EachPopupCallback as that popup's close hook, instantiates the prefab
 * under PopupParent and keeps the instance in a field. A sub-popup opens only while all three
 * instance fields are null, which allows one at a time. Unity's == overload also treats a
 * destroyed object as null, so a field frees up once its instance is destroyed.
 */
using UnityEngine;
using Torteza.Resource;

/**
 * @brief ホームシーンのプロポーズボタン押下後の通知用ポップアップ制御用クラス。
 */
public class HomeNoticePopup : MonoBehaviour 
{

	// プロポーズ通知ポップアップ
	[SerializeField]
	private GameObject ModalBG;		// ホームシーン背景
	/// <summary>
	/// Public so other code can reach the dialog; Awake hides it until OpenHomeNoticePopup is
	/// called.
	/// </summary>
	public OmModalDialog myHomeNoticePopup;		// プロポーズ通知ポップアップ
	[SerializeField]
	private GameObject PopupParent;	// プレゼントボックス、送ったプロポーズ、送られてきたプロポーズピクセル、現在のお知らせ情報用の親

	[SerializeField]
	private GameObject PresentBoxPrefab;	// プレゼントボックス用プレハブ
	
	/// <summary>
	/// These instance fields are hidden from the Inspector. Each stays non-null while its sub-popup
	/// exists, which keeps the other buttons from opening a second one.
	/// </summary>
	[HideInInspector]
	public GameObject InstancePresentBox;			// プレゼントボックス
	
	[SerializeField]
	private GameObject ProposeListPrefab;	// プロポーズリスト用プレハブ
	[HideInInspector]
	public GameObject InstanceProposeList;			// プロポーズリスト用
	
	[SerializeField]
	private GameObject LobbyNoticePrefab;	// 現在のお知らせ情報用プレハブ
	[HideInInspector]
	public GameObject InstanceLobbyNotice;			// お知らせ情報用
	
	
	// Use this for initialization
	void Awake () {
		
		// 背景を非表示
		ModalBG.SetActive(false);
		
		// プロポーズ通知ポップアップを非表示
		myHomeNoticePopup.gameObject.SetActive(false);
	}
	
	/**
	 * @brief ホームの「お知らせ」ボタンを押し、プロポーズ通知ポップアップを表示する。
	 */
	public void OpenHomeNoticePopup()
	{
		// 背景表示・ポップアップ表示
		ModalBG.SetActive(true);
		// The background is turned on before the dialog opens and is turned off only after the
		// close finishes, through CloseModalBG.
		myHomeNoticePopup.OpenDefault();
	}
	
	/**
	 * @brief プロポーズ通知ポップアップのクローズボタンを押し、プロポーズ通知ポップアップを非表示にする。
	 */
	public void CloseHomeNoticePopup()
	{
		// プロポーズポップアップを消してから背景を消す
		myHomeNoticePopup.Close( CloseModalBG );
	}
	
	/*
	 * @brief 背景を非表示
	 */
	private void CloseModalBG()
	{
		// 背景を非表示にする
		ModalBG.SetActive(false);
	}
	
	
	
	/**
	 * @brief プロポーズ通知ポップアップのプレゼントボックスボタンが押されたとき、プレゼントボックスを表示する。
	 */
	public void OnBtnPresentBox()
	{
		// いずれのポップアップにも制御が移ってない状態のとき
		if(InstancePresentBox == null && InstanceProposeList == null && InstanceLobbyNotice == null)
		{
			// プロポーズ通知ポップアップを閉じる
			myHomeNoticePopup.Close( null );
		
			// ポップアップを表示
			PresentBox.SetPresentBoxCloseCallback( this.EachPopupCallback );
			// The close callback and dark flag are set through static members before
			// instantiating, so they are already in place when the new instance starts.
			PresentBox.SetUiDarkFlag( false );
			InstancePresentBox = Instantiate(PresentBoxPrefab) as GameObject;
			// Passing false keeps the prefab's local position and scale under PopupParent instead
			// of keeping its world placement.
			InstancePresentBox.transform.SetParent( PopupParent.transform, false );
            ResourceManager.SetupAtlasImage(InstancePresentBox);
		}
	}
	
	/**
	 * @brief プロポーズ通知ポップアップのプロポーズリストボタンが押されたとき、プロポーズリストを表示する。
	 */
	public void OnBtnPropose()
	{
		// いずれのポップアップにも制御が移ってない状態のとき
		if(InstancePresentBox == null && InstanceProposeList == null && InstanceLobbyNotice == null)
		{
			// プロポーズ通知ポップアップを閉じる
			myHomeNoticePopup.Close( null );
		
			// ポップアップを表示
			ProposeList.SetProposeCloseCallback( this.EachPopupCallback );
			ProposeList.SetUiDarkFlag( false );
			InstanceProposeList = Instantiate(ProposeListPrefab) as GameObject;
			InstanceProposeList.transform.SetParent( PopupParent.transform, false );
            ResourceManager.SetupAtlasImage(InstanceProposeList);
		}
	}
	
	/**
	 * @brief プロポーズ通知ポップアップの現在のお知らせボタンが押されたとき、現在のお知らせ情報を表示する。
	 */
	public void OnBtnNotice()
	{
		// いずれのポップアップにも制御が移ってない状態のとき
		if(InstancePresentBox == null && InstanceProposeList == null && InstanceLobbyNotice == null)
		{
			// プロポーズ通知ポップアップを閉じる
			myHomeNoticePopup.Close( null );
		
			// ポップアップを表示
			LobbyNotice.SetLobbyNoticeCloseCallback( this.EachPopupCallback );
			LobbyNotice.SetUiDarkFlag( false );
			InstanceLobbyNotice = Instantiate(LobbyNoticePrefab) as GameObject;
			InstanceLobbyNotice.transform.SetParent( PopupParent.transform, false );
			// The lobby notice is started through its Boot method instead of the atlas setup the
			// other two sub-popups use.
			LobbyNotice notice = InstanceLobbyNotice.GetComponent<LobbyNotice>();
			if(notice != null)
			{
				notice.Boot();
			}
		}
	}
	
	/**
	 * @brief プロポーズ通知ポップアップ内に表示している各ポップアップを確認しクリックされたポップアップを閉じた際に呼出す
	 */
	public void EachPopupCallback()
	{
		// Reopens the notice dialog when a sub-popup closes; it does not clear the instance fields
		// itself.
		myHomeNoticePopup.OpenDefault ();
	}
	
}
