using System;

using UnityEngine;

public class AppLocalNotification
{
	public AppLocalNotification ()
	{
	}

	public static void Invoke() {

		AppNotificationConfigs.Initialize();
		
	}
	
	public static void Notify(string id, DateTime date, string message, string sound = null) {

		if(AppNotificationConfigs.isLocalReject != 0) {
			return;
		}

#if UNITY_ANDROID
		string packageNameString = "com.seltaria.sousei.localpush.LocalPushPlugin";
		AndroidJavaObject jo = new AndroidJavaObject(packageNameString);
		jo.CallStatic("setNotification", id, date.ToString("yyyy-MM-dd HH:mm:ss"), message);
#endif
	}
	
	public static void Cancel(string id)
	{
#if UNITY_ANDROID
		string packageNameString = "com.seltaria.sousei.localpush.LocalPushPlugin";
		AndroidJavaObject jo = new AndroidJavaObject(packageNameString);
		jo.CallStatic("cancelNotification", id);
#endif
	}

	public static void sendStateCookie(){
	}

}
