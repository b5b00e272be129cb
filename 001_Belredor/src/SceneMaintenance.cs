/*
 * Maintenance scene that asks the server whether maintenance is on and shows the maintenance or
 * notice popup, one at a time, through PageList. Start shows the maintenance page, clears both
 * popups, fades in and calls ApiAccessMaintenance, which the reconnect button also calls. The
 * coroutine sends the request, adding the account token when there is one, and stores the result
 * in Mainte. When maintenance is off it moves to the Title scene; when it is on it fills in the
 * time text and notice URL. Afterwards it shows the maintenance page, refreshes both popups from
 * Mainte and closes the indicator.
 */
using System.Collections;
using System;
using UnityEngine;
using Torteza;
using Torteza.Net;

public class SceneMaintenance : NativeBaseScene
{
    public enum Page
    {
        MAINTENANCE,
        NOTICE,
        END
    }
    #region SerializeField

    [SerializeField]
    private PopupMaintenance Maintenance;
    [SerializeField]
    private PopupNotice Notice;
    /// <summary>
    /// Collider of the detail button. It is disabled while a request runs and enabled again only
    /// when the server reports maintenance.
    /// </summary>
    [SerializeField]
    private BoxCollider2D BtnDetail;

    #endregion

    #region Variable

    // ページリスト
    public GameObject[] PageList;
    // メンテナンス画面情報
    public MaintenanceData Mainte = new MaintenanceData();

    // ネットワークメソッド
    private ApiConnect ApiConnectMaintenance = new ApiConnect();

    #endregion

    #region Method

    protected override void InitializeScene(bool isAutoLogin)
    {
        base.InitializeScene(isAutoLogin);
    }

    /// <summary>
    /// APIに繋いで判断を渡す関数
    /// </summary>
    public void ApiAccessMaintenance()
    {
        // インジケーターを設置
        GameManager.OpenIndicator();
        BtnDetail.enabled = false;

        // Each check uses a new connection object instead of reusing the previous one.
        ApiConnectMaintenance = new ApiConnect();

        StartCoroutine(ApiAccessMaintenanceCoroutine());
    }
    /// <summary>
    /// APIから取ってくるだけ
    /// </summary>
    IEnumerator ApiAccessMaintenanceCoroutine()
    {
        // The request is set up and started at the end of the frame in which it was asked for.
        yield return new WaitForEndOfFrame();

        ApiConnectMaintenance.Init(Web.ApiUrl.API_ID.CONNECT_MAINTENANCE, true);

        string accountToken = Account.Controller.GetAccountToken();
        if (string.IsNullOrEmpty(accountToken) == false)
        {
            // APIに認める場合token必要なため早い段階で作る
            ApiConnectMaintenance.AddPostParam("auth_token_id", accountToken);
        }

        ApiConnectMaintenance.Start(true, true);

        while (!ApiConnectMaintenance.IsDone)
        {
            yield return null;
        }

        // When the request fails, Mainte keeps its earlier values and the popups are still
        // refreshed below.
        if (ApiConnectMaintenance.State == ApiConnect.STATE_SUCCESS)
        {
            string jsonStr = ApiConnectMaintenance.ResponseJson;

            System.Collections.IDictionary json = MiniJSON.Json.Deserialize(jsonStr) as System.Collections.IDictionary;

            if (json.Contains("is_maintenance"))
            {
                // これを使ってメンテ判定を行う
                Mainte.isMaintenance = Torteza.JsonAccessor.TryGetValueJ(json, "is_maintenance", 0);
                // Only 1 means maintenance. Any other number sends the player on to the Title
                // scene.
                if (Mainte.isMaintenance == 1)
                {
                    BtnDetail.enabled = true;

                    // 1が来たのでメンテ処理を行う
                    Mainte.maintenance_time = Localize.GetWord("maintenance_time_pending");
                    // When the server sends no time, the localized pending text set above stays.
                    if (json.Contains("maintenance_time"))
                    {
                        Mainte.maintenance_time = Torteza.JsonAccessor.TryGetValueJ(json, "maintenance_time", string.Empty);
                    }

                    // お報せIDは省略可能
                    int linkID = 0;

                    if (json.Contains("info_link_id"))
                    {
                        linkID = Torteza.JsonAccessor.TryGetValueJ(json, "info_link_id", 0);
                    }

                    // Without info_link_id the id stays 0, so the URL ends in /information/0. For
                    // example, id 12 gives the app domain plus /information/12.
                    Mainte.infoLinkID = Torteza.AppConfig.GetAppDomain() + "/information/" + linkID;
                }
                else
                {
                    BtnDetail.enabled = false;

                    // FALSEだと通常通りのプレイ
                    GameManager.PushSceneParam("relogin", true);
                    GameManager.ChangeScene(GameManager.Scene.Title, GameManager.Fade.None, 0.5f, 0.0f, true);
                }
            }
        }

        // ページの変更
        ChengePage(Page.MAINTENANCE);
        // This runs after every request, even after a move to the Title scene has started, so the
        // popups always show the latest Mainte values.
        Maintenance.Init();
        Notice.Init();

        // インジケーターを閉じる
        GameManager.CloseIndicator();
    }

    /// <summary>
    /// Startメソッド
    /// </summary>
    void Start()
    {
        // メインを表示
        ChengePage(Page.MAINTENANCE);
        // The labels are emptied until the first answer arrives.
        Maintenance.Reset();
        Notice.Reset();

        // シーンの開始設定とフェード
        GameManager.EndFade();
        GameManager.PlayFade(GameManager.Fade.BlackIn, 0.2f, null);
        InitializeScene(false);

        ApiAccessMaintenance();

        // BGMの停止
        Sound.GetInstance().StopBGM();
    }

    /// <summary>
    /// ポップアップ切替
    /// </summary>
    public void ChengePage(Page selectPage)
    {
        // Indexed by Page value, so PageList must hold the maintenance popup at 0 and the notice
        // popup at 1.
        for (int i = 0; i < PageList.Length; i++)
        {
            if (i == (int)selectPage)
            {
                PageList[i].SetActive(true);
            }
            else
            {
                PageList[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// バックボタンの動作を差し替える
    /// </summary>
    public override void OnBackKey()
    {
        // 表示が変わる場合
        if (PageList[(int)Page.NOTICE].activeSelf == true)
        {
            // メンテのページ
            ChengePage(Page.MAINTENANCE);

            //SE
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);
        }
        else
        {
            // Outside the notice page, the back key uses the base handling.
            base.OnBackKey();
        }
    }

    #endregion

    /// <summary>
    /// 必要になる情報
    /// </summary>
    public class MaintenanceData
    {
        // メンテナンス中かどうか
        public int isMaintenance = 1;
        // お知らせ日時
        public string maintenance_time = string.Empty;
        // レコード紐づけ
        public string infoLinkID = string.Empty;
    }
}
