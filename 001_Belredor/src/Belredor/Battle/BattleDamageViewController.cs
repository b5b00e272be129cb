/*
 * Shows a damage number that rises to a set height and then hides itself; for one-shot use it
 * destroys itself instead. Requests made before Start are stored and replayed there, because Start
 * records the number's starting local position. Process sets isPlaying, the iTween callback
 * OnCompleteAll clears it, and the coroutine then waits 0.25 s before hiding or destroying.
 */
using UnityEngine;
using System.Collections;

namespace Belredor.Battle
{
public class BattleDamageViewController : MonoBehaviour 
{
	/// <summary>
	/// Scale type codes for Play and PlayOneShot; any other value falls back to the 0.7 default
	/// scale.
	/// </summary>
	public const int SCALE_TYPE_DEFAULT = 1;
	public const int SCALE_TYPE_BIG 	= 2;
	private static readonly Vector3 SCALE_SIZE_DEFAULT = new Vector3(0.7f, 0.7f, 0.7f);
	private static readonly Vector3 SCALE_SIZE_BIG = new Vector3(1f, 1f, 1f);
	private static readonly Vector3 LOCAL_SCALE = Vector3.one;
	
	[SerializeField] private OmNguiSpriteNumber		damageNumber;
					bool							isStarted		= false;
					/// <summary>
					/// Before Start this flags a stored Play request; during Process it means the
					/// rise tween is still running.
					/// </summary>
					bool							isPlaying		= false;
					bool							isPlayingOneShot = false;
					int								startValue		= 0;
	/// <summary>
	/// Absolute local y that the number moves to, not an offset from startPos.
	/// </summary>
	[SerializeField] private float					movePosY		= 150;
					int								startScaleType	= SCALE_TYPE_DEFAULT;
					Vector3							startPos		= Vector3.zero;

	/// <summary>
	/// A one-shot request is replayed first; if it was the only pending request, the object is
	/// left active so that its coroutine keeps running.
	/// </summary>
	private void Start()
	{
		isStarted = true;
		if(damageNumber != null)
		{
			startPos = damageNumber.transform.localPosition;
		}
		bool isPendingPlay = isPlaying;
		if(isPlayingOneShot == true)
		{
			isPlayingOneShot = false;
			PlayOneShot(startValue, startScaleType);
		}
		if(isPendingPlay == true)
		{
			isPlaying = false;
			Play(startValue, startScaleType);
		}
		else if(isPlaying == false)
		{
			this.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// After Start the object must already be active, because a coroutine cannot start on an
	/// inactive object; unlike PlayOneShot, this method does not activate it.
	/// </summary>
	public void Play(int damage, int scaleType)
	{
		if(isStarted == true)
		{
			if(damageNumber != null)
			{
				damageNumber.SetValue(damage);
				this.transform.localScale = GetLocalScaleByType(scaleType);
				
				
				StartCoroutine(Process());
			}
		}
		else
		{
			isPlaying		= true;
			startValue		= damage;
			startScaleType	= scaleType;
		}
	}
		
	public void PlayOneShot(int damage, int scaleType)
	{
		if(isStarted == true)
		{
			if(damageNumber != null)
			{
				damageNumber.SetValue(damage);
				this.transform.localScale = GetLocalScaleByType(scaleType);
				
				this.gameObject.SetActive(true);
				StartCoroutine(Process(true));
			}
		}
		else
		{
			isPlayingOneShot		= true;
			startValue				= damage;
			startScaleType			= scaleType;
		}
	}

	private IEnumerator Process(bool isDestroy = false)
	{
		isPlaying = true;
	
		Vector3 pos					= startPos;
		// The horizontal offset is an integer drawn from -50 to 49, measured from the starting
		// position of the number.
		pos.x						+= Random.Range(-50, 50);
		damageNumber.transform.localPosition = pos;
	
		iTween.MoveTo(damageNumber.gameObject, iTween.Hash("y", movePosY, "easetype", "easeOutQuad", "islocal", true, "time", 0.15f, "oncomplete", "OnCompleteAll", "oncompletetarget", this.gameObject));
		
		// Waits for OnCompleteAll, which runs after the 0.15 s rise.
		while(isPlaying == true)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.25f);
		if(isDestroy == true)
		{
			Destroy(this.gameObject);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
		
		yield break;
	}

	private void OnCompleteAll()
	{
		isPlaying = false;
	}
	
	private Vector3 GetLocalScaleByType(int scaleType)
	{
		switch(scaleType)
		{
			case SCALE_TYPE_DEFAULT:
			{
				return SCALE_SIZE_DEFAULT;
			}
			case SCALE_TYPE_BIG:
			{
				return SCALE_SIZE_BIG;
			}
		}
		return SCALE_SIZE_DEFAULT;
	}
}
}
