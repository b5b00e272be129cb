using System;

using UnityEngine;
using Torteza.Net;
using Web;

public class AppRemoteNotification : MonoBehaviour {

	[SerializeField] private bool isEnabledNotification = false;

	// 実績解除から連れてきた・・・
	private bool isAchievement = false;

	private bool registRemote = false;
	private bool isConnectLogined = false;

	// 通信
	private ApiConnect notificationConnect = null;

	private AndroidJavaObject javaObj = null;

    private string packageName = "com.seltaria.sousei.remotepush";
    private string unityObjectName = string.Empty;
	private string deviceTokenString = string.Empty;

	// Use this for initialization
	void Start () {

        unityObjectName = gameObject.name;

		AppLocalNotification.Invoke();

		if(this.isEnabledNotification == false) {
			return;
		}

		this.notificationConnect = new ApiConnect();

#if UNITY_ANDROID
		string className = packageName + ".GCMNotification";
		this.javaObj = new AndroidJavaObject(className);

        deviceTokenString = javaObj.Call<string>("Initialize", unityObjectName);
#endif

        if (deviceTokenString != null && !deviceTokenString.Equals(string.Empty))
        {
            registRemote = true;
        }
        else
        {
        }

	}

	private void SendDeviceTokenToConnect(string token) {

		this.notificationConnect.Init(ApiUrl.API_ID.CONNECT_REGIST_NOTIFICATION, true);
		this.notificationConnect.AddPostParam("push_device_token", token);
		this.notificationConnect.AddPostParam("locale", NativeSystemInfo.Locale);
		this.notificationConnect.Start(true, true);

	}

	private void SendPushID(string pushId) {

		// 実績をタッチしているか
		if(this.isAchievement) {

			this.notificationConnect.Init(ApiUrl.API_ID.CONNECT_TOUCH_NOTIFICATION, true);
			this.notificationConnect.AddPostParam("push_id", pushId);
			this.notificationConnect.AddPostParam("connect_app_id", Account.ConnectPlatform.GetConnectAppId().ToString());
			this.notificationConnect.AddPostParam("lang", NativeSystemInfo.Locale);
			this.notificationConnect.AddPostParam("term_id", this.deviceTokenString);
			this.notificationConnect.AddPostParam("connect_session_id", Account.Controller.SessionID);
			this.notificationConnect.Start(true, true);
		}
	}

	private void UpdateRegistProcessForiOS() {
	}

	private void UpdateSendTokenProcess() {
	
		// 上位レベルからデバイスIDなどを送信する
		if (this.registRemote == true && this.isConnectLogined == false) {
			
			if (Account.Controller.IsLogon()) {
				SendDeviceTokenToConnect(this.deviceTokenString);
				this.isConnectLogined = true;
			}
		}

	}

	private void UpdateReceiveProcessForiOS() {
	}

	private void UpdateReceiveProcessForAndroid() {

		if(Account.Controller.IsLogon() == true) {
			if(this.javaObj.Call<bool>("HasPushID")) {

				string pushId = this.javaObj.Call<string>("GetPushID");

				SendPushID(pushId);

				this.javaObj.Call("ClearPushID");
				
			}
		}
	}

	private void UpdateReceiveProcess() {

		if(Application.platform == RuntimePlatform.IPhonePlayer) {

			UpdateReceiveProcessForiOS();

		} else if(Application.platform == RuntimePlatform.Android) {

			UpdateReceiveProcessForAndroid();
			
		}
	}

	// Update is called once per frame
	void Update () {

		if(this.isEnabledNotification == false) {
			return;
		}

		UpdateSendTokenProcess();
		UpdateReceiveProcess();
		
		if(NativeSystemInfo.GetBadgeNumber() != 0) {
			NativeSystemInfo.SetBadgeNumber(0);
		}

	}

	void OnApplicationPause(bool pause) {

		if(pause) {
		}
	}

	/// <summary>
	/// ネイティブプラグインからの呼び出し用
	/// </summary>
	/// <param name='message'>
	/// Message.
	/// </param>
	public void registered(string message) {

		deviceTokenString = message;
		this.registRemote = true;
	}

	public void unregistered(string message) {
		
		deviceTokenString = string.Empty;
		this.registRemote = false;
	}

	public void receiveMessage(string message) {
	}

	public void receiveError(string message) {
	}
}
