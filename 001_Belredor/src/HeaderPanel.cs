/*
 * Shows the player's header (name, generation count, total power, a stamina gauge with current and
 * max text, a four-stage gauge with hearts, and two currency labels), all read from
 * HeaderObj.HeaderParam. Awake hides the text labels until Init fills every widget and records the
 * shown values in BeforeHeader. Renewal later compares HeaderParam with that snapshot and rewrites
 * only the widgets whose values differ, after first recomputing totalCoin from freeCoin plus coin.
 * Both Init and Renewal end in StaminaLimitBreak, which picks the stamina text color and then
 * realigns the current value against the max label.
 */
using UnityEngine;

public class HeaderPanel : MonoBehaviour
{
    [SerializeField]
    private Header HeaderObj;

    [SerializeField]
    private UILabel PlayerName;
    [SerializeField]
    private UILabel RankText;
    [SerializeField]
    private UILabel TotalPower;
    [SerializeField]
    private UILabel StaminaNow;
    [SerializeField]
    private UILabel StaminaMax;
    [SerializeField]
    private UISlider StaminaGageBar;
    [SerializeField]
    private GameObject ProposeGageBar29;
    [SerializeField]
    private GameObject ProposeGageBar69;
    [SerializeField]
    private GameObject ProposeGageBar80;
    [SerializeField]
    private GameObject ProposeGageBar100;

    [SerializeField]
    private GameObject Heart;

    [SerializeField]
    private GameObject HeartRight;

    [SerializeField]
    private GameObject MagatamaText;
    [SerializeField]
    private GameObject CoineText;

    /// <summary>
    /// Snapshot of the values last drawn, so Renewal can skip unchanged widgets; Init fills it and
    /// each Renewal block updates the fields it just redrew.
    /// </summary>
    public BeforeHeaderData BeforeHeader = new BeforeHeaderData();
    public class BeforeHeaderData
    {
        public int stamina;
        public int staminaMax;
        public int gameMoney;
        public int generationCnt;
        public int proposeGeuge;
        public int freeCoin;
        public int coin;
        public int totalCoin;
        public string name;
        public int totalPower;
        /// <summary>
        /// The default of 100 holds only until Init overwrites this field; the gauge division
        /// itself reads HeaderParam.proposeGeugeMax.
        /// </summary>
        public int proposeGeugeMax = 100;
    }

    void Awake()
    {
        // Keeps the name, rank, power and stamina labels hidden so nothing shows before Init
        // supplies data.
        DeiplaySwitch( false );
    }

    /// <summary>
    /// Switches the five text labels together; gauges, hearts and currency labels are left as they
    /// are.
    /// </summary>
    private void DeiplaySwitch( bool deiplay )
    {
        PlayerName.gameObject.SetActive( deiplay );
        RankText.gameObject.SetActive( deiplay );
        TotalPower.gameObject.SetActive( deiplay );
        StaminaNow.gameObject.SetActive( deiplay );
        StaminaMax.gameObject.SetActive( deiplay );
    }

    public void Init()
    {
        PlayerName.text = HeaderObj.HeaderParam.name; 
        RankText.text = HeaderObj.HeaderParam.generationCnt.ToString(); 
        TotalPower.text = HeaderObj.HeaderParam.totalPower.ToString(); 
        // Fill ratio for the stamina slider, e.g. 30 of 50 gives 0.6; stamina above the max gives
        // a ratio over 1.
        float staminaSlider = (float)HeaderObj.HeaderParam.stamina/(float)HeaderObj.HeaderParam.staminaMax;
        StaminaGageBar.value = staminaSlider;
        StaminaNow.text = HeaderObj.HeaderParam.stamina.ToString(); 
        // The max label carries its own leading slash, so with StaminaNowPosition the two labels
        // read as one value such as 30/50.
        StaminaMax.text = "/" + HeaderObj.HeaderParam.staminaMax.ToString(); 
        StaminaNow.gameObject.SetActive( true );
        StaminaMax.gameObject.SetActive( true );

        // Chooses one of four gauge objects by ratio: below 0.3, below 0.7, below 0.81, and the
        // rest. For example, 75 of 100 gives 0.75 and shows ProposeGageBar80; only the chosen
        // gauge receives the value and stays active.
        float proposeSlider = (float)HeaderObj.HeaderParam.proposeGeuge/(float)HeaderObj.HeaderParam.proposeGeugeMax;
        if(proposeSlider < 0.3f)
        {

             ProposeGageBar29.GetComponent<UISlider>().value = proposeSlider;
             ProposeGageBar29.SetActive(true);
             ProposeGageBar69.SetActive(false);
             ProposeGageBar80.SetActive(false);
             ProposeGageBar100.SetActive(false);
        }
        else if(proposeSlider < 0.7f)
        {
             ProposeGageBar69.GetComponent<UISlider>().value = proposeSlider;
             ProposeGageBar29.SetActive(false);
             ProposeGageBar69.SetActive(true);
             ProposeGageBar80.SetActive(false);
             ProposeGageBar100.SetActive(false);
        }
        else if(proposeSlider < 0.81f)
        {
             ProposeGageBar80.GetComponent<UISlider>().value = proposeSlider;
             ProposeGageBar29.SetActive(false);
             ProposeGageBar69.SetActive(false);
             ProposeGageBar80.SetActive(true);
             ProposeGageBar100.SetActive(false);
            // The hearts are turned on only in the two upper bands.
            Heart.SetActive(true);
            HeartRight.SetActive(true);
        }
        else
        {
             ProposeGageBar100.GetComponent<UISlider>().value = proposeSlider;
             ProposeGageBar29.SetActive(false);
             ProposeGageBar69.SetActive(false);
             ProposeGageBar80.SetActive(false);
             ProposeGageBar100.SetActive(true);
            Heart.SetActive(true);
            HeartRight.SetActive(true);
        }

        // Shows totalCoin as stored, while Renewal derives it from freeCoin and coin before
        // comparing.
        MagatamaText.GetComponent<UILabel>().text = HeaderObj.HeaderParam.totalCoin.ToString();
        MagatamaText.SetActive(true);

        CoineText.GetComponent<UILabel>().text = HeaderObj.HeaderParam.gameMoney.ToString();
        CoineText.SetActive(true);

        // Records what was drawn, so the first Renewal redraws only values that have changed since
        // this call.
        BeforeHeader.name = HeaderObj.HeaderParam.name;
        BeforeHeader.generationCnt = HeaderObj.HeaderParam.generationCnt;
        BeforeHeader.totalPower = HeaderObj.HeaderParam.totalPower;
        BeforeHeader.stamina = HeaderObj.HeaderParam.stamina;
        BeforeHeader.staminaMax = HeaderObj.HeaderParam.staminaMax;
        BeforeHeader.proposeGeuge = HeaderObj. HeaderParam.proposeGeuge;
        BeforeHeader.proposeGeugeMax = HeaderObj.HeaderParam.proposeGeuge;
        BeforeHeader.totalCoin = HeaderObj.HeaderParam.totalCoin;
        BeforeHeader.gameMoney = HeaderObj.HeaderParam.gameMoney;

        // The labels become visible only after their text has been set.
        DeiplaySwitch( true );
        // Runs last so the color and position follow the stamina text just written.
        StaminaLimitBreak(HeaderObj.HeaderParam.stamina, HeaderObj.HeaderParam.staminaMax);
        return;
    }

    /// <summary>
    /// Incremental refresh: each block compares one HeaderParam value with BeforeHeader, redraws
    /// that widget only when they differ, and then stores the new value.
    /// </summary>
    public void Renewal()
    {
        if( BeforeHeader.name != HeaderObj.HeaderParam.name )
        {
            PlayerName.text = HeaderObj.HeaderParam.name;
            BeforeHeader.name = HeaderObj.HeaderParam.name;
        }

        if( BeforeHeader.generationCnt != HeaderObj.HeaderParam.generationCnt )
        {
            RankText.text = HeaderObj.HeaderParam.generationCnt.ToString();
            BeforeHeader.generationCnt = HeaderObj.HeaderParam.generationCnt;
        }

        if( BeforeHeader.totalPower != HeaderObj.HeaderParam.totalPower )
        {
            TotalPower.text = HeaderObj.HeaderParam.totalPower.ToString();
            BeforeHeader.totalPower = HeaderObj.HeaderParam.totalPower;
        }

        // A change in either the current or the max stamina redraws the slider and both labels,
        // because the ratio depends on both.
        if( BeforeHeader.stamina != HeaderObj.HeaderParam.stamina ||
            BeforeHeader.staminaMax != HeaderObj.HeaderParam.staminaMax )
        {
            float staminaSlider = (float)HeaderObj.HeaderParam.stamina/(float)HeaderObj.HeaderParam.staminaMax;
            StaminaGageBar.value = staminaSlider;
            StaminaNow.text = HeaderObj.HeaderParam.stamina.ToString(); 
            StaminaMax.text = "/" + HeaderObj.HeaderParam.staminaMax.ToString(); 
            BeforeHeader.stamina = HeaderObj.HeaderParam.stamina;
            BeforeHeader.staminaMax = HeaderObj.HeaderParam.staminaMax;
        }

        if( BeforeHeader.proposeGeuge != HeaderObj.HeaderParam.proposeGeuge ||
            BeforeHeader.proposeGeugeMax != HeaderObj.HeaderParam.proposeGeuge)
        {
            // Uses the same band selection as Init, e.g. 20 of 100 gives 0.2 and shows
            // ProposeGageBar29.
            float proposeSlider = (float)HeaderObj.HeaderParam.proposeGeuge/(float)HeaderObj.HeaderParam.proposeGeugeMax;
            if(proposeSlider < 0.3f)
            {

                ProposeGageBar29.GetComponent<UISlider>().value = proposeSlider;
                ProposeGageBar29.SetActive(true);
                ProposeGageBar69.SetActive(false);
                ProposeGageBar80.SetActive(false);
                ProposeGageBar100.SetActive(false);
            }
            else if(proposeSlider < 0.7f)
            {
                 ProposeGageBar69.GetComponent<UISlider>().value = proposeSlider;
                 ProposeGageBar29.SetActive(false);
                 ProposeGageBar69.SetActive(true);
                 ProposeGageBar80.SetActive(false);
                 ProposeGageBar100.SetActive(false);
            }
            else if(proposeSlider < 0.81f)
            {
                 ProposeGageBar80.GetComponent<UISlider>().value = proposeSlider;
                 ProposeGageBar29.SetActive(false);
                 ProposeGageBar69.SetActive(false);
                 ProposeGageBar80.SetActive(true);
                 ProposeGageBar100.SetActive(false);
                 Heart.SetActive(true);
                HeartRight.SetActive(true);
            }
            else
            {
                 ProposeGageBar100.GetComponent<UISlider>().value = proposeSlider;
                 ProposeGageBar29.SetActive(false);
                 ProposeGageBar69.SetActive(false);
                 ProposeGageBar80.SetActive(false);
                 ProposeGageBar100.SetActive(true);
                 Heart.SetActive(true);
                HeartRight.SetActive(true);
            }

            BeforeHeader.proposeGeuge = HeaderObj.HeaderParam.proposeGeuge;
            BeforeHeader.proposeGeugeMax = HeaderObj.HeaderParam.proposeGeuge;
        }
        // Derived on every call and written back into the shared HeaderParam before the
        // comparison, e.g. freeCoin 30 plus coin 70 gives 100.
        HeaderObj.HeaderParam.totalCoin = HeaderObj.HeaderParam.freeCoin + HeaderObj.HeaderParam.coin;
        if( BeforeHeader.totalCoin != HeaderObj.HeaderParam.totalCoin )
        {
            MagatamaText.GetComponent<UILabel>().text = HeaderObj.HeaderParam.totalCoin.ToString();
            MagatamaText.SetActive(true);
            BeforeHeader.totalCoin = HeaderObj.HeaderParam.totalCoin;
            // freeCoin and coin are recorded only when their sum changes.
            BeforeHeader.freeCoin = HeaderObj.HeaderParam.freeCoin;
            BeforeHeader.coin = HeaderObj.HeaderParam.coin;
        }
        
        if( BeforeHeader.gameMoney != HeaderObj.HeaderParam.gameMoney )
        {
            CoineText.GetComponent<UILabel>().text = HeaderObj.HeaderParam.gameMoney.ToString();
            CoineText.SetActive(true);
            BeforeHeader.gameMoney = HeaderObj.HeaderParam.gameMoney;
        }
        // Reads the snapshot, which by this point equals HeaderParam's stamina values whether or
        // not the block above ran.
        StaminaLimitBreak(BeforeHeader.stamina, BeforeHeader.staminaMax);
        return;
    }
    
    public void StaminaLimitBreak(int nowStamina, int maxStamina)
    {
        //スタミナ限界突破時はスタミナテキストの色を黄色に変更
        if(nowStamina > maxStamina)
        {
            StaminaNow.color = new Color(1f, 1f, 0.0f, 1f);
        }
        else
        {
            StaminaNow.color = new Color(1f, 1f, 1f, 1f);
        }
        // Position is recomputed after each color choice because the stamina text may have changed
        // width.
        StaminaNowPosition();
    }
    public void StaminaNowPosition()
    {
        // Sets x to the max label's x minus its width, so the current value sits one max-label
        // width to its left; y and z are kept.
        StaminaNow.gameObject.transform.localPosition = new Vector3(StaminaMax.gameObject.transform.localPosition.x - StaminaMax.width , 
                                                                StaminaNow.gameObject.transform.localPosition.y, 
                                                                StaminaNow.gameObject.transform.localPosition.z);
    }
}
