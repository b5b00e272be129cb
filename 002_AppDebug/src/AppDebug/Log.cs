/*
 * Debug logging calls that the compiler keeps only when a symbol is defined: BUILD_TARGET_DEBUG or
 * BUILD_TARGET_STAGING for Print, Warning and Error, and DEBUG_LOG_INFO for Info.
 */
using System.Diagnostics;

namespace AppDebug
{
	// デバッグログ出力
	public static class Log
	{
		[Conditional("BUILD_TARGET_DEBUG")]
		[Conditional("BUILD_TARGET_STAGING")]
		public static void Print(string str)
		{
		}

		[Conditional("BUILD_TARGET_DEBUG")]
		[Conditional("BUILD_TARGET_STAGING")]
		public static void Warning(string str)
		{
		}

		[Conditional("BUILD_TARGET_DEBUG")]
		[Conditional("BUILD_TARGET_STAGING")]
		public static void Error(string str)
		{
		}

		[Conditional("DEBUG_LOG_INFO")]
		public static void Info(string str)
		{
		}
	}
}
