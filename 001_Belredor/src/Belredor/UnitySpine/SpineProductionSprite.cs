/*
 * Wraps a Spine SkeletonAnimation for one-off production effects. Create builds a root, skin and
 * renderer object hierarchy, loads a skeleton data asset, and leaves the sprite hidden and frozen
 * on its setup animation. Play, PlayAnimationAt and PlayMoveTo show the sprite and start an
 * animation; PlayMoveTo also tweens its position and chains a follow-up animation when the tween
 * ends. Texture swaps are stored and then applied in LateUpdate to the first skeleton material.
 * IsPlayingAnimation reports busy while either the animation or the tween is running.
 */
using UnityEngine;
using Spine;
using System.Collections.Generic;

namespace Belredor.UnitySpine
{
	public class SpineProductionSprite : SpineBaseSprite
	{
        const int VISIBLE_FRAME = 2;

		public GameObject rendererObject;

		public Spine.Unity.SkeletonDataAsset skeletonDataAsset;

		/// <summary>
		/// Holds the name of every animation in the loaded skeleton, in the skeleton data's order.
		/// Play and PlayMoveTo accept only names in this list, and PlayAnimationAt indexes into it.
		/// </summary>
		public List<string> animationNameList = new List<string>();

        /// <summary>
        /// Pending texture swap that LateUpdate consumes; null means nothing is queued. isOverride
        /// and isUsedShaderGhost record how that swap is to be built.
        /// </summary>
        private Texture2D replaceTex = null;
        private bool isOverride = false;
        private bool isUsedShaderGhost = false;

        /// <summary>
        /// True from PlayMoveTo until iTween calls OnCompleteTween, so IsPlayingAnimation stays
        /// true while the object is still moving.
        /// </summary>
        private bool isPlayingTween = false;
        private string nextAnimName = null;

		public static SpineProductionSprite Create(Spine.Unity.SkeletonDataAsset _skeletonDataAsset, Transform _parent, string animName = null)
		{
			SpineProductionSprite sprite;
			// With no parent the sprite goes on the "3D UI" layer; otherwise it takes the parent's
			// layer.
			int layer	= LayerMask.NameToLayer("3D UI");
			if (_parent != null)
			{
				layer	= _parent.gameObject.layer;
			}
            GameObject go = CreateBaseGameObject();
            // Setting transform.parent keeps the world transform and rewrites the local values.
            // The fresh local position, rotation and scale are therefore saved here and restored
            // after parenting.
            Vector3 localPosition = go.transform.localPosition;
            Quaternion localRotation = go.transform.localRotation;
            Vector3 localScale = go.transform.localScale;

            go.name = "Production";
            go.transform.parent = _parent;
            go.transform.localPosition = localPosition;
            go.transform.localRotation = localRotation;
            go.transform.localScale = localScale;

			sprite = go.GetComponent<SpineProductionSprite>();
			if (_skeletonDataAsset != null)
			{
                // CreateBaseGameObject always sets rendererObject, so loading runs whenever an
                // asset is supplied. A null asset leaves the sprite without a SkeletonAnimation.
                if (sprite.rendererObject != null)
                {
					sprite.LoadSkeletonData(_skeletonDataAsset, false, animName);
                }
			}
			sprite.SetGameObjectLayer (layer);
            // This is assigned after loading because LoadSkeletonData compares this field with its
            // argument. A match there would send it down the reload path instead of building the
            // SkeletonAnimation.
            sprite.skeletonDataAsset = _skeletonDataAsset;
			return sprite;
		}
		
        /// <summary>
        /// Builds root, then a skin child at SKIN_SCALE, then a renderer grandchild at SPINE_SCALE,
        /// each at zero local position and rotation. The SpineProductionSprite is attached to the
        /// root with rendererObject pointing at the grandchild.
        /// </summary>
        private static GameObject CreateBaseGameObject()
        {
            GameObject go = new GameObject();
            GameObject skinObject = new GameObject(SpineBaseSprite.SKIN_OBJ_NAME);
            skinObject.transform.parent = go.transform;
            skinObject.transform.localPosition = Vector3.zero;
            skinObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
            skinObject.transform.localScale = SpineBaseSprite.SKIN_SCALE;

            GameObject rendererObject = new GameObject(SpineBaseSprite.RENDERER_OBJ_NAME);
            rendererObject.transform.parent = skinObject.transform;
            rendererObject.transform.localPosition = Vector3.zero;
            rendererObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
            rendererObject.transform.localScale = SpineBaseSprite.SPINE_SCALE;

            SpineProductionSprite productionSprite = go.AddComponent<SpineProductionSprite>();
            productionSprite.rendererObject = rendererObject;

            return go;
        }
		
		private void Awake()
		{
		}
		
		private void Start()
		{
            Initialize();
		}
		
        public void LoadSkeletonData(Spine.Unity.SkeletonDataAsset _skeletonDataAsset, bool overwrite = false, string setupAnimName = null)
		{
            // When the asset is already the loaded one, its atlases and skeleton data are reset
            // and the existing SkeletonAnimation is reinitialized in place. animationNameList and
            // visibility are left unchanged.
            if (skeletonDataAsset == _skeletonDataAsset)
            {
                Spine.Unity.SkeletonAnimation anim = rendererObject.GetComponent<Spine.Unity.SkeletonAnimation>();
                foreach (Spine.Unity.AtlasAsset atlas in anim.skeletonDataAsset.atlasAssets)
                {
                    if (atlas != null)
                    {
                        atlas.Reset();
                    }
                    anim.skeletonDataAsset.Reset();
                }

                anim.Initialize(true);
                return;
            }

			if (_skeletonDataAsset != null)
			{
                if (rendererObject != null)
                {
                    Spine.Unity.SkeletonUtility skeletonUtility = rendererObject.GetComponent<Spine.Unity.SkeletonUtility>();
                    Spine.Unity.SkeletonAnimation skeletonAnim = rendererObject.GetComponent<Spine.Unity.SkeletonAnimation>();
                    // Reuses a SkeletonAnimation already on the renderer object and adds one only
                    // on first load.
                    if (skeletonAnim == null)
                    {
                        skeletonAnim = rendererObject.AddComponent<Spine.Unity.SkeletonAnimation>();
                    }
				    this.skeletonAnimation = skeletonAnim;
                    if (skeletonAnim != null)
                    {
                        if (skeletonAnim.skeletonDataAsset != null)
                        {
                            skeletonAnim.AnimationName = string.Empty;
                        }
                    }
					skeletonAnim.skeletonDataAsset = _skeletonDataAsset;
					skeletonAnim.Initialize(overwrite);
                    // Rebuilt on every load so the list matches the new skeleton.
                    animationNameList.Clear();
					foreach (Spine.Animation anim in skeletonAnim.Skeleton.Data.Animations)
					{
						animationNameList.Add(anim.Name);
					}
                    // Without a setup name the first animation is used, so the skeleton must hold
                    // at least one animation.
                    if (string.IsNullOrEmpty(setupAnimName))
                    {
                        skeletonAnim.AnimationName = animationNameList[0];
                    }
                    else
                    {
                        skeletonAnim.AnimationName = setupAnimName;
                    }
                    // Update(0) applies the chosen animation's pose without advancing time, and a
                    // timeScale of 0 then holds it on that pose.
                    skeletonAnim.Update(0);
                    skeletonAnim.timeScale = 0f;
                    this.skeletonRenderer = this.rendererObject.GetComponentInChildren<Spine.Unity.SkeletonRenderer>();
                    if (this.skeletonRenderer != null)
                    {
                        this.InitializeRendererMesh(false);
                    }

                    // Loaded sprites start hidden; Play, PlayMoveTo and PlayAnimationAt make them
                    // visible.
                    this.SetVisible(false);
                    this.skeletonDataAsset = _skeletonDataAsset;
                }
			}
		}
		
		public void Play(string _animName, bool _loop)
		{
			// A name not in the list is ignored, and visibility is left unchanged.
			if (animationNameList.Contains(_animName))
			{
				SetVisible(true);
				PlayAnimation(_animName, _loop);
			}
		}

        public void PlayMoveTo(string _animName, Vector3 fromPos, Vector3 toPos, float time, float delay, string _nextAnimName = null)
        {
			if (animationNameList.Contains(_animName))
			{
                // Stored before the tween starts so OnCompleteTween can play it once; null or
                // empty means nothing follows.
                nextAnimName = _nextAnimName;
				SetVisible(true);
                PlayAnimation(_animName, false);

                // The start position is set directly. iTween then moves the object in local space
                // to toPos over time seconds, after waiting delay seconds, and sends
                // OnCompleteTween to this game object.
                transform.localPosition = fromPos;
                iTween.MoveTo(gameObject, iTween.Hash("x", toPos.x, "y", toPos.y, "z", toPos.z,
                "islocal", true, "time", time, "delay", delay, "oncomplete", "OnCompleteTween", "oncompletetarget", gameObject));
                isPlayingTween = true;
			}
        }

        /// <summary>
        /// Called by iTween when the move finishes. It clears the tween flag, plays the queued
        /// follow-up animation once without looping, then forgets it so it is not replayed.
        /// </summary>
        void OnCompleteTween()
        {
            isPlayingTween = false;
            if (!string.IsNullOrEmpty(nextAnimName))
            {
                PlayAnimation(nextAnimName, false);
                nextAnimName = null;
            }
        }
		
		public void PlayAnimationAt(int _animIndex, bool _loop)
		{
			// _animIndex must lie within animationNameList; index 0 is the first animation in the
			// skeleton data.
			var animName = animationNameList[_animIndex];
			Play(animName, _loop);
		}
		
		protected override void UpdateState()
		{
			base.UpdateState();			
		}

        public void BindAvatarMaterial(SpinePlayerSprite playerSprite)
        {
            // Copies each avatar material and renames the copy to the text from the last
            // occurrence of AVATAR_MATERIAL_SUFFIX to the end of the name. If that suffix is
            // absent, SKIN_MATERIAL_SUFFIX is used instead. Materials with neither suffix are left
            // out of the list passed to ReplaceMaterials.
            var mats = playerSprite.GetAvatarMaterials();
            var newMats = new List<Material>();
            foreach (Material mat in mats)
            {
                int index = mat.name.LastIndexOf(AVATAR_MATERIAL_SUFFIX);
                int skinIndex = mat.name.LastIndexOf(SKIN_MATERIAL_SUFFIX);
                if (index != -1)
                {
                    Material m = new Material(mat);
                    m.name = mat.name.Substring(index, mat.name.Length - index);
                    newMats.Add(m);
                }
                else if (skinIndex != -1)
                {
                    Material m = new Material(mat);
                    m.name = mat.name.Substring(skinIndex, mat.name.Length - skinIndex);
                    newMats.Add(m);
                }
            }
            ReplaceMaterials(newMats);
        }

        public void ReplaceTexture(Texture2D tex, bool usedShaderGhost = false)
        {
            // Only records the swap, which LateUpdate builds and applies. With no skeleton
            // materials the request is dropped.
            if (skeletonMaterials == null)
            {
                return;
            }
            if (skeletonMaterials.Length > 0)
            {
                replaceTex = tex;
                isOverride = false;
                isUsedShaderGhost = usedShaderGhost;
            }
        }

        public void ReplaceTextureOverride(Texture2D tex)
        {
            // When materials exist, a ghost-shader material replaces the first one at once.
            // Otherwise the texture is queued with isOverride set, so LateUpdate applies it once
            // skeleton materials exist.
            if (skeletonMaterials.Length > 0)
            {
                Material currMat = skeletonMaterials[0];
                Material newMat = new Material(Shader.Find(SHADER_GHOST));
                newMat.name = tex.name;
                newMat.mainTexture = tex;
                ReplaceMaterialOne(currMat, newMat, true);
                replaceTex = null;
            }
            else
            {
                replaceTex = tex;
                isOverride = true;
            }
        }

        private void LateUpdate()
        {
			UpdateAnimationParams();
            // Applies at most one queued swap per frame to skeletonMaterials[0]. The new material
            // uses the ghost shader or the current material's shader, and replaceTex is cleared
            // afterwards so the swap runs only once.
            if (replaceTex != null && skeletonMaterials.Length > 0)
            {
                Material currMat = skeletonMaterials[0];
                Material newMat;
                if (isUsedShaderGhost)
                {
                    newMat = new Material(Shader.Find(SHADER_GHOST));
                }
                else
                {
                    newMat = new Material(currMat.shader);
                }

                // Both branches build the material the same way; they differ only in the override
                // flag passed to ReplaceMaterialOne.
                if (isOverride)
                {
                    newMat.name = replaceTex.name;
                    newMat.mainTexture = replaceTex;
                    ReplaceMaterialOne(currMat, newMat, true);
                }
                else
                {
                    newMat.name = replaceTex.name;
                    newMat.mainTexture = replaceTex;
                    ReplaceMaterialOne(currMat, newMat);
                }
                replaceTex = null;
            } 	
        }

        /// <summary>
        /// プロダクションが再生中かを返す
        /// </summary>
        public override bool IsPlayingAnimation()
        {
            // Reports true while no SkeletonAnimation has been loaded.
            if (skeletonAnimation == null)
            {
                return true;
            }

            if (!isPlayingAnim && !isPlayingTween)
            {
                return false;
            }
            
            return true;
        }
    }
}
