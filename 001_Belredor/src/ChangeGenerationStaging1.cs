/*
 * Plays the first staging animation with the father and mother avatars. Boot hooks the
 * background's End event to move on to the Gender page, and routes Spine sound events from all
 * three skeletons to GameManager. It also freezes the skeletons with timeScale 0, stops the BGM,
 * attaches faces and opens the loading indicator. The faces come from myUserData and
 * fianceUserData sorted by sex, or from a default series when either record is missing. Update
 * then polls both attaches each frame. Once both report done, the skeletons are unfrozen and shown
 * and the indicator is closed.
 */
using Belredor.Avatar;
using Belredor.Data;
using Spine.Unity;
using UnityEngine;
using Spine;

public class ChangeGenerationStaging1 : MonoBehaviour {
	private SceneChangeGeneration ChangeGeneration;
	
	[SerializeField]
	private SkeletonAnimation BgSkeletonRenderer;
	[SerializeField]
	private SkeletonAnimation ManSkeletonRenderer;
	[SerializeField]
	private SkeletonAnimation WomanSkeletonRenderer;

	private AvatarSkeletonAttach manAvatarAttach;
	private AvatarSkeletonAttach womanAvatarAttach;
	private MeshRenderer manRenderer;
	private MeshRenderer womanRenderer;
	private PlayerData fatherData;
	private PlayerData motherData;
	/// <summary>
	/// Starts true, so Start hides both renderers and Update polls from the first frame until both
	/// faces are done.
	/// </summary>
	private bool isWaitAvatar = true;

	public void Boot(SceneChangeGeneration _scene) {
		ChangeGeneration = _scene;
		Spine.AnimationState.StartEndDelegate endDel = new Spine.AnimationState.StartEndDelegate(OnEndAnimation);
		BgSkeletonRenderer.state.End += endDel;
		BgSkeletonRenderer.timeScale = 0.0f;
		Sound.GetInstance().StopBGM();

		Spine.AnimationState.EventDelegate eventDel = new Spine.AnimationState.EventDelegate(GameManager.OnSpineEventSound);
		BgSkeletonRenderer.state.Event += eventDel;
		ManSkeletonRenderer.state.Event += eventDel;
		WomanSkeletonRenderer.state.Event += eventDel;

		manAvatarAttach = ManSkeletonRenderer.GetComponent<AvatarSkeletonAttach> ();
		manRenderer = ManSkeletonRenderer.GetComponent<MeshRenderer> ();
		// Both records are needed: if either one is null, both avatars fall back to the default
		// series. The record whose Sex is Man becomes the father and the other becomes the mother.
		if (ChangeGeneration.myUserData != null && ChangeGeneration.fianceUserData != null) {
			PlayerData a = new PlayerData ();
			a.Parse (ChangeGeneration.myUserData);
			PlayerData b = new PlayerData ();
			b.Parse (ChangeGeneration.fianceUserData);
			if (a.Sex == PlayerData.PlayerSex.Man) {
				fatherData = a;
				motherData = b;
			} else {
				motherData = a;
				fatherData = b;
			}
		}
		if (manAvatarAttach != null) {
			if (fatherData == null) {
				PlayerData data = new PlayerData ();
				data.Sex = PlayerData.PlayerSex.Man;
				data.LoadAvatarSeries ("j00001");
				manAvatarAttach.AttachFace (data.avatarInfo);
			} else {
				manAvatarAttach.AttachFace (fatherData.avatarInfo);
			}
			// Frozen so that this figure does not animate before its face parts are attached.
			ManSkeletonRenderer.timeScale = 0.0f;
			isWaitAvatar = true;
		}
		womanAvatarAttach = WomanSkeletonRenderer.GetComponent<AvatarSkeletonAttach> ();
		womanRenderer = WomanSkeletonRenderer.GetComponent<MeshRenderer> ();
		if (womanAvatarAttach != null) {
			if (motherData == null) {
				PlayerData data = new PlayerData ();
				data.Sex = PlayerData.PlayerSex.Woman;
				data.LoadAvatarSeries ("j00001");
				womanAvatarAttach.AttachFace (data.avatarInfo);
			} else {
				womanAvatarAttach.AttachFace (motherData.avatarInfo);
			}
			WomanSkeletonRenderer.timeScale = 0.0f;
			isWaitAvatar = true;
		}

		// Assetの読み込みの可能性が有るので待機画面を開いておく
		if(isWaitAvatar) { GameManager.OpenIndicator(); }
	}
	
	/// <summary>
	/// Fires when the background track ends. The background only starts running once
	/// ProcessAvatarLoad restores its timeScale.
	/// </summary>
	private void  OnEndAnimation(Spine.AnimationState state, int trackIndex){
		ChangeGeneration.ChangePage (SceneChangeGeneration.Page.Gender);
	}

	public void OnSkipButton() {
		ChangeGeneration.ChangePage (SceneChangeGeneration.Page.Gender);
	}

	void ProcessAvatarLoad(){
		// Both attaches are dereferenced here. Nothing changes until both report done.
		if (this.manAvatarAttach.IsDone() && this.womanAvatarAttach.IsDone()) {
			
			this.BgSkeletonRenderer.valid = true;
			this.ManSkeletonRenderer.timeScale = 1.0f;
			this.ManSkeletonRenderer.valid = true;
			this.WomanSkeletonRenderer.timeScale = 1.0f;
			this.WomanSkeletonRenderer.valid = true;

			this.BgSkeletonRenderer.timeScale = 1.0f; //添い遂げるが非表示になるタイミング
			
			this.manRenderer.enabled = true;
			this.womanRenderer.enabled = true;
			isWaitAvatar = false;
			// Closes the indicator that Boot opened.
			GameManager.CloseIndicator();
		}
	}

	void Start(){
		// 待機中なら表示を止める
		if (isWaitAvatar) {
			// These renderers stay off until ProcessAvatarLoad enables them.
			manRenderer.enabled = false;
			womanRenderer.enabled = false;
		}
	}

	void Update () {
		// アバター読み込み中の場合はその対処
		if (isWaitAvatar) {
			this.ProcessAvatarLoad();
		}
	}

	// 多分スパイン更新後にＵＩのレイアウトを行ってしまっている
	// そのため定位置のものが毎フレーム動いている状態
	// 1フレームスパインの更新を行わないこと
	void LateUpdate() {
		// Each waiting frame clears valid on the background skeleton. ProcessAvatarLoad sets it
		// back to true once loading has finished.
		if (isWaitAvatar) {
			if (BgSkeletonRenderer.valid) {
				BgSkeletonRenderer.valid = false;
			}
		}
	}

	public void CallBackKey() {
		OnSkipButton();
	}

}
