/*
 * Keeps device play statistics in one string-keyed table, saved as JSON under a single PlayerPrefs
 * key through OmPlayerPrefs. These are boot time, play days, minutes played, boots per day and in
 * total, first payment time and payment total. The static Initialize builds the singleton by
 * loading or creating the table, and then counts a boot. The static Pause, Active and AddPayment
 * calls do nothing until Initialize has run. Each update rewrites the whole JSON string and
 * flushes PlayerPrefs. OmPlayerPrefs is a thin static wrapper over Unity's PlayerPrefs that passes
 * keys through ConvertKey, which returns them unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Belredor.UnitySpine;
using Belredor.Data;

namespace Belredor
{
	public class PlayerInfo
	{
		/// <summary>
		/// Only Initialize creates this, and every static entry point checks it for null first.
		/// </summary>
		private static PlayerInfo instance = null;
		private const string SAVE_KEY = "player_info_save";
		private const string KEY_BOOT_TIME = "player_info_boot";
		private const string KEY_PLAY_DAYS_TOTAL = "player_play_days";
		private const string KEY_PLAY_MINUTES_TOTAL = "player_play_minutes";
		private const string KEY_PAUSE_BEFORE_TIME = "player_pause_before_time";
		private const string KEY_BOOT_COUNT_ONE_DAY = "player_boot_count_one_day";
		private const string KEY_BOOT_COUNT_TOTAL = "player_boot_count_total";
		private const string KEY_PAYMENT_FIRST_TIME = "player_payment_first_time";
		private const string KEY_PAYMENT_TOTAL = "player_payment_total";

		/// <summary>
		/// Holds ints, doubles and date strings. After a JSON round trip a number may come back as
		/// another numeric type, so the getters parse each value's text instead of casting it.
		/// </summary>
		private Dictionary<string, object> saveInfo;
		/// <summary>
		/// The moment the current play session began. _Active sets it and _Pause reads it to
		/// measure minutes played, and it is never persisted.
		/// </summary>
		private DateTime playStartTime;

		public PlayerInfo()
		{
		}

		public static void Initialize()
		{
			if (instance == null) {
				instance = new PlayerInfo();
				instance._Initialize();
			}
		}

		/// <summary>
		/// Replaces every stored statistic with fresh defaults and saves at once. playStartTime is
		/// left as it was, so the next pause still adds the minutes since the last activation.
		/// </summary>
		public static void Clear()
		{
			if (instance != null) {
				instance.SetupInitializeData();
			}
		}

		public static void Pause()
		{
			if (instance != null) {
				instance._Pause();
			}
		}

		public static void Active()
		{
			if (instance != null) {
				instance._Active();
			}
		}

		public static void AddPayment( double paymentJp )
		{
			if (instance != null) {
				instance._AddPayment(paymentJp);
			}
		}

		private void _Initialize()
		{
			// The final true routes the key through ConvertKey, the same way Save does. An empty
			// or missing string means the table has never been saved.
			string saveStr = OmPlayerPrefs.GetString(SAVE_KEY, string.Empty, true);
			if (!string.IsNullOrEmpty(saveStr)) {
				// A fresh table is created first, so it stays in place if the text does not
				// deserialize to a dictionary.
				saveInfo = new Dictionary<string, object>();
				Parse(saveStr);
			} else {
				SetupInitializeData();
			}

			// isBoot is true here, so this start counts as a boot. On first run the pause time
			// that SetupInitializeData just stamped makes the gap zero, which leaves one boot
			// today and one play day.
			_Active(true);
		}

		private void _Pause()
		{
			//プレイ時間保存
			double playMinutes = (DateTime.Now - playStartTime).TotalMinutes;
			double totalPlayMinutes = GetParamDouble(KEY_PLAY_MINUTES_TOTAL, 0);
			SetParam(KEY_PLAY_MINUTES_TOTAL, totalPlayMinutes + playMinutes);
			//終了時刻保存
			SetParam(KEY_PAUSE_BEFORE_TIME, DateTime.Now);
			Save();
		}

		/// <summary>
		/// Runs on boot and on each resume. A missing stamp reads as DateTime.MinValue, so it
		/// always counts as a new day.
		/// </summary>
		private void _Active( bool isBoot = false )
		{
			playStartTime = DateTime.Now;
			DateTime beforeTime = GetParamDateTime(KEY_PAUSE_BEFORE_TIME);
			double diff = (playStartTime - beforeTime).TotalDays;
			// Example: a stamp 25 hours old gives a diff of about 1.04 and counts a new play day,
			// while 23 hours gives 0.96 and does not. The stamp is refreshed on every pause and
			// activation, so the gap is measured from the last use, not from midnight.
			if (diff >= 1) {
				//デイリーフラグ解除
				int playDaysCount = GetParamInt(KEY_PLAY_DAYS_TOTAL, 0);
				playDaysCount += 1;
				SetParam(KEY_PLAY_DAYS_TOTAL, playDaysCount);

				if (isBoot) {
					int bootOneDay = GetParamInt(KEY_BOOT_COUNT_ONE_DAY, 0);
					int bootTotal = GetParamInt(KEY_BOOT_COUNT_TOTAL, 0);
					// The previous day's boots are folded into the total, and this boot starts the
					// new day at 1. The total therefore trails by the current day's boots. For
					// example, a per-day count of 3 and a total of 5 become 1 and 8.
					bootTotal += bootOneDay;
					SetParam(KEY_BOOT_COUNT_ONE_DAY, 1);
					SetParam(KEY_BOOT_COUNT_TOTAL, bootTotal);
				}
			} else {
				if (isBoot) {
					int bootOneDay = GetParamInt(KEY_BOOT_COUNT_ONE_DAY, 0);
					SetParam(KEY_BOOT_COUNT_ONE_DAY, bootOneDay + 1);
				}
			}
			//開始時刻保存
			SetParam(KEY_PAUSE_BEFORE_TIME, playStartTime);
			Save();
		}

		/// <summary>
		/// This instance method is reached through the static AddPayment. The HasParam check means
		/// the first-payment time is written only once. The amount is added to the running total,
		/// so 120 on top of 480 stores 600.
		/// </summary>
		public void _AddPayment( double paymentJp )
		{
			if (!HasParam(KEY_PAYMENT_FIRST_TIME)) {
				SetParam(KEY_PAYMENT_FIRST_TIME, DateTime.Now);
			}
			double totalPayment = GetParamDouble(KEY_PAYMENT_TOTAL, 0);
			totalPayment += paymentJp;
			SetParam(KEY_PAYMENT_TOTAL, totalPayment);
			Save();
		}

		/// <summary>
		/// Does nothing while saveInfo is null. Otherwise it serializes the whole table and flushes
		/// PlayerPrefs to disk.
		/// </summary>
		public void Save()
		{
			if (saveInfo != null) {
				string saveStr = Json.Serialize(saveInfo);
				OmPlayerPrefs.SetString(SAVE_KEY, saveStr, true);
				OmPlayerPrefs.Save();
			}
		}

		private void Parse( string saveStr )
		{
			// Text that is not a JSON object leaves the table prepared by _Initialize untouched.
			IDictionary table = Json.Deserialize(saveStr) as IDictionary;
			if (table != null) {
				saveInfo = table as Dictionary<string, object>;
			}
		}

		private void SetupInitializeData()
		{
			saveInfo = new Dictionary<string, object>();
			DateTime now = DateTime.Now;
			// When the account file's creation time is present, it becomes the boot time instead
			// of now. DateTime.Parse throws if that text is not a recognizable date.
			string accountFileCreateDateTime = global::Account.Controller.GetAccountFileCreateDateTime();
			DateTime bootTime;
			if (!string.IsNullOrEmpty(accountFileCreateDateTime)) {
				bootTime = DateTime.Parse(accountFileCreateDateTime);
			} else {
				bootTime = now;
			}
			SetParam(KEY_BOOT_TIME, bootTime);

			// Counts start at one play day and zero boots. The first-payment time is left absent,
			// so _AddPayment can detect the first purchase.
			SetParam(KEY_PLAY_DAYS_TOTAL, 1);
			SetParam(KEY_PLAY_MINUTES_TOTAL, 0d);
			// Stamping now keeps the next _Active from seeing a day-long gap.
			SetParam(KEY_PAUSE_BEFORE_TIME, now);

			SetParam(KEY_BOOT_COUNT_ONE_DAY, 0);
			SetParam(KEY_BOOT_COUNT_TOTAL, 0);

			SetParam(KEY_PAYMENT_TOTAL, 0d);

			Save();
		}

		/// <summary>
		/// Overwrites a key by removing any existing entry first. DateTime values are stored as
		/// fixed-format strings, so they survive JSON.
		/// </summary>
		private void SetParam( string key, object value )
		{
			if (saveInfo == null) return;

			if (saveInfo.ContainsKey(key)) {
				saveInfo.Remove(key);
			}
			if (value is DateTime) {
				DateTime dateTime = (DateTime)value;
				value = ToSaveDateString(dateTime);
			}
			saveInfo.Add(key, value);
		}

		private bool HasParam( string key )
		{
			if (saveInfo != null && saveInfo.ContainsKey(key)) {
				return true;
			}
			return false;
		}

		private int GetParamInt( string key, int defValue = 0 )
		{
			if (saveInfo != null && saveInfo.ContainsKey(key)) {
				// Parsing the text accepts whatever numeric type JSON produced. Text that will not
				// parse falls back to defValue.
				string numStr = saveInfo[key].ToString();
				int value = 0;
				if (int.TryParse(numStr, out value)) {
					return value;
				}
			}
			return defValue;
		}

		private double GetParamDouble( string key, double defValue = 0d )
		{
			if (saveInfo != null && saveInfo.ContainsKey(key)) {
				string numStr = saveInfo[key].ToString();
				double value = 0d;
				if (double.TryParse(numStr, out value)) {
					return value;
				}
			}
			return defValue;
		}

		/// <summary>
		/// A missing key returns DateTime.MinValue, which _Active treats as more than a day old.
		/// </summary>
		private DateTime GetParamDateTime( string key )
		{
			if ( saveInfo != null && saveInfo.ContainsKey(key)) {
				string dateStr = saveInfo[key].ToString();
				DateTime value = ToSaveDateTime(dateStr);
				return value;
			}
			return DateTime.MinValue;
		}

		private string ToSaveDateString( DateTime date )
		{
			return date.ToString("yyyy-MM-dd HH:mm:ss");
		}

		private DateTime ToSaveDateTime( string str )
		{
			// The string must match ToSaveDateString's pattern exactly, because ParseExact throws
			// on any other shape.
			DateTime date = DateTime.ParseExact(str, "yyyy-MM-dd HH:mm:ss", null);
			return date;
		}
	}
}

/// <summary>
/// Getters check HasKey first, so the supplied default is returned only for a missing key.
/// </summary>
public class OmPlayerPrefs
{
	public static bool isInitialized = false;
	static List<string> keys = new List<string>();

	static void Initialize()
	{
		isInitialized = true;
	}

	public static void SetInt( string key, int val, bool isUsedConvert = true )
	{
		if (isUsedConvert) {
			key = ConvertKey(key);
		}
		PlayerPrefs.SetInt(key, val);
	}
	public static void SetFloat( string key, float val, bool isUsedConvert = true )
	{
		if (isUsedConvert) {
			key = ConvertKey(key);
		}
		PlayerPrefs.SetFloat(key, val);
	}
	public static void SetString( string key, string val, bool isUsedConvert = true )
	{
		if (isUsedConvert) {
			key = ConvertKey(key);
		}
		PlayerPrefs.SetString(key, val);
	}

	public static int GetInt( string key, int val = 0, bool isUsedConvert = true )
	{
		if (isUsedConvert) {
			key = ConvertKey(key);
		}
		if (PlayerPrefs.HasKey(key)) {
			return PlayerPrefs.GetInt(key);
		} else {
			return val;
		}
	}
	public static float GetFloat( string key, float val = 0, bool isUsedConvert = true )
	{
		if (isUsedConvert) {
			key = ConvertKey(key);
		}
		if (PlayerPrefs.HasKey(key)) {
			return PlayerPrefs.GetFloat(key);
		} else {
			return val;
		}
	}
	public static string GetString( string key, string def = null, bool isUsedConvert = true )
	{
		if (isUsedConvert) {
			key = ConvertKey(key);
		}
		if (PlayerPrefs.HasKey(key)) {
			return PlayerPrefs.GetString(key, def);
		} else {
			return def;
		}
	}

	/// <summary>
	/// HasKey and Delete always convert the key, while the setters and getters convert only when
	/// asked.
	/// </summary>
	public static bool HasKey( string key )
	{
		key = ConvertKey(key);
		return PlayerPrefs.HasKey(key);
	}

	/// <summary>
	/// Writes pending PlayerPrefs changes to disk, which the setters alone do not do.
	/// </summary>
	public static void Save()
	{
		PlayerPrefs.Save();
	}

	public static void Delete( string key )
	{
		string convertKey = ConvertKey(key);
		if (PlayerPrefs.HasKey(convertKey)) {
			PlayerPrefs.DeleteKey(convertKey);
		}
	}

	/// <summary>
	/// Clears every PlayerPrefs entry, including PlayerInfo's saved table and the gender and avatar
	/// keys written by OmGlobalValues.
	/// </summary>
	public static void DeleteAll()
	{
		PlayerPrefs.DeleteAll();
	}

	private static string ConvertKey( string baseKey )
	{
		// Returns the key unchanged, so isUsedConvert does not alter the stored key.
		return baseKey;
	}
}
