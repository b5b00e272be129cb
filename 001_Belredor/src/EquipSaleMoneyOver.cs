/*
 * A two-button popup that only forwards decide and cancel presses to callbacks set by its owner,
 * and ignores a press whose callback is null.
 */
using UnityEngine;
using System;


public class EquipSaleMoneyOver : MonoBehaviour
{
    // [S] HideInInspector ==========
    [HideInInspector]
    public System.Action    callbackDecide      = null;
    [HideInInspector]
    public System.Action    callbackCancel      = null;
    // [E] HideInInspector ==========


	// [S] Inspector Function ==========
    public void OnDecideButton()
    {
        if (callbackDecide != null)
        {
            callbackDecide();
        }
    }

    public void OnCancelButton()
    {
        if (callbackCancel != null)
        {
            callbackCancel();
        }
    }
	// [E] Inspector Function ==========
}
