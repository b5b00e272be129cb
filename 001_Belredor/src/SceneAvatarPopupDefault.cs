using UnityEngine;
using Belredor.Data;
using Belredor.UnitySpine;

/// <summary>
/// Popup that shows a fixed sample avatar and can apply its look to the avatar scene.
/// </summary>
public class SceneAvatarPopupDefault : MonoBehaviour {
	[SerializeField]	Transform spineRoot;

	SceneAvatar sceneAvatar;
	SpinePlayerSprite playerSprite;

	/// <summary>
	/// Builds the sample avatar under spineRoot; call before SetDefaultAvatarSetting, which needs
	/// both fields set.
	/// </summary>
	public void Boot(SceneAvatar _scene) {
		sceneAvatar = _scene;

		PlayerData playerData = new PlayerData();
		playerData.Sex = PlayerData.PlayerSex.Man;
		playerData.LoadDummyNpc("NPC3");
		playerData.LoadAvatarSeries("j00001");
		playerSprite = SpinePlayerSprite.Create(playerData, spineRoot);
	}

	public void SetDefaultAvatarSetting() {
		sceneAvatar.AvatarPresetSetting(playerSprite.GetPlayerData().avatarInfo);
	}
}
