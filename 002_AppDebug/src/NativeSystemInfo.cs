/*
 * Unity component that wraps Android Java classes. It reports device details such as OS version,
 * locale, IDs, free storage and data directory, and it sets native flags such as build target,
 * wake lock and hardware acceleration. GetInstance(int) is the entry point: it adds the single
 * component to a new GameObject, sends the build target and caches the OS version string. Instance
 * methods call the Java object held in nativeInstance. IDs, OS version and locale sit in static
 * fields, so they outlive Clear. Locale stays null until Initialize runs.
 */
using UnityEngine;

/// <summary>
/// Android端末のシステム情報を取得するクラス
/// </summary>
public class NativeSystemInfo : MonoBehaviour
{
	/// <summary>
	/// Compared with the value from getFreeStorageSize, in whatever unit the Java side returns.
	/// </summary>
	public const double	LIMIT_FREE_STORAGE_SIZE	= 200; // 空き容量の下限値
	public const string ANDROID_CLASS			= "jp.co.torteza.norratro_alliance.SystemInfo";

	public const int SERVER_TARGET_JAPAN = 0;
	public const int SERVER_TARGET_AMERICA = 1;

	AndroidJavaObject			nativeInstance		= null;

	/// <summary>
	/// Singleton
	/// </summary>
	private static NativeSystemInfo Instance = null;

	/// <summary>
	/// Cached across instances; null means not yet fetched.
	/// </summary>
	private static string uuId = null;
	private static string adId = null;

	// コンストラクタ
	private NativeSystemInfo()
	{
		nativeInstance = new AndroidJavaObject(ANDROID_CLASS);
		nativeInstance.Call("Init");
		
		if(this.CheckTerminalIllegal())
		{
		}
	}


	private static string _DocumentsPath = string.Empty;
	private static string _CachesPath = string.Empty;
	private static string _DeviceOs = string.Empty;

	public static string Locale { get; private set; }
	public static string DocumentsPath { get { return _DocumentsPath; } }
	public static string Caches { get { return _CachesPath; } }
	public static string DeviceOs { get { return _DeviceOs; } }
	public static double DeviceOsValue
	{
		get
		{
			double nDeviceOS = 0;
			if(string.IsNullOrEmpty(_DeviceOs))
			{
				return nDeviceOS;
			}

			// Takes the first three characters, for example "4.4.2" gives "4.4" and 4.4, while a
			// shorter string such as "10" is taken whole.
			int nLast = _DeviceOs.Length >= 3 ? 3 : _DeviceOs.Length;
			string str = _DeviceOs.Substring(0 , nLast);
			bool bRes = double.TryParse ( str , out nDeviceOS );
			if( !bRes )
			{
				// The prefix is parsed with the current culture's number format, and a failed
				// parse gives 0, the same as an empty OS string.
				return 0;
			}

			return nDeviceOS;
		}
	}
	
	/// <summary>
	/// インスタンス取得
	/// </summary>
	public static NativeSystemInfo GetInstance()
	{
		// Returns null until GetInstance(int) has run, and again after Clear.
		return Instance;
	}

	/// <summary>
	/// インスタンスを破棄
	/// </summary>
	public static void Clear()
	{
		if(Instance != null)
		{
			GameObject.Destroy(Instance.gameObject);
			// The static caches are kept, so a new instance reuses the old IDs, OS string and
			// locale.
			Instance = null;
		}
	}

	/// <summary>
	/// インスタンス取得
	/// </summary>
	public static NativeSystemInfo GetInstance(int buildTarget)
	{
		// The buildTarget argument is only applied on first creation, and later calls ignore it.
		if(Instance == null)
		{
			// 所有しているAndroidJavaClassにNativeのインスタンスが登録されるので
			// AddComponent<>でインスタンス生成する必要がある。
			Instance = new GameObject("NativeSystemInfo").AddComponent<NativeSystemInfo>();

			// ビルドターゲットを設定
			SetBuildTarget(buildTarget);

			// The OS string is fetched only here, so DeviceOs stays empty if GetInstance(int) is
			// never called.
			AndroidJavaClass nativeClass = new AndroidJavaClass("jp.co.torteza.util.PhoneInfo");
			_DeviceOs = nativeClass.CallStatic<string>("getNativeOsVersion");
		}
		return Instance;
	}

	/// <summary>
	/// デバッグ用ドメインを設定する
	/// </summary>
	public void SetDebugGameDomain(string domain)
	{
		if(nativeInstance != null)
		{
			// CallStatic runs a static Java method of the object's class, not a method on this
			// object.
			nativeInstance.CallStatic("SetDebugDomain", domain);
		}
	}

	public static void SetBadgeNumber(int number)
	{

	}

	public static int GetBadgeNumber()
	{
		return 0;
	}

	/// <summary>
	/// デバイス固有IDを取得。
	/// </summary>
	public string GetUUID()
	{
		if(uuId == null)
		{
			// Set to empty before the call, so if the Java call throws, later calls return empty
			// instead of retrying. The false argument selects the device ID, and true selects the
			// advertising ID in GetAdvertisingIdentifier.
			uuId = string.Empty;
			uuId = nativeInstance.Call<string>("GetUUID", new object[] { false });
		}
		return uuId;
	}

	/// <summary>
	/// Android端末の広告IDを取得。
	/// </summary>
	public string GetAdvertisingIdentifier()
	{
		if(adId == null)
		{
			adId = string.Empty;
			adId = nativeInstance.Call<string>("GetUUID", new object[] { true });
		}
		return adId;
	}


	/// <summary>
	/// 初期化メソッド
	/// </summary>
	public void Initialize()
	{
		AndroidJavaClass nativeClass = new AndroidJavaClass("jp.co.torteza.util.PhoneInfo");
		Locale = nativeClass.CallStatic<string>("getNativeLocale");
	}

	public void SetFinishActivityOnPause(bool flag)
	{
		// Replaces the Java object used by every later instance call with a new one on which Init
		// is not called.
		nativeInstance = new AndroidJavaObject(ANDROID_CLASS);
		nativeInstance.Call(flag ? "setFinishActivityOnPause" : "setNotFinishActivityOnPause");
	}

	/// <summary>
	/// ストレージの空き容量チェック
	/// </summary>
	public double GetFreeStorageSize(string path)
	{
		return nativeInstance.Call<double>("getFreeStorageSize", path);
	}

	public bool IsLowerLimitFreeStorage(string path)
	{
		double nFreeStorageSize = GetFreeStorageSize(path);

		// Strictly less than: a free size of exactly 200 is not treated as low.
		if(nFreeStorageSize < LIMIT_FREE_STORAGE_SIZE)
		{				
			return true;
		}
		return false;
	}

	/// <summary>
	///　データディレクトリを取得
	/// </summary>
	/// <returns></returns>
	public string GetDataDirectory()
	{
		string retPath = string.Empty;
		
		retPath = nativeInstance.Call<string>("getDataDirectory");
		
		return retPath;
	}
	
	/// <summary>
	///　データディレクトリ(package dir)を取得
	/// </summary>
	/// <returns></returns>
	public string GetAndroidDataPath()
	{
		string retPath = null;
		
		// Same Java call as GetDataDirectory, so both methods return the same path.
		retPath = nativeInstance.Call<string>("getDataDirectory");
		
		return retPath;
	}

	/// <summary>
	/// ハードウェアアクセラレーションを有効にするか設定する
	/// </summary>
	public bool SaveHardwareAcceleration(bool enabled)
	{
		bool ret = true;
		ret = nativeInstance.CallStatic<bool>("saveHardwareAcceleration", enabled);
		
		return ret;
	}
	
	/// <summary>
	/// ハードウェアアクセラレーションが有効かどうかを判定する
	/// </summary>
	/// <returns></returns>
	public bool IsEnabledHardwareAcceleration()
	{
		bool ret = false;
		ret = nativeInstance.CallStatic<bool>("isEnabledHardwareAcceleration");
		
		return ret;
	}

	/// <summary>
	/// ドキュメントパス取得
	/// </summary>
	public string GetDocumentsPathForiOS()
	{
		return null;
	}

	/// <summary>
	/// キャッシュパス取得
	/// </summary>
	public string GetCachesPathForiOS()
	{
		return null;
	}

	/// <summary>
	/// ビルドターゲットを設定
	/// </summary>
	public static void SetBuildTarget(int target)
	{
		// Does nothing before an instance exists, which is why GetInstance(int) assigns Instance
		// first. The target is sent as its decimal text, for example 1 becomes "1".
		if(Instance != null)
		{
			if(Instance.nativeInstance == null)
			{
				Instance.nativeInstance = new AndroidJavaObject(ANDROID_CLASS);
			}
			Instance.nativeInstance.CallStatic("SetBuildTarget" , target.ToString());
		}
	}

	/// <summary>
	/// OSバージョンの比較
	/// </summary>
	/// <param name='version'>
	/// 比較した値より大きい場合は 1
	/// 一致した場合は 0
	/// 比較した値より小さい場合は -1
	/// とする
	/// </param>
	public int CompareDeviceVersion( string version )
	{
		// System.Version throws when DeviceOs is empty or not numbers, for example before
		// GetInstance(int) has run; a version without a dot such as "10" is read as "10.0".
		var currentVer = new System.Version( DeviceOs.Contains( "." ) ? DeviceOs : DeviceOs + ".0" );
		var targetVer = new System.Version( version );

		//System.Version.CompareToでバージョンの比較を行う。
		int result = currentVer.CompareTo( targetVer );

		// For example, device "4.4.2" against "4.4" gives a positive result, because an unset
		// build part counts as lower. Device "10" becomes "10.0", so against "9.0" it is positive.
		return result;
	}

	/// <summary>
	/// ガード用処理で不正が発生していないか判定する。
	/// </summary>
	public bool CheckTerminalIllegal()
	{
		return nativeInstance.Call<bool>("checkTerminalIllegal");
	}
	
	public void SetWakeLock(bool enabled)
	{
		// Each call reaches Java, whether or not the wake lock is already on or off.
		if (enabled)
		{
			nativeInstance.CallStatic( "startPowerManager" );
		}
		else
		{
			nativeInstance.CallStatic( "endPowerManager" );
		}
		
	}
}
