/*
 * Wraps a Spine skeleton on a Unity object: it finds the SkeletonAnimation and SkeletonRenderer in
 * its children, collects the skin's atlas page materials, parses the atlas text into region
 * rectangles, and drives playback, slot and attachment visibility, material overrides and texture
 * overwrites. Requests made before the renderer or skeleton exist (visibility, an animation,
 * replacement materials, override textures) are parked in fields and replayed once Initialize or
 * InitializeRendererMesh runs. PlayAnimation only records the wanted name, loop flag and speed;
 * LateUpdate applies them through UpdateAnimationParams and SetupNextAnimation once the skeleton
 * is valid. The many empty virtual combat hooks and the texture byte and material lookups do
 * nothing here and are meant to be overridden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using Torteza.Resource;
using Belredor.Battle;
using Belredor.Data;

namespace Belredor.UnitySpine
{
    public partial class SpineBaseSprite : MonoBehaviour
    {
        /// <summary>
        /// Shader given to materials whose names end in "_effect" when the cache asset bundle is in
        /// use; other materials get the plain skeleton shader.
        /// </summary>
        protected const string SHADER_GHOST         = "Spine/Special/SkeletonGhost";
        protected const string AVATAR_MATERIAL_SUFFIX = "_avatar";
        protected const string SKIN_MATERIAL_SUFFIX = "_skin";

        /// <summary>
        /// Found among the children by Initialize; most methods here do nothing while it is null.
        /// </summary>
        public SkeletonAnimation skeletonAnimation;
        /// <summary>
        /// Can be the same component as skeletonAnimation, since SkeletonAnimation derives from
        /// SkeletonRenderer.
        /// </summary>
        public SkeletonRenderer skeletonRenderer;
        /// <summary>
        /// Filled from baseMaterialList by InitializeRendererMesh: one entry per distinct atlas
        /// page material used by the current skin.
        /// </summary>
        public Material[] skeletonMaterials;
        /// <summary>
        /// Index into the skeleton data's skin list, read by GetCurrentSkin without a bounds check,
        /// so it must name an existing skin.
        /// </summary>
        public int SkinIndex = 0;
        public Transform rootTransform;
        public Transform headTransform;
        public Transform hipTransform;

        /// <summary>
        /// Name of the direct child that SetModelScale and GetModelScale look up.
        /// </summary>
        protected static string SKIN_OBJ_NAME = "Skin";
        protected static string RENDERER_OBJ_NAME = "Renderer";
        protected static string EFFECT_OBJ_NAME = "Effect";

        protected GameObject spineHierarchyObj;
        /// <summary>
        /// Created by PlayAnimationPreset, disabled and enabled by PauseMotion and ResumeMotion,
        /// and ended and destroyed by RemoveAnimationController.
        /// </summary>
        protected SpineActionController controller;
        /// <summary>
        /// Paused and restarted together with the motion, and removed from the battle socket's
        /// observers in Destroy.
        /// </summary>
        protected BaseBattleAi battleAi;
        protected SpineShadowAttach shadowAttach;
        /// <summary>
        /// Null until InitializeRendererMesh runs; several methods read null as not yet initialized
        /// and park their requests instead.
        /// </summary>
        protected MeshRenderer meshRenderer;

        protected int layer = 1;
        /// <summary>
        /// Sorting order of the mesh renderer; setting it before the renderer exists only stores
        /// the value, which InitializeRendererMesh applies later.
        /// </summary>
        public int Layer
        {
            get { return layer; }
            set
            {
                layer = value;
                if (meshRenderer != null)
                {
                    meshRenderer.sortingOrder = value;
                }
            }
        }

        public float Alpha = 1f;
        /// <summary>
        /// Set by PlayAnimation and cleared by OnEndAnimation, which is attached only for
        /// non-looping plays, so during a looping play it stays true.
        /// </summary>
        protected bool isPlayingAnim = false;

        [SerializeField]
        List<Material> baseMaterialList = new List<Material>();
        /// <summary>
        /// Handlers currently subscribed on the skeleton's AnimationState, kept so each can be
        /// unsubscribed exactly once by RemoveSpineDelegate or before resubscribing.
        /// </summary>
        private Spine.AnimationState.EventDelegate eventDel = null;
        private Spine.AnimationState.StartEndDelegate endDel = null;

        /// <summary>
        /// List passed to ReplaceMaterials before the renderer existed; InitializeRendererMesh
        /// applies it once and clears it, and only the latest call survives.
        /// </summary>
        private List<Material> initializedMaterials = null;

        /// <summary>
        /// Captured from the transform in Initialize and handed to animation presets as their
        /// default position.
        /// </summary>
        public Vector3 defaultLocalPos = Vector3.zero;
        public static Vector3 SKIN_SCALE = new Vector3(2f, 2f, 2f);
        public static Vector3 SPINE_SCALE = new Vector3(25f, 25f, 2f);
        

        //-------------------------------------
        //
        //-------------------------------------

        private void OnDestroy()
        {
            // Cleanup goes through the virtual Destroy so subclasses can extend it.
            Destroy();
        }

        /// <summary>
        /// Must run after the Spine components exist in the children. The atlas tables are loaded
        /// first so parked override textures can be written at the end, and the renderer is set up
        /// before parked visibility and animation are replayed.
        /// </summary>
        protected void Initialize()
        {
            skeletonAnimation = gameObject.GetComponentInChildren<SkeletonAnimation>();
            skeletonRenderer = gameObject.GetComponentInChildren<SkeletonRenderer>();
            defaultLocalPos = this.transform.localPosition;

            //アトラス情報から画像の座標を追加
            LoadAtlasInfo(skeletonAnimation, out atlasRectKeys, out atlasMaterialTable, out atlasRectTable);

            //アタッチリストを作成
            if (skeletonRenderer != null && meshRenderer == null)
            {
                // Skipped when meshRenderer is already set, so a SetVisible call that built it
                // earlier is not repeated.
                InitializeRendererMesh(false);
            }

            // preloadVisible is false only if SetVisible(false) came before the renderer existed;
            // it is replayed and then reset to its default of true.
            if(!preloadVisible)
            {
                SetVisible(preloadVisible);
                preloadVisible = true;
            }

            // An animation requested before skeletonAnimation was found is replayed once at normal
            // speed, since its time scale was not stored.
            if (!string.IsNullOrEmpty(preloadAnimName))
            {
                PlayAnimation(preloadAnimName, preloadLoop, 1f);
                preloadAnimName = String.Empty;
                preloadLoop = true;
            }
            
            // Override textures parked because the renderer or atlas table was missing are written
            // now that both are loaded.
            if (initializedOverrideTextures != null)
            {
                OverrideTextureRGBA16ArrayNow(initializedOverrideTextures);
                initializedOverrideTextures = null;
            }
        }

        /// <summary>
        /// レンダラーとメッシュの初期化
        /// </summary>
        protected void InitializeRendererMesh(bool isUpdateSkeleton = false)
        {
            if (skeletonRenderer != null && isUpdateSkeleton == true)
            {
                skeletonRenderer.LateUpdate();
            }

            // Relies on skeletonRenderer being set; Initialize and SetVisible check it before
            // calling.
            meshRenderer = skeletonRenderer.GetComponent<MeshRenderer>();
            // Applies any Layer value set before the renderer existed.
            meshRenderer.sortingOrder = layer;

            //ベースとなるマテリアルリストの作成
            baseMaterialList.Clear();
            var skeleton = skeletonAnimation.skeleton;
            if (skeleton != null)
            {
                for (int i = skeleton.Slots.Count - 1; i >= 0; i--)
                {
                    List<Attachment> attachList = new List<Attachment>();

                    Skin sk = this.GetCurrentSkin();
                    // Collects every attachment the skin has for slot index i, including ones not
                    // shown now, so each material the skin could display is listed.
                    sk.FindAttachmentsForSlot(i, attachList);


                    foreach (var attach in attachList)
                    {
                        RegionAttachment region = attach as RegionAttachment;
                        if (region != null)
                        {
                            // A region's renderer object is its atlas region, whose page holds the
                            // material; mesh and other attachment types fail the cast above and
                            // are skipped.
                            Material mat = (Material)((AtlasRegion)region.RendererObject).page.rendererObject;
                            if (!baseMaterialList.Contains(mat))
                            {
                                if (ResourceManager.IsUsedCacheAssetBundle() == true)
                                {
                                    //キャッシュアセットの場合はテクスチャが参照できないため
                                    //シェーダを変更する処理を行う
                                    if (mat.name.EndsWith("_effect"))
                                    {
                                        // Shader.Find looks the shader up by name at runtime, so
                                        // these shaders must be included in the build.
                                        mat.shader = Shader.Find(SHADER_GHOST);
                                    }
                                    else
                                    {
                                        mat.shader = Shader.Find("Spine/Skeleton");
                                    }
                                }

                                baseMaterialList.Add(mat);
                            }
                        }
                    }
                }
            }
            skeletonMaterials = baseMaterialList.ToArray();

            // Replacement materials requested before the renderer existed are applied now that
            // baseMaterialList can be matched against.
            if (initializedMaterials != null)
            {
                ReplaceMaterials(initializedMaterials);
                initializedMaterials = null;
            }
        }

        /// <summary>
        /// 元のマテリアルを指定したマテリアルに差し替える
        /// </summary>
        public void ReplaceMaterialOne(Material baseMat, Material repMat, bool isOverride = false)
        {
            if (skeletonAnimation == null)
            {
                return;
            }

            // Dictionary.Add throws on a duplicate key, so an existing mapping for this base is
            // removed first and the new one replaces it.
            if (skeletonAnimation.CustomMaterialOverride.ContainsKey(baseMat))
            {
                skeletonAnimation.CustomMaterialOverride.Remove(baseMat);
            }
            skeletonAnimation.CustomMaterialOverride.Add(baseMat, repMat);

            if (isOverride)
            {
                skeletonAnimation.Initialize(true);
            }
        }

        /// <summary>
        /// マテリアルを差し替える
        /// </summary>
        public void ReplaceMaterials(List<Material> materials)
        {
            // Before the renderer exists the list is parked, and InitializeRendererMesh replays
            // it.
            if (meshRenderer == null)
            {
                initializedMaterials = materials;
                return;
            }

            if (skeletonAnimation == null)
            {
                return;
            }

            skeletonAnimation.CustomMaterialOverride.Clear();

            for (int i = 0; i < baseMaterialList.Count; i++)
            {
                var bm = baseMaterialList[i];
                Material findRepMat = null;
                if (bm == null)
                {
                    continue;
                }

                // The order of the given list decides ties: the first suffix match wins.
                foreach (var mat in materials)
                {
                    if (bm.name.EndsWith(mat.name))
                    {
                        findRepMat = mat;
                        break;
                    }
                }

                if (findRepMat != null)
                {
                    if (skeletonAnimation.CustomMaterialOverride.ContainsKey(bm))
                    {
                        skeletonAnimation.CustomMaterialOverride.Remove(bm);
                    }
                    skeletonAnimation.CustomMaterialOverride.Add(bm, findRepMat);
                }
            }
        }

        /// <summary>
        /// Drops the references to the Spine and renderer components; with the cache asset bundle
        /// it also detaches the skeleton data asset and clears the main texture of each shared
        /// material on the renderer.
        /// </summary>
        protected virtual void Destroy()
        {
            if (skeletonAnimation != null && skeletonAnimation.skeletonDataAsset != null)
            {
                if (ResourceManager.IsUsedCacheAssetBundle() == true)
                {
                    //キャッシュアセットの場合は破棄処理を行う
                    skeletonAnimation.skeletonDataAsset = null;
                }
                // Cleared only when a data asset was assigned; a SkeletonAnimation without one
                // keeps its reference.
                skeletonAnimation = null;
            }

            if (meshRenderer != null)
            {
                if (ResourceManager.IsUsedCacheAssetBundle() == true)
                {
                    //キャッシュアセットの場合は破棄処理を行う
                    foreach (Material mat in meshRenderer.sharedMaterials)
                    {
                        // Shared materials are the material assets themselves, so every renderer
                        // using them loses the texture too.
                        mat.mainTexture = null;
                    }
                }

                meshRenderer = null;
            }

            // A started battle AI observes the battle socket: it goes with its sprite.
            Belredor.Socket.BattleSocketManager.socketBattle.delObserver(battleAi as Torteza.SocketIO.IReceiveMessageObserver);
        }

        /// <summary>
        /// レイヤー設定
        /// </summary>
        public void SetGameObjectLayer(int layer)
        {
            GameObjectUtility.SetLayer(gameObject, layer);
        }

        /// <summary>
        /// モデルスケール(加算・乗算)
        /// </summary>
        public void SetModelScale(float scale)
        {
            var model = gameObject.transform.FindChild(SKIN_OBJ_NAME);
            if (model != null)
            {
                model.localScale = new Vector3(scale, scale, scale);
            }
        }

        public void SetModelScale(Vector3 scale)
        {
            var model = gameObject.transform.FindChild(SKIN_OBJ_NAME);
            if (model != null)
            {
                model.localScale = scale;
            }
        }

        /// <summary>
        /// Returns Vector3.one when the child is missing, so a missing child cannot be told from an
        /// unscaled one.
        /// </summary>
        public Vector3 GetModelScale()
        {
            var model = gameObject.transform.FindChild(SKIN_OBJ_NAME);
            if (model != null)
            {
                return model.localScale;
            }

            return Vector3.one;
        }


        //-------------------------------------
        //活動の余白
        //-------------------------------------

        public virtual void PauseMotion()
        {
            //timeScaleの調整
            if (skeletonAnimation != null)
            {
                // A time scale of zero freezes the Spine animation in place; ResumeMotion sets it
                // back to 1, not to the speed passed to PlayAnimation.
                skeletonAnimation.timeScale = 0;
            }

            //コントローラーの停止
            if (controller != null)
            {
                controller.enabled = false;
            }

            //ｉTweenの停止
            iTween[] anims = GetComponents<iTween>();
            if (anims != null)
            {
                iTween.Pause(gameObject);
            }

            //AIの停止
            if (battleAi != null)
            {
                // Pairs with battleAi.Restart in ResumeMotion.
                battleAi.Pause();
            }
        }

        /// <summary>
        /// Reverses PauseMotion step by step; the controller is enabled again even if it was
        /// disabled before the pause.
        /// </summary>
        public virtual void ResumeMotion()
        {
            //timeScaleの調整
            if (skeletonAnimation != null)
            {
                skeletonAnimation.timeScale = 1;
            }

            //コントローラーの開始
            if (controller != null)
            {
                controller.enabled = true;
            }

            //ｉTweenの開始
            iTween[] anims = GetComponents<iTween>();
            if (anims != null)
            {
                iTween.Resume(gameObject);
            }

            //AIの開始
            if (battleAi != null)
            {
                battleAi.Restart();
            }
        }

        //-------------------------------------
        //表示・非表示
        //-------------------------------------

        public virtual void SetVisible(bool _visible)
        {
            //アタッチリストを作成
            if (skeletonRenderer != null && meshRenderer == null)
            {
                // Building the renderer here lets visibility take effect at once whenever the
                // SkeletonRenderer is already present.
                InitializeRendererMesh(false);
            }

            if (meshRenderer != null)
            {
                meshRenderer.enabled = _visible;
            }
            else
            {
                // Without a renderer the value is stored; Initialize replays it only when it is
                // false.
                preloadVisible = _visible;
            }

            if (shadowAttach != null)
            {
                shadowAttach.SetVisible(_visible);
            }
        }

        /// <summary>
        /// Reports the stored preload value until a renderer exists.
        /// </summary>
        public bool IsVisible()
        {
            if (meshRenderer != null)
            {
                return meshRenderer.enabled;
            }

            return preloadVisible;
        }

        /// <summary>
        /// Unlike SetVisible, this deactivates the whole object, which stops its Update and its
        /// running coroutines; the shadow is hidden or shown to match.
        /// </summary>
        public void SetActive(bool _active)
        {
            gameObject.SetActive(_active);
            if (shadowAttach != null)
            {
                shadowAttach.SetVisible(_active);
            }
        }

        /// <summary>
        /// Runs as a coroutine on this object, so if the object is deactivated or destroyed before
        /// the delay ends, the change never happens.
        /// </summary>
        public void SetActiveDelay(bool _active, float _delay)
        {
            StartCoroutine(ActiveDelay(_active, _delay));
        }

        IEnumerator ActiveDelay(bool _active, float _delay)
        {
            yield return new WaitForSeconds(_delay);
            SetActive(_active);
        }

        //-------------------------------------
        //モーション繰りの余白
        //-------------------------------------

        public virtual void PlayIdling(bool withState = true)
        {
        }

        /// <summary>
        /// The base class plays nothing and answers false to every state query in this group; a
        /// sprite used in battle has to override them to report real state.
        /// </summary>
        public virtual bool IsPlayIdling()
        {
            return false;
        }

        public virtual void PlayNormalAttack(int damage = 0, int autoAttackCount = 0, bool isContinue = false, float damageDelay = 0)
        {
        }

        public virtual void PlayDamageSmallMotion(int damage, float delay = 0, bool isCountUpCombo = true)
        {
        }

        public virtual void PlayDamageSkillMotion(PlayerSkillInfo.Data skillData, float delay = 0, bool isCountUpCombo = true)
        {
        }

        public virtual void PlayDeadMotion(int damage = -1)
        {
        }

        public virtual bool IsDead()
        {
            return false;
        }

        public virtual bool IsDeadEnd()
        {
            return false;
        }

        public virtual void PlayDamageCount(BattleManager.HitType hitType, float delay = 0)
        {
        }

        public virtual void PlayHitEffectToTarget(BattleManager.HitType hitType, float delay = 0)
        {
        }

        /// <summary>
        /// Calls PlayHitEffectToTarget with its default delay of 0 after waiting, so the delay is
        /// not applied twice.
        /// </summary>
        protected IEnumerator _PlayHitEffectDelay(BattleManager.HitType hitType, float delay)
        {
            yield return new WaitForSeconds(delay);
            PlayHitEffectToTarget(hitType);
        }

        public virtual bool IsPlayingAttack()
        {
            return false;
        }

        public virtual bool CanReceivedAttack()
        {
            return false;
        }

        public virtual void PlayBlowOffMotion(int damage, float delay = 0)
        {
        }

        public virtual bool CanReceivedBlowOff()
        {
            return false;
        }

        protected List<SpineProductionSprite> hitEffectSpriteList = new List<SpineProductionSprite>();
        /// <summary>
        /// Makes four copies of the given hit effect under the same parent, reset to zero local
        /// position and unit scale, and appends them to hitEffectSpriteList; each call adds four
        /// more, and the original is not added.
        /// </summary>
        public void SetHitEffectSprite(SpineProductionSprite _baseHitEffectSprite)
        {
            int listCount = 4;
            for (int a = 0; a < listCount; a++)
            {
                var _newHitEffect = GameObject.Instantiate(_baseHitEffectSprite.gameObject);
                _newHitEffect.transform.parent = _baseHitEffectSprite.transform.parent;
                _newHitEffect.transform.localPosition = Vector3.zero;
                _newHitEffect.transform.localScale = Vector3.one;
                hitEffectSpriteList.Add(_newHitEffect.GetComponent<SpineProductionSprite>());
            }
        }

        //-------------------------------------
        //アニメーション制御
        //-------------------------------------

        private Dictionary<string, Spine.AnimationState.EventDelegate> eventDelegateList = new Dictionary<string, Spine.AnimationState.EventDelegate>();
        /// <summary>
        /// Registers a handler for Spine events whose name contains eventName; a second handler for
        /// the same key is ignored rather than replacing the first.
        /// </summary>
        public void AddEventDelegate(string eventName, Spine.AnimationState.EventDelegate del)
        {
            if (!eventDelegateList.ContainsKey(eventName))
            {
                eventDelegateList.Add(eventName, del);
            }
        }

        /// <summary>
        /// Removals requested while OnEventAnimation iterates eventDelegateList; they are applied
        /// after the loop, because changing a Dictionary during foreach throws.
        /// </summary>
        List<String> removeDelegateKeyList = new List<string>();
        public void RemoveEventDelegate(string eventName)
        {
            if (eventDelegateList.ContainsKey(eventName))
            {
                if (isPlayingEventDelegate == true)
                {
                    if(!removeDelegateKeyList.Contains(eventName))
                    {
                        removeDelegateKeyList.Add(eventName);
                    }
                }
                else
                {
                    eventDelegateList.Remove(eventName);
                }
            }
        }

        /// <summary>
        /// Does not start the animation itself: it records name, loop and speed and sets
        /// isNextUpdateAnim so the next LateUpdate applies them from time zero. Without
        /// skeletonAnimation only the prefixed name and loop flag are parked for Initialize.
        /// </summary>
        public virtual void PlayAnimation(string _name, bool _isLoop, float _timeScale = 1f)
        {
            if (skeletonAnimation != null)
            {
                //初期化前はプリロードアニメの設定で再生されていくように
                isPlayingAnim = true;
                isPlayingLoop = _isLoop;
                // Handlers from an earlier non-looping play are detached so its End event cannot
                // clear isPlayingAnim for this one.
                RemoveSpineDelegate();

                var sk = GetCurrentSkin();
                // The skin chosen by SkinIndex is reapplied before every play.
                skeletonAnimation.Skeleton.SetSkin(sk.Name);
                skeletonAnimation.AnimationName = null;
                isNextUpdateAnim = true;
                nextUpdateTime = 0;
                playingAnimName = GetFixMotionName(_name);
                animTimeScale = _timeScale;
            }
            else
            {
                preloadAnimName = GetFixMotionName(_name);
                preloadLoop = _isLoop;
            }
        }

        /// <summary>
        /// Returns true before skeletonAnimation exists, so a caller waiting for the end keeps
        /// waiting until the parked animation has run.
        /// </summary>
        public virtual bool IsPlayingAnimation()
        {
            if (skeletonAnimation != null)
            {
                return isPlayingAnim;
            }

            return true;
        }

        /// <summary>
        /// Ends and destroys any current controller before SpineAnimationPreset creates the next,
        /// so at most one controller is held.
        /// </summary>
        public void PlayAnimationPreset(string presetActionName)
        {
            RemoveAnimationController();
            var info = CreateDefaultPresetInfo();
            controller = SpineAnimationPreset.Play(this, presetActionName, info);
        }

        /// <summary>
        /// The prefix entry is added only when motionPrefix is set.
        /// </summary>
        protected virtual Dictionary<string, object> CreateDefaultPresetInfo()
        {
            Dictionary<string, object> presetInfo = new Dictionary<string, object>();
            presetInfo.Add(SpineAnimationPreset.INFO_KEY_DEFAULT_POSITION, defaultLocalPos);

            if (!string.IsNullOrEmpty(motionPrefix))
            {
                presetInfo.Add(SpineAnimationPreset.INFO_KEY_CUSTOM_PREFIX, motionPrefix);
            }

            return presetInfo;
        }

        /// <summary>
        /// Shows the final pose of the current animation: the next LateUpdate makes it non-looping
        /// and advances it by its full duration in one update. Example: a 1.5 s animation is
        /// updated with a delta of 1.5 and rests on its last frame.
        /// </summary>
        public virtual void StopAnimationOnLastFrame()
        {
            if (skeletonAnimation != null)
            {
                RemoveSpineDelegate();
                skeletonAnimation.AnimationName = null;

                var time = GetAnimationTime(playingAnimName);
                isPlayingLoop = false;
                isNextUpdateAnim = true;
                nextUpdateTime = time;
                animTimeScale = 1f;
            }
        }

        /// <summary>
        /// Same as StopAnimationOnLastFrame, but first switches playingAnimName to the prefixed
        /// form of _name.
        /// </summary>
        public virtual void StopAnimationOnLastFrameByName(string _name)
        {
            if (skeletonAnimation != null)
            {
                RemoveSpineDelegate();
                skeletonAnimation.AnimationName = null;

                playingAnimName = GetFixMotionName(_name);

                var time = GetAnimationTime(playingAnimName);
                isPlayingLoop = false;
                isNextUpdateAnim = true;
                nextUpdateTime = time;
                animTimeScale = 1f;
            }
        }

        /// <summary>
        /// Looks the name up in the skeleton data exactly as given, without applying motionPrefix;
        /// returns 0 for an unknown name or missing data.
        /// </summary>
        public float GetAnimationTime(string _name)
        {
            if (skeletonAnimation != null)
            {
                if(skeletonAnimation.skeletonDataAsset != null)
                {
                    Spine.Animation anim = skeletonAnimation.skeletonDataAsset.GetSkeletonData(false).FindAnimation(_name);
                    if (anim != null)
                    {
                        return anim.Duration;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// UpdateTouch runs before UpdateState each frame; both are empty hooks here.
        /// </summary>
        void Update()
        {
            //アニメタイマーの更新
            UpdateTouch();
            UpdateState();
        }

        /// <summary>
        /// Unity calls LateUpdate after every Update of the frame, so a PlayAnimation call made in
        /// any Update is applied in the same frame.
        /// </summary>
        private void LateUpdate()
        {
            // アニメーションパラメータの反映
            UpdateAnimationParams();
        }

        /// <summary>
        /// Applies the recorded play request, then advances the animation by deltaTime and rebuilds
        /// the mesh at once. End and event handlers are attached only for non-looping plays, each
        /// detached first so it is never attached twice; looping plays therefore reach neither
        /// OnEventAnimation nor OnEndAnimation.
        /// </summary>
        private void SetupNextAnimation(float deltaTime)
        {
            //ループ設定等のお願い
            if (!isPlayingLoop)
            {
                if (endDel != null)
                {
                    skeletonAnimation.state.End -= endDel;
                    endDel = null;
                }
                endDel = OnEndAnimation;
                skeletonAnimation.state.End += endDel;
                if (eventDel != null)
                {
                    skeletonAnimation.state.Event -= eventDel;
                    eventDel = null;
                }
                eventDel = OnEventAnimation;
                skeletonAnimation.state.Event += eventDel;
            }

            // Loop and time scale are set before the animation name so the new animation starts
            // with them.
            skeletonAnimation.loop = isPlayingLoop;
            skeletonAnimation.timeScale = animTimeScale;
            skeletonAnimation.AnimationName = playingAnimName;
            // deltaTime is 0 for a normal play and the full duration when stopping on the last
            // frame.
            skeletonAnimation.Update(deltaTime);
            // Rebuilds the mesh from the newly posed skeleton now instead of waiting for the
            // renderer's own LateUpdate.
            skeletonRenderer.LateUpdate();

        }

        /// <summary>
        /// Set once RemakeAttachList succeeds; until then it is retried every LateUpdate.
        /// </summary>
        protected bool isMakedAttachList = false;
        /// <summary>
        /// Called from LateUpdate; with a request pending it needs skeletonAnimation set, and it
        /// holds the request until skeletonAnimation.valid is true.
        /// </summary>
        protected void UpdateAnimationParams()
        {
            if (!isMakedAttachList)
            {
                isMakedAttachList = RemakeAttachList();
            }

            if (isNextUpdateAnim == true)
            {
                if (skeletonAnimation.valid)
                {
                    SetupNextAnimation(nextUpdateTime);
                    isNextUpdateAnim = false;
                    nextUpdateTime = 0;
                }
            }
        }

        /// <summary>
        /// Pending request flag and the time to advance by: PlayAnimation sets 0, the
        /// stop-on-last-frame methods set the duration.
        /// </summary>
        private bool isNextUpdateAnim = false;
        private float nextUpdateTime = 0;

        protected string playingAnimName = String.Empty;
        protected float animTimeScale = 1f;
        protected bool isPlayingLoop = true;

        protected virtual void UpdateTouch() { }

        protected virtual void UpdateState() { }

        /// <summary>
        /// True while OnEventAnimation runs handlers, so RemoveEventDelegate defers removals
        /// instead of changing the dictionary mid-loop.
        /// </summary>
        private bool isPlayingEventDelegate = false;

        /// <summary>
        /// Passes each event to GameManager.OnSpineEventSound, then calls every registered handler
        /// whose key is a substring of the event name. Example: keys "hit" and "hit_end" both fire
        /// for an event named "hit_end". Removals requested by handlers are applied after the loop.
        /// </summary>
        void OnEventAnimation(Spine.AnimationState state, int i, Spine.Event e)
        {
            GameManager.OnSpineEventSound(state, i, e);

            removeDelegateKeyList.Clear();
            isPlayingEventDelegate = true;
            foreach (KeyValuePair<String, Spine.AnimationState.EventDelegate> item in eventDelegateList)
            {
                if (e.Data.Name.Contains(item.Key))
                {
                    item.Value(state, i, e);
                }
            }
            isPlayingEventDelegate = false;

            foreach (var key in removeDelegateKeyList)
            {
                // isPlayingEventDelegate is false again here, so these calls remove directly.
                RemoveEventDelegate(key);
            }
            removeDelegateKeyList.Clear();
        }

        /// <summary>
        /// Attached only for non-looping plays; it marks playback as finished and detaches both
        /// handlers.
        /// </summary>
        void OnEndAnimation(Spine.AnimationState state, int i)
        {
            isPlayingAnim = false;

            RemoveSpineDelegate();
        }

        /// <summary>
        /// Play request parked by PlayAnimation before skeletonAnimation exists; the name already
        /// carries any motion prefix.
        /// </summary>
        protected string preloadAnimName = string.Empty;
        protected bool preloadLoop = true;
        private bool preloadVisible = true;

        /// <summary>
        /// Does nothing for a handler already detached; it needs skeletonAnimation set whenever
        /// either handler is.
        /// </summary>
        void RemoveSpineDelegate()
        {
            if (endDel != null)
            {
                skeletonAnimation.state.End -= endDel;
                endDel = null;
            }
            if (eventDel != null)
            {
                skeletonAnimation.state.Event -= eventDel;
                eventDel = null;
            }
        }

        /// <summary>
        /// With no controller there is no action in progress, so it reports ended.
        /// </summary>
        public bool IsEndAction()
        {
            if (controller != null)
            {
                return controller.IsEndAction();
            }
            return true;
        }

        /// <summary>
        /// With no controller nothing can have been canceled, so it reports false.
        /// </summary>
        public bool IsCanceledAction()
        {
            if (controller != null)
            {
                return controller.IsCanceledAction();
            }
            return false;
        }

        /// <summary>
        /// EndAction runs before the component is removed; Destroy(controller) here is Unity's
        /// Object.Destroy, not this class's parameterless Destroy.
        /// </summary>
        public void RemoveAnimationController()
        {
            if (controller != null)
            {
                controller.EndAction();
                Destroy(controller);
                controller = null;
            }
        }

        /// <summary>
        /// Each slot mapped to all attachments the current skin has for it, built by
        /// RemakeAttachList; the lookups by attachment or slot name search only this table.
        /// </summary>
        public Dictionary<Slot, List<Attachment>> attachmentTable = new Dictionary<Slot, List<Attachment>>();

        /// <summary>
        /// Per slot, the attachment SetVisibleSlot restores when the slot is shown again.
        /// </summary>
        private Dictionary<Slot, Attachment> cacheVisibleAttachmentTable = new Dictionary<Slot, Attachment>();

        /// <summary>
        /// Rebuilds both tables from the current skin and the slots' present attachments, returning
        /// false only while there is no skeleton. For a slot whose skin has attachments, the
        /// restore entry is what the slot shows now, or the skin's first attachment if it shows
        /// none; slots with no skin attachments get no restore entry.
        /// </summary>
        public bool RemakeAttachList()
        {
            if (skeletonAnimation != null)
            {
                var skeleton = skeletonAnimation.skeleton;
                if (skeleton != null)
                {
                    attachmentTable.Clear();
                    cacheVisibleAttachmentTable.Clear();

                    for (int i = skeleton.Slots.Count - 1; i >= 0; i--)
                    {
                        List<Attachment> attachList = new List<Attachment>();

                        Skin sk = this.GetCurrentSkin();
                        sk.FindAttachmentsForSlot(i, attachList);

                        var slot = skeleton.Slots.Items[i];
                        if (attachmentTable.ContainsKey(slot))
                        {
                            attachmentTable.Remove(slot);
                        }
                        attachmentTable.Add(slot, attachList);

                        if (attachList.Count > 0)
                        {
                            if (skeleton.Slots.Items[i].attachment != null)
                            {
                                cacheVisibleAttachmentTable.Add(skeleton.Slots.Items[i], skeleton.Slots.Items[i].attachment);     //defaultの物を保持させておく
                            }
                            else
                            {
                                cacheVisibleAttachmentTable.Add(skeleton.Slots.Items[i], attachList[0]);           //駄目だったらもう最初の物を持っておく
                            }
                        }
                    }

                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Returns null when any link from skeletonAnimation to the skin list is missing; SkinIndex
        /// is used as is.
        /// </summary>
        protected Skin GetCurrentSkin()
        {
            if (skeletonAnimation != null)
            {
                var skeleton = skeletonAnimation.skeleton;
                if (skeleton != null)
                {
                    if (skeleton.Data != null)
                    {
                        if (skeleton.Data.Skins != null)
                        {
                            return skeleton.Data.Skins.Items[SkinIndex];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Puts a region built from a Unity Sprite into the slot of the named attachment, keeping
        /// the original region's rotation; only region attachments are replaced. attachmentTable
        /// still holds the original, so SetVisibleAttachment with true brings it back.
        /// </summary>
        protected void AttachSprite(string attachName, Sprite sprite)
        {
            Slot findSlot = null;
            Attachment findAtt = null;
            GetAttachment(attachName, out findSlot, out findAtt);

            RegionAttachment baseRegion = findAtt as RegionAttachment;

            if (findSlot != null && baseRegion != null)
            {
                RegionAttachment newRegion = Spine.Unity.Modules.SpriteAttachmentExtensions.ToRegionAttachment(sprite, "Spine/SkeletonGraphic (Premultiply Alpha)");
                newRegion.Rotation = baseRegion.Rotation;
                // Recomputes the vertex offsets so the copied rotation takes effect.
                newRegion.UpdateOffset();
                findSlot.Attachment = newRegion;
            }
        }

        /// <summary>
        /// Returns the first attachment whose name matches exactly, with dictionary order deciding
        /// between slots; both outputs stay null when nothing matches.
        /// </summary>
        protected void GetAttachment(string attachName, out Slot findSlot, out Attachment findAtt)
        {
            findSlot = null;
            findAtt = null;

            foreach (var pair in attachmentTable)
            {
                foreach (var att in pair.Value)
                {
                    if (att.Name.Equals(attachName))
                    {
                        findAtt = att;
                        findSlot = pair.Key;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only slots in attachmentTable can be found, so nothing is found before RemakeAttachList
        /// has run.
        /// </summary>
        protected void GetSlot(string slotName, out Slot findSlot)
        {
            findSlot = null;

            foreach (var pair in attachmentTable)
            {
                if (pair.Key.Data.Name.Equals(slotName))
                {
                    findSlot = pair.Key;
                    return;
                }
            }
        }

        /// <summary>
        /// Showing puts the named attachment into its slot even if the slot showed another; hiding
        /// empties the slot whatever it showed. Unlike SetVisibleSlot, nothing is saved for a later
        /// restore.
        /// </summary>
        public void SetVisibleAttachment(string attachName, bool visible)
        {
            Slot findSlot = null;
            Attachment findAtt = null;
            GetAttachment(attachName, out findSlot, out findAtt);

            if (findSlot != null && findAtt != null)
            {
                if (visible == true)
                {
                    findSlot.attachment = findAtt;
                }
                else
                {
                    findSlot.attachment = null;
                }
            }
        }

        /// <summary>
        /// 非表示リストにあるスロットを非表示、それ以外を表示
        /// </summary>
        public void SetHiddenLayer(List<string> hiddenList, bool remakeAttachTable = false)
        {
            if (remakeAttachTable)
            {
                RemakeAttachList();
            }

            foreach (var pair in attachmentTable)
            {
                if (hiddenList.Contains(pair.Key.Data.Name))
                {
                    SetVisibleSlot(pair.Key.Data.Name, false);
                }
                else
                {
                    SetVisibleSlot(pair.Key.Data.Name, true);
                }
            }
        }

        /// <summary>
        /// Hiding saves the slot's current attachment as its restore entry before emptying it;
        /// hiding an empty slot changes nothing, so the earlier entry survives a second hide.
        /// Showing restores the saved entry and leaves the slot as is when none exists.
        /// </summary>
        public void SetVisibleSlot(string slotName, bool visible)
        {
            Slot findSlot = null;
            GetSlot(slotName, out findSlot);

            if (findSlot != null)
            {
                if (visible == true)
                {
                    if (cacheVisibleAttachmentTable.ContainsKey(findSlot))
                    {
                        findSlot.attachment = cacheVisibleAttachmentTable[findSlot];
                    }
                }
                else if (findSlot.attachment != null)
                {
                    if (cacheVisibleAttachmentTable.ContainsKey(findSlot))
                    {
                        cacheVisibleAttachmentTable.Remove(findSlot);
                    }
                    cacheVisibleAttachmentTable.Add(findSlot, findSlot.attachment);
                    findSlot.attachment = null;
                }
            }
        }

        //-------------------------------------
        //プレフィックスが設定された場合、motion名を取り替える
        //-------------------------------------

        public string motionPrefix = String.Empty;
        /// <summary>
        /// With a prefix set, everything up to and including the first underscore is replaced.
        /// Example: prefix "boss" turns "unit_attack_01" into "boss_attack_01"; "idle" has no
        /// underscore, IndexOf gives -1, and the result is "boss_idle". A null name makes
        /// String.Copy throw.
        /// </summary>
        public virtual string GetFixMotionName(string baseMotionName)
        {
            string _name = String.Copy(baseMotionName);

            if (String.IsNullOrEmpty(motionPrefix))
            {
                return _name;
            }

            var afterMotion = _name.Substring(_name.IndexOf("_") + 1);
            _name = motionPrefix + "_" + afterMotion;
            return _name;
        }

        /// <summary>
        /// Atlas text read by LoadAtlasInfo; when unassigned it is taken from the skeleton data's
        /// first atlas asset.
        /// </summary>
        public TextAsset atlasJson;

        /// <summary>
        /// Region names in first-seen order, each region's page image name without ".png", and each
        /// region's rectangle from its xy and size values.
        /// </summary>
        protected List<String> atlasRectKeys = new List<String>();
        protected Dictionary<string, String> atlasMaterialTable = new Dictionary<string, String>();
        protected Dictionary<String, Rect> atlasRectTable = new Dictionary<string, Rect>();

        /// <summary>
        /// atlasファイルを読み込んだ結果をテーブルにして返却
        /// </summary>
        protected void LoadAtlasInfo(SkeletonAnimation anim, out List<String> rectKeys, out Dictionary<string, String> matTable, out Dictionary<String, Rect> rectTable, bool isOverride = false)
        {
            //返却用のテーブルの初期化
            rectKeys = new List<String>();
            matTable = new Dictionary<String, String>();
            rectTable = new Dictionary<string, Rect>();

            // isOverride forces a fresh read from the skeleton data even when an atlas is already
            // assigned.
            if (atlasJson == null || isOverride)
            {
                foreach (AtlasAsset asset in anim.skeletonDataAsset.atlasAssets)
                {
                    atlasJson = asset.atlasFile;
                    break; // Use only the first.
                }
            }

            if (atlasJson != null)
            {
                // Reads the atlas text line by line: an unindented line ending in .png starts a
                // page, any other unindented non-empty line without ": " names a region, and
                // indented lines hold that region's properties, of which only xy and size are
                // used.
                string[] array = atlasJson.text.Split(new string[] { "\n" }, StringSplitOptions.None);

                // True while a region's property lines are being read; the region is stored when
                // the next page line, region line or the end of the text closes it.
                bool isStartRectLine = false;

                Vector2 pos = Vector3.zero;
                Vector2 size = Vector3.zero;
                String imgName = String.Empty;
                String rectName = String.Empty;

                List<String> temp = new List<string>();

                rectKeys.Clear();
                matTable.Clear();
                rectTable.Clear();

                foreach (var line in array)
                {
                    // Unindented page property lines contain ": " and, since no region is open
                    // right after a page line, fall through without effect.
                    if ((!line.StartsWith(" ")) && (!line.StartsWith("\t")) && (!line.Contains(": ")))
                    {
                        if (line.EndsWith(".png"))
                        {
                            // The open region is stored before imgName changes, so it is recorded
                            // under the page it belongs to.
                            if (isStartRectLine)
                            {
                                if (!String.IsNullOrEmpty(rectName))
                                {
                                    Rect rect = new Rect(pos, size);
                                    if (!rectTable.ContainsKey(rectName)) { rectKeys.Add(rectName); }
                                    rectTable[rectName] = rect;

                                    if (!String.IsNullOrEmpty(imgName))
                                    {
                                        matTable[rectName] = imgName;
                                    }
                                    isStartRectLine = false;
                                }
                            }
                            imgName = line.Replace(".png", String.Empty);
                        }
                        else if (line.Length > 0)
                        {
                            // A new region name closes the previous region and stores it under the
                            // current page.
                            if (isStartRectLine)
                            {
                                if (!String.IsNullOrEmpty(rectName))
                                {
                                    Rect rect = new Rect(pos, size);
                                    if (!rectTable.ContainsKey(rectName)) { rectKeys.Add(rectName); }
                                    // A repeated region name, as with indexed sequence frames,
                                    // overwrites the earlier entry in the tables and is listed once.
                                    rectTable[rectName] = rect;

                                    if (!String.IsNullOrEmpty(imgName))
                                    {
                                        matTable[rectName] = imgName;
                                    }
                                }
                            }
                            // Position and size start at zero until the new region's own xy and
                            // size lines are read.
                            isStartRectLine = true;
                            rectName = String.Copy(line);
                            pos = Vector2.zero;
                            size = Vector2.zero;

                        }
                    }
                    else if (isStartRectLine)
                    {
                        // Trim removes the indentation so a line like "  xy: 2, 40" is matched by
                        // its key.
                        var editLine = line.Trim();
                        if (editLine.StartsWith("xy:"))
                        {
                            pos = GetAtlasParamVector2(editLine, "xy:");
                        }
                        else if (editLine.StartsWith("size:"))
                        {
                            size = GetAtlasParamVector2(editLine, "size:");
                        }
                    }
                }

                // The last region has no following line to close it, so it is stored here.
                if (isStartRectLine)
                {
                    if (!String.IsNullOrEmpty(rectName))
                    {
                        Rect rect = new Rect(pos, size);
                        if (!rectTable.ContainsKey(rectName)) { rectKeys.Add(rectName); }
                        rectTable[rectName] = rect;

                        if (!String.IsNullOrEmpty(imgName))
                        {
                            matTable[rectName] = imgName;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Strips the key and all spaces and parses two comma-separated integers. Example: "size:
        /// 64, 128" with key "size:" becomes "64,128" and yields (64, 128); any other number of
        /// parts yields Vector2.zero, and a non-integer part makes int.Parse throw.
        /// </summary>
        protected Vector2 GetAtlasParamVector2(string paramStr, string key)
        {
            Vector2 result = Vector2.zero;

            paramStr = paramStr.Replace(key, string.Empty);
            paramStr = paramStr.Replace(" ", string.Empty);
            var array = paramStr.Split(',');
            if (array.Length == 2)
            {
                result = new Vector2(int.Parse(array[0]), int.Parse(array[1]));
            }

            return result;
        }

        //-------------------------------------
        //テクスチャの上書き
        //-------------------------------------

        private Dictionary<string, Texture2D> initializedOverrideTextures = null;
        /// <summary>
        /// Writes each given texture into the atlas region named by its key, then calls Apply once
        /// per edited material texture. Without a renderer or a loaded atlas table the whole table
        /// is parked for Initialize, replacing any earlier parked one. Keys with no atlas region,
        /// or without bytes or a material from the lookups below, are skipped.
        /// </summary>
        protected void OverrideTextureRGBA16ArrayNow(Dictionary<string, Texture2D> texTable)
        {
            if (meshRenderer == null || atlasRectTable.Count == 0)
            {
                initializedOverrideTextures = texTable;
                return;
            }

            List<Material> editedMateirials = new List<Material>();
            foreach (var item in texTable)
            {
                var tempKeyName = item.Key;
                var texture2D = item.Value;

                if (!atlasRectTable.ContainsKey(tempKeyName))
                {
                    continue;
                }

                Rect rect = atlasRectTable[tempKeyName];
                byte[] textureByte = GetTextureBytesByImageName(tempKeyName);
                Material baseMat = GetMaterialByImageName(tempKeyName);
                if (textureByte != null && baseMat != null)
                {
                    // Apply is deferred to the loop below so each material's texture is uploaded
                    // once, however many regions were written into it.
                    OverrideTextureRGBA16(baseMat, textureByte, texture2D, rect);
                    if (!editedMateirials.Contains(baseMat))
                    {
                        editedMateirials.Add(baseMat);
                    }
                }
            }

            //テクスチャの編集終了
            foreach (var mat in editedMateirials)
            {
                ((Texture2D)mat.mainTexture).Apply();
            }
        }

        /// <summary>
        /// Returns null here, which makes OverrideTextureRGBA16ArrayNow skip every entry until a
        /// subclass supplies the bytes.
        /// </summary>
        protected virtual byte[] GetTextureBytesByImageName(string imgName)
        {
            return null;
        }

        /// <summary>
        /// Returns null here, which also makes every override entry be skipped.
        /// </summary>
        protected virtual Material GetMaterialByImageName(string imgName)
        {
            return null;
        }

        /// <summary>
        /// Zero in this class; isRandomRange has no effect here.
        /// </summary>
        public virtual Vector3 GetHitEffectLocalPosition(bool isRandomRange = true)
        {
            return Vector3.zero;
        }

        public virtual Vector3 GetHitEffectWorldPosition(bool isRandomRange = true)
        {
            return Vector3.zero;
        }
    }
}
