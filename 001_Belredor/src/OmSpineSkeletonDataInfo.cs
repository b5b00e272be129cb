/*
 * Debug helper that fills an empty SkeletonAnimation on the same object from the inspector fields,
 * but only when cached asset bundles are in use. It loads skeleton data from a local path, then
 * applies loop, animation name and sorting order, and sets the Spine shader on every shared
 * material.
 */
using UnityEngine;
using Spine.Unity;


/// <summary>
/// Spineデータ情報スクリプトスクリプト.
/// ※デバッグ用
/// </summary>
public class OmSpineSkeletonDataInfo : MonoBehaviour
{

	public string skeletonDataPath;
	public int layer;
	public bool loop;
	public string animationName = string.Empty;
	public int animationNumber = -1;
	public int sortingLayer = -1;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="animation">Animation.</param>
    public void Initialize(SkeletonAnimation animation)
    {
		animation.skeletonDataAsset = Torteza.Resource.ResourceManager.LoadLocalSkeletonDataAsseet(this.skeletonDataPath);
		// Initialize(true) rebuilds the skeleton from the data asset assigned just above, so it
		// must come after that assignment.
		animation.Initialize(true);
		animation.loop = this.loop;
		animation.AnimationName = this.animationName;

		var m = animation.GetComponent<MeshRenderer>();
		if (m != null)
		{
			m.sortingOrder = this.layer;
			var mats = m.sharedMaterials;
			foreach (var v in mats)
			{
				// sharedMaterials are shared between renderers, so this shader change reaches
				// every renderer using these materials.
				v.shader = Shader.Find("Spine/Skeleton");
			}
		}
    }

	void Awake()
	{
		if (Torteza.Resource.ResourceManager.IsUsedCacheAssetBundle())
		{
			SkeletonAnimation animation = this.GetComponent<SkeletonAnimation>();
			// A component whose data asset is already set is left untouched.
			if (animation != null && animation.skeletonDataAsset == null)
			{
                this.Initialize(animation);
			}
		}
	}
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}
}
