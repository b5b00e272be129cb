/*
 * Confirmation popup for spending points. Open shows the current count and the count left after
 * paying, while back-key checks and closing are passed to the OmModalDialog.
 */
using UnityEngine;

internal class AbilityReleasePopup : MonoBehaviour
{

    [SerializeField]
    private OmModalDialog dialog;
    [SerializeField]
    private UILabel beforeShikidama;
    [SerializeField]
    private UILabel afterShikidama;

    internal bool isBackKey()
    {
        return dialog.isBackKey();
    }

    internal void Open(int nowPoint, int usePoint)
    {
        beforeShikidama.text = nowPoint.ToString();
        afterShikidama.text = (nowPoint - usePoint).ToString();
        dialog.OpenDefault(null, null,null, true);
    }

    internal void Close()
    {
        dialog.Close(null);
    }
}
