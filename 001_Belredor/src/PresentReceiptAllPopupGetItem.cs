/*
 * Fills one receive-all row with an item name and count; GetItemName is public so the list can
 * measure its wrapped height.
 */
using UnityEngine;

public class PresentReceiptAllPopupGetItem : MonoBehaviour
{

	public UILabel GetItemName;        // 受け取ったアイテム名
	[SerializeField]
	private UILabel GetItemNumber;      // 受け取ったアイテムの個数

	public void Init(int itemType, int itemID, int itemCnt)
	{
		GetItemName.text = OmGlobalValues.GetInstance().GetParamNameById((OmGlobalValues.ParamType)itemType, itemID.ToString());
		GetItemNumber.text = "×" + itemCnt.ToString();
	}
}
