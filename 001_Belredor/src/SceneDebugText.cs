/*
 * Debug text scene; its only action, OnBackDebugMenu, switches back to the debug menu without a
 * fade.
 */
using UnityEngine;
using Torteza;

/// <summary>
/// テキストデバッグシーン
/// </summary>
public class SceneDebugText : NativeBaseScene
{
    public void OnBackDebugMenu()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0f, true);
    }
}
