/// <summary>
/// Stores the detail passed to Boot and has the OmBannerTextureAttach on the serialized texture
/// load that detail's banner name, or a fixed default banner when the name is null or empty; if the
/// texture has no attach component, nothing is loaded.
/// </summary>
public class GashaBannerItem : UnityEngine.MonoBehaviour
{
	private GashaDetail gashaDetail;

	[UnityEngine.SerializeField]
	private UITexture gashaBannerTexture;

	[UnityEngine.HideInInspector]
	public System.Action<GashaDetail> callbackSelected;

	public void Boot(GashaDetail detail)
	{
		gashaDetail = detail;
		OmBannerTextureAttach component = gashaBannerTexture.GetComponent<OmBannerTextureAttach>();
		if (component != null)
		{
			if (string.IsNullOrEmpty(gashaDetail.gashaBannerName))
			{
				component.Load("banner_gacha_00001");
			}
			else
			{
				component.Load(gashaDetail.gashaBannerName);
			}
		}
	}

	public GashaDetail GetGashaDetail()
	{
		return gashaDetail;
	}
}
