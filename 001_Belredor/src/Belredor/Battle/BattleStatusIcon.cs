/*
 * Creates an empty child object under a parent and gives it a 66 by 66 UITexture for a battle
 * status icon.
 */
using UnityEngine;
using Belredor.Data;

namespace Belredor.Battle
{
    public class BattleStatusIcon : MonoBehaviour
    {
        // アイコンのサイズ
        private const int ICON_WIDTH = 66;
        private const int ICON_HEIGHT = 66;

        /// <summary>
        /// アイコン画像
        /// </summary>
        private UITexture iconTexture;

        /// <summary>
        /// バトル生成し、自分のアイコンを作成
        /// </summary>
        public static BattleStatusIcon Create(Transform parent)
        {
            // The child takes the parent's layer so the same camera draws it, sits at the parent's
            // origin and keeps unit scale.
            GameObject newObj = new GameObject("icon");
            newObj.transform.parent = parent;
            newObj.layer = parent.gameObject.layer;
            newObj.transform.localPosition = Vector3.zero;
            newObj.transform.localScale = Vector3.one;

            BattleStatusIcon icon = newObj.AddComponent<BattleStatusIcon>();

            return icon;
        }

        // Use this for initialization
        void Start()
        {
            // イメージが作ってなかったら作ってしまう
            if (iconTexture == null)
            {
                // The texture exists only after Start has run, not immediately after Create
                // returns.
                iconTexture = gameObject.AddComponent<UITexture>();
                iconTexture.width = ICON_WIDTH;
                iconTexture.height = ICON_HEIGHT;
            }
        }

        void Update()
        {

        }
    }
}
