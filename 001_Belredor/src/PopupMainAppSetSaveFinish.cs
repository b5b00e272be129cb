/*
 * Forwards its OK button press to the callback set by its opener, and does nothing if none is set.
 */
using UnityEngine;

public class PopupMainAppSetSaveFinish : MonoBehaviour
{
    [HideInInspector]
    public System.Action callback;

    public void OnOkButton()
    {
        if (callback != null) callback();
    }
}
