/*
 * Fades to black over 0.15 seconds, then changes to the mission scene from the fade's callback
 * with no second fade.
 */
using UnityEngine;
using Torteza;

public class HomeMissionListButton : MonoBehaviour
{
    public void OnHomeMissionListButton()
    {
        GameManager.EndFade();
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChangeScene);
    }

    private void ChangeScene()
    {
        GameManager.ChangeScene(GameManager.Scene.Mission, GameManager.Fade.None, 0.5f, 0.0f, true);
    }
}
