using UnityEngine;
using Xunit;

// The rules the game rests on, through the project's own classes under the stand-in's loop.
public class RulesTests
{
	public RulesTests() { UnityHost.Reset(); }

	[Fact]
	public void HealthArmourPenetrationMinimumDamageDeathAndCap()
	{
		// Worked values: 10 - (5 - 3) = 8, then 8 - (5 - 1) = 4, then a 1 damage hit against
		// armour 3 still costs 1, leaving 3.
		Health h = new Health(10, 3);
		Assert.False(h.DealDamage(5));          // armour 3 takes 3 off
		Assert.Equal(8, h.GetHP());
		Assert.False(h.DealDamage(5, 2));       // penetration 2 leaves armour 1
		Assert.Equal(4, h.GetHP());
		Assert.False(h.DealDamage(1));          // never less than 1
		Assert.Equal(3, h.GetHP());
		h.AddHP(50);                            // capped at the initial HP
		Assert.Equal(10, h.GetHP());
		// Penetration 10 removes all 3 armour. The 40 damage overshoots, but HP stops at 0.
		Assert.True(h.DealDamage(40, 10));      // death at 0, not below
		Assert.Equal(0, h.GetHP());
	}

	[Fact]
	public void PhasesSetPhaseAndStepClockUnderTheLoop()
	{
		// The phase clock runs off this component while the host steps.
		new GameObject("Phases").AddComponent<Phases>();
		Phases.SetPhase(Phases.PHASE_PLAY, 2f);
		Assert.Equal(0f, Phases.phaseStep);
		for (int i = 0; i < 10; i++) UnityHost.Step(0.1f);
		// After 1 s of a 2 s phase, phaseStep is about 0.5. The range allows for float drift in
		// the stepping.
		Assert.InRange(Phases.phaseStep, 0.45f, 0.55f);
		Assert.False(Phases.phaseOver);
		for (int i = 0; i < 20; i++) UnityHost.Step(0.1f);
		Assert.True(Phases.phaseOver);
		// After 3 s of a 2 s phase, phaseFreeStep is 3 / 2 = 1.5. Unlike phaseOver, it keeps
		// counting past the end.
		Assert.InRange(Phases.phaseFreeStep, 1.45f, 1.55f);
	}
}
