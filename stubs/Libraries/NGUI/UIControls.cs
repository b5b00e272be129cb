// Stand-in for NGUI's input controls (buttons, toggles, sliders, scroll bars, input fields, event triggers).
using System.Collections.Generic;
using UnityEngine;

// Input events (OnClick, OnPress...) reach these as the UI camera sends them in NGUI: by method name.
public class UIButton : MonoBehaviour
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public GameObject tweenTarget;
	public Color disabledColor = Color.gray;
	public string pressedSprite, disabledSprite;
	string mNormalSprite;
	bool mOff, mPressed, mInit;
	Color mDefaultColor;

	UIWidget targetWidget { get { GameObject go = tweenTarget != null ? tweenTarget : gameObject; return go.GetComponent<UIWidget>(); } }

	public string normalSprite {
		get { if (mNormalSprite == null) { UISprite s = targetWidget as UISprite; if (s != null) mNormalSprite = s.spriteName; } return mNormalSprite; }
		set { mNormalSprite = value; Refresh(); }
	}

	public bool isEnabled {
		get {
			if (!enabled) return false;
			Collider c = GetComponent<Collider>();
			if (c != null) return c.enabled;
			Collider2D c2 = GetComponent<Collider2D>();
			// With no collider, a button counts as enabled until isEnabled is set false. NGUI
			// reports a button without an enabled collider as disabled.
			return c2 != null ? c2.enabled : !mOff;
		}
		set {
			// Like NGUI: the collider (which takes the touches) is switched; without one, a flag.
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			Collider2D c2 = GetComponent<Collider2D>();
			if (c2 != null) c2.enabled = value;
			mOff = !value;
			Refresh();
		}
	}

	// Shows the state on the target widget: colour and sprite for normal, pressed and disabled.
	void Refresh()
	{
		UIWidget w = targetWidget;
		if (w == null) return;
		string normal = normalSprite;
		if (!mInit) { mInit = true; mDefaultColor = w.color; }
		bool on = isEnabled;
		// Colour and sprite change at once, whereas NGUI's button fades the colour over a tween.
		w.color = on ? mDefaultColor : disabledColor;
		UISprite s = w as UISprite;
		if (s == null) return;
		string name = !on ? disabledSprite : mPressed ? pressedSprite : null;
		s.spriteName = string.IsNullOrEmpty(name) ? normal : name;
	}

	public void OnPress(bool pressed)
	{
		if (!isEnabled) return;
		mPressed = pressed;
		Refresh();
	}

	public void OnClick()
	{
		if (!isEnabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); } finally { current = null; }
	}
}

public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;
	Vector3 mScale;
	bool mInit;

	void Init()
	{
		if (mInit) return;
		mInit = true;
		if (tweenTarget == null) tweenTarget = transform;
		mScale = tweenTarget.localScale;
	}

	Vector3 Times(Vector3 v) { return new Vector3(mScale.x * v.x, mScale.y * v.y, mScale.z * v.z); }

	public void OnPress(bool isPressed)
	{
		if (!enabled) return;
		Init();
		// Release goes back to the rest scale, and the hover scale is never used. NGUI goes to the
		// hover scale while the pointer still rests on the button.
		TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Times(pressed) : mScale);
	}

}

public class UIToggle : MonoBehaviour
{
	static readonly List<UIToggle> all = new List<UIToggle>();
	public static UIToggle current;
	public int group;
	public UIWidget activeSprite;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mValue, mStarted;

	protected void OnEnable() { if (!all.Contains(this)) all.Add(this); }
	protected void OnDisable() { all.Remove(this); }

	// A toggle set before it starts keeps the value silently and announces it once when it starts (onChange).
	protected void Start()
	{
		mStarted = true;
		mValue = !mValue;
		value = !mValue;
	}

	// Turning one toggle of a group on turns the others of that group off.
	public bool value {
		get { return mValue; }
		// Unchecking a grouped toggle goes through here, so a group can end with none on. NGUI
		// ignores that unless the toggle is set to allow none.
		set {
			if (mValue == value) return;
			mValue = value;
			if (!mStarted) return;
			if (value && group != 0) {
				foreach (UIToggle t in all.ToArray()) {
					if (t != this && t != null && t.group == group) t.value = false;
				}
			}
			if (activeSprite != null) activeSprite.alpha = value ? 1f : 0f;
			UIToggle prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = prev; }
		}
	}

	public bool isChecked { get { return value; } set { this.value = value; } }

	public void OnClick() { if (enabled) value = !value; }
}

public class UISlider : MonoBehaviour
{
	public static UISlider current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	float mValue = 1f;

	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = null; }
		}
	}
}

public class UIScrollBar : UISlider
{
	float mSize = 1f;
	public UIWidget foregroundWidget, backgroundWidget;
	public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }

	// The bar's alpha is that of its widgets.
	public float alpha {
		get { return foregroundWidget != null ? foregroundWidget.alpha : backgroundWidget != null ? backgroundWidget.alpha : 1f; }
		set {
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;
	public UILabel label;
	public int characterLimit;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mValue = "";

	public string value {
		get { return mValue; }
		set {
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			if (v == mValue) return;
			mValue = v;
			if (label != null) label.text = v;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = null; }
		}
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();

	void Run(List<EventDelegate> list)
	{
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(list); } finally { current = null; }
	}

	public void OnClick() { Run(onClick); }
	public void OnPress(bool pressed) { Run(pressed ? onPress : onRelease); }
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public VoidDelegate onClick;
	public BoolDelegate onPress;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener l = go.GetComponent<UIEventListener>();
		return l != null ? l : go.AddComponent<UIEventListener>();
	}

	public void OnClick() { if (onClick != null) onClick(gameObject); }
	public void OnPress(bool pressed) { if (onPress != null) onPress(gameObject, pressed); }
}
