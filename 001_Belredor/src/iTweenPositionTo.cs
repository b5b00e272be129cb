using UnityEngine;

/// <summary>
/// iTween でローカル座標を from から to へ動かす (インスペクタで設定).
/// </summary>
public class iTweenPositionTo : MonoBehaviour
{
	[SerializeField]
	private Vector3 from = Vector3.zero;

	[SerializeField]
	private Vector3 to = Vector3.zero;

	[SerializeField]
	private float time = 0.4f;

	[SerializeField]
	private float delay = 0f;

	[SerializeField]
	private string easeType = "easeOutExpo";

	/// <summary>
	/// 再生. 再生中なら止めてから最初の位置に戻して動かす.
	/// </summary>
	public void iTweenPlay()
	{
		iTween.Stop(gameObject);

		this.transform.localPosition = from;

		iTween.MoveTo(gameObject, iTween.Hash(
				"x", to.x
				, "y", to.y
				, "z", to.z
				, "islocal", true
				, "time", time
				, "delay", delay
				, "easetype", easeType
		));
	}
}
