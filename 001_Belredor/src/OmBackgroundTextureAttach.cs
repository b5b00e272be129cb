/*
 * Loads a numbered background image from an asset bundle and puts it on this object's UITexture,
 * then runs an optional callback. Either the loader's completion callback or Update polling can
 * apply the texture, and isDone records that it has happened. A new Load or OnDestroy disposes the
 * previous loader.
 */
using UnityEngine;
using System;
using Torteza.Resource;

public class OmBackgroundTextureAttach : MonoBehaviour
{
	UITexture texture;

	Action callbackDone;

	AesBaseFileLoader fileLoader;

	bool isDone;

	void Awake ()
	{
		if(null == texture)
		{
			texture = GetComponent<UITexture>();
		}
	}
	void Start ()
	{
		if(null != texture && null != fileLoader && fileLoader.IsDone())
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
	
	public void Load(int bgNumber, Action callback = null)
	{
		if(null != fileLoader)
		{
			fileLoader.Dispose(true);
			fileLoader = null;
		}
		
		callbackDone = callback;
		
		// The number is zero-padded to five digits, so 42 gives background/background_00042 before
		// the bundle extension is appended.
		string asset_name = "background/background_" + string.Format("{0:D5}", bgNumber);
		asset_name += Torteza.AppConfig.AesAssetBundleExtension;
		fileLoader = ResourceManager.LoadAssetFile(asset_name, null, OnDoneLoadTexture, false, false);
		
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
				}
				
				isDone	= true;
				// Polling stops once the loader finishes, and the next Load turns it back on.
				enabled	= false;
			}
		}
	}
}
