// Stand-in for AvoEx's AES helper: AES-128-CBC/PKCS7 with the stand-in's own key (setting STANDIN_AES_KEY), not the game's.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace AvoEx {
	// Text format: Base64(16-byte IV + cipher text); bytes format: IV + cipher text.
	// Key = first 16 bytes of SHA-256(UTF-8(STANDIN_AES_KEY)), default text "stand-in aes key".
	// Failures (wrong key, not our format) give null / default, never the plain text.
	public static class AesEncryptor {
		const string DefaultKeyText = "stand-in aes key";
		static readonly object keyLock = new object();
		static string keyText;
		static byte[] key;

		static Aes Create() {
			string text = Environment.GetEnvironmentVariable("STANDIN_AES_KEY");
			if (string.IsNullOrEmpty(text)) text = DefaultKeyText;
			var aes = Aes.Create();
			lock (keyLock) {
				if (text != keyText) {
					key = SHA256.HashData(Encoding.UTF8.GetBytes(text)).AsSpan(0, 16).ToArray();
					keyText = text;
				}
				aes.Key = key;
			}
			return aes;
		}

		static byte[] EncryptBytes(byte[] plain) {
			using (var aes = Create()) {
				byte[] iv = RandomNumberGenerator.GetBytes(16);
				byte[] cipher = aes.EncryptCbc(plain, iv, PaddingMode.PKCS7);
				byte[] all = new byte[16 + cipher.Length];
				iv.CopyTo(all, 0);
				cipher.CopyTo(all, 16);
				return all;
			}
		}

		static byte[] DecryptBytes(byte[] data, int offset, byte[] iv) {
			if (data == null || iv == null || iv.Length != 16) return null;
			int len = data.Length - offset;
			if (len <= 0 || len % 16 != 0) return null;
			try {
				using (var aes = Create()) return aes.DecryptCbc(data.AsSpan(offset, len), iv, PaddingMode.PKCS7);
			} catch (CryptographicException) {
				return null;
			}
		}

		static byte[] FromBase64(string s) {
			if (string.IsNullOrEmpty(s)) return null;
			try { return Convert.FromBase64String(s); } catch (FormatException) { return null; }
		}

		public static byte[] Decrypt(byte[] data) {
			if (data == null || data.Length < 32) return null;
			return DecryptBytes(data, 16, data.AsSpan(0, 16).ToArray());
		}

		public static string Encrypt(string value) {
			return value == null ? null : Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(value)));
		}

		public static string Encrypt(int value) { return Encrypt(value.ToString(CultureInfo.InvariantCulture)); }
		public static string Encrypt(float value) { return Encrypt(value.ToString("R", CultureInfo.InvariantCulture)); }
		public static string Encrypt(bool value) { return Encrypt(value ? "true" : "false"); }
		public static string Encrypt(ulong value) { return Encrypt(value.ToString(CultureInfo.InvariantCulture)); }

		public static string DecryptString(string value) {
			byte[] data = FromBase64(value);
			if (data == null || data.Length < 32) return null;
			byte[] plain = Decrypt(data);
			return plain == null ? null : Encoding.UTF8.GetString(plain);
		}

		public static int DecryptInt(string value) {
			int.TryParse(DecryptString(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v);
			return v;
		}

		public static float DecryptFloat(string value) {
			float.TryParse(DecryptString(value), NumberStyles.Float, CultureInfo.InvariantCulture, out float v);
			return v;
		}

		public static bool DecryptBool(string value) {
			bool.TryParse(DecryptString(value), out bool v);
			return v;
		}

		public static ulong DecryptULong(string value) {
			ulong.TryParse(DecryptString(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong v);
			return v;
		}

		// 16 random ASCII letters/digits, so the IV survives the callers' UTF-8 string round trip.
		public static byte[] GenerateIV() {
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			byte[] iv = new byte[16];
			for (int i = 0; i < iv.Length; i++) iv[i] = (byte)chars[RandomNumberGenerator.GetInt32(chars.Length)];
			return iv;
		}

		// Reply format: Base64(cipher text) made with the given IV (no IV in front); gives the UTF-8 plain text.
		public static string DecryptIV(string value, byte[] iv) {
			byte[] plain = DecryptBytes(FromBase64(value), 0, iv);
			return plain == null ? null : Encoding.UTF8.GetString(plain);
		}
	}
}
