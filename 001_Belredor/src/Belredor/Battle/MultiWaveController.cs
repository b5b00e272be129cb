/*
 * Shows the battle wave banners and adds a synchro result display. PlaySynchroResult reads each
 * line's synchro percentage from the battle's playing data and picks the highest. It then either
 * highlights that line with a blinking clone and a message naming its two players, or shows a
 * "none" message. The start, boss, next and win banners hide the synchro panel and clear the
 * result flag. Initialize must run first, because it fills the line numbers that the display
 * methods read by the same index as synchroLineList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belredor.Data;
using Belredor.UnitySpine;

namespace Belredor.Battle
{
    public class MultiWaveController : BattleWaveController
    {
        private enum AddPlayerState
        {
            None,
            Start,
            Loading,
            CreateSpineClone,
            WaitTime,
            End,
        }

        private const int SPINE_LAYER = 2;
        private const float WAIT_SECONDS = 3.0f;
        private const int PLAYER_MAX = 4;

        /// <summary>
        /// Its length marks where the line number starts in a sprite name; Initialize reads the one
        /// character just after it.
        /// </summary>
        private const string SYNCHRO_LINE_PREFIX = "battle_wave_synchronize_";
        /// <summary>
        /// The {0} slot takes a line number from synchroNumberList; this is the unhighlighted
        /// sprite that every line is reset to.
        /// </summary>
        private const string SYNCHRO_LINE_DEFAULT = "battle_wave_synchronize_{0}_off";
        /// <summary>
        /// This is the highlighted sprite, used only on the blinking clone of the chosen line.
        /// </summary>
        private const string SYNCHRO_LINE_UP = "battle_wave_synchronize_{0}_on";

        [SerializeField]
        private GameObject synchroRootObj;
        [SerializeField]
        private Transform synchroInfoRoot;
        [SerializeField]
        private UILabel synchroInfoLabel;

        private AddPlayerState addPlayerState = AddPlayerState.None;
        private float waitSeconds;
        private System.Action onEndNextAnim = null;

        private BattleManager bm;

        /// <summary>
        /// Decides whether IsPlaying reports the synchro animation flag or the base banner state.
        /// </summary>
        private bool IsSynchroResult = false;
        /// <summary>
        /// Only x is animated, from 800 to 0; y stays 370 in both positions, so the panel slides in
        /// horizontally.
        /// </summary>
        private static Vector3 SYNCHRO_ANIM_START_POS = new Vector3(800, 370, 0);
        private static Vector3 SYNCHRO_ANIM_END_POS = new Vector3(0, 370, 0);

        /// <summary>
        /// Set by PlaySynchroResult and cleared by CloseAutoSynchroInfo once the panel closes.
        /// </summary>
        private bool IsPlayingResult = false;

        [SerializeField]
        private List<UISprite> synchroLineList = new List<UISprite>();
        /// <summary>
        /// Filled once in Initialize, one entry per line sprite whose name holds a digit after the
        /// prefix.
        /// </summary>
        private List<int> synchroNumberList = new List<int>();
        /// <summary>
        /// Holds the blinking copy of the chosen line; it is null when no line was found or after
        /// closing.
        /// </summary>
        private UISprite cloneLineSprite;
        private UISprite targetLineSprite;

        protected override void Initialize()
        {
            base.Initialize();
            // For example, "battle_wave_synchronize_3_off" yields "3" and stores 3; only a single
            // digit is read, and a name with a non-digit there adds nothing.
            for (int i = 0; i < synchroLineList.Count; ++i)
            {
                var spriteName = synchroLineList[i].spriteName;
                spriteName = spriteName.Substring(SYNCHRO_LINE_PREFIX.Length, 1);
                int number;
                if (int.TryParse(spriteName, out number))
                {
                    synchroNumberList.Add(number);
                }
            }
        }

        public override void PlayStart(Dictionary<int, SpineBattlePlayerSprite> playerSpineTable = null, System.Action onEndMove = null)
        {
            // The table and callback arguments are not passed on, so base runs with its defaults.
            base.PlayStart();
            IsSynchroResult = false;
            synchroRootObj.SetActive(false);

            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_21);
        }

        public override void PlayBoss(Dictionary<int, SpineBattlePlayerSprite> playerSpineTable = null, System.Action onEndMove = null)
        {
            base.PlayBoss();
            IsSynchroResult = false;
            synchroRootObj.SetActive(false);

            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_21);
        }

        public override void PlayNext(Dictionary<int, SpineBattlePlayerSprite> playerSpineTable = null, System.Action onMoveEnd = null)
        {
            base.PlayNext();
            IsSynchroResult = false;
            synchroRootObj.SetActive(false);

            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_21);
        }

        public override void PlayWin()
        {
            base.PlayWin();
            IsSynchroResult = false;
            synchroRootObj.SetActive(false);

            Sound.GetInstance().PlaySE(Sound.SE_ID.ID_23);
        }

        public override void PlaySynchroResult()
        {
            gameObject.SetActive(true);
            synchroRootObj.SetActive(true);

            IsSynchroResult = true;
            IsPlayingResult = true;

            // Each index of this array matches the same index in synchroLineList.
            int[] rateArr = BattleManager.GetInstance().GetPlayingDataRef().GetSynchroResultPercent();

            // Finds the index of the highest rate, keeping the first one on ties because the
            // comparison is strict. For example, {10, 40, 40} gives index 1.
            int maxIndex = 0;
            for (int i = 1; i < rateArr.Length; ++i)
            {
                if (rateArr[maxIndex] < rateArr[i])
                {
                    maxIndex = i;
                }
            }

            // 0%より大きければ該当ラインに表示
            if (rateArr[maxIndex] > 0)
            {
                PlayFindSynchroInfo(maxIndex);
            }
            // 0%なら該当なしを表示
            else
            {
                PlayNoneSynchroInfo();
            }
        }

        private void PlayFindSynchroInfo(int lineIndex)
        {
            BattleManager bm = BattleManager.GetInstance();
            BattlePlayingData bPData = bm.GetPlayingDataRef();

            targetLineSprite = synchroLineList[lineIndex];
            // The object name encodes both positions, for example "SyncLine2_3" becomes "2_3",
            // giving next attacker 2 and last attacker 3.
            var numStrArr = targetLineSprite.name.Replace("SyncLine", string.Empty).Split('_');
            var nextAttackerPos = int.Parse(numStrArr[0]);
            var lastAttackerPos = int.Parse(numStrArr[1]);

            var nextPlayer = bPData.GetPlayerDataByPos(nextAttackerPos);
            var lastPlayer = bPData.GetPlayerDataByPos(lastAttackerPos);

            // 発見テキスト
            synchroInfoLabel.text = string.Format(Torteza.Localize.GetWord("battle_synchro_wave_info_find"), nextPlayer.PlayerName, lastPlayer.PlayerName);

            // Resets every line, including the target, to its plain sprite and hides any line with
            // a dead player; the highlight comes only from the clone.
            for (int i = 0; i < synchroLineList.Count; ++i)
            {
                var sync = synchroLineList[i];
                // デフォルト表示に変更
                sync.spriteName = string.Format(SYNCHRO_LINE_DEFAULT, synchroNumberList[i]);

                numStrArr = sync.name.Replace("SyncLine", string.Empty).Split('_');
                nextAttackerPos = int.Parse(numStrArr[0]);
                lastAttackerPos = int.Parse(numStrArr[1]);

                nextPlayer = bPData.GetPlayerDataByPos(nextAttackerPos);
                lastPlayer = bPData.GetPlayerDataByPos(lastAttackerPos);

                // 死亡時は非アクティブに
                if (nextPlayer.IsDead() || lastPlayer.IsDead())
                {
                    sync.gameObject.SetActive(false);
                }
                else
                {
                    sync.gameObject.SetActive(true);
                }
            }

            // 強調ラインを複製
            var clone = GameObjectUtility.Clone(targetLineSprite.gameObject, this.transform);
            clone.transform.position = targetLineSprite.transform.position;
            cloneLineSprite = clone.GetComponent<UISprite>();
            cloneLineSprite.spriteName = string.Format(SYNCHRO_LINE_UP, synchroNumberList[lineIndex]);

            // Ping-pongs a value between 0 and 1 every 0.2 s into OnUpdateSynchroLine, which sets
            // the clone's alpha, so it blinks until CloseAutoSynchroInfo stops it.
            iTween.ValueTo(cloneLineSprite.gameObject, iTween.Hash(
         "from", (float)0, "to", (float)1, "time", 0.2f, "loopType", "pingPong",
         "onupdate", "OnUpdateSynchroLine", "onupdatetarget", this.gameObject
     ));
            // アニメーション初期化
            synchroInfoRoot.transform.localPosition = SYNCHRO_ANIM_START_POS;

            // Moves local x to 0 over 0.5 s; on completion the panel is held and then closed
            // automatically.
            iTween.MoveTo(synchroInfoRoot.gameObject, iTween.Hash("x", (float)SYNCHRO_ANIM_END_POS.x, "islocal", true,
             "easetype", "easeOutQuad", "time", 0.5f, "oncomplete", "OnCompleteSynchroInfo", "oncompletetarget", this.gameObject
     ));
        }

        /// <summary>
        /// Follows the same line reset and slide as PlayFindSynchroInfo, but creates no clone and
        /// shows the "none" message.
        /// </summary>
        private void PlayNoneSynchroInfo()
        {
            BattleManager bm = BattleManager.GetInstance();
            BattlePlayingData bPData = bm.GetPlayingDataRef();

            // 見つからなかったテキスト
            synchroInfoLabel.text = string.Format(Torteza.Localize.GetWord("battle_synchro_wave_info_none"));

            for (int i = 0; i < synchroLineList.Count; ++i)
            {
                var sync = synchroLineList[i];
                // デフォルト表示に変更
                sync.spriteName = string.Format(SYNCHRO_LINE_DEFAULT, synchroNumberList[i]);

                var numStrArr = sync.name.Replace("SyncLine", string.Empty).Split('_');
                var nextAttackerPos = int.Parse(numStrArr[0]);
                var lastAttackerPos = int.Parse(numStrArr[1]);

                var nextPlayer = bPData.GetPlayerDataByPos(nextAttackerPos);
                var lastPlayer = bPData.GetPlayerDataByPos(lastAttackerPos);

                // 死亡時は非アクティブに
                if (nextPlayer.IsDead() || lastPlayer.IsDead())
                {
                    sync.gameObject.SetActive(false);
                }
                else
                {
                    sync.gameObject.SetActive(true);
                }
            }

            // アニメーション初期化
            synchroInfoRoot.transform.localPosition = SYNCHRO_ANIM_START_POS;

            iTween.MoveTo(synchroInfoRoot.gameObject, iTween.Hash("x", (float)SYNCHRO_ANIM_END_POS.x, "islocal", true,
             "easetype", "easeOutQuad", "time", 0.5f, "oncomplete", "OnCompleteSynchroInfo", "oncompletetarget", this.gameObject
     ));
        }

        /// <summary>
        /// Receives the ping-pong value from iTween and does nothing when no clone exists.
        /// </summary>
        private void OnUpdateSynchroLine(float val)
        {
            if (cloneLineSprite != null)
                cloneLineSprite.alpha = val;
        }

        private void OnCompleteSynchroInfo()
        {
            StartCoroutine(CloseAutoSynchroInfo());
        }

        /// <summary>
        /// Keeps the panel up for 2.5 s after it slides in, so a result is on screen for about 3 s
        /// in total.
        /// </summary>
        private IEnumerator CloseAutoSynchroInfo()
        {
            yield return new WaitForSeconds(2.5f);

            if (cloneLineSprite != null)
            {
                // Stops the looping tween before destroying its object, so no further alpha
                // updates target the removed clone.
                iTween.Stop(cloneLineSprite.gameObject);
                Object.Destroy(cloneLineSprite.gameObject);
                cloneLineSprite = null;
            }

            synchroRootObj.SetActive(false);
            // Once this is cleared, IsPlaying returns false while the synchro result mode is still
            // set.
            IsPlayingResult = false;
        }

        /// <summary>
        /// While a synchro result is shown, the base banner state is ignored in favour of the
        /// result animation flag.
        /// </summary>
        public override bool IsPlaying()
        {
            if (IsSynchroResult)
            {
                return IsPlayingResult;
            }
            return base.IsPlaying();
        }

        protected override void UpdateState()
        {
            base.UpdateState();
        }

        /// <summary>
        /// Fetches the BattleManager instance once and caches it in bm; the display methods above
        /// each fetch their own local copy instead.
        /// </summary>
        private BattleManager GetBattleManager()
        {
            if (bm == null)
            {
                bm = BattleManager.GetInstance();
            }
            return bm;
        }
    }
}
