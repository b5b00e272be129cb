/*
 * Fills one proposal-history row with the generation, sender name and time, and shows the success
 * icon when success equals 1.
 */
using UnityEngine;

public class ProposeTemplate : MonoBehaviour
{

    // プロポーズ履歴画面に表示するアイテムの情報
    [SerializeField]
    private UILabel Generation;               // 世代表示
    [SerializeField]
    private UILabel Name;                     // 名前表示
    [SerializeField]
    private UILabel Time;                     // プロポーズ日時
    [SerializeField]
    private GameObject IconEstablishm;        // 成立アイコン表示用のGameObject

    private ProposeList.ProposeData myProposeData;

    public void Init(ProposeList.ProposeData ProposeData)
    {
        this.myProposeData = ProposeData;
        Generation.text = this.myProposeData.generationCnt + "代目";
        Name.text = this.myProposeData.fromUserName;
        Time.text = this.myProposeData.sendAt;
        // Any value other than 1 hides the icon, so a row never shows success by mistake.
        if (this.myProposeData.success == 1)
        {
            IconEstablishm.SetActive(true);
        }
        else
        {
            IconEstablishm.SetActive(false);
        }
    }
}
