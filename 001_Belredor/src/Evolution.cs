/// <summary>
/// Holds equipmetId, evolutedEquipmentId, gameMoney and four booster id and count pairs as numbered
/// fields rather than a collection.
/// </summary>
public class Evolution
{
	public int equipmetId;

	public int gameMoney;

	public int evolutedEquipmentId;

	public int boosterId_1;

	public int boosterCnt_1;

	public int boosterId_2;

	public int boosterCnt_2;

	public int boosterId_3;

	public int boosterCnt_3;

	public int boosterId_4;

	public int boosterCnt_4;
}
