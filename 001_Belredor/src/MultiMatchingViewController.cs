/*
 * Drives the matching screen: routes each player to the row at their position and animates
 * trailing dots after the localized title.
 */
using UnityEngine;
using System.Collections.Generic;
using Belredor.Data;

/// <summary>
/// マルチバトルのマッチング画面の要素管理をするクラス
/// </summary>
public class MultiMatchingViewController : MonoBehaviour
{
    private const int MAX_POINT_COUNT = 3;

    private const float UPDATE_TITLE_DELAY = 0.2f;

    /// <summary>マッチング中のラベル</summary>
    [SerializeField]
    private UILabel titleLabel;

    /// <summary>プレイヤーのUIリスト、表示する数だけ必ず用意しておく。</summary>
    [SerializeField]
    private MultiMatchingPlayerUI[] matchingPlayerUIList;

    private int pointCount = 0;

    /// <summary>デレイの更新時間</summary>
    private float delayUpdateTime;

    public void UpdateView(Dictionary<int, PlayerData> playerDataList)
    {
        foreach (KeyValuePair<int, PlayerData> pair in playerDataList)
        {
            // PositionNumber selects the row; players whose number reaches or exceeds the row
            // count are not shown.
            if (pair.Value.PositionNumber < matchingPlayerUIList.Length)
            {
                matchingPlayerUIList[pair.Value.PositionNumber].SetPlayerData(pair.Value);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The first Update refreshes the title at once, since the delay starts at 0; after that it
        // changes every 0.2 s.
        if (delayUpdateTime > 0)
        {
            delayUpdateTime -= Time.deltaTime;
            return;
        }

        UpdateTitlePointMessage();

        delayUpdateTime = UPDATE_TITLE_DELAY;
    }

    private void UpdateTitlePointMessage()
    {
        string convertString = Torteza.Localize.GetWord("mathcing_name");
        for (int i = 0; i < pointCount; i++)
        {
            convertString += ".";
        }

        titleLabel.text = convertString;

        // pointCount cycles 0, 1, 2, 3 and back to 0, so the title gains one dot per step and
        // resets after three, a 0.8 s cycle.
        pointCount += 1;
        if (pointCount > MAX_POINT_COUNT)
        {
            pointCount = 0;
        }
    }
}
