/*
 * Fills one party member's name label and HP gauge from the player data behind a Spine sprite, and
 * shows or hides the whole panel. With no player data it blanks the name and empties the gauge.
 */
namespace Belredor.Battle
{
	using UnityEngine;

	using Belredor.Data;
	using Belredor.UnitySpine;

	public class BattleMemberStatusUI : MonoBehaviour
	{
		public UILabel						nameLabel;
		public BattleGauge					hpGauge;

		public BattleMemberStatusUI() { }

		public void SyncPlayerSprite(SpinePlayerSprite sprite)
		{
			PlayerData	data = sprite.GetPlayerData();
			if (data != null)
			{				
				nameLabel.text		 = data.PlayerName;
				hpGauge.gaugePercent = data.battleStatus.GetHpPercent();
			}
			else
			{
				nameLabel.text		 = string.Empty;
				hpGauge.gaugePercent = 0.0f;
			}
		}

		public void SetVisible(bool _visible)
		{
			this.gameObject.SetActive(_visible);
		}
	}
}
