/*
 * Debug scene that spawns one Spine sprite per assigned SkeletonDataAsset and lets a pulldown
 * choose which animation the first of them plays. Update runs Setup on the first frame and then
 * moves to Playing, where nothing further happens.
 */
using System.Collections.Generic;
using Belredor.UnitySpine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// スパインパフォーマンステスト
/// </summary>
public class SceneDebugSpinePerformance : NativeBaseScene
{
    public State state = State.SetupStart;
    public Transform spineRoot;

    public List<SkeletonDataAsset> skeletonDataList = new List<SkeletonDataAsset>();
    public OmNguiLabelPulldown animationPulldown;

    /// <summary>
    /// The sprite driven by the pulldown; it is set to the first created sprite, or left null when
    /// none were created.
    /// </summary>
    private SpineProductionSprite currentSprite;

    public List<SpineProductionSprite> spriteList = new List<SpineProductionSprite>();

    public enum State
    {
        SetupStart,
        Playing
    }

    void Update()
    {
        //毎フレームの処理 stateによって処理を切り分けている

        switch (state)
        {
            case State.SetupStart:

                //アバターのセットアップ
                Setup();

                // The state switches whatever Setup achieved, so setup runs once and is not
                // retried if spineRoot was unassigned.
                state = State.Playing;
                break;

            case State.Playing:

                break;
        }
    }

    void Setup()
    {
        //スパインを表示するルートが設定されている場合は表示処理に入る
        if (spineRoot)
        {
            //スケルトンリストをループしてアバターを生成する
            foreach (SkeletonDataAsset asset in skeletonDataList)
            {
                SpineProductionSprite spineSprite = SpineProductionSprite.Create(asset, spineRoot);
                spineSprite.SetModelScale(4.0f);

                //常に表示状態にしておく
                spineSprite.SetVisible(true);

                //先頭のアニメーションを再生する
                spineSprite.PlayAnimationAt(0, false);

                spriteList.Add(spineSprite);
            }

            //最初のスプライトをカレントスプライトに設定し、アニメーションプルダウンを更新する
            if (spriteList.Count > 0)
            {
                currentSprite = spriteList[0];
                // The pulldown lists only the first sprite's animation names, and selections index
                // into that same list.
                animationPulldown.AddListString(spriteList[0].animationNameList, OnSelectedAnimationList);
            }
        }
    }

    /// <summary>
    /// 戻るボタンを押した際の処理
    /// </summary>
    public void OnBackScene()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0f, true);
    }

    /// <summary>
    /// アニメーションリスト選択時の処理
    /// </summary>
    public void OnSelectedAnimationList(int index)
    {
        if (currentSprite != null)
        {
            // The index from the pulldown is passed straight through, so it refers to the first
            // sprite's animation order.
            currentSprite.PlayAnimationAt(index, false);
        }
    }
}
