/*
 * Follows a run from launch: starting on the saved track and car, steering by drag, tap, key and
 * button, the first pickup, cash and missed pickups, the boost, and the travel pickups that open
 * the way to the next track. Tests write preferences or Persistence values directly and then
 * relaunch with Start or call Game methods, to see the values the game reads back.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 1 to 4, 7 and 9: a run from the launch, steering, pickups, boost and travel.</summary>
public class RunTests : Play
{
	[Fact]
	public void LaunchStartsARunOnTheSavedTrackWithTheSavedCar()
	{
		Assert.Equal(GameStates.Play, GameState.GetCurrentState());
		Assert.True(Persistence.IsThingUnlocked("taxi") && Persistence.IsThingUnlocked("track1"));
		Assert.Equal(1, Persistence.SessionCount);
		Assert.Contains("[analytics] sessionStart", Output);
		Assert.Contains("[ads] started", Output);
		// A fresh preferences file starts with a stash of 50, shown on CashFg.
		Assert.Equal("50", Find<Text>("CashFg").text);

		PlayerPrefs.SetString("track name", "track3");
		PlayerPrefs.SetString("car name", "truck");
		// The relaunch reads the written names: track3 is index 2, and the truck is shown though
		// it was never bought.
		Start();
		Assert.Equal(2, Persistence.SessionCount);
		Assert.Equal(2, Game.trackIndex);
		Assert.True(Shown("Track3") && !Shown("Track1"));
		Assert.True(Shown("Truck") && !Shown("Taxi"));
	}

	[Fact]
	public void SteeringMovesOneLanePerStepAndAFlippedCameraSwapsSides()
	{
		// Dragging 140 pixels left from the centre moves one lane, from 0.75 to 0.5, and starts a
		// screech.
		Run("press 960 540", "move 820 540");
		Assert.Equal(0.5f, Game.car.lanePhaseTarget);
		Assert.True(Game.sound.screechAccumulator > 0);
		// Twenty frames later, a second 140-pixel move without a release steps one more lane, to
		// 0.25.
		Run("frames 20", "move 680 540");
		Assert.Equal(0.25f, Game.car.lanePhaseTarget);
		Run("release", "click RightTrackButton");
		Assert.Equal(0.5f, Game.car.lanePhaseTarget);

		// In Tap mode a press in the left half goes one lane in, the Right key one lane out; with the
		// camera flipped the sides swap.
		Run("click PauseButton", "click ControlsButton", "click PauseButton", "key RightArrow");
		float lane = Game.car.lanePhaseTarget;
		Run("press 300 500", "release");
		Assert.Equal(lane - 0.25f, Game.car.lanePhaseTarget);
		Run("key RightArrow");
		Assert.Equal(lane, Game.car.lanePhaseTarget);
		Run("click PauseButton", "click FlipToggle", "click PauseButton", "key RightArrow", "key RightArrow");
		lane = Game.car.lanePhaseTarget;
		Run("press 300 500", "release");
		Assert.Equal(lane + 0.25f, Game.car.lanePhaseTarget);
	}

	[Fact]
	public void TheFirstPickupWaitsInTheMiddleLaneAndStartsTheRun()
	{
		// Three hundred frames without steering leave the first pickup untaken in lane 0.5.
		Run("frames 300");
		Assert.False(Game.tookFirstPickup);
		Assert.True(Game.pickupManager.IsPickupAvailable());
		Assert.Equal(0.5f, Lane(Engine.Find("Cash").transform), 2);
		Assert.True(Game.sound.recordNoise.isPlaying && Shown("Guide"));

		Run("click LeftTrackButton");
		Assert.True(Frames(() => Game.tookFirstPickup));
		// Taking it leaves the car exactly in lane 0.5 and starts the music.
		Assert.Equal(0.5f, Game.car.lanePhase);
		Assert.False(Game.sound.recordNoise.isPlaying);
		Assert.True(Game.music.isPlaying);
		Assert.False(Shown("Guide"));
		Run("frames 30");
		Assert.True(Game.gameTime > 0.4f);
		Assert.Equal("00 00 1 00", Find<TextMesh>("Timer").text);
	}

	[Fact]
	public void CashAddsToStashAndScoreAndAMissedPickupStaysOnlyWhileItsMissesAllow()
	{
		TakeFirstPickup();
		// The stash of 50 plus 5 from the first cash gives 55.
		Assert.Equal(55, Persistence.StashedCash);
		Assert.Equal("5 $", Game.GetScoreString());
		Run("frames 120");
		Assert.Equal("55", Find<Text>("CashFg").text);

		// Half a lap on a new pickup comes; unclaimed, it stays for as many laps as its type's number,
		// then another comes.
		float Progress() => Game.car.courseProgress;
		Assert.True(Frames(() => Progress() > 0.5f));
		Assert.True(Game.pickupManager.IsPickupAvailable());
		// With a type worth 2, misses reads 1, then 2, then 0 on the third lap past 0.5: lap % 3.
		int misses = (int)Game.pickupManager.GetCurrentPickupType();
		for (int lap = 1; lap <= misses + 1; lap++)
		{
			Assert.True(Drive(() => Progress() > 0.5f + lap, takePickups: false));
			Assert.Equal(lap % (misses + 1), Game.pickupManager.misses);
		}
	}

	[Fact]
	public void BoostSpendsItsCostWhileCashCoversItAndNotAfterGameOver()
	{
		Run("click ActionButton", "frames 5");
		// One boost costs 1, so 50 becomes 49.
		Assert.Equal(49, Persistence.StashedCash);
		Assert.True(Game.car.speedBoost > 1);

		Run("click PauseButton", "click ControlsButton", "click PauseButton", "frames 30", "key UpArrow");
		Assert.Equal(48, Persistence.StashedCash);

		Persistence.StashedCash = 0;
		Run("frames 30", "key UpArrow");
		// With an empty stash, the Up key spends nothing and the stash stays 0.
		Assert.Equal(0, Persistence.StashedCash);
		Persistence.StashedCash = 10;
		Game.GameOver();
		Run("key UpArrow");
		// After GameOver, the key spends nothing of the 10.
		Assert.Equal(10, Persistence.StashedCash);
	}

	[Fact]
	public void TravelPickupsOpenTheExitThatLeadsToTheNextTrack()
	{
		Assert.True(Drive(() => Game.tracks[0].IsComplete()));
		Assert.True(Shown("Mascot1") && Shown("Exit"));
		Assert.True(Game.sound.boarding.GetComponent<AudioSource>().isPlaying);
		// Up to 1000 more steps of driving must reach track index 1, unlocking and announcing
		// track2.
		Assert.True(Drive(() => Game.trackIndex == 1, 1000));
		Assert.True(Persistence.IsThingUnlocked("track2"));
		Assert.Contains("[analytics] unlockTrack name=track2", Output);
		Assert.Equal(1, Game.arenaTeleportCount);
		Assert.True(Game.sound.teleport.GetComponent<AudioSource>().isPlaying);
	}
}
