/*
 * Checks three behaviours without a running game: an enemy sprite's normal attack asks its target
 * player whether it can be hit even when that player stands at position 2; a face part added
 * through AddCategoryPartsFace is found under its own category and not under None; and Parse
 * leaves the parts table empty for an entry that has an id but no type.
 */
using System.Collections.Generic;
using Belredor.Avatar;
using Belredor.Data;
using Belredor.UnitySpine;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class AvatarSpineFaultTests
{
	class Target : SpinePlayerSprite
	{
		public bool asked;
		/// <summary>
		/// Records that the question was asked; the test checks only the call, not what the enemy
		/// does after the false answer.
		/// </summary>
		public override bool CanReceivedAttack() { asked = true; return false; }
	}

	[Fact]
	public void EnemyAttacksTargetAtAnyPosition()
	{
		EngineHost.Reset();
		var enemy = new GameObject("enemy").AddComponent<SpineEnemySprite>();
		var target = new GameObject("player").AddComponent<Target>();
		target.SetPlayerData(new PlayerData { PositionNumber = 2 });
		enemy.SetTargetPlayer(target);
		enemy.PlayNormalAttack();
		Assert.True(target.asked);
		EngineHost.Reset();
	}

	[Fact]
	public void FacePartWithIdZeroIsKept()
	{
		var info = new AvatarEquipmentInfo();
		var part = new AvatarEquipmentInfo.PartsInfo(AvatarEquipmentInfo.Category.Eye, PlayerData.PlayerSex.Man, "e1");
		info.AddCategoryPartsFace(part, 2, AvatarEquipmentInfo.Category.None, string.Empty);
		Assert.Same(part, info.GetCategoryParts(AvatarEquipmentInfo.Category.Eye));
		Assert.Null(info.GetCategoryParts(AvatarEquipmentInfo.Category.None));
	}

	[Fact]
	public void ParseSkipsEntryWithoutType()
	{
		var info = new AvatarEquipmentInfo();
		info.Parse(PlayerData.PlayerSex.Man, new Dictionary<string, object> { { "0", new Dictionary<string, object> { { "id", 5L } } } });
		Assert.Empty(info.GetPartsTable());
	}
}
