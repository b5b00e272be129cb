/*
 * Shows the avatar tutorial's mouth parts as a paged grid of icon slots and applies a clicked part
 * to the avatar. Boot must run first, because every other method reads the stored scene.
 * SetMouthList filters and sorts the scene's mouth parts in SortMouthList, resets to the first
 * page, sets the arrow buttons and calls PageRefresh. PageRefresh copies one page of mouthList
 * into pageList and fills the slots. The arrow handlers change the page and refresh it, and
 * OnMouthPartsBtn turns a clicked slot into the pageList entry with the same index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Belredor.Avatar;

public class AvatarTutorialMouth : MonoBehaviour
{
    /*!
	 * @brife 定数
	 */
    #region constant
    private const float SELECT_FRAME_POS_DELTA_Y_PARTS = -7f;             //放送設定の顔選択時に枠を選択したアイコンの位置にもっていくための補正値
    /// <summary>
    /// Together with the Y offset, this places the selection frame relative to a slot's local
    /// position: a slot at (100, 50) puts the frame at (104, 43).
    /// </summary>
    private const float SELECT_FRAME_POS_DELTA_X_PARTS = 4f;              //放送設定の顔選択時に枠を選択したアイコンの位置にもっていくための補正値

    /// <summary>
    /// Sprite name given to the backgrounds of empty slots, and to all slots when the page has no
    /// parts.
    /// </summary>
    private const string ICON_BG_NORMAL = "bg_item";
    private const string ICON_BG_COLLABO = "Icon_Collaboration_Bg";       //コラボ用のアイコン背景

    #endregion    

    /*!
	 * @brife シーンインスタンス
	 */
    private SceneAvatarTutorial scene = null;

    //口関連
    #region alm_avatar_parts_mouth

    //矢印ボタンの右
    [SerializeField]
    private GameObject arrowBtnRight = null;
    //矢印ボタンの左
    [SerializeField]
    private GameObject arrowBtnLeft = null;
    //口のパーツ選択枠
    [SerializeField]
    private GameObject partsSelectFrame = null;
    //口のパーツ枠ボタンリスト
    private List<GameObject> partsSelectableObjList = new List<GameObject>();
    //口のパーツ親オブジェクト
    [SerializeField]
    private List<GameObject> partsParentList = null;
    //口のパーツリスト
    [SerializeField]
    private List<GameObject> mouthPartsList = null;
    //口のパーツボタンのモーダルリスト
    [SerializeField]
    private List<GameObject> mouthPartsMordalList = null;
    //口のパーツのサムネイルテクスチャリスト
    [SerializeField]
    private List<UITexture> partsThumbnailTexture = null;

    //ページ
    private int page = 0;
    /// <summary>
    /// Zero-based index of the last page, so one page of parts gives 0.
    /// </summary>
    private int maxPage = 0;

    //口のリスト
    private List<AvatarEquipmentInfo.PartsInfo> mouthList = null;

    //口のページのリスト
    private List<AvatarEquipmentInfo.PartsInfo> pageList = new List<AvatarEquipmentInfo.PartsInfo>();


    //アイテムのページをリフレッシュする
    private void PageRefresh()
    {
        //前ページのものを削除
        if (pageList != null && pageList.Count > 0)
        {
            pageList.Clear();
        }

        //前ページのものを削除
        if (partsSelectableObjList != null && partsSelectableObjList.Count > 0)
        {
            foreach (GameObject obj in partsSelectableObjList)
            {
                // Each stored object is destroyed before the list is cleared, so none remain in
                // the scene once their references are dropped.
                Destroy(obj);
            }
            partsSelectableObjList.Clear();
        }

        //現在のページの条件に合致するものをリストアップ
        int startIndex = page * mouthPartsList.Count;
        // The page size is the number of slots in mouthPartsList: with 8 slots, page 2 covers
        // indices 16 to 23.
        int end = startIndex + mouthPartsList.Count;
        for (int i = startIndex; i < end; i++)
        {
            // The last page can be partial: with 20 parts and 8 slots, page 2 stops after indices
            // 16 to 19.
            if (i >= mouthList.Count)
            {
                break;
            }

            pageList.Add(mouthList[i]);
        }

        //存在するか
        if (pageList != null && pageList.Count > 0)
        {
            // The frame is hidden first and shown again only if the equipped part falls on this
            // page.
            partsSelectFrame.SetActive(false);

            //セットしているアバターのパーツを取得
            AvatarEquipmentInfo.PartsInfo parts = scene.GetPlayerData().avatarInfo.GetCategoryParts(scene.partsCategory);

            //リストのアイテムをセット
            for (int h = 0; h < partsThumbnailTexture.Count; h++)
            {
                // Slot h uses the same index in mouthPartsList, partsThumbnailTexture and
                // partsParentList. The loop runs to the thumbnail count, so the other lists need
                // at least that many entries.
                UISprite sprite = mouthPartsList[h].GetComponent<UISprite>();
                UIButton btn = mouthPartsList[h].GetComponent<UIButton>();

                if (h < pageList.Count)
                {
                    partsThumbnailTexture[h].gameObject.SetActive(true);

                    //画像をセット
                    OmIconTextureAttach icon = partsThumbnailTexture[h].GetComponent<OmIconTextureAttach>();
                    if (icon != null)
                    {
                        // Clearing the texture drops the previous page's image before the new icon
                        // is requested.
                        partsThumbnailTexture[h].mainTexture = null;
                        icon.Load(pageList[h].GetIconInfo(Belredor.Data.PlayerData.PlayerSex.None), null);

                        //性別判定
                        if (pageList[h].GetGender() == Belredor.Data.PlayerData.PlayerSex.None || pageList[h].GetGender() == scene.GetPlayerGender())
                        {
                            // Parts with no gender, or with the player's gender, are drawn white
                            // and stay clickable. Parts for the other gender are grayed and their
                            // button is disabled.
                            partsThumbnailTexture[h].color = Color.white;
                            if (btn != null)
                            {
                                btn.isEnabled = true;
                            }
                        }
                        else
                        {
                            partsThumbnailTexture[h].color = Color.gray;
                            if (btn != null)
                            {
                                btn.isEnabled = false;
                            }
                        }
                    }

                    //背景テクスチャの設定
                    if (sprite != null)
                    {
                        // Filled slots get an empty background sprite name, and empty slots get
                        // ICON_BG_NORMAL.
                        sprite.spriteName = string.Empty;
                    }

                    //選択の位置を調整
                    if (parts.GetManageId().Equals(pageList[h].GetManageId()))
                    {
                        // Manage ids are compared, so the frame sits on the slot of the part the
                        // avatar has on for the scene's current category.
                        partsSelectFrame.SetActive(true);

                        Vector3 pos = Vector3.zero;
                        pos.x = partsParentList[h].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
                        pos.y = partsParentList[h].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;

                        partsSelectFrame.transform.localPosition = pos;
                    }
                }
                else
                {
                    // Empty slots keep an enabled button, but OnMouthPartsBtn ignores them because
                    // their texture is inactive.
                    partsThumbnailTexture[h].gameObject.SetActive(false);

                    //背景テクスチャの設定
                    if (sprite != null)
                    {
                        sprite.spriteName = ICON_BG_NORMAL;
                    }

                    //ボタンの設定
                    if (btn != null)
                    {
                        btn.isEnabled = true;
                    }
                }
            }

        }
        else
        {
            //ページのアイテムが空っぽ
            foreach (UITexture tex in partsThumbnailTexture)
            {
                // With no parts on the page, every thumbnail is hidden and no selection frame is
                // touched.
                tex.gameObject.SetActive(false);
            }

            //背景テクスチャを初期値に戻す
            foreach (var btn in mouthPartsList)
            {
                UISprite sprite = btn.GetComponent<UISprite>();
                if (sprite != null)
                {
                    sprite.spriteName = ICON_BG_NORMAL;
                }
            }
        }

    }

    //Instance化されたときに呼ばれる
    public void Boot(SceneAvatarTutorial _scene)
    {
        // Stores the scene that the list, sort, filter and avatar-change methods all read.
        scene = _scene;
    }
    
    /*!
	 * @brief	アバター設定リスト作成メソッド
	 */
    public void SetMouthList()
    {
        // Both arrows start hidden and only the right one is shown, and only when there is more
        // than one page.
        arrowBtnRight.SetActive(false);
        arrowBtnLeft.SetActive(false);

        //やっている前にすでに作成されているリストがあれば削除
        if (mouthList != null && mouthList.Count > 0)
        {
            mouthList.Clear();
        }

        //ソート条件でアイテムをソート
        SortMouthList();

        //リストボタンページ
        page = 0;

        //リストのページ数計算
        maxPage = (mouthList.Count - 1) / mouthPartsList.Count;

        //リストのページ数が1以上の時だけ矢印ボタンをアクティブ
        if (maxPage > 0)
        {
            // Because maxPage is zero-based, 17 parts over 8 slots give (17 - 1) / 8 = 2, which is
            // three pages. Exactly 8 parts give 0, so the arrows stay hidden. An empty list gives
            // -1 / 8, which C# truncates to 0.
            arrowBtnRight.SetActive(true);
            arrowBtnLeft.SetActive(false);
        }
        
        //アイテムリストの表示
        PageRefresh();
    }

    /*!
	 * @brief	口アイテムをソートしてリストにセットする
	 */
    private void SortMouthList()
    {
        //引数のソートを元に指定したソート方法に絞る
        switch (scene.sortFilter)
        {
            //絞られていない
            case SceneAvatarTutorial.Filter.All:
                // The All case and the default case use the scene's full mouth list unfiltered.
                mouthList = scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Mouth);
                break;

            //男にフィルタリング
            case SceneAvatarTutorial.Filter.Male:
                // Parts with no gender pass both the male filter and the female filter.
                mouthList = scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Mouth).FindAll(x => x.GetGender() == Belredor.Data.PlayerData.PlayerSex.None || x.GetGender() == Belredor.Data.PlayerData.PlayerSex.Man);
                break;

            //女性フィルタリング
            case SceneAvatarTutorial.Filter.Female:
                mouthList = scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Mouth).FindAll(x => x.GetGender() == Belredor.Data.PlayerData.PlayerSex.None || x.GetGender() == Belredor.Data.PlayerData.PlayerSex.Woman);
                break;

            //コラボフィルタリング
            case SceneAvatarTutorial.Filter.Collaborate:
                // Keeps only parts flagged as collaboration parts, whatever their gender.
                mouthList = scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Mouth).FindAll(x => x.IsCollaborate());
                break;

            default:
                mouthList = scene.GetPartsInfoList(AvatarEquipmentInfo.Category.Mouth);
                break;
        }

        //引数のソートを元に、絞ったリストを日付かIDでソートする
        if (scene.sortBase == SceneAvatarTutorial.Sort.Date)
        {
            //作成日時でソート
            mouthList = mouthList.OrderBy(x => System.DateTime.Parse(x.GetCreateDay())).ToList();
        }
        else
        {
            //番号でソート
            mouthList = mouthList.OrderBy(x => x.GetPartsId()).ToList();
        }
    }

    /*!
	 * @brief	口クリック時の処理
	 */
    public void OnMouthPartsBtn(GameObject obj)
    {
        //剥いたり着たり表示中は選択できない
        if (!scene.AvatarChangeIsDone())
        {
            // Clicks are ignored until the scene reports that the current avatar change is done.
            return;
        }

        //存在チェック
        if (obj != null && partsSelectFrame != null)
        {
            //オブジェクト名からオブジェクトの位置取得
            var str = obj.name.Replace("IconBg", string.Empty);
            // Slot objects are named with a one-based number after "IconBg": "IconBg3" becomes
            // index 2. int.Parse throws if the rest of the name is not a number.
            var hit = int.Parse(str) - 1;

            //装備を着けているなら、選択可能
            UITexture tex = partsParentList[hit].GetComponentInChildren<UITexture>();
            // Only slots whose thumbnail is active, meaning slots holding a part, react to a
            // click.
            if (tex != null && tex.gameObject.activeSelf)
            {
                //選択枠を表示
                if (!partsSelectFrame.activeSelf)
                {
                    partsSelectFrame.SetActive(true);
                }
                //最大数分のリストを見ていってひっかっかった渡し値のパーツを選択中枠に持っていく
                Vector3 pos = Vector3.zero;
                pos.x = partsParentList[hit].transform.localPosition.x + SELECT_FRAME_POS_DELTA_X_PARTS;
                pos.y = partsParentList[hit].transform.localPosition.y + SELECT_FRAME_POS_DELTA_Y_PARTS;

                partsSelectFrame.transform.localPosition = pos;

                //選択中カテゴリの口にクリックしたパーツを選択させる
                AvatarEquipmentInfo.PartsInfo parts = pageList[hit];
                // pageList is filled in slot order, so the same index picks the part drawn in the
                // clicked slot.
                scene.ChangeAvatarParts(parts, 1);
            }
        }
    }

    /*!
	 * @brief	右矢印ボタンが押された際にしたい挙動
	 */
    public void OnRightArrowButton()
    {
        // Does nothing on the last page, so page never passes maxPage.
        if (page < maxPage)
        {
            page += 1;
            PageRefresh();

            // The right arrow is hidden when the last page is reached, and the left arrow is shown
            // once the view is past the first page.
            if (page >= maxPage)
            {
                arrowBtnRight.SetActive(false);
            }

            if (page > 0)
            {
                arrowBtnLeft.SetActive(true);
            }
        }
    }

    /*!
	 * @brief	左矢印ボタンが押された際にしたい挙動
	 */
    public void OnLeftArrowButton()
    {
        // Does nothing on the first page, so page never drops below zero.
        if (page > 0)
        {
            page -= 1;
            PageRefresh();

            // Stepping back always leaves a later page, so the right arrow is shown again, and the
            // left arrow is hidden on page 0.
            if (page < maxPage)
            {
                arrowBtnRight.SetActive(true);
            }

            if (page <= 0)
            {
                arrowBtnLeft.SetActive(false);
            }
        }
    }
    #endregion
}
