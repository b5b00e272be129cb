/// <summary>
/// Carries two integer counts, genCount and subEquipCount, with no logic or validation.
/// </summary>
public class EnableSubEquipGen
{
    public int genCount;

    public int subEquipCount;
}
