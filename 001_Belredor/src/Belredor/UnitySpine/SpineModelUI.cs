/*
 * Plays the "Target" animation on this object's Animator only when the linked sprite is an enemy;
 * the Animator is fetched in Start, so calls before then do nothing.
 */
using UnityEngine;

namespace Belredor.UnitySpine
{
	/// <summary>
	/// ターゲットにあったスパインスプライトのUIに使用するクラス.
	/// </summary>
	public class SpineModelUI : MonoBehaviour
	{
		public SpineBaseSprite targetSprite;

		private Animator uiAnimator;

		/// <summary>
		/// 初期化処理.
		/// </summary>
		private void Start()
		{
			uiAnimator = GetComponent<Animator>();
		}

		/// <summary>
		/// ターゲットが選択されていた際に再生させるアニメーション.
		/// </summary>
		public void PlaySelectTargetAnimation()
		{
			if (targetSprite != null && uiAnimator != null)
			{
				if (targetSprite is SpineEnemySprite)
				{
					// エネミーの場合のみ再生する
					uiAnimator.Play("Target");
				}
			}
		}
	}
}
