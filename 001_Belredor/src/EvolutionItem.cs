/// <summary>
/// Three integer fields, id, count and max, and nothing checks count against max.
/// </summary>
public class EvolutionItem
{
	public int id;

	public int count;

	public int max;
}
