/*
 * Fills one row of the received-present history from the ReceivedList entry at the given index,
 * showing the icon, count, item name, date and message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PresentHistoryItem : MonoBehaviour
{

	[SerializeField]
	private PresentBox PreBox;
	[SerializeField]
	private GameObject ItemIcon;     // アイテムのアイコン
	[SerializeField]
	private UILabel PointLabel;     // 個数
	[SerializeField]
	private UILabel Name;           // アイテム名
	[SerializeField]
	private UILabel Day;            // 受け取り日
	[SerializeField]
	private UILabel Comment;        // プレゼントコメント
    private OmIconTextureAttach textureAttach;

	/// <summary>
	/// The index must be valid for ReceivedList, because every field reads that entry directly.
	/// </summary>
	public void Init(int ReceivedListNumber)
	{
        textureAttach = ItemIcon.GetComponent<OmIconTextureAttach>();
        if (textureAttach != null)
        {
            // Same keys as in PresentBoxItem, so the icon loader sees the same dictionary shape
            // for history rows.
            System.Collections.IDictionary data = new System.Collections.Generic.Dictionary<string, object>();
            data.Add("item_type", PreBox.PresentData.ReceivedList[ReceivedListNumber].itemType);
            data.Add("item_id", PreBox.PresentData.ReceivedList[ReceivedListNumber].itemID);
            data.Add("mng_id", PreBox.PresentData.ReceivedList[ReceivedListNumber].mngID);
            data.Add("avatar_category", PreBox.PresentData.ReceivedList[ReceivedListNumber].avatarCategory);
            data.Add("rarity", PreBox.PresentData.ReceivedList[ReceivedListNumber].rarity);
            data.Add("gender", (int)(OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex));
            textureAttach.Load(data, null);
        }
		PointLabel.text = "×" + PreBox.PresentData.ReceivedList[ReceivedListNumber].cnt.ToString();

		Name.text = OmGlobalValues.GetInstance()
			  .GetParamNameById(
					(OmGlobalValues.ParamType)PreBox.PresentData.ReceivedList[ReceivedListNumber].itemType,
					PreBox.PresentData.ReceivedList[ReceivedListNumber].itemID.ToString()
					);
		// createdAt and message are assigned to the labels as they are, with no ToString call.
		Day.text = PreBox.PresentData.ReceivedList[ReceivedListNumber].createdAt;
		Comment.text = PreBox.PresentData.ReceivedList[ReceivedListNumber].message;
	}

}
