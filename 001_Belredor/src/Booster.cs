/// <summary>
/// Plain record of five integer fields for one booster entry, with no behaviour.
/// </summary>
public class Booster
{
	public int id;

	public int count;

	public int exp;

	public int rarity;

	public int max;
}
