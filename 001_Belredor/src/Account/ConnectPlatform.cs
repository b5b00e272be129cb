/*
 * Builds generated login credentials for an automatic account and supplies fixed account-target
 * and app-id values. Both generators mix clock values with random numbers.
 */
using System;

using UnityEngine;

namespace Account
{
	public static class ConnectPlatform
	{
		public const int ACCOUNT_TARGET_DEVELOP = 0;
		public const int ACCOUNT_TARGET_STAGING = 1;
		public const int ACCOUNT_TARGET_RELEASE = 2;

		public static string MakeAutoAccount()
		{
			System.Random rand = new System.Random ();
			return "autoTorteza" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + (rand.Next (1048576).ToString("0d8"));
		}

		public static string MakeAutoPassword()
		{
			int aValue = (int)(UnityEngine.Time.deltaTime * 1000f);
			int bValue = (int)(UnityEngine.Time.time * 100f);
			// bValue is elapsed game time in hundredths of a second, and aValue is the last
			// frame's duration in milliseconds. Each x5 block prints a value below 1048576
			// (0xFFFFF) as exactly five hex digits.
			return "eaConnect" + bValue.ToString("0d10") + aValue.ToString("0d4") + (NextSecureInt (1048576).ToString("0d8"))
				+ NextSecureInt (1048576).ToString("x5") + NextSecureInt (1048576).ToString("x5")
				+ NextSecureInt (1048576).ToString("x5") + NextSecureInt (1048576).ToString("x5")
				+ NextSecureInt (1048576).ToString("x5");
		}

		private static int NextSecureInt(int maxValue)
		{
			byte[] bytes = new byte[4];
			System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider ();
			rng.GetBytes (bytes);
			// Returns 0 to maxValue - 1 by reading the four provider bytes as an unsigned 32-bit
			// value and taking it modulo maxValue.
			return (int)(BitConverter.ToUInt32 (bytes, 0) % (uint)maxValue);
		}

		public static int GetConnectAppId()
		{
			return 1;
		}
	}
}
