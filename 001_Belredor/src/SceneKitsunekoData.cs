/*
 * Plain data holders for the Kitsuneko screen: fish counts by type, the bonus effects for each
 * rank, shop entries, growth results and extra rewards. SceneKitsunekoRankUp reads the entries
 * with type 1 as the fish count and reads the bonus effects by rank.
 */
using System.Collections.Generic;
using UnityEngine;
using Torteza.Resource;
using MiniJSON;

public class SakanaageInfo{
	public int type;
    public int count;
}

public class VipBonusEffect{
	public int rank;
	public List<VipBonusEffectInfo> effects;
}

public class VipBonusEffectInfo{
	public int type;
	public int value;
	/// <summary>
	/// Used instead of value by effects of type 1 when the effect text is built.
	/// </summary>
	public float valueFloat;
}

public class VipShopList{
	public int addHour ;
	public int chargedCount;
	public string itemName;
	public int shopItemId;
	public int userCount;
}

public class KitsunekoGrowthResult {
	public int evoluteCount;
	public int nextCount;
	public int rank ;
	public List<SakanaageInfo> ageInfo = new List<SakanaageInfo> ();
}

public class ExtraReward {
	public int itemId;
	public int itemType;
	public int itemCount;
}
