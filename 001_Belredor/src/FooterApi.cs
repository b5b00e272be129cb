/*
 * Fetches the footer badge state from the server once per AccessFooter call and shows or hides
 * three icons from it: the new-gacha mark, the gacha tutorial mark and the board-part mark. A
 * coroutine waits each fixed step until the player is logged on and then starts one request. It
 * copies whichever of three JSON keys are present into FooterData before updating the icons.
 * Footer writes isFirstGasyaFlag before calling AccessFooter, and that flag decides whether the
 * tutorial mark can show at all.
 */
using JsonAccessor = Torteza.JsonAccessor;
using ApiConnect = Torteza.Net.ApiConnect;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FooterApi : MonoBehaviour
{
	/// <summary>
	/// The integer fields use 1 for yes. The icon methods treat any other value as no.
	/// </summary>
	public class FooterValue
	{
        // 新着ガチャかどうか
        public int isNewGasya = 0;

        // 初回ガチャかどうか
        public int isFirstGasya = 0;

        // ボードパーツを取得できるかどうか
        public int existBeAbleGetBoardParts = 0;

        // ホーム画面で取得したフラグ
        public bool isFirstGasyaFlag = true;
	}

    [SerializeField]
    private GameObject GasyaNewIcon;

    [SerializeField]
    private GameObject GasyaTutorialIcon;

    [SerializeField]
    private GameObject AbirityBordIconExc;

    public FooterApi.FooterValue FooterData = new FooterApi.FooterValue();

	private ApiConnect ConnectApiFooter = new ApiConnect();
	private bool apiAccessFooterFlag = false;

	/// <summary>
	/// フッター状態取得.
	/// </summary>
	public void AccessFooter()
	{
		ConnectApiFooter = new ApiConnect();
        StartCoroutine(ApiAccessFooter());
	}

	/// <summary>
	/// フッター状態取得.
	/// </summary>
	/// <returns>The access footer.</returns>
	private IEnumerator ApiAccessFooter()
	{
        // Lets the coroutine start its request only once. While the player is not logged on, the
        // loop keeps waiting without sending anything.
        apiAccessFooterFlag = true;

		while (true)
		{
			// Polled once per physics step. If the player never logs on, the coroutine keeps
			// running.
			yield return new WaitForFixedUpdate();
			
			if(!ConnectApiFooter.IsDone)
			{
				if( true == Account.Controller.IsLogon() )
				{
					if(apiAccessFooterFlag)
					{
						apiAccessFooterFlag = false;
						
						// API初期化.
						ConnectApiFooter.Init(Web.ApiUrl.API_ID.FOOTER_GET, true);
						// API通信開始.
						ConnectApiFooter.Start(true,true);
					}
				}
			}
			else
			{
				// 受信成功.
				if (ConnectApiFooter.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
				{
					// Keys absent from the response keep their previous values. 0 is passed as the
					// fallback for a present key.
					string jsonStr = ConnectApiFooter.ResponseJson;
					var json = MiniJSON.Json.Deserialize(jsonStr) as Dictionary<string, object>;
					if (json != null)
					{
                        if (json.ContainsKey("is_new_gasya"))
                        {
                            FooterData.isNewGasya = JsonAccessor.TryGetValueJ(json, "is_new_gasya", 0);
                        }
                        if (json.ContainsKey("is_first_gasya"))
                        {
                            FooterData.isFirstGasya = JsonAccessor.TryGetValueJ(json, "is_first_gasya", 0);
                        }
                        if (json.ContainsKey("exist_be_able_get_board_parts"))
                        {
                            FooterData.existBeAbleGetBoardParts = JsonAccessor.TryGetValueJ(json, "exist_be_able_get_board_parts", 0);
                        }
                    }

                    // The new-gacha icon and the other two icons are updated only after a
                    // successful response.
                    if (FooterData.isNewGasya == 1)
                    {
                        GasyaNewIcon.SetActive(true);
                    }
                    else
                    {
                        GasyaNewIcon.SetActive(false);
                    }
                    GasyaTutorialIconSetActive();
                    SetAbirityBordIconExc();
                }

                // Any finished request ends the coroutine, whether it succeeded or failed. On
                // failure, FooterData and the icons are left as they were.
                break;
			}
		}
	}

    public void SetAbirityBordIconExc()
    {
        if (FooterData.existBeAbleGetBoardParts == 1)
            AbirityBordIconExc.SetActive(true);
        else
            AbirityBordIconExc.SetActive(false);
    }

    /// <summary>
    /// The tutorial icon shows only when isFirstGasyaFlag is true and isFirstGasya is 1. Example:
    /// in the lobby with isFirstGasya 1 it shows; in any other scene it is hidden.
    /// </summary>
    public void GasyaTutorialIconSetActive()
    {
        if (FooterData.isFirstGasyaFlag)
        {
            if (FooterData.isFirstGasya == 1)
            {
                GasyaTutorialIcon.SetActive(true);
            }
            else
            {
                GasyaTutorialIcon.SetActive(false);
            }
        }
        else
        {
            GasyaTutorialIcon.SetActive(false);
        }
    }

}
