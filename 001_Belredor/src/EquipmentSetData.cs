/// <summary>
/// Links an id to a position and a setId through three public integer fields.
/// </summary>
public class EquipmentSetData
{
	public int id;

	public int position;

	public int setId;
}
