/*
 * Runs a modal dialog whose buttons, callbacks and open and close animations are driven by an
 * Animator and a small state machine. Open picks the yes and no buttons by index, shows the ones
 * the Type needs, wires their clicks to the selection handlers and starts the Open animation,
 * deferring it to Start if Start has not run yet. Update moves Open to Playing once the animator
 * reaches "Stop", which enables input. It moves Close to End once the animator reaches "End", then
 * restores button sprites and runs pending callbacks. Each selection handler runs its callback at
 * once or defers it to the end of the close, then closes directly, after a delay, or not at all.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza.Resource;

/// <summary>
/// モーダルダイアログ.
/// </summary>
public class OmModalDialog : MonoBehaviour
{
    /// <summary>
    /// ダイアログの状態.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// 開始.
        /// </summary>
        Start,

        /// <summary>
        /// 表示開始.
        /// </summary>
        Open,

        /// <summary>
        /// 表示中アニメーション.
        /// </summary>
        Playing,

        /// <summary>
        /// 終了開始.
        /// </summary>
        Close,

        /// <summary>
        /// 終了完了.
        /// </summary>
        End,
    }

    /// <summary>
    /// ダイアログの種類.
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// はいのみ.
        /// </summary>
        Yes,
        /// <summary>
        /// はい/いいえ.
        /// </summary>
        YesNo,
        /// <summary>
        /// はい/閉じる.
        /// </summary>
        YesClose,
        /// <summary>
        /// 全ボタン有効.
        /// </summary>
        YesNoClose,
    }

    public Type buttonType;

    public UILabel titleLabel;

    public UILabel messageLabel;

    [SerializeField]
    private State state;

    private UISprite buttonYes;

    private UISprite buttonNo;

    /// <summary>
    /// [はい]ボタンの拡張用.
    /// </summary>
    public List<UISprite> buttonYesList = new List<UISprite>();
    /// <summary>
    /// [はい]ボタンがクリックされた時のテクスチャ名.
    /// </summary>
    public List<string> buttonYesPressNames = new List<string>();

    /// <summary>
    /// [いいえ]ボタンの拡張用.
    /// </summary>
    public List<UISprite> buttonNoList = new List<UISprite>();
    /// <summary>
    /// [いいえ]ボタンがクリックされた時のテクスチャ名.
    /// </summary>
    public List<string> buttonNoPressNames = new List<string>();

    public UISprite buttonClose;

    public float closeDelay;

    private Animator animator;

    /// <summary>
    /// Hashes of the animator states "Stop" and "End", compared in IsOpened and IsClosed with the
    /// short name hash of layer 0's current state.
    /// </summary>
    private int animatorPlayingHash;

    private int animatorCloseHash;

    private UIWidget bgWidget;

    private UIPanel dialogPanel;

    private BoxCollider bgCollider3d;
    private BoxCollider2D bgCollider2d;

    /// <summary>
    /// [はい]ボタンのデフォルトのテクスチャ名リスト.
    /// </summary>
    private List<string> btnYesDefNames = new List<string>();
    /// <summary>
    /// [いいえ]ボタンのデフォルトのテクスチャ名リスト.
    /// </summary>
    private List<string> btnNoDefNames = new List<string>();

    /// <summary>
    /// シーンが終了した時のコールバック.
    /// </summary>
    private System.Action callbackOnCloseSelected;

    /// <summary>
    /// [はい]を選択した時のコールバック.
    /// </summary>
    private System.Action callbackYes;

    /// <summary>
    /// [いいえ]を選択した時のコールバック.
    /// </summary>
    private System.Action callbackNo;

    /// <summary>
    /// 閉じるを選択した時のコールバック.
    /// </summary>
    private System.Action callbackCloseWindow;

    /// <summary>
    /// ウィンドウを閉じる終了時のコールバック.
    /// </summary>
    private System.Action callbackOnEnd;

    /// <summary>
    /// Gates the three selection handlers. It is set when the dialog reaches Playing and cleared on
    /// each selection, so a repeated click is ignored. It is set again only when the dialog stays
    /// open after a choice.
    /// </summary>
    private bool isEnabledEvent = false;

    /// <summary>
    /// Set by each Open and restored to true by ResetParts after a close.
    /// </summary>
    private bool isAutoClose = true;

    /// <summary>
    /// True while a CloseDelay wait runs. Close and CloseNow return immediately during that time,
    /// and OnEndWait clears the flag before closing.
    /// </summary>
    private bool isWaitClose = false;

    /// <summary>
    /// When true, the chosen yes or no callback is stored in callbackOnCloseSelected and runs after
    /// the close finishes instead of at once.
    /// </summary>
    private bool isCallbackOnClose = false;

    /// <summary>
    /// Open before Start only sets isStartWithOpen, and IsClosed reports false until this flag is
    /// set.
    /// </summary>
    private bool isStarted = false;

    private bool isStartWithOpen = false;

    /// <summary>
    /// Reads as 0, and ignores writes, when the object has no UIPanel.
    /// </summary>
    public int Depth
    {
        get { return (dialogPanel != null) ? dialogPanel.depth : 0; }
        set
        {
            if (dialogPanel != null) { dialogPanel.depth = value; }
        }
    }

    private void Awake()
    {
        if (null == animator)
        {
            animator = GetComponent<Animator>();

            animatorPlayingHash = Animator.StringToHash("Stop");
            animatorCloseHash = Animator.StringToHash("End");
        }
        // The "Bg" child must exist, because the lookup result is used without a check. Its size
        // is set to 900 by 1200 on every Awake.
        if (null == bgWidget)
        {
            bgWidget = transform.FindChild("Bg").GetComponent<UIWidget>();
        }
        bgWidget.SetDimensions(900, 1200);
        if (null == dialogPanel)
        {
            dialogPanel = GetComponent<UIPanel>();
        }
    }

    /// <summary>
    /// 開始.
    /// </summary>
    private void Start()
    {
        // Default sprite names are saved here so ResetButtons can restore them; it pairs them with
        // buttonYesList by index, so a null slot keeps a null entry.
        btnYesDefNames.Clear();
        foreach (UISprite icon in buttonYesList)
        {
            btnYesDefNames.Add(icon != null ? icon.spriteName : null);
        }
        btnNoDefNames.Clear();
        foreach (UISprite icon in buttonNoList)
        {
            btnNoDefNames.Add(icon != null ? icon.spriteName : null);
        }

        /// 初回起動時はAnimatorが描画前に呼ばれるのでStart()で再生.
        if (GameManager.IsBootScene() && animator != null)
        {
            // In the boot scene the dialog goes straight to Playing with input enabled. A pending
            // Open below still replays the Open animation.
            animator.Play("Stop");
            isEnabledEvent = true;
            state = State.Playing;
        }

        isStarted = true;

        // An Open made before Start is replayed here, after the default sprite names have been
        // saved.
        if (isStartWithOpen)
        {
            PlayOpenAnimation();
        }
    }

    private void Update()
    {
        // Only the Open and Close states are polled; Start, Playing and End need no per-frame
        // work.
        switch (state)
        {
            case State.Open:
                {
                    if (IsOpened())
                    {
                        isEnabledEvent = true;
                        state = State.Playing;
                    }
                }
                break;

            case State.Close:
                {
                    if (IsClosed())
                    {
                        // The state becomes End before the callbacks run, so IsClosed is already
                        // true inside them. The deferred selection callback runs before
                        // callbackOnEnd, and each is cleared after its call so it runs once.
                        ResetParts();

                        state = State.End;

                        if (callbackOnCloseSelected != null)
                        {
                            callbackOnCloseSelected();
                            callbackOnCloseSelected = null;
                        }

                        if (callbackOnEnd != null)
                        {
                            callbackOnEnd();
                            callbackOnEnd = null;
                        }
                    }
                }
                break;
        }
    }

    public bool IsAutoClose()
    {
        return isAutoClose;
    }

    private void PlayOpenAnimation()
    {
        if (null == animator)
        {
            animator = GetComponent<Animator>();
        }
        // Update then waits for IsOpened to move the state to Playing.
        animator.Play("Open");
        state = State.Open;
    }

    public void SetTitleLabel(string title)
    {
        if (titleLabel != null) { titleLabel.text = title; }
    }

    /// <summary>
    /// Reopens with the serialized buttonType and the text messageLabel already holds.
    /// </summary>
    public void OpenDefault(System.Action _callbackOk = null, System.Action _callbackNo = null, System.Action _callbackCloseWindow = null, bool _isAutoClose = true)
    {
        string msg = string.Empty;
        if (messageLabel != null) { msg = messageLabel.text; }

        Open(buttonType, msg, _callbackOk, _callbackNo, _callbackCloseWindow, _isAutoClose);
    }
    /// <summary>
    /// Like OpenDefault, but auto-close is forced and the yes or no callback is deferred until the
    /// close finishes.
    /// </summary>
    public void OpenDefaultOnClose(System.Action _callbackOk = null, System.Action _callbackNo = null, System.Action _callbackCloseWindow = null)
    {
        string msg = string.Empty;
        if (messageLabel != null) { msg = messageLabel.text; }

        Open(buttonType, msg, _callbackOk, _callbackNo, _callbackCloseWindow, true, true);
    }

    /// <summary>
    /// Callbacks and flags from a previous Open are replaced, not merged. An index past the end of
    /// its list leaves buttonYes or buttonNo as the previous Open chose it, or null on first use;
    /// for example, buttonYesIndex 2 with a two-entry list keeps the old button.
    /// </summary>
    public void Open(Type type, string message, System.Action _callbackYes = null, System.Action _callbackNo = null, System.Action _callbackCloseWindow = null, bool _isAutoClose = true, bool _isCallbackOnClose = false, int buttonYesIndex = 0, int buttonNoIndex = 0)
    {
        callbackYes = _callbackYes;
        callbackNo = _callbackNo;
        callbackCloseWindow = _callbackCloseWindow;

        isAutoClose = _isAutoClose;
        isCallbackOnClose = _isCallbackOnClose;

        if (buttonYesIndex < buttonYesList.Count)//今回使うボタンを設定
            buttonYes = buttonYesList[buttonYesIndex];
        if (buttonNoIndex < buttonNoList.Count)
            buttonNo = buttonNoList[buttonNoIndex];

        // Collider lookup happens only until one is found or added. If "Bg" has none, a
        // BoxCollider2D is added on the "2D UI" layer and a BoxCollider on any other layer, each
        // 1200 on a side.
        if (bgWidget != null && bgCollider2d == null && bgCollider3d == null)
        {
            bgCollider2d = bgWidget.GetComponent<BoxCollider2D>();
            bgCollider3d = bgWidget.GetComponent<BoxCollider>();

            if (bgCollider2d == null && bgCollider3d == null)
            {
                if (bgWidget.gameObject.layer == LayerMask.NameToLayer("2D UI"))
                {
                    var col2d = bgWidget.gameObject.AddComponent<BoxCollider2D>();
                    col2d.size = new Vector2(1200, 1200);
                    bgCollider2d = col2d;
                }
                else
                {
                    var col3d = bgWidget.gameObject.AddComponent<BoxCollider>();
                    col3d.size = new Vector3(1200, 1200, 1);
                    bgCollider3d = col3d;
                }
            }
        }

        if (messageLabel != null)
        {
            messageLabel.text = message;
        }

        //一旦消しておく
        if (buttonYes != null)
        {
            buttonYes.gameObject.SetActive(false);
        }
        if (buttonNo != null)
        {
            buttonNo.gameObject.SetActive(false);
        }
        if (buttonClose != null)
        {
            buttonClose.gameObject.SetActive(false);
        }



        // Buttons appear only when every button the type needs is present. For example, YesNo with
        // no No button shows none of them. Each wired button loses its earlier click and press
        // handlers.
        switch (type)
        {
            case Type.Yes:
                {
                    if (buttonYes != null)
                    {
                        buttonYes.gameObject.SetActive(true);

                        AddEventYes(buttonYes);
                    }
                }
                break;

            case Type.YesNo:
                {
                    if (buttonYes != null && buttonNo != null)
                    {
                        buttonYes.gameObject.SetActive(true);
                        buttonNo.gameObject.SetActive(true);

                        AddEventYes(buttonYes);
                        AddEventNo(buttonNo);
                    }
                }
                break;

            case Type.YesClose:
                {
                    if (buttonYes != null && buttonClose != null)
                    {
                        buttonYes.gameObject.SetActive(true);
                        buttonClose.gameObject.SetActive(true);

                        AddEventYes(buttonYes);
                        AddEventClose(buttonClose);
                    }
                }
                break;

            case Type.YesNoClose:
                {
                    if (buttonYes != null
                            && buttonNo != null
                            && buttonClose != null)
                    {
                        buttonYes.gameObject.SetActive(true);
                        buttonNo.gameObject.SetActive(true);
                        buttonClose.gameObject.SetActive(true);

                        AddEventYes(buttonYes);
                        AddEventNo(buttonNo);
                        AddEventClose(buttonClose);
                    }
                }
                break;
        }

        // The object is activated before the animation starts. If Start has not run yet, the
        // animation waits for it.
        gameObject.SetActive(true);

        if (isStarted)
        {
            PlayOpenAnimation();
        }
        else
        {
            isStartWithOpen = true;
        }


    }

    /// <summary>
    /// Ignored during a CloseDelay wait. An end callback that is already pending is kept, so the
    /// first one given wins; the Close() from OnEndWait passes null and changes nothing. Without an
    /// Animator, neither the animation nor the state changes.
    /// </summary>
    public void Close(System.Action _callbackOnEnd = null)
    {
        if (isWaitClose) return;

        if (animator != null)
        {
            if (callbackOnEnd == null) { callbackOnEnd = _callbackOnEnd; }

            animator.Play("Close");
            state = State.Close;
        }
    }

    /// <summary>
    /// Jumps straight to the animator's "End" state, which IsClosed matches on the next Update.
    /// Callbacks still run then, only without the close animation, and no new end callback is taken
    /// here.
    /// </summary>
    public void CloseNow()
    {
        if (isWaitClose) return;

        if (animator != null)
        {
            animator.Play("End");
            state = State.Close;
        }
    }

    /// <summary>
    /// The tween's update callback does nothing; its completion calls OnEndWait, which runs Close.
    /// Stopping every tween on the object first means a second call restarts the wait from zero.
    /// </summary>
    public void CloseDelay(float delay)
    {
        // 現在のアニメーションを止める
        iTween.Stop(gameObject);

        iTween.ValueTo(gameObject,
                        iTween.Hash("from", 0f,
                                    "to", 1f,
                                    "time", delay,
                                    "onupdate", "OnWaitClose",
                                    "onupdatetarget", gameObject,
                                    "oncomplete", "OnEndWait",
                                    "oncompletetarget", gameObject));

        isWaitClose = true;
    }

    private void OnWaitClose(float val)
    {

    }

    private void OnEndWait()
    {
        isWaitClose = false;

        Close();
    }

    public void OnSelectedYes()
    {
        // isEnabledEvent is cleared before the callback runs, so clicks during the callback or the
        // close are ignored.
        if (isEnabledEvent == false) return;

        // 効果音再生
        Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
        isEnabledEvent = false;

        if (callbackYes != null)
        {
            if (isCallbackOnClose)
            {
                callbackOnCloseSelected = callbackYes;
            }
            else
            {
                callbackYes();
            }
        }


        // The first pressed name is used whichever index Open chose for buttonYes. ResetButtons
        // restores the default sprite when the close finishes.
        if (buttonYesPressNames.Count > 0)//テクスチャを変える処理
        {
            buttonYes.spriteName = buttonYesPressNames[0];
        }

        // A positive closeDelay takes precedence over isAutoClose. With neither, input is
        // re-enabled and the dialog stays open for another choice.
        if (closeDelay > 0f)
        {
            CloseDelay(closeDelay);
        }
        else if (isAutoClose)
        {
            Close();
        }
        else
        {
            isEnabledEvent = true;
        }
    }

    /// <summary>
    /// Same flow as OnSelectedYes, with the no callback, the no sound and buttonNo's pressed
    /// sprite.
    /// </summary>
    public void OnSelectedNo()
    {
        if (isEnabledEvent == false) return;

        isEnabledEvent = false;

        Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
        if (callbackNo != null)
        {
            if (isCallbackOnClose)
            {
                callbackOnCloseSelected = callbackNo;
            }
            else
            {
                callbackNo();
            }
        }


        if (buttonNoPressNames.Count > 0)
        {
            buttonNo.spriteName = buttonNoPressNames[0];
        }

        if (closeDelay > 0f)
        {
            CloseDelay(closeDelay);
        }
        else if (isAutoClose)
        {
            Close();
        }
        else
        {
            isEnabledEvent = true;
        }
    }

    /// <summary>
    /// The close callback never runs at once: it always becomes the end callback and runs after the
    /// close animation. isAutoClose is not consulted, so this path always closes.
    /// </summary>
    public void OnCloseWindow()
    {
        if (isEnabledEvent == false) return;

        isEnabledEvent = false;

        Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
        if (closeDelay > 0f)
        {
            callbackOnEnd = callbackCloseWindow;
            CloseDelay(closeDelay);
        }
        else
        {
            Close(callbackCloseWindow);
        }
    }

    /// <summary>
    /// 開いた後.
    /// </summary>
    /// <returns></returns>
    public bool IsOpened()
    {
        // Update relies on the animator reaching "Stop" to detect the end of the Open animation;
        // Playing also counts as opened.
        if (state == State.Playing)
        {
            return true;
        }

        if (animator != null)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == animatorPlayingHash)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 開きシーンか閉じシーン中.
    /// </summary>
    /// <returns></returns>
    public bool IsPlaying()
    {
        // True only while an open or close animation runs, never in Start, Playing or End.
        switch (state)
        {
            case State.Open:
            case State.Close:
                {
                    return true;
                }
        }

        return false;
    }

    /// <summary>
    /// 閉じた後.
    /// </summary>
    /// <returns></returns>
    public bool IsClosed()
    {
        // Before Start has run this is false regardless of state. After that, End or an animator
        // in its "End" state counts as closed, and Update relies on the latter to finish a Close.
        if (!isStarted)
        {
            return false;
        }

        if (state == State.End)
        {
            return true;
        }

        if (animator != null)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == animatorCloseHash)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Restores the per-open defaults after a close. The yes, no and close callbacks stay assigned
    /// until the next Open replaces them.
    /// </summary>
    private void ResetParts()
    {
        isCallbackOnClose = false;
        isAutoClose = true;

        ResetButtons();
    }

    /// <summary>
    /// Indexes the default-name lists saved in Start by list position, so the button lists must not
    /// grow after Start.
    /// </summary>
    private void ResetButtons()
    {
        //デフォルトテクスチャに変更
        for (int i = 0; i < buttonYesList.Count; i++)
        {
            if (buttonYesList[i] != null)
            {
                buttonYesList[i].spriteName = btnYesDefNames[i];
            }
        }
        for (int i = 0; i < buttonNoList.Count; i++)
        {
            if (buttonNoList[i] != null)
            {
                buttonNoList[i].spriteName = btnNoDefNames[i];
            }
        }
    }


    /// <summary>
    /// Replaces all press and click handlers on the button's UIEventTrigger with one call to
    /// OnSelectedYes by method name. A button without a UIEventTrigger is shown but gets no
    /// handler.
    /// </summary>
    private void AddEventYes(UISprite sprite)
    {
        var eventTrigger = sprite.GetComponent<UIEventTrigger>();
        if (eventTrigger != null)
        {
            eventTrigger.onPress.Clear();
            eventTrigger.onClick.Clear();
            EventDelegate eventDelegate = new EventDelegate();
            eventDelegate.target = this;
            eventDelegate.methodName = "OnSelectedYes";
            eventTrigger.onClick.Add(eventDelegate);
        }
    }
    /// <summary>
    /// Same wiring as AddEventYes, targeting OnSelectedNo.
    /// </summary>
    private void AddEventNo(UISprite sprite)
    {
        var eventTrigger = sprite.GetComponent<UIEventTrigger>();
        if (eventTrigger != null)
        {
            eventTrigger.onPress.Clear();
            eventTrigger.onClick.Clear();
            EventDelegate eventDelegate = new EventDelegate();
            eventDelegate.target = this;
            eventDelegate.methodName = "OnSelectedNo";
            eventTrigger.onClick.Add(eventDelegate);
        }
    }
    /// <summary>
    /// Same wiring as AddEventYes, targeting OnCloseWindow.
    /// </summary>
    private void AddEventClose(UISprite sprite)
    {
        var eventTrigger = sprite.GetComponent<UIEventTrigger>();
        if (eventTrigger != null)
        {
            eventTrigger.onPress.Clear();
            eventTrigger.onClick.Clear();
            EventDelegate eventDelegate = new EventDelegate();
            eventDelegate.target = this;
            eventDelegate.methodName = "OnCloseWindow";
            eventTrigger.onClick.Add(eventDelegate);
        }
    }

    public bool isBackKey()
    {
        // True only in Open and Playing. The comparison relies on the enum order to exclude Close
        // and End, and Start is excluded explicitly, so reordering State changes the result.
        return State.Close > state && state != State.Start;
    }
}
