/*
 * TryGetValueJ is the one path for all reads. TryGetRaw rejects a null dictionary, a missing key
 * or a null value, then TryConvert turns the raw value into the requested type. The enum and ulong
 * helpers only forward to it.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Torteza
{
	/// <summary>
	/// MiniJSONで読んだ辞書から既定値付きで値を取り出す.
	/// サーバーは同じ項目を文字列でも数値でも送る ("result":"1" と "result":1、数値は long か double) ので、
	/// 呼び出し側の型に変換して返す. 辞書が null、キーが無い、値が null、変換できない時は既定値.
	/// </summary>
	public static class JsonAccessor
	{
		public static T TryGetValueJ<T>(this IDictionary dict, string key, T defaultValue = default(T))
		{
			object value;
			if (!TryGetRaw(dict, key, out value))
				return defaultValue;

			object result;
			if (TryConvert(value, typeof(T), out result))
				return (T)result;

			return defaultValue;
		}

		// 数値 (1 でも "1" でも) は値として、それ以外の文字列は名前として読む
		public static T TryGetEnumJ<T>(this IDictionary dict, string key, T defaultValue) where T : struct, Enum
		{
			return TryGetValueJ(dict, key, defaultValue);
		}

		public static ulong TryGetValueUlong(this IDictionary dict, string key, ulong defaultValue)
		{
			return TryGetValueJ(dict, key, defaultValue);
		}

		private static bool TryGetRaw(IDictionary dict, string key, out object value)
		{
			value = null;
			if (dict == null || key == null || !dict.Contains(key))
				return false;

			value = dict[key];
			return value != null;
		}

		private static bool TryConvert(object value, Type type, out object result)
		{
			result = null;
			// A value that is already of the type is returned as it is. A long asked for as int is
			// not an instance of int, so it goes on to conversion.
			if (type.IsInstanceOfType(value)) {
				result = value;
				return true;
			}

			if (!(value is IConvertible))
				return false;

			string text = value as string;
			try {
				if (type.IsEnum) {
					object number;
					// An enum first tries the value as a number, so "3" becomes long 3 and then
					// the member with value 3. Enum.ToObject also accepts values the enum does not
					// define. Otherwise the name is matched ignoring case, and an unknown name
					// throws, which gives the default.
					if (TryConvert(value, typeof(long), out number)) {
						result = Enum.ToObject(type, (long)number);
						return true;
					}
					if (text == null)
						return false;
					result = Enum.Parse(type, text.Trim(), true);
					return true;
				}

				if (type == typeof(string)) {
					result = Convert.ToString(value, CultureInfo.InvariantCulture);
					return true;
				}

				if (!typeof(IConvertible).IsAssignableFrom(type))
					return false;

				// "1.5" を整数で、"1" を bool で読む時は一度 double にする
				if (text != null) {
					try {
						// Example: "1.5" as int fails here with FormatException, then becomes
						// double 1.5, which Convert rounds to even, giving 2. "1" as bool also
						// fails here, and double 1 converts to true.
						result = Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
						return true;
					} catch (FormatException) {
					}
					double d;
					// The untrimmed text is fine here, because NumberStyles.Float allows leading
					// and trailing spaces.
					if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
						return false;
					value = d;
				}

				result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				return true;
			} catch (Exception) {
				// 範囲外 (負数を ulong など) や読めない文字列
				result = null;
				return false;
			}
		}
	}
}
