/*
 * Groups four lists of integer ids under one guardianId.
 */
using System.Collections.Generic;

public class GuardianEquipIds
{
    public int guardianId;

    /// <summary>
    /// Each list starts empty rather than null, so Add works without setup.
    /// </summary>
    public List<int> weaponIds = new List<int>();

    public List<int> headIds = new List<int>();

    public List<int> topsIds = new List<int>();

    public List<int> bottomsIds = new List<int>();
}
