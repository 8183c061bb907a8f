/*
 * Checks the cops through the Play helpers: a cop appearing at the lap start and starting a lap
 * later, sparks and slowed time beside one, the saw's damage and game over, the rocket, rewind,
 * and the first cop after every cop is exploded and the run retried. Drive steers out of blocked
 * lanes while frames pass, and Frames only runs frames. Both return whether their condition came,
 * so each wait sits in Assert.True and the asserts after it read the state at that moment.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 5, 6, 8 and 10: cops, crashes, the rocket and rewind.</summary>
public class CopTests : Play
{
	[Fact]
	public void ACopSpawnsAtTheFinishLineAndStartsALapLaterThenTheNewestSpawnsTheNext()
	{
		TakeFirstPickup();
		// With takePickups false, Drive counts the waiting pickup as something to keep off, so the
		// car only dodges until the first cop exists.
		Assert.True(Drive(() => Game.ghosts.Count == 1, takePickups: false));
		Ghost first = Game.ghosts[0];
		Assert.False(first.running);
		// Play.Phase gives 0 at the lap start; a precision of 2 accepts about 0.005 either side.
		Assert.Equal(0, Phase(first.transform), 2);
		// Within three frames a Hole shows while the cop is still small, between 0.001 and half
		// the car's scale.
		Assert.True(Frames(() => Shown("Hole"), 3));
		Assert.InRange(first.transform.localScale.x, 0.001f, Game.car.scale / 2);
		Run("frames 40");
		Assert.Equal(Game.car.scale, first.transform.localScale.x);
		Assert.True(first.signalLeft && first.signalRight || Frames(() => first.signalLeft && first.signalRight, 20));
		Assert.Equal(1, Game.laps);

		Assert.True(Drive(() => first.running, takePickups: false));
		Assert.Equal(2, Game.laps);
		Assert.True(Drive(() => Game.ghosts.Count == 2, takePickups: false));
		Ghost second = Game.ghosts[1];
		Assert.False(second.running);
		Assert.Same(first, Game.responsibleGhost);
		Assert.True(Drive(() => second.running, takePickups: false));
		Assert.True(first.running);
		Run("frames 1");
		// One frame after the second cop starts, the timer text begins with 02; the other fields
		// only have to fit the pattern of digits and spaces.
		Assert.Matches("^02 0[ 0-9]{3} 0[ 0-9]{2}$", Find<TextMesh>("Timer").text);
	}

	[Fact]
	public void ACopBesideTheCarThrowsSparksAndSlowsTimeAndOfTwoCopsThatTouchOneWaits()
	{
		Assert.True(Drive(() => Game.car.showLeftSparks || Game.car.showRightSparks));
		Assert.True(Game.car.leftSparks.emission.enabled || Game.car.rightSparks.emission.enabled);
		Assert.True(Frames(() => Time.timeScale == 0.75f, 3));
		// Up to 10000 steps of driving, each a click or a frame, for two cops to touch, one to be
		// told to wait and the hit to be printed.
		Assert.True(Drive(() => Game.ghosts.Exists(g => g.shouldWait > 0), 10000));
		Assert.Matches("GHOST #[0-9]+ hits GHOST #[0-9]+", Output);
	}

	[Fact]
	public void TheSawCostsHalfALifeRegainedSlowlyAndNoneLeftIsGameOver()
	{
		TakeFirstPickup();
		Run("click LeftTrackButton", "click LeftTrackButton");
		Assert.True(Frames(() => Game.car.life < 1));
		Assert.Equal(0.5f, Game.car.life, 2);
		Assert.True(Shown("Smoke"));
		Run("frames 60");
		// Sixty frames after the hit, life is 0.5 + 1/15, about 0.567, to two decimals.
		Assert.Equal(0.5f + 1 / 15f, Game.car.life, 2);

		Assert.True(Frames(() => Game.gameOver));
		Assert.Equal(GameStates.GameOver, GameState.GetCurrentState());
		Assert.True(Shown("Fire") && Shown("Explosion"));
		Assert.True(Game.crashSound.isPlaying && Game.sound.helicopter.isPlaying);
		Assert.Equal(5, PlayerPrefs.GetInt("high score"));
		Assert.Contains("[analytics] gameOver", Output);

		// A tap right after game over is ignored; a tap after 60 more frames reaches the menu.
		Run("press 960 540", "release");
		Assert.Equal(GameStates.GameOver, GameState.GetCurrentState());
		Run("frames 60", "press 960 540", "release");
		Assert.Equal(GameStates.MainMenu, GameState.GetCurrentState());
		Assert.True(Game.menuMusic.isPlaying && !Game.music.isPlaying);
	}

	[Fact]
	public void TheRocketFreezesCopsBlowsUpThoseItTouchesAndReturnsTheCar()
	{
		Assert.True(Drive(() => Game.pickupManager.lastPickedSpecial != null && Game.ghosts.Exists(g => !g.running)));
		Run("frames 1");
		Assert.True(Shown("RocketOnCar") && Shown("RocketHint"));
		float progress = Game.car.courseProgress, lane = Game.car.lanePhaseTarget;
		int cops = Game.ghosts.Count;

		Run("click ActionButton");
		// Each cop's frame index at launch; ten frames later these must be unchanged.
		int[] frames = Game.ghosts.ConvertAll(g => g.frameIndex).ToArray();
		Assert.Equal(Game.GameModes.RocketLauncher, Game.gameMode);
		Assert.True(Shown("Rocket"));
		Ghost target = Game.ghosts.Find(g => !g.running);
		// Each click moves lanePhaseTarget one lane, 0.25, toward the waiting cop's lane.
		while (Game.car.lanePhaseTarget != target.lane)
		{
			Run(Game.car.lanePhaseTarget < target.lane ? "click RightTrackButton" : "click LeftTrackButton");
		}
		Run("frames 10");
		Assert.Equal(frames, Game.ghosts.ConvertAll(g => g.frameIndex).ToArray());
		Assert.False(Shown("ActionButton"));
		Assert.True(Frames(() => Game.gameMode == Game.GameModes.Normal));
		Assert.DoesNotContain(target, Game.ghosts);
		Assert.True(Game.ghosts.Count < cops);
		Assert.False(Shown("Rocket"));
		Assert.InRange(Game.car.courseProgress, progress, progress + 0.02f);
		Assert.Equal(lane, Game.car.lanePhaseTarget);

		// The cop blown up while it waited is started by no one: none stands outside the cops.
		bool Stray() => Engine.Objects.Any(o => o.activeSelf && o.GetComponent<Ghost>() is Ghost g && !Game.ghosts.Contains(g));
		// Driving stops at the first stray or when the count is back to its value before the
		// launch, so a stray is caught as soon as it appears.
		Assert.True(Drive(() => Stray() || Game.ghosts.Count == cops, takePickups: false));
		Assert.False(Stray());
	}

	[Fact]
	public void RewindTakesTheCarAndRunningCopsBackWithTheMusicReversedAndCountsNoLap()
	{
		Run("click RewindButton", "frames 10");
		Assert.Single(Game.recording);

		TakeFirstPickup();
		Assert.True(Drive(() => Game.ghosts.FindAll(g => g.running).Count == 2 && Game.ghosts.Exists(g => !g.running) && Game.car.coursePhase > 0.4f, takePickups: false));
		Ghost cop = Game.ghosts.Find(g => g.running), wreck = Game.ghosts.FindLast(g => g.running), waiting = Game.ghosts.Find(g => !g.running);
		wreck.Crash();
		float progress = Game.car.courseProgress, speed = Game.car.speed, wreckPhase = Phase(wreck.transform);
		int copFrame = cop.frameIndex, laps = Game.laps, cops = Game.ghosts.Count;
		Run("click RewindButton");
		Assert.True(Game.rewinding);
		Assert.True(Game.music.pitch < 0);
		// Rewinding must end within 30 frames, leaving the car where the last recorded frame puts
		// it.
		Assert.True(Frames(() => !Game.rewinding, 30));
		Assert.True(Game.car.courseProgress < progress);
		Game.GhostFrame last = Game.recording[Game.recording.Count - 1];
		Assert.Equal(last.phase, Phase(Game.car.transform), 3);
		Assert.Equal(last.lane, Lane(Game.car.transform), 3);
		Assert.True(cop.frameIndex < copFrame);

		// Two frames on, the rewind has counted no lap, restored the speed, started no waiting
		// cop, removed no cop and left the crashed cop where it was.
		Run("frames 2");
		Assert.Equal(laps, Game.laps);
		Assert.Equal(speed, Game.car.speed);
		Assert.False(waiting.running);
		Assert.Equal(cops, Game.ghosts.Count);
		Assert.Equal(wreckPhase, Phase(wreck.transform), 3);
	}

	[Fact]
	public void ACopTakenBackFromThePoolAfterARetryReplaysFromTheStartAndWaitsAtTheStartLine()
	{
		TakeFirstPickup();
		// Drives until the first cop has replayed over 100 frames and sits within 0.1 of phase
		// 0.5; its phase then is where its replay is cut.
		Assert.True(Drive(() => Game.ghosts.Count > 0 && Game.ghosts[0].frameIndex > 100 && Mathf.Abs(Game.ghosts[0].currentFrame.phase - 0.5f) < 0.1f, takePickups: false));
		float ended = Game.ghosts[0].currentFrame.phase;
		// Goes from the end, so each cop is still visited if Explode takes it out of Game.ghosts.
		for (int i = Game.ghosts.Count - 1; i >= 0; i--)
		{
			Game.ghosts[i].Explode();
		}
		Run("click PauseButton", "click RetryButton");
		TakeFirstPickup();
		Assert.True(Drive(() => Game.ghosts.Count > 0, takePickups: false));
		Run("frames 5");
		// Five frames after it appears, the cop of the retried run is still on frame 0, not where
		// the old replay stopped.
		Assert.Equal(0, Game.ghosts[0].frameIndex);

		// No sparks beside the middle lane where the cop's last replay ended.
		Run("click RightTrackButton");
		Assert.True(Frames(() => Mathf.Abs(Game.car.coursePhase - ended) < 0.005f));
		Assert.False(Game.car.showLeftSparks || Game.car.showRightSparks);
	}
}
