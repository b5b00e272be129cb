/*
 * Static helpers attach an iTweenUtilityAnimation component to a GameObject on demand and start an
 * iTween on it: either a local move with an optional completion callback, or a ping-pong alpha
 * loop on a UISprite. iTween reports back by calling OnUpdateTweenAlpha and OnCompleteTween by
 * name on that object. Stop halts the object's tweens and removes the component.
 */
using UnityEngine;

/// <summary>
/// itweenを使用したアニメーション表現を提供する.
/// </summary>
public class iTweenUtility
{
	/// <summary>
	/// ローカル移動アニメーションの再生.
	/// </summary>
	/// <returns>iTweenUtilityAnimation.</returns>
	/// <param name="targetObj">Target object.</param>
	/// <param name="fromPos">From position.</param>
	/// <param name="toPos">To position.</param>
	/// <param name="time">Time.</param>
	/// <param name="callbackComplete">Callback complete.</param>
	public static iTweenUtilityAnimation PlayMoveToForLocal(GameObject targetObj, Vector3 fromPos, Vector3 toPos, float time = 0.4f, System.Action callbackComplete = null )
	{
		// targetObjにiTweenUtilityAnimationがついていなければつける
		iTweenUtilityAnimation anim = targetObj.GetComponent<iTweenUtilityAnimation>();
		// Reusing an existing component means each new call replaces the callback stored by the
		// previous one.
		if( anim == null ) anim = targetObj.AddComponent<iTweenUtilityAnimation>();

		anim.PlayMoveTo(fromPos, toPos, time, callbackComplete);  // アニメーション再生

		return anim;
	}

	/// <summary>
	/// スプライトのアルファアニメーションをループ再生する
	/// </summary>
	public static iTweenUtilityAnimation PlaySpriteAlphaLoop(UISprite targetSprite, float from, float to, float time = 0.4f)
	{
		// iTweenUtilityAnimationをつける
		iTweenUtilityAnimation anim = targetSprite.GetComponent<iTweenUtilityAnimation>();
		if( anim == null ) anim = targetSprite.gameObject.AddComponent<iTweenUtilityAnimation>();
		anim.PlayAlpha( targetSprite, from, to, time );

		return anim;
	}

	/// <summary>
	/// アニメーションの停止
	/// </summary>
	public static void Stop( UISprite sprite )
	{
		// Halts every iTween on the object, then destroys the helper component; this method does
		// not invoke the completion callback.
		iTween.Stop( sprite.gameObject );

		iTweenUtilityAnimation anim = sprite.gameObject.GetComponent<iTweenUtilityAnimation>();
		if( anim != null ) GameObject.Destroy( anim );
	}
}

/// <summary>
/// itweenを使用するオブジェクトにアタッチする.
/// </summary>
public class iTweenUtilityAnimation : MonoBehaviour
{
	/// <summary>
	/// Set by PlayAlpha; while it is null, OnUpdateTweenAlpha does nothing.
	/// </summary>
	UISprite sprite;
	/// <summary>
	/// Set only by PlayMoveTo, so after PlayAlpha a callback from an earlier move stays stored.
	/// </summary>
	System.Action callbackComplete;

	/// <summary>
	/// ローカル移動アニメーションの再生.
	/// </summary>
	/// <param name="from">From.</param>
	/// <param name="to">To.</param>
	/// <param name="time">Time.</param>
	/// <param name="_callbackComplete">Callback complete.</param>
	public void PlayMoveTo(Vector3 from, Vector3 to, float time, System.Action _callbackComplete )
	{
		callbackComplete = _callbackComplete;

		// すでに再生中だったら止める
		iTween.Stop(gameObject);

		// 初期座標セット
		this.transform.localPosition = from;

		// iTween
		iTween.MoveTo(gameObject, iTween.Hash(
				"x", to.x
				, "y", to.y
				, "z", to.z
				, "islocal", true
				, "time", time
				, "oncomplete", "OnCompleteTween"
				, "oncompletetarget", this.gameObject
		));
	}

	/// <summary>
	/// Tweens a bare number from from to to and back again, and OnUpdateTweenAlpha writes it into
	/// the sprite's alpha on each update.
	/// </summary>
	public void PlayAlpha(UISprite _sprite, float from, float to, float time )
	{
		sprite = _sprite;

		// すでに再生中だったら止める
		iTween.Stop(gameObject);

		// iTween
		iTween.ValueTo(gameObject,iTween.Hash(
			"from",from
			, "to", to
			, "time", time
			, "loopType", "pingPong"
			, "onupdate", "OnUpdateTweenAlpha"
			, "onupdatetarget", this.gameObject
			, "oncomplete", "OnCompleteTween"
			, "oncompletetarget", this.gameObject
		));
	}

	/// <summary>
	/// TWEEN更新イベント
	/// </summary>
	public void OnUpdateTweenAlpha( float val )
	{
		if( sprite != null )
			sprite.alpha = val;
	}

	/// <summary>
	/// TWEEN 完了イベント
	/// </summary>
	public void OnCompleteTween()
	{
		// iTween reaches this method through the name string given as oncomplete, so renaming the
		// method breaks that link.
		if( callbackComplete != null ) callbackComplete();
	}
}
