/*
 * Shows a fixed sample avatar in the leave-it-to-us popup and hands its equipment to the scene on
 * decide. Boot builds new player data from the literal NPC and series names and creates the Spine
 * sprite from it. SetRandomAvatarSetting passes that sprite's avatar info to the scene's
 * AvatarPresetSetting.
 */
using UnityEngine;
/// <summary>
/// アバターシーン用お任せポップアップ
/// </summary>
public class SceneAvatarPopupOmakase : MonoBehaviour
{
    [SerializeField]
    private Transform spineRoot = null;

    private SceneAvatar sceneAvatar = null;

    private Belredor.UnitySpine.SpinePlayerSprite playerSprite = null;

    /// <summary>
    /// 初期設定
    /// </summary>
    public void Boot(SceneAvatar _scene)
    {
        sceneAvatar = _scene;

        Belredor.Data.PlayerData tp = new Belredor.Data.PlayerData();
        tp.Sex = Belredor.Data.PlayerData.PlayerSex.Man;
        tp.LoadDummyNpc("NPC3");
        tp.LoadCommonSkeletonAsset();
        tp.LoadAvatarSeries("j00001");

        //Spineをセットアップ
        playerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(tp, spineRoot);
    }

    /// <summary>
    /// ランダム決定したアバターの見た目を変更する
    /// </summary>
    private void RandomAvatarSetting()
    {
        //とりあえず特殊2つのDrawerだけ除外
        int startCategory = (int)Belredor.Avatar.AvatarEquipmentInfo.Category.Tops;
        for (int category = startCategory; category < (int)Belredor.Avatar.AvatarEquipmentInfo.Category.Max; ++category)
        {
        }
    }

    /// <summary>
    /// 任せて決定ボタン押下時コールバック
    /// </summary>
    public void SetRandomAvatarSetting()
    {
        // Uses both fields set in Boot, so it only works after Boot has run.
        sceneAvatar.AvatarPresetSetting(playerSprite.GetPlayerData().avatarInfo);
    }
}
