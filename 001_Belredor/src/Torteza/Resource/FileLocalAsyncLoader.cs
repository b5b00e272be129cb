/*
 * Reads a file that is already in the resource cache into memory after a short random wait, and
 * pairs it with the image size recorded in FileImageSizeTable. Request stores the path and
 * registers OnProcessForAndroid with Main.RegistProceses. That method counts the wait down by
 * Time.deltaTime, then reads the whole file and sets the done and error flags. IsDone, IsError,
 * Bytes and CreateImageTexture then expose the result.
 */
using System;
using UnityEngine;
using System.IO;
using Torteza.Net;

namespace Torteza.Resource
{
    public class FileLocalAsyncLoader : IResourceLoader
    {
    	private bool isDone;
    	private bool isError;
    	private IHttpData httpData;
    	private byte[] bytes;
    	/// <summary>
    	/// Seconds left before the read; Request picks a value from 0.25 to 1.
    	/// </summary>
    	private float delayAndroid;
    	private string filePath = string.Empty;
    	private string fileFullPath = string.Empty;
    	private Vector2 imageSize = Vector2.zero;

    	protected internal FileLocalAsyncLoader()
    	{
    	}

    	#region プロパティ 

    	/// <summary>
    	/// ロード終了しているか
    	/// </summary>
    	public bool IsDone
    	{ 
    		get{return isDone;}
    	}
    		
    	/// <summary>
    	/// ロード中にエラーがあったか
    	/// </summary>
    	public bool IsError
    	{ 
    		get{return isError;} 
    	}


    	/// <summary>
    	/// 取得したバイト情報
    	/// </summary>
    	public byte[] Bytes
    	{
    		// Null until a read succeeds.
    		get{ if (bytes != null) return bytes; return null;} 
    	}
    	#endregion

    	/// <summary>
    	/// 廃棄
    	/// </summary>
    	public void Dispose()
    	{
    		bytes = null;
    		httpData = null;
    	}

    	/// <summary>
    	/// ファイルパスを取得する。要素はキャッシュ名なので、resouceManager.getcachefilepath;
    	/// </summary>
    	/// <returns>The file path.</returns>
    	public string GetFilePath()
    	{ 
    		return filePath; 
    	}

    	/// <summary>
    	/// .pngまたは.jpgの場合、取得した画像をTextureで返す
    	/// </summary>
    	/// <returns>The image texture.</returns>
    	public Texture2D CreateImageTexture(TextureFormat format = TextureFormat.ARGB4444)
    	{
    		// Needs a size recorded in FileImageSizeTable for this path; without one the result is
    		// null, even for an image file.
    		if (imageSize.x > 0 && imageSize.y > 0)
    		{
    			//低スペックなら16bitに
    			if (AppConfig.isLowSpec ) 
    			{
				    format = TextureFormat.ARGB4444;
			    }
    			Texture2D tex = new Texture2D( (int)imageSize.x, (int)imageSize.y, format , false);
    			tex.LoadImage(bytes);
    			tex.Apply(true , true);
    			return tex;
    		}

    		return null;
    	}


    	/// <summary>
    	/// キャッシュからの読み込み
    	/// </summary>
    	/// <param name="_filePath">キャッシュに保存されたファイルパス</param>
    	public bool Request(string _filePath)
    	{
    		filePath = _filePath;
    		fileFullPath = ResourceManager.GetCachePath() + filePath;

            // Androidアクセス集中制御
            delayAndroid = UnityEngine.Random.Range(0.25f, 1f);
            Main.RegistProceses(OnProcessForAndroid);

            return true;
    	}


    	/// <summary>
    	/// Ons the http progress.
    	/// </summary>
    	private void OnHttpProgress(IHttpData httpObj) {
        }


    	/// <summary>
    	/// Ons the http success.
    	/// </summary>
    	/// <param name="httpObj">Http object.</param>
    	private void OnHttpSuccess(IHttpData httpObj)
    	{
    		if (httpObj.Image)
    		{
    			imageSize = new Vector2( httpObj.Image.width , httpObj.Image.height );
    			httpObj.Image = null;
    			Resources.UnloadUnusedAssets();
    		}
    		bytes = httpData.Bytes;
    		isDone = true;
    		isError = false;
    	}

    	/// <summary>
    	/// Ons the http error.
    	/// </summary>
    	/// <param name="httpObj">Http object.</param>
    	private void OnHttpError(IHttpData httpObj)
    	{
    		// Marks the load as finished with an error.
    		isDone = true;
    		isError = true;
    	}


    	private bool OnProcessForAndroid()
    	{
            // Androidのアクセス集中制御
            if (delayAndroid > 0)
            {
                // Returns false while waiting; e.g. a 0.5 second wait with a deltaTime of 1/60
                // takes 30 calls before the read.
                delayAndroid -= Time.deltaTime;
                return false;
            }

            try
            {
                FileStream fstr = new FileStream(fileFullPath, System.IO.FileMode.Open, FileAccess.Read);
                bytes = new byte[fstr.Length];
                fstr.Read(bytes, 0, bytes.Length);
                fstr.Close();

                // The size is looked up under the same relative path the downloader stored it
                // under; a missing entry gives zero.
                imageSize = FileImageSizeTable.GetSize(filePath);
            }
            catch (Exception)
            {
                // Any failure to open or read the file returns true with both the done and error
                // flags set.
                isDone = true;
                isError = true;
                return true;
            }

            isDone = true;
            isError = false;

            return true;
        }
    }
}
