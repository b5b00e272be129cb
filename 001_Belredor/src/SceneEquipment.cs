/*
 * Drives the equipment scene. It fetches the player's equipment, boosters, growth tables,
 * evolution recipes and set data from the server and keeps them in shared public fields. It then
 * switches between child views and two detail panels that read and change that state. Start
 * attaches header and footer, picks the music and launches LoadEquipmentData, which loads the
 * equipment list before the set data and then snapshots the equipped items as defaults. Every
 * server call is a coroutine that waits for the shared isConnecting flag, replaces the single
 * connect object, polls it until done and applies the response only on success. Child views
 * receive this scene through Boot and call back into it for navigation and for these request
 * coroutines.
 */
using UnityEngine;
using MiniJSON;
using Torteza.Net;
using Belredor.Data;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Game money is only changed inside the request coroutines below, from server responses or from
/// locally summed sale prices. The equipment lists are public so the booted views can read and
/// filter them directly.
/// </summary>
public class SceneEquipment : NativeBaseScene
{
    /// <summary>
    /// 装備シーン画面状態
    /// </summary>
    public enum ViewState
    {
        /// <summary>
        /// The numeric values of these members double as indices into viewObjectList in ChangeView
        /// and BackEquipmentDetail, so Top is 0 and Archive is 7. Reordering or inserting members
        /// means reordering the serialized object list to match.
        /// </summary>
        Top,            // TOP
        Equip,          // 無印（装備の着脱）
        /// <summary>
        /// One list screen serves both build-up and evolution; the private toBuildup flag decides
        /// which mode it boots in and which state follows a selection.
        /// </summary>
        BasementList,   // 装備一覧
        BuildUp,        // 強化（BuildUp）
        Evolution,      // 進化
        Sale,           // 売却
        Rebirth,        // 生まれ変わり
        Archive,        // 図鑑
    };

    // チュートリアル用(予定)
    [HideInInspector] public bool isTutorialBuildup;
    /// <summary>
    /// Like isTutorialBuildup, these are set from the equipment list response, where the value 1
    /// becomes true and any other number false.
    /// </summary>
    [HideInInspector] public bool isTutorialEquipment;
    [HideInInspector] public bool isTutorialEvolution;
    /// <summary>
    /// Defaults to true when the list response has no visible_head key, and is flipped by
    /// SetHeadEquipViewing only after the server accepts the change.
    /// </summary>
    [HideInInspector] public bool isShowHead;

    /// <summary>
    /// 現在のシーンの状態
    /// </summary>
    public ViewState state { get; private set; }
    /// <summary>
    /// ゲームマネー
    /// </summary>
    public int          gameMoney { get; private set; }
    /// <summary>
    /// ゲームマネーの最大所持数
    /// </summary>
    public int          maxGameMoney { get; private set; }
    /// <summary>
    /// 見た目の着せ替え設定をONにしているかどうか
    /// </summary>
    public bool         enabledViewSet { get; private set; }
    /// <summary>
    /// 最大所持数
    /// </summary>
    public int          possessionMaxCnt { get; private set; }
    /// <summary>
    /// スキルランクアップ補正値(同じ装備タイプ、カテゴリ違い)
    /// </summary>
    public float        rankUpConst_SameType { get; private set; }
    /// <summary>
    /// スキルランクアップ補正値(同じ装備、ダメージタイプ違い)
    /// </summary>
    public float        rankUpConst_SameWeaponType { get; private set; }
    /// <summary>
    /// 装備リスト
    /// </summary>
    public List<EquipmentDetail>    equipmentList = new List<EquipmentDetail>();
    /// <summary>
    /// ブースターリスト
    /// </summary>
    public List<Booster>            boosterList = new List<Booster>();
    /// <summary>
    /// 強化経験表
    /// </summary>
    public List<BuildupExp>         buildupExpList = new List<BuildupExp>();
    /// <summary>
    /// 属性ごとのブースター経験値ボーナス
    /// </summary>
    public Dictionary<int, int>     attributeExpBonus = new Dictionary<int, int>();
    /// <summary>
    /// カテゴリごとのブースター経験値ボーナス
    /// </summary>
    public Dictionary<int, int>     sameTypeExpBonus = new Dictionary<int, int>();
    /// <summary>
    /// 装備レアリティ毎のGAMEマネー消費レート
    /// </summary>
    public Dictionary<int, float>   costGameMoneyRate = new Dictionary<int, float>();
    /// <summary>
    /// 装備Lv毎のGAMEマネー消費レート
    /// </summary>
    public Dictionary<int, int>     costGameMoneyLevel = new Dictionary<int, int>();
    /// <summary>
    /// 進化情報リスト
    /// </summary>
    public List<Evolution>          evolutionList = new List<Evolution>();
    /// <summary>
    /// 進化アイテムリスト
    /// </summary>
    public List<EvolutionItem>      evolutionItemList = new List<EvolutionItem>();
    /// <summary>
    /// 装備中の装備データリスト
    /// </summary>
    public List<EquipmentSetData>   equipSetData = new List<EquipmentSetData>();
    /// <summary>
    /// 後衛の見た目用Id
    /// </summary>
    public List<GuardianEquipIds>   guardianEquipId = new List<GuardianEquipIds>();
    /// <summary>
    /// 見た目非適用時の店主ステータス
    /// </summary>
    public AbilityBoardParameter    abilityParameter;
    /// <summary>
    /// サブ装備可能数情報
    /// </summary>
    public List<EnableSubEquipGen>  enableSubEquipGen = new List<EnableSubEquipGen>();

    /// <summary>
    /// 機能ごとのViewが格納されているゲームオブジェクトのリスト.
    /// </summary>
    /// <remarks>SceneStateの並び順で格納する</remarks>
    [SerializeField] GameObject             parentCamera;
    /// <summary>
    /// The equipment detail panel is not part of viewObjectList, so ChangeView's loop never hides
    /// it; ShowBackTop and the detail methods switch it on and off explicitly.
    /// </summary>
    [SerializeField] GameObject             equipDetailObject;
    /// <summary>
    /// The guardian detail panel is likewise outside viewObjectList and is shown only through
    /// ShowGuardianDetail, alternating with the equipment detail panel.
    /// </summary>
    [SerializeField] GameObject             guardianDetailObject;
    /// <summary>
    /// Must hold one object per ViewState member in enum order, because ChangeView indexes it with
    /// the state's integer value. Rebirth and Archive still need an entry even though no component
    /// is booted for them.
    /// </summary>
    [SerializeField] List<GameObject>       viewObjectList;

    // リスト選択で、進化先と強化先どちらかを確認するフラグ
    bool toBuildup;
    // データを読み込み終えたかどうか
    bool isInit;
    /// <summary>
    /// Snapshots of the items marked Main, Sub and shown in the main view, rebuilt by
    /// UpdateDefaultEquipment. ReloadDefaultEquipment uses them to restore the loadout after the
    /// user experiments. They hold the same objects that were in equipmentList when the snapshot
    /// was taken.
    /// </summary>
    public List<EquipmentDetail>   defaultMainEquipment = new List<EquipmentDetail>();
    public List<EquipmentDetail>   defaultSubEquipment = new List<EquipmentDetail>();
    public List<EquipmentDetail>   defaultAppearanceEquipment = new List<EquipmentDetail>();

    /// <summary>
    /// The object of the current state, assigned only in ChangeView. BackEquipmentDetail and
    /// OnBackKey fetch the active view's component from it.
    /// </summary>
    GameObject viewObject;
    /// <summary>
    /// The base equipment chosen in the list through co_SelectedBasement, handed to the build-up or
    /// evolution view when it boots.
    /// </summary>
    EquipmentDetail detail;
    
    // 通信クラス
    ApiConnect connect;
    // 通信中かどうか
    bool isConnecting;

    /// <summary>
    /// Unity entry point. It prepares shared UI and music, shows an empty Top at once, and starts
    /// the asynchronous data load.
    /// </summary>
    private void Start()
    {
        // Header and footer are parented under the camera object and both set to panel depth 1 so
        // they draw consistently with this scene's panels.
        AttachHeaderObject(parentCamera.transform);
        AttachFooterObject(parentCamera.transform);
        Header.GetInstance().SetPanelDepth(1);
        Footer.GetInstance().SetPanelDepth(1);
        // A propose gauge from 60 to 70 inclusive selects BGM ID_03, anything else ID_02; for
        // example 65 picks ID_03 while 59 or 71 pick ID_02.
        if (Header.GetInstance().GetProposeGeuge() >= 60 && Header.GetInstance().GetProposeGeuge() <= 70)
        {
            Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_03);
        }
        else
        {
            Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_02);
        }

        // Marks data as not yet loaded until LoadEquipmentData finishes.
        isInit = false;

        // Top is activated immediately so the screen is not blank while requests run;
        // LoadEquipmentData shows it again when the data has arrived.
        ShowBackTop();

        // Runs as a coroutine so the requests below can wait frame by frame without blocking the
        // scene.
        StartCoroutine(LoadEquipmentData());
    }

    /// <summary>
    /// 装備データをロードする
    /// </summary>
    private IEnumerator LoadEquipmentData()
    {
        // Polls once per frame while GameManager.IsConnectingArrive() is true, so this scene's
        // requests start only after that condition clears.
        while (GameManager.IsConnectingArrive())
        {
            yield return null;
        }

        // The order matters. The list must be loaded before the set data is processed, because
        // UpdateDefaultEquipment marks set items by looking them up by id in equipmentList. Each
        // yield waits for the inner coroutine to run to its end.
        yield return StartCoroutine(LoadEquipmentList());
        yield return StartCoroutine(LoadEquipmentSet());

        // 初期装備を設定
        UpdateDefaultEquipment();

        // From here the shared lists are filled, or left empty if the list request failed.
        isInit = true;

        // Shows Top again, which also turns off both detail panels and resets state in case the
        // user navigated while the data was loading.
        ShowBackTop();
    }

    /// <summary>
    /// 初期装備情報更新
    /// </summary>
    public void UpdateDefaultEquipment()
    {
        // Three passes over equipmentList rebuild the Main, Sub and appearance snapshots. Clearing
        // first keeps entries from accumulating when this runs again after a sale, build-up or
        // evolution.
        if (defaultMainEquipment.Count > 0)
        {
            defaultMainEquipment.Clear();
        }
        // Items whose equippedType equals EquipmentStatus.Main are collected; SetEquip items are
        // never included because they are marked only after these passes.
        foreach (EquipmentDetail data in equipmentList)
        {
            if (data.equippedType == (int)PlayerEquipmentInfo.EquipmentStatus.Main)
            {
                defaultMainEquipment.Add(data);
            }
        }

        if (defaultSubEquipment.Count > 0)
        {
            defaultSubEquipment.Clear();
        }
        foreach (EquipmentDetail data in equipmentList)
        {
            if (data.equippedType == (int)PlayerEquipmentInfo.EquipmentStatus.Sub)
            {
                defaultSubEquipment.Add(data);
            }
        }

        if (defaultAppearanceEquipment.Count > 0)
        {
            defaultAppearanceEquipment.Clear();
        }
        foreach (EquipmentDetail data in equipmentList)
        {
            // The appearance snapshot is independent of equippedType: any item with
            // equipedMainView set is included, whether or not it is also Main or Sub.
            if (data.equipedMainView)
            {
                defaultAppearanceEquipment.Add(data);
            }
        }

        // セット装備も格納（先に格納している装備があるので、装備してないかどうかで確認）
        if (equipSetData.Count > 0)
        {
            // Runs after the snapshots, so items marked SetEquip here stay out of every default
            // list. Only items still at None are changed, so an item that is both Main and part of
            // a set remains Main.
            foreach (EquipmentSetData setData in equipSetData)
            {
                // Set entries whose id has no match in equipmentList, such as items already sold,
                // are skipped without error.
                EquipmentDetail equip = equipmentList.Find(x => x.id == setData.id);
                if (equip != null)
                {
                    if (equip.equippedType == (int)PlayerEquipmentInfo.EquipmentStatus.None)
                    {
                        equip.equippedType = (int)PlayerEquipmentInfo.EquipmentStatus.SetEquip;
                    }
                }
            }
        }
    }
    /// <summary>
    /// 見た目装備用初期装備更新
    /// </summary>
    public void UpdateDefaultAppearanceEquipment()
    {
        // Fills the appearance snapshot only while it is empty; when it already has entries it is
        // left untouched, unlike UpdateDefaultEquipment, which always rebuilds it.
        if (defaultAppearanceEquipment.Count == 0)
        {
            foreach (EquipmentDetail data in equipmentList)
            {
                if (data.equipedMainView)
                {
                    defaultAppearanceEquipment.Add(data);
                }
            }
        }
    }

    /// <summary>
    /// 装備を初期装備にリセットする
    /// </summary>
    public void ReloadDefaultEquipment()
    {
        // 着用装備を一旦全部なくす
        foreach (EquipmentDetail data in equipmentList)
        {
            // Every item is cleared first so that anything equipped since the snapshot is removed
            // before the defaults are applied again.
            data.equippedType = (int)PlayerEquipmentInfo.EquipmentStatus.None;
            data.equipedMainView = false;
        }

        // 先に装備している物を格納する
        if (defaultMainEquipment.Count > 0)
        {
            // Each entry of the Main snapshot is marked Main again.
            foreach (EquipmentDetail main in defaultMainEquipment)
            {
                EquipmentDetail equip = equipmentList.Find(x => x.id == main.id);
                if (main != null)
                {
                    main.equippedType = (int)PlayerEquipmentInfo.EquipmentStatus.Main;
                }
            }
        }
        if (defaultSubEquipment.Count > 0)
        {
            foreach (EquipmentDetail sub in defaultSubEquipment)
            {
                // Sub and appearance entries are looked up again by id in equipmentList; ids that
                // are no longer present are skipped.
                EquipmentDetail equip = equipmentList.Find(x => x.id == sub.id);
                if (equip != null)
                {
                    equip.equippedType = (int)PlayerEquipmentInfo.EquipmentStatus.Sub;
                }
            }
        }
        if (defaultAppearanceEquipment.Count > 0)
        {
            foreach (EquipmentDetail appearance in defaultAppearanceEquipment)
            {
                EquipmentDetail equip = equipmentList.Find(x => x.id == appearance.id);
                if (equip != null)
                {
                    equip.equipedMainView = true;
                }
            }
        }

        // 初期装備には含めないセット装備の情報を格納する
        if (equipSetData.Count > 0)
        {
            // Set membership is applied last and only to items left at None, giving the same
            // precedence as UpdateDefaultEquipment: Main and Sub win over SetEquip.
            foreach (EquipmentSetData setData in equipSetData)
            {
                EquipmentDetail equip = equipmentList.Find(x => x.id == setData.id);
                if (equip != null)
                {
                    if (equip.equippedType == (int)PlayerEquipmentInfo.EquipmentStatus.None)
                    {
                        equip.equippedType = (int)PlayerEquipmentInfo.EquipmentStatus.SetEquip;
                    }
                }
            }
        }
    }

    /// <summary>
    /// TOPの画面表示
    /// </summary>
    public void ShowBackTop()
    {
        // Both detail panels are turned off here because ChangeView only toggles the objects in
        // viewObjectList.
        equipDetailObject.SetActive(false);
        guardianDetailObject.SetActive(false);
        state = ViewState.Top;
        ChangeView();
    }

    /// <summary>
    /// 現在の画面状態を返す
    /// </summary>
    /// <returns>現在の画面状態</returns>
    public ViewState GetViewState()
    {
        return state;
    }

    /// <summary>
    /// 外部から画面状態を変更する時用
    /// </summary>
    public void CallChangeView(ViewState _state)
    {
        // No check is made that the new state differs from the old one; ChangeView deactivates and
        // reboots the view even when the state is unchanged.
        state = _state;
        ChangeView();
    }

    /// <summary>
    /// 画面状態に応じて、表示するViewを変更する
    /// </summary>
    private void ChangeView()
    {
        // Deactivates every view first, so after the next two steps only the current state's
        // object is active.
        foreach (var obj in viewObjectList)
        {
            obj.SetActive(false);
        }

        // The index comes from the enum value; for BuildUp, whose value is 3, this picks the
        // fourth object in the list.
        viewObject = viewObjectList[(int)state];
        viewObject.SetActive(true);

        switch (state)
        {
            case ViewState.Equip:
                // Boot receives this scene each time the Equip state is entered, so the view
                // re-initialises on every visit rather than keeping earlier UI state.
                EquipWeaponEquipment equip = viewObject.GetComponent<EquipWeaponEquipment>();
                if (equip != null)
                {
                    equip.isSetBeforeTotal = false;
                    equip.Boot(this);
                }
                break;
            case ViewState.BasementList:
                EquipPartsListView list = viewObject.GetComponent<EquipPartsListView>();
                if (list != null)
                {
                    // Sort conditions are reset before each boot. toBuildup then picks build-up or
                    // evolution list mode, and co_SelectedBasement is passed as the callback the
                    // list calls when an item is chosen.
                    list.ResetSortCondition();
                    if (toBuildup)
                    {
                        list.BasementBoot(this, EquipListItem.ListMode.BasementBuildup, co_SelectedBasement);
                    }
                    else
                    {
                        list.BasementBoot(this, EquipListItem.ListMode.BasementEvolution, co_SelectedBasement);
                    }
                }
                break;
            // BuildUp and Evolution share the EquipBuildEvo component and both receive the base
            // item held in detail; only the view object, chosen by index, differs.
            case ViewState.BuildUp:
            case ViewState.Evolution:
                EquipBuildEvo buildevo = viewObject.GetComponent<EquipBuildEvo>();
                if (buildevo != null)
                {
                    buildevo.Boot(this, detail);
                }
                break;
            case ViewState.Sale:
                EquipSale sale = viewObject.GetComponent<EquipSale>();
                if (sale != null)
                {
                    sale.Boot(this);
                }
                break;
            // Rebirth and Archive only have their object activated; no component is booted for
            // them.
            case ViewState.Rebirth:
                // 生まれ変わり
                break;
            case ViewState.Archive:
                // 図鑑
                break;
        }
    }

    /// <summary>
    /// 強化・進化に利用する母艦を選択した際の処理
    /// </summary>
    public void co_SelectedBasement(EquipmentDetail _detail)
    {
        // Called by the base list when an item is picked. toBuildup, set earlier by
        // OnSelectBuildUp or OnSelectEvorution, decides whether the build-up or evolution screen
        // opens next.
        detail = _detail;

        // 強化か進化のボタンが押された、という記憶があるのでその通りの画面を開く
        if (toBuildup)
        {
            state = ViewState.BuildUp;
        }
        else
        {
            state = ViewState.Evolution;
        }
        ChangeView();
    }

    //情報ページに遷移
    public void ShowEquipmentDetail(EquipmentDetail detail, System.Action<bool, EquipmentDetail> _callback = null)
    {
        // The loop variable shadows the viewObject field, so the field keeps pointing at the
        // current state's view, which BackEquipmentDetail relies on when returning.
        foreach (var viewObject in viewObjectList)
        {
            viewObject.SetActive(false);
        }
        Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);

        // state is not changed while the detail panel is open, so returning can restore the same
        // view.
        equipDetailObject.SetActive(true);

        EquipEquipmentDetail eed = equipDetailObject.GetComponent<EquipEquipmentDetail>();
        if (eed != null)
        {
            // The optional callback is passed to the detail panel unchanged and is not used by
            // this scene.
            eed.Boot(this, detail, _callback);
        }
    }

    //装備詳細から戻る
    public void BackEquipmentDetail()
    {
        // Reactivates the view of the unchanged state without calling ChangeView, so the view is
        // not rebooted. Only Sale and BuildUp reload their lists so changes made while the detail
        // panel was open show up.
        equipDetailObject.SetActive(false);
        viewObjectList[(int)state].SetActive(true);

        //売却の場合
        if (state == ViewState.Sale)
        {
            EquipSale eSale = viewObject.GetComponent<EquipSale>();
            if (eSale != null)
            {
                eSale.CallReloadList();
            }
        }
        //強化の場合
        else if (state == ViewState.BuildUp)
        {
            EquipBuildEvo ebe = viewObject.GetComponent<EquipBuildEvo>();
            if (ebe != null)
            {
                ebe.CallReloadList();
            }
        }
    }

    /// <summary>
    /// 後衛見た目装備詳細表示
    /// </summary>
    public void ShowGuardianDetail(int id, int attribute)
    {
        // Swaps from the equipment detail panel to the guardian detail panel and boots it with the
        // given id and attribute.
        equipDetailObject.SetActive(false);
        guardianDetailObject.SetActive(true);

        EquipGuardianDetail ed = guardianDetailObject.GetComponent<EquipGuardianDetail>();
        if (ed != null)
        {
            ed.Boot(this, id, attribute);
        }
    }

    /// <summary>
    /// 後衛装備詳細から店主着用装備詳細を表示
    /// </summary>
    public void ShowEquipDetail_Guardian(PlayerEquipmentInfo.EquipmentCategory category)
    {
        // Returns from guardian detail to equipment detail and asks it to open the given category;
        // the equipment detail panel is not rebooted here.
        guardianDetailObject.SetActive(false);
        equipDetailObject.SetActive(true);

        EquipEquipmentDetail ed = equipDetailObject.GetComponent<EquipEquipmentDetail>();
        if (ed != null)
        {
            ed.OpenCategory(category);
        }
    }

    /// <summary>
    /// 後衛装備詳細から戻る
    /// </summary>
    public void BackGuardianDetail()
    {
        // Unlike ShowEquipDetail_Guardian, this only swaps the panels back and leaves the
        // equipment detail as it was.
        guardianDetailObject.SetActive(false);
        equipDetailObject.SetActive(true);
    }

    /// <summary>
    /// ボードの頭装備表示設定を変える
    /// </summary>
    public IEnumerator ShowHeadSettingChange(System.Action callback)
    {
        // Starts the request as a separate coroutine and ends at once, so a caller that yields on
        // this returns before the request finishes. Completion is reported only through the
        // callback.
        StartCoroutine(SetHeadEquipViewing(callback));
        yield break;
    }

    //ボタン押下バック遷移
    public void OnReturnHome()
    {
        // Any running fade is ended first, then a 0.15 second black-out fade runs, and when it
        // completes the Lobby scene is loaded with Fade.None.
        GameManager.EndFade();
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, () => { GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0f); });
    }

    /// <summary>
    /// (旧マイルームシーン)装備ボタンを押した際に動く
    /// </summary>
    public void OnSelectEquip()
    {
        // Direct equipping does not use the base list, so toBuildup is cleared before switching.
        state = ViewState.Equip;
        toBuildup = false;
        ChangeView();
    }

    /// <summary>
    /// (旧マイルームシーン)強化ボタンを押した際に動く
    /// </summary>
    public void OnSelectBuildUp()
    {
        // toBuildup must be set before ChangeView, because the list boots in build-up mode from it
        // and co_SelectedBasement reads it again when an item is chosen.
        state = ViewState.BasementList;
        toBuildup = true;
        ChangeView();
    }

    /// <summary>
    /// (旧マイルームシーン)進化ボタンを押した際に動く
    /// </summary>
    public void OnSelectEvorution()
    {
        // The same base list as build-up, but with toBuildup false it boots in evolution mode and
        // a selection leads to the Evolution state.
        state = ViewState.BasementList;
        toBuildup = false;
        ChangeView();
    }

    /// <summary>
    /// Sale, Rebirth and Archive clear toBuildup the same way; the flag is only read by the base
    /// list and co_SelectedBasement.
    /// </summary>
    public void OnSelectSale()
    {
        state = ViewState.Sale;
        toBuildup = false;
        ChangeView();
    }

    public void OnSelectRebirth()
    {
        state = ViewState.Rebirth;
        toBuildup = false;
        ChangeView();
    }

    public void OnSelectArchive()
    {
        state = ViewState.Archive;
        toBuildup = false;
        ChangeView();
    }

    public override void OnBackKey()
    {
        // Header handling comes first; when it reports that it consumed the key, nothing else
        // runs.
        if (OnBackKeyHeader())
        {
            return;
        }
        {
            // Open detail panels take priority over the current view, and the equipment detail is
            // checked before the guardian detail; each panel handles the key itself.
            if (equipDetailObject.activeSelf)
            {
                EquipEquipmentDetail eDetail = equipDetailObject.GetComponent<EquipEquipmentDetail>();
                if (eDetail != null)
                {
                    eDetail.CallOnBackKey();
                }
            }
            else if (guardianDetailObject.activeSelf)
            {
                EquipGuardianDetail gDetail = guardianDetailObject.GetComponent<EquipGuardianDetail>();
                if (gDetail != null)
                {
                    gDetail.CallOnBackKey();
                }
            }
            else
            {
                // Only one action runs per key press. States without a case here, Rebirth and
                // Archive, ignore the back key.
                switch (state)
                {
                    // On Top, back leaves the scene through the same fade used by the home button.
                    case ViewState.Top:
                        OnReturnHome();
                        break;
                    case ViewState.Equip:
                        EquipWeaponEquipment equip = viewObject.GetComponent<EquipWeaponEquipment>();
                        if (equip != null)
                        {
                            equip.CallOnBackButton();
                        }
                        break;
                    case ViewState.BuildUp:	// Fall throw.
                    case ViewState.Evolution:
                        EquipBuildEvo buildevo = viewObject.GetComponent<EquipBuildEvo>();
                        if (buildevo != null)
                        {
                            buildevo.CallOnBackKey();
                        }
                        break;
                    // The list handles the key itself when CallOnBackKey_Other returns true;
                    // otherwise the scene returns to Top. If the component is missing, nothing
                    // happens.
                    case ViewState.BasementList:
                        EquipPartsListView list = viewObject.GetComponent<EquipPartsListView>();
                        if (list != null)
                        {
                            if (list.CallOnBackKey_Other())
                            {
                                return;
                            }
                            ShowBackTop();
                        }
                        break;
                    case ViewState.Sale:
                        EquipSale sale = viewObject.GetComponent<EquipSale>();
                        if (sale != null)
                        {
                            sale.CallOnBackKey();
                        }
                        break;
                }
            }
        }
        
    }

    // API通信部分は装備機能ビューを跨いで同時通信はしない仕様なのでSceneクラスに持たせてあります
    // 装備一覧取得
    public IEnumerator LoadEquipmentList()
    {
        // Waits for account logon and for any other request of this scene. There is no yield
        // between the end of this loop and isConnecting being set, so two coroutines on Unity's
        // main thread cannot both get past it.
        while (Account.Controller.IsLogon() == false || isConnecting == true)
        {
            yield return null;
        }

        // Drops the previous connection object; only one ApiConnect is held at a time and it is
        // replaced for each request.
        if (connect != null)
        {
            connect = null;
        }
        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.EQUIP_LIST);
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        // Polls once per frame until the request finishes, whether it succeeded or not.
        while (connect.IsDone == false)
        {
            yield return null;
        }

        // On failure nothing is parsed, and every list and value keeps its previous contents.
        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            string jsonStr = connect.ResponseJson;
            IDictionary data = (IDictionary)Json.Deserialize(jsonStr);

            if (data != null)
            {
                // Numeric flags are read by calling ToString, then int.Parse, then comparing with
                // 1, so "1" becomes true and 0 or 2 become false.
                string tutorialBuildup = data["is_tutorial_for_buildup"].ToString();
                isTutorialBuildup = int.Parse(tutorialBuildup) == 1 ? true : false;

                string tutorialEquip = data["is_tutorial_for_equipment"].ToString();
                isTutorialEquipment = int.Parse(tutorialEquip) == 1 ? true : false;

                string tutorialEvolution = data["is_tutorial_for_promoter"].ToString();
                isTutorialEvolution = int.Parse(tutorialEvolution) == 1 ? true : false;

                // Money and the possession limit are parsed as int; the two rank-up constants
                // below are parsed as float.
                string money = data["game_money"].ToString();
                gameMoney = int.Parse(money);

                string moneyMax = data["game_money_max"].ToString();
                maxGameMoney = int.Parse(moneyMax);

                string viewSetEnable = data["enabled_view_set"].ToString();
                enabledViewSet = (int.Parse(viewSetEnable) == 1) ? true : false;

                string possessionMax = data["possession_max_cnt"].ToString();
                possessionMaxCnt = int.Parse(possessionMax);

                string rankUpSameType = data["rank_up_for_equipment_type"].ToString();
                rankUpConst_SameType = float.Parse(rankUpSameType);

                string rankUpWeaponType = data["rank_up_for_weapon_type"].ToString();
                rankUpConst_SameWeaponType = float.Parse(rankUpWeaponType);

                // visible_head is optional; when it is absent the head is treated as shown.
                if (data.Contains("visible_head"))
                {
                    string showHead = data["visible_head"].ToString();
                    isShowHead = int.Parse(showHead) == 1 ? true : false;
                }
                else
                {
                    isShowHead = true;
                }

                // The same JSON is parsed a second time; the sections below are read only if they
                // are present and are JSON objects, and are skipped otherwise.
                IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
                if (dic != null)
                {
                    if (dic.Contains("equipments"))
                    {
                        IDictionary equipDic = dic["equipments"] as IDictionary;
                        if (equipDic != null)
                        {
                            // Each value under equipments is one item object. Its fields are
                            // parsed into a new EquipmentDetail that is appended to equipmentList,
                            // and the keys themselves are not used.
                            foreach (string equipStr in equipDic.Keys)
                            {
                                IDictionary equipInfo = equipDic[equipStr] as IDictionary;

                                EquipmentDetail detail = new EquipmentDetail();
                                detail.id               = int.Parse(equipInfo["id"].ToString());
                                detail.sortId           = int.Parse(equipInfo["sort_id"].ToString());
                                detail.atk              = int.Parse(equipInfo["atk"].ToString());
                                detail.def              = int.Parse(equipInfo["def"].ToString());
                                detail.m_atk            = int.Parse(equipInfo["m_atk"].ToString());
                                detail.m_def            = int.Parse(equipInfo["m_def"].ToString());
                                detail.hp               = int.Parse(equipInfo["hp"].ToString());
                                detail.totalPower       = int.Parse(equipInfo["total_power"].ToString());
                                detail.level            = int.Parse(equipInfo["lv"].ToString());
                                detail.maxLevel         = int.Parse(equipInfo["lv_max"].ToString());
                                detail.exp              = int.Parse(equipInfo["exp"].ToString());
                                detail.expForBuildup    = int.Parse(equipInfo["exp_for_buildup"].ToString());
                                // lock, equipped_main_view, enabled_sell and is_common_design
                                // follow the same 1-means-true rule as the top-level flags.
                                detail.isLocked         = (int.Parse(equipInfo["lock"].ToString()) == 1) ? true : false;
                                detail.skillRank        = float.Parse(equipInfo["rank"].ToString());
                                detail.maxSkillRank     = float.Parse(equipInfo["rank_max"].ToString());
                                detail.price            = int.Parse(equipInfo["price"].ToString());
                                detail.rarity           = int.Parse(equipInfo["rarity"].ToString());
                                detail.equipmentType    = int.Parse(equipInfo["equipment_type"].ToString());
                                detail.equipedMainView  = ((int.Parse(equipInfo["equipped_main_view"].ToString()) == 1) ? true : false);
                                detail.weaponType       = int.Parse(equipInfo["weapon_type"].ToString());
                                detail.motionType       = int.Parse(equipInfo["motion_type"].ToString());
                                detail.equipmentId      = int.Parse(equipInfo["equipment_id"].ToString());
                                detail.attribute        = int.Parse(equipInfo["attribute"].ToString());
                                detail.isSalable        = ((int.Parse(equipInfo["enabled_sell"].ToString()) == 1) ? true : false);

                                detail.burstSkill       = int.Parse(equipInfo["burst_skill"].ToString());
                                detail.equipmentSkill   = int.Parse(equipInfo["equipment_skill"].ToString());
                                detail.passiveAbility1  = int.Parse(equipInfo["passive_ability_1"].ToString());
                                detail.passiveAbility2  = int.Parse(equipInfo["passive_ability_2"].ToString());
                                detail.isCommonDesign   = ((int.Parse(equipInfo["is_common_design"].ToString()) == 1) ? true : false);
                                // mng_id_m and mng_id_w are stored as strings without parsing.
                                detail.manageId_man     = equipInfo["mng_id_m"].ToString();
                                detail.manageId_woman   = equipInfo["mng_id_w"].ToString();
                                // equipped_type is stored as a raw number and later compared with
                                // PlayerEquipmentInfo.EquipmentStatus values by
                                // UpdateDefaultEquipment and ReloadDefaultEquipment.
                                detail.equippedType     = int.Parse(equipInfo["equipped_type"].ToString());
                                detail.evolutedCount    = int.Parse(equipInfo["evolution_cnt"].ToString());
                                detail.guardianId       = int.Parse(equipInfo["guardian_id"].ToString());
                                detail.createdAt        = equipInfo["created_at"].ToString();

                                equipmentList.Add(detail);
                            }
                        }
                    }

                    // The buildup section holds the player's boosters and the lookup tables used
                    // for build-up; each sub-table is optional.
                    if (dic.Contains("buildup"))
                    {
                        IDictionary buildupDic = dic["buildup"] as IDictionary;
                        if (buildupDic != null)
                        {
                            if (buildupDic.Contains("boosters"))
                            {
                                IDictionary boosterDic = buildupDic["boosters"] as IDictionary;
                                if (boosterDic != null)
                                {
                                    foreach (string boosterStr in boosterDic.Keys)
                                    {
                                        IDictionary boosterInfo = boosterDic[boosterStr] as IDictionary;

                                        // Each booster keeps its id, owned count, exp value,
                                        // rarity and max; EquipmentBuildup later reduces count
                                        // locally after a successful build-up.
                                        Booster booster = new Booster();
                                        booster.id      = int.Parse(boosterInfo["id"].ToString());
                                        booster.count   = int.Parse(boosterInfo["cnt"].ToString());
                                        booster.exp     = int.Parse(boosterInfo["exp"].ToString());
                                        booster.rarity  = int.Parse(boosterInfo["rarity"].ToString());
                                        booster.max     = int.Parse(boosterInfo["max"].ToString());

                                        boosterList.Add(booster);
                                    }
                                }
                            }

                            if (buildupDic.Contains("exp_table"))
                            {
                                IDictionary tableDic = buildupDic["exp_table"] as IDictionary;
                                if (tableDic != null)
                                {
                                    foreach (string tableStr in tableDic.Keys)
                                    {
                                        IDictionary tableInfo = tableDic[tableStr] as IDictionary;

                                        // Each exp table row holds a level, its required exp and a
                                        // rarity, and rows are appended in key order.
                                        BuildupExp table = new BuildupExp();
                                        table.level     = int.Parse(tableInfo["lv"].ToString());
                                        table.needExp   = int.Parse(tableInfo["exp"].ToString());
                                        table.rarity    = int.Parse(tableInfo["rarity"].ToString());

                                        buildupExpList.Add(table);
                                    }
                                }
                            }

                            if (buildupDic.Contains("attribute_bonus_exp"))
                            {
                                IDictionary attBonusDic = buildupDic["attribute_bonus_exp"] as IDictionary;
                                if (attBonusDic != null)
                                {
                                    foreach (string attBonusStr in attBonusDic.Keys)
                                    {
                                        IDictionary attBonusInfo = attBonusDic[attBonusStr] as IDictionary;
                                        // Keyed by each entry's rarity field. Dictionary.Add
                                        // throws ArgumentException if the same rarity appears
                                        // twice.
                                        attributeExpBonus.Add(int.Parse(attBonusInfo["rarity"].ToString()), int.Parse(attBonusInfo["exp"].ToString()));
                                    }
                                }
                            }

                            if (buildupDic.Contains("type_bonus_exp"))
                            {
                                IDictionary typeBonusDic = buildupDic["type_bonus_exp"] as IDictionary;
                                if (typeBonusDic != null)
                                {
                                    foreach (string typeBonusStr in typeBonusDic.Keys)
                                    {
                                        IDictionary typeBonusInfo = typeBonusDic[typeBonusStr] as IDictionary;
                                        // Also keyed by rarity, with the same duplicate-key
                                        // behaviour as attributeExpBonus.
                                        sameTypeExpBonus.Add(int.Parse(typeBonusInfo["rarity"].ToString()), int.Parse(typeBonusInfo["exp"].ToString()));
                                    }
                                }
                            }

                            if (buildupDic.Contains("cost_game_money_rate"))
                            {
                                IDictionary costRateDic = buildupDic["cost_game_money_rate"] as IDictionary;
                                if (costRateDic != null)
                                {
                                    foreach (string costRateStr in costRateDic.Keys)
                                    {
                                        IDictionary costRateInfo = costRateDic[costRateStr] as IDictionary;
                                        // Rate per rarity is stored as a float, keyed the same
                                        // way.
                                        costGameMoneyRate.Add(int.Parse(costRateInfo["rarity"].ToString()), float.Parse(costRateInfo["rate"].ToString()));
                                    }
                                }
                            }

                            if (buildupDic.Contains("cost_game_money_by_lv"))
                            {
                                IDictionary costLevelDic = buildupDic["cost_game_money_by_lv"] as IDictionary;
                                if (costLevelDic != null)
                                {
                                    foreach (string costLevelStr in costLevelDic.Keys)
                                    {
                                        IDictionary costLevelInfo = costLevelDic[costLevelStr] as IDictionary;
                                        // Unlike the tables above, this one is keyed by the lv
                                        // field and stores an integer cost for each level.
                                        costGameMoneyLevel.Add(int.Parse(costLevelInfo["lv"].ToString()), int.Parse(costLevelInfo["cost"].ToString()));
                                    }
                                }
                            }
                        }
                    }

                    // The promoter section holds evolution recipes and evolution items;
                    // EquipmentEvolution reads both when it charges items after a successful
                    // evolution.
                    if (dic.Contains("promoter"))
                    {
                        IDictionary evoDic = dic["promoter"] as IDictionary;
                        if (evoDic != null)
                        {
                            if (evoDic.Contains("equipments"))
                            {
                                IDictionary evoEquDic = evoDic["equipments"] as IDictionary;
                                if (evoEquDic != null)
                                {
                                    foreach (string evoEquStr in evoEquDic.Keys)
                                    {
                                        IDictionary evoEquInfo = evoEquDic[evoEquStr] as IDictionary;

                                        // A recipe maps an equipment id to its evolved equipment
                                        // id, a money cost and up to four booster id and count
                                        // pairs.
                                        Evolution evo           = new Evolution();
                                        evo.equipmetId          = int.Parse(evoEquInfo["equipment_id"].ToString());
                                        evo.gameMoney           = int.Parse(evoEquInfo["game_money"].ToString());
                                        evo.evolutedEquipmentId = int.Parse(evoEquInfo["promoted_equipment_id"].ToString());
                                        evo.boosterId_1         = int.Parse(evoEquInfo["booster1_id"].ToString());
                                        evo.boosterCnt_1        = int.Parse(evoEquInfo["booster1_cnt"].ToString());
                                        evo.boosterId_2         = int.Parse(evoEquInfo["booster2_id"].ToString());
                                        evo.boosterCnt_2        = int.Parse(evoEquInfo["booster2_cnt"].ToString());
                                        evo.boosterId_3         = int.Parse(evoEquInfo["booster3_id"].ToString());
                                        evo.boosterCnt_3        = int.Parse(evoEquInfo["booster3_cnt"].ToString());
                                        evo.boosterId_4         = int.Parse(evoEquInfo["booster4_id"].ToString());
                                        evo.boosterCnt_4        = int.Parse(evoEquInfo["booster4_cnt"].ToString());

                                        evolutionList.Add(evo);
                                    }
                                }
                            }

                            if (evoDic.Contains("boosters"))
                            {
                                IDictionary evoBoosterDic = evoDic["boosters"] as IDictionary;
                                if (evoBoosterDic != null)
                                {
                                    foreach (string evoBoosterStr in evoBoosterDic.Keys)
                                    {
                                        IDictionary evoBoosterInfo = evoBoosterDic[evoBoosterStr] as IDictionary;

                                        // Evolution items keep an id, owned count and max; their
                                        // counts are reduced by the recipe amounts after an
                                        // evolution.
                                        EvolutionItem evoItem   = new EvolutionItem();
                                        evoItem.id              = int.Parse(evoBoosterInfo["id"].ToString());
                                        evoItem.count           = int.Parse(evoBoosterInfo["cnt"].ToString());
                                        evoItem.max             = int.Parse(evoBoosterInfo["max"].ToString());

                                        evolutionItemList.Add(evoItem);
                                    }
                                }
                            }
                        }
                    }

                    // Each guardian entry gathers four id lists from the weapon_ids, head_ids,
                    // tops_ids and bottoms_ids objects. If one of these is missing or is not a
                    // JSON object, that list stays empty.
                    if (dic.Contains("guardian_list"))
                    {
                        IDictionary guardianDic = dic["guardian_list"] as IDictionary;
                        if (guardianDic != null)
                        {
                            foreach (string guardianStr in guardianDic.Keys)
                            {
                                IDictionary guardianInfo = guardianDic[guardianStr] as IDictionary;
                                
                                GuardianEquipIds guardianData = new GuardianEquipIds();
                                guardianData.guardianId = int.Parse(guardianInfo["guardian_id"].ToString());

                                List<int> weaponId = new List<int>();
                                List<int> headId = new List<int>();
                                List<int> topsId = new List<int>();
                                List<int> bottomsId = new List<int>();

                                IDictionary weaponDic = guardianInfo["weapon_ids"] as IDictionary;
                                if (weaponDic != null)
                                {
                                    foreach (string weaponStr in weaponDic.Keys)
                                    {
                                        // Only the values are used as ids; the keys of these
                                        // objects are ignored.
                                        weaponId.Add(int.Parse(weaponDic[weaponStr].ToString()));
                                    }
                                }

                                IDictionary headDic = guardianInfo["head_ids"] as IDictionary;
                                if (headDic != null)
                                {
                                    foreach (string headStr in headDic.Keys)
                                    {
                                        headId.Add(int.Parse(headDic[headStr].ToString()));
                                    }
                                }

                                IDictionary bottomsDic = guardianInfo["bottoms_ids"] as IDictionary;
                                if (bottomsDic != null)
                                {
                                    foreach (string bottomsStr in bottomsDic.Keys)
                                    {
                                        bottomsId.Add(int.Parse(bottomsDic[bottomsStr].ToString()));
                                    }
                                }

                                IDictionary topsDic = guardianInfo["tops_ids"] as IDictionary;
                                if (topsDic != null)
                                {
                                    foreach (string topsStr in topsDic.Keys)
                                    {
                                        topsId.Add(int.Parse(topsDic[topsStr].ToString()));
                                    }
                                }

                                // The four lists are assigned after all of them are filled, so
                                // each GuardianEquipIds gets its own fresh lists.
                                guardianData.weaponIds      = weaponId;
                                guardianData.headIds        = headId;
                                guardianData.topsIds        = topsId;
                                guardianData.bottomsIds     = bottomsId;
                                guardianEquipId.Add(guardianData);
                            }
                        }
                    }

                    // The five base stats replace abilityParameter only when base_status is
                    // present; otherwise the field keeps its previous value, which is null before
                    // the first load.
                    if (dic.Contains("base_status"))
                    {
                        IDictionary statusDic = dic["base_status"] as IDictionary;
                        if (statusDic != null)
                        {
                            AbilityBoardParameter param = new AbilityBoardParameter();
                            param.atk       = int.Parse(statusDic["atk"].ToString());
                            param.def       = int.Parse(statusDic["def"].ToString());
                            param.mAtk      = int.Parse(statusDic["m_atk"].ToString());
                            param.mDef      = int.Parse(statusDic["m_def"].ToString());
                            param.hp        = int.Parse(statusDic["hp"].ToString());

                            abilityParameter = param;
                        }
                    }

                    // Each entry pairs a generation count with a number of allowed sub-equipment
                    // slots, and entries are appended in key order.
                    if (dic.Contains("enabled_sub_equipment_cnt"))
                    {
                        IDictionary enableDic = dic["enabled_sub_equipment_cnt"] as IDictionary;
                        if (enableDic != null)
                        {
                            foreach (string enableStr in enableDic.Keys)
                            {
                                IDictionary enableInfo = enableDic[enableStr] as IDictionary;

                                EnableSubEquipGen subEquipGen = new EnableSubEquipGen();
                                subEquipGen.genCount      = int.Parse(enableInfo["generation_cnt"].ToString());
                                subEquipGen.subEquipCount = int.Parse(enableInfo["sub_equipment_cnt"].ToString());

                                enableSubEquipGen.Add(subEquipGen);
                            }
                        }
                    }
                }
            }
        }

        // Releases the shared flag so that waiting request coroutines can proceed.
        isConnecting = false;

        yield break;
    }

    /// <summary>
    /// 装備のセット情報を変更する
    /// </summary>
    /// <param name="setID">変更したいセット情報のセットID</param>
    /// <param name="weaponList">変更する右手ID</param>
    /// <param name="headList">変更する頭装備ID</param>
    /// <param name="topsList">変更する上半身装備ID</param>
    /// <param name="bottomsList">変更する下半身装備ID</param>
    /// <param name="callback">実行終了後に行うコールバック</param>
    /// <returns></returns>
    public IEnumerator SetEquipment(int setID, List<int> weaponList, List<int> headList, List<int> topsList, List<int> bottomsList, System.Action callback = null)
    {
        // Same single-request guard as the other coroutines: waits until no request of this scene
        // is running.
        while (isConnecting)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.EQUIP_SET);
        // Posts the set id and four id arrays; every list argument must be non-null because
        // ToArray is called on each one.
        connect.AddPostParam("set_id", setID);
        connect.AddPostParam("weapon", weaponList.ToArray());
        connect.AddPostParam("heads", headList.ToArray());
        connect.AddPostParam("tops", topsList.ToArray());
        connect.AddPostParam("bottoms", bottomsList.ToArray());
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        while (connect.IsDone == false)
        {
            yield return null;
        }

        // No local list is updated here. On success only the callback runs; on failure it is
        // skipped and the caller is not notified.
        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            if (callback != null)
            {
                callback();
            }
        }

        isConnecting = false;

        // The indicator opened before the request is closed whatever the outcome.
        GameManager.CloseIndicator();

        yield break;
    }

    /// <summary>
    /// 見た目着せ替え設定を変更する
    /// </summary>
    /// <param name="setting">見た目が有効かどうか[true:有効][false:無効]</param>
    /// <param name="_callback">実行後処理を行うコールバック</param>
    public IEnumerator UpdateLookingSetting(bool setting, System.Action _callback = null)
    {
        while (isConnecting == true)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.EQUIP_LOOKING_SET);
        // The bool is sent as 1 for enabled and 0 for disabled.
        connect.AddPostParam("enabled_view_set", (setting == true) ? 1 : 0);
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        while (connect.IsDone == false)
        {
            yield return null;
        }

        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            // The local flag changes only after the server accepts the request, so a failed call
            // leaves the previous setting in place.
            enabledViewSet = setting;

            if (_callback != null)
            {
                _callback();
            }
        }

        GameManager.CloseIndicator();

        isConnecting = false;

        yield break;
    }

    /// <summary>
    /// 装備のロック設定を行う
    /// </summary>
    public IEnumerator EquipmentLock(int equipID, bool locking)
    {
        while (isConnecting == true)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.EQUIP_PARTS_LOCK);
        // Posts the item id and 1 to lock or 0 to unlock.
        connect.AddPostParam("id", equipID);
        connect.AddPostParam("lock", (locking == true) ? 1 : 0);
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        while (connect.IsDone == false)
        {
            yield return null;
        }

        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            // The local item is found by id; if it has been removed from equipmentList meanwhile,
            // nothing is changed.
            EquipmentDetail detail = equipmentList.Find(x => x.id == equipID);
            if (detail != null)
            {
                detail.isLocked = (locking == true) ? true : false;
            }
        }

        GameManager.CloseIndicator();

        isConnecting = false;

        yield break;
    }

    /// <summary>
    /// 装備のセット情報(手持ち情報)を取得する
    /// </summary>
    public IEnumerator LoadEquipmentSet()
    {
        while (isConnecting == true)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.EQUIP_LOAD);
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        while (connect.IsDone == false)
        {
            yield return null;
        }

        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            // Old set entries are cleared only after a successful response, so a failed reload
            // keeps the previous set data.
            if (equipSetData != null)
            {
                if (equipSetData.Count > 0)
                {
                    equipSetData.Clear();
                }
            }

            string jsonStr = connect.ResponseJson;
            IDictionary data = (IDictionary)Json.Deserialize(jsonStr);

            if (data != null)
            {
                IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
                if (dic != null)
                {
                    if (dic.Contains("equipments"))
                    {
                        IDictionary setDic = dic["equipments"] as IDictionary;
                        if (setDic != null)
                        {
                            foreach (string setStr in setDic.Keys)
                            {
                                IDictionary setInfo = setDic[setStr] as IDictionary;

                                EquipmentSetData setData = new EquipmentSetData();
                                // Each entry records the item id, its position and the set it
                                // belongs to; UpdateDefaultEquipment later uses id to mark items
                                // as SetEquip.
                                setData.id          = int.Parse(setInfo["id"].ToString());
                                setData.position    = int.Parse(setInfo["pos"].ToString());
                                setData.setId       = int.Parse(setInfo["set_id"].ToString());

                                equipSetData.Add(setData);
                            }
                        }
                    }
                }
            }
        }

        GameManager.CloseIndicator();

        isConnecting = false;

        yield break;
    }

    /// <summary>
    /// 装備の売却を行う
    /// </summary>
    /// <param name="saleEquip">売却する装備リスト</param>
    public IEnumerator EquipmentSale(List<EquipmentDetail> saleEquip)
    {
        while (isConnecting)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        // The sale value is summed locally from each item's price before the request; for example,
        // items priced 100 and 250 give 350.
        int totalMoney = 0;
        List<int> saleID = new List<int>();
        foreach (EquipmentDetail data in saleEquip)
        {
            totalMoney += data.price;
            saleID.Add(data.id);
        }

        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.EQUIP_SELL);
        // Only the ids are sent, as one array.
        connect.AddPostParam("ids", saleID.ToArray());
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        while (connect.IsDone == false)
        {
            yield return null;
        }

        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            // 最大所持数チェック
            string jsonStr = connect.ResponseJson;
            IDictionary data = (IDictionary)Json.Deserialize(jsonStr);
            bool isOver = false;
            if (data != null)
            {
                // When the response has err_max_number_item equal to 1, the summed money is
                // neither added to gameMoney nor shown in the header, but the items are still
                // removed below.
                if (data.Contains("err_max_number_item") == true)
                {
                    string maxInfo = data["err_max_number_item"].ToString();
                    isOver = int.Parse(maxInfo) == 1 ? true : false;
                }
            }

            if (isOver == false)
            {
                gameMoney += totalMoney;
                // The header receives the same positive delta that was added locally.
                Header.GetInstance().SetCalculaGameMoney(totalMoney);
            }

            // 売却した装備を削除
            foreach (EquipmentDetail equ in saleEquip)
            {
                // Removal is by reference, so the list passed in must contain the same objects
                // that are stored in equipmentList.
                equipmentList.Remove(equ);
            }

            // The snapshots are rebuilt so sold items drop out of the default lists.
            UpdateDefaultEquipment();
        }

        GameManager.CloseIndicator();

        isConnecting = false;

        yield break;
    }

    /// <summary>
    /// 装備の強化を行う
    /// </summary>
    /// <param name="_equip">強化する装備</param>
    /// <param name="_callback">終了後にコールするメソッド(パラメータ：装備、大成功かどうか、ランクアップしたかどうか)</param>
    /// <param name="equipList">素材に使用する装備</param>
    /// <param name="itemIdList">消費ブースターID</param>
    /// <param name="itemCountList">消費ブースター数</param>
    public IEnumerator EquipmentBuildup(EquipmentDetail _equip, System.Action<EquipmentDetail, bool, bool> _callback, List<EquipmentDetail> equipList = null, List<int> itemIdList = null, List<int> itemCountList = null)
    {
        while (isConnecting)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.EQUIP_BUILDUP);
        // The item being built up is identified by base_id.
        connect.AddPostParam("base_id", _equip.id);

        // 生贄装備が存在していれば
        if (equipList != null)
        {
            // Material item ids are posted under equ_id only when the list is non-null and
            // non-empty.
            if (equipList.Count > 0)
            {
                List<int> idList = new List<int>();
                foreach (EquipmentDetail data in equipList)
                {
                    idList.Add(data.id);
                }
                connect.AddPostParam("equ_id", idList.ToArray());
            }
        }

        // ブースターが存在していれば
        if (itemIdList != null)
        {
            if (itemIdList.Count > 0)
            {
                // mat_id and mat_cnt are parallel arrays. itemCountList must be non-null and at
                // least as long as itemIdList, because it is read at the same index when counts
                // are deducted below.
                connect.AddPostParam("mat_id", itemIdList.ToArray());
                connect.AddPostParam("mat_cnt", itemCountList.ToArray());
            }
        }
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        while (connect.IsDone == false)
        {
            yield return null;
        }

        // Everything below, including the callback, runs only when the request succeeded and the
        // response parsed to a dictionary.
        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            bool isGreat    = false;
            bool isRankup   = false;

            string jsonStr = connect.ResponseJson;
            IDictionary data = (IDictionary)Json.Deserialize(jsonStr);

            if (data != null)
            {
                IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
                if (dic != null)
                {
                    if (dic.Contains("equipments"))
                    {
                        IDictionary equipDic = dic["equipments"] as IDictionary;
                        if (equipDic != null)
                        {
                            foreach (string equipStr in equipDic.Keys)
                            {
                                // The old rank is compared with the response rank after both are
                                // truncated to int, so only crossing a whole number counts: 2.8 to
                                // 3.1 compares 2 with 3 and sets isRankup, while 2.1 to 2.9
                                // compares 2 with 2 and does not.
                                IDictionary equipInfo = equipDic[equipStr] as IDictionary;

                                // 強化前のランクより今回のランクの方が高ければ
                                if ((int)_equip.skillRank < (int)float.Parse(equipInfo["rank"].ToString()))
                                {
                                    // ランクUPしたフラグを立てておく
                                    isRankup = true;
                                }

                                // The passed-in object is updated in place field by field, so any
                                // view or list holding the same reference sees the new values
                                // without a reload.
                                _equip.id               = int.Parse(equipInfo["id"].ToString());
                                _equip.sortId           = int.Parse(equipInfo["sort_id"].ToString());
                                _equip.atk              = int.Parse(equipInfo["atk"].ToString());
                                _equip.def              = int.Parse(equipInfo["def"].ToString());
                                _equip.m_atk            = int.Parse(equipInfo["m_atk"].ToString());
                                _equip.m_def            = int.Parse(equipInfo["m_def"].ToString());
                                _equip.hp               = int.Parse(equipInfo["hp"].ToString());
                                _equip.totalPower       = int.Parse(equipInfo["total_power"].ToString());
                                _equip.level            = int.Parse(equipInfo["lv"].ToString());
                                _equip.maxLevel         = int.Parse(equipInfo["lv_max"].ToString());
                                _equip.exp              = int.Parse(equipInfo["exp"].ToString());
                                _equip.expForBuildup    = int.Parse(equipInfo["exp_for_buildup"].ToString());
                                _equip.isLocked         = ((int.Parse(equipInfo["lock"].ToString()) == 1) ? true : false);
                                _equip.skillRank        = float.Parse(equipInfo["rank"].ToString());
                                _equip.maxSkillRank     = float.Parse(equipInfo["rank_max"].ToString());
                                _equip.price            = int.Parse(equipInfo["price"].ToString());
                                _equip.rarity           = int.Parse(equipInfo["rarity"].ToString());
                                _equip.equipmentType    = int.Parse(equipInfo["equipment_type"].ToString());
                                _equip.equipedMainView  = (int.Parse(equipInfo["equipped_main_view"].ToString()) == 1) ? true : false;
                                _equip.weaponType       = int.Parse(equipInfo["weapon_type"].ToString());
                                _equip.motionType       = int.Parse(equipInfo["motion_type"].ToString());
                                _equip.equipmentId      = int.Parse(equipInfo["equipment_id"].ToString());
                                _equip.attribute        = int.Parse(equipInfo["attribute"].ToString());
                                _equip.isSalable        = (int.Parse(equipInfo["enabled_sell"].ToString()) == 1) ? true : false;
                                _equip.burstSkill       = int.Parse(equipInfo["burst_skill"].ToString());
                                _equip.equipmentSkill   = int.Parse(equipInfo["equipment_skill"].ToString());
                                _equip.passiveAbility1  = int.Parse(equipInfo["passive_ability_1"].ToString());
                                _equip.passiveAbility2  = int.Parse(equipInfo["passive_ability_2"].ToString());
                                _equip.isCommonDesign   = (int.Parse(equipInfo["is_common_design"].ToString()) == 1) ? true : false;
                                _equip.manageId_man     = equipInfo["mng_id_m"].ToString();
                                _equip.manageId_woman   = equipInfo["mng_id_w"].ToString();
                                _equip.equippedType     = int.Parse(equipInfo["equipped_type"].ToString());
                                _equip.evolutedCount    = int.Parse(equipInfo["evolution_cnt"].ToString());
                                _equip.guardianId       = int.Parse(equipInfo["guardian_id"].ToString());
                                _equip.createdAt        = equipInfo["created_at"].ToString();
                            }
                        }

                        // result_buildup is read only inside the equipments branch, so a response
                        // without equipments also skips the fever flag and the money deduction.
                        if (dic.Contains("result_buildup"))
                        {
                            IDictionary resultDic = dic["result_buildup"] as IDictionary;
                            if (resultDic != null)
                            {
                                // fever equal to 1 is reported to the callback as a great success.
                                string fever = resultDic["fever"].ToString();
                                isGreat = (int.Parse(fever) == 1) ? true : false;

                                // The cost is subtracted from local money and the header gets the
                                // negated amount; a game_money of 500 lowers gameMoney by 500 and
                                // passes -500 to the header.
                                gameMoney -= int.Parse(resultDic["game_money"].ToString());
                                Header.GetInstance().SetCalculaGameMoney(int.Parse(resultDic["game_money"].ToString()) * (-1));
                            }
                        }
                    }

                    // 素材を削除する
                    if (equipList != null)
                    {
                        // Material items are removed by reference, the same way sold items are.
                        foreach (EquipmentDetail equip in equipList)
                        {
                            equipmentList.Remove(equip);
                        }
                    }

                    if (itemIdList != null)
                    {
                        if (itemIdList.Count > 0)
                        {
                            // Each booster's count is reduced by the count at the same index; ids
                            // not found in boosterList are skipped.
                            for (int i = 0; i < itemIdList.Count; i++)
                            {
                                Booster bst = boosterList.Find(x => x.id == itemIdList[i]);
                                if (bst != null)
                                {
                                    bst.count -= itemCountList[i];
                                }
                            }
                        }
                    }

                    // デフォルト装備更新
                    UpdateDefaultEquipment();

                    // The callback is given the great-success and rank-up flags computed above.
                    if (_callback != null)
                    {
                        _callback(detail, isGreat, isRankup);
                    }
                }
            }
        }

        // The flag is cleared before the indicator closes, which is the reverse of the order used
        // by most of the other coroutines.
        isConnecting = false;

        GameManager.CloseIndicator();

        yield break;
    }

    /// <summary>
    /// 進化を行う
    /// </summary>
    public IEnumerator EquipmentEvolution(EquipmentDetail _equip, System.Action<EquipmentDetail> _callback)
    {
        while (isConnecting)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.EQUIP_EVOLUTION);
        // Only the base item id is posted; the server applies the recipe.
        connect.AddPostParam("base_id", _equip.id);
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        while (connect.IsDone == false)
        {
            yield return null;
        }

        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            string jsonStr = connect.ResponseJson;
            IDictionary data = (IDictionary)Json.Deserialize(jsonStr);

            if (data != null)
            {
                // A fresh object is built for the evolved item rather than updating _equip, so
                // references to the old object stop matching equipmentList.
                EquipmentDetail detail = new EquipmentDetail();

                IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
                if (dic != null)
                {
                    if (dic.Contains("equipments"))
                    {
                        IDictionary equipDic = dic["equipments"] as IDictionary;
                        if (equipDic != null)
                        {
                            foreach (string equipStr in equipDic.Keys)
                            {
                                IDictionary equipInfo = equipDic[equipStr] as IDictionary;

                                detail.id               = int.Parse(equipInfo["id"].ToString());
                                detail.sortId           = int.Parse(equipInfo["sort_id"].ToString());
                                detail.atk              = int.Parse(equipInfo["atk"].ToString());
                                detail.def              = int.Parse(equipInfo["def"].ToString());
                                detail.m_atk            = int.Parse(equipInfo["m_atk"].ToString());
                                detail.m_def            = int.Parse(equipInfo["m_def"].ToString());
                                detail.hp               = int.Parse(equipInfo["hp"].ToString());
                                detail.totalPower       = int.Parse(equipInfo["total_power"].ToString());
                                detail.level            = int.Parse(equipInfo["lv"].ToString());
                                detail.maxLevel         = int.Parse(equipInfo["lv_max"].ToString());
                                detail.exp              = int.Parse(equipInfo["exp"].ToString());
                                detail.expForBuildup    = int.Parse(equipInfo["exp_for_buildup"].ToString());
                                detail.isLocked         = ((int.Parse(equipInfo["lock"].ToString()) == 1) ? true : false);
                                detail.skillRank        = float.Parse(equipInfo["rank"].ToString());
                                detail.maxSkillRank     = float.Parse(equipInfo["rank_max"].ToString());
                                detail.price            = int.Parse(equipInfo["price"].ToString());
                                detail.rarity           = int.Parse(equipInfo["rarity"].ToString());
                                detail.equipmentType    = int.Parse(equipInfo["equipment_type"].ToString());
                                detail.equipedMainView  = (int.Parse(equipInfo["equipped_main_view"].ToString()) == 1) ? true : false;
                                detail.weaponType       = int.Parse(equipInfo["weapon_type"].ToString());
                                detail.motionType       = int.Parse(equipInfo["motion_type"].ToString());
                                detail.equipmentId      = int.Parse(equipInfo["equipment_id"].ToString());
                                detail.attribute        = int.Parse(equipInfo["attribute"].ToString());
                                detail.isSalable        = (int.Parse(equipInfo["enabled_sell"].ToString()) == 1) ? true : false;
                                detail.burstSkill       = int.Parse(equipInfo["burst_skill"].ToString());
                                detail.equipmentSkill   = int.Parse(equipInfo["equipment_skill"].ToString());
                                detail.passiveAbility1  = int.Parse(equipInfo["passive_ability_1"].ToString());
                                detail.passiveAbility2  = int.Parse(equipInfo["passive_ability_2"].ToString());
                                detail.isCommonDesign   = (int.Parse(equipInfo["is_common_design"].ToString()) == 1) ? true : false;
                                detail.manageId_man     = equipInfo["mng_id_m"].ToString();
                                detail.manageId_woman   = equipInfo["mng_id_w"].ToString();
                                detail.equippedType     = (int.Parse(equipInfo["equipped_type"].ToString()));
                                detail.evolutedCount    = int.Parse(equipInfo["evolution_cnt"].ToString());
                                detail.guardianId       = int.Parse(equipInfo["guardian_id"].ToString());
                                detail.createdAt        = equipInfo["created_at"].ToString();

                                // The base item is removed by reference and the new object
                                // appended, so the evolved item ends up at the end of
                                // equipmentList.
                                if (equipmentList.Contains(_equip))
                                {
                                    equipmentList.Remove(_equip);
                                }
                                equipmentList.Add(detail);
                            }
                        }
                    }

                    if (dic.Contains("promoter"))
                    {
                        IDictionary evoDic = dic["promoter"] as IDictionary;
                        if (evoDic != null)
                        {
                            if (evoDic.Contains("equipments"))
                            {
                                IDictionary evoEquDic = evoDic["equipments"] as IDictionary;
                                if (evoEquDic != null)
                                {
                                    foreach (string evoEquStr in evoEquDic.Keys)
                                    {
                                        IDictionary evoEquInfo = evoEquDic[evoEquStr] as IDictionary;

                                        Evolution evo           = new Evolution();
                                        evo.equipmetId          = int.Parse(evoEquInfo["equipment_id"].ToString());
                                        evo.gameMoney           = int.Parse(evoEquInfo["game_money"].ToString());
                                        evo.evolutedEquipmentId = int.Parse(evoEquInfo["promoted_equipment_id"].ToString());
                                        evo.boosterId_1         = int.Parse(evoEquInfo["booster1_id"].ToString());
                                        evo.boosterCnt_1        = int.Parse(evoEquInfo["booster1_cnt"].ToString());
                                        evo.boosterId_2         = int.Parse(evoEquInfo["booster2_id"].ToString());
                                        evo.boosterCnt_2        = int.Parse(evoEquInfo["booster2_cnt"].ToString());
                                        evo.boosterId_3         = int.Parse(evoEquInfo["booster3_id"].ToString());
                                        evo.boosterCnt_3        = int.Parse(evoEquInfo["booster3_cnt"].ToString());
                                        evo.boosterId_4         = int.Parse(evoEquInfo["booster4_id"].ToString());
                                        evo.boosterCnt_4        = int.Parse(evoEquInfo["booster4_cnt"].ToString());

                                        // A recipe is added only when none exists yet for the same
                                        // equipment id, so recipes that are already known are
                                        // never replaced.
                                        if (evolutionList.Find(x => x.equipmetId == evo.equipmetId) == null)
                                        {
                                            evolutionList.Add(evo);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (dic.Contains("result_promoter"))
                    {
                        IDictionary resultDic = dic["result_promoter"] as IDictionary;
                        if (resultDic != null)
                        {
                            // The recipe of the pre-evolution equipment id tells which evolution
                            // items to charge, and a booster id of 0 marks an unused slot. For
                            // example, booster1 with id 5 and count 2 lowers item 5's count by 2.
                            int beforeId = int.Parse(resultDic["before_equipment_id"].ToString());

                            Evolution evolute = evolutionList.Find(x => x.equipmetId == beforeId);
                            if (evolute != null)
                            {
                                if (evolute.boosterId_1 != 0)
                                {
                                    evolutionItemList.Find(x => x.id == evolute.boosterId_1).count -= evolute.boosterCnt_1;
                                }
                                if (evolute.boosterId_2 != 0)
                                {
                                    evolutionItemList.Find(x => x.id == evolute.boosterId_2).count -= evolute.boosterCnt_2;
                                }
                                if (evolute.boosterId_3 != 0)
                                {
                                    evolutionItemList.Find(x => x.id == evolute.boosterId_3).count -= evolute.boosterCnt_3;
                                }
                                if (evolute.boosterId_4 != 0)
                                {
                                    evolutionItemList.Find(x => x.id == evolute.boosterId_4).count -= evolute.boosterCnt_4;
                                }
                            }

                            // Money is deducted and shown in the header the same way as in
                            // build-up: the local value falls by game_money and the header
                            // receives the negated amount.
                            gameMoney -= int.Parse(resultDic["game_money"].ToString());
                            Header.GetInstance().SetCalculaGameMoney(int.Parse(resultDic["game_money"].ToString()) * (-1));
                        }
                    }

                    // デフォルト装備更新
                    UpdateDefaultEquipment();

                    // The callback receives the newly built evolved item.
                    if (_callback != null)
                    {
                        _callback(detail);
                    }
                }
            }
        }

        // The indicator closes and the shared flag is released even when the request failed.
        GameManager.CloseIndicator();

        isConnecting = false;

        yield break;
    }

    /// <summary>
    /// ボードの頭装備表示変更
    /// </summary>
    /// <returns></returns>
    private IEnumerator SetHeadEquipViewing(System.Action callback)
    {
        while (isConnecting)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }
        // Sends the opposite of the current setting: while the head is shown, visible is 0,
        // otherwise 1.
        int index = isShowHead ? 0 : 1;

        connect = new ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.HEAD_EQUIP_VIEW_SETTING);
        connect.AddPostParam("visible", index);
        connect.Start();

        isConnecting = true;
        GameManager.OpenIndicator();

        while (connect.IsDone == false)
        {
            yield return null;
        }

        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            // The local flag flips only after the server accepts the change, matching the value
            // that was just sent.
            if (isShowHead)
            {
                isShowHead = false;
            }
            else
            {
                isShowHead = true;
            }

            if (callback != null)
            {
                callback();
            }
        }
        else
        {
            // The callback also runs on failure, so callers cannot tell the outcome from it alone
            // and have to read isShowHead.
            if (callback != null)
            {
                callback();
            }
        }

        GameManager.CloseIndicator();

        isConnecting = false;

        // Unlike the other request coroutines, this one yields one more frame before it ends.
        yield return null;
    }
}
