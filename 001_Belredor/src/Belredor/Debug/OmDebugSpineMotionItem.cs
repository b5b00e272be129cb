using UnityEngine;
using System;

namespace Belredor.Debug
{
	/// <summary>
	/// デバッグ画面のスパインモーションのボタン
	/// </summary>
	public class OmDebugSpineMotionItem : MonoBehaviour
	{
		/// <summary>
		/// ベース画像
		/// </summary>
		public UISprite baseSprite;

		/// <summary>
		/// ベースラベル
		/// </summary>
		public UILabel baseLabel;

		/// <summary>
		/// 再生ボタン押下時コールバック
		/// </summary>
		public Action<string> callback;

		/// <summary>
		/// モーション名
		/// </summary>
		private string motionName = string.Empty;

		void Start()
		{
			// Click handler is added at runtime, so the prefab needs no UIEventTrigger; the method
			// name string must match OnClickItem.
			var trigger = this.gameObject.AddComponent<UIEventTrigger>();
			var eventDelegate = new EventDelegate(this, "OnClickItem");
			trigger.onClick.Add(eventDelegate);
		}

		/// <summary>
		/// モーション名のセット
		/// </summary>
		/// <param name="_name"></param>
		public void SetSpineMotionName(string _name)
		{
			this.motionName = _name;

			if (baseLabel != null)
			{
				baseLabel.text = motionName;
			}
		}

		/// <summary>
		/// アイテム押下時
		/// </summary>
		public void OnClickItem()
		{
			// Nothing happens until a callback is assigned.
			if (this.callback != null)
			{
				this.callback(motionName);
			}
		}
	}
}
