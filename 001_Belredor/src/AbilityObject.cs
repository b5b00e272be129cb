/*
 * Holds one ability's server record and drives its row on the board. SetData fills nowData from a
 * JSON dictionary. setOld, called just before SetData, copies the current record into oldData so
 * the earlier one survives. Init then draws nowData against the player's generation and point
 * balance, choosing which labels, which cost group (live or gray) and which caution are visible.
 * Init reads only nowData, so it must run after SetData. The two getters return the icon sprite
 * and name text as set on the row's widgets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;
using Torteza;
using Torteza.Net;

public class AbilityObject : MonoBehaviour {

    [SerializeField]
    private UILabel m_LvPt;
    [SerializeField]
    private UILabel m_AbirityUpPt;
    [SerializeField]
    private GameObject m_Next;
    [SerializeField]
    private UILabel m_NextLvPt;
    [SerializeField]
    private UILabel m_NextAbitiryUpPt;
    [SerializeField]
    private UILabel m_ShikidamaPt;
    [SerializeField]
    private GameObject m_CautionSedai;
    [SerializeField]
    private GameObject m_CautionLvMax;
    [SerializeField]
    private Shikidama m_LvUp;
    [SerializeField]
    private Shikidama m_LvUpGray;
    [SerializeField]
    private GameObject m_UseShikidama;
    [SerializeField]
    private UILabel m_NotShikidama;
    private string notShikidamaFormat;
    [SerializeField]
    private UISprite m_AbilityIcon;
    [SerializeField]
    private UILabel m_AbilityName;

    /// <summary>
    /// Current record from the server; after setOld, oldData holds the record it replaced, so both
    /// can be read after an update.
    /// </summary>
    public AbilityData nowData;
    public AbilityData oldData;

    /// <summary>
    /// Label set for one cost display. Each row has two, m_LvUp and m_LvUpGray, and gets the same
    /// before and after numbers in both. In every branch of Init, exactly one group's m_ShikidamaLv
    /// is active.
    /// </summary>
    [System.Serializable]
    public class Shikidama
    {
        [SerializeField]
        public GameObject m_ShikidamaLv;
        [SerializeField]
        public UILabel m_BeforeShikidama;
        [SerializeField]
        public UILabel m_AfterShikidama;
    }

    /// <summary>
    /// Mirror of one server ability entry. isMaxLv is an int flag, where 1 means max level.
    /// </summary>
    public struct AbilityData
    {
        public int userLv;
        public int userStatusPoint;
        public int abilityId;
        public int abilityPoint;
        public int generationCnt;
        public int id;
        public int isMaxLv;
        public int lv;
        public int statusPoint;
    }

    /// <summary>
    /// AbilityData is a struct, so this assignment copies every field; later changes to nowData
    /// leave oldData as it was.
    /// </summary>
    internal void setOld()
    {
        oldData = nowData;
    }

    /// <summary>
    /// myGeneration and point come from the board response's generation_cnt and ability_point
    /// totals.
    /// </summary>
    internal void Init(int myGeneration, int point)
    {
        m_LvPt.text = "Lv." + nowData.userLv.ToString();
        m_AbirityUpPt.text = "+" + nowData.userStatusPoint.ToString();
        m_NextLvPt.text = "Lv." + nowData.lv.ToString();
        m_NextAbitiryUpPt.text = "+" + nowData.statusPoint.ToString();
        m_ShikidamaPt.text = nowData.abilityPoint.ToString();
        m_LvUp.m_BeforeShikidama.text = point.ToString();
        m_LvUpGray.m_BeforeShikidama.text = point.ToString();
        // Balance left after paying this row's cost. For example, point 10 and abilityPoint 12
        // give -2, so the use group hides and the shortage label reads 2; point 15 gives 5 as the
        // after value.
        int remainPoint = point - nowData.abilityPoint;
        if (remainPoint < 0)
        {
            m_UseShikidama.SetActive(false);
            m_NotShikidama.gameObject.SetActive(true);
            // The label's first text is kept as the template, so every call fills in "{num}" anew.
            if (notShikidamaFormat == null) notShikidamaFormat = m_NotShikidama.text;
            m_NotShikidama.text = notShikidamaFormat.Replace("{num}", Mathf.Abs(remainPoint).ToString());
        }
        else
        {
            m_UseShikidama.SetActive(true);
            m_NotShikidama.gameObject.SetActive(false);
            m_LvUp.m_AfterShikidama.text = remainPoint.ToString();
            m_LvUpGray.m_AfterShikidama.text = remainPoint.ToString();
        }

        // A row whose generationCnt is above myGeneration is locked, and the else branch shows the
        // Sedai caution. Equal counts count as unlocked.
        if (nowData.generationCnt <= myGeneration)
        {
            // At max level this hides the next block, both cost labels and the shortage label,
            // overriding whatever the balance step above set.
            if (nowData.isMaxLv == 1)
            {
                m_Next.SetActive(false);
                m_LvUp.m_ShikidamaLv.SetActive(false);
                m_LvUpGray.m_ShikidamaLv.SetActive(true);
                m_CautionLvMax.SetActive(true);
                m_CautionSedai.SetActive(false);
                m_UseShikidama.SetActive(false);
                m_NotShikidama.gameObject.SetActive(false);
            }
            else
            {
                m_Next.SetActive(true);
                // Below max level the live group shows only when the balance covers the cost;
                // otherwise the gray one shows.
                if (remainPoint < 0)
                {
                    m_LvUp.m_ShikidamaLv.SetActive(false);
                    m_LvUpGray.m_ShikidamaLv.SetActive(true);
                }
                else
                {
                    m_LvUp.m_ShikidamaLv.SetActive(true);
                    m_LvUpGray.m_ShikidamaLv.SetActive(false);
                }
                m_CautionLvMax.SetActive(false);
                m_CautionSedai.SetActive(false);
            }
        }
        else
        {
            m_Next.SetActive(false);
            m_LvUp.m_ShikidamaLv.SetActive(false);
            m_LvUpGray.m_ShikidamaLv.SetActive(true);
            m_CautionLvMax.SetActive(false);
            m_CautionSedai.SetActive(true);
        }

    }

    /// <summary>
    /// Builds a fresh struct, so any key missing from itemDic reads as 0 instead of keeping the old
    /// value.
    /// </summary>
    internal void SetData(IDictionary itemDic)
    {
        this.nowData = new AbilityData();
        this.nowData.userLv = JsonAccessor.TryGetValueJ(itemDic, "user_lv", 0);
        this.nowData.userStatusPoint = JsonAccessor.TryGetValueJ(itemDic, "user_status_point", 0);
        this.nowData.abilityId = JsonAccessor.TryGetValueJ(itemDic, "ability_id", 0);
        this.nowData.abilityPoint = JsonAccessor.TryGetValueJ(itemDic, "ability_point", 0);
        this.nowData.generationCnt = JsonAccessor.TryGetValueJ(itemDic, "generation_cnt", 0);
        this.nowData.id = JsonAccessor.TryGetValueJ(itemDic, "id", 0);
        this.nowData.isMaxLv = JsonAccessor.TryGetValueJ(itemDic, "is_max_lv", 0);
        this.nowData.lv = JsonAccessor.TryGetValueJ(itemDic, "lv", 0);
        this.nowData.statusPoint = JsonAccessor.TryGetValueJ(itemDic, "status_point", 0);
    }

    /// <summary>
    /// Both getters read the widgets as configured on the row, not nowData.
    /// </summary>
    internal string getIconName()
    {
        return m_AbilityIcon.spriteName;
    }

    internal string getAbilityName()
    {
        return m_AbilityName.text;
    }
}
