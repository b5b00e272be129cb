/*
 * Makes an icon bob. It drops from its recorded local position by downRange at a speed that keeps
 * growing, stops exactly at the bottom, then rises by a fixed step per frame back to the start,
 * and repeats. Update drives a small state machine, and Init records the start position that both
 * phases measure against.
 */
using UnityEngine;

public class IconAttentionEffect : MonoBehaviour
{
    // 指定数分下がる
    public float downRange = 15f;
    // 下がる速度
    public float downGravity = 0.12f;
    // 上がる速度
    public float upSpeed = 1.0f;
    // 現在の速度
    private float nowGravity = 0;
    // 下げる値
    private float gravityRange = 0;

    [SerializeField]
    private IconState nowState;
    // スタート地点
    private Vector3 StartPosition = new Vector3(0, 0, 0);

    enum IconState
    {
        INIT,           // 初期化
        ICON_DOWN,      // 下がる
        ICON_ARRIVAL,   // 最下地点に到着
        ICON_UP,        // 上がる
        END,            // 終了
    };

    void Start()
    {
        // 初期化
        Init();
    }

    /// <summary>
    /// Only the four movement states act here; END has no case and leaves the icon where it is.
    /// </summary>
    void Update()
    {
        // 状態変化
        switch (nowState)
        {
            // 初期化
            case IconState.INIT:
				Init();
                break;

            // 下がる
            case IconState.ICON_DOWN:
                IconDown();
                break;

            // 下がり終わった
            case IconState.ICON_ARRIVAL:
                IconArrival();
                break;

            // 上がる
            case IconState.ICON_UP:
                IconUp();
                break;
        }
    }

    // 初期化
    void Init()
    {
        // 開始位置
        StartPosition = this.gameObject.transform.localPosition;
        nowState = IconState.ICON_DOWN;
    }

    /// <summary>
    /// Each frame adds downGravity to the speed and moves twice that, scaled so that 60 fps gives
    /// an unscaled step. With the defaults, the first frame at 60 fps moves 0.24 and the second
    /// 0.48. An overshoot is clamped to exactly downRange below the start. The next frame is no
    /// longer above that floor, so it switches to arrival.
    /// </summary>
    void IconDown()
    {
        if (this.gameObject.transform.localPosition.y > (StartPosition.y - downRange))
        {
            nowGravity += downGravity;
            gravityRange = nowGravity * 2;
            gravityRange = gravityRange * ( Time.deltaTime * 60 );
            this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y - gravityRange, this.gameObject.transform.localPosition.z);
            if (this.gameObject.transform.localPosition.y < (StartPosition.y - downRange))
            {
                // ﾃﾝﾎﾟ
                this.gameObject.transform.localPosition = new Vector3(StartPosition.x, (StartPosition.y - downRange), StartPosition.z);
            }
        }

        else
        {
            // 終わったら次
            nowState = IconState.ICON_ARRIVAL;
        }
    }

    /// <summary>
    /// Resets the speed so the next drop starts slowly again.
    /// </summary>
    void IconArrival()
    {
        // 重力初期化
        nowGravity = 0;
        nowState = IconState.ICON_UP;
    }

    void IconUp()
    {
        if (this.gameObject.transform.localPosition.y < StartPosition.y)
        {
            // 上昇
            this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y + upSpeed, this.gameObject.transform.localPosition.z);
        }

        else
        {
            // ﾃﾝﾎﾟ おわったら次
            nowState = IconState.ICON_DOWN;
        }
    }
}
