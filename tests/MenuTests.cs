/*
 * Checks the pause panel, the menu's car grid and level selector, the settings toggles, what
 * survives a restart, and the car and track carousels, by clicking named objects and pressing
 * screen points through Program.Run. ToMenu takes a running game to the main menu: ten frames,
 * pause, eject, then thirty frames. Start() between steps relaunches on the same preferences file,
 * so the asserts after it show what Persistence reads back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>Jobs 11 to 16: pause, the car grid, the level choice, settings, persistence, carousels.</summary>
public class MenuTests : Play
{
	static void ToMenu() => Run("frames 10", "click PauseButton", "click EjectButton", "frames 30");

	[Fact]
	public void PauseFreezesTheRunRetryRestartsItAndEjectGoesToTheMenu()
	{
		// The pause label reads "\n||" in play and "\n=" while paused.
		Assert.Equal("\n||", Find<Text>("PauseText").text);
		TakeFirstPickup();
		Assert.True(Drive(() => Game.ghosts.Count > 0, takePickups: false));
		Run("click PauseButton");
		float progress = Game.car.courseProgress;
		Run("frames 30");
		Assert.Equal(GameStates.Pause, GameState.GetCurrentState());
		Assert.Equal(progress, Game.car.courseProgress);
		Assert.Equal("\n=", Find<Text>("PauseText").text);
		Assert.True(Shown("SettingsPanel"));
		Assert.Equal(3000, Game.music.GetComponent<AudioHighPassFilter>().cutoffFrequency);
		Run("click PauseButton");
		Assert.Equal("\n||", Find<Text>("PauseText").text);
		Assert.Equal(GameStates.Play, GameState.GetCurrentState());

		int games = Persistence.GameCount;
		Run("click PauseButton", "click RetryButton");
		Assert.Equal(GameStates.Play, GameState.GetCurrentState());
		// Retry keeps the state Play but clears paused, the first pickup and every cop, and counts
		// one more game.
		Assert.False(Game.paused || Game.tookFirstPickup);
		Assert.Empty(Game.ghosts);
		Assert.Equal(games + 1, Persistence.GameCount);
		TakeFirstPickup();
		Assert.True(Drive(() => Game.ghosts.Count > 0 && Game.ghosts[0].running, takePickups: false));

		Run("click PauseButton", "click EjectButton");
		Assert.Equal(GameStates.MainMenu, GameState.GetCurrentState());
		Assert.False(Game.paused);
	}

	[Fact]
	public void TheGridSelectsACarBuysItWhenTheStashCoversItAndPlaysAnOwnedOne()
	{
		ToMenu();
		Run("click VanTile");
		Assert.Equal("$40", Find<TextMesh>("BuyPrice").text);
		Assert.True(Shown("BuyPossible") && !Shown("BuyImpossible"));
		Run("click VanTile");
		// The stash starts at 50, so buying the van for 40 leaves 10.
		Assert.Equal(10, Persistence.StashedCash);
		Assert.True(Persistence.IsThingUnlocked("van") && Game.sound.carUnlock.isPlaying);
		Assert.Contains("[analytics] unlockCar name=van price=40 remainingStash=10", Output);

		Run("click TruckTile");
		Assert.Equal("$1000", Find<TextMesh>("BuyPrice").text);
		Assert.True(Shown("BuyImpossible"));
		Run("click TruckTile");
		// 1000 is more than the 10 left, so the second click buys nothing.
		Assert.Equal(10, Persistence.StashedCash);
		Assert.False(Persistence.IsThingUnlocked("truck"));

		// The van is now owned: one click selects it, the next plays it and saves it as the
		// current car.
		Run("click VanTile", "click VanTile");
		Assert.Equal(GameStates.Play, GameState.GetCurrentState());
		Assert.Contains("Play with Van", Output);
		Assert.Equal("van", Persistence.CurrentCarID);
	}

	[Fact]
	public void AfterARestartTheActionButtonPlaysTheSavedCar()
	{
		ToMenu();
		// Select, buy, play; the relaunch then starts on the van, and the menu's action button
		// plays it again.
		Run("click VanTile", "click VanTile", "click VanTile");
		Start();
		ToMenu();
		Run("click ActionButton");
		Assert.Equal(GameStates.Play, GameState.GetCurrentState());
		// Output keeps the prints of both launches, so "Play with Van" must appear twice.
		Assert.Equal(2, Output.Split("Play with Van").Length - 1);
		Assert.Equal("van", Persistence.CurrentCarID);
	}

	[Fact]
	public void LevelsCycleWithWrapAndOnlyAnUnlockedOnePlays()
	{
		ToMenu();
		Assert.Equal("LEVEL  1", Find<TextMesh>("LevelLabel").text);
		Run("click NextTrack");
		Assert.Equal("LEVEL 2", Find<TextMesh>("LevelLabel").text);
		// Level 2 is locked here: the TV camera turns grey and to 350 degrees, and the action
		// button plays nothing and returns to level 1.
		Assert.True(Find<Grayscale>("TVCamera").enabled);
		Assert.Equal(350, Engine.Find("TVCamera").transform.localEulerAngles.y, 2);
		Run("click ActionButton");
		Assert.Equal(GameStates.MainMenu, GameState.GetCurrentState());
		Assert.Equal("LEVEL  1", Find<TextMesh>("LevelLabel").text);
		Assert.False(Find<Grayscale>("TVCamera").enabled);

		// Previous from level 1 wraps to 3, and next from 3 wraps to 1; only level 1 then plays on
		// a TV click.
		Run("click PrevTrack");
		Assert.Equal("LEVEL 3", Find<TextMesh>("LevelLabel").text);
		Run("click TVScreen");
		Assert.Equal(GameStates.MainMenu, GameState.GetCurrentState());
		Run("click NextTrack", "click TVScreen");
		Assert.Equal(GameStates.Play, GameState.GetCurrentState());
		Assert.Equal(0, Game.trackIndex);
	}

	[Fact]
	public void SettingsCycleControlsFlipTheCameraMuteSoundsAndMusicAndAreSaved()
	{
		TakeFirstPickup();
		// Each toggle click flips its toggle once; one Controls click turns Swipe into Tap.
		Run("click PauseButton", "click ControlsButton", "click FlipToggle", "click SoundToggle", "click MusicToggle");
		Assert.Equal("Tap", Find<Text>("ControlsText").text);
		Run("click PauseButton", "frames 5");
		Assert.True(Game.tapControls && !Game.swipeControls);
		Assert.True(Game.flipped && Engine.Find("MainCamera").transform.localPosition.x < 0);
		Assert.All(Game.sound.GetComponentsInChildren<AudioSource>(), s => Assert.True(s.mute));
		Assert.True(Game.music.mute);
		Assert.Equal(ControlTypes.Tap, Persistence.ControlType);
		Assert.True(Persistence.IsCameraFlipped && !Persistence.IsSoundOn && !Persistence.IsMusicOn);
		Run("click PauseButton", "click ControlsButton");
		Assert.Equal("Swipe", Find<Text>("ControlsText").text);
	}

	[Fact]
	public void StashScoreUnlocksChoicesSettingsAndCountsSurviveARestart()
	{
		TakeFirstPickup();
		// Two more lanes left end the run in game over, as in the saw test in CopTests; the taps
		// and clicks after it reach the menu and select, buy and play the van.
		Run("click LeftTrackButton", "click LeftTrackButton");
		Assert.True(Frames(() => Game.gameOver));
		Run("frames 60", "press 960 540", "release", "frames 30", "click VanTile", "click VanTile", "click VanTile");
		Run("click PauseButton", "click FlipToggle", "click ControlsButton", "click SoundToggle", "click MusicToggle", "click PauseButton");
		int games = Persistence.GameCount;

		Start();
		// 55 after the first pickup's 5, less 40 for the van, leaves 15, read back from the file
		// after the relaunch.
		Assert.Equal(15, Persistence.StashedCash);
		Assert.Equal(5, Game.highscore);
		Assert.True(Persistence.IsThingUnlocked("van"));
		Assert.True(Shown("Van") && Game.trackIndex == 0);
		Run("click PauseButton");
		Assert.Equal("Tap", Find<Text>("ControlsText").text);
		Assert.True(Find<Toggle>("FlipToggle").isOn && !Find<Toggle>("SoundToggle").isOn && !Find<Toggle>("MusicToggle").isOn);
		Assert.Equal(2, Persistence.SessionCount);
		Assert.Equal(games + 1, Persistence.GameCount);
	}

	[Fact]
	public void CarouselsSelectByCardDragOrButtonsClampedAtTheEnds()
	{
		ToMenu();
		CharacterCarousel cars = Game.carCrousel;
		Run("click VanCard");
		Assert.Equal("40 $", Find<Text>("CarPrice").text);
		// The stash of 50 covers the van's 40, so buy is enabled; it does not cover the truck's
		// 1000.
		Assert.True(Shown("CarLocked") && Find<Button>("CarBuy").interactable);
		Run("click CarNext");
		Assert.Equal("1000 $", Find<Text>("CarPrice").text);
		Assert.False(Find<Button>("CarBuy").interactable);
		// A 200-pixel drag left at the last card keeps index 2 and hides CarNext; a drag right
		// goes back to 1.
		Run("press 1000 300", "move 800 300", "release");
		Assert.Equal(2, cars.currentCharacterIndex);
		Assert.False(Shown("CarNext"));
		Run("press 800 300", "move 1000 300", "release");
		Assert.Equal(1, cars.currentCharacterIndex);

		Run("click TrackNext");
		Assert.Equal("100 $", Find<Text>("TrackPrice").text);
		Assert.True(Shown("TrackLocked"));
		Run("click TrackPrev");
		Assert.Equal("0 $", Find<Text>("TrackPrice").text);
		Assert.False(Shown("TrackLocked"));
		// After one frame, the previous-track arrow is hidden at the first track.
		Run("frames 1");
		Assert.False(Shown("TrackPrev"));
	}
}
