/*
 * Shows a reward's name and description popup after its slot is held for over a second, fading it
 * in over 0.15 seconds and hiding it on release or on Init.
 */
using UnityEngine;

public class SoloSelectItemInfo : MonoBehaviour {

	/// <summary>
	/// UIスプライト
	/// </summary>
	[SerializeField]
	private UISprite sprite;
	/// <summary>
	/// 商品名テキスト
	/// </summary>
	[SerializeField]
	private UILabel name;
	/// <summary>
	/// 説明文テキスト
	/// </summary>
	[SerializeField]
	private UILabel text;

	private bool isPress;

	private System.DateTime start;

	// Use this for initialization
	void Start () {
		sprite.enabled = false;
		sprite.alpha = 0f;
	}
	
	// Update is called once per frame
	void Update () {
		if (isPress) {
			if (!sprite.enabled) {
				// Uses wall-clock time since OnPress; sprite.enabled guards the branch, so the
				// fade starts once per hold.
				if ((System.DateTime.Now - start).TotalSeconds > 1.0) {
					sprite.enabled = true;
					sprite.alpha = 0f;
					iTween.ValueTo(sprite.gameObject, iTween.Hash(
						"from", 0f,
						"to", 1f,
						"time", 0.15,
						"onupdate", "OnUpdteFadeTween",
						"onupdatetarget", this.gameObject
						));
				}
			}
		}
	}
	
	public void OnPress()
	{
		start = System.DateTime.Now;
		isPress = true;
	}
	
	public void OnRelease()
	{
		sprite.enabled = false;
		sprite.alpha = 0f;
		isPress = false;
	}
	
	/// <summary>
	/// iTween's onupdate callback, feeding the 0 to 1 value straight into alpha.
	/// </summary>
	public void OnUpdteFadeTween(float val) {
		sprite.alpha = val;
	}

	public void setName(string _name)
	{
		name.text = _name;
	}
	public void setText(string _text)
	{
		text.text = _text;
	}

	internal void Init()
	{
		sprite.enabled = false;
		sprite.alpha = 0f;
		isPress = false;
	}
}
