/*
 * Shows one present-box row for the PresentList entry at the index given to Init, which must run
 * first. It fills the icon, count, item name, date and message, then keeps a "storage period"
 * label counting down each frame until the time runs out. ReceiptButton stores this row's present
 * ID and list index on the shared PresentBox, closes the box popup and starts the single-receive
 * request.
 */
using UnityEngine;
using System.Collections;
using Web;

public class PresentBoxItem : MonoBehaviour
{
	[SerializeField]
	private PresentBox PreBox;


	/// <summary>
	/// ID sent with the receive request; myNumber is the row's index into PresentList, which later
	/// screens use to look the entry up again.
	/// </summary>
	private int myPresentID;
	private int myNumber;
	[SerializeField]
	private GameObject ItemIcon;     // アイテムのアイコン
	[SerializeField]
	private GameObject NewIcon;     // New!アイコン
	[SerializeField]
	private UILabel PointLabel;     // 個数
	[SerializeField]
	private UILabel Name;           // アイテム名
	[SerializeField]
	private UILabel Day;            // 受け取り日
	[SerializeField]
	private UILabel Comment;        // プレゼントコメント
    [SerializeField]
    private UILabel Limit;          // 保存期間

    private OmIconTextureAttach textureAttach;

    private float nowLimitTime;
    


	// Use this for initialization
	public void Init(int PresentListNumber)
	{
		myPresentID = PreBox.PresentData.PresentList[PresentListNumber].ID;
		myNumber = PresentListNumber;
        textureAttach = ItemIcon.GetComponent<OmIconTextureAttach>();
        if (textureAttach != null)
        {
            // Same keys and shapes as the history and receipt rows, so the icon loader gets one
            // kind of dictionary; gender comes from the local player's data, cast to int.
            System.Collections.IDictionary data = new System.Collections.Generic.Dictionary<string, object>();
            data.Add("item_type", PreBox.PresentData.PresentList[PresentListNumber].itemType);
            data.Add("item_id", PreBox.PresentData.PresentList[PresentListNumber].itemID);
            data.Add("mng_id", PreBox.PresentData.PresentList[PresentListNumber].mngID);
            data.Add("avatar_category", PreBox.PresentData.PresentList[PresentListNumber].avatarCategory);
            data.Add("rarity", PreBox.PresentData.PresentList[PresentListNumber].rarity);
            data.Add("gender", (int)(OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex));
            textureAttach.Load(data, null);
        }
		// Only an isNew value of exactly 1 shows the New! badge; any other value hides it, so a
		// reused row never keeps a stale badge.
		if (PreBox.PresentData.PresentList[PresentListNumber].isNew == 1)
		{
			NewIcon.SetActive(true);
		}
		else
		{
			NewIcon.SetActive(false);
		}
		PointLabel.text = "×" + PreBox.PresentData.PresentList[PresentListNumber].cnt.ToString();
		
		Name.text = OmGlobalValues.GetInstance()
			  .GetParamNameById(
					(OmGlobalValues.ParamType)PreBox.PresentData.PresentList[PresentListNumber].itemType,
					PreBox.PresentData.PresentList[PresentListNumber].itemID.ToString()
					);
		Day.text = PreBox.PresentData.PresentList[PresentListNumber].createdAt.ToString();
		Comment.text = PreBox.PresentData.PresentList[PresentListNumber].message.ToString();

        // A negative receivableSeconds means no time limit; nowLimitTime is set to 0 so that
        // Update never counts it down or overwrites the unlimited text.
        if (PreBox.PresentData.PresentList[PresentListNumber].receivableSeconds >= 0)
        {
            nowLimitTime = PreBox.PresentData.PresentList[PresentListNumber].receivableSeconds;
            Limit.text = LimitConversion((int)nowLimitTime);
        }
        else
        {
            nowLimitTime = 0;
            Limit.text = "保存期間 無期限";
        }

	}

    /// <summary>
    /// Shows only the largest nonzero unit. For example, 90061 seconds gives 1 day, 1 hour and 1
    /// minute and is shown as "1日"; 3700 gives 0 days and 1 hour and is shown as "1時間".
    /// </summary>
    private string LimitConversion(int receivableSeconds)
    {
        int LimitMinute = receivableSeconds / 60;
        if (LimitMinute >= 60)
        {
            LimitMinute = LimitMinute % 60;
        }
        int LimitHour = receivableSeconds / (60 * 60);
        if (LimitHour >= 24)
        {
            LimitHour = LimitHour % 24;
        }
        int LimitDay = receivableSeconds / (60 * 60 * 24);
        // Rounds a remaining time of 1 to 59 seconds up to one minute, so 30 seconds is shown as
        // "1分" rather than "0分".
        if (1 <= receivableSeconds && receivableSeconds <= 59 && LimitMinute == 0 && LimitHour == 0 && LimitDay == 0)
        {
            LimitMinute = 1;
        }
        string LimitText = string.Empty;
        if (LimitDay > 0)
        {
            LimitText = LimitText + LimitDay.ToString() + "日";
        }
        else if (LimitHour > 0)
        {
            LimitText = LimitText + LimitHour.ToString() + "時間";
        }
        else if (LimitMinute > 0)
        {
            LimitText = LimitText + LimitMinute.ToString() + "分";
        }
        else if (string.IsNullOrEmpty(LimitText))
        {
            LimitText = "0分";
        }

        return "保存期間 あと" + LimitText;
    }

    /// <summary>
    /// nowLimitTime is a float and decreases by the frame time on every frame. The last pass may
    /// take it slightly below zero, and truncation then shows "0分", after which the label stops
    /// changing.
    /// </summary>
    private void Update()
    {
        if (nowLimitTime > 0)
        {
            nowLimitTime -= Time.deltaTime;

            Limit.text = LimitConversion((int)nowLimitTime);
        }
    }

	public void ReceiptButton()
	{
		// The selection is stored before the request starts; PresentReceiptPopup later reads
		// selectNumber to show this present's message.
		PreBox.selectPresentID = myPresentID;
		PreBox.selectNumber = myNumber;
		PreBox.ClosePopup(PresentBox.Popup.PRESENT_BOX_POPUP);
		PreBox.AccessPresentReceive();
	}

}
