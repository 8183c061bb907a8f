/*
 * Calls the game's rule methods directly to pin their edge cases: buying with UnlockThing, which
 * interface elements each state shows, the timer's padding, which pickups may spawn, lane limits,
 * the action button's fallback, and switching car models. Most tests set fields on Game or
 * Persistence straight away and read back one value, starting from the fresh scene Play builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on, and their edge cases.</summary>
public class RulesTests : Play
{
	[Fact]
	public void UnlockThingRefusesAThingAlreadyUnlockedOrTooDear()
	{
		// The taxi is refused as already unlocked even at price 0, and the truck as dearer than
		// the stash of 50; the van at 40 is bought, leaving 10.
		Assert.False(Persistence.UnlockThing("taxi", 0, false));
		Assert.False(Persistence.UnlockThing("truck", 1000, false));
		Assert.True(Persistence.UnlockThing("van", 40, false));
		Assert.Equal(10, Persistence.StashedCash);
		Assert.True(Persistence.IsThingUnlocked("van"));
	}

	/// <summary>
	/// Each row gives a state, its blind size and the elements it shows, in enum order.
	/// </summary>
	[Theory]
	[InlineData(GameStates.Play, 0, "Stash PauseButton Fog")]
	[InlineData(GameStates.Pause, 0, "Stash PauseButton SettingsPanel Blinds ScratchEffect Fog")]
	[InlineData(GameStates.GameOver, 0.4f, "Blinds ScratchEffect Darkness Fog")]
	[InlineData(GameStates.RetryEjectPanel, 0, "Stash SettingsPanel RetryPanel ScratchEffect Fog")]
	[InlineData(GameStates.MainMenu, 1, "Stash SettingsPanel Blinds Carousel ScratchEffect Darkness")]
	public void EachStateShowsItsOwnInterface(GameStates state, float blinds, string shown)
	{
		GameState.GoTo(state);
		// ActionButton and COUNT are left out of every comparison.
		IEnumerable<InterfaceElement> elements = Enum.GetValues<InterfaceElement>().Where(e => e != InterfaceElement.ActionButton && e != InterfaceElement.COUNT);
		Assert.Equal(shown, string.Join(" ", elements.Where(GameState.ShouldShow)));
		Assert.Equal(blinds, GameState.GetBlindSize());
	}

	[Fact]
	public void TheTimerPadsEachCountAndGivesEveryOneALeadingSpace()
	{
		Game.gameTime = 104.2f;
		Game.tookFirstPickup = true;
		Game.car.courseProgress = 12.5f;
		Assert.True(Game.scoreDisplay.SetTimerText());
		// 104.2 seconds shows as 105 and progress 12.5 as 12; a second call with nothing changed
		// returns false.
		Assert.Equal("00  105  12", Find<TextMesh>("Timer").text);
		Assert.False(Game.scoreDisplay.SetTimerText());
	}

	[Fact]
	public void PickupsComeOnlyWhenTheirConditionsHoldAndTravelOnlyWhileTheTrackNeedsIt()
	{
		string Spawned()
		{
			// Collects the distinct names, sorted, of a hundred spawned pickups.
			SortedSet<string> names = new SortedSet<string>();
			for (int i = 0; i < 100; i++)
			{
				Game.pickupManager.SpawnNewPickup();
				names.Add(Game.pickupManager.pickups[Game.pickupManager.currentPickupIndex].name);
			}
			return string.Join(" ", names);
		}
		Assert.Equal("Cash", Spawned());
		Game.ghostsSpawned = 1;
		Game.arenaLaps = 1;
		// A spawned cop and one arena lap let the rocket and the suitcase come; marking track 0's
		// first item as obtained stops the suitcase.
		Assert.Equal("Cash RocketPickup Suitcase", Spawned());
		Game.tracks[0].itemWasObtained[0] = true;
		Assert.Equal("Cash RocketPickup", Spawned());
	}

	[Fact]
	public void ALaneChangeStopsAtTheEdgeLanesWithoutAScreech()
	{
		Run("click RightTrackButton", "frames 60");
		Assert.Equal(1f, Game.car.lanePhaseTarget);
		Assert.Equal(0, Game.sound.screechAccumulator);
		Run("click RightTrackButton");
		Assert.Equal(1f, Game.car.lanePhaseTarget);
		Assert.Equal(0, Game.sound.screechAccumulator);
		// From lane 1, the fifth left click is refused at 0, so the previous target stays 0.25.
		Run("click LeftTrackButton", "click LeftTrackButton", "click LeftTrackButton", "click LeftTrackButton", "click LeftTrackButton");
		Assert.Equal(0f, Game.car.lanePhaseTarget);
		Assert.Equal(0.25f, Game.car.previousLanePhaseTarget);
	}

	[Fact]
	public void TheActionButtonFallsBackToTheSavedCarWhenTheChosenOneIsLocked()
	{
		Run("frames 10", "click PauseButton", "click EjectButton", "frames 30", "click TruckTile");
		Assert.True(Shown("ActionRetryDisabled"));
		Run("click ActionButton");
		Assert.Equal(GameStates.MainMenu, GameState.GetCurrentState());
		// The locked truck is not played; the selection falls back to car 0.
		Assert.Equal(0, GUIController.instance.currentCarIndex);
		Assert.True(GUIController.instance.cars[0].selected && !GUIController.instance.cars[2].selected);
		Assert.True(Shown("ActionRetryEnabled"));
	}

	[Fact]
	public void ANewModelWithoutAnIndexIsAnotherOneAndAnUnknownVariationIsTheFirst()
	{
		Car car = Game.car;
		for (int i = 0; i < 10; i++)
		{
			int before = car.carModelIndex;
			car.SwitchModel();
			Assert.NotEqual(before, car.carModelIndex);
			Assert.Equal(new[] { car.carModels[car.carModelIndex] }, car.carModels.Where(m => m.activeSelf));
			Assert.Same(car.carVariation.itemHolder, car.carriedItemsPivot.parent);
		}
		// Given the car's own CarVariation component, SwitchModel settles on index 0.
		car.SwitchModel(car.GetComponent<CarVariation>());
		Assert.Equal(0, car.carModelIndex);
	}
}
