/*
 * Moves a wind effect from one player sprite to another, then hands control back to the caller.
 * Create instantiates a cached prefab under a parent. PlayAnimation places the effect at the
 * source, loops a Spine animation chosen from the synchro value, and runs a 0.75 s iTween. That
 * tween's per-frame update moves the object, and its completion snaps it onto the target and calls
 * back with the target sprite and synchro value.
 */
using System;
using UnityEngine;
using Belredor.UnitySpine;
using Torteza.Resource;

namespace Belredor.Battle
{
    /// <summary>
    /// 共鳴演出の風のエフェクト
    /// </summary>
    public class BattleSynchroComboController : MonoBehaviour
    {
        /// <summary>こちらからデータを持ってくる</summary>
        [SerializeField]
        private SpineProductionUtility baseSpriteUtil;

        /// <summary>目標になるトランスフォーム</summary>
        private Transform fromTf;
        private Transform toTf;

        /// <summary>共鳴値</summary>
        private int syncValue;

        /// <summary>化け先になるスプライト</summary>
        private SpineBattlePlayerSprite targetSprite;

        // 完了時コールバック
        private System.Action<BattleSynchroComboController, SpineBattlePlayerSprite, int> callback;


        private float moveSpeed = 1f;

        private Vector3 beforePos;

        /// <summary>
        /// モックソース
        /// </summary>
        private static GameObject basePrefabObj = null;
        public static BattleSynchroComboController Create(Transform parent)
        {
            // The prefab is loaded once and kept in a static field, so later calls only
            // instantiate it. The prefab must carry this component, or Create returns null.
            if (basePrefabObj == null)
            {
                UnityEngine.Object data = Torteza.Resource.ResourceManager.LoadLocalPrefab("Prefabs/Scene/BattleScene/BattleSynchroCombo");
                basePrefabObj = data as GameObject;
            }

            GameObject newObj = UnityEngine.Object.Instantiate(basePrefabObj) as GameObject;
            newObj.transform.parent = parent;
            newObj.transform.localScale = Vector3.one;

            BattleSynchroComboController controller = newObj.GetComponent<BattleSynchroComboController>();

            return controller;
        }

        /// <summary>
        /// 再生
        /// </summary>
        public void PlayAnimation(SpineBattlePlayerSprite _formSprite, SpineBattlePlayerSprite _toSprite, int _syncvalue, System.Action<BattleSynchroComboController, SpineBattlePlayerSprite, int> _callback)
        {

            fromTf = _formSprite.transform;
            toTf = _toSprite.transform;
            this.targetSprite = _toSprite;
            this.syncValue = _syncvalue;
            this.callback = _callback;

            // 開始時に少し沈めると強めに透明化できちゃうから調整
            Vector3 startPos = fromTf.position;
            startPos.y += 0.1f;
            gameObject.transform.position = startPos;

            this.beforePos = transform.position;
            // Speed is 1.8 times the distance per second, so the trip takes about 0.56 s and
            // finishes before the 0.75 s tween does. For example, a distance of 2 gives 3.6 per
            // second.
            moveSpeed = (toTf.position - fromTf.position).magnitude * 1.8f; // 移動スピード

            // スパイン用に再生、IDを決めて再生する
            if (baseSpriteUtil != null)
            {
                // The animation index is derived from the synchro value by SpinePlayerSprite and
                // played in a loop.
                int index = SpinePlayerSprite.GetSynchronizedUpAnimationIndex(syncValue);
                this.baseSpriteUtil.PlayAnimationAt(index, true);
            }

            // iTween calls OnUpdateMove each frame and OnComplateMove at the end, both by name on
            // this object.
            iTween.ValueTo(
                gameObject,
                iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", 0.75f,
                "easetype", "easeOutQuad",
                "onupdate", "OnUpdateMove",
                "onupdatetarget", gameObject,
                "oncomplete", "OnComplateMove",
                "oncompletetarget", gameObject)
                );

        }
        
        private void OnUpdateMove(float val)
        {
            Vector3 moveVector = toTf.position - transform.position;

            Vector3 endPos = toTf.position;
            endPos.y += (0.1f);
            // Each step moves at moveSpeed per second toward a point 0.1 above the target, so
            // progress depends on frame time rather than the tween's eased value. MoveTowards
            // never overshoots that point.
            Vector3 movedVector = Vector3.MoveTowards(transform.position, endPos, moveSpeed * Time.deltaTime);

            this.beforePos = transform.position;

            transform.position = movedVector;
        }

        private void OnComplateMove()
        {
            // 止める
            transform.position = toTf.position;
            // Snapping to the exact target drops the 0.1 offset, and stopping all tweens on this
            // object ends any still running. The callback receives this controller, so the caller
            // decides what happens to the effect object.
            iTween.Stop(gameObject);

            if (callback != null)
            {
                callback(this, targetSprite, syncValue);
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
}
