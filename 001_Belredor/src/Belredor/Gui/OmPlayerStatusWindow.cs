/*
 * Shows a window holding an enlarged clone of a player's Spine sprite and some of that player's
 * stats. Create instantiates the window prefab under a parent. Open clones the given sprite under
 * spineObjRoot, starts an idle animation, fills the labels from the source sprite's player data
 * and activates the window. Close destroys only the clone kept from the latest Open and hides the
 * window.
 */
using UnityEngine;
using Torteza.Resource;
using System.Collections.Generic;
using Belredor.UnitySpine;
using Belredor.Data;

namespace Belredor.Gui
{
    /// <summary>
    /// プレイヤーのステータスを表示するウィンドウ.
    /// </summary>
    public class OmPlayerStatusWindow : MonoBehaviour
    {
        public Transform spineObjRoot;

        public UILabel generationLabel;

        public UILabel nameLabel;

        /// <summary>
        /// 属性性格.
        /// </summary>
        public List<UILabel> personalityLabelList = new List<UILabel>();

        /// <summary>
        /// プロフィール.
        /// </summary>
        public UILabel profileLabel;

        public UILabel paramHpLabel;

        public UILabel paramAtkLabel;

        public UILabel paramDefLabel;

        public UILabel paramMatkLabel;

        public UILabel paramMdefLabel;

        public UILabel paramTotalLabel;

        public UILabel homeAbilityLabel;

        private SpinePlayerSprite sprite;

        /// <summary>
        /// Scale given to the clone's "Skin" child, twice the unit scale set on the clone itself.
        /// </summary>
        private static Vector3 SPINE_SCALE = new Vector3(2f, 2f, 2f);

        /// <summary>
        /// オブジェクトを帰る.
        /// </summary>
        public static OmPlayerStatusWindow Create(Transform parent)
        {
            // The prefab must exist and carry an OmPlayerStatusWindow component for the returned
            // window to be usable.
            GameObject go = GameObject.Instantiate(ResourceManager.LoadLocalPrefab("Prefabs/Scene/Common/PlayerStatusWindow")) as GameObject;

            go.transform.parent = parent;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            OmPlayerStatusWindow window = go.GetComponent<OmPlayerStatusWindow>();
            return window;
        }

        void Update()
        {
        }

        public void Open(SpinePlayerSprite _sprite)
        {
            if (spineObjRoot != null)
            {
                // The source sprite is cloned rather than moved, so the caller's sprite stays
                // where it is. The clone is activated even when the source was inactive.
                var spObj = GameObject.Instantiate(_sprite.gameObject) as GameObject;
                spObj.gameObject.SetActive(true);
                spObj.transform.parent = spineObjRoot;
                spObj.transform.localPosition = Vector3.zero;
                spObj.transform.localScale = Vector3.one;
                spObj.layer = spineObjRoot.gameObject.layer;

                sprite = spObj.GetComponent<SpinePlayerSprite>();
                // The clone takes the window's layer and has its shadow detached before being made
                // visible.
                sprite.Layer = 1;
                sprite.SetGameObjectLayer(spineObjRoot.gameObject.layer);
                sprite.DetachShadow();
                sprite.SetVisible(true);                
                
                if(string.IsNullOrEmpty(sprite.motionPrefix))
                {
                    //うまく状態が取得できていないので"common"状態で強制的に再生し直します
                    sprite.PlayAnimation("common_propose_idle_w", true, 1.0f);
                }
                else
                {
                    // An empty motionPrefix is handled by the forced animation above; otherwise
                    // the regular lobby idle plays at normal speed.
                    sprite.PlayLobbyIdling(1.0f);
                }

                var skin = sprite.transform.FindChild("Skin");
                if (skin != null)
                {
                    skin.transform.localScale = SPINE_SCALE;
                }

                // Player data is read from the source sprite, not the clone. When it is null, the
                // labels keep their previous text.
                var playerData = _sprite.GetPlayerData();
                if (playerData != null)
                {
                    SetPlayerData(playerData);
                }
            }
            // The window is activated even when spineObjRoot is unassigned, in which case no
            // sprite or stats are set.
            gameObject.SetActive(true);
        }

        private void SetPlayerData(PlayerData playerData)
        {
            //ここに対応するデータを代入していく

            nameLabel.text = playerData.PlayerName;

            paramAtkLabel.text = playerData.Atk.ToString();
            paramDefLabel.text = playerData.Def.ToString();
            paramMatkLabel.text = playerData.Matk.ToString();
            paramMdefLabel.text = playerData.Mdef.ToString();

        }

        /// <summary>
        /// Only the clone from the most recent Open is destroyed. Calling Close again just hides
        /// the window.
        /// </summary>
        public void Close()
        {
            if (sprite != null)
            {
                GameObject.Destroy(sprite.gameObject);
                sprite = null;
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Delegates to Close.
        /// </summary>
        public void OnClose()
        {
            Close();
        }
    }
}
