using UnityEngine;

/// <summary>
/// テクスチャ情報クラス
/// ※デバッグ用
/// </summary>
public class OmTextureInfo : MonoBehaviour
{

	public string filePath = string.Empty;

	/// <summary>
	/// Raises the start event.
	/// </summary>
	void Start()
	{
		if (!string.IsNullOrEmpty(this.filePath))
		{
			var uiTex = this.gameObject.GetComponent<UITexture>();
			// Only fills an empty texture, so one set some other way is kept.
			if (uiTex != null && uiTex.mainTexture == null)
			{
				// The path is lower-cased before loading, so mixed-case values in filePath still
				// find a lower-case resource.
				var filePathLower = this.filePath.ToLower();
				var loadedTex = Torteza.Resource.ResourceManager.LoadLocalFullPath(filePathLower) as Texture2D;
				if (loadedTex != null)
				{
					uiTex.mainTexture = loadedTex;
					uiTex.MarkAsChanged();
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update()
	{
	}
}
