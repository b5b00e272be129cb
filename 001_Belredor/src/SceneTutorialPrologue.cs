/*
 * Plays the prologue with the BGM stopped, then moves to the multi-battle tutorial through a short
 * black-out fade. This happens either when the Spine intro animation stops playing or when the
 * skip button or back key is pressed.
 */
using UnityEngine;
using Belredor.UnitySpine;

public class SceneTutorialPrologue : NativeBaseScene
{
    [SerializeField]
    private     SpineProductionUtility      SpineProduction;

    private     bool                        isIntroEnded;


    // 初期化
    void Start()
    {
        //BGMを止める
        Sound.GetInstance().StopBGM();
    }


    void Update()
    {
        // When the intro animation ends, ChangScenePlayFade is started once.
        if ( ! isIntroEnded && ! SpineProduction.Sprite.IsPlayingAnimation() )
        {
            isIntroEnded = true;
            ChangScenePlayFade();
        }
    }

    // ゲーム開始
    public void OnSlipBtn()
    {
        ChangScenePlayFade();
    }

    public void ChangScenePlayFade()
    {
        GameManager.EndFade();
        // EndFade runs before the new fade starts, and ChangeScene runs as the fade's callback,
        // requesting the tutorial scene with Fade.None.
        GameManager.PlayFade( GameManager.Fade.BlackOut , 0.15f , ChangeScene );
    }

    private void ChangeScene()
    {
        GameManager.ChangeScene( GameManager.Scene.MultiBattleTutorial , GameManager.Fade.None , 0.5f , 0 );
    }

    //バックキーを押した時の処理
    public override void OnBackKey()
    {
        OnSlipBtn();
    }
}
