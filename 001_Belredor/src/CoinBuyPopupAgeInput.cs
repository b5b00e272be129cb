/*
 * Collects a birthday typed as eight digits and checks it before a coin purchase continues. The
 * typed text is mirrored into CoinBuyTop.selectBirthdayInput, which OnBtnYes validates and which
 * the confirmation popup later reads for display. A valid date switches the shared popup to the
 * input confirmation screen and an invalid one to the error screen. Close and No clear the stored
 * text and end the popup. ResetInput also runs on Start, so the box begins empty.
 */
using UnityEngine;

public class CoinBuyPopupAgeInput : MonoBehaviour
{
    [SerializeField]
    private ShopCoinBuyTop CoinBuyTop;
    [SerializeField]
    private ShopCoinBuyPopup CoinBuyPopup;
    [SerializeField]
    private UIInput InputBox;
    [SerializeField]
    private UILabel InputText;

    void Start()
    {
        ResetInput();
    }

    /// <summary>
    /// Clears the label, the input box and the shared birthday string together, so no earlier entry
    /// survives into a later validation or confirmation display.
    /// </summary>
    void ResetInput()
    {
        InputText.text = string.Empty;
        InputBox.value = InputText.text;
        CoinBuyTop.selectBirthdayInput = InputText.text;
    }

    /// <summary>
    /// Copies the box's current text into the shared field; OnBtnYes validates that field rather
    /// than the box, so typed text only counts once this has run.
    /// </summary>
    public void InputKey()
    {
        CoinBuyTop.selectBirthdayInput = InputBox.value;
    }

    /// <summary>
    /// Close and No behave the same: wipe the entry, then end the popup.
    /// </summary>
    public void OnBtnClose()
    {
        ResetInput();
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
    }
    
    public void OnBtnNO()
    {
        ResetInput();
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
    }

    /// <summary>
    /// The stored text is left in place here, because the confirmation popup reads it to show the
    /// date.
    /// </summary>
    public void OnBtnYes()
    {
        if (BirthdayInput(CoinBuyTop.selectBirthdayInput))
        {
            CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT_CONFIRMATION);
        }
        else
        {
            CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT_ERROR);
        }
    }

    /// <summary>
    /// Expects exactly YYYYMMDD. Returns false for the wrong length, a non-numeric part, a year
    /// outside 1900 to 2017, a month outside 1 to 12, or a day past the month's length. Example:
    /// 19900115 passes, while 1990115 fails on length.
    /// </summary>
    private bool BirthdayInput(string birthday)
    {
        string y = string.Empty;
        string m = string.Empty;
        string d = string.Empty;

        // Splits by position: indexes 0 to 3 go to the year, 4 and 5 to the month, 6 and 7 to the
        // day, and anything later is dropped. The length test below then rejects such input.
        for (int i = 0; i < birthday.Length; i++)
        {
            switch (i)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    y += birthday[i];
                    break;
                case 4:
                case 5:
                    m += birthday[i];
                    break;
                case 6:
                case 7:
                    d += birthday[i];
                    break;
                default:
                    break;
            }
        }

        if (birthday.Length != 8)
        {
            return false;
        }

        int year = 0;
        if (int.TryParse(y, out year))
        {
            if (year < 1900 || year > 2017)
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        int month = 0;
        if (int.TryParse(m, out month))
        {
            if (month < 1 || month > 12)
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        int day = 0;
        if (int.TryParse(d, out day))
        {
            // The month is already known to be 1 to 12 here, so the final else branch handles only
            // February.
            if (month == 1 || month == 3 || month == 5 || month == 7 || month == 8 || month == 10 || month == 12)
            {
                if (day < 1 || day > 31)
                {
                    return false;
                }
            }
            else if (month == 4 || month == 6 || month == 9 || month == 11)
            {
                if (day < 1 || day > 30)
                {
                    return false;
                }
            }
            else
            {
                // Uses the Gregorian leap rule: divisible by 4, and not by 100 unless also by 400.
                // Example: 2000 allows 29 days, 1900 allows 28, 2016 allows 29 and 2017 allows 28.
                if (year % 4 == 0)
                {
                    if (year % 100 != 0 || year % 400 == 0)
                    {
                        if (day < 1 || day > 29)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (day < 1 || day > 28)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (day < 1 || day > 28)
                    {
                        return false;
                    }
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }
}
