/*
 * Drives the HUD and main-menu widgets from the shared GameState and from stored settings. Awake
 * publishes the singleton, Start loads the stored control type, camera flip, sound and music into
 * the UI, and Update then toggles panels each frame by GameState.ShouldShow and copies the control
 * type and the music and flip toggles into the Game. Button handlers change game state, write
 * settings back to Persistence and play a click. In the main menu the action button starts a run
 * only when both the selected car and track are unlocked, otherwise it restores the last stored
 * choices.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class GUIController : MonoBehaviour
{
	private Game game;

	public static GUIController instance;
	
	public GameObject turboButton;
	public Text cashTextBg;
	public Text cashTextFg;
	
	public Text pauseButtonText;
	
	// Settings panel:
	public GameObject settingsPanel;
	public GameObject retryPanel;
	public Text controlsButtonText;
	/// <summary>
	/// Held here and copied every frame by Update into game.swipeControls and game.tapControls.
	/// </summary>
	private ControlTypes controlType;
	public Toggle flipToggle;
	public Toggle soundToggle;	
	public Toggle musicToggle;
	
	// Main menu:
	[HeaderAttribute("Main menu")]
	public GameObject mainMenu;
	public GameObject mainCamera;
	public TrackSelectionManager trackSelectionManager;
	public Grayscale tvCameraGrayscale;
	public GameObject actionButtonRetryGroup;
	public GameObject actionButtonRetryEnabled;
	public GameObject actionButtonRetryDisabled;
	
	public GameObject actionButtonTurbo;

	public MenuGridManager menuGridManager;
	public MenuGridCar[] cars;
	/// <summary>
	/// Must be a valid index into cars, since several handlers read cars[currentCarIndex] directly.
	/// </summary>
	public int currentCarIndex = 0;

	void Awake() {
		instance = this;
	}
	
	void Start ()
	{
		// Update dereferences game, so this assignment must run first; Unity calls Start before
		// the first Update.
		game = Game.instance;

		controlType = Persistence.ControlType;
		controlsButtonText.text = controlType.ToString();

		flipToggle.isOn = Persistence.IsCameraFlipped;

		soundToggle.isOn = Persistence.IsSoundOn;
		musicToggle.isOn = Persistence.IsMusicOn;
	}

	void Update() {
		cashTextBg.gameObject.SetActive(GameState.ShouldShow(InterfaceElement.Stash));
		cashTextFg.gameObject.SetActive(GameState.ShouldShow(InterfaceElement.Stash));

		pauseButtonText.transform.parent.gameObject.SetActive(GameState.ShouldShow(InterfaceElement.PauseButton));

		settingsPanel.SetActive(GameState.ShouldShow(InterfaceElement.SettingsPanel));

		bool showMainMenu = GameState.ShouldShow(InterfaceElement.Carousel);
		// The frameCount test keeps the main menu active for the first four frames whatever the
		// state.
		mainMenu.SetActive(showMainMenu || Time.frameCount<4);
		mainCamera.SetActive(!showMainMenu);

		game.swipeControls = (controlType == ControlTypes.Swipe);
		game.tapControls = (controlType == ControlTypes.Tap);

		game.music.mute = !musicToggle.isOn;
		game.menuMusic.mute = !musicToggle.isOn;

		game.flipped = flipToggle.isOn;

		turboButton.SetActive(GameState.ShouldShow(InterfaceElement.ActionButton));
		actionButtonTurbo.SetActive(GameState.GetCurrentState()==GameStates.Play);
		actionButtonRetryGroup.SetActive(GameState.GetCurrentState()==GameStates.MainMenu);

		// The text grows with the gap still to animate: a gap of 10 gives 1.3, a gap of 20 gives
		// 1.6, clamped to 1.5. The 0.5 floor is never reached, because the value is at least 1.
		float scaleAmount = Mathf.Clamp( 1f + 0.03f * Mathf.Abs( game.lerpedCashTarget - game.lerpedCash ),0.5f,1.5f );
		cashTextFg.transform.localScale = Vector3.one * scaleAmount;
	}

	public void UpdateCashText(int cash=-1)
	{
		// A negative argument, including the default, means the stored cash is shown instead; 0 is
		// shown as is.
		if(cash<0) cash = Persistence.StashedCash;
		string cashString = cash+string.Empty;
		cashTextFg.text = cashString;
	}

	public void UpdateActionButtonAppearance()
	{
		// The choice counts as valid only when the car is unlocked and the grayscale effect is
		// off.
		bool choiceIsValid = cars[currentCarIndex].unlocked && !tvCameraGrayscale.enabled;

		actionButtonRetryEnabled.SetActive(choiceIsValid);
		actionButtonRetryDisabled.SetActive(!choiceIsValid);
	}

	public void TapPauseButton ()
	{
		Game.instance.paused = !Game.instance.paused;
		GameState.GoTo(Game.instance.paused?GameStates.Pause:GameStates.Play);
		UpdatePauseButtonAppearance();

		game.sound.click.Play();
	}
	public void UpdatePauseButtonAppearance () {
		pauseButtonText.text = Game.instance.paused?"\n=":"\n||";
	}
	
	public void TapLeftTrack () {
		// When flipped, the left and right track taps swap the direction passed to SwitchLane.
		game.SwitchLane (game.flipped);
	}
	public void TapRightTrack () {
		game.SwitchLane(!game.flipped);
	}
	public void TapBrake () {
	}

	public void TapActionButton(bool click=true)
	{
		if(GameState.GetCurrentState()==GameStates.MainMenu)
		{
			bool carUnlocked = cars[currentCarIndex].unlocked;
			bool trackUnlocked = Persistence.IsThingUnlocked(game.tracks[game.trackIndex].trackID);

			if(carUnlocked && trackUnlocked)
			{
				Play();
			}
			// SELECTION MADE AN INVALID CHOICE? RESET TO A PREVIOUSLY WORKING ONE!
			else
			{
				if(!trackUnlocked)
				{
					// Falls back to the stored track, then refreshes its model and GUI so that
					// both match the index.
					game.trackIndex = Persistence.CurrentTrackIndex;
					trackSelectionManager.UpdateTrackModel();
					trackSelectionManager.UpdateTrackGUI();
				}
				if(!carUnlocked)
				{
					// Marks only the stored car as selected in the grid.
					int previousUnlockedCarIndex = Persistence.CurrentCarIndex;
					for(int i=0; i<cars.Length; ++i)
						cars[i].selected = (i==previousUnlockedCarIndex);

					menuGridManager.shouldShowBuyLabel = false;
					currentCarIndex = previousUnlockedCarIndex;
				}

				UpdateActionButtonAppearance();
			}

			// Callers pass click=false to run the same logic silently.
			if(click)
				game.sound.click.Play();

		}
		else
		{
			// Outside the main menu the same button boosts.
			game.Boost();
		}
	}

	public void TapRewind()
	{
		game.rewindBudget = 10;
	}

	public void Play()
	{
		// The car and track are stored before the restart, so the stored choices serve as the
		// fallback for later invalid selections.
		Persistence.CurrentCarIndex = currentCarIndex;
		game.car.SwitchModel(currentCarIndex);

		Persistence.CurrentTrackIndex = game.trackIndex;
		game.SetCurrentTrack(game.trackIndex);
		game.Restart(true,true);
		
		print("Play with "+cars[currentCarIndex].actualCar.name+" ( "+ cars[currentCarIndex].actualCar.characterID+" ) ");
	}

	public void TapBuy()
	{
	}

	public void TapRetry()
	{
		// Unpausing through TapPauseButton keeps the state and the label in step, and it plays its
		// own click as well.
		if(game.paused)
			TapPauseButton();

		game.Restart(true,true);

		game.sound.click.Play();
	}
	
	public void TapEject()
	{
		if(game.paused)
			TapPauseButton();

		GameState.GoTo(GameStates.MainMenu);
		
		game.sound.click.Play();
	}

	public void TapControls ()
	{
		// Cycles through the control types before COUNT, which is never reached from here.
		controlType = (ControlTypes) (((int)controlType+1)%(int)ControlTypes.COUNT);
		controlsButtonText.text = controlType.ToString();
		
		Persistence.ControlType = controlType;

		game.sound.click.Play();
	}
	
	public void TapFlip ()
	{
		// The toggle has already changed; Update applies it to game.flipped on the next frame.
		Persistence.IsCameraFlipped = flipToggle.isOn;
		game.sound.click.Play();
	}
	public void TapSound ()
	{
		// Only stored here; Update applies no sound setting.
		Persistence.IsSoundOn = soundToggle.isOn;

		game.sound.click.Play();
	}
	
	public void TapMusic()
	{
		Persistence.IsMusicOn = musicToggle.isOn;

		game.sound.click.Play();
	}
}
