/// <summary>
/// Five achievement identifiers held as compile-time string constants, so each member name stands
/// for one id string.
/// </summary>
public static class GPGSIds
{
    public const string achievement_test5 = "ACHIEVEMENT_TEST5_ID";
    public const string achievement_test1 = "ACHIEVEMENT_TEST1_ID";
    public const string achievement_test2 = "ACHIEVEMENT_TEST2_ID";
    public const string achievement_test3 = "ACHIEVEMENT_TEST3_ID";
    public const string achievement_test4 = "ACHIEVEMENT_TEST4_ID";
}
