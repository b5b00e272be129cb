/*
 * Keeps one equipped avatar part per category and loads the Spine texture bundle for each part.
 * Parts come from a dictionary of per-part JSON objects (Parse), from four defaults (Initialize
 * with null), or from the Add methods. For each part, PartsInfo builds an asset path from its
 * category, manage id and sex, starts a load through ResourceManager, latches done or error when
 * polled, filters textures down to the chosen color, and works out which layers to hide. The usual
 * order is to fill the table, call LoadSpineImageAsync, poll IsDoneLoadSpineImage and
 * IsErrorLoadSpineImage, then read GetPartsSpineImages and GetHiddenLayerNameList, and finally
 * call DisposeImage or Dispose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Torteza;
using Torteza.Resource;


namespace Belredor.Avatar
{
	//************************************************
	//
	//	Class  : AvatarEquipmentInfo
	//	Group  : Avatar
	//
	//	UTF_8 NI
	//	CRLF CR LF
	//
	//************************************************

	//------------------------------------------------------
	//	equipment info
	//
	//------------------------------------------------------
	public class AvatarEquipmentInfo
	{
		/// <summary>
		/// The integer values are what SetPartsInfoData casts from and what ParseJson reads under
		/// "type". None and Max have no entry in avatarFileNames or avatarLayerNames, so path or
		/// layer lookups with them throw KeyNotFoundException.
		/// </summary>
		public enum Category
		{
			None		= 0,
			Weapon 		= 1, 
			Head 		= 2, 
			Tops 		= 3,
			Bottoms 	= 4, 
			Skin		= 5,
			HairFront	= 6,
			HairStyle	= 7,
			EyeBrow		= 8,
			Eye			= 9,
			Mouth		= 10,
			FaceDeco	= 11,
			Max			= 12,
		}

		public enum Sex
		{
			Common		= 0,
			Other		= 1,
			Man			= 2,
			Woman		= 3,
		}

		/// <summary>
		/// Only Man and Woman have keywords. GetSpineImageFilePath indexes this table for Head,
		/// Tops and Bottoms, so any other sex throws KeyNotFoundException for those categories.
		/// </summary>
		private static Dictionary< Belredor.Data.PlayerData.PlayerSex, string> avatarSexKeywords = new Dictionary<Belredor.Data.PlayerData.PlayerSex, string>() {
			{ Belredor.Data.PlayerData.PlayerSex.Man,	"m" },
			{ Belredor.Data.PlayerData.PlayerSex.Woman,	"w" },
		};

		private static Dictionary< Category, Sex> avatarSexTypes = new Dictionary<Category, Sex>() {
			{ Category.Weapon,		Sex.Common },
			{ Category.Tops,		Sex.Other },
			{ Category.Bottoms,		Sex.Other },
			{ Category.Skin,		Sex.Other },
			{ Category.Head,		Sex.Other },
			{ Category.HairFront,	Sex.Other },
			{ Category.HairStyle,	Sex.Other },
			{ Category.EyeBrow,		Sex.Other },
			{ Category.Eye,			Sex.Other },
			{ Category.Mouth,		Sex.Other },
			{ Category.FaceDeco,	Sex.Other },
		};

		//------------------------------------------------------
		//	parts info
		//
		//------------------------------------------------------
		public class PartsInfo
		{
			/// <summary>
			/// Defaults to Weapon and Man when the parameterless constructor is used. Clone and
			/// ParseJson then overwrite both.
			/// </summary>
			private Category category = Category.Weapon;
			private Belredor.Data.PlayerData.PlayerSex playerSex = Belredor.Data.PlayerData.PlayerSex.Man;

			private int partsId = 0;
			private string create_at ;
			/// <summary>
			/// Stored without the "sp_" prefix; GetSpineImageFilePath uses it both as the folder
			/// name and as the file-name suffix.
			/// </summary>
			private string manageId = "00002";

			private int rarity = 0;

			private int imageIconId = 0;
			private int avatarThemeId = 0;
			private List< int> selectableColor =null ;

			/// <summary>
			/// For colored categories, GetImages may overwrite this when the loaded bundle does not
			/// offer the current number.
			/// </summary>
			private int colorNumber = 0;		// current shown color number
			private int weaponMotionType = 0;
			private int equipmentType = 0;

			/// <summary>
			/// Stays null until one of the Load methods runs, and again after DisposeImage. A Skin
			/// part using the local skin never gets a loader.
			/// </summary>
			private AesBaseFileLoader spineFileLoader;
			private bool isDoneSpineImage = false;
			private bool isErrorSpineImage = false;

			/// <summary>
			/// When true, a Skin part skips its bundle load and counts as already loaded.
			/// </summary>
			private bool usedSkinLocal = true;

			/// <summary>
			/// Cache for GetHiddenLayerList; it is filled on the first call made after the loader
			/// finishes.
			/// </summary>
			private List< string> hiddenLayerList = new List< string>();

			/// <summary>
			/// Reused by every GetIconInfo call, so a dictionary returned earlier is cleared and
			/// refilled by the next call.
			/// </summary>
			private IDictionary iconInfo = new Dictionary<string, object>();

			public PartsInfo()
			{
				create_at = string.Empty;
			}

			/// <summary>
			/// Strips the file prefix, so "sp_00012" is stored as "00012". Colored categories start
			/// at color 1 and the others at 0.
			/// </summary>
			public PartsInfo( Category _category, Belredor.Data.PlayerData.PlayerSex _playerSex, string _manageId ="00002")
			{
				playerSex = _playerSex;
				category = _category;

				manageId = _manageId;

				if ( manageId.StartsWith(FILE_PREFIX)) 
				{
					manageId = manageId.Substring(FILE_PREFIX.Length);
				}

				if( HasColorInfo()) 
				{
					colorNumber = 1;
				}
			}

			/// <summary>
			/// Copies the data fields only. The loader, the load flags, the hidden-layer cache and
			/// iconInfo are not carried over, so the clone starts unloaded and must be loaded
			/// again. The selectable colors are copied into a new list.
			/// </summary>
			public PartsInfo Clone()
			{
				PartsInfo info = new PartsInfo();
				info.partsId = this.partsId;

				// An empty or null creation string is not copied; the clone keeps the string.Empty
				// set by its constructor.
				if ( string.IsNullOrEmpty(this.create_at ) == false )
				{
					info.create_at = string.Copy(this.create_at);
				}

				info.category = this.category;
				info.rarity = this.rarity;
				info.playerSex = this.playerSex;
				info.imageIconId = this.imageIconId;
				info.avatarThemeId = this.avatarThemeId;

				if (this.selectableColor != null)
				{
					info.selectableColor = new List<int>();
					foreach (int num in this.selectableColor )
					{
						info.selectableColor.Add( num );
					}
				}

				info.manageId = string.Copy( this.manageId );
				info.colorNumber = this.colorNumber;
				info.weaponMotionType = this.weaponMotionType;
				info.equipmentType = this.equipmentType;

				info.usedSkinLocal = this.usedSkinLocal;

				return info;
			}

			/// <summary>
			/// The category and sex are cast from raw integers without checks. The color list is
			/// stored by reference. An empty manage id is built from the icon id: an icon id of 42
			/// gives "f00042".
			/// </summary>
			public void SetPartsInfoData( int _id, string _created, int _type, int _rarity, int _gender, int _iconId, int _themeId, List< int> _colors, string _manageId ="")
			{
				partsId = _id; 
				create_at = _created;

				category = (Category)_type;

				rarity = _rarity;
				playerSex = (Belredor.Data.PlayerData.PlayerSex)_gender;

				imageIconId = _iconId;
				avatarThemeId = _themeId;
				selectableColor = _colors;

				if (string.IsNullOrEmpty(_manageId))
				{
					manageId = "f" + string.Format("{0:00000}", imageIconId);
				}
				else
				{
					manageId = _manageId;
				}
			}

			public int GetPartsId() 
			{
				return this.partsId;
			}

			public Belredor.Data.PlayerData.PlayerSex GetGender()
			{
				return this.playerSex;
			}

			public string GetManageId() 
			{
				return this.manageId;
			}

			public int GetColorNumber()
			{
				return this.colorNumber;
			}

			public void SetColorNumber( int _colorNumber )
			{
				colorNumber = _colorNumber;
			}

			/// <summary>
			/// The selectable color list must have been set through SetPartsInfoData, or cloned
			/// from a part that has one. Parts built by the constructors or ParseJson leave it
			/// null, and this call then throws NullReferenceException.
			/// </summary>
			public bool IsCollaborate()
			{
				return this.selectableColor.Contains( 11 );
			}

			public string GetCreateDay()
			{
				return create_at;
			}

			/// <summary>
			/// Equipment categories (Weapon, Head, Tops, Bottoms) give item_type 1 and every other
			/// category gives 2. A sex of 0, the default, reports the part's own sex; any other
			/// value overrides it.
			/// </summary>
			public IDictionary GetIconInfo( Belredor.Data.PlayerData.PlayerSex sex = 0 )
			{
				iconInfo.Clear();
				int item_type = 0;

				switch( category )
				{
				case Category.Weapon:
				case Category.Head:
				case Category.Tops:
				case Category.Bottoms:
					item_type = 1;
					break;

				default:
					item_type = 2;
					break;
				}

				iconInfo.Add("item_type", item_type);
				iconInfo.Add("item_id", partsId);
				iconInfo.Add("mng_id", manageId);

				iconInfo.Add("avatar_category", (int)category);
				iconInfo.Add("rarity", rarity );

				if ( sex == 0)
				{
					iconInfo.Add("gender", (int)playerSex);
				}
				else
				{
					iconInfo.Add("gender", (int)sex );
				}

				return iconInfo;
			}

			/// <summary>
			/// Reads the keys named by the KEY_ constants. It returns false when "type" is missing
			/// or resolves to None, after the sex and category have already been overwritten.
			/// Defaults: id 0, color 1, rarity 1, mng_id "j80001", motion and equipment type 0.
			/// Unlike the constructor, it does not strip "sp_" and does not adjust the color by
			/// category.
			/// </summary>
			public bool ParseJson( IDictionary info, Belredor.Data.PlayerData.PlayerSex _playerSex )
			{
				playerSex = _playerSex;
				category = JsonAccessor.TryGetEnumJ<Category>( info, "type", Category.None);
				if ( category == Category.None )
				{
					return false;
				}

				partsId = JsonAccessor.TryGetValueJ( info, "id", 0 );
				colorNumber = JsonAccessor.TryGetValueJ( info, "color", 1 );

				rarity = JsonAccessor.TryGetValueJ( info, "rarity", 1 );
				
				manageId = JsonAccessor.TryGetValueJ( info, "mng_id", "j80001" );

				weaponMotionType = JsonAccessor.TryGetValueJ( info, "motion_type", 0);
				equipmentType = JsonAccessor.TryGetValueJ( info, "equipment_type", 0);

				return true;
			}

			public void SetUsedSkinLocal( bool used )
			{
				usedSkinLocal = used;
			}

			public bool IsUsedSkinLocal()
			{
				return usedSkinLocal;
			}
			
			/// <summary>
			/// Once loading is done, later calls do nothing. A Skin part that uses the local skin
			/// is marked done without a loader, so GetImages returns null for it and its
			/// hidden-layer list stays empty.
			/// </summary>
			public void LoadCacheAesSpineImage()
			{
				if ( isDoneSpineImage ) { return; }

				if ( category == Category.Skin && usedSkinLocal )
				{
					isDoneSpineImage = true;
					return;
				}

				string path = GetSpineImageFilePath();

				spineFileLoader = ResourceManager.LoadAssetFile( path, null, null,false,false );
			}

			/// <summary>
			/// Has no local-skin shortcut. If the returned loader is not an AesBaseFileLoader, the
			/// field ends up null and IsDoneLoadSpineImage keeps returning false.
			/// </summary>
			public void LoadStreamingAesSpineImage()
			{
				if ( isDoneSpineImage ) { return; }
				string path = GetSpineImageFilePath();
				spineFileLoader = ResourceManager.LoadStreamingAsync( path, null, null,false) as AesBaseFileLoader;
				
			}
			
			/// <summary>
			/// Latches the loader's outcome into isDoneSpineImage or isErrorSpineImage. Both flags
			/// stay set until DisposeImage resets them. False means either still loading or failed;
			/// IsErrorSpineImage tells the two apart.
			/// </summary>
			public bool IsDoneLoadSpineImage()
			{
				if ( isDoneSpineImage ) { return true; }

				if ( isErrorSpineImage == true ) { return false; }

				if ( spineFileLoader != null && spineFileLoader.IsDone()) 
				{
					if ( spineFileLoader.IsError())
					{
						isErrorSpineImage = true;
						return false;
					}
					else
					{
						isDoneSpineImage = true;
						return true;
					}
				}

				return false;
			}

			public bool IsErrorSpineImage()
			{
				return isErrorSpineImage;
			}

			public Category GetCategory()
			{
				return category;
			}
			
			public void SetWeaponMotion( int _weaponMotionType )
			{
				weaponMotionType = _weaponMotionType;
			}

			public int GetWeaponMotion()
			{
				return weaponMotionType;
			}

			/// <summary>
			/// Covers Skin and the six face categories. HasColorInfo covers a smaller set that
			/// leaves out Mouth and FaceDeco.
			/// </summary>
			public bool IsFaceGroup()
			{
				switch( category )
				{
				case Category.Skin:
				case Category.HairFront:
				case Category.HairStyle:
				case Category.EyeBrow:
				case Category.Eye:
				case Category.Mouth:
				case Category.FaceDeco:
					return true;
				default:
					return false;
				}
			}

			/// <summary>
			/// Returns null until the loader is done. If the bundle lists color numbers and the
			/// current one is not among them, colorNumber switches to the first listed one. For
			/// colored categories, only textures named exactly layer or layer_NN for the current
			/// color are kept. With EyeBrow and color 3, "eyebrow_03" and "eyebrow" are kept and
			/// "eyebrow_01" is dropped. Other categories return every texture.
			/// </summary>
			public Texture2D[] GetImages()
			{
				if ( spineFileLoader != null && spineFileLoader.IsDone() ) 
				{
					Texture2D[] texs = spineFileLoader.GetImages();

					List<int> cn_list = spineFileLoader.GetColorNumberList();
					if ( cn_list.Count > 0 && !cn_list.Contains( colorNumber ) )
					{
						colorNumber = cn_list[ 0 ];
					}

					if ( HasColorInfo() && texs != null )
					{
						List<Texture2D> list = new List<Texture2D>();

						foreach (Texture2D tex in texs)
						{
							foreach (string name in AvatarEquipmentInfo.avatarLayerNames[category])
							{
								if (tex.name.StartsWith(name))
								{
									string colorName = string.Format("{0}_{1:D2}", name, colorNumber);

									if (tex.name.Equals(colorName))
									{
										list.Add(tex);
									}
									else if (tex.name.Equals(name))
									{
										list.Add(tex);
									}
								}
							}
						}

						return list.ToArray();
					}

					return texs;
				}

				return null;
			}

			public List< string> GetHiddenLayerList()
			{
				// An empty list counts as not computed, so a part whose result is empty recomputes
				// on every call. DisposeImage does not clear this cache, so a list built before a
				// reload is kept.
				if ( hiddenLayerList.Count == 0 && spineFileLoader != null && spineFileLoader.IsDone())
				{
					hiddenLayerList.Clear();
					
					GetBaseHiddenLayer( hiddenLayerList );

					TextAsset[] textAssets = spineFileLoader.GetTextAssets();
					if ( textAssets != null )
					{
						foreach( TextAsset textAsset in textAssets )
						{
							// The layer info asset name is "layer_" plus the category file name;
							// for Tops it is "layer_tops".
							string layerInfoName = AvatarEquipmentInfo.LAYER_INFO_FILE_NAME + "_" + AvatarEquipmentInfo.avatarFileNames[category];
							if ( textAsset.name.Equals( layerInfoName ) )
							{
								IDictionary layerInfo = MiniJSON.Json.Deserialize( textAsset.text ) as IDictionary;
								if ( layerInfo != null && layerInfo.Contains( "hidden" ) )
								{
									IList hiddenNames = layerInfo[ "hidden" ] as IList;
									if ( hiddenNames != null )
									{
										// Each element of "hidden" is cast to string, so a
										// non-string entry throws InvalidCastException.
										foreach ( string hiddenName in hiddenNames )
										{
											if ( !hiddenLayerList.Contains( hiddenName ) )
											{
												hiddenLayerList.Add( hiddenName );
											}
										}
									}
								}
								// Only the first matching asset is read.
								break;
							}
						}
					}
				}
				return hiddenLayerList;
			}
			
			
			//************************************************
			//	dispose
			//
			//************************************************
			public void Dispose()
			{
				DisposeImage();
			}
			
			public void DisposeImage()
			{
				if ( spineFileLoader != null )
				{
					// Passes true to the loader's Dispose, then drops the reference so the next
					// Load call creates a fresh loader.
					spineFileLoader.Dispose(true);
					spineFileLoader = null;
				}
				// Resetting both flags lets the next Load call load again and clears a latched
				// error.
				isDoneSpineImage = false;
				isErrorSpineImage = false;
			}

			//*********************************************
			//	get image path
			//
			//	イメージリソースのパスを返す
			//*********************************************
			public string GetSpineImageFilePath()
			{
				// Tops with manage id "00012" and sex Man gives
				// "avatar/spine/00012/sp_tops_00012_m" plus the AES bundle extension. Eye with the
				// same id gives "avatar/spine/00012/sp_eye_00012" plus the extension.
				// GetManageIdByFilePath and GetCategoryByFilePath read these parts back.
				string path = "avatar/spine/" + manageId + "/";

				string fileName = FILE_PREFIX + AvatarEquipmentInfo.avatarFileNames[category] + "_" + manageId;

				switch( category )
				{
				case Category.Head:
				case Category.Tops:
				case Category.Bottoms:
					fileName += "_" + AvatarEquipmentInfo.avatarSexKeywords[playerSex];
					break;
				default:
					break;
				}
				fileName += AppConfig.AesAssetBundleExtension;
			
				path += fileName;
				return path;
			}

			//*********************************************
			//	has Color info
			//
			//	色情報を持つパーツ判定
			//*********************************************
			public bool HasColorInfo()
			{
				return AvatarEquipmentInfo.HasColorByCategory( category );
			}

			//*********************************************
			//	get basic hidden layer
			//
			//	ベースの非表示レイヤーリストを返す
			//*********************************************
			private void GetBaseHiddenLayer( List< string> list )
			{
				// Must be called only after the loader exists and is done, because spineFileLoader
				// is dereferenced without a null check.
				Texture2D[] texs = spineFileLoader.GetImages();
				List<string> texNames = new List<string>();
				
				if ( texs != null )
				{
					foreach( Texture2D tex in texs )
					{
						texNames.Add( tex.name );
					}
				}

				// A bundle with no textures hides every layer of the category.
				if (texNames.Count == 0)
				{
					foreach (string name in AvatarEquipmentInfo.avatarLayerNames[category])
					{
						list.Add(name);
					}
				}
				else
				{

					foreach (string name in AvatarEquipmentInfo.avatarLayerNames[category])
					{
						// カラー指定有り
						if (HasColorInfo())
						{
							// For colored categories, any texture starting with the layer name, in
							// any color, keeps the layer visible: "eye_open_02" keeps "eye_open".
							// Other categories need a texture whose name matches exactly.
							bool isLayerExist = false;
							foreach (string texName in texNames)
							{
								if (texName.StartsWith(name))
								{
									isLayerExist = true;
									break;
								}
							}

							if (isLayerExist == false)
							{
								list.Add(name);
							}
						}
						// カラー指定無し
						else
						{
							// テクスチャ名と適合しなければ表示しない
							if (texNames.Contains(name) == false)
							{
								list.Add(name);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// These match the literal keys that ParseJson reads.
		/// </summary>
		public const string KEY_TYPE = "type";
		public const string KEY_PARTS_ID = "id";
		public const string KEY_COLOR = "color";
		public const string KEY_RARITY = "rarity";
		public const string KEY_MANAGE_ID = "mng_id";
		public const string KEY_MOTION_TYPE = "motion_type";
		public const string KEY_EQUIPMENT_TYPE = "equipment_type";

		/// <summary>
		/// The dictionary given to the last Parse call, kept by reference. Initialize with null and
		/// Clone leave it unset.
		/// </summary>
		private IDictionary cacheInfoDic;

		/// <summary>
		/// Holds at most one part per category. The Add methods use Dictionary.Add and throw
		/// ArgumentException when the category is already present; Parse removes the old entry
		/// first.
		/// </summary>
		private Dictionary< Category, PartsInfo> partsInfoTable = new Dictionary<Category, PartsInfo>();

		private Belredor.Data.PlayerData.PlayerSex playerSex = Belredor.Data.PlayerData.PlayerSex.Man;

		/// <summary>
		/// Same strings as the values in avatarSexKeywords.
		/// </summary>
		public const string SEX_KEYWORD_MAN		= "m";
		public const string SEX_KEYWORD_WOMAN	= "w";

		/// <summary>
		/// Begins every bundle file name. The PartsInfo constructor strips it from manage ids.
		/// </summary>
		private const string FILE_PREFIX = "sp_";

		//************************************************
		//
		//	static
		//
		//************************************************
		public static bool IsSkinLayerName( string layerName )
		{
			List<string> layerNames = avatarLayerNames[Category.Skin];
			return layerNames.Contains( layerName );
		}
		
		/// <summary>
		/// Mouth and FaceDeco are face parts without color variants, so they fall to false here.
		/// </summary>
		public static bool HasColorByCategory(Category category)
		{
			switch ( category )
			{
			case Category.Skin:
			case Category.HairFront:
			case Category.HairStyle:
			case Category.EyeBrow:
			case Category.Eye:
				return true;
			default:
				return false;
			}
		}
		
		public static string GetCategoryName( Category category )
		{
			// Throws KeyNotFoundException for None and Max.
			return avatarFileNames[ category ];
		}

		/// <summary>
		/// Matches by prefix on the file name alone. "sp_eye" is also a prefix of "sp_eyebrow_…",
		/// so eyebrow paths resolve correctly only because EyeBrow is enumerated before Eye.
		/// Returns None when nothing matches.
		/// </summary>
		public static Category GetCategoryByFilePath( string filePath )
		{
			foreach( KeyValuePair< Category, string > pair in avatarFileNames )
			{
				string fileName = Path.GetFileName( filePath );

				if ( fileName.StartsWith( FILE_PREFIX + pair.Value ) )
				{
					return pair.Key;
				}
			}
			return Category.None;
		}

		/// <summary>
		/// "avatar/spine/00012/sp_tops_00012_m…" gives "00012". A path that has the prefix but no
		/// later "/" makes Substring throw ArgumentOutOfRangeException, and any other path gives an
		/// empty string.
		/// </summary>
		public static string GetManageIdByFilePath(string filePath)
		{
			if ( filePath.StartsWith( "avatar/spine/" ) == true )
			{
				string tmpStr = filePath.Substring( "avatar/spine/".Length );
				tmpStr = tmpStr.Substring( 0, tmpStr.IndexOf( "/" ) );
				return tmpStr;
			}
			return string.Empty;
		}

		public static List< string> GetCategoryLayerNameList( Category category )
		{
			// Returns the shared static list itself, so changes made by a caller alter the layer
			// table for every part.
			if ( avatarLayerNames.ContainsKey( category ) )
			{
				return avatarLayerNames[ category ];
			}
			return null;
		}

		//*************************************************
		//*************************************************
		//
		//	PUBLIC FUNCTION
		//
		//*************************************************
		//*************************************************

		//*************************************************
		//	initialize
		//
		//*************************************************
		public void Initialize( Belredor.Data.PlayerData.PlayerSex _sex, IDictionary infoDic )
		{
			playerSex = _sex;

			// The four default equipment parts get manage id "00002" and color 0, because none of
			// them is colored. The table is not cleared first, so a second null call throws on the
			// duplicate Add.
			if ( infoDic == null ) 
			{
				// デフォルト値
				PartsInfo info;
				info = new PartsInfo( Category.Weapon, playerSex );
				partsInfoTable.Add( Category.Weapon, info );
				info = new PartsInfo( Category.Head, playerSex );
				partsInfoTable.Add( Category.Head, info );
				info = new PartsInfo( Category.Tops, playerSex );
				partsInfoTable.Add( Category.Tops, info );
				info = new PartsInfo( Category.Bottoms, playerSex );
				partsInfoTable.Add( Category.Bottoms, info );

			}
			else {
				Parse( playerSex, infoDic );
			}
		}

		public AvatarEquipmentInfo Clone()
		{
			// The clone's cacheInfoDic stays at its default. Only the sex and the parts are
			// copied.
			AvatarEquipmentInfo info = new AvatarEquipmentInfo();
			// Each part is cloned, so the copy holds no loaded images and must be loaded again.
			info.playerSex = this.playerSex;

			foreach( Category key in partsInfoTable.Keys )
			{
				PartsInfo origInfo = partsInfoTable[ key ];
				PartsInfo cloneInfo = origInfo.Clone();

				info.partsInfoTable.Add( key, cloneInfo );
			}

			return info;
		}

		//*************************************************
		//	parse
		//
		//*************************************************
		public void Parse( Belredor.Data.PlayerData.PlayerSex _sex, IDictionary infoDic )
		{
			playerSex = _sex;
			// Kept so that GetCacheInfo can return the exact dictionary that was parsed.
			cacheInfoDic = infoDic;

			partsInfoTable.Clear();

			// Keys are enumerated as strings, so a non-string key throws InvalidCastException.
			// Values that are not dictionaries are skipped.
			foreach ( string key in infoDic.Keys )
			{
				IDictionary info = infoDic[ key ] as IDictionary;

				if ( info == null ) { continue; }

				PartsInfo partsInfo = new PartsInfo();

				// An entry without a valid type is skipped. Later entries with the same category
				// replace earlier ones.
				if ( partsInfo.ParseJson( info, playerSex ) == false ) { continue; }

				Category category = partsInfo.GetCategory();

				if ( partsInfoTable.ContainsKey( category ) ) { partsInfoTable.Remove( category ); }

				partsInfoTable.Add( category, partsInfo );
			}
		}

		/// <summary>
		/// Returns the live table, so a caller's changes affect loading, images and hidden layers.
		/// </summary>
		public Dictionary<Category, PartsInfo> GetPartsTable() 
		{
			return this.partsInfoTable;
		}
		
		public IDictionary GetCacheInfo()
		{
			return cacheInfoDic;
		}

		public AvatarEquipmentInfo GetFacePartsInfo()
		{
			// The new container keeps its default sex of Man. Face categories do not add a sex to
			// their path, so this does not change which bundles load.
			AvatarEquipmentInfo info = new AvatarEquipmentInfo();

			foreach( KeyValuePair< Category, PartsInfo> pair in partsInfoTable )
			{
				PartsInfo partsInfo = pair.Value;
				if ( partsInfo.IsFaceGroup() )
				{
					PartsInfo newParts = info.AddCategoryParts( partsInfo.GetCategory(), 
					                                           partsInfo.GetManageId(),
					                                           partsInfo.GetColorNumber(),
					                                           0 );
					// The Skin copy is set to load its bundle rather than use the local skin.
					if ( pair.Key == Category.Skin )
					{
						newParts.SetUsedSkinLocal(false);
					}
				}
			}

			return info;
		}

		//*************************************************
		//	add category parts
		//
		//*************************************************
		public PartsInfo AddCategoryParts( Category category, string manageId, int colorNumber, int weaponMotionType = 0 )
		{
			// A manage id starting with "sp_" is stripped. The colorNumber argument then replaces
			// the constructor's default, and a motion type of 0 or less leaves the motion at 0.
			PartsInfo partsInfo = new PartsInfo( category, playerSex, manageId );
			partsInfo.SetColorNumber( colorNumber );

			
			if ( weaponMotionType > 0 )
			{
				partsInfo.SetWeaponMotion( weaponMotionType );
			}

			partsInfoTable.Add( category, partsInfo );

			return partsInfo;
		}

		public void AddCategoryPartsFace( PartsInfo _info, int colorNumber, Category category=0, string manageId="" )
		{
			// Without a part, a new part is built from the category and manageId arguments instead.
			// The given part is stored as is, not cloned.
			if ( _info != null )
			{
				_info.SetColorNumber( colorNumber );
				// Throws ArgumentException when the category already has a part. With no part
				// given, the category defaults to None, which has no file or layer names.
				partsInfoTable.Add( _info.GetCategory(), _info );	
			}
			else
			{
				PartsInfo partsInfo = new PartsInfo( category, playerSex, manageId );
				partsInfo.SetColorNumber( colorNumber );
				partsInfoTable.Add( category, partsInfo );
			}
		}

		//*************************************************
		//	add category parts
		//
		//*************************************************
		public PartsInfo AddCategoryPartsWithSex( Category category, string manageId, int colorNumber, int weaponMotionType, Belredor.Data.PlayerData.PlayerSex sex )
		{
			// A sex of 0 falls back to the container's sex.
			if ( sex == 0 )
			{
				sex = playerSex;
			}

			PartsInfo partsInfo = new PartsInfo( category, sex, manageId );
			partsInfo.SetColorNumber( colorNumber );

			if ( weaponMotionType > 0 )
			{
				partsInfo.SetWeaponMotion( weaponMotionType );
			}
			
			partsInfoTable.Add( category, partsInfo );
			
			return partsInfo;
		}

		//*************************************************
		//	remove category parts
		//
		//*************************************************
		public void RemoveCategoryParts( Category category )
		{
			// The removed part is not disposed, so a caller holding loaded images must call its
			// Dispose first.
			if ( partsInfoTable.ContainsKey( category ) )
			{
				partsInfoTable.Remove( category );
			}
		}

		public PartsInfo GetCategoryParts( Category category )
		{
			if ( partsInfoTable.ContainsKey( category ) )
			{
				return partsInfoTable[ category ];
			}
			return null;
		}

		//*************************************************
		//	dispose
		//
		//
		//*************************************************
		public void Dispose()
		{
			// Each part releases its loader before the table is emptied, so the container must be
			// filled again before its next use.
			foreach ( KeyValuePair< Category, PartsInfo > pair in partsInfoTable )
			{
				pair.Value.Dispose();
			}
			
			partsInfoTable.Clear();
		}
		
		public void DisposeImage()
		{
			// Textures are dropped from the name table before the loaders are disposed.
			// Resources.UnloadUnusedAssets can then free them, while the parts stay in the table
			// for a later reload.
			partsImageTable.Clear();
			foreach ( KeyValuePair< Category, PartsInfo > pair in partsInfoTable )
			{
				pair.Value.DisposeImage();
			}
			
			Resources.UnloadUnusedAssets();
		}

		//*************************************************
		//	load spine image async cache version
		//
		//*************************************************
		public void LoadSpineImageAsync()
		{
			// Starts a load for every part. Completion is polled with IsDoneLoadSpineImage.
			foreach ( KeyValuePair< Category, PartsInfo > pair in partsInfoTable )
			{
				pair.Value.LoadCacheAesSpineImage(); 
			}
		}

		//*************************************************
		//	is done load spine image
		//
		//*************************************************
		public bool IsDoneLoadSpineImage()
		{
			// Returns true for an empty table. A part that failed never reports done, so once any
			// load fails this keeps returning false; check IsErrorLoadSpineImage alongside it.
			foreach ( KeyValuePair< Category, PartsInfo> pair in partsInfoTable )
			{
				if ( pair.Value.IsDoneLoadSpineImage() == false ) 
				{
					return false;
				}
			}
			return true;
		}

		//*************************************************
		//	is error load spine image
		//
		//*************************************************
		public bool IsErrorLoadSpineImage()
		{
			foreach( KeyValuePair< Category, PartsInfo> pair in partsInfoTable )
			{
				if ( pair.Value.IsErrorSpineImage() ) 
				{
					return true;
				}
			}
			
			return false;
		}

		public Dictionary< string, Texture2D> GetPartsSpineImages()
		{
			// The same shared table is cleared and refilled on every call. Parts whose images are
			// not ready add nothing. Keys come from GetLayerNameAtTexture, so if two textures
			// resolve to the same layer name, Add throws ArgumentException.
			partsImageTable.Clear();
			foreach( KeyValuePair< Category, PartsInfo> pair in partsInfoTable )
			{
				Texture2D[] texs = pair.Value.GetImages();
				if ( texs != null )
				{
					foreach( Texture2D tex in texs )
					{
						string name = GetLayerNameAtTexture( pair.Value.GetCategory(), tex );
						partsImageTable.Add( name, tex );
					}
				}
			}

			return partsImageTable;
		}

			
		//*************************************************
		//	get weapon layer name list
		//
		//*************************************************
		public List< string> GetWeaponLayerNameList()
		{
			// Returns null when no weapon part is equipped, even though the static table has
			// weapon layers.
			if ( partsInfoTable.ContainsKey( Category.Weapon ) ) 
			{
				return GetCategoryLayerNameList( Category.Weapon );
			}
			return null;
		}

		//*************************************************
		//	get head layer name list
		//
		//*************************************************
		public List< string> GetHeadLayerNameList()
		{
			if ( partsInfoTable.ContainsKey( Category.Head ) ) 
			{
				return GetCategoryLayerNameList( Category.Head );
			}
			return null;
		}
		
		//*************************************************
		//	get hidden layers
		//
		//*************************************************
		public List<string> GetHiddenLayerNameList(bool ignoreHead=false, bool ignoreWeapon=false)
		{
			// The shared list is cleared and refilled on each call. It is the union of every
			// part's hidden layers, in table order, without duplicates.
			hiddenLayerList.Clear();
			
			foreach( KeyValuePair< Category, PartsInfo > pair in this.partsInfoTable )
			{
				//頭フラグが無い時は頭以外
				if ( ignoreHead == true && pair.Key == Category.Head )
				{
					continue;
				}
				
				//武器フラグが無い時は武器以外
				if( ignoreWeapon == true && pair.Key == Category.Weapon )
				{
					continue;
				}

				List< string> list = pair.Value.GetHiddenLayerList();
				foreach ( string name in list )
				{
					if ( !hiddenLayerList.Contains( name ) )
					{
						hiddenLayerList.Add( name );
					}
				}
			}
			
			return hiddenLayerList;
		}


		/// <summary>
		/// Returns the first layer name that the texture name starts with, so "front_hair_02" maps
		/// to "front_hair". If no layer name matches, the texture's own name is returned.
		/// </summary>
		private string GetLayerNameAtTexture( Category category, Texture2D tex )
		{
			foreach( string name in avatarLayerNames[ category ] )
			{
				if ( tex.name.StartsWith( name ) ) 
				{
					return name;
				}
			}

			return tex.name;
		}
	
		//----------------------------------------
		//	category file name
		//
		//----------------------------------------
		private static Dictionary< Category, string> avatarFileNames = new Dictionary< Category, string >() {
			{ Category.Weapon, "weapon" },
			{ Category.Tops, "tops" },
			{ Category.Bottoms, "bottoms" },
			{ Category.Skin, "skin" },
			{ Category.Head, "head" },
			{ Category.HairFront, "hair_front" },
			{ Category.HairStyle, "hair_style" },
			{ Category.EyeBrow, "eyebrow" },
			{ Category.Eye, "eye" },
			{ Category.Mouth, "mouth" },
			{ Category.FaceDeco, "face_deco" },
		};

		//----------------------------------------
		//	category name in file
		//
		//----------------------------------------
		private static Dictionary< Category, List< string>> avatarLayerNames = new Dictionary<Category, List<string>>() {
			{ Category.Weapon, 
				new List< string>() { 
					"left_foot_leg_weapon",
					"left_knee_leg_weapon",
					"left_weapon1",
					"left_weapon2",
					"left_leg_weapon",
					"right_weapon2",
					"right_weapon1",
					"right_leg_weapon",
					"right_foot_leg_weapon",
					"right_knee_leg_weapon",
					"magic_left_up_weapon",
					"magic_left_down_weapon",
					"magic_right_down_weapon",
					"magic_right_up_weapon",
					"effect_01",
					"effect_02",
					"effect_03",
					"effect_04",
					"effect_05",
					"effect_06",
					"effect_07",
					"effect_08",
					"effect_09",
				}
			},
			{ Category.Tops,	
				new List< string>() {
					"right_forearm_armor",
					"right_arm_armor",
					"right_hand_armor",
					"left_forearm_armor",
					"left_arm_armor",
					"left_hand_armor",
					"front_body_armor",
					"body_armor",
					"back_under_body_armor_u",
					"back_under_body_armor_d",
				}
			},
			{ Category.Bottoms,	
				new List< string>() {
					"front_hip_armor",
					"center_hip_armor",
					"back_hip_armor",
					"right_foot_armor",
					"right_knee_armor",
					"right_leg_armor",
					"left_foot_armor",
					"left_knee_armor",
					"left_leg_armor",
				}
			},
			{ Category.Skin,
				new List< string>() {
					"head",
					"right_forearm",
					"right_arm",
					"right_hand",
					"left_forearm",
					"left_arm",
					"left_hand",
					"body",
					"hip",
					"right_foot",
					"right_knee",
					"right_leg",
					"left_foot",
					"left_knee",
					"left_leg",
				}
			},
			{ Category.Head, 
				new List< string>() {
					"front_helmet",
					"back_helmet",
				}
			},
			{ Category.HairFront, 
				new List< string>() {
					"front_hair",
					"ahoge",
				}
			},
			{ Category.HairStyle, 
				new List< string>() {
					"center_hair",
					"back_hair",
					"braid_hair",
				}
			},
			{ Category.EyeBrow, 
				new List< string>() {
					"eyebrow",
				}
			},
			{ Category.Eye,	
				new List< string>() {
					"eye_open",
				}
			},
			{ Category.Mouth,	
				new List< string>() {
					"mouth",
				}
			},
			{ Category.FaceDeco, 
				new List< string>() {
					"face_deco",
				}
			},
		};

		/// <summary>
		/// Filled by GetPartsSpineImages and cleared by DisposeImage. It maps layer names to the
		/// textures currently chosen for them.
		/// </summary>
		private Dictionary< string, Texture2D> partsImageTable = new Dictionary< string, Texture2D >();


		//----------------------------------------
		//	layer info prefix
		//
		//	レイヤー情報のプレフィックス
		//	※非表示レイヤー陣を指定している
		//----------------------------------------
		private static string LAYER_INFO_FILE_NAME = "layer";

		//----------------------------------------
		//	hidden layer list
		//
		//	非表示になるレイヤーリスト
		//----------------------------------------
		private List< string> hiddenLayerList = new List<string>();
	}
}
