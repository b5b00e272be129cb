/*
 * Drives the step-by-step skill part of the generation change. Each Step value indexes both
 * FrontStepList and BackStepList. ChangeStep hides every entry in both lists, shows the pair for
 * the chosen step, records it as nowStep and boots the page component on the back entry with the
 * shared scene object. CallBackKey forwards the back key to the page for nowStep and returns a
 * flag. On SelectSkill the flag is that page's own result, on the other steps it is true, and on
 * any other value it is false.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChangeGenerationSkill : MonoBehaviour 
{
	public enum Step
	{
		SelectSkill,
		SelectItem,
		ConfirmItem,
		ConfirmSkill,
		Result,
		END,
	};

	private SceneChangeGeneration ChangeGeneration;

	//操作対象ページが前方になるか後方になるか
	// 次ページを開く場合は今のページを後方に押すため
	// オブジェクトは書く画面ごとに最上位オブジェクト１個にすること
	[SerializeField] private List<GameObject> FrontStepList;
	/// <summary>
	/// Both lists need an entry for every Step up to Result, in enum order, because ChangeStep
	/// indexes them by the enum value before checking for null. Null entries are skipped.
	/// </summary>
	[SerializeField] private List<GameObject> BackStepList;
	
	private int _useItemId;

	private Step nowStep;

	public int useItemId {
		set{ _useItemId = value; }
		get{ return _useItemId; }
	}

	public void Boot(SceneChangeGeneration _scene) {
		ChangeGeneration = _scene;

		// The flow always begins at SelectSkill.
		ChangeStep (Step.SelectSkill);
	}
	
	//進むとき使用
	public void ChangeStep(Step selectStep)
	{
		//開いている画面を閉じて次の画面に移動する
		//前方のオブジェクト管理
		foreach (GameObject sObj in FrontStepList) {
			if (sObj != null) {
				sObj.SetActive (false);
			}
		}

		//後方のオブジェクト管理
		foreach (GameObject sObj in BackStepList) {
			if (sObj != null) {
				sObj.SetActive (false);
			}
		}


		//表示設定
		if (FrontStepList [(int)selectStep] != null) {
			FrontStepList [(int)selectStep].SetActive (true);
		}
		if (BackStepList [(int)selectStep] != null) {
			BackStepList [(int)selectStep].SetActive (true);
		}

		nowStep = selectStep;
		//画面ごとに必要な情報を引き継ぐためこちらで処理する
		switch(selectStep){
		case Step.SelectSkill:
			SkillSelectSkill pageSelectSkill = BackStepList[(int)Step.SelectSkill].GetComponent<SkillSelectSkill>();
			if (pageSelectSkill != null) {
				pageSelectSkill.Boot (ChangeGeneration);
			}
			break;
		case Step.ConfirmSkill:
			SkillConfirmSkill pageConfirmSkill = BackStepList[(int)Step.ConfirmSkill].GetComponent<SkillConfirmSkill>();
			if (pageConfirmSkill != null) {
				pageConfirmSkill.Boot (ChangeGeneration);
			}
			break;
		case Step.SelectItem:
			SkillSelectItem pageSelectItem = BackStepList[(int)Step.SelectItem].GetComponent<SkillSelectItem>();
			if (pageSelectItem != null) {
				pageSelectItem.Boot (ChangeGeneration);
			}
			break;
		case Step.ConfirmItem:
			SkillConfirmItem pageConfirmItem = BackStepList[(int)Step.ConfirmItem].GetComponent<SkillConfirmItem>();
			if (pageConfirmItem != null) {
				pageConfirmItem.Boot (ChangeGeneration);
			}
			break;
		case Step.Result:
			SkillResult pageResult = BackStepList[(int)Step.Result].GetComponent<SkillResult>();
			if (pageResult != null) {
				pageResult.Boot (ChangeGeneration);
			}
			break;
		}
	}
	
	//戻るときに使用
	public bool CallBackKey()
	{
		bool _isContinue = false;
		switch(nowStep){
		case Step.SelectSkill:
			SkillSelectSkill pageSelectSkill = BackStepList[(int)Step.SelectSkill].GetComponent<SkillSelectSkill>();
			if (pageSelectSkill != null) {
				// The SelectSkill page decides the result; if the component is missing the result
				// stays false.
				if (pageSelectSkill.CallBackKey()) {
					_isContinue = true;
				} else {
					_isContinue = false;
				}
			}
			break;
		case Step.ConfirmSkill:
			SkillConfirmSkill pageConfirmSkill = BackStepList[(int)Step.ConfirmSkill].GetComponent<SkillConfirmSkill>();
			if (pageConfirmSkill != null) {
				pageConfirmSkill.CallBackKey ();
			}
			// For this step and the ones below, the page handles the key and true is returned
			// whatever the page did.
			_isContinue = true;
			break;
		case Step.SelectItem:
			SkillSelectItem pageSelectItem = BackStepList[(int)Step.SelectItem].GetComponent<SkillSelectItem>();
			if (pageSelectItem != null) {
				pageSelectItem.CallBackKey ();
			}
			_isContinue = true;
			break;
		case Step.ConfirmItem:
			SkillConfirmItem pageConfirmItem = BackStepList[(int)Step.ConfirmItem].GetComponent<SkillConfirmItem>();
			if (pageConfirmItem != null) {
				pageConfirmItem.CallBackKey ();
			}
			_isContinue = true;
			break;
		case Step.Result:
			SkillResult pageResult = BackStepList[(int)Step.Result].GetComponent<SkillResult>();
			if (pageResult != null) {
				pageResult.CallBackKey ();
			}
			_isContinue = true;
			break;
		// END, or any value outside the enum, reports false.
		default:
			_isContinue = false;
			break;
		}

		return _isContinue;
	}
}
