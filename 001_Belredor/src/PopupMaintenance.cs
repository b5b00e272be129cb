/*
 * Maintenance popup that shows the maintenance time held in SceneMaintenance.Mainte. Its detail
 * button switches to the notice page, and its reconnect button reruns the server maintenance
 * check.
 */
using UnityEngine;

public class PopupMaintenance : MonoBehaviour
{
    [SerializeField]
    private SceneMaintenance Maintenance;

    [SerializeField]
    private UILabel Time;

    public void Reset()
    {
        // 時間の表示設定
        Time.text = string.Empty;
    }

    public void Init()
    {
        Time.text = Maintenance.Mainte.maintenance_time;
    }

    public void OnDetailButton()
    {
        Maintenance.ChengePage(SceneMaintenance.Page.NOTICE);
    }

    public void OnReconnectButton()
    {
        Maintenance.ApiAccessMaintenance();
    }
}
