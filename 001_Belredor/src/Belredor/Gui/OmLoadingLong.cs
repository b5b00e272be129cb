/*
 * Shows a pre-battle loading panel that alternates between two guardian portraits, each with its
 * name and description as tips, together with a status line and a percentage gauge. Create
 * instantiates the prefab under a given transform. Start reads the guardian list from
 * OmGlobalValues, or falls back to two fixed entries, and Update swaps the visible slot every ten
 * seconds. Each swap reloads the slot just hidden with another list entry, so the next swap shows
 * a new guardian. The gauge is drawn by shifting a panel's clip offset, either at once through
 * SetGaugePercentNow or by tween through OnUpdteValueFloatiTween. Both keep gaugePercent current,
 * so the next tween starts from the value on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Resource;

namespace Belredor.Gui
{
    /// <summary>
    /// バトル前のロード画面
    /// </summary>
    public class OmLoadingLong : MonoBehaviour
    {
        /// <summary>
        /// ローディングの状態.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// マッチング中.
            /// </summary>
            Matching,

            /// <summary>
            /// ダウンロード中.
            /// </summary>
            Downloading,

            /// <summary>
            /// バトル準備中.
            /// </summary>
            WaitBattle,
        }

        /// <summary>
        /// Maps each Status to the localization key shown in statusLabel. SetStatusMessage uses the
        /// Dictionary indexer, so a Status added to the enum without an entry here makes that
        /// lookup throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<Status, string> statusMessageKeyTable = new Dictionary<Status, string>()
        {
            { Status.Matching, "download_bar_matching" },
            { Status.Downloading, "download_file_downloading" },
            { Status.WaitBattle, "download_bar_wait_battle" },
        };

        /// <summary>
        /// Create returns whatever GetComponent finds on the instantiated prefab, so a prefab
        /// without an OmLoadingLong component yields null.
        /// </summary>
        const string PREFAB_PATH = "Prefabs/Scene/Common/LoadingLongPanel";

        [SerializeField]
        private UILabel tipsTitleLabel;

        [SerializeField]
        private UILabel tipsMessageLabel;

        /// <summary>
        /// ゲージを表示するPanel
        /// </summary>
        [SerializeField]
        private UIPanel gaugeBarPanel;

        /// <summary>
        /// ゲージを表示するLabel.
        /// </summary>
        [SerializeField]
        private UILabel gaugePercentLabel;

        /// <summary>
        /// 状態を表示するLabel.
        /// </summary>
        [SerializeField]
        private UILabel statusLabel;

        /// <summary>
        /// Slots 0 and 1 are addressed directly in Start, Update and getNextNum, so this array
        /// needs at least two serialized entries.
        /// </summary>
        [SerializeField]
        private DispGuardianData[] dispGuardianData;
        /// <summary>
        /// One display slot: a portrait loader and its attribute background, plus the list index
        /// and IDs it currently shows. getNextNum reads the index to avoid picking an entry already
        /// on screen.
        /// </summary>
        [Serializable]
        private class DispGuardianData
        {
            [SerializeField]
            private OmGuardianTextureAttach guardianTexture;
            [SerializeField]
            private UISprite attributeBG;

            private string popUpBgName;
            private string message;

            /// <summary>
            /// Position of this slot's entry in guardianIdsForLoading, whose entries are looked up
            /// as "id_" + index.
            /// </summary>
            public int index;
            public int attribute;
            public int guardian_id;

            /// <summary>
            /// Reads attribute and guardian_id from one list entry, using 0 and 35 when a key is
            /// absent. It then starts the asynchronous portrait load and sets the background sprite
            /// to "BG" plus the attribute suffix.
            /// </summary>
            public void set(int _index, IDictionary dic)
            {
                index = _index;
                attribute = JsonAccessor.TryGetValueJ<int>(dic, "attribute", 0);
                guardian_id = JsonAccessor.TryGetValueJ<int>(dic, "guardian_id", 35);

                guardianTexture.Load(guardian_id);
                attributeBG.spriteName = "BG" + OmProjectSettings.GetAttributeSuffixTopBig((OmProjectSettings.Attribute)attribute);
            }
            /// <summary>
            /// Same steps as the dictionary overload but with explicit values. Start uses it for
            /// the fallback slots when no guardian list exists.
            /// </summary>
            public void set(int _index, int _attribute, int _guardian_id)
            {
                index = _index;
                attribute = _attribute;
                guardian_id = _guardian_id;

                guardianTexture.Load(guardian_id);
                attributeBG.spriteName = "BG" + OmProjectSettings.GetAttributeSuffixTopBig((OmProjectSettings.Attribute)attribute);
            }
            /// <summary>
            /// Visibility is read and set on the portrait's parent object, so everything under that
            /// parent is shown and hidden together.
            /// </summary>
            public bool activeSelf
            {
                get
                {
                    return guardianTexture.transform.parent.gameObject.activeSelf;
                }
                set
                {
                    guardianTexture.transform.parent.gameObject.SetActive(value);
                }
            }

            internal void SetActive(bool p)
            {
                activeSelf = p;
            }
        }

        [SerializeField]
        private UISprite popUp;

        private float gaugePercent;

        /// <summary>
        /// ゲージの長さ
        /// </summary>
        private float gaugeWidth;

        private System.DateTime time;

        private IDictionary guardianIdsForLoading;

        /// <summary>
        /// ローディング画面を生成する.
        /// </summary>
        public static OmLoadingLong Create(Transform tf)
        {
            // Returns null if the prefab cannot be loaded or does not instantiate as a GameObject.
            // Otherwise the instance is parented under tf at zero offset and unit scale, and its
            // layer is set to tf's.
            var prefab = ResourceManager.LoadLocalPrefab(PREFAB_PATH);
            if (prefab != null)
            {
                var go = GameObject.Instantiate(prefab) as GameObject;
                if (go != null)
                {
                    go.transform.parent = tf;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    GameObjectUtility.SetLayer(go, tf.gameObject.layer);

                    OmLoadingLong loader = go.GetComponent<OmLoadingLong>();

                    return loader;
                }
            }

            return null;
        }

        private void Start()
        {
            // The clip width at start is taken as the full gauge length. The offset formula in
            // SetGaugePercentNow and the tween callback depends on it, so it must be read before
            // the SetGaugePercentNow call at the end of Start.
            gaugeWidth = gaugeBarPanel.finalClipRegion.z;
            // These defaults are overwritten below by slot 0's guardian name and description in
            // both branches.
            tipsTitleLabel.text = Localize.GetWord("tips_title_default");
            tipsMessageLabel.text = Localize.GetWord("tips_message_default");

            guardianIdsForLoading = OmGlobalValues.GetInstance().GuardianIdsForLoading;
            if (guardianIdsForLoading != null)
            {
                int firstIndex = 0;
                int secondIndex = 0;

                // Both indices start equal, which forces at least one roll. Rolling repeats until
                // they differ, so the two slots begin with different entries. Range(0, Count)
                // never returns Count; for example, Count 5 gives indices 0 to 4.
                while (firstIndex == secondIndex)
                {
                    firstIndex = UnityEngine.Random.Range(0, guardianIdsForLoading.Count);
                    secondIndex = UnityEngine.Random.Range(0, guardianIdsForLoading.Count);
                }

                // Entries are keyed "id_0", "id_1" and so on, so index 3 reads "id_3". The random
                // indices assume the keys run consecutively from 0.
                dispGuardianData[0].set(firstIndex, guardianIdsForLoading["id_" + firstIndex] as IDictionary);
                dispGuardianData[1].set(secondIndex, guardianIdsForLoading["id_" + secondIndex] as IDictionary);

                // Slot 1 is hidden at the end of Start, so the tips and the frame follow slot 0 at
                // first.
                tipsTitleLabel.text = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Guardian, dispGuardianData[0].guardian_id.ToString());
                tipsMessageLabel.text = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Guardian, dispGuardianData[0].guardian_id.ToString());
                popUp.spriteName = "TexrWaku_" + getTexrWakuAttributeName(dispGuardianData[0]);
            }
            else
            {
                // With no list, two fixed slots are used. setDisp skips reloading and tip updates
                // while guardianIdsForLoading is null, so swaps then only toggle visibility and
                // the tips keep slot 0's guardian.
                dispGuardianData[0].set(0, 28, 5);
                dispGuardianData[1].set(1, 27, 6);

                tipsTitleLabel.text = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Guardian, dispGuardianData[0].guardian_id.ToString());
                tipsMessageLabel.text = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Guardian, dispGuardianData[0].guardian_id.ToString());
                popUp.spriteName = "TexrWaku_" + getTexrWakuAttributeName(dispGuardianData[0]);
            }

            // Starts the timer that Update measures the swap interval from.
            time = System.DateTime.Now;

            // Slot 1 starts hidden, so Update's first swap shows it. Setting the gauge to 0% also
            // stops any running gauge tween.
            dispGuardianData[1].SetActive(false);
            SetGaugePercentNow(0f);
        }

        /// <summary>
        /// Chooses the suffix for the "TexrWaku_" frame sprite. Attribute 2 gets its own fixed
        /// suffix, and every other attribute uses the same suffix as the background sprite.
        /// </summary>
        private string getTexrWakuAttributeName(DispGuardianData data)
        {
            if (data.attribute == 2)//火の属性(fire)
            {
                return "fire";
            }
            else
            {
                return OmProjectSettings.GetAttributeSuffixTopBig((OmProjectSettings.Attribute)data.attribute);
            }
        }

        private void Update()
        {
            // Uses the system clock rather than frame time, so the swap interval does not follow
            // Time.timeScale.
            var nowTime = System.DateTime.Now;
            var dif = nowTime - time;

            if (dif.TotalSeconds > 10f)//10秒で交代
            {
                // If slot 0 is visible, slot 1 is shown next, and the other way round. The timer
                // restarts only after a swap.
                if (dispGuardianData[0].activeSelf)
                {
                    setDisp(dispGuardianData[1], dispGuardianData[0]);
                }
                else
                {
                    setDisp(dispGuardianData[0], dispGuardianData[1]);
                }

                time = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Visibility is swapped first. When a list exists, the slot just hidden is then loaded
        /// with a new entry so it is ready for the next swap, and the tips and frame move to the
        /// slot now shown.
        /// </summary>
        private void setDisp(DispGuardianData show, DispGuardianData hide)
        {
            hide.SetActive(false);
            show.SetActive(true);


            if (guardianIdsForLoading != null)
            {
                // hide.index still holds the old index here. getNextNum rolls until the result
                // differs from both slots' current indices.
                int nextIndex = getNextNum(hide.index);

                hide.set(nextIndex, guardianIdsForLoading["id_" + nextIndex] as IDictionary);

                tipsTitleLabel.text = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Guardian, show.guardian_id.ToString());
                tipsMessageLabel.text = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Guardian, show.guardian_id.ToString());
                popUp.spriteName = "TexrWaku_" + getTexrWakuAttributeName(show);
            }
        }

        /// <summary>
        /// With two or fewer entries the loop never runs and currentIndex comes back unchanged. For
        /// example, with Count 2 and slots on 0 and 1, hiding slot 1 returns 1. With more entries
        /// it rolls until both shown indices are avoided; for example, with Count 3 and slots on 0
        /// and 2, only 1 ends the loop.
        /// </summary>
        private int getNextNum(int currentIndex)
        {
            var index = currentIndex;

            while (guardianIdsForLoading.Count > 2
                    && (index == dispGuardianData[0].index || index == dispGuardianData[1].index))
            {
                index = UnityEngine.Random.Range(0, guardianIdsForLoading.Count);
            }

            return index;
        }

        /// <summary>
        /// Does nothing when no status label is assigned.
        /// </summary>
        public void SetStatusMessage(Status status)
        {
            if (statusLabel != null)
            {
                statusLabel.text = Localize.GetWord(statusMessageKeyTable[status], string.Empty);
            }
        }

        /// <summary>
        /// Clamps percent to 0..100 and stops any running tween. It then tweens from the displayed
        /// gaugePercent to the target over 0.1 × speedScale seconds; for example, speedScale 5
        /// gives 0.5 s. Each step calls OnUpdteValueFloatiTween by name, so renaming that method
        /// stops the gauge from moving.
        /// </summary>
        public void SetGaugePercentAnim(float percent, float speedScale = 1.0f)
        {
            percent = Mathf.Min(percent, 100.0f);
            percent = Mathf.Max(0, percent);
            // 現在のアニメーションを止める
            iTween.Stop(gameObject);

            iTween.ValueTo(gameObject, iTween.Hash("from", gaugePercent,
                                                   "to", percent,
                                                   "time", 0.1f * speedScale,
                                                   "onupdate", "OnUpdteValueFloatiTween",
                                                   "onupdatetarget", gameObject));
        }

        /// <summary>
        /// Uses percent as given, without the clamping SetGaugePercentAnim does. The clip offset
        /// runs from -gaugeWidth at 0% to 0 at 100%; for example, width 400 at 25% gives -400 + 100
        /// = -300.
        /// </summary>
        public void SetGaugePercentNow(float percent)
        {
            iTween.Stop(gameObject);
            // If the panel or the label is missing, gaugePercent is not updated either.
            if (gaugeBarPanel != null && gaugePercentLabel != null)
            {
                gaugeBarPanel.clipOffset = new Vector2(-gaugeWidth + (gaugeWidth * (percent / 100.0f)), 0f);
                // Two decimals are always shown, so 25 is displayed as "25.00%".
                gaugePercentLabel.text = string.Format("{0:f2}%", percent);

                gaugePercent = percent;
            }
        }

        /// <summary>
        /// Leaves the gauge where the tween stopped it, and gaugePercent keeps the last value the
        /// callback wrote.
        /// </summary>
        public void StopGaugePercent()
        {
            iTween.Stop(gameObject);
        }

        public void Destroy()
        {
            GameObject.Destroy(gameObject);
        }

        /// <summary>
        /// ゲージ増加アニメーション用コールバック
        /// </summary>
        private void OnUpdteValueFloatiTween(float val)
        {
            // Called by iTween on each step. It stores val in gaugePercent so a later
            // SetGaugePercentAnim starts from the shown value, and applies the same offset formula
            // as SetGaugePercentNow.
            if (gaugeBarPanel != null && gaugePercentLabel != null)
            {
                gaugePercent = val;
                gaugeBarPanel.clipOffset = new Vector2(-gaugeWidth + (gaugeWidth * (val / 100.0f)), 0f);
                gaugePercentLabel.text = string.Format("{0:f2}%", val);
            }
        }
    }
}
