/*
 * Shows the skill that was decided. Boot maps selectedSkill to the my, fiance or new skill id,
 * writes the name into a localized format string and picks a Spine animation from the same id
 * blocks as the attribute icons. It also routes the animation's Spine events to GameManager's
 * sound handler. Both Next and the back key move the scene to the Shikiban page.
 */
using UnityEngine;
using Torteza;

public class SkillResult : MonoBehaviour
{
	private SceneChangeGeneration changeGeneration;

	[SerializeField] private UILabel skillNameLabel;
	[SerializeField] private Spine.Unity.SkeletonAnimation skillAnimation;


	public void Boot(SceneChangeGeneration _scene)
	{
		changeGeneration = _scene;
		//スキル表示
		int skillId = 0;

		// A value outside 1–3 leaves skillId at 0, so the name falls back to the localized word
		// and the animation name is the bare prefix.
		switch(changeGeneration.selectedSkill){
		case 1:
			skillId = changeGeneration.mySkillId;
			break;
		case 2:
			skillId = changeGeneration.fianceSkillId;
			break;
		case 3:
			skillId = changeGeneration.newSkillId;
			break;
			
		default : break;

		}

		string skillName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.PersonAbility, skillId.ToString());
		if (string.IsNullOrEmpty(skillName))
		{
			skillName = Localize.GetWord("change_generation_confirm_skill_name");
		}
		// The decide string takes the skill name as its format argument.
		skillNameLabel.text = string.Format(Localize.GetWord("change_generation_skill_decide"), skillName);

		//アニメーションも変更 
		skillAnimation.AnimationName = GetNewSkillAttributeAnimationName(skillId);
		
		Spine.AnimationState.EventDelegate OnSpineEventSound = GameManager.OnSpineEventSound;
		// Spine events from this animation play sounds through GameManager.
		skillAnimation.state.Event += OnSpineEventSound;


	}

	/// <summary>
	/// 属性IDから新しいアニメーションの名前を取ってくる。
	/// </summary>
	/// <returns>The new skill attribute animation name.</returns>
	/// <param name="id">Identifier.</param>
	private string GetNewSkillAttributeAnimationName(int id)
	{
		// Uses the same block mapping as the confirm screen; for example, 24 gives
		// "attribute_skill_wood_rare", and 41 gives "attribute_skill_none".
		string animationName = "attribute_skill_";

		if(id >= 1 && id <= 8)
		{
			animationName += "fire";
			if(id == 7 || id == 8)
			{
				animationName += "_rare";
			}
		}
		
		if(id >= 9 && id <= 16)
		{
			animationName += "water";
			if(id == 15 || id == 16)
			{
				animationName += "_rare";
			}
		}
		
		if(id >= 17 && id <= 24)
		{
			animationName += "wood";
			if(id == 23 || id == 24)
			{
				animationName += "_rare";
			}
		}
		
		if(id >= 25 && id <= 32)
		{
			animationName += "metal";
			if(id == 31 || id == 32)
			{
				animationName += "_rare";
			}
		}
		
		if(id >= 33 && id <= 40)
		{
			animationName += "earth";
			if(id == 39 || id == 40)
			{
				animationName += "_rare";
			}
		}
		
		if(id == 41 || id == 42)
		{
			animationName += "none";
		}

		return animationName;
	}

	public void OnNextScene()
	{
		changeGeneration.ChangePage(SceneChangeGeneration.Page.Shikiban);
	}
	
	public void CallBackKey()
	{
		// The back key advances to the Shikiban page instead of going back.
		OnNextScene();
	}
}
