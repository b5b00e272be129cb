/*
 * Shows the stored birthday with date unit marks and lets the user accept it or go back to edit
 * it. Yes hands off to CoinBuyTop.BirthdayInputAccess, and No returns to age input.
 */
using UnityEngine;

public class CoinBuyPopupAgeInputConfirmation : MonoBehaviour
{
    [SerializeField]
    private ShopCoinBuyTop CoinBuyTop;
    [SerializeField]
    private ShopCoinBuyPopup CoinBuyPopup;
    [SerializeField]
    private UILabel BirthdayLabel;

    void OnEnable()
    {
        string birthday = string.Empty;

        // Inserts 年 after index 3, 月 after index 5 and 日 after index 7, so 19900115 becomes
        // 1990年01月15日.
        for (int i = 0; i < CoinBuyTop.selectBirthdayInput.Length; i++)
        {
            birthday += CoinBuyTop.selectBirthdayInput[i];

            if (i == 3)
            {
                birthday += "年";
            }
            if (i == 5)
            {
                birthday += "月";
            }
            if (i == 7)
            {
                birthday += "日";
            }

        }

        BirthdayLabel.text = birthday;
    }

    public void OnBtnNO()
    {
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT);
    }

    public void OnBtnYes()
    {
        CoinBuyTop.BirthdayInputAccess();
    }
}
