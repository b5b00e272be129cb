/// <summary>
/// Flat, mutable record of one equipment entry, with no methods. It holds integer stats (atk, def,
/// m_atk, m_def, hp, totalPower), level and exp values, float skill ranks, flags such as isLocked
/// and isSalable, several integer ids, two manage id strings and a createdAt string that is never
/// parsed. The class enforces no relation between level and maxLevel or between skillRank and
/// maxSkillRank.
/// </summary>
public class EquipmentDetail
{
    public int id;

    public int sortId;

    public int atk;

    public int def;

    public int m_atk;

    public int m_def;

    public int hp;

    public int totalPower;

    public int level;

    public int maxLevel;

    public int exp;

    public int expForBuildup;

    public bool isLocked;

    public float skillRank;

    public float maxSkillRank;

    public int price;

    public int rarity;

    public int equipmentType;

    public bool equipedMainView;

    public int weaponType;

    public int motionType;

    public int equipmentId;

    public int attribute;

    public bool isSalable;

    public int burstSkill;

    public int equipmentSkill;

    public int passiveAbility1;

    public int passiveAbility2;

    public bool isCommonDesign;

    public string manageId_man;

    public string manageId_woman;

    public int equippedType;

    public int evolutedCount;

    public int guardianId;

    public string createdAt;
}
