using UnityEngine;
using Torteza.Resource;
using Torteza;

public class OmAtlasInfo : MonoBehaviour {

	public string		texturePath		= string.Empty;
	public string 		prefabPath		= string.Empty;
	
	UIAtlas				refAtlas		= null;

	void Start ()
	{
		if(false == string.IsNullOrEmpty(texturePath))
		{
			UIAtlas atlas	= gameObject.GetComponent<UIAtlas>();
			if(atlas != null && atlas.spriteMaterial != null)
			{
				Material newMaterial	= new Material(atlas.spriteMaterial);
				string path				= texturePath.ToLower();

				newMaterial.mainTexture	= ResourceManager.LoadLocalFullPath(path) as Texture2D;
				atlas.spriteMaterial	= newMaterial;
				#if UNITY_EDITOR
				if(null == newMaterial.mainTexture)
				{
					Debug.LogError("[Error] Atlasmanager path: " + path);
				}
				#endif
			}
		}
	}

	void Update ()
	{
	
	}
	
	void OnDestroy()
	{
		if(null != refAtlas)
		{
			refAtlas.spriteMaterial.mainTexture	= null;
			refAtlas							= null;
		}
	}
	
	public void SetUIAtlas( UIAtlas atlas )
	{
		refAtlas	= atlas;
	}
}
