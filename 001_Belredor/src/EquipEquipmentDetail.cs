/*
 * Shows a detail panel for one equipment item and lets the user switch among the four equipment
 * slots of the same guardian. Boot must run first: it stores the scene, the item passed in and an
 * optional callback, picks one owned item for each other slot from the scene's equipment list,
 * enables or hides the slot buttons, and renders the first item. UpdateView then fills every
 * label, gauge and icon from whichever EquipmentDetail is shown. The category buttons, description
 * arrows and favorite button all act on that item through the showCategory and showDetail fields,
 * and a favorite toggle goes through the scene's lock coroutine before it is reported through the
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Belredor.Data;

public class EquipEquipmentDetail : MonoBehaviour
{
    //選択枠の表示位置の補正値
    private const float SELECTED_ADJUST_X = 3.0f;
    /// <summary>
    /// Added to a slot button's local position to place the selection frame over it; a button at
    /// (100, 50) puts the frame at (103, 48).
    /// </summary>
    private const float SELECTED_ADJUST_Y = -2.0f;

    /// <summary>
    /// Sprite names swapped onto the favorite button's normal and pressed states by
    /// UpdateFavoriteButton.
    /// </summary>
    private const string FAVO_NORMAL_NAME = "BtnFavorite";
    private const string FAVO_SELECTED_NAME = "BtnFavorite_run";

    private SceneEquipment sceneEquipment = null;

    //呪装具基本情報
    [SerializeField]
    private UILabel equipIDLabel;
    [SerializeField]
    private UILabel equipNameLabel;
    [SerializeField]
    private UITexture equipTexture;
    [SerializeField]
    private UIButton favoriteButton;

    //呪装具情報
    [Header("呪装具情報")]
    [SerializeField]
    private UILabel equipLvLabel;
    [SerializeField]
    private UISlider equipNowExpGauge;
    [SerializeField]
    private GameObject equipLevelObject;
    [SerializeField]
    private GameObject equipLevelMaxObject;

    //呪力開放
    [Header("呪力開放")]
    [SerializeField]
    private GameObject burstSkillObj;
    [SerializeField]
    private UILabel burstSkillDescriptionLabel;

    //呪装スキル
    [Header("呪装スキル")]
    [SerializeField]
    private GameObject skillObj;
    [SerializeField]
    private UILabel skillRankLabel;
    [SerializeField]
    private UISprite skillRankMax;
    [SerializeField]
    private UILabel skillDescriptionLabel;

    //アビリティ
    [Header("アビリティ")]
    [SerializeField]
    private GameObject ability1Obj;
    [SerializeField]
    private UILabel ability1DescriptionLabel;
    [SerializeField]
    private GameObject ability2Obj;
    [SerializeField]
    private UILabel ability2DescriptionLabel;

    //呪装具説明,守護者名
    [Header("呪装具説明,守護者名")]
    [SerializeField]
    private UILabel equipmentDescriptionLabel;
    [SerializeField]
    private GameObject discriptionLeftArrow;
    [SerializeField]
    private GameObject discriptionRightArrow;
    /// <summary>
    /// Description paging runs from 1 to descriptionMaxPage; UpdateView sets both values to 1 plus
    /// the evolution count, so the panel opens on the last page.
    /// </summary>
    private int descriptionMaxPage = 1;
    private int descriptionPage = 1;
    [SerializeField]
    private GameObject guardianNameObject;
    [SerializeField]
    private UILabel guardianNameLabel;

    //変更ボタン
    [Header("表示切替ボタン郡")]
    [SerializeField]
    private GameObject selectedFrame;
    [SerializeField]
    private UIButton guardianButton;
    [SerializeField]
    private UIButton weaponButton;
    [SerializeField]
    private UIButton headButton;
    [SerializeField]
    private UIButton topsButton;
    [SerializeField]
    private UIButton bottomsButton;

    /// <summary>
    /// The category and item Boot was given; selecting this category again always shows firstDetail
    /// rather than the item picked from the list.
    /// </summary>
    private PlayerEquipmentInfo.EquipmentCategory firstCategory;
    private EquipmentDetail firstDetail;
    /// <summary>
    /// The category and item currently on screen; EquipFavoriteSet and the description pager act on
    /// these.
    /// </summary>
    private PlayerEquipmentInfo.EquipmentCategory showCategory;
    private EquipmentDetail showDetail;

    /// <summary>
    /// One item per slot for the same guardian, filled by Boot, or null when the player owns none
    /// for that slot.
    /// </summary>
    private EquipmentDetail weapon;
    private EquipmentDetail head;
    private EquipmentDetail tops;
    private EquipmentDetail bottoms;

    //守護者ＩＤ
    private int guardianId;
    /// <summary>
    /// The guardian's per-slot equipment ID lists from the scene, or null if the scene has no entry
    /// for this guardian.
    /// </summary>
    private GuardianEquipIds seriesEquipIds;

    //お気に入り
    private bool isFavorite = false;

    private OmIconTextureAttach textureAttach;
    /// <summary>
    /// Reused for every icon load; UpdateView clears it first because Dictionary.Add throws on a
    /// repeated key.
    /// </summary>
    private IDictionary iconInfo = new Dictionary<string, object>();

    /// <summary>
    /// Optional; invoked with the new lock state and the shown item after a favorite toggle
    /// completes.
    /// </summary>
    private Action<bool, EquipmentDetail> callback;
    /// <summary>
    /// Entry point; it must run before any button handler, since they all read the fields it sets.
    /// _detail must be non-null with equipmentType 1 to 4, because its category decides which slot
    /// button the frame lands on.
    /// </summary>
    public void Boot(SceneEquipment _scene, EquipmentDetail _detail, Action<bool, EquipmentDetail> _callback = null)
    {
        sceneEquipment = _scene;
        firstDetail = _detail;

        callback = _callback;

        // Boot below only ever disables or hides buttons, so without this reset the state left by
        // an earlier Boot call would persist.
        ReserAllEnable();

        //最初のEquipDetail.equipmentTypeから、現在の装備カテゴリを割り出す
        firstCategory = (PlayerEquipmentInfo.EquipmentCategory)(firstDetail.equipmentType - 1);
        showCategory = (PlayerEquipmentInfo.EquipmentCategory)(firstDetail.equipmentType - 1);
        guardianId = firstDetail.guardianId;

        //各カテゴリのEquipmentDetailを取得する
        for (int i = 0; i <= 3; i++)
        {
            // The slot of the passed item keeps that exact item, even if the player owns a
            // stronger one for the same slot.
            if (i == (int)firstCategory)
            {
                switch (i)
                {
                    case 0: weapon = firstDetail; break;
                    case 1: head = firstDetail; break;
                    case 2: tops = firstDetail; break;
                    case 3: bottoms = firstDetail; break;
                }
            }
            else
            {
                // Candidates are the player's items of this slot type that belong to the same
                // guardian.
                var findList = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == i + 1 && x.guardianId == guardianId);
                if (0 < findList.Count)
                {
                    // Best candidate first: most evolutions, then highest totalPower, then
                    // earliest createdAt. Every createdAt must be parseable by DateTime.Parse, or
                    // this throws.
                    findList = findList.OrderByDescending(x => x.evolutedCount).ThenByDescending(x => x.totalPower).ThenBy(x => DateTime.Parse(x.createdAt)).ToList();
                    switch (i)
                    {
                        case 0: weapon = findList[0]; break;
                        case 1: head = findList[0]; break;
                        case 2: tops = findList[0]; break;
                        case 3: bottoms = findList[0]; break;
                    }
                }
                else
                {
                    // The explicit null clears any item kept from an earlier Boot call.
                    switch (i)
                    {
                        case 0: weapon = null; break;
                        case 1: head = null; break;
                        case 2: tops = null; break;
                        case 3: bottoms = null; break;
                    }
                }
            }
        }

        //持っている装備がなかったら ボタンを無効にしておく
        if (weapon == null)
        {
            // A disabled button stays visible but cannot be pressed; slots the guardian has no
            // equipment IDs for are hidden instead, further below.
            weaponButton.isEnabled = false;
        }
        if (head == null)
        {
            headButton.isEnabled = false;
        }
        if (tops == null)
        {
            topsButton.isEnabled = false;
        }
        if (bottoms == null)
        {
            bottomsButton.isEnabled = false;
        }

        //仮の守護者IDの場合は守護者名とボタンを無効化
        if (80001 <= guardianId && guardianId <= 89999)
        {
            // Guardian IDs from 80001 to 89999 get neither a name row nor a working guardian
            // button.
            guardianNameObject.SetActive(false);
            guardianButton.isEnabled = false;
        }

        //装備ボタンは[その守護者に存在する装備]を[持ってない場合]も無効にしておく
        seriesEquipIds = sceneEquipment.guardianEquipId.Find(x => x.guardianId == guardianId);
        if (seriesEquipIds != null)
        {
            //そもそも「武器を持たない守護者」もいるため、装備可能装備の有無もチェックする
            if (seriesEquipIds.weaponIds.Count <= 0)
            {
                weaponButton.gameObject.SetActive(false);
            }
            if (seriesEquipIds.headIds.Count <= 0)
            {
                headButton.gameObject.SetActive(false);
            }
            if (seriesEquipIds.topsIds.Count <= 0)
            {
                topsButton.gameObject.SetActive(false);
            }
            if (seriesEquipIds.bottomsIds.Count <= 0)
            {
                bottomsButton.gameObject.SetActive(false);
            }
        }

        //守護者名を設定
        string tempGuName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Guardian, guardianId.ToString());
        if (!string.IsNullOrEmpty(tempGuName))
        {
            guardianNameLabel.text = tempGuName;
        }

        //初期表示
        GameObject category = null;
        // Only the four slot categories are handled; any other value leaves category null, and the
        // position read below throws.
        switch (firstCategory)
        {
            case PlayerEquipmentInfo.EquipmentCategory.Weapon: category = weaponButton.gameObject; break;
            case PlayerEquipmentInfo.EquipmentCategory.Head: category = headButton.gameObject; break;
            case PlayerEquipmentInfo.EquipmentCategory.Tops: category = topsButton.gameObject; break;
            case PlayerEquipmentInfo.EquipmentCategory.Bottoms: category = bottomsButton.gameObject; break;
        }
        //選択枠を最初の装備アイコンに合わせる
        Vector3 pos = category.transform.localPosition;
        pos.x += SELECTED_ADJUST_X;
        pos.y += SELECTED_ADJUST_Y;
        selectedFrame.transform.localPosition = pos;

        // Fetched once here; UpdateView skips icon loading when the texture has no such component.
        textureAttach = equipTexture.GetComponent<OmIconTextureAttach>();

        UpdateView(firstDetail);
    }

    /// <summary>
    /// Restores every slot button and the guardian button to enabled and active, and shows the
    /// guardian name row.
    /// </summary>
    private void ReserAllEnable()
    {
        weaponButton.isEnabled = headButton.isEnabled = topsButton.isEnabled = bottomsButton.isEnabled = guardianButton.isEnabled = true;
        weaponButton.gameObject.SetActive(true); headButton.gameObject.SetActive(true); topsButton.gameObject.SetActive(true); bottomsButton.gameObject.SetActive(true);
        guardianNameObject.SetActive(true);
    }
	
    /// <summary>
    /// Makes det the shown item and renders every panel section from it. Each call also resets
    /// description paging to the item's last page and syncs the favorite state from det.isLocked.
    /// det must not be null.
    /// </summary>
    private void UpdateView(EquipmentDetail det)
    {
        showDetail = det;

        //経験値ゲージ更新用
        List<BuildupExp> tempExp = sceneEquipment.buildupExpList.FindAll(x => x.rarity == showDetail.rarity);
        tempExp = tempExp.OrderBy(x => x.level).ToList();

        //呪装具情報更新
        equipIDLabel.text = "No." + string.Format("{0:00000}", showDetail.sortId);
        //呪装具名を仮置き
        string equipName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Equipment, showDetail.equipmentId.ToString());
        if (!string.IsNullOrEmpty(equipName))
        {
            equipNameLabel.text = equipName;
        }

        //テクスチャ表示
        if (textureAttach != null)
        {
            // Blanks the previous item's icon before the new one is requested.
            equipTexture.mainTexture = null;

            iconInfo.Clear();
            iconInfo.Add("item_type", 1);
            iconInfo.Add("item_id", det.equipmentId);
            iconInfo.Add("mng_id", det.manageId_man);
            // The gender comes from the local player's data, not from the item.
            iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
            iconInfo.Add("avatar_category", det.equipmentType);
            iconInfo.Add("rarity", det.rarity);

            textureAttach.Load(iconInfo, null);
        }

        // At or past maxLevel, the level number is replaced by the max marker and the gauge is
        // shown full.
        if (showDetail.level >= showDetail.maxLevel)
        {
            equipLevelObject.SetActive(false);
            equipLevelMaxObject.SetActive(true);
            equipNowExpGauge.value = 1;
        }
        else
        {
            equipLevelMaxObject.SetActive(false);
            equipLevelObject.SetActive(true);

            equipLvLabel.text = showDetail.level.ToString();

            //必要数量計算
            int needExpC = tempExp.Find(x => x.level == showDetail.level + 1).needExp;
            if (1 < showDetail.level)
            {
                needExpC -= tempExp.Find(x => x.level == showDetail.level).needExp;
            }

            int nowExpC = showDetail.exp;
            if (1 < showDetail.level)
            {
                nowExpC -= tempExp.Find(x => x.level == showDetail.level).needExp;
            }

            equipNowExpGauge.value = (float)nowExpC / (float)needExpC;
        }

        // A burstSkill ID of zero or less shows a localized fallback text instead of a
        // description.
        if (showDetail.burstSkill <= 0)
        {
            burstSkillDescriptionLabel.text = Torteza.Localize.GetWord("burst_skill_not_weapon", null);
        }
        else
        {
            burstSkillObj.SetActive(true);

            string burstSkillTemp = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.BurstSkill, showDetail.burstSkill.ToString());
            if (string.IsNullOrEmpty(burstSkillTemp))
            {
                burstSkillTemp = string.Empty;
            }
            burstSkillDescriptionLabel.text = burstSkillTemp;
        }

        // At or above maxSkillRank the rank label is swapped for the max sprite; otherwise the
        // rank is cast to int before display.
        if (showDetail.skillRank >= showDetail.maxSkillRank)
        {
            skillRankLabel.gameObject.SetActive(false);
            skillRankMax.gameObject.SetActive(true);
        }
        else
        {
            skillRankMax.gameObject.SetActive(false);
            skillRankLabel.gameObject.SetActive(true);

            skillRankLabel.text = ((int)showDetail.skillRank).ToString();
        }

        string skillTemp = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.EquipmentSkill, showDetail.equipmentSkill.ToString());
        if (string.IsNullOrEmpty(skillTemp))
        {
            skillTemp = string.Empty;
        }
        skillDescriptionLabel.text = skillTemp;

        //第１アビリティは1回以上進化していれば表示
        if (1 <= showDetail.evolutedCount)
        {
            string ability1DescriptionTemp = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.PassiveAbility, showDetail.passiveAbility1.ToString());
            if (string.IsNullOrEmpty(ability1DescriptionTemp))
            {
                ability1DescriptionTemp = string.Empty;
            }
            ability1DescriptionLabel.text = ability1DescriptionTemp;
        }
        else
        {
            ability1DescriptionLabel.text = Torteza.Localize.GetWord("passive_skill_secret_1", null);
        }

        //第２アビリティは2回以上進化していれば表示
        if (2 <= showDetail.evolutedCount)
        {
            string ability2DescriptionTemp = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.PassiveAbility, showDetail.passiveAbility2.ToString());
            if (string.IsNullOrEmpty(ability2DescriptionTemp))
            {
                ability2DescriptionTemp = string.Empty;
            }
            ability2DescriptionLabel.text = ability2DescriptionTemp;
        }
        else
        {
            ability2DescriptionLabel.text = Torteza.Localize.GetWord("passive_skill_secret_2", null);
        }

        //この呪装具の最大説明ページ数を計算
        //基本+進化分
        descriptionMaxPage = 1 + showDetail.evolutedCount;
        descriptionPage = 1 + showDetail.evolutedCount;
        discriptionLeftArrow.SetActive(false);
        discriptionRightArrow.SetActive(false);
        if (1 <= showDetail.evolutedCount)
        {
            discriptionLeftArrow.SetActive(true);
        }

        //呪装具説明を更新
        UpdateEquipDescription();

        // The favorite state always follows the shown item, so switching slots updates the button
        // sprites.
        isFavorite = showDetail.isLocked;
        UpdateFavoriteButton();
    }

    //各人のUIから装備説明更新を呼べるように念のためにメソッド化しておく
    private void UpdateEquipDescription()
    {
        //部分更新
        string equDescript = OmGlobalValues.GetInstance().GetParamStringAtById(OmGlobalValues.ParamType.Equipment, showDetail.equipmentId.ToString(), descriptionPage + 1);
        if (!string.IsNullOrEmpty(equDescript))
        {
            equipmentDescriptionLabel.text = equDescript;
        }
        else
        {
            equipmentDescriptionLabel.text = string.Empty;
        }

    }

    //お気に入り状態からボタンの見た目を切り替える
    private void UpdateFavoriteButton()
    {
        // Both the normal and the pressed sprite are set, so the button keeps the same look while
        // it is held.
        favoriteButton.normalSprite = isFavorite ? FAVO_SELECTED_NAME : FAVO_NORMAL_NAME;
        favoriteButton.pressedSprite = isFavorite ? FAVO_SELECTED_NAME : FAVO_NORMAL_NAME;
    }
    //お気に入り設定
    private IEnumerator EquipFavoriteSet()
    {
        // Asks the scene for the opposite of the current lock state and waits for that coroutine
        // to finish. isFavorite flips only afterwards.
        yield return StartCoroutine(sceneEquipment.EquipmentLock(showDetail.id, isFavorite ? false : true));
        isFavorite = isFavorite ? false : true;

        //選択してる装備アイコンを参照している場合は親から渡されたEquipmentDetailを切り替える
        if (showCategory == firstCategory)
        {
            firstDetail.isLocked = isFavorite;
        }
        else //選択してる装備アイコン以外なら、表示中カテゴリの装備を切り替える
        {
            // Otherwise showDetail is the slot field for showCategory, so writing through that
            // field updates the same object.
            switch (showCategory)
            {
                case PlayerEquipmentInfo.EquipmentCategory.Weapon: weapon.isLocked = isFavorite; break;
                case PlayerEquipmentInfo.EquipmentCategory.Head: head.isLocked = isFavorite; break;
                case PlayerEquipmentInfo.EquipmentCategory.Tops: tops.isLocked = isFavorite; break;
                case PlayerEquipmentInfo.EquipmentCategory.Bottoms: bottoms.isLocked = isFavorite; break;
            }
        }

        UpdateFavoriteButton();

        // The caller receives the new lock state and the item it applies to.
        if (callback != null)
        {
            callback(isFavorite, showDetail);
        }
    }



    /// <summary>
    /// Public counterpart of the slot cases in OnViewCategoryButton. It moves the frame to the
    /// slot's button and shows firstDetail for the first category, or the slot's picked item
    /// otherwise. It must not be called for a slot with no item, because UpdateView needs a
    /// non-null item.
    /// </summary>
    public void OpenCategory(PlayerEquipmentInfo.EquipmentCategory _category)
    {
        switch (_category)
        {
            case PlayerEquipmentInfo.EquipmentCategory.Weapon:
                showCategory = PlayerEquipmentInfo.EquipmentCategory.Weapon;
                Vector3 posWp = weaponButton.transform.localPosition;
                posWp.x += SELECTED_ADJUST_X;
                posWp.y += SELECTED_ADJUST_Y;
                selectedFrame.transform.localPosition = posWp;
                if (showCategory == firstCategory)
                {
                    UpdateView(firstDetail);
                }
                else
                {
                    UpdateView(weapon);
                }
                break;
            case PlayerEquipmentInfo.EquipmentCategory.Head:
                showCategory = PlayerEquipmentInfo.EquipmentCategory.Head;
                Vector3 posHd = headButton.transform.localPosition;
                posHd.x += SELECTED_ADJUST_X;
                posHd.y += SELECTED_ADJUST_Y;
                selectedFrame.transform.localPosition = posHd;
                if (showCategory == firstCategory)
                {
                    UpdateView(firstDetail);
                }
                else
                {
                    UpdateView(head);
                }
                break;
            case PlayerEquipmentInfo.EquipmentCategory.Tops:
                showCategory = PlayerEquipmentInfo.EquipmentCategory.Tops;
                Vector3 posTp = topsButton.transform.localPosition;
                posTp.x += SELECTED_ADJUST_X;
                posTp.y += SELECTED_ADJUST_Y;
                selectedFrame.transform.localPosition = posTp;
                if (showCategory == firstCategory)
                {
                    UpdateView(firstDetail);
                }
                else
                {
                    UpdateView(tops);
                }
                break;
            case PlayerEquipmentInfo.EquipmentCategory.Bottoms:
                showCategory = PlayerEquipmentInfo.EquipmentCategory.Bottoms;
                Vector3 posBt = bottomsButton.transform.localPosition;
                posBt.x += SELECTED_ADJUST_X;
                posBt.y += SELECTED_ADJUST_Y;
                selectedFrame.transform.localPosition = posBt;
                if (showCategory == firstCategory)
                {
                    UpdateView(firstDetail);
                }
                else
                {
                    UpdateView(bottoms);
                }
                break;
        }
    }




    //戻るボタン
    public void OnBackButton()
    {
        // Leaving this panel is handled by the scene.
        sceneEquipment.BackEquipmentDetail();
    }

    //お気に入り状態切り替え
    public void OnFavoriteButton()
    {
        // Started on this component, so deactivating its GameObject during the request stops the
        // toggle before isFavorite flips.
        StartCoroutine(EquipFavoriteSet());
    }

    //説明Page変更ボタン
    public void OnDescriptionLeftButton()
    {
        // Stepping left stops at page 1, and the right arrow reappears once the page is below the
        // last one.
        if (1 < descriptionPage)
        {
            descriptionPage--;
            if (descriptionPage <= 1)
            {
                discriptionLeftArrow.SetActive(false);
            }
            if (descriptionPage < descriptionMaxPage)
            {
                discriptionRightArrow.SetActive(true);
            }
            UpdateEquipDescription();
        }
    }

    public void OnDescriptionRightButton()
    {
        // Stepping right stops at descriptionMaxPage, where the right arrow is hidden; the left
        // arrow shows once the page is past 1.
        if (descriptionPage < descriptionMaxPage)
        {
            descriptionPage++;
            if (descriptionPage >= descriptionMaxPage)
            {
                discriptionRightArrow.SetActive(false);
            }
            if (1 < descriptionPage)
            {
                discriptionLeftArrow.SetActive(true);
            }
            UpdateEquipDescription();
        }
    }

    //各カテゴリボタン
    public void OnViewCategoryButton(GameObject obj)
    {
        // Button names are expected to be "Btn" plus a case name, so "BtnHead" becomes "Head";
        // Replace removes every "Btn" occurrence, and names that match no case do nothing.
        var objName = obj.name.Replace("Btn", string.Empty);
        switch (objName)
        {
            case "Guardian":
                // The attribute always comes from the item Boot received, whichever slot is shown.
                sceneEquipment.ShowGuardianDetail(guardianId, firstDetail.attribute);
                break;
            case "Weapon":
                showCategory = PlayerEquipmentInfo.EquipmentCategory.Weapon;
                Vector3 posWp = weaponButton.transform.localPosition;
                posWp.x += SELECTED_ADJUST_X;
                posWp.y += SELECTED_ADJUST_Y;
                selectedFrame.transform.localPosition = posWp;
                if (showCategory == firstCategory)
                {
                    UpdateView(firstDetail);
                }
                else
                {
                    UpdateView(weapon);
                }
                break;
            case "Head":
                showCategory = PlayerEquipmentInfo.EquipmentCategory.Head;
                Vector3 posHd = headButton.transform.localPosition;
                posHd.x += SELECTED_ADJUST_X;
                posHd.y += SELECTED_ADJUST_Y;
                selectedFrame.transform.localPosition = posHd;
                if (showCategory == firstCategory)
                {
                    UpdateView(firstDetail);
                }
                else
                {
                    UpdateView(head);
                }
                break;
            case "Tops":
                showCategory = PlayerEquipmentInfo.EquipmentCategory.Tops;
                Vector3 posTp = topsButton.transform.localPosition;
                posTp.x += SELECTED_ADJUST_X;
                posTp.y += SELECTED_ADJUST_Y;
                selectedFrame.transform.localPosition = posTp;
                if (showCategory == firstCategory)
                {
                    UpdateView(firstDetail);
                }
                else
                {
                    UpdateView(tops);
                }
                break;
            case "Bottoms":
                showCategory = PlayerEquipmentInfo.EquipmentCategory.Bottoms;
                Vector3 posBt = bottomsButton.transform.localPosition;
                posBt.x += SELECTED_ADJUST_X;
                posBt.y += SELECTED_ADJUST_Y;
                selectedFrame.transform.localPosition = posBt;
                if (showCategory == firstCategory)
                {
                    UpdateView(firstDetail);
                }
                else
                {
                    UpdateView(bottoms);
                }
                break;
        }
    }

    /// <summary>
    /// The hardware back key behaves the same as the back button.
    /// </summary>
    public void CallOnBackKey()
    {
        OnBackButton();
    }
}
