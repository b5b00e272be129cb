/*
 * Spawns up to ten Spine player sprites one at a time to check character display, driven by a
 * small state machine in Update. SetupStart moves to SetupPlaying on the first frame. In
 * SetupPlaying, nothing new is created while any sprite in playerList still reports its avatar as
 * not done. Once all are done, the most recently created sprite starts its sex-specific animation,
 * and SetupPlayer creates the next one and advances the shared playerPos grid cursor. After the
 * tenth sprite finishes loading, the state settles in Playing and Update does nothing more.
 */
using System.Collections.Generic;

using UnityEngine;

public class SceneDebugCharactorPerformance : NativeBaseScene
{
    /// <summary>
    /// 最大表示Player数.
    /// </summary>
    private const int PLAYER_MAX = 10;

    /// <summary>
    /// Phases of the spawning loop; Update only moves forward through them, never back.
    /// </summary>
    public enum State
    {
        SetupStart,     // 生成開始.
        SetupPlaying,   // 生成中.
        Playing,        // Player生成完了.
    }

    /// <summary>
    /// Serialized because it is public; left at the enum default it starts at SetupStart, the first
    /// member.
    /// </summary>
    public State state;

    /// <summary>
    /// SpinePlayer親.
    /// </summary>
    public Transform spineRoot;

    /// <summary>
    /// Number of sprites created so far; it also picks the setup variant through playerSetCount %
    /// 4.
    /// </summary>
    private int playerSetCount;

    /// <summary>
    /// Sprite created on the previous step, which gets its animation only once every sprite's
    /// avatar is done; it is null before the first creation.
    /// </summary>
    private Belredor.UnitySpine.SpinePlayerSprite nowSprite;
    /// <summary>
    /// Every created sprite, kept so IsPlayingSetup can wait on all of them.
    /// </summary>
    private List<Belredor.UnitySpine.SpinePlayerSprite> playerList = new List<Belredor.UnitySpine.SpinePlayerSprite>();

    /// <summary>
    /// Player設定座標.
    /// </summary>
    private Vector3 playerPos = new Vector3(-300.0f, 0.0f);

    /// <summary>
    /// Update.
    /// </summary>
    private void Update()
    {
        switch(this.state)
        {
            case State.SetupStart:
                this.state = State.SetupPlaying;
                break;              // 生成開始.

            case State.SetupPlaying:
                {
                    // 生成間監視.
                    if (this.IsPlayingSetup() == false)
                    {
                        // 前回の
                        if (this.nowSprite != null)
                        {
                            // アニメーション再生.
                            if (this.nowSprite.GetPlayerData().Sex == Belredor.Data.PlayerData.PlayerSex.Man)
                            {
                                // Man and Woman use different clip names; any sex other than Man
                                // falls to the second clip.
                                this.nowSprite.PlayAnimation("common_propose_glad_m", true, 1.0f);
                            }
                            else
                            {
                                this.nowSprite.PlayAnimation("common_propose_glad_w", true, 1.0f);
                            }
                        }

                        // The check runs before creation, so counts 0 to 9 each make a sprite. On
                        // the step after the tenth finishes loading, the count equals PLAYER_MAX,
                        // and the state changes to Playing in the same frame that this sprite's
                        // animation starts.
                        if (this.playerSetCount < PLAYER_MAX)
                        {
                            // The variant cycles 0, 1, 2, 3, 0 and so on; for example a count of 5
                            // gives index 1.
                            this.nowSprite = this.SetupPlayer(this.playerSetCount % 4);
                            ++this.playerSetCount;

                            // 一定数で改行.
                            if (this.playerPos.x > 300.0f)
                            {
                                // Starts a new row 150 lower. The cursor begins at x = -300 and
                                // gains 100 per sprite, so the first seven sprites sit at x = -300
                                // to 300. After the seventh, x reaches 400, so sprites eight to
                                // ten go to y = -150 at x = -300, -200 and -100.
                                this.playerPos.x = -300.0f;
                                this.playerPos.y -= 150.0f;
                            }
                        }
                        else
                        {
                            this.state = State.Playing;
                        }
                    }
                }
                break;          // 生成中.

            case State.Playing:
                break;          // 生成終了.

            default:
                break;
        }
    }

    /// <summary>
    /// Player生成.
    /// </summary>
    /// <returns></returns>
    private Belredor.UnitySpine.SpinePlayerSprite SetupPlayer(int index)
    {
        // Every branch builds a fresh PlayerData and sets Sex, then loads a dummy NPC, the common
        // skeleton and the same avatar series before creating the sprite under spineRoot. Only the
        // sex and the NPC key differ between branches.
        Belredor.Data.PlayerData data;

        Belredor.UnitySpine.SpinePlayerSprite playerSprite;

        // Indices 0 to 2 have their own cases; any other value takes the default woman variant,
        // which with % 4 on a non-negative count means only index 3.
        switch (index)
        {
            case 0:
                data = new Belredor.Data.PlayerData();
                data.Sex = Belredor.Data.PlayerData.PlayerSex.Woman;
                data.LoadDummyNpc("NPC1");

                data.LoadCommonSkeletonAsset();
                data.LoadAvatarSeries("j00001");

                playerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(data, this.spineRoot);
                this.playerList.Add(playerSprite);

                break;
            case 1:
                data = new Belredor.Data.PlayerData();
                data.Sex = Belredor.Data.PlayerData.PlayerSex.Man;
                data.LoadDummyNpc("NPC2");

                data.LoadCommonSkeletonAsset();
                data.LoadAvatarSeries("j00001");

                playerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(data, this.spineRoot);
                this.playerList.Add(playerSprite);

                break;
            case 2:
                data = new Belredor.Data.PlayerData();
                data.Sex = Belredor.Data.PlayerData.PlayerSex.Man;
                data.LoadDummyNpc("NPC3");

                data.LoadCommonSkeletonAsset();
                data.LoadAvatarSeries("j00001");

                playerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(data, this.spineRoot);
                this.playerList.Add(playerSprite);

                break;
            default:
                data = new Belredor.Data.PlayerData();
                data.Sex = Belredor.Data.PlayerData.PlayerSex.Woman;
                data.LoadDummyNpc("NPC4");

                data.LoadCommonSkeletonAsset();
                data.LoadAvatarSeries("j00001");

                playerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(data, this.spineRoot);
                this.playerList.Add(playerSprite);

                break;
        }

        // The sprite is placed at the current cursor before the cursor advances by 100, so the
        // cursor always points at the next free slot.
        playerSprite.transform.localPosition = this.playerPos;

        this.playerPos.x += 100.0f;

        return playerSprite;
    }

    /// <summary>
    /// Player生成中.
    /// </summary>
    /// <returns></returns>
    private bool IsPlayingSetup()
    {
        // An empty list returns false, so the very first step creates a sprite without waiting.
        foreach (var player in this.playerList)
        {
            if (player.IsDoneAvatar() == false)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sceneを破棄します.
    /// </summary>
    public override void DestroyScene()
    {
        base.DestroyScene();
    }

    /// <summary>
    /// menu へ戻る
    /// </summary>
    public void OnBackScene()
    {
        // Returns to the debug menu with no fade.
        GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0.0f);
    }
}
