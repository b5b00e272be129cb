using UnityEngine;

/// <summary>
/// WEBデバッグメニューシーン
/// </summary>
public class SceneDebugWebMenu : NativeBaseScene
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Returns to the debug menu with no fade and a 0.5 second value.
    /// </summary>
    public void OnCloseWindow()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0f, true);
    }
}
