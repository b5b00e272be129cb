/*
 * Rotates a list of banner textures, advancing on a 5-second timer or on the arrow buttons and
 * showing a set of indicator icons with the current one lit. Boot stores the list, shows the first
 * banner, lays out the icons and starts the timer. Update and the arrows move bannerIndex and
 * start UpdateBannerView, which fades the banner out, loads the new texture, moves the lit icon
 * and fades back in. The counting flag is the shared gate: it is cleared while a transition runs,
 * so neither the timer nor the arrows can start a second transition until the fade-in finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
public class Banner : MonoBehaviour
{
	private const int CAMERA_LAYER_2DUI = 8;
	private const int CAMERA_LAYER_3DUI = 9;
	
	[SerializeField] GameObject rightArrowButton; 
	[SerializeField] GameObject leftArrowButton;
	
	//バナー数アイコン
	[SerializeField, Header( "バナー数アイコン関連" )] UISprite bannerCountBg;
	[SerializeField] UITable iconTable;
	[SerializeField] List<GameObject> bannerCountObject;
	[SerializeField] List<GameObject> bannerActiveIconObject;

	//バナー
	[SerializeField, Header( "バナー" )] UITexture bannerA;

	/// <summary>
	/// Set by Boot and indexed by bannerIndex everywhere else, so Boot must run before Update, the
	/// arrows or a tap can do anything.
	/// </summary>
	List<BannerInfo> bannerList;
	OmBannerTextureAttach            bannerAttachA;			//お知らせのバナー
	
	int bannerIndex;			//現在表示のバナーのインデックス

	[HideInInspector]public System.Action callbackBootEnd;

	float timeCount;
	bool counting;
	[HideInInspector] public System.Action<string> callbackLinkInfo;
	[HideInInspector] public System.Action callbackLinkGasha;
	[HideInInspector] public System.Action callbackLinkQuest;
	void Update()
	{
		// Only true between transitions, and never true when there is a single banner, so one
		// banner never rotates.
		if(counting)
		{
			timeCount += Time.fixedDeltaTime;
			if(timeCount >= 5f)
			{
				bannerIndex++;
				// Wraps past the last banner back to 0, e.g. with 3 banners the order is 0, 1, 2,
				// 0.
				if(bannerIndex >= bannerList.Count)
				{
					bannerIndex = 0;
				}
				
				// Stops the timer before the coroutine starts; UpdateBannerView turns it back on
				// once the fade-in is done.
				counting = false;
				timeCount = 0f;
				StartCoroutine(UpdateBannerView());
			}
		}
	}

		//バナーの取得
	public void Boot(List<BannerInfo> _bannerInfo)
	{
		bannerList = _bannerInfo;

		bannerAttachA     = bannerA.GetComponent<OmBannerTextureAttach>();

		//まず始めにバナーの透明度を戻す
		Color color = bannerA.color;
		color.a = 1f;
		bannerA.color = color;
		
		if( bannerAttachA     != null && !string.IsNullOrEmpty( bannerList[bannerIndex].bannerName ) )        bannerAttachA.Load( bannerList[bannerIndex].bannerName, null );
		

		// Hides every count icon first so that only the first bannerList.Count of them are shown
		// below; bannerCountObject needs at least that many entries.
		foreach(var obj in bannerCountObject)
		{
			obj.SetActive(false);
		}

		bannerIndex = 0;
		
		if(bannerList.Count == 1)
		{
			//バナーが1枚の場合は非表示
			bannerCountBg.gameObject.SetActive(false);
			rightArrowButton.SetActive(false);
			leftArrowButton.SetActive(false);
            
        }
		else
		{
			for(var i=0; i< bannerList.Count; i ++)
			{
				bannerCountObject[i].SetActive(true);
			}
			//バナーが複数ある場合のみ位置調整
			iconTable.Reposition();

			foreach(var o in bannerActiveIconObject)
			{
				o.SetActive(false);
			}
			bannerActiveIconObject[bannerIndex].SetActive(true);
			counting = true;
		}
	}

	/// <summary>
	/// Fades out over 0.5 s, waits, loads the banner at bannerIndex, waits for the load callback,
	/// lights its icon, then fades back in. Timing restarts only after the fade-in, so the next 5
	/// seconds count from when the banner is fully visible.
	/// </summary>
	IEnumerator UpdateBannerView()
	{
		bool isLoaded = false;
		var tweenA = bannerA.GetComponent<TweenAlpha>();
		// The TweenAlpha is created on first use with a 1 to 0 fade; later runs replay that same
		// component forward.
		if(tweenA == null)
		{
			tweenA = bannerA.gameObject.AddComponent<TweenAlpha>();
			tweenA.from = 1f;
			tweenA.to = 0f;
			tweenA.duration = 0.5f;
		}
		else
		{
			tweenA.PlayForward();
			tweenA.duration = 0.5f;
		}
			
		//0.5秒待ってバナーのロード開始
		yield return new WaitForSeconds(0.5f);

		if(bannerAttachA     != null && !string.IsNullOrEmpty( bannerList[bannerIndex].bannerName ) )        bannerAttachA.Load( bannerList[bannerIndex].bannerName, ()=>{ isLoaded = true; } );


		//テクスチャロードが終わったらアニメーションスタート
		while(!isLoaded)
		{
			yield return null;
		}

		foreach(var activeIcon in bannerActiveIconObject)
		{
			activeIcon.SetActive(false);
		}
		bannerActiveIconObject[bannerIndex].SetActive(true);
		// Reversing the 1 to 0 tween fades the new banner back in.
		tweenA.PlayReverse();
		tweenA.duration = 0.5f;
        
		yield return new WaitForSeconds(0.5f);
		timeCount = 0f;
		counting = true;
		yield break;
	}
	
	public void OnRightArrow()
	{

		// Arrows are ignored while a transition is running or while the timer is off.
		if(counting)
		{
			counting = false;
			timeCount = 0f;
			bannerIndex++;
			if(bannerIndex >= bannerList.Count)
			{
				bannerIndex = 0;
			}
			StartCoroutine(UpdateBannerView());
		}
	}

	public void OnLeftArrow()
	{
		if(counting)
		{
			counting = false;
			timeCount = 0f;
			bannerIndex--;
			// Wraps below 0 to the last banner, e.g. with 3 banners, left from 0 goes to 2.
			if(bannerIndex < 0)
			{
				bannerIndex = bannerList.Count -1; 
			}
            StartCoroutine(UpdateBannerView());
		}
	}

	public void OnBunnerSelect()
    {
        // The three checks are independent, so a link containing more than one of these words
        // fires more than one callback. Only the information callback receives the link text.
        if( bannerList[bannerIndex].link.Contains( "information" ) )
        {
            callbackLinkInfo?.Invoke( bannerList[bannerIndex].link );
        }

        if( bannerList[bannerIndex].link.Contains( "gasha" ) )
        {
            callbackLinkGasha?.Invoke();
        }

        if( bannerList[bannerIndex].link.Contains( "quest" ) )
        {
            callbackLinkQuest?.Invoke();
        }
    }
}
