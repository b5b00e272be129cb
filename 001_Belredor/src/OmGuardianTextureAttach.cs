/*
 * Shows a guardian's standing image on the UITexture of the same object, loading it asynchronously
 * from an asset file. Load turns the ID into a five-digit "j" code, and LoadByManageId builds the
 * asset path and disposes any earlier loader. Update then polls the loader each frame, assigns the
 * image once loading succeeds, and disables itself until the next load.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;

/// <summary>
/// 仲間テクスチャ表示.
/// </summary>
public class OmGuardianTextureAttach : MonoBehaviour
{
    [SerializeField]
    private int guardianId = 0;

    private UITexture texture = null;

    private AesBaseFileLoader fileLoader = null;

    private bool isDone = false;

    void Awake()
    {
        if (null == texture)
        {
            texture = GetComponent<UITexture>();
        }
    }

    void Start()
    {
        // A serialized guardianId above 0 loads that guardian at start. With 0, the image comes
        // only from Load calls.
        if (guardianId > 0)
        {
            Load(guardianId);
        }
    }

    void OnDestroy()
    {
        if (fileLoader != null)
        {
            fileLoader.Dispose(true);
            fileLoader = null;
        }

        isDone = false;
    }

    /// <summary>
    /// The ID is zero-padded to five digits; for example, 42 becomes "j00042".
    /// </summary>
    public void Load(int id)
    {
        // [guardian/j%05d/ とstanding_j%05d.unity3dの結合]
        string manageId = string.Format("j{0:D5}", id);

        LoadByManageId(manageId);
    }

    public void LoadByManageId(string guardianMngId)
    {
        if (fileLoader != null)
        {
            fileLoader.Dispose(true);
            fileLoader = null;
        }

        // [guardian/j%05d/standing_j%05d.unity3d]
        string assetName
            = "guardian/" + guardianMngId + "/" + "standing_" + guardianMngId + AppConfig.AesAssetBundleExtension;

        fileLoader = ResourceManager.LoadAssetFile(assetName);

        // Re-enabling the component restarts Update polling, and clearing isDone makes IsDone
        // report false until the new load finishes.
        enabled = true;
        isDone = false;
    }

    public bool IsDone()
    {
        return isDone;
    }

    void Update()
    {
        if (!isDone)
        {
            if (fileLoader != null && fileLoader.IsDone())
            {
                if (!fileLoader.IsError())
                {
                    // テクスチャ設定.
                    if (null != texture)
                    {
                        texture.mainTexture = fileLoader.GetImage();
                    }
                }

                // isDone becomes true whether or not loading failed. On failure the texture keeps
                // its previous image.
                isDone = true;

                enabled = false;
            }
        }
    }
}
