/*
 * Project-wide constants and helpers for layer and Spine names, element attributes, gender and
 * weapon types. Each attribute maps to a lowercase underscore suffix or a capitalized name through
 * two lookup tables. Values missing from a table, such as Max, yield string.Empty.
 */
using System;
using System.Collections.Generic;
using Torteza;

public class OmProjectSettings
{
	public const string LAYER_NAME_2D_UI = "2D UI";
	public const string LAYER_NAME_3D_UI = "3D UI";

	public const string SKELETON_DATA_EXTENSION = ".asset";
	public const string SKELETON_SHADER = "Spine/Skeleton";
	public const string SKELETON_EFFECT_SHADER = "Spine/Special/SkeletonGhost";

	public enum Attribute
	{
		Default = 0,
		None,	//無
		Fire,	//火
		Water,	//水
		Wood,	//木
		Metal,	//金
		Earth,	//土
		Max,
	}

	/// <summary>
	/// Default adds nothing, and Fire gives "_fire".
	/// </summary>
	private static Dictionary<Attribute, string> attributeSuffixTable = new Dictionary<Attribute, string>
	{
		{ Attribute.Default,	string.Empty },
		{ Attribute.None,		"_none" },
		{ Attribute.Fire,		"_fire" },
		{ Attribute.Water,		"_water" },
		{ Attribute.Wood,		"_wood" },
		{ Attribute.Metal,		"_metal" },
		{ Attribute.Earth,		"_earth" },
	};

	private static Dictionary<Attribute, string> attributeSuffixTableTopBig = new Dictionary<Attribute, string>
	{
		{ Attribute.Default,	string.Empty },
		{ Attribute.None,		"None" },
		{ Attribute.Fire,		"Fire" },
		{ Attribute.Water,		"Water" },
		{ Attribute.Wood,		"Wood" },
		{ Attribute.Metal,		"Metal" },
		{ Attribute.Earth,		"Earth" },
	};

	public static string GetAttributeSuffix( Attribute attr )
	{
		if (attributeSuffixTable.ContainsKey(attr)) {
			return attributeSuffixTable[attr];
		}
		return string.Empty;
	}

	public static string GetAttributeSuffixTopBig( Attribute attr )
	{
		if (attributeSuffixTableTopBig.ContainsKey(attr)) {
			return attributeSuffixTableTopBig[attr];
		}
		return string.Empty;
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so r runs from 2 to 6. That is Fire through
	/// Earth, never Default, None or Max.
	/// </summary>
	public static Attribute RandomAttributeWithoutNon()
	{
		int fire = (int)Attribute.Fire;
		int max = (int)Attribute.Max;
		int r = UnityEngine.Random.Range(fire, max);
		return (Attribute)r;
	}

	/// <summary>
	/// Only 1 maps to the male word. Every other value, including 0, gives the female word.
	/// </summary>
	public static string GetGenderName( int gender )
	{
		if (gender == 1) {
			return Localize.GetWord("player_sex_man");
		} else {
			return Localize.GetWord("player_sex_woman");
		}
	}

	/// <summary>
	/// The result depends on the enum's numeric value, with 1 giving the male word.
	/// </summary>
	public static string GetGenderName( Belredor.Data.PlayerData.PlayerSex sex )
	{
		return GetGenderName((int)sex);
	}

	public enum WeaponType
	{
		None = 0,
		TwoHanded,
		Fight,
		Polearm,
		Magic,
		Double,
		Max,
	}

	/// <summary>
	/// None, Max and any other value fall to default and return string.Empty.
	/// </summary>
	public static string GetWeaponTypeName( WeaponType weaponType )
	{
		string weaponTypeName = string.Empty;
		switch (weaponType)
		{
		case WeaponType.TwoHanded:
			weaponTypeName = Localize.GetWord("weapon_type_twohanded");
			break;
		case WeaponType.Fight:
			weaponTypeName = Localize.GetWord("weapon_type_fight");
			break;
		case WeaponType.Polearm:
			weaponTypeName = Localize.GetWord("weapon_type_polearm");
			break;
		case WeaponType.Magic:
			weaponTypeName = Localize.GetWord("weapon_type_magic");
			break;
		case WeaponType.Double:
			weaponTypeName = Localize.GetWord("weapon_type_double");
			break;
		default:
			break;
		}

		return weaponTypeName;
	}
}
