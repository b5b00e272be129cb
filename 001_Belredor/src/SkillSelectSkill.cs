/*
 * Shows the player's, the partner's and any new skill as attribute icons with descriptions, and
 * records which one is picked. When newSkillId is nonzero, the first Boot runs a timed reveal
 * coroutine: a wait, a light-up stage, then a shining stage with the new skill and line covers
 * shown. The reveal ends in the End step, unless OnStagingSkip jumps straight to that state. Any
 * later Boot, once step is End, only resets the selection through BootReflesh. Tapping an icon
 * sets changeGeneration.selectedSkill to 1, 2 or 3 and enables the confirm button, which leads to
 * ConfirmSkill.
 */
using UnityEngine;
using System.Collections;

public class SkillSelectSkill : MonoBehaviour {

	private SceneChangeGeneration changeGeneration;

	/// <summary>
	/// This is true exactly when the scene has a nonzero newSkillId. It is recomputed on each Boot
	/// and decides whether the reveal runs and whether the third icon is shown.
	/// </summary>
	private bool addSkillFlag = true;

	enum StagingStep {
		Start = 0,     // 初動
		LightUp,
		Shining,
		Line,
		End,
	}

	[SerializeField] private ChangeGenerationSkill changeSkillStep;
	[SerializeField] private GameObject spineSedaiHikari;
	[SerializeField] private GameObject spineSedaiKirakira;
	[SerializeField] private GameObject bgDark;
	[SerializeField] private GameObject newSkillObject;
	[SerializeField] private UISprite hidenLineCoverR;
	[SerializeField] private UISprite hidenLineCoverL;
	[SerializeField] private UIButton btnConfirm;

	[SerializeField, Header("スキルのアイコン関係")]
	private UISprite iconSprite1;
	[SerializeField] private UISprite iconSprite2;
	[SerializeField] private UISprite iconSprite3;
	[SerializeField] private UISprite iconOffSprite1;
	[SerializeField] private UISprite iconOffSprite2;
	[SerializeField] private UISprite iconOffSprite3;
	[SerializeField] private UISprite iconFrameSprite1;
	[SerializeField] private UISprite iconFrameSprite2;
	[SerializeField] private UISprite iconFrameSprite3;
	[SerializeField, Header("スキルの効果説明文")]
	private UILabel descriptionLabel1;
	[SerializeField] private UILabel descriptionLabel2;
	[SerializeField] private UILabel descriptionLabel3;

	/// <summary>
	/// Each reveal stage waits for its own time: startTime before the light-up, lightUpTime before
	/// the shining, and shiningTime before the End state. With the defaults of 1, 1 and 2 seconds,
	/// the reveal finishes 4 seconds after Boot.
	/// </summary>
	[SerializeField, Header("演出の時間設定")]
	private float startTime = 1.0f;
	[SerializeField] private float lightUpTime = 1.0f;
	[SerializeField] private float shiningTime = 2.0f;
	[SerializeField] private float lineTime = 2.0f;

	private float nowStartTime;
	private float nowLightUpTime;
	private float nowShiningTime;
	private float nowLineTime;
	StagingStep step;
	Coroutine stepCoroutine;

	public void Boot(SceneChangeGeneration _scene) {
		// Only the first scene passed in is kept. Later Boots reuse it.
		if(changeGeneration == null) {
			changeGeneration = _scene;
		}

		// A repeat Boot after the reveal skips the staging and only resets the selection and the
		// icons.
		if(step == StagingStep.End) {
			BootReflesh();
			return;
		}

		btnConfirm.isEnabled = false;
		// The flag must be set before StepProcess starts, because the coroutine exits at once when
		// it is false.
		addSkillFlag = (changeGeneration.newSkillId == 0) ? false : true;
		hidenLineCoverR.gameObject.SetActive(false);
		hidenLineCoverL.gameObject.SetActive(false);
		spineSedaiHikari.SetActive(false);
		spineSedaiKirakira.SetActive(false);
		newSkillObject.SetActive(false);
		if(addSkillFlag) {
			bgDark.SetActive(true);
		}
		else {
			bgDark.SetActive(false);
		}
		SkillIconInfoUpdate();

		//演出無しパターン
		if(changeGeneration.newSkillId == 0) {
			// With no new skill, step goes straight to End. The coroutine below returns
			// immediately, and the next Boot takes the BootReflesh path.
			step = StagingStep.End;
		}

		stepCoroutine = StartCoroutine(StepProcess());
	}

	void BootReflesh() {
		btnConfirm.isEnabled = false;
		// Clearing selectedSkill and turning on all three off-sprites means no icon looks chosen,
		// which matches the disabled confirm button.
		changeGeneration.selectedSkill = 0;
		addSkillFlag = (changeGeneration.newSkillId == 0) ? false : true;
		// The covers and the new-skill object appear only when there is a new skill, mirroring the
		// end of the reveal.
		hidenLineCoverR.gameObject.SetActive(addSkillFlag);
		hidenLineCoverL.gameObject.SetActive(addSkillFlag);
		newSkillObject.SetActive(addSkillFlag);
		spineSedaiHikari.SetActive(false);
		spineSedaiKirakira.SetActive(false);
		bgDark.SetActive(false);
		SkillIconInfoUpdate();
		iconOffSprite1.gameObject.SetActive(true);
		iconOffSprite2.gameObject.SetActive(true);
		iconOffSprite3.gameObject.SetActive(true);
	}

	IEnumerator StepProcess() {
		if(!addSkillFlag || step == StagingStep.End) {
			yield break;
		}

		//数秒待つ
		yield return new WaitForSeconds(startTime);

		//背景トーンダウン
		spineSedaiHikari.SetActive(true);
		spineSedaiKirakira.SetActive(false);
		bgDark.SetActive(true);
		newSkillObject.SetActive(false);
		step = StagingStep.LightUp;
		yield return new WaitForSeconds(lightUpTime);

		//背景きっかしゃの線走らせる
		spineSedaiHikari.SetActive(false);
		spineSedaiKirakira.SetActive(true);
		// The overlay stays active but is set to an alpha of 0.004, which makes it almost fully
		// transparent.
		bgDark.GetComponent<UISprite>().color = new Vector4(1.0f, 1.0f, 1.0f, 0.004f);
		hidenLineCoverR.gameObject.SetActive(true);
		hidenLineCoverL.gameObject.SetActive(true);
		newSkillObject.SetActive(true);
		step = StagingStep.Shining;
		yield return new WaitForSeconds(shiningTime);

		//背景すごいオーラ
		spineSedaiHikari.SetActive(false);
		spineSedaiKirakira.SetActive(false);
		bgDark.GetComponent<UISprite>().color = new Vector4(1.0f, 1.0f, 1.0f, 0.004f);
		hidenLineCoverR.gameObject.SetActive(true);
		hidenLineCoverL.gameObject.SetActive(true);
		newSkillObject.SetActive(true);
		// Reaching End makes the next Boot take the BootReflesh path.
		step = StagingStep.End;
	}

	/// <summary>
	/// アイコン情報の更新
	/// </summary>
	private void SkillIconInfoUpdate() {
		// Each name is completed with GetAttribute's result. An id of 15 gives "water_rare", so
		// the on-sprite becomes "icon_attribute_water_rare".
		string onName = "icon_attribute_{0}";
		string offName = "icon_attribute_{0}_off";
		string iconFrame = "icon_attribute_frame_{0}";

		// 自分
		iconSprite1.spriteName = string.Format(onName, GetAttribute(changeGeneration.mySkillId));
		iconOffSprite1.spriteName = string.Format(offName, GetAttribute(changeGeneration.mySkillId));
		iconFrameSprite1.spriteName = string.Format(iconFrame, GetAttribute(changeGeneration.mySkillId));
		descriptionLabel1.text = GetPersonAbiltyDescription(changeGeneration.mySkillId);

		// 配偶者
		iconSprite2.spriteName = string.Format(onName, GetAttribute(changeGeneration.fianceSkillId));
		iconOffSprite2.spriteName = string.Format(offName, GetAttribute(changeGeneration.fianceSkillId));
		iconFrameSprite2.spriteName = string.Format(iconFrame, GetAttribute(changeGeneration.fianceSkillId));
		descriptionLabel2.text = GetPersonAbiltyDescription(changeGeneration.fianceSkillId);

		// 新能力
		if(changeGeneration.newSkillId != 0) {
			iconSprite3.spriteName = string.Format(onName, GetAttribute(changeGeneration.newSkillId));
			iconOffSprite3.spriteName = string.Format(offName, GetAttribute(changeGeneration.newSkillId));
			iconFrameSprite3.spriteName = string.Format(iconFrame, GetAttribute(changeGeneration.newSkillId));
			descriptionLabel3.text = GetPersonAbiltyDescription(changeGeneration.newSkillId);
		}
	}

	private string GetPersonAbiltyDescription(int skillId) {
		string description = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.PersonAbility, skillId.ToString());

		// A missing description shows as an empty label rather than null.
		if(string.IsNullOrEmpty(description)) {
			return string.Empty;
		}

		// A line break is put before every half-width and full-width opening parenthesis. "Power
		// up (small)" becomes "Power up " followed by "(small)" on the next line.
		if (description.Contains("("))
			description = description.Replace("(", "\n(");
		if (description.Contains("（"))
			description = description.Replace("（", "\n（");

		return description;
	}

	/// <summary>
	/// Ids come in blocks of eight per element: 1–8 fire, 9–16 water, 17–24 wood, 25–32 metal and
	/// 33–40 earth. The last two ids of each block get "_rare". Ids 41 and 42 give "none", and any
	/// other id, such as 0, gives an empty string.
	/// </summary>
	private string GetAttribute(int id) {
		string attribute = string.Empty;

		//火
		if ((id > 0) && (id < 9))
		{
			attribute += "fire";
			if ((id == 7) || (id == 8))
			{
				attribute += "_rare";
			}
		}
		//水
		if ((id > 8) && (id < 17))
		{
			attribute += "water";
			if ((id == 15) || (id == 16))
			{
				attribute += "_rare";
			}
		}
		//木
		if ((id > 16) && (id < 25))
		{
			attribute += "wood";
			if ((id == 23) || (id == 24))
			{
				attribute += "_rare";
			}
		}
		//金
		if ((id > 24) && (id < 33))
		{
			attribute += "metal";
			if ((id == 31) || (id == 32))
			{
				attribute += "_rare";
			}
		}
		//土
		if ((id > 32) && (id < 41))
		{
			attribute += "earth";
			if ((id == 39) || (id == 40))
			{
				attribute += "_rare";
			}
		}
		// 無し
		if ((id == 41) || (id == 42))
		{
			attribute += "none";
		}

		return attribute;
	}


	/* ********************** 演出　*******************************************************/
	public void OnStagingSkip() {
		// Stopping the coroutine and forcing the final visuals leaves the same state as a full
		// reveal, with the overlay hidden. Setting step to End sends the next Boot to BootReflesh.
		StopCoroutine(stepCoroutine);
		hidenLineCoverR.gameObject.SetActive(true);
		hidenLineCoverL.gameObject.SetActive(true);
		spineSedaiHikari.SetActive(false);
		spineSedaiKirakira.SetActive(false);
		bgDark.SetActive(false);
		newSkillObject.SetActive(true);
		step = StagingStep.End;
	}
	/* ************************************************************************************/
	public void OnPlayerSkillIcon() {
		// The chosen icon's off-sprite is hidden so only that icon shows lit, and the other two
		// are dimmed. selectedSkill 1 means the player's skill, 2 the partner's and 3 the new one.
		changeGeneration.selectedSkill = 1;
        iconOffSprite1.gameObject.SetActive(false);
		iconOffSprite2.gameObject.SetActive(true);
		iconOffSprite3.gameObject.SetActive(true);

		btnConfirm.isEnabled = true;
	}

	public void OnPartnerSkillIcon() {
		changeGeneration.selectedSkill = 2;
		iconOffSprite1.gameObject.SetActive(true);
		iconOffSprite2.gameObject.SetActive(false);
		iconOffSprite3.gameObject.SetActive(true);

		btnConfirm.isEnabled = true;
	}

	public void OnAddSkillIcon() {
		changeGeneration.selectedSkill = 3;
		iconOffSprite1.gameObject.SetActive(true);
		iconOffSprite2.gameObject.SetActive(true);
		iconOffSprite3.gameObject.SetActive(false);

		btnConfirm.isEnabled = true;
	}

	/// <summary>
	/// 属性変化ボタン
	/// </summary>
	public void OnZokuseiHenkou() {
		changeSkillStep.ChangeStep(ChangeGenerationSkill.Step.SelectItem);
	}

	/// <summary>
	/// 確認ボタン
	/// </summary>
	public void OnKakunin() {
		changeSkillStep.ChangeStep(ChangeGenerationSkill.Step.ConfirmSkill);
	}

    public bool CallBackKey()
    {
        // The back key confirms only after an icon has been picked. Otherwise it returns false,
        // leaving the key unhandled.
        if (btnConfirm.isEnabled)
        {
            OnKakunin();
            return true;
        }

        return false;
    }

}
