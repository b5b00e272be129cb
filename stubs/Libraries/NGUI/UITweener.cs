// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenPosition, TweenScale): values move over frames.
using System.Collections.Generic;
using UnityEngine;

// An enabled tween plays: each Update moves its factor by Time.deltaTime / duration in the
// current direction and applies the value; at the end (style Once) it fires onFinished and disables itself.
public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }
	public static UITweener current;

	public Style style = Style.Once;
	public float duration = 1f;
	public float delay;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mFactor, mDir = 1f, mStartTime = -1f;


	protected void Start() { Sample(mFactor); }

	protected void Update()
	{
		if (mStartTime < 0f) mStartTime = Time.time + delay;
		if (Time.time < mStartTime) return;
		float step = duration > 0f ? Time.deltaTime / duration : 1000f;
		mFactor += mDir * step;
		if (style == Style.Loop && mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f)) {
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mDir = -mDir;
		}
		mFactor = Mathf.Clamp01(mFactor);
		Sample(mFactor);
		if (style == Style.Once && (mDir > 0f ? mFactor >= 1f : mFactor <= 0f)) {
			// Disabled before the callbacks, so a callback may play the tween again.
			enabled = false;
			UITweener prev = current;
			current = this;
			try { EventDelegate.Execute(onFinished); } finally { current = prev; }
		}
	}

	public void Sample(float factor) { OnUpdate(Mathf.Clamp01(factor)); }

	protected abstract void OnUpdate(float factor);

	public void Play(bool forward)
	{
		mDir = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	// Adds (or reuses) the tween on go, restarted from its beginning.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T t = go.GetComponent<T>();
		if (t == null) t = go.AddComponent<T>();
		t.style = Style.Once;
		t.duration = duration;
		t.delay = 0f;
		t.mFactor = 0f;
		t.mDir = 1f;
		t.mStartTime = -1f;
		t.enabled = true;
		return t;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;

	UIRect target { get { return GetComponent<UIRect>(); } }

	public float value {
		get { UIRect r = target; return r != null ? r.alpha : 1f; }
		set { UIRect r = target; if (r != null) r.alpha = value; }
	}

	protected override void OnUpdate(float f) { value = from + (to - from) * f; }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha t = Begin<TweenAlpha>(go, duration);
		t.from = t.value;
		t.to = alpha;
		return t;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;

	protected override void OnUpdate(float f) { transform.localPosition = from + (to - from) * f; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition t = Begin<TweenPosition>(go, duration);
		t.from = go.transform.localPosition;
		t.to = pos;
		return t;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;

	protected override void OnUpdate(float f) { transform.localScale = from + (to - from) * f; }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale t = Begin<TweenScale>(go, duration);
		t.from = go.transform.localScale;
		t.to = scale;
		return t;
	}
}
