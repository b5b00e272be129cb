/*
 * Debug hub scene that builds a clickable menu of debug actions and shows the result of a test API
 * call. Start clones the template label once per entry, binds each clone's click to a handler
 * named by string, and then destroys the template. Most handlers switch to another debug scene
 * through GameManager. One handler opens an external browser, and the battle game-over entry posts
 * an API request through PlayConnect. Update polls the pending ApiConnect each frame, appends its
 * success or failure response to the on-screen log, and then drops the reference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;

/// <summary>
/// tortezaメンバーデバッグシーン
/// </summary>
public class SceneDebugTortezaMember : NativeBaseScene
{
    public Transform menuRoot;

    public UILabel baseLabel;

    float menuY = 0;

    /// <summary>
    /// The pending API request, or null; UpdateConnect clears it after logging its result.
    /// </summary>
    ApiConnect connect;

    [SerializeField]
    UILabel connectLogLabel;

    public List<UILabel> labelList = new List<UILabel>();

    /// <summary>
    /// Log text shown in connectLogLabel; each PlayConnect replaces it with a fresh builder, so
    /// only the latest request's log is shown.
    /// </summary>
    System.Text.StringBuilder sbConnectLog = new System.Text.StringBuilder();

    protected override void InitializeScene(bool isAutoLogin)
    {
        base.InitializeScene(isAutoLogin);
    }

    public override void DestroyScene()
    {
        base.DestroyScene();
    }
	
	void Start()
    {
        //メニュー生成
        if (menuRoot != null && baseLabel != null)
        {
            InitializeMenu();
        }
    }

    void Update()
    {
        UpdateConnect();
    }
    
    /// <summary>
    /// 接続更新
    /// </summary>
    void UpdateConnect()
    {
        // IsDone is checked first, so State and ResponseJson are read only after the request has
        // finished.
        if (connect != null && connect.IsDone == true)
        {
            if (connect.State == ApiConnect.STATE_SUCCESS)
            {
                AddConnectLog("Success:" + connect.ResponseJson + "\n");
            }
            else
            {
                AddConnectLog("Failed:" + connect.ResponseJson + "\n");
            }
            // Dropping the reference ensures each result is logged once and stops further polling.
            connect = null;
        }
    }

    void InitializeMenu()
    {
        // Labels are stacked top to bottom in this order; each second string names the method
        // invoked on click.
        AddMenuLabel("バトルキャンセル(GameOver)", "OnSelectedBattleGameOver");
        AddMenuLabel("APIテスト", "OnSelectedApi");
        AddMenuLabel("WebViewテスト", "OnSelectedWebView");
        AddMenuLabel("テキストテスト", "OnSelectedText");
        AddMenuLabel("Webデバッグメニュー", "OnSelectedDebugWebMenu");
        AddMenuLabel("アバター変更テスト", "OnSelectedAvatarChange");
        AddMenuLabel("アバターパフォーマンス検証", "OnSelectedAvatarPerformance");
        AddMenuLabel("Spineワークスペース", "OnSelectedSpineWorkspace");
        AddMenuLabel("Spineパフォーマンス検証", "OnSelectedSpinePerformance");
        AddMenuLabel("リソース管理テスト", "OnSelectedTestResourceManager");
        AddMenuLabel("課金テスト", "OnSelectedTestPurchase");
        AddMenuLabel("ブラウザテスト", "OnSelectedTestBrowser");
        AddMenuLabel("サウンドテスト", "OnSelectedTestSound");
        AddMenuLabel("エラーダイアログ確認", "OnSelectedDebugErrorDialog");
        AddMenuLabel("前のシーンに戻る(1回だけ）", "OnSelectedBeforeScene");
        AddMenuLabel("ﾁｭｰﾄﾘｱﾙパネル", "OnSelectedTutorialPanel");

        //ベースになったラベルを削除
        if (baseLabel != null)
        {
            // Destroyed last, because every AddMenuLabel call clones the template and reads its
            // height.
            GameObject.Destroy(baseLabel.gameObject);
            baseLabel = null;
        }
    }

    void AddMenuLabel(string labelName, string callbackMethod)
    {
        GameObject label = GameObject.Instantiate(baseLabel.gameObject) as GameObject;
        label.transform.parent = menuRoot;
        label.transform.localScale = Vector3.one;
        label.transform.localPosition = new Vector3(0, menuY, 0);
        UILabel uiLabel = label.GetComponent<UILabel>();
        uiLabel.name = labelName;
        uiLabel.text = labelName;

        UIEventTrigger eventTrigger = label.GetComponent<UIEventTrigger>();
        // If the template already has a UIEventTrigger, the clone inherits it and no callback is
        // attached.
        if(eventTrigger == null)
        {
            eventTrigger = label.AddComponent<UIEventTrigger>();
            EventDelegate eventDelegate = new EventDelegate(this, callbackMethod);
            eventTrigger.onClick.Add(eventDelegate);
        }
                
        labelList.Add(uiLabel);

        // With a template height of 30, the 16 entries land at y = 0, -40, and so on down to -600.
        menuY -= (baseLabel.height + 10);
    }
    
    void PlayConnect(Web.ApiUrl.API_ID apiId, IDictionary<string, object> postParams)
    {
        // Starting a new request replaces connect, so an earlier request that is still pending is
        // no longer polled or logged.
        sbConnectLog = new System.Text.StringBuilder();
        connect = new ApiConnect();
        connect.Init(apiId, true);

        
        // Every pair is copied as a POST parameter before Start; an empty dictionary sends none.
        foreach (var pair in postParams)
        {
            connect.AddPostParam(pair.Key, pair.Value);
        }
        connect.Start(true, true);
        AddConnectLog("Connect Start:"+apiId+"\n");
    }

    void AddConnectLog(string log)
    {
        sbConnectLog.Append(log);

        if (connectLogLabel != null)
        {
            // Without a label, the text still accumulates in the builder but is not shown.
            connectLogLabel.text = sbConnectLog.ToString();
        }
    }

    public void OnSelectedBackMenu()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedAvatarChange()
    {
        GameManager.ChangeScene(GameManager.Scene.TestAvatar, GameManager.Fade.BlackOut, 0.5f, 0f, true);
    }

    public void OnSelectedAvatarPerformance()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugCharactorPerformance, GameManager.Fade.BlackOut, 0.5f, 0f, true);
    }

    public void OnSelectedSpineWorkspace()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugSpineWorkspace, GameManager.Fade.BlackOut, 0.5f, 0f, true);
    }

    public void OnSelectedSpinePerformance()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugSpinePerformance, GameManager.Fade.BlackOut, 0.5f, 0f, true);
    }

    public void OnSelectedApi()
    {
        GameManager.ChangeScene(GameManager.Scene.TestApi, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedWebView()
    {
        GameManager.ChangeScene(GameManager.Scene.TestWebView, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedDebugWebMenu()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugWebMenu, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedText()
    {
        GameManager.ChangeScene(GameManager.Scene.TestText, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedTestResourceManager()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugResourceManager, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedTestPurchase()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugPurchase, GameManager.Fade.None, 0.5f, 0f, true);
    }


    public void OnSelectedTestBrowser()
    {
        string url = "https://test-server.example/help";
        // Passes a fixed URL to WebViewObject.OpenBrowser instead of changing scene.
        WebViewObject.OpenBrowser(url);
    }

    public void OnSelectedTestSound()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugSound, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedDebugErrorDialog()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugErrorDialog, GameManager.Fade.None, 0.5f, 0f, true);
    }

    public void OnSelectedBattleGameOver()
    {
        Dictionary<string, object> postParams = new Dictionary<string, object>();
        // Sends the game-over API with no parameters; the response appears in the log through
        // UpdateConnect.
        PlayConnect(Web.ApiUrl.API_ID.BATTLE_SCENE_GAME_OVER, postParams);
    }

    public void OnSelectedBeforeScene()
    {
        GameManager.ChangeBeforeScene(GameManager.Fade.None, 0.5F, 0f, true);
    }

    public void OnSelectedTutorialPanel()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugTutorialPanel, GameManager.Fade.None, 0.5f, 0f, true);
    }

    
    
}
