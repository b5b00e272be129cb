/*
 * Boots the app and runs per-frame polling jobs. InitializeSystem loads the "Main" scene
 * additively when no instance exists and stores flags that Awake passes to GameManager. Awake runs
 * device, system and game setup, then player, resource and game-manager setup. Jobs sit in two
 * static Func<bool> multicast delegates: Update runs Processes and LateUpdate runs ProcessesLate,
 * and each job that returns true is removed. Pause and quit events reach PlayerInfo.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using Torteza;
using Torteza.Net;
using Torteza.Resource;

public class Main : MonoBehaviour
{
	public const int BASE_SCREEN_WIDTH = 640;
	public const int BASE_SCREEN_HEIGHT = 1136;

	private const string KEY_APP_UPDATED = "app_updated";

	//	毎フレーム処理すべきものを登録しておく
	//	処理が完了するとそのメソッドは登録から外れる
	private static System.Func<bool> Processes;
	/// <summary>
	/// Registered jobs stay until they return true; DeleteProceses removes only from Processes,
	/// never from this list.
	/// </summary>
	private static System.Func<bool> ProcessesLate;

	static Main instance = null;
	/// <summary>
	/// Stays true when the scene is opened directly and becomes false when InitializeSystem loads
	/// it.
	/// </summary>
	static bool isFromMainScene = true;
	static bool isAutoLogin;

	//戻り　シーン読み込み中
	public static bool InitializeSystem(bool _isAutoLogin=true)
	{
		// Awake sets instance, so calls after the scene is up return false and load nothing.
		if(instance == null){
			isFromMainScene = false;
			isAutoLogin = _isAutoLogin;
			//	初期化する
			SceneManager.LoadScene("Main" , LoadSceneMode.Additive );
			return true;
		}

		return false;
	}

	// 毎フレーム呼び出す処理の登録
	public static void RegistProceses(System.Func<bool> process)
	{
		Processes += process;
	}

	// 遅延し毎フレーム呼び出す処理の登録
	public static void RegistProcesesLate(System.Func<bool> process)
	{
		ProcessesLate += process;
	}

	public static void DeleteProceses(System.Func<bool> process)
	{
		try
		{
			// Removes one occurrence; a delegate that is not registered leaves the list unchanged.
			Processes -= process;
		}
		catch (Exception) {}
	}

	// 通常更新
	void ExecProcessList()
	{
		if (Processes == null)
		{
			return;
		}

		// The snapshot lets jobs register or remove delegates while the loop runs. Removal waits
		// until every job has run once this frame, and a delegate registered twice loses one copy
		// per true result.
		System.Delegate[] tmpList = Processes.GetInvocationList();
		List<System.Func<bool>> doneList = new List<System.Func<bool>>();
		foreach (System.Func<bool> func in tmpList)
		{
			if (func())
			{
				doneList.Add(func);
			}
		}

		foreach (System.Func<bool> func in doneList)
		{
			Processes -= func;
		}
	}

	// 遅延更新
	void ExecLateProcessList()
	{
		if (ProcessesLate == null)
		{
			return;
		}

		System.Delegate[] tmpList = ProcessesLate.GetInvocationList();
		List<System.Func<bool>> doneList = new List<System.Func<bool>>();
		foreach (System.Func<bool> func in tmpList)
		{
			if (func())
			{
				doneList.Add(func);
			}
		}

		foreach (System.Func<bool> func in doneList)
		{
			ProcessesLate -= func;
		}
	}

	void Awake()
	{
		Screen.fullScreen = false;
		// Set before any setup so that later InitializeSystem calls see an existing instance.
		instance = this;

		Initialize.InitDevices();
		Initialize.InitSystems();
		Initialize.InitGame();

		LocalPushRegister.deleteBadge();
		Belredor.PlayerInfo.Initialize();

		ResourceManager.Initialize();

		// ゲーム内で初期化
		GameManager.Initilize(isFromMainScene ,isAutoLogin);
	}

	void Start()
	{
		//アドコールSDKを使用してゲーム開始を通知する
		AdvertiseCall advertise = new AdvertiseCall();
        StartCoroutine(advertise.StartAds());
    }
    void Update()
	{
		ExecProcessList();
	}

	void LateUpdate()
	{
		ExecLateProcessList();
	}

	void OnApplicationPause(bool pause)
	{
		// Resuming clears the badge before PlayerInfo becomes active again.
		if (pause == true)
		{
			// ポーズ開始時
			Belredor.PlayerInfo.Pause();
		}
		else
		{
			// ポーズ復帰時
			LocalPushRegister.deleteBadge();
			Belredor.PlayerInfo.Active();
		}
	}

	void OnApplicationQuit()
	{
		// Quitting takes the same path as pausing.
		Belredor.PlayerInfo.Pause();
	}

	// バージョンアップ後、一度だけ呼ばれる
	void CheckUpdatedAppVersion()
	{
		string lastVersion = OmPlayerPrefs.GetString(KEY_APP_UPDATED, "1.9.0", true);
        string currentVersion = "1.0.1";

        Version lastUpdateVersion = new Version(lastVersion);
        Version currentUpdateVersion = new Version(currentVersion);

        // The GameManager hook runs only when the stored version is lower than the current one.
        // The current version is then saved, so the hook fires once per upgrade.
        int result = lastUpdateVersion.CompareTo(currentUpdateVersion);

		if(result < 0)
		{
			GameManager.OnUpdatedApplication( lastUpdateVersion );
			// 今回のバージョンセット
			OmPlayerPrefs.SetString(KEY_APP_UPDATED, currentVersion, true);
			OmPlayerPrefs.Save();
		}
	}
}
