using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 数字スプライトで数値を表示する (NGUI).
/// </summary>
public class OmNguiSpriteNumber : MonoBehaviour
{
	/// <summary>
	/// A digit's sprite is this prefix followed by the digit, e.g. "num_" and 7 give "num_7".
	/// </summary>
	[SerializeField]
	private string spriteNamePrefix = string.Empty;

	/// <summary>
	/// 桁のスプライト. 1の位から順に並べる.
	/// </summary>
	[SerializeField]
	private List<UISprite> digitSprites = new List<UISprite>();

	public void SetValue(int value)
	{
		// Negative values show as 0, and a value with more digits than sprites shows as all nines.
		int max = 1;
		for (int i = 0; i < digitSprites.Count && max < 1000000000; i++) {
			max *= 10;
		}
		string text = Mathf.Clamp(value, 0, max - 1).ToString();

		for (int i = 0; i < digitSprites.Count; i++) {
			UISprite sprite = digitSprites[i];
			if (sprite == null) {
				continue;
			}
			// 上の桁が無ければ隠す (1の位は0でも表示)
			bool visible = i < text.Length;
			sprite.gameObject.SetActive(visible);
			if (visible) {
				sprite.spriteName = spriteNamePrefix + text[text.Length - 1 - i];
			}
		}
	}
}
