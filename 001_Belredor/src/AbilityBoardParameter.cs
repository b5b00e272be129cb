/// <summary>
/// Holds five integer stat values, atk, def, mAtk, mDef and hp, as plain public fields.
/// </summary>
public class AbilityBoardParameter
{
    public int atk;
    public int def;
    public int mAtk;
    public int mDef;
    public int hp;
}
