using UnityEngine;

/// <summary>
/// 邪神復活デバッグインプット
/// </summary>
public class OmDebugInput : MonoBehaviour
{
	// 入力欄.
	private UILabel label;

	void Start()
	{
		// Null when no UILabel sits on this object; the empty handlers never read it.
		label = GetComponent<UILabel>();
	}

	void Update()
	{
	}

	/// <summary>
	/// 送信時
	/// </summary>
	public void OnSubmit()
	{
	}

	/// <summary>
	/// 入力時
	/// </summary>
	public void OnChangeValue()
	{
	}
}
