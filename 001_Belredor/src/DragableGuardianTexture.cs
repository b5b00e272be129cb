using UnityEngine;

//M-VIP-078
/// <summary>
/// 拡大表示した仲間テクスチャ. ドラッグで動かせる.
/// </summary>
public class DragableGuardianTexture : MonoBehaviour
{
	private UITexture texture = null;

	private OmGuardianTextureAttach textureAttach = null;

	void Awake()
	{
		texture = GetComponent<UITexture>();
		textureAttach = GetComponent<OmGuardianTextureAttach>();
	}

	/// <summary>
	/// Loads the guardian's standing picture. The position is left as it is; the expansion view
	/// recentres it when it closes.
	/// </summary>
	public void Boot(int guardianId)
	{
		if (textureAttach != null)
		{
			//差し替え前にテクスチャを破棄すると描画メモリが減る
			if (texture != null)
			{
				texture.mainTexture = null;
			}
			textureAttach.Load(guardianId);
		}
	}

	/// <summary>
	/// NGUI のドラッグ通知. ドラッグした分だけ動かす.
	/// </summary>
	void OnDrag(Vector2 delta)
	{
		Vector3 pos = transform.localPosition;
		pos.x += delta.x;
		pos.y += delta.y;
		transform.localPosition = pos;
	}
}
