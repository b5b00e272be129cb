using UnityEngine;

/// <summary>
/// 引き継ぎコードが無い時のポップアップの表示 (次に引き継ぎできる日時).
/// </summary>
public class TitleDataTakeoverSecretCodeError : MonoBehaviour
{
	[SerializeField]	UILabel		NextActiveTimeAt;

	/// <summary>
	/// SceneTitle opens this popup when the confirm check gave no migration key; it shows the
	/// next_active_time_at that the same check stored.
	/// </summary>
	public void DisplayUpdate()
	{
		SceneTitle scene = GameManager.GetCurrentScene() as SceneTitle;
		if ( scene == null )
		{
			return;
		}

		if ( NextActiveTimeAt != null )	NextActiveTimeAt.text	= scene.Confrim.nextActiveTimeAt;
	}
}
