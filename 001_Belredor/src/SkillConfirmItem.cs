/*
 * Shows the confirmation for using an attribute-change item during the skill step. Boot takes the
 * item id from ChangeSkillStep and loads its icon, or hides the texture when the id is 1 or lower.
 * Yes runs the scene's UseAttributeChangeItem request and then moves to SelectSkill; No and the
 * back key return to SelectItem.
 */
using UnityEngine;
using System.Collections;
using Torteza;
using System.Collections.Generic;

public class SkillConfirmItem : MonoBehaviour
{
	private SceneChangeGeneration changeGeneration;

	[SerializeField] private ChangeGenerationSkill ChangeSkillStep;
	[SerializeField] private UITexture useItemTexture;

	private int itemId = 1;

	public void Boot(SceneChangeGeneration _scene)
	{
		changeGeneration = _scene;

		// The id is 0 when no step component is set, and ids 0 and 1 hide the texture.
		itemId = ChangeSkillStep != null ? ChangeSkillStep.useItemId : 0;
		if (itemId > 1)
		{
			OmIconTextureAttach icon = useItemTexture.GetComponent<OmIconTextureAttach>();
			if (icon != null)
			{
				useItemTexture.mainTexture = null;
				IDictionary param = new System.Collections.Generic.Dictionary<string, object>();
				param.Add("item_type", 10);//必要情報が入っていないことが多いので明示
				param.Add("item_id", itemId);//必要アイテムId
				icon.Load(param);
			}
		}
		else
		{
			useItemTexture.gameObject.SetActive(false);
		}
	}

	public void OnYes()
	{
		StartCoroutine(UseAttributeChangeItem());
	}

	public void OnNo()
	{
		ChangeSkillStep.ChangeStep(ChangeGenerationSkill.Step.SelectItem);
	}

	private IEnumerator UseAttributeChangeItem()
	{
		// Boot must run before Yes, otherwise the coroutine does nothing.
		if (changeGeneration == null)
		{
			yield break;
		}
		//属性変更アイテム使用
		yield return StartCoroutine(changeGeneration.UseAttributeChangeItem(itemId));

		//スキル選択へ
		ChangeSkillStep.ChangeStep(ChangeGenerationSkill.Step.SelectSkill);
	}

	public void CallBackKey()
	{
		OnNo();
	}
}
