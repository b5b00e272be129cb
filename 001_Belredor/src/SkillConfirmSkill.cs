/*
 * Shows the confirmation for the chosen skill. Boot maps selectedSkill (1, 2 or 3) to the my,
 * fiance or new skill id and fills the attribute icon, frame, name and description. Yes runs the
 * scene's ExecChangeGeneration and then moves to the Result step; No and the back key return to
 * SelectSkill.
 */
using System;
using UnityEngine;
using System.Collections;
using Torteza;
using System.Collections.Generic;

public class SkillConfirmSkill : MonoBehaviour
{
	private SceneChangeGeneration changeGeneration;

	[SerializeField] private ChangeGenerationSkill ChangeSkillStep;
	[SerializeField] private UILabel skillNameLabel;
	[SerializeField] private UILabel skillDescriptionLabel;
	[SerializeField] private UISprite skillAttributeIconSpr;
	[SerializeField] private UISprite skillIconFrameSpr;

	public void Boot(SceneChangeGeneration _scene)
	{
		changeGeneration = _scene;

		//スキルのマスタデータ取ってくる
		string skillName = string.Empty;
		int skillId =  0;

		// A value outside 1–3 leaves skillId at 0 and the sprites unchanged, and the name falls
		// back to the localized word.
		switch(changeGeneration.selectedSkill){
		case 1:
			skillAttributeIconSpr.spriteName = GetAttributeIcon(changeGeneration.mySkillId);
			skillIconFrameSpr.spriteName = GetAttributeIconFrame(changeGeneration.mySkillId);
			skillName =  OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.PersonAbility, changeGeneration.mySkillId.ToString());
			skillId = changeGeneration.mySkillId;
			break;
		case 2:
			skillAttributeIconSpr.spriteName = GetAttributeIcon(changeGeneration.fianceSkillId);
			skillIconFrameSpr.spriteName = GetAttributeIconFrame(changeGeneration.fianceSkillId);
			skillName =  OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.PersonAbility, changeGeneration.fianceSkillId.ToString());
			skillId = changeGeneration.fianceSkillId;
			break;
		case 3:
			skillAttributeIconSpr.spriteName = GetAttributeIcon(changeGeneration.newSkillId);
			skillIconFrameSpr.spriteName = GetAttributeIconFrame(changeGeneration.newSkillId);
			skillName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.PersonAbility, changeGeneration.newSkillId.ToString());
			skillId = changeGeneration.newSkillId;
			break;
		default : break;
		}

		if (string.IsNullOrEmpty(skillName))
		{
			skillName = Localize.GetWord("change_generation_confirm_skill_name");
		}
		skillNameLabel.text = skillName;
		// The description is looked up with skillId, which is 0 in the default case.
		skillDescriptionLabel.text = GetPersonAbiltyDescription(skillId);
	}

	/// <summary>
	/// スキルの説明文を取得し、括弧の前で改行する.
	/// </summary>
	/// <returns>The description.</returns>
	/// <param name="skillId">Skill identifier.</param>
	private string GetPersonAbiltyDescription(int skillId)
	{
		string description = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.PersonAbility, skillId.ToString());
		
		if (string.IsNullOrEmpty(description))
		{
			return string.Empty;
		}
		
		// Inserts a newline before each ASCII and full-width opening parenthesis; for example,
		// "A(B)" becomes "A\n(B)".
		if (description.Contains("("))
		{
			description = description.Replace("(","\n(");
		}

		if (description.Contains("（"))
		{
			description = description.Replace("（","\n（");
		}
		
		return description;
	}

	#region 画像管理

	/// <summary>
	/// 属性IDからアイコン画像名を取得する.
	/// </summary>
	/// <returns>The attribute icon.</returns>
	/// <param name="id">Identifier.</param>
	private string GetAttributeIcon(int id)
	{
		// Ids come in blocks of eight: 1–8 fire, 9–16 water, 17–24 wood, 25–32 metal and 33–40
		// earth, with the last two of each block rare; 41–42 map to none. The ranges do not
		// overlap, so at most one name is appended. For example, 15 gives
		// "icon_attribute_water_rare", and 0 or 43 gives the bare prefix.
		string iconName = "icon_attribute_";
		
		
		if(id >= 1 && id <= 8)
		{
			iconName += "fire";
			if(id == 7 || id == 8)
			{
				iconName += "_rare";
			}
		}
		
		if(id >= 9 && id <= 16)
		{
			iconName += "water";
			if(id == 15 || id == 16)
			{
				iconName += "_rare";
			}
		}
		
		if(id >= 17 && id <= 24)
		{
			iconName += "wood";
			if(id == 23 || id == 24)
			{
				iconName += "_rare";
			}
		}
		
		if(id >= 25 && id <= 32)
		{
			iconName += "metal";
			if(id == 31 || id == 32)
			{
				iconName += "_rare";
			}
		}
		
		if(id >= 33 && id <= 40)
		{
			iconName += "earth";
			if(id == 39 || id == 40)
			{
				iconName += "_rare";
			}
		}
		
		if(id == 41 || id == 42)
		{
			iconName += "none";
		}
		
		return iconName;
	}
	/// <summary>
	///  属性IDから属性アイコンのフレームを指定する
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <returns>The attribute icon frame.</returns>
	private string GetAttributeIconFrame(int id)
	{		
		// Uses the same id mapping as GetAttributeIcon and SkillResult's animation name, so a
		// change to the ranges needs all three updated.
		string iconName = "icon_attribute_frame_";
		
		
		if(id >= 1 && id <= 8)
		{
			iconName += "fire";
			if(id == 7 || id == 8)
			{
				iconName += "_rare";
			}
		}
		
		if(id >= 9 && id <= 16)
		{
			iconName += "water";
			if(id == 15 || id == 16)
			{
				iconName += "_rare";
			}
		}
		
		if(id >= 17 && id <= 24)
		{
			iconName += "wood";
			if(id == 23 || id == 24)
			{
				iconName += "_rare";
			}
		}
		
		if(id >= 25 && id <= 32)
		{
			iconName += "metal";
			if(id == 31 || id == 32)
			{
				iconName += "_rare";
			}
		}
		
		if(id >= 33 && id <= 40)
		{
			iconName += "earth";
			if(id == 39 || id == 40)
			{
				iconName += "_rare";
			}
		}
		
		if(id == 41 || id == 42)
		{
			iconName += "none";
		}
		
		return iconName;
	}
	#endregion

	private IEnumerator ExecChangeGeneration()
	{
		//変身バトル通信
		yield return changeGeneration.ExecChangeGeneration();

		//結果へ
		ChangeSkillStep.ChangeStep(ChangeGenerationSkill.Step.Result);
	}

	public void OnYes()
	{
		StartCoroutine(ExecChangeGeneration());
	}

	public void OnNo()
	{
		ChangeSkillStep.ChangeStep(ChangeGenerationSkill.Step.SelectSkill);
	}
	
	public void CallBackKey()
	{
		OnNo();
	}
}
