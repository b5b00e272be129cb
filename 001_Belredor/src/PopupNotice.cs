/*
 * Notice popup that shows the maintenance time from SceneMaintenance. Once its object is active,
 * it loads the information URL into a web view. Closing it switches back to the maintenance page.
 */
using System.Collections;
using UnityEngine;

public class PopupNotice : MonoBehaviour
{
    [SerializeField]
    private SceneMaintenance Maintenance;

    [SerializeField]
    private UILabel Time;
    [SerializeField]
    private Gui.WebViewParts InformationWebView;

    public void Reset()
    {
        // 時間の表示設定
        Time.text = string.Empty;
    }

    /// <summary>
    /// 初期化関数
    /// </summary>
    public void Init()
    {
        Time.text = Maintenance.Mainte.maintenance_time;
    }

    IEnumerator WebViewCoroutine()
    {
        // アクティブになるまで待機する
        while (gameObject.activeSelf == false)
        {
            yield return null;
        }

        // お報せのURL
        if (Maintenance.Mainte.infoLinkID != string.Empty)
        {
            // The coroutine runs once from Start, so the link must already be set by then. An
            // empty link loads nothing.
            InformationWebView.LoadURL(Maintenance.Mainte.infoLinkID);
        }
    }

    // 最初に呼ばれる
    private void Start()
    {
        StartCoroutine(WebViewCoroutine());
    }

    public void OnCloseButton()
    {
        Maintenance.ChengePage(SceneMaintenance.Page.MAINTENANCE);
    }
}
