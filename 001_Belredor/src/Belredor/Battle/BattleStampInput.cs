/*
 * Shows one stamp icon per configured slot from a battle's stamp data, turns each shown icon into
 * a button, and passes a pressed stamp's number to the base class. After each press, all stamp
 * buttons are disabled and re-enabled one second later by a coroutine.
 */
using UnityEngine;
using System.Collections;
using Belredor.Data;
using System.Collections.Generic;
using Belredor.Gui;
using Belredor.UnitySpine;

namespace Belredor.Battle
{
    /// <summary>
    /// 戦闘中のスタンプ入力を管理
    /// </summary>
    public class BattleStampInput : OmBaseStampInput
    {
        /// <summary>ボタンを一定時間後に自動で有効にする</summary>
        private const float AUTO_ENABLED_SECONDS = 1f;

        /// <summary>スタンプ画像(1～6）まで必ず6個作っておく</summary>
        [SerializeField]
        private UISprite[] iconSpriteList;

        /// <summary>スタンプボタンリスト</summary>
        private List<UIButton> buttonList = new List<UIButton>();

        /// <summary>使用できるスタンプボタンがあるか</summary>
        private bool isEnabledStamp = false;

        /// <summary>
        /// スタンプ情報で初期化
        /// </summary>
        /// <param name="stampData"></param>
        public void Initialized(BattleStampData stampData)
        {
            // Slot i reads stamp number i+1. A number of 0 or less hides the slot, a positive N
            // shows sprite stamp_N, and null slots are skipped.
            for (int i = 0; i < iconSpriteList.Length; i++)
            {
                if (iconSpriteList[i] != null)
                {
                    int stampID = stampData.GetStampNumber(i + 1);
                    if (stampID > 0)
                    {
                        iconSpriteList[i].spriteName = string.Format("stamp_{0}", stampID);

                        iconSpriteList[i].gameObject.SetActive(true);
                        UIButton button = iconSpriteList[i].GetComponent<UIButton>();
                        {
                            // The button and its click delegate are added once per sprite. The
                            // delegate passes the icon's own GameObject, so OnSelectedBattleStamp
                            // can read the stamp number back from its sprite name.
                            if (button == null)
                            {
                                // ボタンとボタンイベントを付けていく
                                button = iconSpriteList[i].gameObject.AddComponent<UIButton>();

                                button.disabledColor = Color.gray;

                                EventDelegate delegateButton = new EventDelegate();
                                delegateButton.methodName = "OnSelectedBattleStamp";
                                delegateButton.target = this;
                                delegateButton.parameters[0].value = iconSpriteList[i].gameObject;
                                button.onClick.Add(delegateButton);
                            }
                        }
                        // pressedSprite is set to the icon's own sprite, so a press keeps the same
                        // image.
                        button.pressedSprite = iconSpriteList[i].spriteName;
                        // Every shown slot's button is collected so SetEnabledStamp can switch
                        // them all together.
                        buttonList.Add(button);

                        isEnabledStamp = true;
                    }
                    else
                    {
                        iconSpriteList[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// 選択されたときに呼ばれる
        /// </summary>
        /// <param name="obj"></param>
        public void OnSelectedBattleStamp(GameObject obj)
        {
            UISprite sprite = obj.GetComponent<UISprite>();
            if (sprite != null)
            {
                // Recovers the number from the sprite name, so stamp_12 becomes 12; a name that
                // does not parse sends nothing.
                string spriteName = sprite.spriteName.Replace("stamp_", string.Empty);
                int number = 0;
                if (int.TryParse(spriteName, out number))
                {
                    base.OnSelectedStamp(number);

                    // ステート管理は使いにくいのでコルーチンで一時的に無効にしておく
                    if (isEnabledStamp)
                    {
                        SetEnabledStamp(false);

                        // The timer starts only when buttons were enabled at press time. A disable
                        // made from outside through SetEnabledStamp(false) is therefore not undone
                        // by it.
                        StartCoroutine(AutoEnabledStamp());
                    }
                }
            }
        }

        // コルーチン
        private IEnumerator AutoEnabledStamp()
        {
            yield return new WaitForSeconds(AUTO_ENABLED_SECONDS);

            SetEnabledStamp(true);
        }

        /// <summary>
        /// Sets the flag and every collected button's isEnabled; buttons created in Initialized
        /// show gray while disabled.
        /// </summary>
        public void SetEnabledStamp(bool _enabled)
        {
            this.isEnabledStamp = _enabled;

            foreach(UIButton button in buttonList)
            {
                button.isEnabled = isEnabledStamp;
            }
        }
    }
}
