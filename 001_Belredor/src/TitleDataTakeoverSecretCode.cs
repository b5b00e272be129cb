using UnityEngine;

/// <summary>
/// 引き継ぎ用紙に記入してくださいポップアップの表示 (ユーザーIDと引き継ぎコード).
/// </summary>
public class TitleDataTakeoverSecretCode : MonoBehaviour
{
	[SerializeField]	UILabel		UserID;
	[SerializeField]	UILabel		MigrationKey;
	[SerializeField]	UILabel		RegistDate;

	/// <summary>
	/// Shows what SceneTitle's confirm check stored; the scene calls this right after opening the
	/// popup.
	/// </summary>
	public void DisplayUpdate()
	{
		SceneTitle scene = GameManager.GetCurrentScene() as SceneTitle;
		if ( scene == null )
		{
			return;
		}

		if ( UserID != null )			UserID.text			= scene.Confrim.userID.ToString();
		if ( MigrationKey != null )		MigrationKey.text	= scene.Confrim.migrationKey;
		if ( RegistDate != null )		RegistDate.text		= scene.Confrim.registDate;
	}
}
