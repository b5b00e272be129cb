/*
 * Plays the baby-birth animation and moves the scene to its user-setting page. Boot must run first
 * so the scene reference and the Spine handlers are in place; after that, the end of the
 * background animation, the skip button or the back key all lead to the same page change.
 */
using UnityEngine;
using Spine;

/// <summary>
/// 赤ちゃん誕生演出
/// </summary>

public class ChangeGenerationTutorialStagingBaby : MonoBehaviour {
	private SceneChangeGenerationTutorial1 scene;

	[SerializeField] Spine.Unity.SkeletonAnimation bgSkeletonRenderer;

	public void Boot(SceneChangeGenerationTutorial1 _scene) {
		scene = _scene;
		//各アニメーション終了時に呼ばれイベント
		Spine.AnimationState.StartEndDelegate spineEndCallback = OnEndAnimation;
		Spine.AnimationState.EventDelegate spineEventCallback = GameManager.OnSpineEventSound;

		bgSkeletonRenderer.state.End += spineEndCallback;
		bgSkeletonRenderer.state.Event += spineEventCallback;
	}

	private void OnEndAnimation(Spine.AnimationState state, int trackIndex) {
			// The End delegate fires for any track's animation end on the background skeleton, so
			// the first one to finish ends this page.
			scene.ChangePage(SceneChangeGenerationTutorial1.Page.UserSetting);
	}

	public void OnSkipButton() {
		scene.ChangePage(SceneChangeGenerationTutorial1.Page.UserSetting);
	}
    public void CallBackKey()
    {
        OnSkipButton();
    }


}
