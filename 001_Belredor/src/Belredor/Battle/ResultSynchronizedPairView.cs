/*
 * Fills one row of the synchro result with both players' generation text and names, plus the
 * pair's synchro point value.
 */
using UnityEngine;
using Belredor.Data;

namespace Belredor.Battle
{
	/// <summary>
	/// シンクロ結果UI
	/// </summary>
	public class ResultSynchronizedPairView : MonoBehaviour
	{
		[SerializeField] private UISprite	leftPlayerPlate = null;
		[SerializeField] private UILabel	leftPlayerGenLabel = null;
		[SerializeField] private UILabel	leftPlayerNameLabel = null;

		[SerializeField] private UISprite	rightPlayerPlate = null;
		[SerializeField] private UILabel	rightPlayerGenLabel = null;
		[SerializeField] private UILabel	rightPlayerNameLabel = null;

		[SerializeField] private UILabel	synchroPointLabel = null;

		/// <summary>
		/// シンクロペア結果を表示します
		/// </summary>
		public void SetPairData( BattleResultData.SynchroResult syncResult )
		{
			// プレイヤーA表示
			leftPlayerGenLabel.text = syncResult.GetLeftGenerationText();
			// syncResult and its leftUserInfo and rightUserInfo are used without null checks, so
			// callers must pass a complete result.
			leftPlayerNameLabel.text = syncResult.leftUserInfo.userName;
			// Gender picks the outline effect colour for both the generation label and the name
			// label. PlayerSex.Man gets one colour, and any other value gets the other.
			if ( syncResult.leftUserInfo.gender == PlayerData.PlayerSex.Man )
			{
				var color = new Color( 37f/255, 83f/255, 140f/255 );
				leftPlayerGenLabel.effectColor = color;
				leftPlayerNameLabel.effectColor = color;
			}
			else
			{
				var color = new Color( 121f/255, 29f/255, 90f/255 );
				leftPlayerGenLabel.effectColor = color;
				leftPlayerNameLabel.effectColor = color;
			}

			// プレイヤーB表示
			rightPlayerGenLabel.text = syncResult.GetRightGenerationText();
			rightPlayerNameLabel.text = syncResult.rightUserInfo.userName;
			// The right player is styled by the same rule, using rightUserInfo.
			if ( syncResult.rightUserInfo.gender == PlayerData.PlayerSex.Man )
			{
				var color = new Color( 37f/255, 83f/255, 140f/255 );
				rightPlayerGenLabel.effectColor = color;
				rightPlayerNameLabel.effectColor = color;
			}
			else
			{
				var color = new Color( 121f/255, 29f/255, 90f/255 );
				rightPlayerGenLabel.effectColor = color;
				rightPlayerNameLabel.effectColor = color;
			}

			// The point value is shown in its default ToString form.
			synchroPointLabel.text = syncResult.value.ToString();
		}
	}
}
