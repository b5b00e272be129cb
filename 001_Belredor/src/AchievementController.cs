using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using System;

/// <summary>
/// Wraps Google Play Games sign-in and achievement calls; every call does nothing until sign-in has
/// succeeded.
/// </summary>
public class AchievementController
{
	public AchievementController ()
	{

	}

	private static AchievementController instance = null;
	public static AchievementController getInstance ()
	{
		if (instance == null) {
			instance = new AchievementController ();
		}
		return instance;
	}
	public static void release ()
	{
		instance = null;
	}

	private bool isUse;

	public bool isFirst = true;

	public bool isSignIn;

	private static Action<bool> signInSuccessAction;
	private static Action<bool> signInFiledAction;


	public void startSignIn () {
		// isUse is never set in this class, so sign-in stays disabled unless it is changed
		// elsewhere.
		if (!isUse) {
			return;
		}
		
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.Build();
		
		PlayGamesPlatform.InitializeInstance(config);

		// Activate the Play Games platform. This will make it the default
		// implementation of Social.Active
		PlayGamesPlatform.DebugLogEnabled = false;
		PlayGamesPlatform.Activate();
		
		// A failed sign-in leaves isSignIn unchanged and is not retried.
		Social.localUser.Authenticate((bool success) => {
			// Sign in successfully finished processing
			if(success) {
				isSignIn = true;
			}
		});
	}

	public void startSignOut() {
		if (isSignIn) {
			// This assumes the active social platform is PlayGamesPlatform, which startSignIn
			// activates.
			PlayGamesPlatform platform = Social.Active as PlayGamesPlatform;
			platform.SignOut ();
			isSignIn = false;
		}
	}
	
	/// <summary>
	/// IDを指定し、進捗を漸次報告する処理を記述します。
	/// </summary>
	public void sendReportProgress(string id, double score) {

		if (isSignIn) {
			Social.ReportProgress(id, score, (bool success) => {
				if(success) {
					// Unlocked of achievement processing
				}
			});
		}
	}

	// 主に進捗の報告
	/// <summary>
	/// サーバとやり取りをする場合.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="step">Step.</param>
	public void sendIncrementAchievement(string id, int step) {
		if (isSignIn) {
			(Social.Active as PlayGamesPlatform).IncrementAchievement(id, step, (bool success) => {
				if (success) {
					// Unlocked of achievement processing
				}
			});
		}
	}
	
	/// <summary>
	/// 実績取得の一覧表示画面へ遷移をします。
	/// </summary>
	public void showAchievementsUI() {
		if (isSignIn) {
			Social.ShowAchievementsUI();
		}
	}
}
