using UnityEngine;
using Belredor.Data;
using Belredor.UnitySpine;
using Belredor.Avatar;

/// <summary>
/// Popup that shows the server's default look (defaultAvatarInfo) and can apply it to the avatar scene.
/// </summary>
public class SceneAvatarPopupDefault : MonoBehaviour {
	[SerializeField]	Transform spineRoot;

	SceneAvatar sceneAvatar;
	SpinePlayerSprite playerSprite;

	/// <summary>
	/// Builds the default look under spineRoot; call before SetDefaultAvatarSetting, which needs
	/// both fields set.
	/// </summary>
	public void Boot(SceneAvatar _scene) {
		sceneAvatar = _scene;

		PlayerData playerData = OmGlobalValues.GetInstance().GetMyselfPlayerData().Clone();
		for (int i = (int)AvatarEquipmentInfo.Category.Skin; i < (int)AvatarEquipmentInfo.Category.Max; i++) {
			AvatarEquipmentInfo.PartsInfo parts = sceneAvatar.defaultAvatarInfo.GetCategoryParts((AvatarEquipmentInfo.Category)i);
			if (parts != null) {
				playerData.avatarInfo.RemoveCategoryParts(parts.GetCategory());
				playerData.avatarInfo.AddCategoryPartsFace(parts, parts.GetColorNumber(), AvatarEquipmentInfo.Category.None, string.Empty);
			}
		}
		playerSprite = SpinePlayerSprite.Create(playerData, spineRoot);
	}

	public void SetDefaultAvatarSetting() {
		sceneAvatar.AvatarPresetSetting(sceneAvatar.defaultAvatarInfo);
	}
}
