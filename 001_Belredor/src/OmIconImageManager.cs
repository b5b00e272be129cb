using UnityEngine;
using System.Collections;
using Torteza;
using Torteza.Resource;
using Belredor.Avatar;
using System.Collections.Generic;
using Belredor.Data;


/// <summary>
/// アバター装備アイコン動的生成用ワーカー。
/// </summary>
public class OmIconImageManager
{
	/// <summary>
	/// The type equipment.
	/// </summary>
	public const int TYPE_EQUIPMENT               = 1;

	/// <summary>
	/// The type avatar body.
	/// </summary>
	public const int TYPE_AVATAR_BODY             = 2;

	/// <summary>
	/// The type item.
	/// </summary>
	public const int TYPE_ITEM                    = 3;

	/// <summary>
	/// The type coin.
	/// </summary>
	public const int TYPE_COIN                    = 4;

	/// <summary>
	/// The type game money.
	/// </summary>
	public const int TYPE_GAME_MONEY              = 5;

	/// <summary>
	/// The type ability point.
	/// </summary>
	public const int TYPE_ABILITY_POINT           = 6;

	/// <summary>
	/// The type kitsuneko point.
	/// </summary>
	public const int TYPE_KITSUNEKO_POINT         = 7;

	/// <summary>
	/// The type buildup item.
	/// </summary>
	public const int TYPE_BUILDUP_ITEM            = 8;

	/// <summary>
	/// The type evolution item.
	/// </summary>
	public const int TYPE_EVOLUTION_ITEM          = 9;

	/// <summary>
	/// The type attribute item.
	/// </summary>
	public const int TYPE_ATTRIBUTE_ITEM          = 10;

	/// <summary>
	/// The type random item.
	/// </summary>
	public const int TYPE_RANDOM_ITEM             = 11;

	/// <summary>
	/// The type max stamina.
	/// </summary>
	public const int TYPE_MAX_STAMINA             = 12;
	
	/// <summary>
	/// The type stamp.
	/// </summary>
	public const int TYPE_STAMP					= 13;
	
	private const int AVATAR_ICON_LARGE_SIZE = 300;

	private const string AVATAR_PATH_PREFIX = "avatar/icon";
	private const string ICON_PATH_PREFIX = "item/icon";
	
	/// <summary>
	/// Loads the item async.
	/// </summary>
	/// <returns>The item async.</returns>
	/// <param name="itemInfo">Item info.</param>
	/// <param name="isLargeSize"></param>
	/// <param name="callback">Callback.</param>
	public static AesBaseFileLoader LoadItemAsync(IDictionary itemInfo, bool isLargeSize = false, System.Action<bool, AesBaseFileLoader> callback = null)
	{
		// Without item_type or item_id there is no path to build, so this returns null and the
		// callback is never called.
		if (itemInfo == null || !itemInfo.Contains("item_type") || !itemInfo.Contains("item_id"))
		{
			return null;
		}

		string loadPath = string.Empty;
		
		var itemType = Torteza.JsonAccessor.TryGetValueJ(itemInfo, "item_type", 1);
		var itemId = Torteza.JsonAccessor.TryGetValueJ(itemInfo, "item_id", 1);
		// Missing fields fall back to the defaults given here: type 1, id 1, rarity 1, the Weapon
		// category and the mngId shown.
		var mngId = Torteza.JsonAccessor.TryGetValueJ(itemInfo, "mng_id", "f00001");
		var avatarCategory = Torteza.JsonAccessor.TryGetEnumJ(itemInfo, "avatar_category", AvatarEquipmentInfo.Category.Weapon);
		var rarity = Torteza.JsonAccessor.TryGetValueJ(itemInfo, "rarity", 1);
		string categoryName = string.Empty;

		//set gender
		var gender = Torteza.JsonAccessor.TryGetEnumJ(itemInfo, "gender", PlayerData.PlayerSex.None);
		
		//if gender is null, get gender from PlayerDats
		if(gender == PlayerData.PlayerSex.None)
		{
			// When the item has no gender, the local player's sex is used. This assumes the player
			// data is already loaded, because pd is not checked for null.
			PlayerData pd = OmGlobalValues.GetInstance().GetMyselfPlayerData();
			gender = pd.Sex;
		}
		
		switch ((int)itemType)
		{
		case TYPE_EQUIPMENT: //weapon
			categoryName = AvatarEquipmentInfo.GetCategoryName(avatarCategory);
			loadPath = GetEquipmentPath(avatarCategory, mngId, rarity, gender, isLargeSize);
			break;
		case TYPE_AVATAR_BODY:
			categoryName = AvatarEquipmentInfo.GetCategoryName(avatarCategory);
			loadPath = AVATAR_PATH_PREFIX + "/" + mngId + "/" + categoryName + "_" + mngId + AppConfig.AesAssetBundleExtension;
			break;
		default:
			// Every type other than equipment or avatar body uses the generic icon path. For
			// example, type 3 and id 25 give item/icon/item_3_25_icon plus the extension.
			loadPath = ICON_PATH_PREFIX + "/item_" + itemType + "_" + itemId + "_icon" + AppConfig.AesAssetBundleExtension;
			break;
		}
		// Returns the loader at once, and the callback fires when loading finishes.
		return ResourceManager.LoadAssetFile(loadPath, null, callback, true ,false);
	}
	
	private static string GetEquipmentPath(AvatarEquipmentInfo.Category equipmentCategory, string avatarMngId, int rarity , PlayerData.PlayerSex sex, bool isLargeSize)
	{
		string loadPath = string.Empty;
		string categoryName = string.Empty;
		string genderName = string.Empty;
		string genderFolder = string.Empty;
		
		// Any sex other than Man, including None, uses the woman assets.
		if(sex == PlayerData.PlayerSex.Man)
		{
			genderName = "m";
			genderFolder = "man";
		}
		else
		{
			genderName = "w";
			genderFolder = "woman";
		}
		
		categoryName = AvatarEquipmentInfo.GetCategoryName(equipmentCategory);
		
		//if weapon set prefix to file name
		if(equipmentCategory == AvatarEquipmentInfo.Category.Weapon)
		{
			if(isLargeSize)
			{
				loadPath = AVATAR_PATH_PREFIX + "/" + avatarMngId + "/" + categoryName + "_rarity_" + rarity.ToString() + "_" + AVATAR_ICON_LARGE_SIZE.ToString() + "_"+avatarMngId + AppConfig.AesAssetBundleExtension;
			}
			else
			{
				loadPath = AVATAR_PATH_PREFIX + "/" + avatarMngId + "/" + categoryName + "_rarity_" + rarity.ToString() + "_" + avatarMngId + AppConfig.AesAssetBundleExtension;

			}

		} 	
		else
		{			
			// Other equipment is stored per gender. For example, a large man's item gives
			// avatar/icon/<mngId>/man/<cat>_rarity_4_300_m_<mngId>.
			if(isLargeSize)
			{
				loadPath = AVATAR_PATH_PREFIX + "/" + avatarMngId + "/" + genderFolder+ "/" + categoryName + "_rarity_" + rarity.ToString()+ "_" + AVATAR_ICON_LARGE_SIZE.ToString() +"_"+ genderName + "_" + avatarMngId + AppConfig.AesAssetBundleExtension;
			}
			else
			{
				loadPath = AVATAR_PATH_PREFIX + "/" + avatarMngId + "/" + genderFolder+ "/" + categoryName + "_rarity_" + rarity.ToString()+ "_" + genderName + "_" + avatarMngId + AppConfig.AesAssetBundleExtension;
			}
			
		}
		
		return loadPath;
		
	}
	
	public static AesBaseFileLoader LoadItemLargeAsync(IDictionary itemInfo, System.Action<bool, AesBaseFileLoader> callback)
	{
		return LoadItemAsync(itemInfo, true, callback);
	}
}
