// Stand-in for the server side of the AvoEx AES format (the server's own copy; it does not reference the game).
using System;
using System.Security.Cryptography;
using System.Text;

namespace GameServer {
	// AES-128-CBC, PKCS7, random 16-byte IV in front of the cipher text, Base64.
	// Key = first 16 bytes of SHA-256(UTF-8(STANDIN_AES_KEY)), default text "stand-in aes key".
	public static class AesText {
		static byte[] Key() {
			string text = Environment.GetEnvironmentVariable("STANDIN_AES_KEY");
			if (string.IsNullOrEmpty(text)) text = "stand-in aes key";
			return SHA256.HashData(Encoding.UTF8.GetBytes(text)).AsSpan(0, 16).ToArray();
		}

		public static string Encrypt(string plain) {
			using (var aes = Aes.Create()) {
				aes.Key = Key();
				aes.GenerateIV();
				byte[] body = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV, PaddingMode.PKCS7);
				byte[] all = new byte[16 + body.Length];
				aes.IV.CopyTo(all, 0);
				body.CopyTo(all, 16);
				return Convert.ToBase64String(all);
			}
		}

		public static string Decrypt(string base64) {
			byte[] all = Convert.FromBase64String(base64);
			if (all.Length < 32) throw new FormatException("cipher text too short");
			using (var aes = Aes.Create()) {
				aes.Key = Key();
				byte[] plain = aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16), PaddingMode.PKCS7);
				return Encoding.UTF8.GetString(plain);
			}
		}
	}
}
