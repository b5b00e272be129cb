/*
 * Fills an ability level-up dialog from one AbilityObject, and hands showing, closing and back-key
 * handling to the serialized OmModalDialog. The icon and name come from the object's current
 * state. The before and after columns read its oldData and nowData snapshots, so both must be set
 * before Open is called.
 */
using UnityEngine;

class AbilityLevelUpPopup : MonoBehaviour
{
	[SerializeField]
	OmModalDialog dialog;

	[SerializeField]
	UISprite        m_AbilityIcon;
	[SerializeField]
	UILabel         m_AbilityName;
	[SerializeField]
	UILabel         m_BeforeLevel;
	[SerializeField]
	UILabel         m_BeforeUpPt;
	[SerializeField]
	UILabel         m_AfterLevel;
	[SerializeField]
	UILabel         m_AfterUpPt;

	internal bool isBackKey()
	{
		return dialog.isBackKey();
	}

	internal void Close(System.Action endDelegate)
	{
		dialog.Close(endDelegate);
	}

	// @param	abilityObject : アビリティOBJ
	internal void Open(AbilityObject abilityObject)
	{
		//新しいレベルから取得
		m_AbilityIcon.spriteName    = abilityObject.getIconName();
		m_AbilityName.text          = abilityObject.getAbilityName();

		//古いデータから表示
		m_BeforeLevel.text  = "Lv." + abilityObject.oldData.userLv.ToString();
		m_BeforeUpPt.text   = "+" + abilityObject.oldData.userStatusPoint.ToString() ;

		//新しいデータから表示
		m_AfterLevel.text   = "Lv." + abilityObject.nowData.userLv.ToString();
		m_AfterUpPt.text    = "+" + abilityObject.nowData.userStatusPoint.ToString();

		// The contents are assigned before OpenDefault, so the dialog appears already filled.
		dialog.OpenDefault(null, null, null, true);
    }
}
