/*
 * Runs a timed prompt in battle where the local player picks one of three circles, then shows
 * where every player picked. StartQte plays an opening Spine animation. Update then moves the
 * state from Open to WaitSelect when that animation stops, from WaitSelect to WaitResult when the
 * countdown runs out, and from WaitResult to End when the result time runs out. During WaitSelect,
 * one circle from each of three groups is shown, and a press writes that group's number, 1 to 3,
 * into the local player's battle status. The result step reads that number for every player and
 * places name plates at the chosen circles; ToEnd hides everything and runs the end callback.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Belredor.Data;
using Belredor.UnitySpine;

namespace Belredor.Battle
{
    public class BattleQteSelectUI : MonoBehaviour
    {
        // ----------------------------------------------------
        // 定数
        // ----------------------------------------------------

        /// <summary>QTE画像、選択状態にないもの</summary>
        private const string QTE_CIRCLE_DEFAULT = "QTE_search";

        /// <summary>QTE画像、選択状態のもの</summary>
        private const string QTE_CIRCLE_SELECTED = "QTE_search_run";

        /// <summary>QTE残り時間画像プレフィクス</summary>
        private const string QTE_COUNT_PREFIX = "QTE_count_";

        /// <summary>QTE選択表示のフレーム画像、自分用</summary>
        private const string QTE_FRAME_MYSELF = "QTE_name_bar_red";

        /// <summary>QTE選択表示のフレーム画像、他人用</summary>
        private const string QTE_FRAME_OTHER = "QTE_name_bar_blue";

        /// <summary>QTE選択時間（秒）</summary>
        private const float QTE_LIMIT_SECONDS = 5f;

        /// <summary>結果表示時間（秒）</summary>
        private const float QTE_RESULT_SECONDS = 3f;

        /// <summary>状態</summary>
        private enum State
        {
            /// <summary>開く中</summary>
            Open,

            /// <summary>選択待ち</summary>
            WaitSelect,

            /// <summary>結果待ち</summary>
            WaitResult,

            /// <summary>終了</summary>
            End,
        }

        // ----------------------------------------------------
        // 変数
        // ----------------------------------------------------


        /// <summary>スパイン開始用</summary>
        public SpineProductionUtility spineInUtil;

        /// <summary>スパインループ用</summary>
        public SpineProductionUtility spineLoopUtil;

        /// <summary>ルートUIパネル</summary>
        public UIPanel rootPanel;

        /// <summary>選択エフェクトスプライト</summary>
        public UISprite selectEffectSprite;

        /// <summary>残り時間数表示</summary>
        public UISprite countSprite;

        /// <summary>初期後はコライダー無効にしたボックスコライダ</summary>
        public BoxCollider bgColBox;

        /// <summary>サークルの1、2、3グループ</summary>
        public List<UISprite> circleGroup1List = new List<UISprite>();
        /// <summary>
        /// Each group list must hold at least one sprite, because SelectRandamCircle indexes a
        /// random element of each one. The group number is also the value stored as the player's
        /// pick.
        /// </summary>
        public List<UISprite> circleGroup2List = new List<UISprite>();
        public List<UISprite> circleGroup3List = new List<UISprite>();

        /// <summary>名前プレート</summary>
        public List<UISprite> namePlateList = new List<UISprite>();

        /// <summary>名前表示</summary>
        public List<UILabel> nameLabelList = new List<UILabel>();

        /// <summary>プレイ中データ</summary>
        private BattlePlayingData refPlayingData;

        /// <summary>QTE選択の残り時間</summary>
        private float qteSeconds = 0f;

        /// <summary>状態</summary>
        private State state = State.End;

        /// <summary>終了時コールバック</summary>
        private System.Action callbackOnEnd;

        /// <summary>選択しているサークルリスト</summary>
        private List<UISprite> currentCircleList = new List<UISprite>();

        /// <summary>名前プレート位置リスト</summary>
        private List<Vector3> namePlatePosList = new List<Vector3>();

        /// <summary>
        /// Attaches one press handler per group to each circle sprite, then hides the whole prompt,
        /// so this must have run before StartQte. A handler is subscribed only when this code
        /// creates the UIEventListener itself; a sprite that already carries a listener keeps
        /// whatever handlers it has.
        /// </summary>
        void Start()
        {

            foreach (UISprite sprite in circleGroup1List)
            {
                UIEventListener listener = sprite.gameObject.GetComponent<UIEventListener>();
                if (listener == null)
                {
                    listener = sprite.gameObject.AddComponent<UIEventListener>();
                    listener.onPress += OnPressCircleGroup1;
                }
            }

            foreach (UISprite sprite in circleGroup2List)
            {
                UIEventListener listener = sprite.gameObject.GetComponent<UIEventListener>();
                if (listener == null)
                {
                    listener = sprite.gameObject.AddComponent<UIEventListener>();
                    listener.onPress += OnPressCircleGroup2;
                }
            }

            foreach (UISprite sprite in circleGroup3List)
            {
                UIEventListener listener = sprite.gameObject.GetComponent<UIEventListener>();
                if (listener == null)
                {
                    listener = sprite.gameObject.AddComponent<UIEventListener>();
                    listener.onPress += OnPressCircleGroup3;
                }
            }

            // Puts every circle back to its default image and hides circles, name plates and
            // labels; ToEnd uses the same reset.
            ResetCircle();

            selectEffectSprite.gameObject.SetActive(false);
            countSprite.gameObject.SetActive(false);
            // The background collider stays off between prompts and is enabled only by StartQte.
            bgColBox.enabled = false;
            rootPanel.gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            UpdateState();
        }

        /// <summary>
        /// ステートアップデート
        /// </summary>
        private void UpdateState()
        {
            // Open waits for the opening animation, played without looping, to stop. End falls to
            // default, so nothing runs between prompts.
            switch (state)
            {
                case State.Open:
                    if (spineInUtil.Sprite.IsPlayingAnimation() == false)
                    {
                        // 遷移
                        ToCountDownQte();
                    }
                    break;
                case State.WaitSelect:
                    UpdateForWaitSelect();
                    break;
                case State.WaitResult:
                    UpdateForWaitResult();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 選択待ちアプデ
        /// </summary>
        private void UpdateForWaitSelect()
        {
            // Worked count: ToCountDownQte sets 6 s, so the truncated count shows QTE_count_5
            // while the timer is in [5,6), and so on down to QTE_count_1 in [1,2). Once the timer
            // drops below 1 the count is 0 and results open, about 5 s after the countdown began.
            qteSeconds -= Time.deltaTime;

            int count = (int)qteSeconds;
            if (count > 0)
            {
                // Needs sprites QTE_count_1 through QTE_count_5, one for each whole second that
                // can be shown.
                countSprite.spriteName = QTE_COUNT_PREFIX + count;
                countSprite.gameObject.SetActive(true);
            }
            else
            {
                // Results open from here only once, because ToOpenResult moves the state to
                // WaitResult before the next frame.
                countSprite.gameObject.SetActive(false);

                // 遷移
                ToOpenResult();
            }
        }

        /// <summary>
        /// 結果待ちアプデ
        /// </summary>
        private void UpdateForWaitResult()
        {
            // ToOpenResult sets 3 s; truncation reaches 0 once fewer than 1 s remain, so the
            // results stay up for about 2 s before ToEnd.
            qteSeconds -= Time.deltaTime;

            int count = (int)qteSeconds;    // ちょっと早く終わる
            if (count <= 0)
            {
                ToEnd();
            }
        }

        /// <summary>
        /// QTE開始
        /// </summary>
        public void StartQte(BattlePlayingData _refPlayingData, System.Action _callbackOnEnd)
        {
            // The press handlers and ToOpenResult reach the local player through refPlayingData,
            // so StartQte must come before any press is handled.
            refPlayingData = _refPlayingData;
            callbackOnEnd = _callbackOnEnd;


            spineInUtil.Sprite.gameObject.SetActive(true);
            spineInUtil.Sprite.SetVisible(true);
            // The opening animation is index 0, played once; UpdateState waits for it to stop
            // before starting the countdown.
            spineInUtil.Sprite.PlayAnimationAt(0, false);

            // The looping sprite stays hidden until ToCountDownQte swaps it in.
            spineLoopUtil.Sprite.gameObject.SetActive(false);
            bgColBox.enabled = true;

            rootPanel.gameObject.SetActive(true);

            state = State.Open;
        }

        /// <summary>
        /// 結果への遷移
        /// </summary>
        public void ToOpenResult()
        {
            // index counts every player in dictionary order, the local one included, and doubles
            // as the name plate slot. namePlateList and nameLabelList therefore need an entry for
            // each player who has a pick.
            int index = 0;
            bool isExistSelected = false;
            PlayerData myself = refPlayingData.GetMyselfData();
            // Picks are filled in for other players only when the local player has picked;
            // otherwise every other player's stored value is left unchanged.
            if (refPlayingData.GetMyselfData().battleStatus.SelectedQteNumber > 0)
            {
                isExistSelected = true;
            }

            foreach (KeyValuePair<int, PlayerData> playerPair in refPlayingData.GetPlayerData())
            {
                bool isMyself = (myself == playerPair.Value) ? true : false;
                PlayerBattleStatus target = playerPair.Value.battleStatus;

                // 自分じゃないのがいたら、足りない数字をセットしてやる
                if (isExistSelected && myself != playerPair.Value)
                {
                    // 数字の1と2から決める
                    int numberID = 1;
                    // Example with four players and the local one at index 1: indices 0 and 2 get
                    // pick 1, and index 3 gets pick 2.
                    if (index >= 3)
                    {
                        numberID = 2;
                    }
                    target.SelectedQteNumber = numberID;
                }

                ShowPlayerResult(playerPair.Value, index, isMyself);

                index++;
            }

            qteSeconds = QTE_RESULT_SECONDS;
            state = State.WaitResult;
        }

        /// <summary>
        /// カウントダウンの遷移
        /// </summary>
        private void ToCountDownQte()
        {
            // Loop animation index 1 repeats through the pick and result steps until ToEnd
            // deactivates it. The opening sprite is switched off after a 0.1 s delay so the swap
            // overlaps briefly.
            spineLoopUtil.Sprite.gameObject.SetActive(true);
            spineLoopUtil.Sprite.SetVisible(true);
            spineLoopUtil.Sprite.PlayAnimationAt(1, true);

            spineInUtil.Sprite.SetActiveDelay(false, 0.1f);

            // QTEサークル表示開始
            SelectRandamCircle();

            // 遷移
            qteSeconds = QTE_LIMIT_SECONDS + 1f;    // 開始エフェクトの1秒分足す、演算の最後に+1するので
            state = State.WaitSelect;
        }

        /// <summary>
        /// 終了への遷移
        /// </summary>
        private void ToEnd()
        {
            ResetCircle();

            rootPanel.gameObject.SetActive(false);

            selectEffectSprite.gameObject.SetActive(false);
            countSprite.gameObject.SetActive(false);
            bgColBox.enabled = false;

            spineInUtil.Sprite.gameObject.SetActive(false);
            spineLoopUtil.Sprite.gameObject.SetActive(false);

            state = State.End;

            // The callback runs last, after state is End, so a callback that calls StartQte again
            // leaves the state at Open.
            if (callbackOnEnd != null)
            {
                callbackOnEnd();
            }
        }

        /// <summary>
        /// 初期化状態に戻す
        /// </summary>
        private void ResetCircle()
        {
            // currentCircleList is emptied here and refilled only by SelectRandamCircle, so
            // outside a prompt it holds no circles.
            foreach (UISprite sprite in circleGroup1List)
            {
                sprite.spriteName = QTE_CIRCLE_DEFAULT;
                sprite.gameObject.SetActive(false);
            }
            foreach (UISprite sprite in circleGroup2List)
            {
                sprite.spriteName = QTE_CIRCLE_DEFAULT;
                sprite.gameObject.SetActive(false);
            }
            foreach (UISprite sprite in circleGroup3List)
            {
                sprite.spriteName = QTE_CIRCLE_DEFAULT;
                sprite.gameObject.SetActive(false);
            }

            foreach (UISprite sprite in namePlateList)
            {
                sprite.gameObject.SetActive(false);
            }

            foreach (UILabel label in nameLabelList)
            {
                label.gameObject.SetActive(false);
            }

            currentCircleList.Clear();

        }

        /// <summary>
        /// 表示するサークルをランダムに選ぶ
        /// </summary>
        private void SelectRandamCircle()
        {
            ResetCircle();

            // Random.Range with int arguments excludes the upper bound, so a group of 3 yields
            // index 0, 1 or 2.
            int circleNumber = UnityEngine.Random.Range(0, circleGroup1List.Count);
            circleGroup1List[circleNumber].gameObject.SetActive(true);
            // currentCircleList ends up holding the group 1, 2 and 3 circles at positions 0, 1 and
            // 2, which is why pick n maps to entry n-1 here and in SelectedCircle.
            currentCircleList.Add(circleGroup1List[circleNumber]);

            circleNumber = UnityEngine.Random.Range(0, circleGroup2List.Count);
            circleGroup2List[circleNumber].gameObject.SetActive(true);
            currentCircleList.Add(circleGroup2List[circleNumber]);

            circleNumber = UnityEngine.Random.Range(0, circleGroup3List.Count);
            circleGroup3List[circleNumber].gameObject.SetActive(true);
            currentCircleList.Add(circleGroup3List[circleNumber]);

            // 名前プレート位置を計算しておく
            namePlatePosList.Clear();
            for (int index = 0; index < currentCircleList.Count; index++)
            {
                Vector3 pos = currentCircleList[index].transform.localPosition;
                // The plate anchor sits 50 units below the circle in local space; a circle at
                // (100, 200) gives (100, 150).
                pos.y -= 50;
                namePlatePosList.Add(pos);
            }
        }

        /// <summary>
        /// プレイヤーの結果を表示
        /// </summary>
        private void ShowPlayerResult(PlayerData data, int playerIndex, bool isMyself)
        {
            int plateIndex = playerIndex;

            PlayerBattleStatus status = data.battleStatus;
            // A pick of 0 or less shows no plate for that player.
            if (status.SelectedQteNumber > 0)
            {
                // Converts the 1-based pick into an index into the three plate anchors.
                int selectNumber = status.SelectedQteNumber - 1;

                // サークルで選択したところに名前と場所を出す
                namePlateList[plateIndex].gameObject.SetActive(true);
                if (isMyself)
                {
                    namePlateList[plateIndex].spriteName = QTE_FRAME_MYSELF;
                }
                else
                {
                    namePlateList[plateIndex].spriteName = QTE_FRAME_OTHER;
                }
                nameLabelList[plateIndex].text = data.PlayerName;
                nameLabelList[plateIndex].gameObject.SetActive(true);

                // After a plate is placed, the stored anchor moves 20 right and 40 down, so a
                // second player on the same circle stacks below the first. For example, anchor
                // (100, 150) puts the plates at (100, 150) and then (120, 110).
                Vector3 pos = namePlatePosList[selectNumber];
                namePlateList[plateIndex].transform.localPosition = pos;
                pos.x += 20;
                pos.y -= 40f;
                // pos is a struct copy, so changing it alone leaves the list unchanged; removing
                // and reinserting writes the shifted anchor back into the same slot.
                namePlatePosList.RemoveAt(selectNumber);
                namePlatePosList.Insert(selectNumber, pos);

            }
        }

        /// <summary>
        /// サークル選択時の処理
        /// </summary>
        private void SelectedCircle(GameObject gameObj, int selectNumber)
        {
            // The stored pick is what the press handlers check to reject further presses and what
            // ToOpenResult reads for the local player.
            PlayerBattleStatus status = refPlayingData.GetMyselfData().battleStatus;
            status.SelectedQteNumber = selectNumber;

            // The entry at selectNumber-1 is the visible circle of the pressed group.
            currentCircleList[selectNumber - 1].spriteName = QTE_CIRCLE_SELECTED;
            selectEffectSprite.gameObject.SetActive(true);
            selectEffectSprite.transform.position = gameObj.transform.position;

            // The effect starts at zero scale on the pressed circle and grows to 1.5 over 0.3 s.
            // iTween then calls OnEndCircleEffect by name on this object, which hides the effect.
            selectEffectSprite.transform.localScale = Vector3.zero;
            iTween.ScaleTo(selectEffectSprite.gameObject, iTween.Hash("x", 1.5f, "y", 1.5f, "z", 1.5f, "time", 0.3f, "islocal", true, "oncomplete", "OnEndCircleEffect", "oncompletetarget", this.gameObject));

        }


        // ----------------------------------------------------
        // 呼ばれたメソッド
        // ----------------------------------------------------

        public void OnPressCircleGroup1(GameObject gameObj, bool isPress)
        {
            // Presses are ignored once the local player has a stored pick or when the prompt is
            // not in WaitSelect. Only the press-down event, with isPress true, records a pick.
            if (refPlayingData.GetMyselfData().battleStatus.SelectedQteNumber > 0 || state != State.WaitSelect)
            {
                return; // 誤動作一応防止
            }

            if (isPress == true)
            {
                SelectedCircle(gameObj, 1);
            }
        }

        public void OnPressCircleGroup2(GameObject gameObj, bool isPress)
        {
            // Same guard as group 1; a valid press records pick 2.
            if (refPlayingData.GetMyselfData().battleStatus.SelectedQteNumber > 0 || state != State.WaitSelect)
            {
                return; // 誤動作一応防止
            }

            if (isPress == true)
            {
                SelectedCircle(gameObj, 2);
            }
        }

        public void OnPressCircleGroup3(GameObject gameObj, bool isPress)
        {
            // Same guard as group 1; a valid press records pick 3.
            if (refPlayingData.GetMyselfData().battleStatus.SelectedQteNumber > 0 || state != State.WaitSelect)
            {
                return; // 誤動作一応防止
            }

            if (isPress == true)
            {
                SelectedCircle(gameObj, 3);
            }
        }

        // 選択サークルエフェクト終了時
        private void OnEndCircleEffect()
        {
            // 消してしまう
            selectEffectSprite.gameObject.SetActive(false);
        }

    }

}
