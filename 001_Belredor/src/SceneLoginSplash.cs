/*
 * Splash page that asks the boot domain API for server addresses while it counts display time.
 * Update holds the page until ProcessDomainApi has finished. After that, once enough time has
 * passed, it fades out to white and calls ChangePage, which shows the heads-up page and starts the
 * sound setup. When the request succeeds with a JSON object, ProcessDomainApi unescapes the web
 * API, image, battle socket and lobby socket URLs and stores them in the app and socket settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza.Net;
using MiniJSON;

public class SceneLoginSplash : MonoBehaviour {

    [SerializeField]
    private SceneLogin Login;

    private float SplashFadeInTime = 0.5f;
    private float SplashFadeOutTime = 0.5f;
    private float SplashTime = 1.5f;

    private float nowSplashTime = 0.0f;

    /// <summary>
    /// Cleared when the fade-out starts, so the fade-out is started only once.
    /// </summary>
    private bool changePageFlag = true;

    // ドメイン情報取得系
    private ApiConnect domainApi;

    /// <summary>
    /// True while the domain request runs. The coroutine clears it whether the request succeeded or
    /// not, and only then can Update go on.
    /// </summary>
    private bool isPlayingApi = false;

    /************************
    * 
    * メソッド
    * 
    ************************/
    
    // Use this for initialization
    void Start()
    {
        GameManager.EndFade();

        // ドメインを取得するAPI
        domainApi = new ApiConnect();
        domainApi.Init(Web.ApiUrl.API_ID.BOOT_DOMAIN, true);
        domainApi.Start(true, true);
        StartCoroutine(ProcessDomainApi());

        isPlayingApi = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Time keeps counting while the request runs. So if the request takes longer than 2 s, the
        // fade starts in the first frame after it ends.
        nowSplashTime += Time.deltaTime;

        if (isPlayingApi == true)
        {
            return;
        }

        if (changePageFlag)
        {
            // The display time of 1.5 s plus the 0.5 s fade-in means the fade-out begins once 2 s
            // have passed.
            if (nowSplashTime >= (SplashTime + SplashFadeInTime))
            {
                GameManager.EndFade();
                // ChangePage is passed as the fade callback, so the page switches only after the
                // white fade-out.
                GameManager.PlayFade(GameManager.Fade.WhiteOut, SplashFadeOutTime, ChangePage);
                changePageFlag = false;
            }
        }
    }

    /// <summary>
    /// 画面遷移
    /// </summary>
    void ChangePage()
    {
        Login.ChangePage(SceneLogin.Page.HEADS_UP);

        Sound.GetInstance().StartProcessSettingSound();
    }

    /// <summary>
    /// ドメインAPIを処理
    /// </summary>
    /// <returns></returns>
    private IEnumerator ProcessDomainApi()
    {
        while (domainApi.IsDone == false)
        {
            yield return null;
        }

        // 成功したら変更
        if (domainApi.State == ApiConnect.STATE_SUCCESS)
        {
            System.Collections.IDictionary json = MiniJSON.Json.Deserialize(domainApi.ResponseJson) as System.Collections.IDictionary;

            if (json != null)
            {
                // APIドメインの変更
                string appDomain = Torteza.JsonAccessor.TryGetValueJ(json, "web_api_url", string.Empty);
                // A missing key gives an empty string, which is stored unchanged below.
                if (string.IsNullOrEmpty(appDomain) == false)
                {
                    appDomain = WWW.UnEscapeURL(appDomain);
                }

                // 画像ドメインの変更
                string imgDomain = Torteza.JsonAccessor.TryGetValueJ(json, "img_url", string.Empty);
                if (string.IsNullOrEmpty(imgDomain) == false)
                {
                    imgDomain = WWW.UnEscapeURL(imgDomain);
                }

                // battleIoドメインの変更
                string battleSocketUrl = Torteza.JsonAccessor.TryGetValueJ(json, "battle_api_url", string.Empty);
                if (string.IsNullOrEmpty(battleSocketUrl) == false)
                {
                    battleSocketUrl = WWW.UnEscapeURL(battleSocketUrl);
                }

                // lobbyIoドメインの変更
                string lobbySocketUrl = Torteza.JsonAccessor.TryGetValueJ(json, "lobby_api_url", string.Empty);
                if (string.IsNullOrEmpty(lobbySocketUrl) == false)
                {
                    lobbySocketUrl = WWW.UnEscapeURL(lobbySocketUrl);
                }

                string replaceDomain = appDomain.Replace("https://", string.Empty);
                Torteza.AppConfig.SetCustomAppDomain(replaceDomain);
                Torteza.AppConfig.SetCustomResourceDomain(imgDomain);
                Torteza.AppConfig.IsReviewMode = false;
                Torteza.SocketIO.SocketIOSettings.SetCustomBattleUrl(battleSocketUrl);
                Torteza.SocketIO.SocketIOSettings.SetCustomLobbyUrl(lobbySocketUrl);
            }
        }

        // Reached on both success and failure, which lets Update continue with the splash.
        isPlayingApi = false;
        yield break;
    }
}
