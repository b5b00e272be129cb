/*
 * Runs the in-game header menu, which shows one sub-page at a time (options, help, profile,
 * credits, terms, coin breakdown, legal pages, return to title) by turning on the matching entry
 * of PageList. Update does nothing while HeaderObj.apiAccessMenuFlag is set; on the first clear
 * frame after MenuOpen it runs the one-time initialisers, and on every later frame it polls each
 * page's update routine. Those routines act once when their panel becomes visible, for example
 * loading a WebView URL at the end of that frame. Notification toggles post a push-notice request
 * that UpdateOption polls, reverting the toggle on error, while the sound controls write straight
 * to the Sound singleton.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// Needs HeaderObj and every serialized panel assigned, because the init and update routines touch
/// them without null checks, except the WebViews and the credit text asset.
/// </summary>
public class HeaderMenu : MonoBehaviour
{
    /// <summary>
    /// ChangePage uses each member's numeric value as an index into PageList, so this order must
    /// match the PageList order: MENU_LIST is 0, OPTION is 2, HELP is 3 and TITLE_BACK is 10.
    /// </summary>
    public enum Page
    {
        MENU_LIST,      // 一覧ページ
        ITEM_LIST,      // アイテム一覧
        OPTION,         // 設定
        HELP,           // ヘルプ
        PROFILE,        // プロフィール
        CREDIT,         // クレジット
        TERMS_SERVICE,  // 利用規約
        COIN_DETAIL,    // 勾玉内訳
        EXCHANGE_LAW,   // 特定商取引法
        SETTLEMENT,     // 資金決済法
        TITLE_BACK,     // タイトルへ戻る

        END
    };

    private const int BASE_SCREEN_WIDTH = 640;      // 基本画面幅.
    private const int BASE_SCREEN_HEIGHT = 1136;     // 基本画面高さ.

    /// <summary>
    /// Source of the menu API state (apiAccessMenuFlag), the menu parameters (birthday), the user
    /// ID and the push-notification list that the option page reads.
    /// </summary>
    [SerializeField]
    private Header HeaderObj;

    // フラグ
    private bool firstMenuOpenFlag = true;

    // メニューページ
    private Page nowPage;

    // ヘッダーページ
    [SerializeField] GameObject[] PageList = new GameObject[0];

    // 勾玉明細オブジェクト
    [SerializeField, Header("勾玉内訳")] GameObject CoinDetailObj;
    // 無課金勾玉テキスト
    [SerializeField] UILabel FreeCoinLabel;
    // 通常勾玉テキスト
    [SerializeField] UILabel CoinLabel;
    // 合計勾玉テキスト
    [SerializeField] UILabel TotalCoinLabel;
    // 勾玉ポップアップフラグ
    private bool CoinDetailUpdateFlag = true;

    // クレジットテキスト
    [SerializeField, Header("クレジット")] TextAsset CreditText;
    // クレジットラベル
    [SerializeField] UILabel CreditLabel;

    // 特定商取引法オブジェクト
    [SerializeField, Header("特定商取引法")] GameObject ExchangeLawObj;
    // 特定商取引法表示用WebView
    [SerializeField] Gui.WebViewParts ExchangeLawWebView;
    // 特定商取引法表示用WebViewフラグ
    private bool ExchangeLawWebViewFlag = true;

    // ヘルプobj
    [SerializeField, Header("ヘルプ")] GameObject HelpObj;
    // ヘルプ表示用WebView
    [SerializeField] Gui.WebViewParts HelpWebView;
    // ヘルプ表示用WebViewフラグ
    private bool helpWebViewFlag = true;

    // オプションポップアップ
    [SerializeField, Header("オプション")] GameObject OptionPopup;
    // 一括ダウンロードポップアップ.
    [SerializeField] GameObject BulkDownload;
    // BGMオフアイコン
    [SerializeField] GameObject IconBGMOff;
    // BGMスライダー
    [SerializeField] UISlider SliderBGM;
    // ミュート時のタッチ用変数
    private float muteTouchVolumeBGM = 0;
    // BGM消音判定フラグ
    private bool muteBGMflag = false;
    // BGMタッチ判定フラグ.
    private bool muteBGMTouchFlag = true;
    // SEオフアイコン
    [SerializeField] GameObject IconSEOff;
    // SEスライダー
    [SerializeField] UISlider SliderSE;
    // ミュート時のタッチ用変数
    private float muteTouchVolumeSE = 0;
    // SE消音判定フラグ
    private bool muteSEflag = false;
    // SEタッチ判定フラグ.
    private bool muteSETouchFlag = true;
    // オペレーションコール通知オン
    [SerializeField] UIToggle IconOperationOn;
    // 報酬獲得通知オン
    [SerializeField] UIToggle IconFavorReturnOn;
    // イベント通知オン
    [SerializeField] UIToggle IconEventOn;
    // スタミナ通知オン
    [SerializeField] UIToggle IconStaminaOn;

    // オプション初期取得用Api
    private bool[] isInit = { true, true, true, true };
    /// <summary>
    /// The push-notice request now in flight; non-null means UpdateOption is still waiting for it,
    /// and it is set back to null once the request is done.
    /// </summary>
    private Torteza.Net.ApiConnect optionApi;
    /// <summary>
    /// The notification entry last sent, kept so that UpdateOption can flip it back and reapply it
    /// if the request ends in an error.
    /// </summary>
    private Header.PushNotification sendData;

    // プロフィールオブジェクト
    [SerializeField, Header("プロフィール")] GameObject ParentObject;
    /// <summary>
    /// Prefab instantiated under ParentObject each time the profile page is opened.
    /// </summary>
    [SerializeField] GameObject ProfilePrefab;
    /// <summary>
    /// The live profile instance; once it is destroyed, Unity's null comparison reports it as null,
    /// and UpdataProfile takes that as the profile having closed.
    /// </summary>
    private GameObject InstanceProfilePrefab;
    /// <summary>
    /// Set only after a profile has been opened, so UpdataProfile does not jump back to the list
    /// before any profile existed.
    /// </summary>
    private bool ProfileFlag = false;

    // 資金決済法オブジェクト
    [SerializeField, Header("資金決済法")] GameObject SettlementObj;
    // 資金決済法表示用WebView
    [SerializeField] Gui.WebViewParts SettlementWebView;
    // 資金決済法表示用WebViewフラグ
    private bool SettlementWebViewFlag = true;

    // 利用規約選択オブジェクト
    [SerializeField, Header("利用規約")] GameObject TermsServiceSelect;
    // 生年月日オブジェクト
    [SerializeField] GameObject Birthday;
    // 利用規約オブジェクト
    [SerializeField] GameObject TermsService;
    // 生年月日ポップアップ
    [SerializeField] GameObject BirthdayPopup;
    // 生年月日ラベル
    [SerializeField] UILabel BirthdayLabel;
    // 利用規約表示用WebView
    [SerializeField] Gui.WebViewParts TermsServiceWebView;
    // 利用規約表示用WebViewフラグ
    private bool TermsServiceWebViewFlag = true;


    // Page切り替え
    public void ChangePage( Page selectPage )
    {
        // Exactly one entry is activated, the one whose index equals the enum value, and all
        // others are deactivated; a value at or beyond PageList.Length leaves every page hidden.
        for ( int i = 0 ; i < PageList.Length ; i++ )
        {
            // ページ切り替え
            if ( i == (int)selectPage )
            {
                PageList[i].SetActive( true );
            }
            else
            {
                PageList[i].SetActive( false );
            }
        }

        // Stored even when no entry matched, so getPage reports the requested page for back-key
        // handling.
        nowPage = selectPage;
    }

    void Update()
    {
        // Both branches wait for the menu API to finish, so the initialisers read fresh birthday,
        // sound and notification data rather than stale values.
        if ( !HeaderObj.apiAccessMenuFlag )
        {
            // On the first clear frame only the initialisers run; the per-page update routines
            // start on the next frame.
            if ( firstMenuOpenFlag )
            {
                firstMenuOpenFlag = false;
                // オプション初期化
                InitOption();
                // クレジット初期化
                InitCredit();
                // 利用規約初期化
                InitTermsService();
                // 勾玉内訳初期化
                InitCoinDetail();
            }
            else
            {

                // オプション通信更新
                UpdateOption();
                // ヘルプ更新
                UpdateHelp();
                // プロフィール更新
                UpdataProfile();
                // 利用規約更新
                UpdateTermsService();
                // 勾玉内訳更新
                UpdateCoinDetail();
                // 特定商取引法更新
                UpdateExchangeLaw();
                // 資金決済法更新
                UpdateSettlement();
            }
        }
    }

    /// <summary>
    /// メニュー初期化
    /// </summary>
    public void MenuOpen()
    {
        // APIログイン呼び出し
        HeaderObj.AccessMenu();

        // Re-arms the one-time initialisation so that reopening the menu reloads option, credit,
        // terms and coin data after the new AccessMenu call completes.
        firstMenuOpenFlag = true;

        // ページ設定
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// メニュー破棄
    /// </summary>
    public void MenuClose()
    {
        // Deactivating the GameObject stops Update and any running coroutines of this component;
        // the page state stays as it was for the next MenuOpen.
        gameObject.SetActive( false );
    }

    /// <summary>
    /// 現在のページを返す, Back Keyで使用
    /// </summary>
    public Page getPage()
    {
        // Returns the last value passed to ChangePage, which starts out as MENU_LIST (enum default
        // 0) until MenuOpen sets it.
        return nowPage;
    }

    /// <summary>
    /// 勾玉明細初期化処理
    /// </summary>
    public void InitCoinDetail()
    {
        // 無課金
        FreeCoinLabel.text = Header.GetInstance().GetFreeCoin().ToString();
        // 通常
        CoinLabel.text = Header.GetInstance().GetCoin().ToString();
        // 合計
        TotalCoinLabel.text = Header.GetInstance().GetTotalCoin().ToString();
    }

    /// <summary>
    /// 勾玉明細更新処理
    /// </summary>
    public void UpdateCoinDetail()
    {
        // While the coin panel is hidden the flag is re-armed, so the labels refresh once each
        // time the panel is shown and not on every frame it stays open.
        if ( !CoinDetailObj.activeSelf )
        {
            // Re-arming here means the next frame the panel is active passes the flag check below
            // and reads the current counts from Header.
            CoinDetailUpdateFlag = true;

            return;
        }

        // フラグチェック
        if ( !CoinDetailUpdateFlag )
            return;

        // 無課金
        FreeCoinLabel.text = Header.GetInstance().GetFreeCoin().ToString();
        // 通常
        CoinLabel.text = Header.GetInstance().GetCoin().ToString();
        // 合計
        TotalCoinLabel.text = Header.GetInstance().GetTotalCoin().ToString();

        // フラグ更新
        CoinDetailUpdateFlag = false;
    }

    /// <summary>
    /// 勾玉明細の閉じるボタン
    /// </summary>
    public void OnCoinDetailCloseButton()
    {
        // 一覧画面遷移
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// クレジット初期化
    /// </summary>
    private void InitCredit()
    {
        // Unity's implicit bool is false when no TextAsset is assigned; the credit label then
        // keeps its authored text.
        if ( !CreditText )
        {
            return;
        }

        // Built up character by character, so the escape handling below can decide per character
        // what is copied.
        string startupStr = string.Empty;   // 文字列格納用

        // 文字列取得
        string inputStr = CreditText.text;

        // Turns each literal backslash-n pair into a real newline; for example the six characters
        // A, \, n, B become A, newline, B. A backslash followed by anything else, or at the very
        // end, is dropped, and the following character is copied on the next pass.
        for ( int i = 0; i < inputStr.Length; i++ )
        {
            // 特殊文字列判定
            if ( inputStr[i] == '\\' )
            {
                if ( i + 1 < inputStr.Length )
                {
                    if ( inputStr[i + 1] == 'n' )
                    {
                        startupStr += '\n';
                        // Skips the 'n' so it is not copied as a normal character on the next
                        // iteration.
                        i++;
                    }
                }
            }
            else
            {
                startupStr += inputStr[i];
            }
        }

        // The label is set once per MenuOpen, from the first clear frame's initialisation.
        CreditLabel.text = startupStr;
    }

    /// <summary>
    /// クレジットの閉じるボタン
    /// </summary>
    public void OnCreditCloseButton()
    {
        // 一覧画面遷移
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// 特定商取引法更新
    /// </summary>
    private void UpdateExchangeLaw()
    {
        // The URL is loaded only when the panel is visible and only the first time; the flag is
        // cleared below and is not set again anywhere in this class.
        if ( !ExchangeLawObj.activeSelf )
            return;

        if ( !ExchangeLawWebViewFlag )
            return;

        StartCoroutine( ExchangeLawWebViewLoadURL() );

        ExchangeLawWebViewFlag = false;
    }

    /// <summary>
    /// 特定商取引法のレイアウト更新待ち
    /// </summary>
    IEnumerator ExchangeLawWebViewLoadURL()
    {
        // Waits until the end of the frame so the newly activated page has finished its layout
        // before the WebView is given a URL.
        yield return new WaitForEndOfFrame();

        if ( ExchangeLawWebView != null )
        {
            // The address is the app domain from AppConfig plus a fixed path; a missing WebView
            // reference simply skips the load.
            ExchangeLawWebView.LoadURL( Torteza.AppConfig.GetAppDomain() + "/help/specific-trade/" );
        }

        yield break;
    }

    /// <summary>
    /// 特定商取引法の閉じるボタン
    /// </summary>
    public void OnExchangeLawCloseButton()
    {
        // 一覧画面遷移
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// ヘルプ更新
    /// </summary>
    public void UpdateHelp()
    {
        // Same lazy, single load as the legal page: it runs only while HelpObj is active and only
        // until helpWebViewFlag is cleared.
        if ( !HelpObj.activeSelf )
            return;

        if ( !helpWebViewFlag )
            return;

        StartCoroutine( HelpWebViewLoadURL() );

        helpWebViewFlag = false;
    }

    /// <summary>
    /// ヘルプのレイアウト更新待ち
    /// </summary>
    IEnumerator HelpWebViewLoadURL()
    {
        // The end-of-frame wait lets the help page lay out after activation before the WebView
        // loads.
        yield return new WaitForEndOfFrame();

        if (HelpWebView != null)
        {
            // URLの読み込み
            HelpWebView.LoadURL(Torteza.AppConfig.GetAppDomain() + "/help");
        }

        yield break;
    }

    /// <summary>
    /// ヘルプ内の閉じるボタン
    /// </summary>
    public void OnHelpCloseButton()
    {
        // 一覧画面遷移
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// お問合せ送信
    /// </summary>
    public void OnContactUsButton()
    {
		// ブラウザ起動
		string url = Torteza.AppConfig.InquiryURL;
		// The inquiry address opens through WebViewObject.OpenBrowser instead of one of the
		// in-menu WebViewParts panels.
		WebViewObject.OpenBrowser(url);
    }

    /// <summary>
    /// BackKey対応
    /// </summary>
    public void OnBackKeyHelp()
    {
        // The back key on the help page behaves exactly like its close button and returns to the
        // menu list.
        OnHelpCloseButton();
    }

    /// <summary>
    /// 右下閉じるボタン
    /// </summary>
    public void OnMenuCloseButton()
    {
        gameObject.SetActive( false );
    }

    // ここからはボタン系

    public void OnItemList()
    {
        bool checkItemList = true;
        // Checks every loaded scene by name so the item list is not loaded a second time when it
        // is already open.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene tempScene = SceneManager.GetSceneAt(i);
            if (tempScene.name == "ItemList")
            {
                checkItemList = false;
            }
        }

        // In both branches the menu hides itself; only when no ItemList scene is loaded does it
        // also start the scene change.
        if (checkItemList)
        {
            // 自分自身を無効化
            gameObject.SetActive(false);
            // シーン遷移
            GameManager.ChangeScene(GameManager.Scene.ItemList, GameManager.Fade.None, 0.5f, 0f, true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When the menu API is still running, the option page is opened later by DelayOnOption so that
    /// InitOption has fresh data.
    /// </summary>
    public void OnOption()
    {
        // API受信中フラグ
        if ( HeaderObj.apiAccessMenuFlag )
        {
            // Indicator表示開始
            GameManager.OpenIndicator();
            // The indicator blocks the screen until the coroutine sees the API finish, closes the
            // indicator and switches the page.
            StartCoroutine( DelayOnOption() );
        }
        else
        {
            ChangePage( Page.OPTION );
        }

    }

    /// <summary>
    /// === 遅延処理 === 
    /// API受信完了を待ってからオプションページへ移動する
    /// </summary>
    IEnumerator DelayOnOption()
    {
        // Checks the flag once per frame by yielding null; the loop only ends when
        // apiAccessMenuFlag clears.
        while ( true )
        {
            // API受信中フラグ判定
            if ( !HeaderObj.apiAccessMenuFlag )
            {
                // Indicator表示停止
                GameManager.CloseIndicator();
                // ページ設定
                ChangePage( Page.OPTION );
                // Ends the coroutine right after the page switch so the indicator is closed only
                // once.
                yield break;
            }
            yield return null;
        }
    }

    public void OnHelp()
    {
        // Help needs no API wait; its URL loads on a later frame through UpdateHelp once HelpObj
        // is active.
        ChangePage( Page.HELP );
    }

    /// <summary>
    /// Like OnOption, the profile is created only after the menu API finishes, because InitProfile
    /// reads HeaderObj.HeaderParam.userID.
    /// </summary>
    public void OnProfile()
    {
        // API受信中フラグ
        if ( HeaderObj.apiAccessMenuFlag )
        {
            // Indicator表示開始
            GameManager.OpenIndicator();
            StartCoroutine( DelayOnProfile() );
        }
        else
        {
            // Instantiates the profile and shows the PROFILE page right away.
            InitProfile();
            // Setting the flag after creating the instance lets UpdataProfile start watching for
            // that instance to be destroyed.
            ProfileFlag = true;
        }
    }

    /// <summary>
    /// === 遅延処理 === 
    /// APIが完了する前にページ移動をするので遅延処理を行う
    /// </summary>
    IEnumerator DelayOnProfile()
    {
        // Polls once per frame until apiAccessMenuFlag clears, then does the same steps as the
        // immediate branch of OnProfile.
        while ( true )
        {
            // API受信中フラグ判定
            if ( !HeaderObj.apiAccessMenuFlag )
            {
                // Indicator表示停止
                GameManager.CloseIndicator();
                InitProfile();
                ProfileFlag = true;
                // Stops the coroutine after a single profile instance has been created.
                yield break;
            }
            yield return null;
        }
    }

    public void OnCredit()
    {
        // Credit text was already built by InitCredit, so this is only a page switch.
        ChangePage( Page.CREDIT );
    }

    public void OnTermsService()
    {
        // The terms page opens on whatever sub-view InitTermsService or the later buttons left
        // active.
        ChangePage( Page.TERMS_SERVICE );
    }

    public void OnCoinDetail()
    {
        // The coin labels refresh on the next frame through UpdateCoinDetail, because the panel
        // has become active.
        ChangePage( Page.COIN_DETAIL );
    }

    public void OnExchangeLaw()
    {
        // The legal-page URL loads through UpdateExchangeLaw once ExchangeLawObj is active.
        ChangePage( Page.EXCHANGE_LAW );
    }

    public void OnSettlement()
    {
        // The settlement URL loads through UpdateSettlement once SettlementObj is active.
        ChangePage( Page.SETTLEMENT );
    }

    public void OnTitleBack()
    {
        // Only shows the confirmation page; the scene change happens in OnTitleChangeScene.
        ChangePage( Page.TITLE_BACK );
    }

    /// <summary>
    /// オプション初期化
    /// </summary>
    private void InitOption()
    {
        // オプション画面表示
        OptionPopup.SetActive( true );

        // 一括ダウンロード非表示.
        BulkDownload.SetActive( false );

        // BGMオフアイコン
        IconBGMOff.SetActive( false );

        // BGM初期化.
        SliderBGM.value = Sound.GetInstance().GetVolumeBGM() ;
        // Records the slider value that was just loaded from Sound, alongside the slider itself.
        muteTouchVolumeBGM = SliderBGM.value;

        // SEオフアイコン
        IconSEOff.SetActive( false );

        // SE初期化.
        SliderSE.value = Sound.GetInstance().GetVolumeSE() ;
        // Same bookkeeping for the SE slider as for BGM above.
        muteTouchVolumeSE = SliderSE.value;

        // 保持しているフラグの反転値で初期化
        muteBGMflag = !Sound.GetInstance().soundOn;
        muteSEflag = !Sound.GetInstance().seOn;

        // BGMONOFF初期化
        if ( muteBGMflag )
        {
            // Shows the off icon when BGM is muted; the slider still shows the stored volume
            // because muting does not change it.
            IconBGMOff.SetActive( true );
        }
        else
        {
            IconBGMOff.SetActive( false );
        }

        // SEONOFF初期化
        if ( muteSEflag )
        {
            // Same rule for SE: the off icon mirrors muteSEflag.
            IconSEOff.SetActive( true );
        }
        else
        {
            IconSEOff.SetActive( false );
        }

        // 通知状態初期化
        for ( int i = 0 ; i < HeaderObj.ListPushNotification.Count ; i++ )
        {
            // Entries with id 1 to 4 map to the four toggles; a value of 1 means notifications are
            // off (unchecked) and any other value means on. Entries with other ids are ignored.
            switch ( HeaderObj.ListPushNotification [i].id )
            {
            // オペレーションコール通知オン
            case 1 :
                if ( HeaderObj.ListPushNotification [i].value == 1 )
                {
                    IconOperationOn.isChecked = false;
                }
                else
                {
                    IconOperationOn.isChecked = true;
                }
                break;
            // 報酬獲得通知オン
            case 2 :
                if ( HeaderObj.ListPushNotification [i].value == 1 )
                {
                    IconFavorReturnOn.isChecked = false;
                }
                else
                {
                    IconFavorReturnOn.isChecked = true;
                }
                break;
            // イベント通知オン
            case 3 :
                if ( HeaderObj.ListPushNotification [i].value == 1 )
                {
                    IconEventOn.isChecked = false;
                }
                else
                {
                    IconEventOn.isChecked = true;
                }
                break;
            // スタミナ通知オン
            case 4 :
                if ( HeaderObj.ListPushNotification [i].value == 1 )
                {
                    IconStaminaOn.isChecked = false;
                }
                else
                {
                    IconStaminaOn.isChecked = true;
                }
                break;
            default :
                break;
            }
        }

    }

    /// <summary>
    /// Applies one notification entry to its toggle with the same 1-means-off rule as InitOption,
    /// then re-arms isInit for that id.
    /// </summary>
    private void parse( Header.PushNotification pushNotification )
    {

        switch ( pushNotification.id )
        {
        // オペレーションコール通知オン
        case 1 :
            // The toggle is first set on and then switched off only when the value is 1, so any
            // value other than 1 leaves it on.
            IconOperationOn.value = true;
            if ( pushNotification.value == 1 )
            {
                IconOperationOn.value = false;
            }
            break;
        // 報酬獲得通知オン
        case 2 :
            IconFavorReturnOn.value = true;
            if ( pushNotification.value == 1 )
            {
                IconFavorReturnOn.value = false;
            }
            break;
        // イベント通知オン
        case 3 :
            IconEventOn.value = true;
            if ( pushNotification.value == 1 )
            {
                IconEventOn.value = false;
            }
            break;
        // スタミナ通知オン
        case 4 :
            IconStaminaOn.value = true;
            if ( pushNotification.value == 1 )
            {
                IconStaminaOn.value = false;
            }
            break;
        default :
            break;
        }

        // Ids 1 to 4 map to slots 0 to 3; re-arming the slot makes the next touch handler call for
        // that toggle return without sending a request.
        isInit[ pushNotification.id-1 ] = true;
    }

    /// <summary>
    /// BGM音量スライダー変更時
    /// </summary>
    public void OnBGMVolumeSelect()
    {
        // BGM
        if ( !muteBGMTouchFlag )
        {
            // BGM
            Sound.GetInstance().SetVolumeBGM( SliderBGM.value );
            // Only calls made when muteBGMTouchFlag is clear change the volume; the flag starts
            // true, so the very first call is consumed as well.
            muteTouchVolumeBGM = SliderBGM.value;
        }
        else
        {
            // Consumes one slider callback after a mute change or at start, then lets the
            // following ones through.
            muteBGMTouchFlag = false;
        }
    }

    /// <summary>
    /// BGMボタン
    /// </summary>
    public void OnBGMMuteSelect()
    {
        // 判定変更
        muteBGMflag = !muteBGMflag;
        // BGM
        SetBGMMute();
    }

    /// <summary>
    /// BGMの消音処理
    /// </summary>
    private void SetBGMMute()
    {
        // Re-arms the guard so the next slider callback after a mute change does not write a
        // volume to Sound.
        muteBGMTouchFlag = true;

        if ( muteBGMflag )
        {
            // オフの表示にする
            IconBGMOff.SetActive( true );

            // Muting goes through SetBGMEnable rather than the volume, so the slider value and the
            // stored volume are kept for unmuting.
            Sound.GetInstance().SetBGMEnable( false );
        }
        else
        {
            // オフの表示を消す
            IconBGMOff.SetActive( false );

            Sound.GetInstance().SetBGMEnable( true );
        }
    }

    /// <summary>
    /// SE音声音量スライダー変更時
    /// </summary>
    public void OnSEVolumeSelect()
    {
        // Same one-shot guard as the BGM slider, driven by muteSETouchFlag.
        if ( !muteSETouchFlag )
        {
            // SE
            Sound.GetInstance().SetVolumeSE( SliderSE.value );
            muteTouchVolumeSE = SliderSE.value;
        }
        else
        {
            muteSETouchFlag = false;
        }
    }

    /// <summary>
    /// SEボタン
    /// </summary>
    public void OnSEMuteSelect()
    {
        // 判定変更
        muteSEflag = !muteSEflag;
        // SE
        SetSEMute();
    }

    /// <summary>
    /// SEの消音処理
    /// </summary>
    private void SetSEMute()
    {
        // Re-arms the SE guard so the next slider callback is ignored.
        muteSETouchFlag = true;

        if ( muteSEflag )
        {
            // オフの表示にする
            IconSEOff.SetActive( true );

            // Disables SE output without touching the SE volume.
            Sound.GetInstance().SetSEEnable( false );
        }
        else
        {
            // オフの表示を消す
            IconSEOff.SetActive( false );

            Sound.GetInstance().SetSEEnable( true );
        }
    }

    /// <summary>
    /// オペレーションコール通知ボタン
    /// </summary>
    public void OnOperationNoticeTouch()
    {
        // Sends only when the slot is clear; a call made while isInit[0] is set, after
        // initialisation or after parse, is consumed, and the slot is cleared either way.
        if ( !isInit[ 0 ] )
        {
            // 送信データ設定
            sendData = setNotification( IconOperationOn.value, 1 );

            // API初期化
            optionApi = new Torteza.Net.ApiConnect();
            // A new request object replaces any pending one, so UpdateOption only ever polls the
            // latest request.
            optionApi.Init( Web.ApiUrl.API_ID.CONNECT_MENU_PUSH_NOTICE, true );

            // パラメータ追加
            optionApi.AddPostParam( "id", sendData.id );
            // The status sent is the entry's new value: 0 when the toggle is on and 1 when it is
            // off, as set by setNotification.
            optionApi.AddPostParam( "status", sendData.value );

            // API呼び出し
            optionApi.Start( false, true );

            // Indicator表示開始
            GameManager.OpenIndicator();
        }
        // Clearing the slot means every later touch of this toggle sends a request until parse or
        // the initial value re-arms it.
        isInit[ 0 ] = false;
    }

    /// <summary>
    /// 報酬獲得通知ボタン
    /// </summary>
    public void OnFavorReturnNoticeTouch()
    {
        // Same one-shot skip as the operation toggle, using isInit[1] for notification id 2.
        if ( !isInit[ 1 ] )
        {
            // 送信データ設定
            sendData = setNotification( IconFavorReturnOn.value, 2 );

            // API初期化
            optionApi = new Torteza.Net.ApiConnect();
            // Same push-notice endpoint as the other three toggles; only the id and status differ.
            optionApi.Init( Web.ApiUrl.API_ID.CONNECT_MENU_PUSH_NOTICE, true );

            // パラメータ追加
            optionApi.AddPostParam( "id", sendData.id );
            // Status follows the same rule: 0 for on, 1 for off.
            optionApi.AddPostParam( "status", sendData.value );

            // API呼び出し
            optionApi.Start( false, true );

            // Indicator表示開始
            GameManager.OpenIndicator();
        }
        // Cleared so that later touches of this toggle send.
        isInit[ 1 ] = false;
    }

    /// <summary>
    /// イベント通知ボタン
    /// </summary>
    public void OnEventNoticeTouch()
    {
        // Event toggle, notification id 3, guarded by isInit[2].
        if ( !isInit[ 2 ] )
        {
            // 送信データ設定
            sendData = setNotification( IconEventOn.value, 3 );

            // API初期化
            optionApi = new Torteza.Net.ApiConnect();
            // Replaces any pending request, so only this one is polled from now on.
            optionApi.Init( Web.ApiUrl.API_ID.CONNECT_MENU_PUSH_NOTICE, true );

            // パラメータ追加
            optionApi.AddPostParam( "id", sendData.id );
            // Status is 0 for on and 1 for off.
            optionApi.AddPostParam( "status", sendData.value );

            // API呼び出し
            optionApi.Start( false, true );

            // Indicator表示開始
            GameManager.OpenIndicator();
        }
        // Cleared so that later touches send.
        isInit[ 2 ] = false;
    }

    /// <summary>
    /// スタミナ通知ボタン
    /// </summary>
    public void OnStaminaNoticeTouch()
    {
        // Stamina toggle, notification id 4, guarded by isInit[3].
        if ( !isInit[ 3 ] )
        {
            // Writes the new value into the shared notification entry before the request is sent;
            // UpdateOption flips it back if the request fails.
            sendData = setNotification( IconStaminaOn.value, 4 );
            // Replaces any pending request object.
            optionApi = new Torteza.Net.ApiConnect();
            // Uses the same endpoint as the other toggles.
            optionApi.Init( Web.ApiUrl.API_ID.CONNECT_MENU_PUSH_NOTICE, true );

            // The server receives the notification id and its new status.
            optionApi.AddPostParam( "id", sendData.id );
            // Status is 0 for on and 1 for off.
            optionApi.AddPostParam( "status", sendData.value );

            // The request runs on its own; UpdateOption sees its completion through IsDone.
            optionApi.Start( false, true );

            // Indicator表示開始
            GameManager.OpenIndicator();
        }
        // Cleared so that later touches send.
        isInit[ 3 ] = false;
    }

    /// <summary>
    /// 右下ボタン
    /// </summary>
    public void OnOptionCloseButton()
    {
        // Returns to the list; nothing here waits for a pending notification request, which is
        // still polled through Update.
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// Swaps the option popup for the bulk-download popup inside the same OPTION page.
    /// </summary>
    public void OnBulkDownloadButton()
    {
        // オプション非表示.
        OptionPopup.SetActive( false );

        // 一括ダウンロード表示.
        BulkDownload.SetActive( true );
    }

    /// <summary>
    /// 一括ダウンロード右下ボタン
    /// </summary>
    public void OnBulkDownloadCloseButton()
    {
        // オプション表示
        OptionPopup.SetActive( true );

        // 一括ダウンロード非表示.
        BulkDownload.SetActive( false );
    }
    /// <summary>
    /// 一括ダウンロード右下ボタン(BackKey用)
    /// </summary>
    public bool CloseBulkDownloadCloseButton()
    {
        // Returns true when the back key was used to close the bulk-download popup and false when
        // the caller should handle the key itself.
        if ( BulkDownload.activeSelf )
        {
            // Brings back the option popup in place of the bulk-download one.
            OnBulkDownloadCloseButton();
            // Tells the caller the back key has been handled.
            return true;
        }
        // Nothing was open, so the caller handles the key.
        return false;
    }


    /// <summary>
    /// 一括ダウンロードボタン
    /// </summary>
    public void OnBulkDownload()
    {
        // オプション表示.
        OptionPopup.SetActive( true );

        // 一括ダウンロード非表示.
        BulkDownload.SetActive( false );

        // Menu閉じる.
        OnMenuCloseButton();

        // ダウンロードシーンへ.
        OmPlayerPrefs.SetInt( "key_type_download_type", 2, true );
        // The download type is saved before the scene change so it is stored by the time the
        // Download scene loads.
        OmPlayerPrefs.Save();
        // The popups are reset and the menu hidden above first, so the menu reopens on the option
        // popup.
        GameManager.ChangeScene( GameManager.Scene.Download, GameManager.Fade.None, 0.5f, 0f, true );
    }

    /// <summary>
    ///  送る値の通知用の変数を作る
    ///  p1 : 送るOn Offの値
    ///  p2 : 送るID
    /// </summary>
    private Header.PushNotification setNotification( bool p1, int p2 )
    {
        // Stays null when no entry in Header's list has the id p2.
        Header.PushNotification re_p = null;

        // Searches Header.GetInstance()'s list, while InitOption reads HeaderObj's list.
        foreach( var item in Header.GetInstance().ListPushNotification )
        {
            if ( item.id == p2 )
            {
                // Stores the inverse of the toggle state: p1 true (on) gives 0 and p1 false gives
                // 1, written straight into the list entry.
                item.value = System.Convert.ToInt32( !p1 );
                // Returns the same entry object, so a later flip of sendData in UpdateOption also
                // changes the stored list entry.
                re_p = item;
                break;
            }
        }

        return re_p;
    }

    /// <summary>
    /// オプション更新
    /// </summary>
    public void UpdateOption()
    {
        // APIの終了が呼ばれるまでここの処理を回す
        if ( optionApi != null && optionApi.IsDone )
        {
            // API接続成功
            if ( optionApi.State == Torteza.Net.ApiConnect.STATE_ERROR )
            {
                // 送信データのonoffを反転させる
                sendData.value = ( sendData.value == 1 ? 0 : 1 );

                // parse関数で処理
                parse( sendData );
            }

            // Indicator表示停止
            GameManager.CloseIndicator();
            // On error the sent value was already flipped back (1 to 0 or 0 to 1) and reapplied by
            // parse, which also re-arms isInit so the resulting toggle callback sends nothing; on
            // success the value written by setNotification stays. Setting the field to null ends
            // the polling.
            optionApi = null;
        }
    }

    /// <summary>
    /// プロフィール初期化処理
    /// </summary>
    private void InitProfile()
    {
        // Profile's static settings are set before instantiation, so they are already in place
        // when the new instance exists.
        Profile.SetUserID(HeaderObj.HeaderParam.userID);
        Profile.SetUiDarkFlag( false );
        InstanceProfilePrefab = Instantiate( ProfilePrefab ) as GameObject;
        // Passing false keeps the prefab's local position, rotation and scale relative to the new
        // parent instead of preserving its world placement.
        InstanceProfilePrefab.transform.SetParent( ParentObject.transform, false );

        // The PROFILE page is shown with the new instance as a child of ParentObject.
        ChangePage( Page.PROFILE );
    }

    /// <summary>
    /// プロフィール更新
    /// プロフィールが閉じて居たら一覧を表示
    /// </summary>
    private void UpdataProfile()
    {
        // Returns to the list once, on the first frame after the profile instance has been
        // destroyed, and clears ProfileFlag so this does not repeat.
        if ( ProfileFlag && InstanceProfilePrefab == null )
        {
            // Brings back the menu list once the profile is gone.
            ChangePage( Page.MENU_LIST );

            // Cleared so the list is not shown again on every later frame.
            ProfileFlag = false;
        }
    }

    /// <summary>
    /// プロフィールを閉じる
    /// </summary>
    public void closeProfile()
    {
        if ( InstanceProfilePrefab )
        {
            // Closing goes through Profile's own back-key handling; the switch back to the list
            // happens later in UpdataProfile, once the instance is gone.
            InstanceProfilePrefab.GetComponent<Profile>().OnBackKey();
        }
    }

    /// <summary>
    /// 資金決済画面更新
    /// </summary>
    private void UpdateSettlement()
    {
        // Lazy, single load as for the other legal page: it runs only while SettlementObj is
        // active and only until the flag clears.
        if ( !SettlementObj.activeSelf )
            return;

        if ( !SettlementWebViewFlag )
            return;

        // The coroutine defers the load to the end of the frame.
        StartCoroutine( SettlementWebViewLoadURL() );

        // Cleared right away so later frames do not start a second coroutine while the first is
        // still waiting.
        SettlementWebViewFlag = false;
    }

    /// <summary>
    /// 資金決済WebViewのレイアウト更新待ち
    /// </summary>
    IEnumerator SettlementWebViewLoadURL()
    {
        // Waits for the page layout after activation before loading.
        yield return new WaitForEndOfFrame();

        if ( SettlementWebView != null )
        {
            // The URL is the app domain plus the fund-settlement path; a missing WebView skips the
            // load.
            SettlementWebView.LoadURL( Torteza.AppConfig.GetAppDomain() + "/help/fund-settlement/" );
        }

        yield break;
    }

    /// <summary>
    /// 資金決済の閉じるボタン
    /// </summary>
    public void OnSettlementCloseButton()
    {
        // 一覧画面遷移
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// 利用規約初期化
    /// </summary>
    private void InitTermsService()
    {
        // Every menu open starts the terms page on the selection view, with the birthday and terms
        // views hidden.
        TermsServiceSelect.SetActive( true );
        Birthday.SetActive( false );
        TermsService.SetActive( false );
        // The birthday popup stays hidden unless a birthday string is present.
        BirthdayPopup.SetActive( false );

        // Only a non-empty birthday from the menu API shows the popup and fills the label.
        if ( !string.IsNullOrEmpty( HeaderObj.MenuParam.birthday ) )
        {
            BirthdayPopup.SetActive(true);

            string startupStr = string.Empty;   // 文字列格納用

            // 文字列取得
            string inputStr = HeaderObj.MenuParam.birthday;
            BirthdayLabel.text = string.Empty;


            // Inserts unit markers after the 4th, 6th and 8th characters, so an eight-character
            // value abcdefgh becomes "abcd年 ef月 gh日". Characters after the eighth are appended
            // with no marker, and a shorter value gets only the markers it reaches.
            for(int i=0; i< inputStr.Length; i++ )
            {
                startupStr += inputStr[i];
                if(i == 3)
                {
                    startupStr += "年 ";
                }
                if (i == 5)
                {
                    startupStr += "月 ";
                }
                if (i == 7)
                {
                    startupStr += "日";
                }
            }

            // The label was cleared above, so it always holds the newly formatted text.
            BirthdayLabel.text = startupStr;
        }
    }

    /// <summary>
    /// 利用規約更新
    /// </summary>
    public void UpdateTermsService()
    {
        // Checks the inner terms view, not the whole page, so the URL loads the first time
        // OnBtnTermsServicePopupButton reveals it.
        if ( !TermsService.activeSelf )
            return;

        if ( !TermsServiceWebViewFlag )
            return;

        // The URL load is deferred to the end of the frame by the coroutine.
        StartCoroutine( TermsServiceWebViewLoadURL() );

        // Cleared so the terms URL is loaded only once.
        TermsServiceWebViewFlag = false;
    }

    /// <summary>
    /// 利用規約
    /// </summary>
    IEnumerator TermsServiceWebViewLoadURL()
    {
        // Lets the terms view finish its layout before loading.
        yield return new WaitForEndOfFrame();

        if ( TermsServiceWebView != null )
        {
            // The URL is the app domain plus the rule path.
            TermsServiceWebView.LoadURL( Torteza.AppConfig.GetAppDomain() + "/help/rule/" );
        }

        yield break;
    }

    /// <summary>
    /// 利用規約View表示
    /// </summary>
    public void OnBtnTermsServicePopupButton()
    {
        // Shows only the terms view among the three sub-views; UpdateTermsService then loads its
        // URL.
        TermsServiceSelect.SetActive(false);
        Birthday.SetActive(false);
        TermsService.SetActive( true );
    }

    /// <summary>
    /// 生年月日View表示
    /// </summary>
    public void OnBtnBirthdayPopupButton()
    {
        // Shows only the birthday view among the three sub-views.
        TermsServiceSelect.SetActive( false );
        Birthday.SetActive( true );
        TermsService.SetActive( false );
    }

    /// <summary>
    /// 利用規約の閉じるボタン
    /// </summary>
    public void OnTermsServiceCloseButton()
    {
        // 一覧画面遷移
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// 利用規約の戻るボタン
    /// </summary>
    public void OnTermsServiceReturnButton()
    {
        // Returns to the selection view from either the terms view or the birthday view.
        TermsServiceSelect.SetActive(true);
        Birthday.SetActive(false);
        TermsService.SetActive(false);
    }

    /// <summary>
    /// 利用規約のBackKey対応
    /// </summary>
    public void OnBackKeyTermsService()
    {
        // The back key steps back one level: from the selection view it closes to the menu list,
        // and from the birthday or terms view it returns to the selection view.
        if( TermsServiceSelect.activeSelf )
        {
            OnTermsServiceCloseButton();
        }
        else if (Birthday.activeSelf)
        {
            OnTermsServiceReturnButton();
        }
        else if (TermsService.activeSelf)
        {
            OnTermsServiceReturnButton();
        }
    }

    /// <summary>
    /// タイトルへ戻るの閉じるボタン
    /// </summary>
    public void OnTitleBackCloseButton()
    {
        // 一覧画面遷移
        ChangePage( Page.MENU_LIST );
    }

    /// <summary>
    /// タイトルにもどる
    /// </summary>
    public void OnTitleChangeScene()
    {
        // 自身を非表示にする
        this.gameObject.SetActive( false );

        // 画面切替.
        GameManager.EndFade();
        // Ends any running fade, then fades to black over 0.15 seconds with ChengeSceneTitle as
        // the callback that starts the scene change.
        GameManager.PlayFade( GameManager.Fade.BlackOut, 0.15f, ChengeSceneTitle );
    }

    private void ChengeSceneTitle()
    {
        // The title scene is loaded with no extra fade, because the black-out has already covered
        // the screen.
        GameManager.ChangeScene(GameManager.Scene.Title, GameManager.Fade.None, 0.5f, 0, true);
    }

}
