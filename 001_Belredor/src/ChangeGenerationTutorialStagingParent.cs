/*
 * Plays the parents' birth animation once both parent faces have loaded. Boot picks each face from
 * the scene's parent data, falling back to a default series when the data is missing. It then
 * freezes all three skeletons and opens the loading indicator. Update polls ProcessAvatarLoad each
 * frame until both attachments report done, then resumes playback, shows the meshes and closes the
 * indicator. LateUpdate keeps the background skeleton invalid while the wait lasts. The
 * animation's end, the skip button or the back key, the last only after loading, move the scene to
 * the baby page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;

/// <summary>
/// 親の誕生演出
/// </summary>

public class ChangeGenerationTutorialStagingParent : MonoBehaviour {
	private SceneChangeGenerationTutorial1 scene;

	[SerializeField] Spine.Unity.SkeletonAnimation bgSkeletonRenderer;
	[SerializeField] Spine.Unity.SkeletonAnimation manSkeletonRenderer;
	[SerializeField] Spine.Unity.SkeletonAnimation womanSkeletonRenderer;

	private Belredor.Avatar.AvatarSkeletonAttach manAvatarAttach;
	private Belredor.Avatar.AvatarSkeletonAttach womanAvatarAttach;
	private MeshRenderer manRenderer;
	private MeshRenderer womanRenderer;

	private bool animationPlayed;
	private bool isWaitAvatar = true;

	/// <summary>
	/// Parent record from the scene, read for a "my_avatar" sub-dictionary (man) and a
	/// "fiance_avatar" sub-dictionary (woman). A null record or a missing key makes that parent use
	/// the fixed default series instead.
	/// </summary>
	private IDictionary parentAvatarData;

	public void Boot(SceneChangeGenerationTutorial1 _scene) {
		scene = _scene;

		parentAvatarData = scene.GetParentUserData();

		//各アニメーション終了時に呼ばれイベント
		Spine.AnimationState.StartEndDelegate spineEndCallback = OnEndAnimation;
		Spine.AnimationState.EventDelegate spineEventCallback = GameManager.OnSpineEventSound;
		bgSkeletonRenderer.state.End += spineEndCallback;
		// The background is frozen at timeScale 0, so it cannot advance or raise its End handler
		// before ProcessAvatarLoad releases it.
		bgSkeletonRenderer.timeScale = 0;
		bgSkeletonRenderer.state.Event += spineEventCallback;
		manSkeletonRenderer.state.Event += spineEventCallback;
		womanSkeletonRenderer.state.Event += spineEventCallback;

		manAvatarAttach = manSkeletonRenderer.GetComponent<Belredor.Avatar.AvatarSkeletonAttach>();
		manRenderer = manSkeletonRenderer.GetComponent<MeshRenderer>();
		if(manAvatarAttach != null) {
			// 親の情報が存在しない場合はデフォルト情報を使用
			if(parentAvatarData == null || !parentAvatarData.Contains("my_avatar")) {
				// The default face is built from a fresh PlayerData with only the sex and a fixed
				// series key set.
				Belredor.Data.PlayerData playerDataMan = new Belredor.Data.PlayerData();
				playerDataMan.Sex = Belredor.Data.PlayerData.PlayerSex.Man;
				playerDataMan.LoadAvatarSeries("j00001");
				manAvatarAttach.AttachFace(playerDataMan.avatarInfo);
			}
			else {
				IDictionary playerDataMan = (parentAvatarData["my_avatar"]) as IDictionary;

				Belredor.Data.PlayerData playerData = new Belredor.Data.PlayerData();
				playerData.Parse(playerDataMan);
				manAvatarAttach.AttachFace(playerData.avatarInfo);
			}
			// Held still until both faces are ready, so the man and the woman start in step with
			// the background.
			manSkeletonRenderer.timeScale = 0;
			isWaitAvatar = true;
		}
		womanAvatarAttach = womanSkeletonRenderer.GetComponent<Belredor.Avatar.AvatarSkeletonAttach>();
		womanRenderer = womanSkeletonRenderer.GetComponent<MeshRenderer>();
		if(womanAvatarAttach != null) {
			// 親の情報が存在しない場合はデフォルト情報を使用
			if(parentAvatarData == null || !parentAvatarData.Contains("fiance_avatar")) {
				Belredor.Data.PlayerData playerDataWoman = new Belredor.Data.PlayerData();
				playerDataWoman.Sex = Belredor.Data.PlayerData.PlayerSex.Woman;
				playerDataWoman.LoadAvatarSeries("j00001");
				womanAvatarAttach.AttachFace(playerDataWoman.avatarInfo);
			}
			else {
				IDictionary playerDataWoman = (parentAvatarData["fiance_avatar"]) as IDictionary;

				Belredor.Data.PlayerData playerData = new Belredor.Data.PlayerData();
				playerData.Parse(playerDataWoman);
				womanAvatarAttach.AttachFace(playerData.avatarInfo);
			}
			womanSkeletonRenderer.timeScale = 0;
			isWaitAvatar = true;
		}
		if(isWaitAvatar) {
			// Closed again by ProcessAvatarLoad once both attachments are done.
			GameManager.OpenIndicator();
		}
	}


	private void OnEndAnimation(Spine.AnimationState state, int trackIndex) {
		scene.ChangePage(SceneChangeGenerationTutorial1.Page.StagingBaby);
	}

	public void OnSkipButton() {
		scene.ChangePage(SceneChangeGenerationTutorial1.Page.StagingBaby);
	}

	private void ProcessAvatarLoad() {
		// Nothing resumes until both attachments are done. If one is still loading, this check
		// repeats on the next Update.
		if(manAvatarAttach.IsDone() && womanAvatarAttach.IsDone()) {
            // valid is set back to true here because LateUpdate clears it on every frame of the
            // wait.
            bgSkeletonRenderer.valid = true;
			manSkeletonRenderer.timeScale = 1;
            manSkeletonRenderer.valid = true;
			womanSkeletonRenderer.timeScale = 1;
            womanSkeletonRenderer.valid = true;
			bgSkeletonRenderer.timeScale = 1;
			manRenderer.enabled = true;
			womanRenderer.enabled = true;
			isWaitAvatar = false;
			// Setting isWaitAvatar to false stops both the Update polling and the LateUpdate
			// clearing. animationPlayed opens the back key.
			animationPlayed = true;
			GameManager.CloseIndicator();
		}
	}

	void Start() {
        if(isWaitAvatar) {
			// The meshes stay hidden until ProcessAvatarLoad enables them, so no face shows while
			// it is half attached.
			manRenderer.enabled = false;
			womanRenderer.enabled = false;
		}
    }
	void Update ()
	{
        if(isWaitAvatar) {
			ProcessAvatarLoad();
		}
	}
    //skeltonAnim が遅延させると handleRendererDisabled 例外が発生するので
    //表示未完なアニメーションは LateUpdate() までは非表示にする
    void LateUpdate() {
        if(isWaitAvatar && bgSkeletonRenderer.valid == true) {
           bgSkeletonRenderer.valid = false; 
        } 
    }

    public void CallBackKey()
    {
        // The back key is ignored while the avatars load and only acts once playback has started.
        if (animationPlayed)
            OnSkipButton();
    }
}
