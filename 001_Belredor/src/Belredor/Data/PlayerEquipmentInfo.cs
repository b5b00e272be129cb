/*
 * Holds a player's equipment as a table of parts keyed by category, and manages loading of weapon
 * effect textures. Each part's values are kept only as encrypted strings in memory. PartsInfo
 * objects are filled by Parse from JSON or set directly, then stored with AddPartsInfo, and the
 * weapon getters read the Weapon entry or fall back to defaults. Effect loading uses static tables
 * shared by every instance. LoadWeaponEffectAt starts a file loader and registers
 * ProcessEffectLoad with Main.RegistProceses; that method returns false while loaders are pending,
 * and when none remain it returns true and clears the running flag that IsDone reports.
 * GetWeaponEffectImages then picks textures by the weapon attribute's suffix.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Torteza;
using Torteza.Resource;
using Ionic.Zip;

namespace Belredor.Data {
/// <summary>
	/// プレイヤー装備情報管理情報クラス.
	/// </summary>
	public class PlayerEquipmentInfo {
		/// <summary>
		/// 装備分類タイプ enum.
		/// </summary>
		public enum EquipmentCategory {
			Weapon = 0,	///< 1.武器
			Head = 1,	///< 2.兜
			Tops = 2,	///< 3.上着（服）
            Bottoms = 3,    ///< 4.下着（パンツ）
        }

		// 装備状態 (EquipmentDetail.equippedType の値).
		public enum EquipmentStatus {
			None = 0,		// 未装備.
			SetEquip = 1,	// セット装備にのみ登録.
			Main = 2,		// メイン装備.
			Sub = 3,		// サブ装備.
		}

        /// <summary>
        /// 武器動作遷移テーブル.
        /// </summary>
        public enum WeaponMotionType {
			None = 0,		///< 0.武器なし.
			DoubleAxe = 1,		///< 1.双剣:斧.
			DoubleDagger = 2,	///< 2.双剣:短刀.
			DoubleFan = 3,		///< 3.双剣:扇.
			DoubleSword = 4,	///< 4.双剣:片手剣.
			DoubleTonfa = 5,	///< 5.双剣:トンファー.
			FightFist = 6,		///< 6.格闘:拳.
			FightKick = 7,		///< 7.格闘:足.
			MagicFloat = 8,		///< 8.魔導:浮遊.
			MagicShoot = 9,		///< 9.魔導:発射.
			PolearmLance = 10,	///< 10.長柄:槍.
			PolearmNaginata = 11,	///< 11.長柄:薙刀.
			PolearmRod = 12,	///< 12.長柄:棒.
			PolearmScythe = 13,	///< 13.長柄:鎌.
			TwoHandedAxe = 14,	///< 14.両手剣:斧.
			TwoHandedHammer = 15,	///< 15.両手剣:ハンマー.
			TwoHandedKatana = 16,	///< 16.両手剣:刀.
			TwoHandedSword = 17,	///< 17.両手剣:両手剣.
			/// <summary>
			/// Max is the exclusive upper bound of Random.Range in LoadDummy, so it is never
			/// picked. It has no entry in either path table, so GetWeaponSkeletonPath returns an
			/// empty string for it.
			/// </summary>
			Max = 18,	///< 18.なんか.
		}

		/// <summary>
		/// 素材定義情報.
		/// </summary>
		public class PartsInfo {
			// 装備分類.
			private string _aesCategory;
			/// <summary>
			/// Category
			/// </summary>
			public EquipmentCategory	Category		{
				get {
					// The stored string is decrypted to an int and its decimal text is parsed back
					// into the enum. Enum.Parse accepts a numeric string even when no member has
					// that value, so 7 comes back as (EquipmentCategory)7 rather than failing.
					int value = AvoEx.AesEncryptor.DecryptInt(_aesCategory);
					return (EquipmentCategory)Enum.Parse(typeof(EquipmentCategory), value.ToString());
				}
				// Only the encrypted form is kept, and every set re-encrypts the whole value.
				set { _aesCategory = AvoEx.AesEncryptor.Encrypt((int)value); }
			}

			// 属性.
			private string _aesAttribute;
			/// <summary>
			/// Attribute
			/// </summary>
			public OmProjectSettings.Attribute	Attribute		{
				get {
					int value = AvoEx.AesEncryptor.DecryptInt(_aesAttribute);
					return (OmProjectSettings.Attribute)Enum.Parse(typeof(OmProjectSettings.Attribute), value.ToString());
				}
				set { _aesAttribute = AvoEx.AesEncryptor.Encrypt((int)value); }
			}

			// 攻撃動作型.
			private string _aesWeaponMotion;
			/// <summary>
			/// WeaponMotion
			/// </summary>
			public WeaponMotionType			WeaponMotion	{
				get {
					int value = AvoEx.AesEncryptor.DecryptInt(_aesWeaponMotion);
					return (WeaponMotionType)Enum.Parse(typeof(WeaponMotionType), value.ToString());
				}
				set { _aesWeaponMotion = AvoEx.AesEncryptor.Encrypt((int)value); }
			}

			// 攻撃値.
			private string _aesAtk;
			/// <summary>
			/// Atk
			/// </summary>
			public int				Atk	{
				// Each read of a numeric property decrypts again; nothing caches the plain value.
				get { return AvoEx.AesEncryptor.DecryptInt(_aesAtk); }
				set { _aesAtk = AvoEx.AesEncryptor.Encrypt(value); }
			}
			// 防御値.
			private string _aesDef;
			/// <summary>
			/// Def
			/// </summary>
			public int				Def	{
				get { return AvoEx.AesEncryptor.DecryptInt(_aesDef); }
				set { _aesDef = AvoEx.AesEncryptor.Encrypt(value); }
			}
			// 魔導攻撃値.
			private string _aesMatk;
			/// <summary>
			/// Matk
			/// </summary>
			public int				Matk	{
				get { return AvoEx.AesEncryptor.DecryptInt(_aesMatk); }
				set { _aesMatk = AvoEx.AesEncryptor.Encrypt(value); }
			}
			// 魔導防御値.
			private string _aesMdef;
			/// <summary>
			/// Mdef
			/// </summary>
			public int				Mdef	{
				get { return AvoEx.AesEncryptor.DecryptInt(_aesMdef); }
				set { _aesMdef = AvoEx.AesEncryptor.Encrypt(value); }
			}

			/// <summary>
			/// constructor.
			/// </summary>
			public PartsInfo() {
				// Every property is assigned here, so no getter ever has to decrypt a backing
				// field that was never set.
				Category	= EquipmentCategory.Weapon;
				Attribute	= OmProjectSettings.Attribute.Default;
				WeaponMotion = WeaponMotionType.None;
				Atk	= 0;
				Def	= 0;
				Matk	= 0;
				Mdef	= 0;
			}

			/// <summary>
			/// パース処理.
			/// </summary>
			/// <param name="jsonData">対象JSONDictionary.</param>
			public void	Parse(IDictionary jsonData) {
				// A null dictionary leaves all current values unchanged, and a missing key gets
				// the default written here. WeaponMotion is not read from the JSON, so it keeps
				// its previous value, which is None after construction.
				if (jsonData != null) {
					Category	= jsonData.TryGetEnumJ<EquipmentCategory>("category", EquipmentCategory.Weapon);
					Attribute	= jsonData.TryGetEnumJ<OmProjectSettings.Attribute>("attribute", OmProjectSettings.Attribute.Default);
					Atk		= jsonData.TryGetValueJ<int>("atk", 0);
					Def		= jsonData.TryGetValueJ<int>("def", 0);
					Matk		= jsonData.TryGetValueJ<int>("matk", 0);
					Mdef		= jsonData.TryGetValueJ<int>("mdef", 0);
				}
			}
			/// <summary>
			/// テスト用のダミーパース処理.
			/// </summary>
			public void	ParseDummy() {
			}
		}	// class.
		
		/// <summary>
		/// 武器情報本体：部位分類テーブル Dictionary
		/// </summary>
		public Dictionary<EquipmentCategory, PartsInfo>	PartsTable	{
			// Only the constructor assigns the dictionary. Callers change its contents through
			// AddPartsInfo and RemovePartsInfo.
			get; private set;
		}
		/// <summary>
		/// constructor.
		/// </summary>
		public PlayerEquipmentInfo() {
			// テーブル生成.
			PartsTable	= new Dictionary<EquipmentCategory, PartsInfo>();
		}

		/// <summary>
		/// Load no.78.
		/// SetNameがなくなったので、AssetBundleを使うのはやめる.
		/// </summary>
		public void	Load(IDictionary jsonData) {
		}	// Load().

		/// <summary>
		/// 武器分類リスト情報の追加.
		/// </summary>
		/// <param name="info">追加するので、１つだけ.</param>
		public void	AddPartsInfo(PartsInfo info) {
			// Dictionary.Add throws on a duplicate key, so the old entry is removed first and a
			// later part for the same category replaces the earlier one. The key is taken from
			// Category at insert time; changing Category afterwards does not re-key the entry.
			if ( PartsTable.ContainsKey( info.Category ) ) {
				PartsTable.Remove( info.Category );
			}
			PartsTable.Add(info.Category, info);
		}
		/// <summary>
		/// 武器分類リスト情報の削除.
		/// </summary>
		/// <param name="category">分類.</param>
		public void	RemovePartsInfo(EquipmentCategory category) {
			// Removing a category that is absent does nothing.
			if ( PartsTable.ContainsKey( category ) ) {
				PartsTable.Remove( category );
			}
		}
		/// <summary>
		/// 武器分類による、武器素材定義情報を所有しているかどうかチェック.
		/// </summary>
		/// <returns><c>true</c>, if partsinfo by category was hased, <c>false</c> otherwise.</returns>
		/// <param name="category">調べたい分類.</param>
		public bool	HasPartsInfoByCategory(EquipmentCategory category) {
			return PartsTable.ContainsKey(category);
		}

		/// <summary>
		/// テスト用のダミー武器情報を構築.
		/// </summary>
		public void	LoadDummy() {
			// ParseDummy has an empty body, so the values come from the constructor defaults plus
			// the block below.
			var partsInfo		= new PartsInfo();
			partsInfo.ParseDummy();
			{
				partsInfo.Category	= EquipmentCategory.Weapon;
				partsInfo.Attribute	= OmProjectSettings.Attribute.Default;
				// The int overload of Random.Range excludes its maximum, so this yields 1 to 17,
				// DoubleAxe through TwoHandedSword, and never None or Max.
				var weaponMotionType	= UnityEngine.Random.Range((int)WeaponMotionType.DoubleAxe, (int)WeaponMotionType.Max);
				partsInfo.WeaponMotion	= (WeaponMotionType)weaponMotionType;
			}

			// Unlike AddPartsInfo, this keeps an existing Weapon entry and drops the dummy.
			if ( PartsTable.ContainsKey( partsInfo.Category ) == false ) {
				PartsTable.Add(partsInfo.Category, partsInfo);
			}
		}

		/// <summary>
		/// An effect number sits in processEffectLoaders while it loads and moves to
		/// doneEffectLoaders once finished. effectTextures holds the images of finished loaders
		/// that produced any.
		/// </summary>
		private static Dictionary<int, AesBaseFileLoader> doneEffectLoaders= new Dictionary<int, AesBaseFileLoader>();
		private static Dictionary<int, AesBaseFileLoader> processEffectLoaders= new Dictionary<int, AesBaseFileLoader>();
		private static Dictionary<int, Texture2D[]> effectTextures= new Dictionary<int, Texture2D[]>();
		private const string EFFECT_FILE_PREFIX = "effect_";
		/// <summary>
		/// Set when ProcessEffectLoad is registered and cleared when it finishes, so the process is
		/// registered only once at a time.
		/// </summary>
		private static bool isPlayingEffectProcess= false;
		/// <summary>
		/// Maps a name key to an effect number. GetWeaponEffectImages reads it and uses each number
		/// to index effectTextures.
		/// </summary>
		private Dictionary<string, int> weaponEffectNumberTable= new Dictionary<string, int>();

		/// <summary>
		/// エフェクトロードを後片付け.
		/// </summary>
		public static void DisposeEffectLoader()
		{
			// Only finished loaders are disposed, so pending loaders and effectTextures stay.
			// Because effectTextures keeps its keys, LoadWeaponEffectAt still skips numbers whose
			// textures were loaded.
			foreach (var item in doneEffectLoaders)
			{
				item.Value.Dispose(true);
			}
			doneEffectLoaders.Clear();
		}
		/// <summary>
		/// エフェクト画像読み込み処理
		/// </summary>
		/// <returns></returns>
		public static bool ProcessEffectLoad()
		{
			if (processEffectLoaders != null)
			{
				// Finished keys are collected and removed after the loop, because removing from a
				// Dictionary while enumerating it throws.
				var removeNums = new List<int>();
				foreach (var item in processEffectLoaders)
				{
					if (item.Value.IsDone())
					{
						var images = item.Value.GetImages();
						if (images != null)
						{
							var textures = new List<Texture2D>();
							foreach (var image in images)
							{
								textures.Add(image);
							}
							// Dictionary.Add throws if textures for this number already exist. The
							// guard in LoadWeaponEffectAt keeps a number from being loaded twice
							// while its textures are held.
							effectTextures.Add(item.Key, textures.ToArray());
						}
						// A loader moves to the done table even when GetImages returned null, so
						// that number is not requested again until DisposeEffectLoader runs.
						removeNums.Add(item.Key);
						doneEffectLoaders.Add(item.Key, item.Value);
					}
				}
				foreach (var num in removeNums)
				{
					processEffectLoaders.Remove(num);
				}
				// For example, with two pending loaders of which one has finished, one remains, so
				// the method returns false and stays pending.
				if (processEffectLoaders.Count > 0)
				{
					return false;
				}
			}
			// Reached only when nothing is pending, which clears the flag that IsDone reports.
			isPlayingEffectProcess = false;
			return true;
		}

		/// <summary>
		/// 武器スケルトンのパス
		/// </summary>
		private static Dictionary<WeaponMotionType, string> weaponSkeletonPaths = new Dictionary<WeaponMotionType, string>()
		{
			{ WeaponMotionType.None, string.Empty },
			{ WeaponMotionType.DoubleAxe, "double_axe/AVT_da_SkeletonData" },
			{ WeaponMotionType.DoubleDagger, "double_dagger/AVT_dd_SkeletonData" },
			{ WeaponMotionType.DoubleFan, "double_fan/AVT_df_SkeletonData" },
			{ WeaponMotionType.DoubleSword, "double_sword/AVT_ds_SkeletonData" },
			{ WeaponMotionType.DoubleTonfa, "double_tonfa/AVT_dt_SkeletonData" },
			{ WeaponMotionType.FightFist, "fight_fist/AVT_ff_SkeletonData" },
			{ WeaponMotionType.FightKick, "fight_kick/AVT_fk_SkeletonData" },
			{ WeaponMotionType.MagicFloat, "magic_float/AVT_mf_SkeletonData" },
			{ WeaponMotionType.MagicShoot, "magic_shoot/AVT_ms_SkeletonData" },
			{ WeaponMotionType.PolearmLance, "polearm_lance/AVT_pl_SkeletonData" },
			{ WeaponMotionType.PolearmNaginata, "polearm_naginata/AVT_pn_SkeletonData" },
			{ WeaponMotionType.PolearmRod, "polearm_rod/AVT_pr_SkeletonData" },
			{ WeaponMotionType.PolearmScythe, "polearm_scythe/AVT_ps_SkeletonData" },
			{ WeaponMotionType.TwoHandedAxe, "twohanded_axe/AVT_ta_SkeletonData" },
			{ WeaponMotionType.TwoHandedHammer, "twohanded_hammer/AVT_th_SkeletonData" },
			{ WeaponMotionType.TwoHandedKatana, "twohanded_katana/AVT_tk_SkeletonData" },
			{ WeaponMotionType.TwoHandedSword, "twohanded_sword/AVT_ts_SkeletonData" },
		};

		/// <summary>
		/// 武器アトラスのパス
		/// </summary>
		private static Dictionary<WeaponMotionType, string> weaponAtlasPaths = new Dictionary<WeaponMotionType, string>()
		{
			{ WeaponMotionType.None, string.Empty },
			{ WeaponMotionType.DoubleAxe, "double_axe/AVT_da.atlas" },
			{ WeaponMotionType.DoubleDagger, "double_dagger/AVT_dd.atlas" },
			{ WeaponMotionType.DoubleFan, "double_fan/AVT_df.atlas" },
			{ WeaponMotionType.DoubleSword, "double_sword/AVT_ds.atlas" },
			{ WeaponMotionType.DoubleTonfa, "double_tonfa/AVT_dt.atlas" },
			{ WeaponMotionType.FightFist, "fight_fist/AVT_ff.atlas" },
			{ WeaponMotionType.FightKick, "fight_kick/AVT_fk.atlas" },
			{ WeaponMotionType.MagicFloat, "magic_float/AVT_mf.atlas" },
			{ WeaponMotionType.MagicShoot, "magic_shoot/AVT_ms.atlas" },
			{ WeaponMotionType.PolearmLance, "polearm_lance/AVT_pl.atlas" },
			{ WeaponMotionType.PolearmNaginata, "polearm_naginata/AVT_pn.atlas" },
			{ WeaponMotionType.PolearmRod, "polearm_rod/AVT_pr.atlas" },
			{ WeaponMotionType.PolearmScythe, "polearm_scythe/AVT_ps.atlas" },
			{ WeaponMotionType.TwoHandedAxe, "twohanded_axe/AVT_ta.atlas" },
			{ WeaponMotionType.TwoHandedHammer, "twohanded_hammer/AVT_th.atlas" },
			{ WeaponMotionType.TwoHandedKatana, "twohanded_katana/AVT_tk.atlas" },
			{ WeaponMotionType.TwoHandedSword, "twohanded_sword/AVT_ts.atlas" },
		};

		/// <summary>
		/// 武器スケルトンのパスを取得
		/// </summary>
		/// <param name="type">武器種.</param>
		/// <returns>The weapon skeleton path.</returns>
		public static string GetWeaponSkeletonPath(WeaponMotionType type)
		{
			// For example, DoubleAxe gives "double_axe/AVT_da_SkeletonData.asset". None gives
			// ".asset" because its entry is an empty string, and a type missing from the table,
			// such as Max, gives an empty string.
			if (weaponSkeletonPaths.ContainsKey(type))
			{
				return weaponSkeletonPaths[type] + ".asset";
			}
			return string.Empty;
		}

		/// <summary>
		/// 必要エフェクト画像の事前読み込み
		/// </summary>
		public void	LoadWeaponEffectImages() {
			// Without a Weapon entry the method returns immediately.
			if (PartsTable.ContainsKey(EquipmentCategory.Weapon) == false)
			{
				return;
			}
		}

		/// <summary>
		/// アトラス情報から画像キー名の一覧を得る
		/// </summary>
		/// <param name="textAsset">アトラス情報.</param>
		/// <returns>画像キー名一覧</returns>
		protected List<string> ParseAtlasInfo(TextAsset textAsset)
		{
			var keyNames = new List<string>();
			if (textAsset != null)
			{
				// Lines are split on "\n" only. A key is held until the next name line or ".png"
				// line, or the end of the text, confirms it. For the lines "a.png", "size: 1",
				// "Eff_01", "  xy: 0", "Eff_02", the result is [Eff_01, Eff_02].
				string[] lines = textAsset.text.Split(new string[] { "\n" }, StringSplitOptions.None);
				bool hasKey = false;
				string keyName = string.Empty;
				foreach (string line in lines)
				{
					// Lines starting with whitespace are skipped, and so is any line containing a
					// colon anywhere.
					if (Regex.IsMatch(line, "^\\s") || Regex.IsMatch(line, "^.*:"))
					{
						continue;
					}
					if (line.EndsWith(".png"))
					{
						if (hasKey && !string.IsNullOrEmpty(keyName))
						{
							keyNames.Add(keyName);
						}
						// A ".png" line flushes the pending key, and the png name itself is never
						// added.
						hasKey = false;
					}
					else if (line.Length > 0)
					{
						if (hasKey && !string.IsNullOrEmpty(keyName))
						{
							keyNames.Add(keyName);
						}
						hasKey = true;
						keyName = string.Copy(line);
					}
				}
				// This flushes the last key, which no following line confirmed.
				if (hasKey && !string.IsNullOrEmpty(keyName))
				{
					keyNames.Add(keyName);
				}
			}
			return keyNames;
		}

		/// <summary>
		/// エフェクト読み込みが完了しているか
		/// </summary>
		/// <returns>完了していれば true</returns>
		public bool IsDone()
		{
			// The flag is static, so the answer covers loads started by any instance.
			return !isPlayingEffectProcess;
		}

		/// <summary>
		/// エフェクト読み込み
		/// </summary>
		/// <param name="effectNum">対象エフェクト番号</param>
		private void LoadWeaponEffectAt(int effectNum)
		{
			// ロード済みでない場合は実行
			if (!doneEffectLoaders.ContainsKey(effectNum) &&
				!processEffectLoaders.ContainsKey(effectNum) &&
				!effectTextures.ContainsKey(effectNum))
			{
				// For effectNum 5 this builds "weapon_effect/effect_05" followed by the configured
				// extension. D2 pads to at least two digits, so 123 stays "123".
				string assetPath = string.Format(
					"weapon_effect/{0}{1:D2}{2}",
					EFFECT_FILE_PREFIX,
					effectNum,
					Torteza.AppConfig.AesAssetBundleExtension
					);
				var fileLoader = ResourceManager.LoadAssetFile(assetPath, null, null, false, false);
				// The loader is stored before the process is registered, so the first call to
				// ProcessEffectLoad already sees it.
				processEffectLoaders.Add(effectNum, fileLoader);
				// プロセス起動
				if (!isPlayingEffectProcess)
				{
					isPlayingEffectProcess = true;
					Main.RegistProceses(ProcessEffectLoad);
				}
			}
		}

		/// <summary>
		/// 武器エフェクト画像群を取得
		/// </summary>
		/// <returns>武器の攻撃動作属性別エフェクト画像一覧</returns>
		public Dictionary<string, Texture2D> GetWeaponEffectImages()
		{
			if (PartsTable.ContainsKey(EquipmentCategory.Weapon) == false)
			{
				return null;
			}
			var effectDict = new Dictionary<string, Texture2D>();
			// 武器属性のエフェクト文字列
			string suffix = OmProjectSettings.GetAttributeSuffix(GetWeaponAttribute());
			foreach (var item in weaponEffectNumberTable)
			{
				// Every number in weaponEffectNumberTable must already have textures here, or the
				// indexer throws KeyNotFoundException.
				var texs = effectTextures[item.Value];
				foreach (var tex in texs)
				{
					// The first texture whose name ends with the suffix is used. If none matches,
					// that key is left out of the result.
					if (tex.name.EndsWith(suffix))
					{
						effectDict.Add(item.Key, tex);
						break;
					}
				}
			}
			return effectDict;
		}

		/// <summary>
		/// 武器属性の取得
		/// </summary>
		/// <returns>武器属性</returns>
		public OmProjectSettings.Attribute GetWeaponAttribute()
		{
			// Without a Weapon entry the method returns Attribute.Default.
			if (PartsTable.ContainsKey(EquipmentCategory.Weapon))
			{
				return PartsTable[EquipmentCategory.Weapon].Attribute;
			}
			return OmProjectSettings.Attribute.Default;
		}

		/// <summary>
		/// 武器属性の設定
		/// </summary>
		/// <param name="attr">武器属性.</param>
		public void SetWeaponAttribute(OmProjectSettings.Attribute attr) {
			// Without a Weapon entry this does nothing. Otherwise the stored attribute is
			// re-encrypted.
			if (PartsTable.ContainsKey(EquipmentCategory.Weapon)) {
				PartsTable[EquipmentCategory.Weapon].Attribute	= attr;
			}
		}

		/// <summary>
		/// 武器タイプの取得
		/// </summary>
		/// <returns>武器タイプ種別</returns>
		public WeaponMotionType GetWeaponMotionType()
		{
			// Without a Weapon entry the method returns None.
			if (PartsTable.ContainsKey(EquipmentCategory.Weapon))
			{
				return PartsTable[EquipmentCategory.Weapon].WeaponMotion;
			}
			return WeaponMotionType.None;
		}

		/// <summary>
		/// atlasキーからエフェクト番号を得る
		/// </summary>
		/// <returns>The effect number by atlas key.</returns>
		/// <param name="atlasKey">Atlas key.</param>
		private int GetEffectNumberByAtlasKey(string atlasKey)
		{
		    // The value stays -1 only when neither prefix matches. A failed TryParse sets num to
		    // 0, so "Eff_x" gives 0, while "Eff_12" gives 12 and "effect_07" gives 7. Replace
		    // strips every occurrence of the prefix, not just the leading one.
		    int num = -1;
		    if (atlasKey.StartsWith("Eff_")) {
				if (Int32.TryParse(atlasKey.Replace("Eff_", string.Empty), out num)) {
				}
		    }
		    else if (atlasKey.StartsWith(EFFECT_FILE_PREFIX)) {
				if (Int32.TryParse(atlasKey.Replace(EFFECT_FILE_PREFIX, string.Empty), out num)) {
				}
		    }
			return num;
		}
	}
}
