using UnityEngine;

/// <summary>
/// iTween でローカル座標を from から to へ動かす (インスペクタで設定).
/// </summary>
public class iTweenPositionTo : iTweenUtilityAnimation
{
	[SerializeField]
	private Vector3 from = Vector3.zero;

	[SerializeField]
	private Vector3 to = Vector3.zero;

	[SerializeField]
	private float time = 0.4f;

	/// <summary>
	/// 再生. 再生中なら止めてから最初の位置に戻して動かす.
	/// </summary>
	public void iTweenPlay()
	{
		PlayMoveTo(from, to, time, null);
	}
}
