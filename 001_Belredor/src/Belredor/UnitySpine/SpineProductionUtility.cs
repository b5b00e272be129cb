/*
 * Creates a SpineProductionSprite under this object once the resource manager reports it is done.
 * If it is not ready at Awake, a coroutine polls it each frame. When cached asset bundles are in
 * use and no DataAsset is assigned, the asset path and animation number come from an
 * OmSpineSkeletonDataInfo on the same object. After creating the sprite it applies the name,
 * layer, skin index and view scale, optionally starts an animation, and disables itself on the
 * next Update.
 */
using UnityEngine;
using System.Collections;
using Belredor.Data;

namespace Belredor.UnitySpine
{
	public class SpineProductionUtility : MonoBehaviour
	{
		public int Layer;
		public bool isAwakeStart = true;
		/// <summary>
		/// Index into the sprite's animation list, played at start when isAwakeStart is true. It
		/// may be replaced by the value from OmSpineSkeletonDataInfo.
		/// </summary>
		public int animationNumber = 0;
		public int skinIndex = 0;
		public string ProductionName = "Production";
		public bool isLoop = true;
        public Spine.Unity.SkeletonDataAsset DataAsset;
		public SpineProductionSprite Sprite;
		public Vector3 ViewScale = Vector3.one;
        private bool isInitialzed = false;

		private void Awake()
		{
            if (Torteza.Resource.ResourceManager.IsDone())
            {
                Initialize();
            }
            else
            {
                StartCoroutine(InitializeDelay());
            }
		}

        void Initialize()
        {
            if (Torteza.Resource.ResourceManager.IsUsedCacheAssetBundle())
            {
                if (DataAsset == null)
                {
                    var info = GetComponent<OmSpineSkeletonDataInfo>();
                    if (info != null)
                    {
                        DataAsset = Torteza.Resource.ResourceManager.LoadLocalSkeletonDataAsseet(info.skeletonDataPath);
                        animationNumber = info.animationNumber;
                    }
                }
            }

            Sprite = SpineProductionSprite.Create(DataAsset, transform);
            Sprite.gameObject.name = ProductionName;
            Sprite.Layer = Layer;
            Sprite.SkinIndex = skinIndex;
            if (isAwakeStart)
            {
                // The index must be valid for the loaded skeleton's animations.
                Sprite.PlayAnimationAt(animationNumber, isLoop);
            }
			var skin = Sprite.transform.FindChild ("Skin");
			if (skin != null) {
				skin.localScale = ViewScale;
			}
            isInitialzed = true;
        }

        private IEnumerator InitializeDelay()
        {
            while (!Torteza.Resource.ResourceManager.IsDone())
            {
                // Waits one frame per check, so Initialize runs on the first frame the resource
                // manager reports done.
                yield return null;
            }

            Initialize();
            yield break;
        }
		
		private void Update()
		{
            // Stays enabled while waiting for resources; once initialized there is no per-frame
            // work left.
            if (isInitialzed)
            {
                this.enabled = false;
            }
		}

		/// <summary>
		/// 見えるかどうかを設定する
		/// </summary> 
        public void SetVisible(bool _visible)
        {
            // These wrappers do nothing until Initialize has created the sprite.
            if (Sprite != null)
            {
                Sprite.SetVisible(_visible);
            }
        }

		/// <summary>
		/// アニメーションを再生する
		/// </summary>
		/// <param name="_animIndex">アニメーションの番号</param>
		/// <param name="_loop">ループ再生するならばtrue</param>
		public void PlayAnimationAt(int _animIndex, bool _loop)
		{
            if (Sprite != null)
            {
                Sprite.PlayAnimationAt(_animIndex, _loop);
            }
		}
	}
}
