/*
 * Debug scene whose only behaviour is returning to the debug menu when the primary mouse button is
 * pressed.
 */
using UnityEngine;

/// <summary>
/// 世代交代チュートリアル遷移用のデバッグシーン
/// </summary>
public class SceneDebugChangeOfGeneration : NativeBaseScene
{
	void Start()
	{
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0.0f, _isUsedSceneLoading: true);
		}
	}
}
