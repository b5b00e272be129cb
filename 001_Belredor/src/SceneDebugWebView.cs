/*
 * Debug WebView scene whose only action, OnCloseWindow, returns to the debug menu without a fade.
 */
using UnityEngine;

/// <summary>
/// WebViewデバッグシーン
/// </summary>
public class SceneDebugWebView : NativeBaseScene {
	
	public void OnCloseWindow()
	{
		GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0f, true);
	}
	
}
