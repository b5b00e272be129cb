/*
 * Plays one-shot Spine banners for battle milestones: start, next wave, boss, win and game over.
 * The Spine sprite is taken from spineUtil on the first Update and hidden. Each Play method
 * activates the object, enables the optional hit collider and plays a chosen animation once,
 * setting the state to SpinePlaying. Update polls the sprite, and when the animation stops
 * EndAnimation resets the state, disables the collider and deactivates the whole object until the
 * next Play call. The methods are virtual so derived classes can replace individual sequences.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belredor.Data;
using Belredor.UnitySpine;

namespace Belredor.Battle
{
    public class BattleWaveController : MonoBehaviour
    {
        /// <summary>
        /// UpdateState acts only on SpinePlaying; every other state is left idle by this class.
        /// </summary>
        protected enum AnimationState
        {
            /// <summary>左から流れてくる移動部分</summary>
            MoveIn,

            /// <summary>スパイン再生中</summary>
            SpinePlaying,

            /// <summary>キャラクター合体中</summary>
            Connecting,

            /// <summary>輝いて消える部分</summary>
            MoveOut,

            /// <summary>終了中</summary>
            End,
        }

        // 演出する各パーツのアニメーションLabel

        // ゲームオーバー
        private const int ANIMATION_GAME_OVER = 0;
        // 勝利
        private const int ANIMATION_WIN = 1;
        // 開始
        private const int ANIMATION_START = 3;
        // WAVEエフェクト
        private const int ANIMATION_WAVE = 4;
        // ボス
        private const int ANIMATION_BOSS = 2;

        /// <summary>スパイン管理</summary>
        [SerializeField]
        protected SpineProductionUtility spineUtil;

        /// <summary>終了位置</summary>
        [SerializeField]
        protected BoxCollider hitCollider;

        /// <summary>スタートアニメーションを何秒後に開始するか（他のエフェクトとのタイミングをずらすために使う）</summary>
        [SerializeField]
        protected float delayStart = 0f;

        /// <summary>進化などで使われる2ターン目の表示</summary>
        [SerializeField]
        protected iTweenPositionTo winStartInTween;

        /// <summary>中々難しいパーツを切り出して作る</summary>
        protected SpineProductionSprite sprite;

        /// <summary>スタート演出済み</summary>
        [SerializeField]
        protected List<GameObject> waveStartObjList = new List<GameObject>();

        /// <summary>状態</summary>
        protected AnimationState state = AnimationState.End;

        /// <summary>遷移する状態を決めます</summary>
        private AnimationState nextState = AnimationState.End;

        /// <summary>再生するアニメーション指定</summary>
        private int spineAnimIndex = -1;

        /// <summary>WAVEラベル</summary>
        [SerializeField]
        protected UISprite waveFrameSprite;

        /// <summary>
        /// Set through SetMyselfIndex and protected so derived classes can read it.
        /// </summary>
        protected int myselfIndex = 0;

        // Use this for initialization
        void Start()
        {
            // Initialize is empty here; a derived override runs once from Start.
            Initialize();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected virtual void Initialize()
        {

        }

        // Update is called once per frame
        void Update()
        {
            UpdateState();
        }

        #region Player

        /// <summary>
        /// ステートアップデート
        /// </summary>
        protected virtual void UpdateState()
        {
            // The sprite is fetched lazily on the first Update. Every Play method therefore
            // returns without effect if called before this object has updated once while active.
            if (sprite == null)
            {
                sprite = spineUtil.Sprite;

                // 最初に切っておく
                sprite.gameObject.SetActive(false);
            }

            // Finishing a SpinePlaying animation is the only event that ends a banner here.
            switch (state)
            {
                // スパイン演出
                case AnimationState.SpinePlaying:

                    // 自然に終了したら終了処理へ移行
                    if (sprite.IsPlayingAnimation() == false)
                    {
                        // スパイン演出終了
                        EndAnimation();
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// スタートを再生する
        /// </summary>
        public virtual void PlayStart(Dictionary<int, SpineBattlePlayerSprite> playerSpineTable = null, Action onMoveEnd = null)
        {
            // The player table and move-end callback are for overrides; this version plays
            // animation index 3 once and ends when it stops.
            if (sprite == null)
                return;

            this.gameObject.SetActive(true);

            // 当たり判定
            if (hitCollider != null)
            {
                hitCollider.enabled = true;
            }

            // 演出開始
            PlaySpineAnimationAt(ANIMATION_START, AnimationState.End);
        }

        /// <summary>
        /// スパインアニメーションへ移行
        /// </summary>
        protected void PlaySpineAnimationAt(int animIndex, AnimationState _nextState = AnimationState.End)
        {
            // Playing without looping is what lets UpdateState see the animation stop and call
            // EndAnimation.
            sprite.gameObject.SetActive(true);
            sprite.SetVisible(true);
            sprite.PlayAnimationAt(animIndex, false);
            state = AnimationState.SpinePlaying;
            nextState = _nextState;
        }

        /// <summary>
        /// Nextを再生する
        /// </summary>
        public virtual void PlayNext(Dictionary<int, SpineBattlePlayerSprite> playerSpineTable = null, Action onMoveEnd = null)
        {
            if (sprite == null)
                return;

            this.gameObject.SetActive(true);

            // 演出開始
            PlaySpineAnimationAt(ANIMATION_WAVE, AnimationState.End);

            // 当たり判定
            if (hitCollider != null)
            {
                hitCollider.enabled = true;
            }
        }

        /// <summary>
        /// NEXT演出の移動先で実行するメソッド
        /// </summary>
        protected void OnEndMoveInNextAnimation()
        {
            // For derived classes: plays the wave animation once and shows the wave frame sprite.
            PlaySpineAnimationAt(ANIMATION_WAVE, AnimationState.MoveOut);

            SetActiveWaveFrame();
        }

        /// <summary>
        /// Bossを再生する
        /// </summary>
        public virtual void PlayBoss(Dictionary<int, SpineBattlePlayerSprite> playerSpineTable = null, Action onMoveEnd = null)
        {
            if (sprite == null)
                return;

            this.gameObject.SetActive(true);

            // 演出開始
            PlaySpineAnimationAt(ANIMATION_BOSS, AnimationState.End);

            // 当たり判定
            if (hitCollider != null)
            {
                hitCollider.enabled = true;
            }
        }

        /// <summary>
        /// Boss演出の移動先で実行するメソッド
        /// </summary>
        protected void OnEndMoveInBossAnimation()
        {
            // For derived classes: plays the boss animation once and shows the wave frame sprite.
            PlaySpineAnimationAt(ANIMATION_BOSS, AnimationState.MoveOut);
            SetActiveWaveFrame();
        }

        /// <summary>
        /// WINを再生する
        /// </summary>
        public virtual void PlayWin()
        {
            if (sprite == null)
                return;

            this.gameObject.SetActive(true);

            // 演出開始
            PlaySpineAnimationAt(ANIMATION_WIN, AnimationState.End);

            // A win also starts the optional position tween alongside the animation.
            if (winStartInTween != null)
            {
                winStartInTween.iTweenPlay();
            }

            // 当たり判定
            if (hitCollider != null)
            {
                hitCollider.enabled = true;
            }
        }

        /// <summary>
        /// GAMEOVERを再生する
        /// </summary>
        public virtual void PlayGameOver()
        {
            if (sprite == null)
                return;

            this.gameObject.SetActive(true);

            // 演出開始
            PlaySpineAnimationAt(ANIMATION_GAME_OVER, AnimationState.End);

            // 当たり判定
            if (hitCollider != null)
            {
                hitCollider.enabled = true;
            }

            // Game over is the only banner here that also plays a sound effect.
            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_24);
        }

        /// <summary>
        /// 共鳴演出
        /// </summary>
        public virtual void PlaySynchroResult()
        {

        }

        /// <summary>
        /// 演出中かどうか
        /// </summary>
        public virtual bool IsPlaying()
        {
            // True from a successful Play call until EndAnimation runs; it stays false if a Play
            // method returned early because the sprite was not yet fetched.
            return state != AnimationState.End;
        }

        /// <summary>
        /// 終了時処理
        /// </summary>
        protected void EndAnimation()
        {
            // Deactivating the object also stops Update, so nothing is polled until a Play method
            // reactivates it.
            state = AnimationState.End;
            nextState = AnimationState.End;
            sprite.gameObject.SetActive(false);

            // 当たり判定
            if (hitCollider != null)
            {
                hitCollider.enabled = false;
            }

            // 演出終了で非表示
            this.gameObject.SetActive(false);
        }

        #endregion

        public void SetMyselfIndex(int _myselfIndex)
        {
            this.myselfIndex = _myselfIndex;
        }

        // ウェーブフレームのアニメを開始する
        private void SetActiveWaveFrame()
        {
            // The wave frame sprite is optional; a null reference skips it.
            if (waveFrameSprite != null)
            {
                waveFrameSprite.gameObject.SetActive(true);
            }
        }

        private IEnumerator SetDisableWaveFrameDelay()
        {
            // ウェーブフレームが消えるデレイを入れておく（フレームごとアウトになるとさすがにおかしい）
            yield return new WaitForSeconds(0.2f);

            if (waveFrameSprite != null)
            {
                waveFrameSprite.gameObject.SetActive(false);
            }
        }
    }
}
