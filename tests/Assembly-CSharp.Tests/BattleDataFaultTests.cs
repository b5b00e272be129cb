using Belredor.Data;
using Xunit;

public class BattleDataFaultTests
{
	[Fact]
	public void NewPlayerStartsAlive()
	{
		Assert.False(new PlayerData().IsDead());
	}

	[Fact]
	public void MemberSlotsAfterOwnPositionAreInitialised()
	{
		// Slots are made in position order, so the first member at 100 by position wins.
		PlayerData p = new PlayerData();
		p.SetMemberInfo(0, 3);
		p.AddMemberSynchronized(2, 100);
		p.AddMemberSynchronized(1, 100);
		Assert.Equal(1, p.GetMemberIndexInMostSynchronized());
	}

	[Fact]
	public void GuardianWaitsForBurstImage()
	{
		var g = new PlayerSkillInfo.GuardianResource();
		g.OnDoneStandingResource(true, null);
		Assert.False(g.IsDone());
		g.OnDoneBurstResource(true, null);
		Assert.True(g.IsDone());
	}
}
