/// <summary>
/// Pairs a level and a rarity with a needExp integer, as plain public fields.
/// </summary>
public class BuildupExp
{
	public int level;

	public int needExp;

	public int rarity;
}
