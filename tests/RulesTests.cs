using Xunit;

public class RulesTests : Play
{
	[Fact]
	public void UnlockThingRefusesAThingAlreadyUnlockedOrTooDear()
	{
		Assert.False(Persistence.UnlockThing("taxi", 0, false));
		Assert.False(Persistence.UnlockThing("truck", 1000, false));
		Assert.True(Persistence.UnlockThing("van", 40, false));
		Assert.Equal(10, Persistence.StashedCash);
		Assert.True(Persistence.IsThingUnlocked("van"));
	}
}
