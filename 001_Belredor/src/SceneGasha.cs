/*
 * Runs a gacha screen. It fetches the gacha list from the server and shows one gacha at a time on
 * a scrollable banner strip. It sets the single and multi draw buttons from each play mode's cost
 * and the player's holdings, and it runs a draw through a confirm popup, the execute API, an
 * optional animation and a result view. Start and RebootGashaTop both run ShowingStartScene, which
 * calls LoadGashaList and rebuilds the banners; centering a banner feeds SetGashaInfomation, which
 * picks showingDetail and redraws through CreateGashaView. A draw goes ExecuteConfirm, OpenPopup,
 * PlayGashaExecute, Co_PlayGashaExecute, PlayGasha, then EndDrawAnimation or ShowGashaResult, and
 * the isConnecting flag keeps the two API coroutines from overlapping.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Scene controller built on NativeBaseScene, which supplies the header and footer attachment used
/// in Start and the OnBackKeyHeader check used first in OnBackKey.
/// </summary>
public class SceneGasha : NativeBaseScene
{
    // 表示フォーマット
    private const string DIGIT_FORMAT = "{0:00}";
    /// <summary>
    /// Cost sprite that SetGashaItemSprite uses for every charge type except 3, including unknown
    /// values.
    /// </summary>
    private const string GASHA_ITEM_MAGATAMA_NAME = "img_bg_magatama_pt";
    /// <summary>
    /// Cost sprite used only when a play mode's chargedType is 3.
    /// </summary>
    private const string GASHA_ITEM_TICKET_NAME = "img_bg_gachaticket_pt";

    // ポップアップ列挙型
    private enum Popup
    {
        /// <summary>
        /// OpenPopup shows Provide and FCC under popupObject, and Execute, ExecuteTicket and
        /// ItemLess under popupDrawObject.
        /// </summary>
        Provide = 0,    // 提供割合
        FCC,            // 特商法
        Execute,        // 実行
        ExecuteTicket,  // 実行(チケット)
        ItemLess,       // アイテム不足
    };

    // 親カメラ
    [SerializeField] private GameObject parentCamera;

    [Header("ガシャバナー")]
    [SerializeField] private UITable gashaBannerTable;              // テーブル表示
    /// <summary>
    /// Its centerOnChild is driven by the arrow buttons and by ShowingStartScene to bring the
    /// banner at gashaPage to the centre.
    /// </summary>
    [SerializeField] private UIScrollView gashaBannerScrollView;    // ガシャバナーのドラッグスクロール操作用
    /// <summary>
    /// Template cloned once per gasha in ShowingStartScene; its GashaBannerItem component carries
    /// the gasha that SetGashaInfomation reads back when the banner is centred.
    /// </summary>
    [SerializeField] private GameObject gashaBannerObject;          // プレハブ

    // ガシャ基本情報
    [SerializeField]
    [Header("基本･文言表示")]
    private GameObject gashaMainObject;

    // ガシャ名称
    [SerializeField] private UILabel gashaNameLabel;

    // ガシャ期間
    [SerializeField] private GameObject gashaPeriodObject;      // 表示するかの判定用
    [SerializeField] private UILabel gashaPeriodLabel;

    [Header("ピックアップ")]
    // ピックアップ画像
    [SerializeField] private UITexture gashaPickupTexture;

    // フィーバー
    [SerializeField] private GameObject gashaFeverObject;
    // 説明文
    [SerializeField] private GameObject gashaDescriptionObject;
    // フィーバー終了までの時間
    [SerializeField] private UILabel gashaFeverCountDownLabel;
    // 説明文
    [SerializeField] private UILabel gashaDescriptionLabel;

    // 切り替えボタンオブジェクト
    [SerializeField] private GameObject arrowBtnObject;

    // OpenProvideRateObject
    [SerializeField] private GameObject openProvideRateObject;

    /// <summary>
    /// This block is shown when the displayed gasha has more than one play mode; the single side
    /// uses the mode with playCount 1 and the multi side uses the first mode with playCount above
    /// 1.
    /// </summary>
    [Header("ガチャ財-1連+10連")]
    // 1回ガシャ
    [SerializeField] private GameObject gashaModeSingleMulti;
    /// <summary>
    /// Sprite name comes from SetGashaItemSprite according to the mode's chargedType.
    /// </summary>
    [SerializeField] private UISprite singleItemSprite;     // 1回分必要な勾玉・ギフトジェム
    [SerializeField] private UILabel singleCountLabel;      // 1回分必要な勾玉・ギフトジェムの枚数
    /// <summary>
    /// CreateGashaView sets isEnabled from the holdings check; OnSingleButton is the draw entry
    /// point for this block's single side.
    /// </summary>
    [SerializeField] private UIButton singleExeButton;      // 1回ガシャボタン
    /// <summary>
    /// Shown or hidden straight from the play mode's isPriceDown flag.
    /// </summary>
    [SerializeField] private GameObject singlePriceDownIcon;    // 安く引く用のアイコン
    // 10連ガシャ
    [SerializeField] private UISprite multiItemSprite;      // 1回分必要な勾玉・ギフトジェム
    [SerializeField] private UILabel multiCountLabel;       // 1回分必要な勾玉・ギフトジェムの枚数
    [SerializeField] private UIButton multiExeButton;       // 10連ガシャボタン
    [SerializeField] private GameObject multiPriceDownIcon;    // 安く引く用のアイコン

    /// <summary>
    /// Shown when the gasha has exactly one play mode and its playCount is 1.
    /// </summary>
    [Header("ガチャ財-1連のみ")]
    // 1連のみ
    [SerializeField] private GameObject gashaModeSingleOnly;
    [SerializeField] private UISprite singleOnlyItemSprite;     // 1回分必要な勾玉・ギフトジェム
    [SerializeField] private UILabel singleOnlyCountLabel;      // 1回分必要な勾玉・ギフトジェムの枚数
    [SerializeField] private UIButton singleOnlyExeButton;      // 1回ガシャボタン
    [SerializeField] private GameObject singleOnlyPriceDownIcon;    // 安く引く用のアイコン

    /// <summary>
    /// Shown when the gasha has exactly one play mode and its playCount is anything other than 1;
    /// its labels are fed from that single mode.
    /// </summary>
    [Header("ガチャ財-10連のみ")]
    // 10連のみ
    [SerializeField] private GameObject gashaModeMultiOnly;
    [SerializeField] private UISprite multiOnlyItemSprite;     // 1回分必要な勾玉・ギフトジェム
    [SerializeField] private UILabel multiOnlyCountLabel;      // 1回分必要な勾玉・ギフトジェムの枚数
    [SerializeField] private UIButton multiOnlyExeButton;      // 10連ガシャボタン
    [SerializeField] private GameObject multiOnlyPriceDownIcon;    // 安く引く用のアイコン

    [Header("ポップアップ-提供割合と特商法")]
    // ポップアップ
    [SerializeField] private GameObject popupObject;
    // ポップアップ表示-提供割合
    [SerializeField] private GameObject popupProvideRateObject;
    // ポップアップ表示-特商法表記
    [SerializeField] private GameObject popupFCCObject;

    [Header("ポップアップ-実行とアイテム不足")]
    // ポップアップ用基本Object
    [SerializeField] private GameObject popupDrawObject;
    // ポップアップ-実行確認
    [SerializeField] private GameObject popupExecObject;
    // ポップアップ-実行確認-チケット使用
    [SerializeField] private GameObject popupExecTicketObject;
    // ポップアップ表示-アイテム不足画面
    [SerializeField] private GameObject popupItemLessObject;

    /// <summary>
    /// Used both for a one-item draw result and for per-item details opened from the multi view;
    /// Co_ShowNewComerDetail and OnBackKey poll its active state.
    /// </summary>
    [Header("ガシャ結果･結果詳細")]
    // ガシャ結果用ポップアップ
    [SerializeField] private GameObject gashaResultPopup;

    /// <summary>
    /// Shown after a draw whose result holds any item count other than exactly one.
    /// </summary>
    [Header("ガシャ結果-マルチ")]
    // マルチガシャ結果View
    [SerializeField] private GameObject gashaMultiResultView;

    [Header("勾玉購入ポップアップ")]
    // 勾玉購入用のポップアップ
    [SerializeField] private GameObject coinBuyObjectParent;
    /// <summary>
    /// Cloned by CallMagatamaBuyWindow under coinBuyObjectParent; the coroutine waits until that
    /// clone is destroyed.
    /// </summary>
    [SerializeField] private GameObject coinBuyPrefab;
    /// <summary>
    /// Holds the live purchase window; it reads as null again once the window is destroyed.
    /// </summary>
    private GameObject coinBuyObject;

    /// <summary>
    /// If left unassigned, Co_PlayGashaExecute skips the animation and shows the result straight
    /// after the fade.
    /// </summary>
    [Header("ガシャ演出")]
    // ガシャ演出オブジェクト
    [SerializeField] private GameObject gashaDrawAnimationObject;

    //=================================================
    // ここから非表示設定のデータ
    //=================================================
    // 表示詳細データ
    private GashaDetail showingDetail;
    // ガシャバナー入れたリスト
    private List<GameObject> gashaBanner = new List<GameObject>();
    // 取得したデータ
    public List<GashaDetail> gashaDetailList = new List<GashaDetail>();
    // ガシャ結果用
    public GashaResult gashaResult;
    // フィーバー中
    [HideInInspector] public bool isFever;
    // フィーバーのカウント用
    private float feverTimeCount;
    // フィーバーの表示時間
    private int feverRemainTime;
    // ガシャ画面のページ
    private int gashaPage;
    // ガシャのページ最大数
    private int gashaPageMax;
    // OMバナーテクスチャアタッチ（勾玉購入部分）
    private OmBannerTextureAttach bannerAttach;
    // サーバーへ送るガシャモード用
    private GashaPlayMode playedGashaMode;
    // ガシャ演出用オブジェクト
    private GameObject animObj;
    // チュートリアルパネル
    private GameObject tutorialPanel;


    // APIコネクト
    private Torteza.Net.ApiConnect connect;
    // 接信中用
    private bool isConnecting;
    // チュートリアル1ガシャを引いたかのフラグ
    [HideInInspector] public bool isTutorial1;
    // チュートリアル2ガシャを引いたかのフラグ
    [HideInInspector] public bool isTutorial2;

    /// <summary>
    /// Hides every output label and every mode block so nothing shows until CreateGashaView fills
    /// them for the first gasha; if the server returns no gashas they stay hidden.
    /// </summary>
    private void Start()
    {
        // ヘッダー、フッターの設定
        AttachHeaderObject(parentCamera.transform);
        AttachFooterObject(parentCamera.transform);
        // Header and footer share panel depth 1 with this scene's panels.
        Header.GetInstance().SetPanelDepth(1);
        Footer.GetInstance().SetPanelDepth(1);

        // 出力だけの部分で非表示から始める
        bannerAttach = gashaPickupTexture.GetComponent<OmBannerTextureAttach>();
        gashaNameLabel.gameObject.SetActive(false);
        gashaPeriodLabel.gameObject.SetActive(false);
        singleCountLabel.gameObject.SetActive(false);
        multiCountLabel.gameObject.SetActive(false);
        singleOnlyCountLabel.gameObject.SetActive(false);
        multiOnlyCountLabel.gameObject.SetActive(false);
        gashaDescriptionObject.SetActive(false);
        gashaFeverObject.SetActive(false);
        gashaModeSingleOnly.SetActive(false);
        gashaModeMultiOnly.SetActive(false);
        gashaModeSingleMulti.SetActive(false);
        // The flag is false here and true when RebootGashaTop reruns the same setup.
        StartCoroutine(ShowingStartScene(false));
    }

    /// <summary>
    /// Counts elapsed time only while isFever is set; the countdown is computed only when the shown
    /// gasha itself is in fever.
    /// </summary>
    void Update ()
    {
        // フィーバー中
        if (isFever)
        {
            feverTimeCount += Time.deltaTime;
            if (showingDetail != null && showingDetail.isFever)
            {
                // Remaining seconds are the server's fever length minus the seconds since the last
                // ShowingStartScene, e.g. feverSecond 3600 after 125.4 s gives 3600 - 125 = 3475.
                feverRemainTime = showingDetail.feverSecond - (int)feverTimeCount;
                if (feverRemainTime <= 0)
                {
                    // When the time runs out, UpdateFeverEnd clears this gasha's fever so the
                    // branch is not taken again.
                    UpdateFeverEnd();
                }
                else
                {
                    if (gashaFeverObject.activeSelf)
                    {
                        // Shows whole minutes with a floor of one, e.g. 3475 s gives 57, while 50
                        // s gives 0, which is raised to 1 and shown as "01".
                        int dispTime = feverRemainTime / 60;
                        if (dispTime <= 0)
                        {
                            dispTime = 1;
                        }
                        // The localized text takes the zero-padded minute count as its {0}
                        // argument.
                        gashaFeverCountDownLabel.text = string.Format(Torteza.Localize.GetWord("gasha_fever_time_remain"), string.Format(DIGIT_FORMAT, dispTime));
                    }
                }
            }
        }
    }

    /// <summary>
    /// データ取得後に初期化
    /// </summary>
    /// <param name="isReboot">初回か再表示か</param>
    private IEnumerator ShowingStartScene(bool isReboot)
    {
        // Waits for any GameManager-level connection to finish before issuing its own request.
        while (GameManager.IsConnectingArrive())
        {
            yield return null;
        }

        // データ取得
        yield return StartCoroutine(LoadGashaList());

        // フィーバー用は画面で取得した情報で判断する
        isFever = gashaDetailList.Find(x => x.isFever) != null;
        if (isFever)
        {
            Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_15);
        }
        else
        {
            Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_14);
        }

        // チュートリアルα表示分が入っている場合は
        if (isTutorial1)
        {
            // The panel is kept so OnBackKey can close it first; its close callback drops the
            // reference, and the flag is reset so the panel does not reopen before the next load
            // sets it again.
            tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(10, parentCamera.transform,
            () =>
            {
                tutorialPanel = null;
            });
            isTutorial1 = false;
        }

        // 切り替え矢印の表示非表示用データ
        if (gashaDetailList.Count <= 1)
        {
            arrowBtnObject.SetActive(false);
        }
        else
        {
            arrowBtnObject.SetActive(true);
        }

        // OrderByで並べ替え
        gashaDetailList = gashaDetailList.OrderByDescending(x => x.displayPriority).ToList();

        // 初期表示のデータセット
        if (gashaDetailList.Count == 0)
        {
            // With no gashas the rest is skipped, so old banners, open popups and the previous
            // onCenter handler stay as they were.
            yield break;
        }
        // Keeps the previous page when it still exists, otherwise clamps to the last one, e.g.
        // page 4 with 3 gashas becomes 2.
        if (gashaPage >= gashaDetailList.Count)
        {
            gashaPage = gashaDetailList.Count - 1;
        }
        // gashaPage survives RebootGashaTop, so a reload after a draw returns to the same position
        // in the sorted list.
        showingDetail = gashaDetailList[gashaPage];

        // ガシャ画面の作成
        CreateGashaView();
        // 以下左・右矢印押下時用に一部変数をセットしておく
        gashaPageMax = gashaDetailList.Count - 1;
        // Restarts the elapsed time that Update subtracts from the server's fever seconds, which
        // were just refreshed.
        feverTimeCount = 0.0f;

        // バナー作成用に古いデータは削除しておく
        if (gashaBanner != null && gashaBanner.Count > 0)
        {
            foreach (var child in gashaBanner)
            {
                // Destroy only takes effect at the end of the frame, so the banner is detached
                // first to keep Reposition below from laying out banners that are about to
                // disappear.
                child.transform.parent = null;
                Destroy(child);
            }
            gashaBanner.Clear();
        }

        // 開かれたままの余計なポップアップを閉じておく
        ClosePopup();
        gashaResultPopup.SetActive(false);
        gashaMultiResultView.SetActive(false);
        gashaMainObject.SetActive(true);

        // バナーList作成
        for (int i = 0; i < gashaDetailList.Count; i++)
        {
            // AddChild parents the clone under the table; position and scale are reset so the
            // table's layout alone places it.
            GameObject bannerObj = NGUITools.AddChild(gashaBannerTable.gameObject, gashaBannerObject);
            bannerObj.transform.localPosition = Vector3.zero;
            bannerObj.transform.localScale = Vector3.one;
            GashaBannerItem bannerItem = bannerObj.GetComponent<GashaBannerItem>();
            if (bannerItem != null)
            {
                // Boot hands the banner its GashaDetail, which SetGashaInfomation later reads back
                // by id.
                bannerItem.Boot(gashaDetailList[i]);
            }
            gashaBanner.Add(bannerObj);
         }

        // The new banners must be laid out before centering on one of them.
        gashaBannerTable.Reposition();
        UICenterOnChild coc = gashaBannerTable.GetComponent<UICenterOnChild>();
        if (coc != null)
        {
            // Assignment replaces any earlier handler, so repeated reloads do not stack callbacks.
            coc.onCenter = SetGashaInfomation;
        }
        // If this centering reports the banner, SetGashaInfomation returns early because its id
        // already matches showingDetail.
        gashaBannerScrollView.centerOnChild.CenterOn(gashaBanner[gashaPage].transform);
    }

    /// <summary>
    /// ドラッグ後にデータをセットする
    /// </summary>
    private void SetGashaInfomation(GameObject obj)
    {
        GashaBannerItem bannerItem = obj.GetComponent<GashaBannerItem>();
        if (bannerItem != null)
        {
            // Recentering on the gasha already shown does nothing, so the texture and labels are
            // not reloaded.
            if (showingDetail.id == bannerItem.GetGashaDetail().id)
            {
                return;
            }
            showingDetail = bannerItem.GetGashaDetail();
            // Keeps gashaPage in step with a dragged-to banner so the arrows continue from there;
            // the loop does not break, so with repeated ids the last match wins.
            for (int i = 0; i < gashaDetailList.Count; i++)
            {
                if (showingDetail.id == gashaDetailList[i].id)
                {
                    gashaPage = i;
                }
            }
            // The view is rebuilt only after showingDetail and gashaPage both point at the new
            // gasha.
            CreateGashaView();
        }
    }

    /// <summary>
    /// 必要なデータをセットして表示する
    /// </summary>
    private void CreateGashaView()
    {
        // ガシャ名称
        string paramName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Gacha, showingDetail.id.ToString());
        // The name and description come from the global parameter table keyed by the gasha id as a
        // string; a missing entry leaves the label empty.
        if (string.IsNullOrEmpty(paramName))
        {
            paramName = string.Empty;
        }
        gashaNameLabel.text = paramName;
        if (!gashaNameLabel.gameObject.activeSelf)
        {
            gashaNameLabel.gameObject.SetActive(true);
        }

        // ガシャ説明文
        string paramDescription = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Gacha, showingDetail.id.ToString());
        if (string.IsNullOrEmpty(paramDescription))
        {
            paramDescription = string.Empty;
        }
        gashaDescriptionLabel.text = paramDescription;

        // ガシャバナー
        if (bannerAttach)
        {
            // The texture is cleared before loading so the previous gasha's banner is not shown
            // while the new one loads.
            gashaPickupTexture.mainTexture = null;
            if (string.IsNullOrEmpty(showingDetail.gashaBannerName))
            {
                bannerAttach.Load("banner_gacha_00001_image");
            }
            else
            {
                // The server's banner name gets "_image" appended, e.g. "abc" loads "abc_image";
                // an empty name falls back to the fixed default above.
                string bannerName = showingDetail.gashaBannerName + "_image";
                bannerAttach.Load(bannerName);
            }
        }

        // 残り時間を表示するかは残り時間取得時に表示するのでここでは取得していない

        // 表示用ガシャボタン部分の設定－2つブロック
        if (showingDetail.playMode.Count > 1)
        {
            gashaModeSingleOnly.SetActive(false);
            gashaModeMultiOnly.SetActive(false);
            gashaModeSingleMulti.SetActive(true);

            // 1回ガシャ
            GashaPlayMode singleMode = showingDetail.playMode.Find(x => x.playCount == 1);
            if (singleMode != null)
            {
                singleCountLabel.text = singleMode.chargedCount.ToString();
                if (!singleCountLabel.gameObject.activeSelf)
                {
                    singleCountLabel.gameObject.SetActive(true);
                }

                singlePriceDownIcon.SetActive(singleMode.isPriceDown);

                // ギフトジェムガシャ判定
                if (singleMode.chargedType != 2 && singleMode.chargedType != 4)
                {
                    if (singleMode.userCount < singleMode.chargedCount)
                    {
                        singleExeButton.isEnabled = false;
                    }
                    else
                    {
                        singleExeButton.isEnabled = true;
                    }
                }
                else
                {
                    // ギフトはマイナス保有なしのためこのまま表示
                    singleExeButton.isEnabled = true;
                }

                SetGashaItemSprite(singleMode, singleItemSprite);

            }

            // 10連ガシャ
            GashaPlayMode multiMode = showingDetail.playMode.Find(x => x.playCount > 1);
            if (multiMode != null)
            {
                multiCountLabel.text = multiMode.chargedCount.ToString();
                if (!multiCountLabel.gameObject.activeSelf)
                {
                    multiCountLabel.gameObject.SetActive(true);
                }

                multiPriceDownIcon.SetActive(multiMode.isPriceDown);

                // ギフトジェムガシャ判定
                if (multiMode.chargedType != 2 && multiMode.chargedType != 4)
                {
                    if (multiMode.userCount < multiMode.chargedCount)
                    {
                        multiExeButton.isEnabled = false;
                    }
                    else
                    {
                        multiExeButton.isEnabled = true;
                    }
                }
                else
                {
                    // ギフトはマイナス保有なしのためこのまま表示
                    multiExeButton.isEnabled = true;
                }

                SetGashaItemSprite(multiMode, multiItemSprite);

            }

            // 提供割合ボタン
            openProvideRateObject.SetActive(true);
        }
        else
        {
            // 表示用ガシャボタン部分の設定－1つのブロック
            gashaModeSingleMulti.SetActive(false);

            // This branch needs at least one play mode and uses only the first; playCount 1 picks
            // the single-only block and any other value picks the multi-only block.
            GashaPlayMode singleMode = showingDetail.playMode[0];
            if (singleMode.playCount == 1)
            {
                gashaModeMultiOnly.SetActive(false);
                gashaModeSingleOnly.SetActive(true);

                singleOnlyCountLabel.text = singleMode.chargedCount.ToString();
                if (!singleOnlyCountLabel.gameObject.activeSelf)
                {
                    singleOnlyCountLabel.gameObject.SetActive(true);
                }

                // ギフトジェムガシャ判定
                if (singleMode.chargedType != 2 && singleMode.chargedType != 4)
                {
                    if (singleMode.userCount < singleMode.chargedCount)
                    {
                        singleOnlyExeButton.isEnabled = false;
                    }
                    else
                    {
                        singleOnlyExeButton.isEnabled = true;
                    }
                }
                else
                {
                    // ギフトはマイナス保有なしのためこのまま表示
                    singleOnlyExeButton.isEnabled = true;
                }

                SetGashaItemSprite(singleMode, singleOnlyItemSprite);

                // 安く引く
                singleOnlyPriceDownIcon.SetActive(singleMode.isPriceDown);
            }
            else
            {
                gashaModeSingleOnly.SetActive(false);
                gashaModeMultiOnly.SetActive(true);

                // The multi-only labels are fed from the same single mode variable, since this
                // branch only ever has one mode.
                multiOnlyCountLabel.text = singleMode.chargedCount.ToString();
                if (!multiOnlyCountLabel.gameObject.activeSelf)
                {
                    multiOnlyCountLabel.gameObject.SetActive(true);
                }

                // ギフトジェムガシャ判定
                if (singleMode.chargedType != 2 && singleMode.chargedType != 4)
                {
                    if (singleMode.userCount < singleMode.chargedCount)
                    {
                        multiOnlyExeButton.isEnabled = false;
                    }
                    else
                    {
                        multiOnlyExeButton.isEnabled = true;
                    }
                }
                else
                {
                    // ギフトはマイナス保有なしのためこのまま表示
                    multiOnlyExeButton.isEnabled = true;
                }

                SetGashaItemSprite(singleMode, multiOnlyItemSprite);

                // 安く引く
                multiOnlyPriceDownIcon.SetActive(singleMode.isPriceDown);
            }

            // 提供割合ボタン
            openProvideRateObject.SetActive(true);
        }
    }

    /// <summary>
    /// ガシャ消費アイテムのスプライトセット
    /// </summary>
    private void SetGashaItemSprite(GashaPlayMode mode, UISprite spr)
    {
        // Only chargedType 3 gets the ticket sprite; 1, 2, 4 and any other value show the magatama
        // sprite.
        switch (mode.chargedType)
        {
            case 1: //勾玉
                spr.spriteName = GASHA_ITEM_MAGATAMA_NAME;
                break;

            case 2:
            case 4:
                spr.spriteName = GASHA_ITEM_MAGATAMA_NAME;
                break;

            case 3: //チケット
                spr.spriteName = GASHA_ITEM_TICKET_NAME;
                break;

            default:
                spr.spriteName = GASHA_ITEM_MAGATAMA_NAME;
                break;
        }
    }

    /// <summary>
    /// フィーバー終了時の処理
    /// </summary>
    private void UpdateFeverEnd()
    {
        // フィーバー終了
        GashaDetail fData = gashaDetailList.Find(x => x.id == showingDetail.id);
        if (fData != null)
        {
            fData.isFever = false;
            fData.feverSecond = 0;
        }

        // フィーバーチェック用
        isFever = gashaDetailList.Find(x => x.isFever) != null;
        Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_14);
    }

    /// <summary>
    /// 残り時間を含む日時を表示用に変換する
    /// </summary>
    public string GetDateString(DateTime _date)
    {
        // Builds month, day, weekday and time from localized pieces, e.g. month 3, day 5 and time
        // 9:07 pass "03" and "05" into their templates and end with "09:07".
        string str = string.Empty;
        str += string.Format(Torteza.Localize.GetWord("date_time_month"), string.Format(DIGIT_FORMAT, _date.Month));
        str += string.Format(Torteza.Localize.GetWord("date_time_day"), string.Format(DIGIT_FORMAT, _date.Day));
        // The weekday key uses the English enum name, e.g. "day_of_week_Monday".
        str += Torteza.Localize.GetWord("day_of_week_" + _date.DayOfWeek.ToString());
        str += string.Format(DIGIT_FORMAT, _date.Hour) + ":";
        str += string.Format(DIGIT_FORMAT, _date.Minute);
        return str;
    }

    /// <summary>
    /// ガシャ結果表示
    /// </summary>
    private void ShowGashaResult(GashaPlayMode mode)
    {
        // The main screen stays hidden until the result closes and RebootGashaTop shows it again.
        gashaMainObject.SetActive(false);
        // 初回限定フィーバーが出ていれば表示チュートリアル表示
        if (gashaResult.isTutorialFever)
        {
            tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(14, parentCamera.transform,
            () =>
            {
                tutorialPanel = null;
            });
        }

        // Exactly one item opens the single result popup; any other count, zero included, opens
        // the multi view.
        if (gashaResult.gashaResultItem.Count == 1)
        {
            gashaResultPopup.SetActive(true);
            GashaPopupGashaResult script = gashaResultPopup.GetComponent<GashaPopupGashaResult>();
            if (script != null)
            {
                script.Boot(this, gashaResult.gashaResultItem[0], false, mode);
                // Closing a fresh result reloads the whole screen so counts and tokens come from
                // the server.
                script.callbackClose = RebootGashaTop;
                // Replay goes back through ExecuteConfirm with the mode taken from the refreshed
                // list, so its holdings and token are current.
                script.callbackReplay = () => ExecuteConfirm(mode, false);
            }
        }
        else
        {
            gashaMultiResultView.SetActive(true);
            GashaViewMultiResult script = gashaMultiResultView.GetComponent<GashaViewMultiResult>();
            if (script != null)
            {
                script.Boot(this, mode);
                script.callbackFinish = RebootGashaTop;
                script.callbackReplay = () => ExecuteConfirm(mode, true);
            }
        }
    }

    /// <summary>
    /// ガシャ結果の通常指揮ポップアップを表示
    /// </summary>
    public void ShowNewComerDetail(List<GashaResultItem> list)
    {
        StartCoroutine(Co_ShowNewComerDetail(list));
    }

    private IEnumerator Co_ShowNewComerDetail(List<GashaResultItem> list)
    {
        // Shows the given items one after another, waiting while each detail popup is open before
        // showing the next.
        List<GashaResultItem>.Enumerator e = list.GetEnumerator();
        while (e.MoveNext())
        {
            // Each call hides the multi view; closing the popup through CloseResultPopup brings it
            // back before the next item replaces it.
            ShowResultDetail(e.Current);

            //閉じられるまで待機
            while (gashaResultPopup.activeSelf)
            {
                yield return null;
            }
        }
        yield break;
    }

    /// <summary>
    /// ガシャ結果の通常指揮ポップアップを表示
    /// </summary>
    public void ShowResultDetail(GashaResultItem item)
    {
        gashaMultiResultView.SetActive(false);
        gashaResultPopup.SetActive(true);
        GashaPopupGashaResult script = gashaResultPopup.GetComponent<GashaPopupGashaResult>();
        if (script != null)
        {
            // The true flag and null mode mark a detail view; its close handler returns to the
            // multi view instead of reloading.
            script.Boot(this, item, true, null);
            script.callbackClose = CloseResultPopup;
        }
    }

    private void CloseResultPopup()
    {
        // Reverses ShowResultDetail, so the player is back on the multi result list.
        gashaResultPopup.SetActive(false);
        gashaMultiResultView.SetActive(true);
    }

    /// <summary>
    /// 指定したリストを開放して再描画
    /// </summary>
    private void RebootGashaTop()
    {
        // 前のリストがあれば消しておく
        if (gashaDetailList.Count > 0)
        {
            // LoadGashaList only appends, so without this every reload would duplicate all gashas.
            gashaDetailList.Clear();
            gashaDetailList = new List<GashaDetail>();
        }

        // Frees assets that are no longer referenced, such as those of a destroyed animation or
        // old banners.
        Resources.UnloadUnusedAssets();
        GC.Collect();

        // showingDetail is picked again from gashaPage once the fresh list is loaded and sorted.
        showingDetail = null;
        StartCoroutine(ShowingStartScene(true));
    }

    /// <summary>
    /// ポップアップを開く
    /// </summary>
    private void OpenPopup(Popup pop, bool isMulti = false)
    {
        if (pop == Popup.Provide || pop == Popup.FCC)
        {
            // Information popups share the popupObject backdrop, and only one of the two is shown
            // at a time.
            popupObject.SetActive(true);

            if (pop == Popup.Provide)
            {
                popupFCCObject.SetActive(false);
                popupProvideRateObject.SetActive(true);
                GashaPopupProvideRate script = popupProvideRateObject.GetComponent<GashaPopupProvideRate>();
                if (script != null)
                {
                    script.Boot(this,showingDetail);
                    script.callbackClose = ClosePopup;
                }
            }
            else
            {
                popupProvideRateObject.SetActive(false);
                popupFCCObject.SetActive(true);
                GashaPopupFCC script = popupFCCObject.GetComponent<GashaPopupFCC>();
                if (script != null)
                {
                    script.Boot();
                    script.callbackClose = ClosePopup;
                }
            }
        }
        else
        {
            // Draw popups share the popupDrawObject backdrop, and exactly one of the three is
            // shown.
            popupDrawObject.SetActive(true);

            if (pop == Popup.Execute)
            {
                popupItemLessObject.SetActive(false);
                popupExecTicketObject.SetActive(false);
                popupExecObject.SetActive(true);
                GashaPopupExecute script = popupExecObject.GetComponent<GashaPopupExecute>();
                if (script != null)
                {
                    // Both confirm popups report the chosen mode to PlayGashaExecute; isMulti only
                    // tells them which side was pressed.
                    script.Boot(showingDetail, isMulti);
                    script.callbackDecide = PlayGashaExecute;
                    script.callbackCancel = ClosePopup;
                }
            }
            else if (pop == Popup.ExecuteTicket)
            {
                popupItemLessObject.SetActive(false);
                popupExecObject.SetActive(false);
                popupExecTicketObject.SetActive(true);
                GashaPopupExecute script = popupExecTicketObject.GetComponent<GashaPopupExecute>();
                if (script != null)
                {
                    script.Boot(showingDetail, isMulti);
                    script.callbackDecide = PlayGashaExecute;
                    script.callbackCancel = ClosePopup;
                }
            }
            else
            {
                // 保有不足画面
                popupExecObject.SetActive(false);
                popupExecTicketObject.SetActive(false);
                popupItemLessObject.SetActive(true);
                GashaPopupCoinLess script = popupItemLessObject.GetComponent<GashaPopupCoinLess>();
                if (script != null)
                {
                    // The shortage popup's decision opens the purchase window; isMulti is not used
                    // for this popup.
                    script.callbackDecide = OpenShopView;
                    script.callbackCancel = ClosePopup;
                }
            }
        }
    }

    /// <summary>
    /// ポップアップを閉じる
    /// </summary>
    private void ClosePopup()
    {
        // Hides both groups whatever is open, so it can be every cancel callback and the cleanup
        // in ShowingStartScene and Co_PlayGashaExecute.
        popupProvideRateObject.SetActive(false);
        popupFCCObject.SetActive(false);
        popupObject.SetActive(false);
        popupExecObject.SetActive(false);
        popupExecTicketObject.SetActive(false);
        popupItemLessObject.SetActive(false);
        popupDrawObject.SetActive(false);
    }

    /// <summary>
    /// ガシャ実行（ポップアップから）
    /// </summary>
    private void PlayGashaExecute(GashaPlayMode mode)
    {
        // Decide callbacks cannot yield, so the draw runs as a coroutine.
        StartCoroutine(Co_PlayGashaExecute(mode));
    }

    /// <summary>
    /// ガシャ実行（演出を入れる）
    /// </summary>
    private IEnumerator Co_PlayGashaExecute(GashaPlayMode mode)
    {
        // イテレーター冒頭で変数を保存しておかないと考えないといけないし、
        int modeId = mode.playModeId;
        // Cleared before the call so a result screen cannot reuse the mode or result from an earlier draw.
        playedGashaMode = null;
        gashaResult = null;
        // ガシャ実行APIを叩きに行く
        yield return StartCoroutine(PlayGasha(mode, showingDetail.id));
        // 通信終わったら開かれてるポップアップは閉じて演出開始
        ClosePopup();
        // A failed request or a body that does not parse leaves this null, because it was cleared
        // above; popups are closed and nothing else happens.
        if (gashaResult == null)
        {
            yield break;
        }

        // Looking up the saved id in the refreshed list gives the mode with updated holdings and
        // one-time token, which replay will use; the result is null if the server's list lacks
        // that id.
        GashaPlayMode playMode = showingDetail.playMode.Find(x => x.playModeId == modeId);
        playedGashaMode = playMode;

        // Everything below runs inside the fade callback, once the screen is black.
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.3f, () =>
            {
                Header.GetInstance().SetDisplay(false);
                Footer.GetInstance().SetDisplay(false);
                Resources.UnloadUnusedAssets();
                GC.Collect();

                if (gashaResultPopup.activeSelf)
                {
                    gashaResultPopup.SetActive(false);
                }
                if (gashaMultiResultView.activeSelf)
                {
                    gashaMultiResultView.SetActive(false);
                }

                // ガシャ演出
                if (gashaDrawAnimationObject != null)
                {
                    // The animation is cloned under the camera; EndDrawAnimation destroys this
                    // clone.
                    animObj = NGUITools.AddChild(parentCamera, gashaDrawAnimationObject);
                    Sound.GetInstance().StopBGM();
                    GashaDrawAnimation script = animObj.GetComponent<GashaDrawAnimation>();
                    if (script != null)
                    {
                        gashaMainObject.SetActive(false);
                        animObj.SetActive(true);
                        // The animation receives this scene so it can report back when it is done.
                        script.ReadyToPlayAnimation(this);
                    }
                }
                else
                {
                    // 表示しないでそのまま結果を出す
                    Header.GetInstance().SetDisplay(true);
                    Footer.GetInstance().SetDisplay(true);
                    ShowGashaResult(playedGashaMode);
                    GameManager.PlayFade(GameManager.Fade.BlackIn, 0.3f, null);
                }
            });
        // The coroutine ends here, while the fade callback finishes the work.
        yield break;

    }

    /// <summary>
    /// ガシャ終了
    /// </summary>
    public void EndDrawAnimation()
    {
        // 動かし終わったら消しておく
        if (animObj != null)
        {
            // Destroying the clone and unloading assets releases the animation's resources before
            // the result view opens.
            UnityEngine.Object.Destroy(animObj);
            animObj = null;
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        // Any drawn item flagged isStartFever puts the screen into fever.
        bool isNewFever = false;
        foreach (var item in gashaResult.gashaResultItem)
        {
            if (item.isStartFever)
            {
                // 異世界ガシャを引いたらフィーバースタートと声がするのでBGM用
                isNewFever = true;
            }
        }
        if (isNewFever)
        {
            // Setting isFever makes Update accumulate feverTimeCount again.
            isFever = true;
        }

        // isNewFever already implies isFever here, so the fever BGM plays whenever isFever is set.
        if (isFever || isNewFever)
        {
            Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_15);
        }
        else
        {
            Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_14);
        }

        Header.GetInstance().SetDisplay(true);
        Footer.GetInstance().SetDisplay(true);
        gashaDrawAnimationObject.gameObject.SetActive(false);

        // Uses the mode saved by Co_PlayGashaExecute, which lets replay reuse its refreshed token.
        ShowGashaResult(playedGashaMode);
        // ブラックイン
        GameManager.PlayFade(GameManager.Fade.BlackIn, 0.3f, null);
    }



    /// <summary>
    /// 勾玉・ギフトジェムを購入する画面を呼び出す
    /// </summary>
    private void OpenShopView()
    {
        // The purchase window must be awaited, so this starts a coroutine.
        StartCoroutine(CallMagatamaBuyWindow());
    }

    private IEnumerator CallMagatamaBuyWindow()
    {
        ClosePopup();
        // The clone is parented after Instantiate, then its local position and scale are reset to
        // sit at the parent's origin.
        coinBuyObject = Instantiate(coinBuyPrefab);
        coinBuyObject.transform.parent = coinBuyObjectParent.transform;
        coinBuyObject.transform.localPosition = Vector3.zero;
        coinBuyObject.transform.localScale = Vector3.one;

        // 開かれている限り待つ
        while (coinBuyObject != null)
        {
            yield return null;
        }
        // 戻るで終了したら画面を再取得
        RebootGashaTop();
        yield break;
    }

    /// <summary>
    /// 実行確認のポップアップ表示かを振り分ける
    /// </summary>
    /// <param name="mode">ガシャモード</param>
    /// <param name="isMulti">単発・１０連分類用</param>
    private void ExecuteConfirm(GashaPlayMode mode, bool isMulti)
    {
        // チケットは確認画面（引くぞ～って感じの）
        if (mode.chargedType == 3)
        {
            // チケットは消費が一律のため所持チェック無しで次の確認画面飛ぶ
            OpenPopup(Popup.ExecuteTicket, isMulti);
        }
        else
        {
            // 消費種別（勾玉かギフトジェム）
            if (mode.chargedType == 2 || mode.chargedType == 4)
            {
                // 勾玉不足かギフトジェム不足に分ける
                if (mode.userCount >= mode.chargedCount)
                {
                    // 実行
                    OpenPopup(Popup.Execute, isMulti);
                }
                else
                {
                    // 勾玉不足画面
                    OpenPopup(Popup.ItemLess);
                }
            }
            else
            {
                // ここはくることはないはず……　もし来たら無料のガシャで処理する（意地でも引かせる）
                this.PlayGashaExecute(mode);
            }
        }
    }

    /// <summary>
    /// 戻るボタン
    /// （ホーム画面へ戻る）
    /// </summary>
    public void OnReturnHome()
    {
        // Ends any running fade before starting the fade-out whose callback changes scene.
        GameManager.EndFade();
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, () =>
        {
            // ホーム
            GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0.0f, true);
        }
        );
    }

    /// <summary>
    /// 1回ガシャ
    /// </summary>
    public void OnSingleButton()
    {
        // Does nothing when the shown gasha has no single-play mode.
        GashaPlayMode mode = showingDetail.playMode.Find(x => x.playCount == 1);
        if (mode != null)
        {
            ExecuteConfirm(mode, false);
        }
    }

    /// <summary>
    /// 10連ガシャ
    /// </summary>
    public void OnMultiButton()
    {
        // Uses the same first-match rule as CreateGashaView, so the button and the mode drawn
        // agree.
        GashaPlayMode mode = showingDetail.playMode.Find(x => x.playCount > 1);
        if (mode != null)
        {
            ExecuteConfirm(mode, true);
        }
    }

    /// <summary>
    /// 提供割合のポップアップ
    /// </summary>
    public void OnProvideRateButton()
    {
        OpenPopup(Popup.Provide);
    }

    /// <summary>
    /// 特商法のポップアップ
    /// </summary>
    public void OnFCCButton()
    {
        OpenPopup(Popup.FCC);
    }

    /// <summary>
    /// ガシャ矢印右
    /// </summary>
    public void OnRightArrowButton()
    {
        // Wraps around, e.g. with three gashas (gashaPageMax 2) moving right from page 2 goes to
        // 0.
        gashaPage++;
        if (gashaPage > gashaPageMax)
        {
            gashaPage = 0;
        }

        // Centering reports the banner to SetGashaInfomation, which redraws the view for that
        // gasha.
        gashaBannerScrollView.centerOnChild.CenterOn(gashaBanner[gashaPage].transform);
    }

    /// <summary>
    /// ガシャ矢印左
    /// </summary>
    public void OnLeftArrowButton()
    {
        // Wraps the other way, e.g. moving left from page 0 goes to gashaPageMax.
        gashaPage--;
        if (gashaPage < 0)
        {
            gashaPage = gashaPageMax;
        }

        gashaBannerScrollView.centerOnChild.CenterOn(gashaBanner[gashaPage].transform);
    }

    // 戻るボタンを押したらの処理
    public override void OnBackKey()
    {
        if (OnBackKeyHeader())
        {
            // ヘッダーで押されたら終了
            return;
        }

        // 一番上に重なったパネルから押されたか判定していく……
        if (tutorialPanel != null)
        {
            // An open tutorial panel swallows the back key even when its dialog is not open.
            OmModalDialog modalDialog = tutorialPanel.GetComponent<OmModalDialog>();
            if (modalDialog != null)
            {
                if (modalDialog.IsOpened())
                {
                    modalDialog.OnSelectedYes();
                    tutorialPanel = null;
                }
            }
            return;
        }

        // Checks the top-most layers first: info popups, then confirm popups, then the shortage
        // popup.
        if (popupFCCObject.activeSelf)
        {
            popupFCCObject.GetComponent<GashaPopupFCC>().OnCloseButton();
        }
        else if (popupProvideRateObject.activeSelf)
        {
            popupProvideRateObject.GetComponent<GashaPopupProvideRate>().OnCloseButton();
        }
        else if (popupExecObject.activeSelf)
        {
            popupExecObject.GetComponent<GashaPopupExecute>().OnCancelButton();
        }
        else if (popupExecTicketObject.activeSelf)
        {
            popupExecTicketObject.GetComponent<GashaPopupExecute>().OnCancelButton();
        }
        else if (popupItemLessObject.activeSelf)
        {
            popupItemLessObject.GetComponent<GashaPopupCoinLess>().OnCancelButton();
        }
        else if (animObj != null && animObj.activeSelf)
        {
            // 動かし中は戻るボタンを反応させない
            return;
        }
        else if (gashaResultPopup.activeSelf)
        {
            // Cancelling the result popup runs whichever close handler was assigned, so it either
            // reloads or returns to the multi view.
            gashaResultPopup.GetComponent<GashaPopupGashaResult>().OnCancelButton();
        }
        else
        {
            // Reached when nothing above is open, which includes while the multi result view is
            // showing; the scene then fades out to the lobby.
            GameManager.EndFade();
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeScene);
        }
    }

    private void ChengeScene()
    {
        // Same lobby transition as OnReturnHome's fade callback.
        GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0.0f, true);
    }

    /// <summary>
    /// ガシャのリストを取得
    /// </summary>
    public IEnumerator LoadGashaList()
    {
        // Waits for login and for any request this scene has in flight, since both requests share
        // the connect field.
        while (!Account.Controller.IsLogon() || isConnecting)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        // A fresh connection object is made for each request.
        connect = new Torteza.Net.ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.GASHA_LIST);
        connect.Start(true, true);
        // Set after Start; PlayGasha waits on this flag until the list request ends.
        isConnecting = true;

        GameManager.OpenIndicator();

        while (!connect.IsDone)
        {
            yield return null;
        }

        // ステータス取得
        if (connect.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
        {
            // Only a successful response is parsed; on failure the list is left unchanged.
            string jsonStr = connect.ResponseJson;

            System.Collections.IDictionary data = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(jsonStr);

            if (data != null)
            {
                // The tutorial flags are read without a Contains check, unlike "gacha"; only the
                // integer 1 counts as true.
                string tutorial1 = data["is_tutorial_for_gacha_1"].ToString();
                isTutorial1 = int.Parse(tutorial1) == 1;

                string tutorial2 = data["is_tutorial_for_gacha_2"].ToString();
                isTutorial2 = int.Parse(tutorial2) == 1;

                // The same JSON string is parsed a second time for the gacha section.
                System.Collections.IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as System.Collections.IDictionary;
                if (dic != null && dic.Contains("gacha"))
                {
                    System.Collections.IDictionary gashaDic = dic["gacha"] as System.Collections.IDictionary;
                    if (gashaDic != null)
                    {
                        // Each key gives one GashaDetail in the JSON's order; ShowingStartScene
                        // sorts them by priority afterwards.
                        foreach (string gashaStr in gashaDic.Keys)
                        {
                            System.Collections.IDictionary gashaInfo = gashaDic[gashaStr] as System.Collections.IDictionary;
                            GashaDetail detail = new GashaDetail();
                            List<GashaPlayMode> modeList = new List<GashaPlayMode>();
                            List<GashaRarityRate> rarityList = new List<GashaRarityRate>();
                            List<GashaRarityRate> fRarityList = new List<GashaRarityRate>();

                            System.Collections.IDictionary modeDic = gashaInfo["play_mode"] as System.Collections.IDictionary;
                            if (modeDic != null)
                            {
                                foreach (string modeStr in modeDic.Keys)
                                {
                                    System.Collections.IDictionary modeInfo = modeDic[modeStr] as System.Collections.IDictionary;
                                    GashaPlayMode playMode = new GashaPlayMode();
                                    // Play mode fields arrive as strings or numbers and are parsed
                                    // through ToString; the one-time token stays a string for
                                    // PlayGasha to post.
                                    playMode.playModeId = int.Parse(modeInfo["play_id"].ToString());
                                    playMode.chargedId = int.Parse(modeInfo["charged_id"].ToString());
                                    playMode.chargedType = int.Parse(modeInfo["charged_type"].ToString());
                                    playMode.chargedCount = int.Parse(modeInfo["charged_cnt"].ToString());
                                    playMode.playCount = int.Parse(modeInfo["play_cnt"].ToString());
                                    playMode.userCount = int.Parse(modeInfo["user_cnt"].ToString());
                                    playMode.shopItemId = int.Parse(modeInfo["shop_item_id"].ToString());
                                    // Only the value 1 counts as a price-down mode.
                                    playMode.isPriceDown = int.Parse(modeInfo["is_price_down"].ToString()) == 1;
                                    playMode.oneTimeToken = modeInfo["one_time_token_id"].ToString();
                                    modeList.Add(playMode);
                                }
                            }

                            System.Collections.IDictionary rarityDic = gashaInfo["rarity_list"] as System.Collections.IDictionary;
                            if (rarityDic != null)
                            {
                                foreach (string rarityStr in rarityDic.Keys)
                                {
                                    System.Collections.IDictionary rarityInfo = rarityDic[rarityStr] as System.Collections.IDictionary;
                                    GashaRarityRate rarity = new GashaRarityRate();
                                    rarity.rarity = int.Parse(rarityInfo["rarity"].ToString());
                                    // The normal and fever rarity tables are parsed the same way
                                    // into separate lists for the provide-rate popup.
                                    rarity.rate = float.Parse(rarityInfo["rate"].ToString());
                                    rarity.isPickup = int.Parse(rarityInfo["pickup"].ToString());
                                    rarityList.Add(rarity);
                                }
                            }

                            System.Collections.IDictionary fRarityDic = gashaInfo["rarity_list_for_fever"] as System.Collections.IDictionary;
                            if (fRarityDic != null)
                            {
                                foreach (string fRarityStr in fRarityDic.Keys)
                                {
                                    System.Collections.IDictionary fRarityInfo = fRarityDic[fRarityStr] as System.Collections.IDictionary;
                                    GashaRarityRate fRarity = new GashaRarityRate();
                                    fRarity.rarity = int.Parse(fRarityInfo["rarity"].ToString());
                                    fRarity.rate = float.Parse(fRarityInfo["rate"].ToString());
                                    fRarity.isPickup = int.Parse(fRarityInfo["pickup"].ToString());
                                    fRarityList.Add(fRarity);
                                }
                            }

                            detail.id = int.Parse(gashaInfo["id"].ToString());
                            detail.type = int.Parse(gashaInfo["type"].ToString());
                            detail.startTime = gashaInfo["started_at"].ToString();
                            detail.endTime = gashaInfo["ended_at"].ToString();
                            // Only the value 1 marks a gasha as in fever; feverSecond is the
                            // countdown length that Update uses.
                            detail.isFever = int.Parse(gashaInfo["is_fever"].ToString()) == 1; 
                            detail.feverSecond = int.Parse(gashaInfo["fever_seconds"].ToString());
                            detail.gashaBannerName = gashaInfo["banner_name"].ToString();
                            detail.displayPriority = int.Parse(gashaInfo["priority"].ToString());
                            detail.playMode = modeList;
                            detail.rarityRate = rarityList;
                            detail.rarityRateFever = fRarityList;
                            // Appends to the existing list; callers clear it first when reloading.
                            gashaDetailList.Add(detail);
                        }
                    }
                }
            }
        }
        // Reset on every outcome so later requests are not blocked.
        isConnecting = false;
        GameManager.CloseIndicator();
    }

    /// <summary>
    /// ガシャを実行する
    /// </summary>
    /// <param name="playMode">プレイのモード</param>
    /// <param name="gashaId">サーバーへ送るIDデータ</param>
    public IEnumerator PlayGasha(GashaPlayMode playMode ,int gashaId)
    {
        // Waits for any running list load so the shared connect field is not replaced mid-request.
        while (isConnecting)
        {
            yield return null;
        }

        if (connect != null)
        {
            connect = null;
        }

        connect = new Torteza.Net.ApiConnect();
        connect.Init(Web.ApiUrl.API_ID.GASHA_EXECUTE);
        // Posts the selected mode's shop item and one-time token; cnt is always 1, whatever the
        // mode's playCount.
        connect.AddPostParam("shop_item_id", playMode.shopItemId);
        connect.AddPostParam("one_time_token_id", playMode.oneTimeToken);
        connect.AddPostParam("cnt", 1);
        connect.Start(true, true);
        isConnecting = true;

        GameManager.OpenIndicator();

        while (!connect.IsDone)
        {
            yield return null;
        }

        // ステータス取得
        if (connect.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
        {
            // The previous result is dropped only on success; on failure gashaResult keeps
            // whatever value it held before the call.
            if (gashaResult != null)
            {
                gashaResult = null;
            }

            string jsonStr = connect.ResponseJson;

            // A success status with an unparseable body leaves gashaResult null, so
            // Co_PlayGashaExecute shows nothing.
            System.Collections.IDictionary data = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(jsonStr);

            if (data != null)
            {
                System.Collections.IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as System.Collections.IDictionary;
                if (dic != null)
                {
                    // The result is created even without "gacha_rst"; its lists are then left
                    // unset.
                    gashaResult = new GashaResult();

                    if (dic.Contains("is_tutorial_for_gacha_fever"))
                    {
                        string tutorialFever = dic["is_tutorial_for_gacha_fever"].ToString();
                        gashaResult.isTutorialFever = int.Parse(tutorialFever) == 1;
                    }

                    if (dic.Contains("gacha_rst"))
                    {
                        System.Collections.IDictionary gashaDic = dic["gacha_rst"] as System.Collections.IDictionary;
                        if (gashaDic != null)
                        {
                            List<GashaResultItem> itemList = new List<GashaResultItem>();
                            List<GashaResultExtra> extraList = new List<GashaResultExtra>();
                            List<GashaPlayMode> modeList = new List<GashaPlayMode>();

                            // Only the value 1 sets isErrorMaxCount; a missing key leaves it at
                            // its default.
                            if (gashaDic.Contains("err_max_number_item"))
                            {
                                string errMaxNum = gashaDic["err_max_number_item"].ToString();
                                gashaResult.isErrorMaxCount = int.Parse(errMaxNum) == 1;
                            }

                            if (gashaDic.Contains("items"))
                            {
                                System.Collections.IDictionary itemDic = gashaDic["items"] as System.Collections.IDictionary;

                                if (itemDic != null)
                                {
                                    foreach (string itemStr in itemDic.Keys)
                                    {
                                        System.Collections.IDictionary itemInfo = itemDic[itemStr] as System.Collections.IDictionary;
                                        GashaResultItem item = new GashaResultItem();

                                        item.itemId = int.Parse(itemInfo["item_id"].ToString());
                                        item.itemType = int.Parse(itemInfo["item_type"].ToString());
                                        item.level = int.Parse(itemInfo["lv"].ToString());
                                        item.manageId = itemInfo["mng_id"].ToString();
                                        item.equipmentType = int.Parse(itemInfo["avatar_category"].ToString());
                                        item.rarity = int.Parse(itemInfo["rarity"].ToString());
                                        item.guardianId = int.Parse(itemInfo["guardian_id"].ToString());
                                        item.attribute = int.Parse(itemInfo["attribute"].ToString());
                                        item.burstSkill = int.Parse(itemInfo["burst_skill"].ToString());
                                        item.equipmentSkill = int.Parse(itemInfo["equipment_skill"].ToString());
                                        item.passiveAbility1 = int.Parse(itemInfo["passive_1"].ToString());
                                        item.passiveAbility2 = int.Parse(itemInfo["passive_2"].ToString());
                                        item.skillRank = int.Parse(itemInfo["rank"].ToString());
                                        item.evolutedCount = int.Parse(itemInfo["evolution_cnt"].ToString());
                                        item.isNew = int.Parse(itemInfo["is_new"].ToString()) == 1;
                                        // is_new_fever becomes isStartFever, which
                                        // EndDrawAnimation checks to start the fever BGM.
                                        item.isStartFever = int.Parse(itemInfo["is_new_fever"].ToString()) == 1;
                                        itemList.Add(item);
                                    }
                                }
                            }

                            if (gashaDic.Contains("extra_rewards"))
                            {
                                System.Collections.IDictionary rewDic = gashaDic["extra_rewards"] as System.Collections.IDictionary;

                                if (rewDic != null)
                                {
                                    foreach (string rewStr in rewDic.Keys)
                                    {
                                        System.Collections.IDictionary rewInfo = rewDic[rewStr] as System.Collections.IDictionary;
                                        GashaResultExtra rew = new GashaResultExtra();

                                        rew.itemId = int.Parse(rewInfo["item_id"].ToString());
                                        rew.itemType = int.Parse(rewInfo["item_type"].ToString());
                                        rew.count = int.Parse(rewInfo["cnt"].ToString());
                                        extraList.Add(rew);
                                    }
                                }
                            }

                            if (gashaDic.Contains("play_mode"))
                            {
                                System.Collections.IDictionary modeDic = gashaDic["play_mode"] as System.Collections.IDictionary;
                                if (modeDic != null)
                                {
                                    foreach (string modeStr in modeDic.Keys)
                                    {
                                        System.Collections.IDictionary modeInfo = modeDic[modeStr] as System.Collections.IDictionary;
                                        GashaPlayMode rePlayMode = new GashaPlayMode();
                                        rePlayMode.playModeId = int.Parse(modeInfo["play_id"].ToString());
                                        rePlayMode.chargedId = int.Parse(modeInfo["charged_id"].ToString());
                                        rePlayMode.chargedType = int.Parse(modeInfo["charged_type"].ToString());
                                        rePlayMode.chargedCount = int.Parse(modeInfo["charged_cnt"].ToString());
                                        rePlayMode.playCount = int.Parse(modeInfo["play_cnt"].ToString());
                                        rePlayMode.userCount = int.Parse(modeInfo["user_cnt"].ToString());
                                        rePlayMode.shopItemId = int.Parse(modeInfo["shop_item_id"].ToString());
                                        rePlayMode.isPriceDown = int.Parse(modeInfo["is_price_down"].ToString()) == 1;
                                        rePlayMode.oneTimeToken = modeInfo["one_time_token_id"].ToString();
                                        modeList.Add(rePlayMode);
                                    }
                                }
                            }

                            gashaResult.gashaResultItem = itemList;
                            gashaResult.gashaResultExtra = extraList;
                            gashaResult.playMode = modeList;

                            // このままデータを使われてしまうと値が変わってしまうので現在参照してる物は入れ替える
                            GashaDetail gasha = gashaDetailList.Find(x => x.id == gashaId);
                            if (gasha != null)
                            {
                                gasha.playMode = null;
                                gasha.playMode = gashaResult.playMode;
                            }

                            // The header's coin counts are lowered locally by negative deltas for
                            // charge types 2 and 4 only.
                            if (playMode.chargedType == 2 || playMode.chargedType == 4)
                            {
                                int useCount = 0;
                                int useFreeCount = 0;
                                int freeCount = Header.GetInstance().GetFreeCoin();

                                if (playMode.chargedType == 2)
                                {
                                    // ギフトは無料用から
                                    if (freeCount >= playMode.chargedCount)
                                    {
                                        // When free coins cover the cost, only free coins are
                                        // taken, e.g. cost 300 with 500 free gives a free delta of
                                        // -300.
                                        useFreeCount = playMode.chargedCount * -1;
                                        Header.GetInstance().SetCalculaFreeCoin(useFreeCount);
                                    }
                                    else
                                    {
                                        // 無料勾玉分を引いて残りを有償分へ
                                        useFreeCount = freeCount * -1;
                                        Header.GetInstance().SetCalculaFreeCoin(useFreeCount);
                                        // Otherwise all free coins are used and the rest comes
                                        // from paid coins, e.g. cost 300 with 120 free gives -120
                                        // free and -180 paid.
                                        useCount = (playMode.chargedCount - freeCount) * -1;
                                        Header.GetInstance().SetCalculaCoin(useCount);
                                    }
                                }
                                else if (playMode.chargedType == 4)
                                {
                                    // Charge type 4 takes the whole cost from paid coins, e.g.
                                    // cost 300 gives -300.
                                    useCount = playMode.chargedCount * -1;
                                    Header.GetInstance().SetCalculaCoin(useCount);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Cleared on every outcome so later list or draw requests can start.
        isConnecting = false;
        GameManager.CloseIndicator();
    }
}
