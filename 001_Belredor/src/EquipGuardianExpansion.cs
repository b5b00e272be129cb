/*
 * Shows an enlarged, draggable guardian texture and closes through a callback that its owner sets.
 */
using System;
using UnityEngine;

//M-VIP-078
public class EquipGuardianExpansion : MonoBehaviour
{
    [SerializeField]
    private DragableGuardianTexture guardianTexture;

    [HideInInspector]
    public Action callbackClose;

    public void Boot(int guardianId)
    {
        if (guardianTexture != null)
        {
            guardianTexture.Boot(guardianId);
        }
    }

    public void OnBackButton()
    {
        if (callbackClose != null)
        {
            // The dragged offset is reset before closing, so the next open starts at the origin.
            guardianTexture.transform.localPosition = Vector3.zero;

            callbackClose();
        }
    }

    public void CallOnBackKey()
    {
        OnBackButton();
    }
}
