/*
 * Runs the shared footer navigation bar. Its six buttons fade the screen to black and then load a
 * fixed scene. SceneChangeInit records which known scene is loaded, refreshes the gacha and
 * board-part badges through FooterApi, and re-arms collider conversion. SetDisplay or
 * SetPanelDepth calls that arrive between SceneChangeInit and the next Update are stored, and that
 * Update applies them and resets each FooterBgCover's icon colour. Collider conversion is split
 * across one frame: Update reads and destroys colliders of the wrong type for the parent's layer,
 * and LateUpdate adds them back as the other type from the shared size and center tables.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza;
using UnityEngine.SceneManagement;

public class Footer : MonoBehaviour
{
    /// <summary>
    /// These are compared with the parent's layer. On layer 9 the footer's colliders become
    /// BoxCollider, on layer 8 they become BoxCollider2D, and on any other layer they are left as
    /// they are.
    /// </summary>
    const int CAMERA_LAYER_2DUI = 8;
    const int CAMERA_LAYER_3DUI = 9;
    
    /// <summary>
    /// These names are matched against the loaded scenes. BattleSelect and MultiSelect are both
    /// recorded as BATTLE.
    /// </summary>
    const string LOBBY       = "Lobby";
    const string BATTLE      = "BattleSelect";
    const string MULTI_SELECT= "MultiSelect";
    const string EQUIPMENT   = "Equipment";
    const string GASHA       = "Gasha";
    const string ABIRITY_BORD= "AbirityBord";
    const string SHOP        = "Shop";
    
    /// <summary>
    /// Set by the first Footer whose Awake runs; later instances leave it unchanged.
    /// </summary>
    static Footer Instance;

    [SerializeField]
    private FooterApi Api;

    [SerializeField]
    private FooterBgCover[] BgCover = new FooterBgCover[0];

    [SerializeField]
    private UIPanel FooterPanel;

    /// <summary>
    /// True from SceneChangeInit until the next Update. While it is set, SetDisplay and
    /// SetPanelDepth store their value instead of applying it.
    /// </summary>
    private bool intiFlag = false;
    private bool intiDisplayFlag = false;
    private bool intiPanelDepthFlag = false;
    /// <summary>
    /// Pending 3D collider data, keyed by each child that held a BoxCollider2D. ColliderConvert
    /// fills it in Update, and ColliderSet consumes and clears it in LateUpdate.
    /// </summary>
    private Dictionary<GameObject, Vector3> FooterSizeTable = new Dictionary<GameObject, Vector3>();
    private Dictionary<GameObject, Vector3> FooterCenterTable = new Dictionary<GameObject, Vector3>();
    
    /// <summary>
    /// The same tables for the 3D-to-2D direction, holding only the x and y of size and center.
    /// </summary>
    private Dictionary<GameObject, Vector2> FooterSizeTable2D = new Dictionary<GameObject, Vector2>();
    private Dictionary<GameObject, Vector2> FooterCenterTable2D = new Dictionary<GameObject, Vector2>();

    private bool colliderUpdateFlag = true; // 親オブジェクトが再配置された時に再度コンバートする用

    [HideInInspector]
    public string nowSceneName = string.Empty;
    public bool nowTopPage = true;
    private bool intiDisplay = true;
    /// <summary>
    /// The default depth that intiReset restores on each scene change.
    /// </summary>
    private int intiPanelDepth = 7;

    /// <summary>
    /// When this is false, a footer button does nothing if its own scene is loaded and nowTopPage
    /// is set. While it is true, every press changes scene.
    /// </summary>
    private bool isAllPush = true;

    /// <summary>
    /// インスタンス.
    /// </summary>
    public static Footer GetInstance()
    {
        if (Instance == null)
        {
            Instance = new Footer();
        }

        return Instance;
    }
    
    /// <summary>
    /// Awake.
    /// </summary>
    void Awake()
    {
        // Only the first Footer to wake registers itself as the instance.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// 自身のレイヤーで変換された時に、コライダーを3Dか2Dのどちらかに変換する
    /// </summary>
    void ColliderConvert()
    {
        // Runs every frame while the flag is set, and needs the footer to have a parent. Only
        // ColliderSet clears the flag, and only after it has rebuilt at least one collider, so
        // with nothing to convert this scan repeats every frame.
        if (colliderUpdateFlag)
        {
            // 親オブジェクトのレイヤーを取得
            var parent = gameObject.transform.parent.gameObject;
            // On layer 9 the footer first takes the parent's layer. Then every BoxCollider2D below
            // it, inactive ones included, is queued to become a BoxCollider.
            if (parent.layer == CAMERA_LAYER_3DUI)
            {
                GameObjectUtility.SetLayer(gameObject, parent.layer);
                
                var i = gameObject.GetComponentsInChildren<BoxCollider2D>(true);
                foreach (var col in i)
                {
                    var obj = col.gameObject;
                    // Example: a BoxCollider2D with size (200, 80) and offset (0, 10) is stored as
                    // size (200, 80, 1) and center (0, 10, 0). The depth of 1 gives the new box a
                    // non-zero thickness.
                    var colSize   = new Vector3(col.size.x, col.size.y, 1);
                    var colCenter = new Vector3(col.offset.x, col.offset.y, 0);
                    // Add throws on a key that is already present. Each child may therefore hold
                    // only one collider of the type being converted, and the tables must be empty,
                    // which ColliderSet ensures by clearing them.
                    FooterSizeTable.Add(obj, colSize);
                    FooterCenterTable.Add(obj, colCenter);
                    // The old collider is removed at once, so the new collider can be added later in
                    // LateUpdate.
                    DestroyImmediate(col);
                }
            }
            else if (parent.layer == CAMERA_LAYER_2DUI)
            {
                GameObjectUtility.SetLayer(gameObject, parent.layer);
                
                // On layer 8 the reverse runs: each BoxCollider is queued to become a
                // BoxCollider2D with the x and y of its size and center, and z is dropped.
                var i = gameObject.GetComponentsInChildren<BoxCollider>(true);
                foreach (var col in i)
                {
                    var obj = col.gameObject;
                    var colSize = new Vector2(col.size.x, col.size.y);
                    var colCenter = new Vector2(col.center.x, col.center.y);
                    FooterSizeTable2D.Add(obj, colSize);
                    FooterCenterTable2D.Add(obj, colCenter);
                    DestroyImmediate(col);
                }
            }
        }
    }

    /// <summary>
    /// WindowColliderをひとつひとつ変換する
    /// </summary>
    private void ColliderSet()
    {
        // Only one direction is rebuilt per call. Each recorded child gets a fresh collider of the
        // new type, and the tables are then cleared so that a later frame does not add it again.
        if (FooterSizeTable.Count > 0 && FooterCenterTable.Count > 0)
        {
            foreach (var key in FooterSizeTable.Keys)
            {
                var co = key.AddComponent<BoxCollider>();
                co.size = FooterSizeTable[key];
                if (FooterCenterTable.ContainsKey(key))
                {
                    co.center = FooterCenterTable[key];
                }
            }
            
            FooterSizeTable.Clear();
            FooterCenterTable.Clear();
            // Clearing the flag stops the per-frame scan until ColliderUpdate is called, which
            // SceneChangeInit does.
            colliderUpdateFlag = false;
        }
        else if (FooterSizeTable2D.Count > 0 && FooterCenterTable2D.Count > 0)
        {
            foreach (var key in FooterSizeTable2D.Keys)
            {
                var co = key.AddComponent<BoxCollider2D>();
                co.size = FooterSizeTable2D[key];
                if (FooterCenterTable2D.ContainsKey(key))
                {
                    co.offset = FooterCenterTable2D[key];
                }
            }
            
            FooterSizeTable2D.Clear();
            FooterCenterTable2D.Clear();
            colliderUpdateFlag = false;
        }
    }

    /// <summary>
    /// コライダーコンバートを再起動する用
    /// </summary>
    public void ColliderUpdate()
    {
        colliderUpdateFlag = true;
    }

    /// <summary>
    /// Footerのパネルにデプスを指定する
    /// </summary>
    /// <param name="depth">Depth.</param>
    public void SetPanelDepth(int depth)
    {
        // Outside the init window the depth goes straight to the UIPanel. Inside it, the value
        // waits for intiReflect.
        if (!intiFlag)
        {
            FooterPanel.depth = depth;
        }
        else
        {
           intiPanelDepth = depth;
           intiPanelDepthFlag = true;
        }
    }

    /// <summary>
    /// Footerの表示を切る
    /// </summary>
    /// <param name="active">If set to <c>true</c> active.</param>
    public void SetDisplay(bool active)
    {
        // Outside the init window the object is switched at once. SetActive(false) also stops this
        // component's Update and LateUpdate.
        if (!intiFlag)
        {
            gameObject.SetActive(active);
        }
        else
        {
            intiDisplay = active;
            intiDisplayFlag = true;
        }
    }
    
    /// <summary>
    /// Opens the init window and restores the defaults (shown, depth 7) that intiReflect applies
    /// for any pending flag.
    /// </summary>
    private void intiReset()
    {
        intiFlag = true;
        intiDisplay = true;
        intiPanelDepth = 7;
    }

    /// <summary>
    /// Called by Update after intiFlag is cleared, so these calls take the direct path. The pending
    /// flags are not cleared here. Once either one has been set, every later scene change applies
    /// its stored value again, and that value is the default unless a new call arrived during the
    /// window.
    /// </summary>
    private void intiReflect()
    {
        if (intiDisplayFlag)
        {
            SetDisplay(intiDisplay);
        }
        if (intiPanelDepthFlag)
        {
            SetPanelDepth(intiPanelDepth);
        }
    }

    public void SceneChangeInit()
    {
        // Scans every loaded scene, and a later match overwrites an earlier one. Example: Lobby at
        // index 0 and Shop at index 1 give SHOP.
        string nowSceneName = string.Empty;
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == LOBBY)
            { nowSceneName = LOBBY; }
            if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == BATTLE || UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == MULTI_SELECT)
            { nowSceneName = BATTLE; }
            if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == EQUIPMENT)
            { nowSceneName = EQUIPMENT; }
            if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == GASHA)
            { nowSceneName = GASHA; }
            if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == ABIRITY_BORD)
            { nowSceneName = ABIRITY_BORD; }
            if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == SHOP)
            { nowSceneName = SHOP; }
        }

        // If no known scene is loaded, the field keeps its previous value. The local variable, not
        // the field, drives the gacha flag below.
        if (!string.IsNullOrEmpty(nowSceneName))
        {
            this.nowSceneName = nowSceneName;
        }
        ColliderUpdate();
        intiReset();
        // Away from the lobby, including when no known scene was found, the first-gacha flag is
        // cleared and the tutorial icon stays hidden. In the lobby the flag is set, so the icon
        // follows isFirstGasya.
        if (nowSceneName != LOBBY)
        {
            Api.FooterData.isFirstGasyaFlag = false;
        }
        else if (nowSceneName == GASHA)
        {
            Api.FooterData.isFirstGasyaFlag = false;
            Api.FooterData.isFirstGasya = 1;
        }
        else
        {
            Api.FooterData.isFirstGasyaFlag = true;
        }
        // The tutorial icon is updated from the data already held. AccessFooter then fetches fresh
        // values from the server and updates the icons again.
        Api.GasyaTutorialIconSetActive();
        Api.AccessFooter();
    }
    
    void Update()
    {
        // The first Update after SceneChangeInit closes the init window and applies the deferred
        // values. It also marks each FooterBgCover to reset its icon alpha in the cover's own
        // LateUpdate.
        if (intiFlag)
        {
            intiFlag = false;
            intiReflect();
            ButtonColorReset();
        }

        // Conversion runs in Update and re-adding in LateUpdate, after the old colliders have been
        // removed.
        ColliderConvert();        
    }

    void LateUpdate()
    {
        ColliderSet();
    }

    public void ButtonColorReset()
    {
        // Each cover's LateUpdate sees initFlag once and sets its icon sprite alpha to 0.01.
        for (int i = 0; i < BgCover.Length; i++) { BgCover[i].initFlag = true; }
    }

    public void OnBtnLobbyIconON()
    {
        // The loop runs only when isAllPush is false. In that case, pressing the button of a scene
        // that is loaded while nowTopPage is set does nothing.
        bool checkLobby = true;
        if(!isAllPush)
        { for (int i = 0; i < SceneManager.sceneCount; i++)
            { if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == LOBBY && nowTopPage) { checkLobby = false; } } }
        if (checkLobby)
        {
            // ChengeSceneLobby is passed to PlayFade, so the fade starts the scene change rather
            // than this handler.
            GameManager.EndFade();
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeSceneLobby);
        }
    }
    void ChengeSceneLobby()
    {
        // No fade is requested here, because the button handler has already played the black-out.
        GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0.0f, true);
    }

    public void OnBtnBattleIconON()
    {
        // Same pattern as the lobby button. Only a loaded scene named exactly BattleSelect blocks
        // the press; MultiSelect does not, although SceneChangeInit records both as BATTLE.
        bool checkBattle = true;
        if (!isAllPush)
        { for (int i = 0; i < SceneManager.sceneCount; i++)
            { if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == BATTLE && nowTopPage) { checkBattle = false; } } }
        if (checkBattle)
        {
            GameManager.EndFade();
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeSceneBattle);
        }
    }
    void ChengeSceneBattle()
    {
        GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.None, 0.5f, 0.0f, true);
    }

    public void OnBtnEquipmentIconON()
    {
        // Same pattern for the Equipment scene.
        bool checkEquipment = true;
        if (!isAllPush)
        { for (int i = 0; i < SceneManager.sceneCount; i++)
            { if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == EQUIPMENT && nowTopPage) { checkEquipment = false; } } }
        if (checkEquipment)
        {
            GameManager.EndFade();
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeSceneEquipment);
        }
    }
    void ChengeSceneEquipment()
    {
        GameManager.ChangeScene(GameManager.Scene.Equipment, GameManager.Fade.None, 0.5f, 0.0f, true);
    }

    public void OnBtnGasyaIconON()
    {
        // Same pattern for the Gasha scene.
        bool checkGasya = true;
        if (!isAllPush)
        { for (int i = 0; i < SceneManager.sceneCount; i++)
            { if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == GASHA && nowTopPage) { checkGasya = false; } } }
        if (checkGasya)
        {
            GameManager.EndFade();
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeSceneGasya);
        }
    }
    void ChengeSceneGasya()
    {
        GameManager.ChangeScene(GameManager.Scene.Gasha, GameManager.Fade.None, 0.5f, 0.0f, true);
    }

    public void OnBtnAbirityBordIconON()
    {
        // Same pattern for the AbirityBord scene.
        bool checkAbirityBord = true;
        if (!isAllPush)
        { for (int i = 0; i < SceneManager.sceneCount; i++)
            { if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == ABIRITY_BORD && nowTopPage) { checkAbirityBord = false; } } }
        if (checkAbirityBord)
        {
            GameManager.EndFade();
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeSceneAbirityBord);
        }
    }
    void ChengeSceneAbirityBord()
    {
        GameManager.ChangeScene(GameManager.Scene.AbirityBord, GameManager.Fade.None, 0.5f, 0.0f, true);
    }

    public void OnBtnShopIconON()
    {
        // Same pattern for the Shop scene.
        bool checkShop = true;
        if (!isAllPush)
        { for (int i = 0; i < SceneManager.sceneCount; i++)
            { if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == SHOP && nowTopPage) { checkShop = false; } } }
        if (checkShop)
        {
            GameManager.EndFade();
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeSceneShop);
        }
    }
    void ChengeSceneShop()
    {
        GameManager.ChangeScene(GameManager.Scene.Shop, GameManager.Fade.None, 0.5f, 0.0f, true);
    }

    /// <summary>
    /// Returns the name stored by the last SceneChangeInit that found a known scene. The field
    /// starts empty.
    /// </summary>
    public string GetNowSceneName()
    {
        return nowSceneName;
    }

    public FooterApi getFooterApi()
    {
        return Api;
    }
}
