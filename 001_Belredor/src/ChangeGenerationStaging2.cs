/*
 * Plays the second staging animation, showing the new-generation avatar for the gender chosen
 * earlier. Boot freezes all four skeletons, starts BGM ID_05 and runs Create. Create first builds
 * the avatar in MakeNewGenAvatar and waits for its attach to finish. It then unfreezes the baby,
 * the background and whichever new-generation skeleton is still active. The background's End
 * event, the skip button and the back key all move to the Skill page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belredor.Avatar;
using Spine.Unity;
using Spine;

public class ChangeGenerationStaging2 : MonoBehaviour {
	private SceneChangeGeneration ChangeGeneration;

	[SerializeField]
	private SkeletonAnimation bgSkeletonRenderer;

	[SerializeField]
	private SkeletonAnimation babySkeletonRenderer;
	[SerializeField]
	private SkeletonAnimation newGenManSkeletonRenderer;
	[SerializeField]
	private SkeletonAnimation newGenWomanSkeletonRenderer;
	private AvatarSkeletonAttach avatarAttach;
	private MeshRenderer avatarRenderer;

	private MeshRenderer bgRenderer;
	private MeshRenderer babyRenderer;

	private bool isWaitAvatar = false;

	public void Boot(SceneChangeGeneration _scene) {
		ChangeGeneration = _scene;

		bgSkeletonRenderer.timeScale = 0.0f;
		babySkeletonRenderer.timeScale = 0.0f;
		newGenManSkeletonRenderer.timeScale = 0.0f;
		newGenWomanSkeletonRenderer.timeScale = 0.0f;

		Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_05);

		StartCoroutine(Create());
	}

	IEnumerator Create() {
		yield return StartCoroutine(MakeNewGenAvatar());

		// 生成待ち
		while (!avatarAttach.IsDone())
		{
			yield return null;
		}

		babySkeletonRenderer.timeScale = 1.0f;
		bgSkeletonRenderer.timeScale = 1.0f;

		// 親キャラの性別に応じてspineを操作する
		if(newGenManSkeletonRenderer.gameObject.activeSelf){
			newGenManSkeletonRenderer.timeScale = 1.0f;
		} else if(newGenWomanSkeletonRenderer.gameObject.activeSelf){
			newGenWomanSkeletonRenderer.timeScale = 1.0f;
		}

		yield break;
	}

	IEnumerator MakeNewGenAvatar(){
		Spine.AnimationState.StartEndDelegate endDel = new Spine.AnimationState.StartEndDelegate(OnEndAnimation);
		bgSkeletonRenderer.state.End += endDel;

		Spine.AnimationState.EventDelegate eventDel = new Spine.AnimationState.EventDelegate(GameManager.OnSpineEventSound);
		babySkeletonRenderer.state.Event += eventDel;
		newGenManSkeletonRenderer.state.Event += eventDel;
		newGenWomanSkeletonRenderer.state.Event += eventDel;

		// 保存情報の決定
		Belredor.Data.PlayerData plData = new Belredor.Data.PlayerData();
		// selectedGender from the gender page is cast directly to PlayerSex.
		plData.Sex = (Belredor.Data.PlayerData.PlayerSex)ChangeGeneration.selectedGender;
		plData.LoadAvatarSeries("j00001");

		if(ChangeGeneration.newGenAvatar.Count > 0){
			// Categories 5 through 11 are checked. For each one where newGenAvatar holds a part,
			// the series part is removed and the inherited part is added with its manage id and
			// colour. When a category has several entries, Find takes the first.
			int startCategory = 5;
			for(int loop = startCategory; loop < 12; loop++){
				// 引き継ぎパーツの上書き判定
				SceneChangeGeneration.ChangeGenerationNewAvatar parts = ChangeGeneration.newGenAvatar.Find( x => x.category == loop);
				if(parts != null){
					plData.avatarInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)loop);
					plData.avatarInfo.AddCategoryParts((AvatarEquipmentInfo.Category)loop , parts.manageId, parts.colorNum , 0);
				}
			}
		}

		// Only the skeleton for the new avatar's sex stays active, and Create later uses
		// activeSelf to pick which one to unfreeze.
		if (plData.Sex == Belredor.Data.PlayerData.PlayerSex.Man) {
			newGenWomanSkeletonRenderer.gameObject.SetActive (false);
			avatarAttach = newGenManSkeletonRenderer.GetComponent<AvatarSkeletonAttach> ();
			avatarRenderer = newGenManSkeletonRenderer.GetComponent<MeshRenderer> ();
		} else if (plData.Sex == Belredor.Data.PlayerData.PlayerSex.Woman) {
			newGenManSkeletonRenderer.gameObject.SetActive (false);
			avatarAttach = newGenWomanSkeletonRenderer.GetComponent<AvatarSkeletonAttach> ();
			avatarRenderer = newGenWomanSkeletonRenderer.GetComponent<MeshRenderer> ();
		}
		if (avatarAttach != null) {
			avatarAttach.AttachFace (plData.avatarInfo);
			isWaitAvatar = true;
		}
		yield break;
	}

	/// <summary>
	/// Fires when the background track ends. The background runs only after the avatar has finished
	/// loading.
	/// </summary>
	private void  OnEndAnimation(Spine.AnimationState state, int trackIndex){
		ChangeGeneration.ChangePage (SceneChangeGeneration.Page.Skill);
	}
	
	public void OnSkipButton() {
		ChangeGeneration.ChangePage (SceneChangeGeneration.Page.Skill);
	}

	public void CallBackKey() {
		OnSkipButton();
	}
}
