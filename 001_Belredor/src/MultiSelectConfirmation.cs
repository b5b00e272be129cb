/*
 * Fills the confirmation page for the area chosen on the stage list and handles its start and back
 * buttons. Init reads MultiSelect.SelectArea, so SelectArea must be set before Init runs, as
 * MultiSelectStageItem.StageItemTouch does. It shows the name, cost, wave count, centred attribute
 * icons and one icon slot per reward. The start button either hands the quest and stage ids to the
 * battle scene behind a black-out fade, or opens the stamina recovery dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;
using Torteza.Resource;

public class MultiSelectConfirmation : MonoBehaviour
{

    /// <summary>
    /// Owning scene: supplies SelectArea and page switching.
    /// </summary>
    [SerializeField] SceneMultiSelect       MultiSelect;                                    // ページ
    [SerializeField] OmBannerTextureAttach  areaImageBanner;                                // 御札バナー
    [SerializeField] UILabel                TitleLabel;                                     // タイトルラベル
    [SerializeField] UILabel                Stamina;                                        // 必要BP
    [SerializeField] UILabel                Wave;                                           // ウェーブ数
    /// <summary>
    /// Indexed directly by the attribute values in Area.Attributes; values 0 and 1 give an empty
    /// sprite name, and 2 to 6 give the named icons.
    /// </summary>
    private string[]                        attributeSprite =  new string[] {
                                                                    string.Empty, 
                                                                    string.Empty,
                                                                    "icon_att_fire", 
                                                                    "icon_att_water", 
                                                                    "icon_att_wood", 
                                                                    "icon_att_metal", 
                                                                    "icon_att_earth" 
                                                                };                          // 属性IconのSprite名
    /// <summary>
    /// Icon slots; slot i shows SelectArea.Attributes[i].
    /// </summary>
    [SerializeField] UISprite[]             Attribute;                                      // 属性Icon
    private Vector3                         attributeIconStart = new Vector3(-127,-113,0);  // 属性Iconの初期位置
    /// <summary>
    /// Distance between icon centres, used to centre the row around x = 0.
    /// </summary>
    private float                           attributeIconSpace = 64;                        // 属性Icon間の空白

    /// <summary>
    /// Reward icon slots; slot i shows SelectArea.Rewards[i], and unused slots stay hidden.
    /// </summary>
    [SerializeField] OmIconTextureAttach[]  textureAttach;                                  // 報酬アイテムアイコン

    // 表示データ貯め変数
    private IDictionary         iconInfo = new Dictionary<string, object>();                 // アイコンアタッチ情報

    /// <summary>
    /// Can be called again for another area, since every icon is reset before it is reused.
    /// </summary>
    public void Init()
    {
        int i = 0;

        // 画像をセットする
        areaImageBanner.Load(MultiSelect.SelectArea.bannerName);

        // ラベル部分
        TitleLabel.text             = MultiSelect.SelectArea.name;
        Stamina.text                = MultiSelect.SelectArea.stamina.ToString();
        Wave.text                   = MultiSelect.SelectArea.waveSize.ToString();

        // 属性
        float start = 0;
        // Hiding each icon and moving it to the origin first stops the previous area's icons and
        // offsets from carrying over.
        foreach (UISprite i_Sprite in Attribute)
        {
            i_Sprite.gameObject.SetActive(false);
            i_Sprite.gameObject.transform.localPosition = new Vector3(0,0,0);
        }
        if (MultiSelect.SelectArea.Attributes.Count > 0)
        {
            // Half the row width, so the row is centred; with 3 attributes, start = (2 * 64) / 2 =
            // 64.
            start = ((MultiSelect.SelectArea.Attributes.Count - 1) * attributeIconSpace) / 2;
        }
        for (i = 0; i < MultiSelect.SelectArea.Attributes.Count; i++)
        {
            Attribute[i].gameObject.SetActive(true);
            Attribute[i].spriteName = attributeSprite[MultiSelect.SelectArea.Attributes[i]];
            // Offsets from the reset x of 0; with start 64 the three icons land at -64, 0 and 64.
            Attribute[i].gameObject.transform.localPosition = new Vector3(Attribute[i].gameObject.transform.localPosition.x - start + (attributeIconSpace * i), Attribute[i].gameObject.transform.localPosition.y, Attribute[i].gameObject.transform.localPosition.z);
        }

        // 報酬情報
        foreach (OmIconTextureAttach i_attach in textureAttach)
        {
            i_attach.gameObject.SetActive(false);
        }
        // Each reward fills the slot with the same index.
        for (i = 0; i < MultiSelect.SelectArea.Rewards.Count; i++)
        {
            textureAttach[i].gameObject.SetActive(true);
            UITexture texture = textureAttach[i].gameObject.GetComponent<UITexture>();
            if (texture != null)
            {
                // Clears any texture left from an earlier Init before Load sets the new icon.
                texture.mainTexture = null;
            }
            // Data that Load uses to pick the icon; gender comes from the local player's data, not
            // from the reward.
            IDictionary iconInfo = new Dictionary<string, object>();
            iconInfo.Add("item_type"         , MultiSelect.SelectArea.Rewards[i].type);
            iconInfo.Add("item_id"           , MultiSelect.SelectArea.Rewards[i].id);
            iconInfo.Add("mng_id"            , MultiSelect.SelectArea.Rewards[i].mngID);
            iconInfo.Add("avatar_category"   , MultiSelect.SelectArea.Rewards[i].avatarCategory);
            iconInfo.Add("rarity"            , MultiSelect.SelectArea.Rewards[i].rarity);            
            iconInfo.Add("gender"            , OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);

            textureAttach[i].Load(iconInfo);
            // The label lookups cast the reward type to ParamType and pass the id as a string.
            MultiSelectItemInfo iteminfo = textureAttach[i].GetComponentInChildren<MultiSelectItemInfo>();
            iteminfo.setName(OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)MultiSelect.SelectArea.Rewards[i].type, MultiSelect.SelectArea.Rewards[i].id.ToString()));
            iteminfo.setText(OmGlobalValues.GetInstance().GetParamDescriptionById((OmGlobalValues.ParamType)MultiSelect.SelectArea.Rewards[i].type, MultiSelect.SelectArea.Rewards[i].id.ToString()));
        }
    }

    // 戻るボタン
    public void OnBackButton()
    {
        MultiSelect.ChengePage(SceneMultiSelect.Page.STAGE_SELECT);
    }

    // スタートボタン
    public void OnStartButton()
    {
        // Starts only when the header's current stamina is at least the area's cost; an exact
        // match is enough.
        if (Header.GetInstance().GetStamina() >= MultiSelect.SelectArea.stamina)
        {
            Dictionary<string, object> scenePhase = new Dictionary<string, object>();
            // Quest id and area id are pushed before the fade so the battle scene can read them.
            scenePhase[BattleBaseScene.PARAM_QUEST_ID] = MultiSelect.SelectArea.questID;
            scenePhase[BattleBaseScene.PARAM_QUEST_STAGE_ID] = MultiSelect.SelectArea.id;
            GameManager.PushSceneParams(scenePhase);

            GameManager.EndFade();
            // Blacks the screen out over 0.15 seconds and then calls ChengeScene.
            GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeScene);
        }
        else
        {
            // BP回復ダイアログ
            MultiSelect.StaminaRecoveryOpen();
        }
    }

    private void ChengeScene()
    {
        // Uses Fade.None because the black-out fade has already covered the screen.
        GameManager.ChangeScene(GameManager.Scene.MultiBattle, GameManager.Fade.None,0.5f,0.0f,true);
    }
}
