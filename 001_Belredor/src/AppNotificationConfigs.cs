/// <summary>
/// システムプッシュ系の設定値保存と外部呼び出し元
/// </summary>
public class AppNotificationConfigs
{
	/// <summary>
	/// Set by Initialize so the stored values are read from OmPlayerPrefs only once per run.
	/// </summary>
	private static bool isInitialized = false;
	
	private static int _isLocalReject = 0;
	private const string KEY_LOCAL_REJECT = "IsRejectLocalNotification";
	/// <summary>
	/// A nonzero value makes AppLocalNotification.Notify return without scheduling anything. Every
	/// assignment, including the one in Initialize, writes the value back to OmPlayerPrefs.
	/// </summary>
	public static int isLocalReject {
		get{
			return _isLocalReject;
		}
		set {
			_isLocalReject = value;
			OmPlayerPrefs.SetInt(KEY_LOCAL_REJECT, isLocalReject, true);
		}
	}
	
	private static int _soundNumber = 0;
	private const string KEY_SOUND_NUMBER = "NotificationSoundNumber";
	public static int soundNumber {
		get{
			return _soundNumber;
		}
		set{
			_soundNumber = value;
			OmPlayerPrefs.SetInt(KEY_SOUND_NUMBER, _soundNumber, true);
		}
	}
	
	private static string[] soundNames = new string[] {
		null,
		"notification_notice.wav"
	};
	
	public static void Initialize() {
		
		if(!isInitialized) {
			isLocalReject = OmPlayerPrefs.GetInt(KEY_LOCAL_REJECT, 0, true);
			soundNumber = OmPlayerPrefs.GetInt(KEY_SOUND_NUMBER, 0, true);
			
			isInitialized = true;
		}
	}
	
	/// <summary>
	/// Returns null for index 0 and for any index outside soundNames, so only 1 yields a file name.
	/// </summary>
	public static string GetSoundName() {
		if(soundNumber >= 0 && soundNumber < soundNames.Length) {
			return soundNames[soundNumber];
		}
		
		return null;
	}

}
