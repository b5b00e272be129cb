/*
 * Fills one matching-screen row with a player's slot number, name, generation and sex text.
 */
using UnityEngine;
using Belredor.Data;

/// <summary>
/// マルチバトルマッチング画面のプレイヤーUI
/// </summary>
public class MultiMatchingPlayerUI : MonoBehaviour
{
    [SerializeField]
    private UILabel positionLabel;

    [SerializeField]
    private UILabel nameLabel;

    [SerializeField]
    private UILabel generationLabel;

    [SerializeField]
    private UILabel genderLabel;

    public void SetPlayerData(PlayerData data)
    {
        // サーバーから0~3で返却されるので、Labelで1~4とする（文字分加算）
        if (data == null || data.IsNpcType() == true)
        {
            // NPC and empty slots show dashes. For a null entry the position label keeps its
            // previous text, while an NPC still shows its slot number.
            if (data != null)
            {
                positionLabel.text = (data.PositionNumber + 1).ToString();
            }
            nameLabel.text = "----";
            generationLabel.text = "---";
            genderLabel.text = "---";
        }
        else
        {
            positionLabel.text = (data.PositionNumber + 1).ToString();
            nameLabel.text = data.PlayerName;
            generationLabel.text = data.GetGenerationText();
            genderLabel.text = data.GetSexWord();
        }
    }
}
