/*
 * Controls the download scene. It loads the tips images, then either asks the player to choose
 * between the base and full pack or reuses a stored choice, and runs the DownloadBar and waits for
 * it. After a successful download it reloads cached resource loaders when cache asset bundles are
 * in use, reloads the params table, and changes to the lobby or to the tutorial scene for the
 * saved step. A failed download opens an error dialog once and stays parked. It also owns
 * tipsMoveFlag, which the three tips components share to keep image, dot and text steps in sync.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// シーン.
/// </summary>
public class SceneDownload : NativeBaseScene
{

	enum State
	{
		Start,
        SelectDownloadType,     // ダウンロードタイプを選択中.
        WaitDownloadType,       // ダウンロードタイプ待ち.
        StartDownload,          // ダウンロード.
		WaitStart,
        WaitDownloading,        // ダウンロード中.
		WaitReloadCache,
		WaitReloadTable,
		ErrorOpen,
		ErrorPlaying,
		End,
	};
	
	/// <summary>
	/// Stored choice: 0 means none yet, 1 the base pack and 2 the full pack; StartScene reads it
	/// and the selection handlers write and save it.
	/// </summary>
	public const string KEY_TYPE_DOWNLOAD_TYPE = "key_type_download_type";
	public const int DOWNLOAD_TYPE_NONE = 0;
	public const int DOWNLOAD_TYPE_BASE = 1;
	public const int DOWNLOAD_TYPE_FULL = 2;

	const int PAGE_SELECT_TYPE = 0;
	const int PAGE_DOWNLOAD = 1;
	[SerializeField]
	private GameObject[] pageGameObjs;
	[SerializeField]
	private Belredor.Scene.Download.DownloadBar downloadBar;
	
	[SerializeField]
	private DownloadTipsDot downloadTipsDot; 
	
	[SerializeField]
	private DownloadTipsImage downloadTipsImage;
	
	[SerializeField]
	private DownloadTipsText downloadTipsText;
	
	/// <summary>
	/// Filled in Start from tipsImageNames in the same order; the tips image and dot components
	/// read it.
	/// </summary>
	public Texture[] TipsImage;
	
	public TextAsset TispText;
	
	/// <summary>
	/// True while a tips slide runs; set by the arrow handlers here and cleared by
	/// DownloadTipsImage when the slide ends.
	/// </summary>
	public bool tipsMoveFlag = false;
	[SerializeField]
	private State state = State.Start;
	
	float fadeOutTime = 1.0f;
	
	bool isFullPack = false; // フルパックかどうか.
	
	string[] tipsImageNames = new string[]{"img_download_tips_001", 
											"img_download_tips_002", 
											"img_download_tips_003", 
											"img_download_tips_004", 
											"img_download_tips_005", 
											"img_download_tips_006", 
											"img_download_tips_007", 
											"img_download_tips_008", 
											"img_download_tips_009", 
											"img_download_tips_010", 
											"img_download_tips_012"
	};
	
	void Start ()
	{
		TipsImage = new Texture[tipsImageNames.Length];
		int i = 0;
		// Loaded in list order, so TipsImage[i] is the texture named by tipsImageNames[i].
		foreach(string name in tipsImageNames){
			Texture tex = Torteza.Resource.ResourceManager.LoadLocalImage("Atlas/Download/DownloadTips/" + name);
			TipsImage[i] = tex;
			i++;
		}
	}
	
	/// <summary>
	/// シーン開始.
	/// </summary>
	public override void StartScene()
	{
		base.StartScene();

        // An unrecognised stored value matches no case and leaves state at Start, so no download
        // begins.
        int type = OmPlayerPrefs.GetInt(KEY_TYPE_DOWNLOAD_TYPE, 0, true);
        switch (type) {
            case 0:
                // 保存データなし.
                pageGameObjs[PAGE_SELECT_TYPE].SetActive(true);
                pageGameObjs[PAGE_DOWNLOAD].SetActive(false);
                state = State.WaitDownloadType;
                break;
            case 1:
                // 保存データあり: baseファイル.
                isFullPack = false;
                state = State.StartDownload;
                break;
            case 2:
                // 保存データあり: full.
                isFullPack = true;
                state = State.StartDownload;
                break;

            default:
                break;
        }
		Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_02);
		
	}

    /// <summary>
    /// シーン破棄.
    /// </summary>
    public override void DestroyScene()
	{
		base.DestroyScene();
	}

    /// <summary>
    /// Bakkキーが押されたとき.
    /// </summary>
    public override void OnBackKey()
	{
	}
	

	public void OnSelectedFullBack()
	{
		// Saved at once so later launches skip the choice and go straight to the full pack.
		OmPlayerPrefs.SetInt(KEY_TYPE_DOWNLOAD_TYPE, 2, true);
		OmPlayerPrefs.Save();
		isFullPack = true;
		state = State.StartDownload;
	}
	
	public void OnSelectedBasePack()
	{
		OmPlayerPrefs.SetInt(KEY_TYPE_DOWNLOAD_TYPE, 1, true);
		OmPlayerPrefs.Save();
		isFullPack = false;
		state = State.StartDownload;
	}

	private void ChangeLobby()
	{
	}
	
	void Update ()
	{
		switch (state) {
		case State.Start:
			// nothing.
			break;

        case State.SelectDownloadType:
            break;

            case State.WaitDownloadType:
            break;


        case State.StartDownload:
            // ダウンロード開始.
            pageGameObjs[PAGE_SELECT_TYPE].SetActive(false);
            pageGameObjs[PAGE_DOWNLOAD].SetActive(true);
			// The bar starts only once no fade is playing; until then this case repeats every
			// frame with the download page already shown.
			if (!GameManager.IsPlayingFade()) {
				if (downloadBar != null) {
					// ダウンロード中.
					downloadBar.StartDownload(this.isFullPack);
				}
				this.state = State.WaitDownloading;
			}
            break;

        case State.WaitDownloading:
            // ダウンロード中.
            if (downloadBar.IsError()) {
                state = State.ErrorOpen;
            } else if (!downloadBar.IsPlaying()) {
                // ダウンロード終了.
                if (Torteza.Resource.ResourceManager.IsUsedCacheAssetBundle()) {
					// With cache asset bundles in use, the indicator covers the reload of the
					// cached loaders, and the params table is loaded only after that finishes in
					// WaitReloadCache.
					GameManager.OpenIndicator();
                    Torteza.Resource.ResourceManager.ReloadCacheResourceLoaders();
                    state = State.WaitReloadCache;
                } else {
                    OmGlobalValues.GetInstance().LoadParamsTable();
                    state = State.WaitReloadTable;
                }
            }
            break;

        case State.WaitReloadCache:
            // キャッシュファイルのリロード.
            if (Torteza.Resource.ResourceManager.IsDone()) {
				GameManager.CloseIndicator();
				// Sound settings are reloaded after the cache reload and before the params table.
				Sound.GetInstance().ReloadSettingSound();
                OmGlobalValues.GetInstance().LoadParamsTable();
                state = State.WaitReloadTable;
            }
            break;

        case State.WaitReloadTable:
            if (OmGlobalValues.GetInstance().IsDoneParamsTable()) {
                // Routes by the saved tutorial step: steps 400 and 500 lead to the same scene, as
                // do 600 and 700, and any unlisted step falls back to the lobby.
                bool isTutorial = OmGlobalValues.GetInstance().IsPlayingTutorial();
                if (!isTutorial) {
                    // ロビーへ.
                    GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.BlackOut, 0.5f, 0f, true);
                    state = State.End;
                } else {
                    // チュートリアルの続きへ.
                    int step = OmGlobalValues.GetInstance().GetTutorialStep();
                    switch (step) {
                    case 1:
                        GameManager.ChangeScene(GameManager.Scene.TutorialPrologue, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
                        break;
                    case 100:
                    case 200:
                        GameManager.ChangeScene(GameManager.Scene.MultiBattleTutorial, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
                        break;
                    case 300:
                        GameManager.ChangeScene(GameManager.Scene.MultiBattleResultTutorial, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
                        break;
                    case 400:
                        GameManager.ChangeScene(GameManager.Scene.ChangeGenerationTutorial1, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
                        break;
                    case 500:
                        GameManager.ChangeScene(GameManager.Scene.ChangeGenerationTutorial1, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
                        break;
                    case 600:
                        GameManager.ChangeScene(GameManager.Scene.AvatarTutorial, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
                        break;
                    case 700:
                        GameManager.ChangeScene(GameManager.Scene.AvatarTutorial, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
                        break;
                    case 800:
                        GameManager.ChangeScene(GameManager.Scene.ChangeGenerationTutorial2, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
                        break;
                    default:
                        GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.BlackOut, 0.5f, 0f, true);
                        break;
                    }
                    state = State.End;
                }
            }
            break;

		case State.ErrorOpen:
            OpenDownloadError();
            // The dialog is opened once; ErrorPlaying then does nothing, so the scene stays here.
            state = State.ErrorPlaying;
            break;

		case State.ErrorPlaying:
            break;

		case State.End:
		default:
			// nothing.
			break;
		}
		
	}
	
	/// <summary>
	/// エラーダイアログを開く.
	/// </summary>
	private void OpenDownloadError()
	{
	
		Dictionary<string, object> param = new Dictionary<string, object>();
		// The dialog shows the localized download-failure text.
		param.Add("error_msg", Torteza.Localize.GetWord("error_message_file_download", null));
		Belredor.Gui.OmErrorDialogManager.Open(404, param);
	}
	
	public void OnRightButton()
	{
		// The children are called before tipsMoveFlag is set, because the dot and text handlers
		// ignore input once it is true; the image component then keeps the flag set until its
		// slide finishes.
		downloadTipsImage.OnImageRightButton();
		downloadTipsDot.OnDotRightButton();
		downloadTipsText.OnTextRightButton();
		tipsMoveFlag = true;
	}
	public void OnLeftButton()
	{
		downloadTipsImage.OnImageLeftButton();
		downloadTipsDot.OnDotLeftButton();
		downloadTipsText.OnTextLeftButton();
		tipsMoveFlag = true;
	}
}
