/*
 * Plain data holders for a gasha: a detail with its play modes and rarity rate lists, and a result
 * with drawn items, extra items and play modes; every class here has only public fields and no
 * methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class GashaDetail {
	public int id;
	public int type;
	public int displayPriority;
	public bool isFever;
	public int feverSecond;
	public string startTime;
	public string endTime;
	public string gashaBannerName;
	public List<GashaPlayMode> playMode;
	public List<GashaRarityRate> rarityRate;
	/// <summary>
	/// Same element type as rarityRate, kept as a separate list.
	/// </summary>
	public List<GashaRarityRate> rarityRateFever;
}

public class GashaPlayMode {
	public int playModeId;
	public int shopItemId;
	public int chargedId;
	public int chargedType;
	public int chargedCount;
	public int playCount;
	public int userCount;
	public bool isPriceDown;
	public string oneTimeToken;
}

public class GashaRarityRate {
	public int rarity;
	public float rate;
	/// <summary>
	/// Stored as an int, unlike the bool flags elsewhere in these classes.
	/// </summary>
	public int isPickup;
}

public class GashaResult {
	public List<GashaResultItem> gashaResultItem;
	public List<GashaResultExtra> gashaResultExtra;
	public bool isErrorMaxCount;
	public bool isTutorialFever;
	/// <summary>
	/// Uses the same GashaPlayMode type that GashaDetail lists.
	/// </summary>
	public List<GashaPlayMode> playMode;
}

public class GashaResultItem {
	public int itemId;
	public int itemType;
	public int level;
	public string manageId;
	public int equipmentType;
	public int rarity;
	public int guardianId;
	public int attribute;
	public int burstSkill;
	public int equipmentSkill;
	public int passiveAbility1;
	public int passiveAbility2;
	public int evolutedCount;
	public int skillRank;
	public bool isNew;
	public bool isStartFever;
}

public class GashaResultExtra {
	public int itemId;
	public int itemType;
	/// <summary>
	/// Carries a quantity, which GashaResultItem has no field for.
	/// </summary>
	public int count;
}
