/*
 * Backs the no-data dialog. OK deletes the stored login data, starts a new login and, once logged
 * on, closes the dialog and changes to the download scene with a white fade; Quit only closes the
 * dialog. LoadBg is shown from the OK press until the login completes.
 */
using UnityEngine;
using System.Collections;
public class TitlePopupErrorNoneData : MonoBehaviour
{
	[SerializeField]	OmModalDialog	myDialog;
	[SerializeField]	GameObject		LoadBg;

    // フェード待ち時間
    private float titleFadeOutTime = 2f;

    void Start()
    {
        LoadBg.SetActive(false);
    }

    public void BtnOK()
    {
        LoadBg.SetActive(true);
        StartCoroutine(AccountSeting());
    }

    IEnumerator AccountSeting()
    {
        Account.Controller.DeleteLoginData();

        // ログイン
        Account.Controller.StartLogin(true);
        // Polls every frame with no limit; the dialog stays open until IsLogon turns true.
        while (true)
        {
            yield return null;
            if (Account.Controller.IsLogon() )
            {
                LoadBg.SetActive(false);
                // The scene change runs as the Close callback, so it starts after the dialog
                // closes.
                myDialog.Close(() => SceneChange());
                break;
            }
        }
    }

    void SceneChange()
    {
        GameManager.ChangeScene(GameManager.Scene.Download, GameManager.Fade.WhiteOut, titleFadeOutTime, 0f);
    }

	public void BtnQuit()
	{
        myDialog.Close(null);    
	}
    
}
