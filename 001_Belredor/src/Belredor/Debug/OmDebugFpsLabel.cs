/*
 * Writes the frame rate into the UILabel on the same GameObject every frame, from the last frame's
 * duration.
 */
using UnityEngine;

namespace Belredor.Debug
{
	/// <summary>
	/// FPSラベル
	/// </summary>
	public class OmDebugFpsLabel : MonoBehaviour {
		
		// FPSを表示するラベル.
		private UILabel label;

		void Start()
		{
			// ラベルを取得
			label = GetComponent<UILabel>();
		}

		void Update()
		{
			if (label != null) {
				float fps = 1f / Time.deltaTime;
				label.text = string.Format("{0:F1} FPS", fps);
			}
		}
	}
}
