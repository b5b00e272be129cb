/*
 * Maps a banner file name to a folder path by its prefix, loads that banner from an asset bundle
 * and shows it on this object's UITexture, fading it in when its alpha is zero. A serialized
 * bannerName starts loading by itself in Start; otherwise something else calls Load. As in the
 * background loader, either the completion callback or Update polling can apply the image. Each
 * new Load, and OnDestroy, disposes the previous loader.
 */
using UnityEngine;
using System;
using Torteza.Resource;
using System.IO;
using System.Collections.Generic;

public class OmBannerTextureAttach : MonoBehaviour
{
	private const string				PREFIX_EVENT		= "banner_event_";
	private const string				PREFIX_GACHA		= "banner_gacha_";
	private const string				PREFIX_INFOMATION	= "banner_infomation_";
	private const string				PREFIX_SOLO_AREA	= "banner_solo_bg_";
	
	private static Dictionary<string, string> pathPrefixTable = new Dictionary<string, string>(){
		{PREFIX_EVENT   , "banner/event/"},
		{PREFIX_GACHA   , "banner/gacha/" },
		{PREFIX_INFOMATION   , "banner/infomation/"},
		{PREFIX_SOLO_AREA   , "banner/solo_bg/"}
	};
	
	UITexture texture;

	Action callbackDone;

	AesBaseFileLoader fileLoader;
	
	bool isDone;
	
	[SerializeField]
	string bannerName	= string.Empty;

	void Awake ()
	{
		if(null == texture)
		{
			texture = GetComponent<UITexture>();
		}
	}
	void Start ()
	{
		if(!string.IsNullOrEmpty(bannerName))
		{
			Load(bannerName);
		}
		else if(null != texture && null != fileLoader && fileLoader.IsDone())
		{
			texture.mainTexture	= fileLoader.GetImage();
		}
	}
	
	void OnDestroy ()
	{
		if(null != fileLoader)
		{
			fileLoader.Dispose(true);
			fileLoader = null;
		}
		isDone = false;
	}
	
	public void Load(string _bannerName, Action callback = null)
	{
		if(null != fileLoader)
		{
			// Hiding the old image makes startDispAlpha fade in the replacement, because it only
			// animates from alpha zero.
			texture.alpha = 0;
			
			fileLoader.Dispose(true);
			fileLoader = null;
		}
		
		callbackDone = callback;
		
		// Drops any directory and extension, so only the bare file name goes into the path.
		string strippedBannerName = Path.GetFileNameWithoutExtension(_bannerName);
		string newPath;
		
		// _を目印に親フォルダ名もファイル名が別の場合はここで解析しておく。
		if (_bannerName.StartsWith (PREFIX_EVENT)) {
			// Event banners get an extra subfolder. It is the text after the prefix up to the
			// first underscore, or else up to the first dot, so banner_event_summer_01.png gives
			// banner/event/summer/banner_event_summer_01.
			string extractedFileName = _bannerName.Substring(PREFIX_EVENT.Length);

			// "_" で始まっている場合のケア.
			int pos1 = extractedFileName.IndexOf ("_");
			int pos2 = extractedFileName.IndexOf (".");
			
			if(pos1 != -1){
				extractedFileName = extractedFileName.Substring (0,pos1);
			}
			else if(pos2 != -1){
				extractedFileName = extractedFileName.Substring (0,pos2);
			}
			
			newPath = pathPrefixTable[PREFIX_EVENT] + extractedFileName + "/" + strippedBannerName;
		} else if (_bannerName.StartsWith (PREFIX_GACHA)) {
			newPath = pathPrefixTable[PREFIX_GACHA] + strippedBannerName;
		} else if (_bannerName.StartsWith (PREFIX_INFOMATION)) {
			newPath = pathPrefixTable[PREFIX_INFOMATION] + strippedBannerName;
		} else if (_bannerName.StartsWith (PREFIX_SOLO_AREA)) {
			newPath = pathPrefixTable[PREFIX_SOLO_AREA] + strippedBannerName;
		} else {
			// Names without a known prefix load from the bundle root by their bare file name.
			newPath = strippedBannerName;
		}

		newPath += Torteza.AppConfig.AesAssetBundleExtension;
		fileLoader = ResourceManager.LoadAssetFile(newPath, null, OnDoneLoadTexture, false, false);
		
		enabled	= true;
		isDone = false;
	}
	
	void OnDoneLoadTexture(bool result, AesBaseFileLoader doneLoader)
	{
		if(null == texture)
		{
			texture = GetComponent<UITexture>();
		}
        
		if(result && null != doneLoader && false == doneLoader.IsError() && null != texture)
		{
			texture.mainTexture = doneLoader.GetImage();
			startDispAlpha();
		}

		if(null != callbackDone)
		{
			callbackDone();
		}
		
		isDone = true;
	}
	
	public bool IsDone()
	{
		return isDone;
	}
	
	void Update ()
	{
		if(null != fileLoader && false == isDone)
		{
			if(fileLoader.IsDone())
			{
				if(false == fileLoader.IsError() && null != texture)
				{
					texture.mainTexture = fileLoader.GetImage();
					startDispAlpha();
				}
				
				isDone	= true;
				enabled	= false;
			}
		}
	}
	
	/**
	 * テクスチャ置き換え時に透過表示.
	 */
	private void startDispAlpha(){
		// Over 0.2 seconds the tween calls OnUpdteFadeTween and OnCompleteFadeTween on this object
		// by name, so those method names must stay as they are.
		if(texture.alpha == 0){
			iTween.ValueTo( texture.gameObject, iTween.Hash(
				"from"		, 0f,
				"to"		, 1f,
				"time"		, 0.2f,
				"delay"		, 0f,
				"onupdate"	, "OnUpdteFadeTween",
				"onupdatetarget", gameObject,
				"oncomplete", "OnCompleteFadeTween",
				"oncompletetarget", gameObject
				) );
		}
	}

	public void OnUpdteFadeTween( float value )
	{
		texture.alpha = value;
	}
	
	public void OnCompleteFadeTween()
	{
	}
	
}
