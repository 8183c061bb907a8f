/*
 * Runs a racing game on a ring-shaped track. Each rendered frame it reads touch, mouse and
 * keyboard input; each physics step it advances the car, the police ghosts, the camera and the UI,
 * and it handles crashes, game over and restarts. Once a lap is finished, the player's car is
 * sampled into the shared recording list every step, and ghosts replay that list by frame index,
 * so each ghost retraces the player's earlier path. FixedUpdate chooses between GameUpdate and
 * GameRewind using a rewind budget that counts down by one each step. Restart must run before play
 * (Start calls it), because it seeds the recording with a first frame that the ghost and rewind
 * code index into.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// A single scene instance is published through the static instance field; the static helpers below
/// read its car and lane radii through it, so they need Awake to have run first.
/// </summary>
public class Game : MonoBehaviour
{
	/// <summary>
	/// Screen regions tested by HasTouchEventOccured. Touches split the screen at half or at thirds
	/// of the width, while the mouse uses 0.375 and 0.625 of the width for the third-based regions.
	/// </summary>
	public enum TouchPosition {LeftHalf, RightHalf, LeftThird, MiddleThird, RightThird}

	/// <summary>
	/// Snapshot of the player's car for one physics step; ghosts replay these by index, and
	/// GameRewind restores the car from them.
	/// </summary>
	public struct GhostFrame
	{
		public float timestamp;
		public float lane;
		/// <summary>
		/// Unwrapped course progress, which can be negative or above 1; phase is the same position
		/// wrapped into 0..1.
		/// </summary>
		public float progress;
		public float phase;
		public float turningRotation;
		public float height;
		public float speedBoost;
	}

	private const string gameName = "RACE\nYourself";
	private const int switchInterval = 5;
	/// <summary>
	/// Base upward force for collisions: CarHitsGhost pushes the car with twice this, or half of it
	/// once the game is over.
	/// </summary>
	public const int explosionForce = 5000;

	public bool debug, unlockAll;
	public static Game instance;

	public bool clearHighscoreOnStart;
	public bool invincible;
	public bool rewinding;
	/// <summary>
	/// FixedUpdate lowers this by one before it tests it, so a budget of 3 gives two rewind steps
	/// and then normal play.
	/// </summary>
	public int rewindBudget = 0;
	/// <summary>
	/// GameRewind stops dropping frames once the recording has only max(1, this) frames left.
	/// </summary>
	public int rewindStopFrameIndex = 0;

	public bool keyboardControls = false;
	public bool tapControls = true;
	public bool swipeControls = true;
	public Camera cam;
	public AspectRatioZoom camZoom;
	public NoiseAndScratches camScratches;
	public Grayscale camGrayscale;

	/// <summary>
	/// The camera's yaw at Start; CameraUpdate adds it to the car's yaw, mirrored when flipped.
	/// </summary>
	float cameraStartAngle;
	public float cameraLaneOffset;
	public bool centerCameraHorizontally;

	/// <summary>
	/// When set, mirrors the meaning of left and right, the camera side, the score facing and which
	/// arrow key boosts.
	/// </summary>
	public bool flipped;
	public bool forceFlip;
	public bool flippedStart = false;
	public bool noFx;

	public Car car;
	public Ghost ghostPrefab;
	public List<Ghost> ghosts;
	private Ghost newGhost;
	/// <summary>
	/// Degrees added to the course angle in MoveBody; with 180, phase 0 sits at x = -radius, z = 0.
	/// </summary>
	public float vehicleAngleOffset = 180;
	/// <summary>
	/// Restart puts the car at this progress. GameUpdate wraps it to phase 0.5, so the first lap
	/// mark comes after half a lap.
	/// </summary>
	public float startingPhase = -0.5f;

	[Space(10)]
	public float minLaneRadius = 7, maxLaneRadius = 9;
	/// <summary>
	/// One lane step is 1 / (laneCount - 1), or 0.25 with 5 lanes, so this must be at least 2.
	/// </summary>
	public int laneCount = 5;
	/// <summary>
	/// Height added to the car and to new ghosts after placement, so they start above the track
	/// surface.
	/// </summary>
	public float dropHeight = 1;
	public float rocketSplashRadius = 4;

	public Material ghostMaterial, trashMaterial;

	#region STATE

	//reusable recording
	public List<GhostFrame> recording;

	public bool recordingStarted = false;
	GhostFrame firstFrame;
	/// <summary>
	/// SpawnGhost takes a new ghost's starting lane and progress from the frame at this index;
	/// Restart resets it to 0.
	/// </summary>
	int spawnFrameIndex = 0;

	public bool gameStarted = false;
	/// <summary>
	/// Set by AllowRestart one second after game over; while it is set, GameUpdate keeps forcing
	/// gameStarted on.
	/// </summary>
	private bool canRestart = false;
	public float gameTime;
	public bool paused;
	/// <summary>
	/// HandleInput ignores presses for 0.5 s after this time before leaving the game-over screen.
	/// </summary>
	public float gameOverTimestamp;

	/// <summary>
	/// Lane where a ghost that is not running is parked by MoveGhost.
	/// </summary>
	public float startLanePhase = 0.5f;

	public int ghostsSpawned;
	public int laps, arenaLaps;

	public int score, arenaEarnedAmount, arenaSpentAmount;
	public ScoreDisplay scoreDisplay;
	public int highscore;

	public enum GameModes {
		Normal = 0,
		IceBreaker = 1,
		RocketLauncher = 2,
		FishGrenade = 3,
		DynamitePlunger = 4
	}
	public GameModes gameMode = GameModes.Normal;
	/// <summary>
	/// Measured in course progress, not seconds: GameUpdate subtracts the distance moved each step,
	/// and the mode returns to Normal when it runs out.
	/// </summary>
	public float specialModeRemaining = 0f;
	public GameObject explosionPrefab, poofPrefab;
	public Blitz blitz;
	public Image[] lifeBlinds;
	public Color blindsNormalColor, blindsMenuColor;
	public bool gameOver;

	/// <summary>
	/// Running, uncrashed ghost with the lowest frame index, chosen each step by
	/// DetermineResponsibleGameObject.
	/// </summary>
	public Ghost responsibleGhost;
	public Transform marker;
	public float swipeThresholdFactor = 0.0625f;
	public float swipeSpeedMultiplier = 4f;
	/// <summary>
	/// The screen width is split into 40 swipe units; on a 1600 px wide screen one unit is 40 px.
	/// </summary>
	int xSwipeSteps = 40, ySwipeSteps = 10;

	#endregion

	#region PLAYER SETTINGS
	public float minZoom, maxZoom;

	[Header("SWIPE CONTROLS")]
	public float swipeThreshold = 1f;

	public float twitchThreshold = 1f;

	[Header("Boost")]
	public float boostDuration = 0.5f;
	public float boostRechargeDuration = 0.4f;
	public float boostAmount = 1f;
	public float boostFollowTargetSpeed = 4f;
	public int boostCost = 1;
	public float boostParticlesRate = 100;

	#endregion

	public CharacterCarousel carCrousel, trackCarousel;

	public Track[] tracks;

	public SoundController sound;
	public AudioSource music, menuMusic, crashSound, smallCrashSound;
	public  MusicController musicController;

	public GameObject holeInTheGround;

	public Transform policeWarningBump;

	/// <summary>
	/// One-shot gate: when false, the next SpawnGhost call only alerts the waiting ghost, spawns a
	/// pickup and sets this true. Restart sets it true.
	/// </summary>
	public bool okToSpawnGhost = false;
	/// <summary>
	/// Same kind of gate for StartGhost: a call made while it is false only sets it true.
	/// </summary>
	public bool okToStartGhost = false;

	// power ups!
	public Pickups pickupManager;
	public bool tookFirstPickup = false;
	public int arenaTeleportCount = 0;
	public int speedChangeCount = 0;

	/// <summary>
	/// The shown cash eases toward the target each Update; GetAvailableCash reads the target, not
	/// the eased value.
	/// </summary>
	public float lerpedCash, lerpedCashTarget;

	[Space(10)]
	public GameObject[] lightRigs;
	public GameObject[] guides;
	public int ghostWaitFrameCount = 4;
	private List<int> swipingTouchIds = new List<int>(); //viable ids for tracking swipes. Any other ids should be ignored.
	/// <summary>
	/// True until the first lane change of a swipe, and set again when the finger pauses; while
	/// true, only one swipe unit is needed.
	/// </summary>
	private bool firstTwitch = false;
	public int trackIndex = -1;
	
	public ParticleSystem boostParticles;
	/// <summary>
	/// Seconds left in the current boost; it keeps falling below zero, and readers clamp it.
	/// </summary>
	float boostRemaining = 0f;
	public bool shouldShowGuides = true;
	bool deadFrame;

	/// <summary>
	/// Publishes the instance and back-references before any Start runs, and reserves room for a
	/// long recording.
	/// </summary>
	void Awake()
	{
		instance = this;
		pickupManager.game = this;
		AnalyticsHelper.game = this;
		recording = new List<GhostFrame>(10000);
		swipingTouchIds = new List<int>(20);
		camZoom = cam.GetComponent<AspectRatioZoom>();
		camScratches = cam.GetComponent<NoiseAndScratches>();
	}


	void Start()
	{
		flippedStart = Screen.orientation != ScreenOrientation.LandscapeLeft; // if it's in the landscape left orientation, it's not flipped. If it's in any of the other possible orientations, it's flipped
		cameraStartAngle = cam.transform.eulerAngles.y;

		// The stored highscore is loaded only when the clearing flag is off.
		if(!clearHighscoreOnStart)
			highscore = Persistence.HighScore;
		Persistence.SessionCount ++;
		lerpedCashTarget = Persistence.StashedCash;
		lerpedCash = lerpedCashTarget;
		Restart(true, true);
		SetCurrentTrack(Persistence.CurrentTrackIndex);
		car.SwitchModel(Persistence.CurrentCarIndex);

		AnalyticsHelper.LogSessionStart();

		// Debug path: unlocks every track and car without charging for them.
		if(unlockAll)
		{
			for(int i = 0; i < tracks.Length; i++)
				Persistence.UnlockThing(tracks[i].trackID, 0, true, false);
			for(int i = 0; i < GUIController.instance.cars.Length; i++)
				Persistence.UnlockThing(GUIController.instance.cars[i].actualCar.characterID, 0, false, false);
		}

		Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);

	}

	void Update()
	{
		// The factor deltaTime * 4 closes about 6.7% of the gap per frame at 60 fps.
		lerpedCash = Mathf.Lerp(lerpedCash, lerpedCashTarget, Time.deltaTime * 4);
		GUIController.instance.UpdateCashText(Mathf.RoundToInt(lerpedCash));

		// Input is read only while the game advances normally, so a rewind ignores swipes and
		// taps.
		if(!paused && !rewinding)
			HandleInput(Time.deltaTime);
	}

	void FixedUpdate()
	{
		rewindBudget = Mathf.Max(0, rewindBudget - 1);
		rewinding = rewindBudget > 0;
		
		// Slow motion at 0.75 speed while sparks show or after game over, but only in Normal mode.
		bool matterTimeEffect = car.showLeftSparks || car.showRightSparks || gameOver;
		matterTimeEffect &= (gameMode == GameModes.Normal);
		float matterTime = matterTimeEffect ? 0.75f : 1f;
		Time.timeScale = matterTime;

		if(!paused && !rewinding)
			GameUpdate(Time.fixedDeltaTime);
		else if(!paused)
			GameRewind(Time.fixedDeltaTime);

		camScratches.enabled = GameState.ShouldShow(InterfaceElement.ScratchEffect) && !noFx;
		camGrayscale.enabled = GameState.ShouldShow(InterfaceElement.GreyEffect) && !noFx;
		camGrayscale.rampOffset = GameState.ShouldShow(InterfaceElement.Darkness) ? -0.125f : 0.125f;

		RenderSettings.fog = GameState.ShouldShow(InterfaceElement.Fog);

		// Zoom targets: a rocket gives 1.25, and a boost of 2 gives 1.25 as well; both multiply.
		// The value moves by at most 1 per second of physics time.
		float rocketZoom = IsPlayerFlyingARocket() ? 1.25f : 1f;
		float boostZoom = 1f + 0.25f * (car.speedBoost - 1);
		camZoom.secondMultiplier = Mathf.MoveTowards(camZoom.secondMultiplier, rocketZoom * boostZoom, Time.fixedDeltaTime);
	}

	/// <summary>
	/// Mathf.Sign returns 1 for zero, so this returns 1 for 0.
	/// </summary>
	int IntSign(float x)
	{
		return Mathf.RoundToInt(Mathf.Sign(x));
	}

	/// <summary>
	/// Truncates toward zero: -2.7 gives -2.
	/// </summary>
	int FloorToZero(float x)
	{
		return Mathf.FloorToInt(Mathf.Abs(x)) * IntSign(x);
	}

	/// <summary>
	/// Rounds the magnitude and keeps the sign: -2.6 gives -3.
	/// </summary>
	int RoundToZero(float x)
	{
		return Mathf.RoundToInt(Mathf.Abs(x)) * IntSign(x);
	}


	/// <summary>
	/// Keeps the list of fingers that count as swipes. A finger that began over a UI element is
	/// never added, so it is ignored for its whole life; ended or cancelled fingers are removed.
	/// </summary>
	void UpdateSwipeStates()
	{
		for(int i = 0; i < Input.touchCount; i++)
		{
			if(Input.touches[i].phase == TouchPhase.Began)
			{
				if(!EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId) 
					&& !swipingTouchIds.Contains(Input.touches[i].fingerId)) //ignore buttons + re-set listening touches
				{
					swipingTouchIds.Add(Input.touches[i].fingerId);
				}
				continue;
			}
			if(Input.touches[i].phase == TouchPhase.Ended || Input.touches[i].phase == TouchPhase.Canceled) //ignore buttons + re-set listening touches
			{
				if(swipingTouchIds.Contains(Input.touches[i].fingerId))
				{
					swipingTouchIds.Remove(Input.touches[i].fingerId);
				}
				continue;
			}
		}
	}

	/// <summary>
	/// True on the step a finger lands off the UI, or on a mouse press off the UI when there are no
	/// touches.
	/// </summary>
	bool SwipingTouchStarted()
	{
		for(int i = 0; i < Input.touchCount; i++)
		{
			if(Input.touches[i].phase == TouchPhase.Began && !EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId))
				return true;
		}
		if(Input.GetMouseButtonDown(0) && (Input.touchCount == 0) && !EventSystem.current.IsPointerOverGameObject())
			return true;
		return false;
	}

	/// <summary>
	/// With touches present, true only if some tracked finger is still down; otherwise true while
	/// the mouse button is held off the UI.
	/// </summary>
	bool SwipingTouchHeld()
	{
		if(Input.touchCount > 0)
			return swipingTouchIds.Count > 0;
		else if(Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject())
			return true;
		return false;
	}

	/// <summary>
	/// Average position of the tracked fingers. With no touches it returns the mouse position
	/// whether or not a button is down, unless the pointer is over the UI. It returns zero when
	/// there is nothing to average.
	/// </summary>
	Vector3 AverageSwipingPosition()
	{
		Vector3 result = Vector3.zero;
		int numberOfPositions = 0;
		for(int i = 0; i < Input.touchCount; i++)
		{
			if(swipingTouchIds.Contains(Input.touches[i].fingerId))
			{
				result += new Vector3(Input.touches[i].position.x, Input.touches[i].position.y);
				numberOfPositions ++;
			}
		}
		if((Input.touchCount == 0) && !EventSystem.current.IsPointerOverGameObject())
		{
			result = Input.mousePosition;
			numberOfPositions = 1;
		}
		if(numberOfPositions > 0)
			return result / numberOfPositions;
		return Vector3.zero;
	}

	/// <summary>
	/// Turns this frame's input into lane changes and boosts. Swipes are measured from a moving
	/// start point, so one long drag can change several lanes. Taps, the mouse and the arrow keys
	/// go through the pressed flags, which are reset every frame.
	/// </summary>
	private void HandleInput(float deltaTime)
	{
		float laneOffset = 1f / (laneCount - 1);

		int flippedSign = flipped ? -1 : 1;

		UpdateSwipeStates();


		Vector3 swipingPosition = AverageSwipingPosition();
		// Any key press also counts as a press for starting the game and for leaving the game-over
		// screen.
		inputDown = SwipingTouchStarted() || Input.anyKeyDown;
		inputHeld = SwipingTouchHeld() || Input.anyKey;


		bool playerInputAllowed = !gameOver;
		if(swipeControls)
		{
			// A new press resets the swipe origin and makes the first lane change need only one
			// unit.
			if(SwipingTouchStarted())
			{
				swipeStart = swipingPosition;
				swipePrevious = swipeStart;
				swipeDirection = 0;
				swipeActive = false;
				xUnitsSwiped = 0;
				yUnitsSwiped = 0;
				swipeStartedInLeftHalf = swipeStart.x < Screen.width/2;
				firstTwitch = true;
			}
			else if(SwipingTouchHeld())
			{
				Vector3 swipeTotal = swipingPosition - swipeStart;
				Vector3 swipeDelta = swipingPosition - swipePrevious;

				// The swipe is rotated back by 15 degrees, in the direction given by flipped,
				// before it is measured.
				float flipRotation = (flipped ? 1 : -1) * 15f; 
				Quaternion unrotation = Quaternion.Euler(0, 0, flipRotation); //screen is already rotated, so we must unrotate the surface we're using

				swipeTotal = unrotation * swipeTotal;
				swipeDelta = unrotation * swipeDelta;

				int ySwiped = RoundToZero(swipeTotal.y / (Screen.height/ySwipeSteps));

				bool canSwipe, Xswiped;
				// Counts as horizontal if the whole swipe is within about 63 degrees of horizontal
				// (|x| * 2 > |y|), or if this frame's motion is strongly horizontal.
				bool horizontalMovement = 2f * Mathf.Abs(swipeTotal.x) > Mathf.Abs(swipeTotal.y) ;//if your overall swipe experience is horizontal
				horizontalMovement |= (0.5f * Mathf.Abs(swipeDelta.x) > Mathf.Abs(swipeDelta.y)); //OR if you just moved horizontally during this frame


				if(car.lanePhase < 0.01f)
					if(swipeTotal.x < 0 != flipped)
						horizontalMovement = false;
				if(car.lanePhase > 0.99f)
					if(swipeTotal.x > 0 != flipped)
						horizontalMovement = false;


				canSwipe = true;
				Xswiped = !horizontalMovement;

				bool didIt = true;
				if(canSwipe && playerInputAllowed && didIt)
				{
					// Integer division: 1600 / 40 = 40 px per unit.
					float xCutoff = Screen.width / xSwipeSteps;
					bool horizontalSwipeEnoughDistance = Mathf.Abs(swipeTotal.x) > xCutoff * (firstTwitch ? 1 : swipeThreshold);
					bool canReceiveInput = true; 
    				// Another change is allowed only once the car is within half a lane step of
    				// its target, which is 0.125 with 5 lanes.
    				bool carIsInTheMiddle = Mathf.Abs(car.lanePhase - car.lanePhaseTarget) < 0.5f / (laneCount - 1);

					if(horizontalSwipeEnoughDistance && canReceiveInput && carIsInTheMiddle)
					{
						SwitchLane(Mathf.Sign(swipeTotal.x) * laneOffset * flippedSign);
						// Moving the origin to the finger lets a continued drag change another
						// lane after another cutoff distance.
						swipeStart.x = swipingPosition.x;
						firstTwitch = false;
					}
					else if(Mathf.Abs(swipeDelta.x) < xCutoff * 0.1f && !firstTwitch)
					{
						swipeStart.x = swipingPosition.x;
						firstTwitch = true;
					}
				}

				swipePrevious = swipingPosition;
			}
		}


		leftDown = false;
		rightDown = false;
		upDown = false;
		downDown = false;
		if(tapControls)
		{
			// This also checks the mouse and the arrow keys, so tap controls respond to the
			// keyboard too.
			leftHeld = HasTouchEventOccured(true, TouchPosition.LeftHalf);
			rightHeld = HasTouchEventOccured(true, TouchPosition.RightHalf);

			leftDown |= HasTouchEventOccured(false, TouchPosition.LeftHalf);
			rightDown |= HasTouchEventOccured(false, TouchPosition.RightHalf);
			upDown |= Input.GetKeyDown(KeyCode.UpArrow);
			downDown |= Input.GetKeyDown(KeyCode.DownArrow);				
		}

		if(keyboardControls)
		{
			leftDown |= Input.GetKeyDown(KeyCode.LeftArrow);
			rightDown |= Input.GetKeyDown(KeyCode.RightArrow);
			upDown |= Input.GetKeyDown(KeyCode.UpArrow);
			downDown |= Input.GetKeyDown(KeyCode.DownArrow);
		}

		//GAME OVER SCREEN
		if(GameState.instance.currentState == GameStates.GameOver)
		{
			if(inputDown && Time.time - gameOverTimestamp > 0.5f)
			{
				music.Stop();
				menuMusic.Play();
				sound.policeChatter.Stop();
				GameState.GoTo(GameStates.MainMenu);
			}
		}

		if((!gameStarted) && inputDown)
		{
			gameStarted = true;
			gameOver = false;
		}

		if(playerInputAllowed)
		{
			// Left lowers the lane phase (toward the inner lane) unless flipped, in which case it
			// raises it.
			if(leftDown)
				SwitchLane(flipped);
			if(rightDown)
				SwitchLane(!flipped);

			// The up arrow boosts normally; when flipped, the down arrow does.
			if(upDown && !flipped)
				Boost();

			if(downDown && flipped)
				Boost();
		}
	}

	public void SwitchLane(bool increasePhase)
	{
		float laneOffset = 1f / (laneCount - 1);

		SwitchLane(increasePhase ? laneOffset : -laneOffset);
	}

	/// <summary>
	/// Moves the target lane by offset, clamped to 0..1. Example: a target of 0.75 plus 0.25 gives
	/// 1; another +0.25 clamps back to 1, so nothing changes and no screech plays.
	/// </summary>
	public void SwitchLane(float offset)
	{
		float lanePhaseTarget = car.lanePhaseTarget;

		lanePhaseTarget += offset;
		lanePhaseTarget = Mathf.Clamp01(lanePhaseTarget);

		if(lanePhaseTarget != car.lanePhaseTarget)
		{
			car.previousLanePhaseTarget = car.lanePhaseTarget;
			car.lanePhaseTarget = lanePhaseTarget;
			sound.Screech();
		}
	}

	/// <summary>
	/// Static, so it needs the scene instance.
	/// </summary>
	public static float GetAvailableCash()
	{
		return instance.lerpedCashTarget;
	}

	/// <summary>
	/// A stored special pickup takes priority over boosting: the key fires the special instead.
	/// </summary>
	public void Boost()
	{
		if(pickupManager.lastPickedSpecial)
		{
			pickupManager.EngageLastSpecial();
			return;
		}
		if(BoostAvailable())
		{
			// With the defaults (0.5 and 0.4), a new boost can start only when less than 0.1 s
			// remains, which is 0.4 s after the last one. Each boost costs boostCost through
			// ReceiveCash, which also lowers the score.
			if(boostRemaining < boostDuration - boostRechargeDuration)
			{
				boostRemaining = boostDuration;
				ReceiveCash(- boostCost);
			}
		}
	}
	
	/// <summary>
	/// The target speed factor falls linearly from 1 + boostAmount to 1 over the boost: 2 right
	/// after a boost, 1.5 halfway. The actual factor follows at boostFollowTargetSpeed per second.
	/// </summary>
	public void BoostUpdate(float deltaTime)
	{
		boostRemaining -= deltaTime;
		car.speedBoostTarget = 1f + Mathf.Max(0, boostRemaining / boostDuration) * boostAmount;
		car.speedBoost = Mathf.MoveTowards(car.speedBoost, car.speedBoostTarget, boostFollowTargetSpeed * deltaTime);

		var em = boostParticles.emission;
		em.enabled = boostRemaining > 0;
		var rate = em.rate;
		// Particles are emitted only in the first quarter of the boost: with 0.5 s left the rate
		// is 100 * (0.5 - 0.375) = 12.5.
		rate.constantMax = boostParticlesRate * Mathf.Max(0, boostRemaining - boostDuration * 0.75f);
		rate.constantMin = rate.constantMax;
		em.rate = rate;
	}

	public bool BoostAvailable()
	{
		return GetAvailableCash() >= boostCost && gameMode == Game.GameModes.Normal && !gameOver;
	}

	/// <summary>
	/// One physics step of play. It moves the lane, derives speed from boost, the car's variation,
	/// nearby ghosts and the lane, advances progress, and handles the half-lap pickup and the lap
	/// mark. It then records a frame, advances the ghosts, and updates the camera, the blinds, life
	/// and boost.
	/// </summary>
	void GameUpdate(float deltaTime)
	{
		if(canRestart)
			gameStarted = true;

		car.lanePhase = CalculateNewLanePhase(car.lanePhase, car.lanePhaseTarget, deltaTime);
		car.strafing = Mathf.Abs(car.lanePhase - car.lanePhaseTarget) > 0.001f;

		// Done before ghosts advance, so the lap check below uses the ghost that was furthest
		// behind at the start of the step.
		DetermineResponsibleGameObject();

		// The timer runs only after the first pickup.
		if(gameStarted && tookFirstPickup && !gameOver)
			gameTime += deltaTime;

		car.previousSpeed = car.actualSpeed;
		car.actualSpeed = car.speed;

		car.actualSpeed *= car.speedBoost;
		car.actualSpeed *= car.carVariation.speedMultiplier;

		float proximity = car.carVariation.autoSpeedAmount;
		// Ghosts ahead slow the car and ghosts behind speed it up. Example: with autoSpeedAmount
		// 0.5 and a ghost right ahead in the same lane, the factor is 0.5.
		car.actualSpeed *= (1f - proximity * CalculateFrontProximity() + proximity * CalculateFrontProximity(true));

		// A rocket replaces the speed entirely, but the lane factor below still applies to it.
		if(IsPlayerFlyingARocket())
			car.actualSpeed = car.specialSpeed;
		// Uses the target lane, so speed changes as soon as a lane is chosen: the inner lane is
		// 1.7 times as fast as the outer one.
		car.actualSpeed *= CalculateLaneToSpeedMultiplier(car.lanePhaseTarget);

		float progressDelta = deltaTime * car.actualSpeed;

		// The special mode ends on the step whose movement would use up the remaining distance.
		if(specialModeRemaining > progressDelta)
			specialModeRemaining -= progressDelta;
		else if(specialModeRemaining > 0)
		{
			specialModeRemaining = 0;
			gameMode = GameModes.Normal;
			car.SwitchFromSpecial();
			blitz.Flash();
		}

		if(!gameOver)
		{
			car.courseProgress += deltaTime * car.actualSpeed;
			car.coursePhase = Mathf.Repeat(car.courseProgress, 1f);
			
			// When the car passes phase 0.5 in Normal mode, a pickup still on the track counts a
			// miss until misses reach the pickup type's numeric value; otherwise a new pickup
			// spawns.
			var justPassedHalfway = car.previousPhase < 0.5f && car.coursePhase >= 0.5f && tookFirstPickup && !gameOver;
			if(justPassedHalfway && gameMode == GameModes.Normal)
			{

				var pickupType = (int) pickupManager.GetCurrentPickupType();
				if(pickupManager.IsPickupAvailable() && pickupManager.misses < pickupType)
				{
					pickupManager.misses ++;
				}
				else
				{
					pickupManager.SpawnNewPickup(false);
				}
			}

			// The phase wrapping from near 1 back to near 0 marks the lap line.
			car.passedGo = car.previousPhase > car.coursePhase;
			car.previousPhase = car.coursePhase;
		}


		// Each lap raises the base speed, and a new ghost starts if no ghost is currently
		// responsible.
		if(car.passedGo && tookFirstPickup && !gameOver && !IsPlayerFlyingARocket()) //If the car has finished the lap, and would hit the spawn block
		{
			recordingStarted = tookFirstPickup;

			if(recordingStarted) 
			{
				laps ++;
				arenaLaps ++;

				UpdateSpeed(); // normal speed update

				if(!responsibleGhost)
					StartNewGhost();
			}
		}
		
		// Recording stops while the cops are stuck, so ghosts and recording stay aligned by frame
		// index.
		if(recordingStarted && !AreCopCarsStuck() && !gameOver)
		{
			RecordFrame();
		}

		cameraShakeTimeLeft = Mathf.Max(0, cameraShakeTimeLeft - deltaTime);



		if(!AreCopCarsStuck())
		for(int i = 0; i < ghosts.Count; i++)
		{
			// Ghosts replay one frame per step; a positive shouldWait holds a ghost on its current
			// frame for that many steps.
			if(ghosts[i].running && !ghosts[i].crashed && !ghosts[i].turnedOver)
			{
				if(ghosts[i].shouldWait > 0)
				{
					print(ghosts[i].name + " should wait " + ghosts[i].shouldWait + " frames");
					ghosts[i].shouldWait --;
				}
				else
					ghosts[i].frameIndex ++;

				MoveGhost(ghosts[i]);
			}				
		}


		if(score > 0)
			scoreDisplay.SetText(GetScoreString());
		else
			scoreDisplay.SetText(string.Empty);

		if(!gameOver)
		{
			if(IsPlayerFlyingARocket())
				MoveBody(car.specialBody, car.lanePhase, car.coursePhase);
			else
				MoveBody(car.rb, car.lanePhase, car.coursePhase);
		}

		// spinnerPhase is (1 - remaining / 0.25)^4, floored at 0. It is 0 (full size, on the
		// ground) while 0.25 or more remains, 0.0625 at 0.125, and 1 (shrunk to nothing, raised 4)
		// at zero.
		float spinnerShrinkRange = 0.25f;
		float spinnerRiseHeight = 4f;
		float spinnerPhase = Mathf.Pow(Mathf.Max(0f, 1f - specialModeRemaining / spinnerShrinkRange), 4f);
		car.specialSpinner.localScale = (1f - spinnerPhase) * Vector3.one;
		Vector3 spinnerPosition = car.specialSpinner.localPosition;
		spinnerPosition.y = spinnerRiseHeight * spinnerPhase;
		car.specialSpinner.localPosition = spinnerPosition;
		car.specialSpinner.RotateAround(car.specialSpinner.forward, 5f * deltaTime);

		CameraUpdate(deltaTime);

		if(!gameOver)
		{
			// The tilt is proportional to how far the lane still has to move, scaled down when
			// life is low. It swings back four times faster when it reverses direction, and it is
			// added on top of the facing that MoveBody just set.
			car.turningRotationTarget = (car.lanePhaseTarget - car.lanePhase) * 160f * CalculateLifeToGlobalSpeedMultiplier();
			float swerveTowards = ((car.turningRotation * car.turningRotationTarget) < 0f) ? 4 : 1f;
			car.turningRotation = Mathf.MoveTowards(car.turningRotation, car.turningRotationTarget, 120f * deltaTime * swerveTowards);

			if(!IsPlayerFlyingARocket())
				car.transform.Rotate(0, car.turningRotation, 0);
			else
				car.specialModel.transform.Rotate(0, car.turningRotation, 0);
		}

		// Skipped on the first frame. The blinds grow toward GameState's size more slowly after
		// game over.
		if(Time.frameCount > 1)
			foreach(Image blind in lifeBlinds)
			{
				Vector3 targetScale = new Vector3(1f, GameState.GetBlindSize(), 1f);
				float growSpeed = gameOver ? 0.5f : 6;

				blind.transform.localScale = Vector3.MoveTowards(Vector3.Lerp(blind.transform.localScale, targetScale, deltaTime * growSpeed), targetScale, deltaTime * 0.1f * GameState.GetBlindChangeSpeedMultiplier());
				blind.color = Color.Lerp(blind.color, GameState.GetCurrentState() == GameStates.MainMenu ? blindsMenuColor : blindsNormalColor, deltaTime * 8);
			}

		if(car.life <= 0f)
			GameOver();

		// car recovers slowly from damage
		if(!gameOver)
			car.life = Mathf.MoveTowards(car.life, 1f, deltaTime / car.lifeRegainTime);

		if(!AreCopCarsStuck())
		{
			// The hole shows while the new ghost grows in. Its depth scale is min(2.5s, 9(1 - s)),
			// clamped: s = 0.2 gives 0.5 and s = 0.95 gives 0.45, so it opens fast and closes at
			// the end.
			holeInTheGround.SetActive(newGhost && newGhost.scaleFactor < 1);

			if(newGhost)
			{
				var holeScale = holeInTheGround.transform.localScale;
				holeScale.z = Mathf.Clamp01(newGhost.scaleFactor * 2.5f);
				holeScale.z = Mathf.Min(holeScale.z, Mathf.Clamp01((1f - newGhost.scaleFactor) * 9f));
				holeInTheGround.transform.localScale = holeScale;
			}
		}

		if(policeWarningBump)
		{
			// The warning grows from a flat scale to full size once the first ghost has spawned.
			policeWarningBump.gameObject.SetActive(ghostsSpawned > 0);
			if(policeWarningBump.gameObject.activeSelf)
				policeWarningBump.localScale = Vector3.MoveTowards(policeWarningBump.localScale, Vector3.one, deltaTime * 4);
			else
				policeWarningBump.localScale = Vector3.right + Vector3.forward;
		}

		// Chatter follows the responsible ghost, or the car when there is none.
		sound.policeChatter.transform.position = responsibleGhost ? responsibleGhost.transform.position : car.transform.position;

		if(newGhost)
		 	newGhost.rb.isKinematic = !newGhost.running && !newGhost.crashed;

		if(!gameOver)
			BoostUpdate(deltaTime);
	}

	void GameRewind(float deltaTime)
	{
		// Drops the newest frame and puts the car on the one before it. The loop stops at
		// rewindStopFrameIndex, and never drops the recording's first frame.
		if(recording.Count > Mathf.Max(1, rewindStopFrameIndex)) 
		{
			recording.RemoveAt(recording.Count - 1);
			GhostFrame gf = recording[recording.Count - 1];


			// previousPhase is set equal to the phase so that the next GameUpdate does not see a
			// lap wrap.
			car.courseProgress = gf.progress;
			car.coursePhase = gf.phase;
			car.previousPhase = gf.phase;
			car.lanePhaseTarget = gf.lane;
			car.lanePhase = gf.lane;
			MoveBody(car.rb, car.lanePhase, car.coursePhase);

			for(int i = 0; i < ghosts.Count; i++)
			if(ghosts[i].running && !ghosts[i].crashed && !ghosts[i].turnedOver)
			{
				// Ghosts step back one frame each; MoveGhost clamps at frame 0.
				ghosts[i].frameIndex --;
				MoveGhost(ghosts[i]);				
			}
		}
		else
		{
			rewindBudget = 0;
		}
		CameraUpdate(deltaTime);
	}

	/// <summary>
	/// Orbits the camera rig around the track. Yaw spins slowly after game over, eases to a fixed
	/// angle before the first lap completes, and then follows the car or the rocket. Pitch and side
	/// distance follow the lane, and zoom follows the blinds.
	/// </summary>
	void CameraUpdate(float deltaTime)
	{
		float extraRotation = flipped ? 180 : 0;
		float flipSign = flipped ? -1 : 1;
		Vector3 eulerAngles = cam.transform.parent.eulerAngles;

		// Yaw
		if(gameOver)
			eulerAngles.y -= deltaTime * 10f; // the camera just spins
		else if(car.courseProgress < 1)
			eulerAngles.y = Mathf.LerpAngle(eulerAngles.y, extraRotation + flipSign * cameraStartAngle - vehicleAngleOffset, deltaTime * 4);
		else if(IsPlayerFlyingARocket())
			eulerAngles.y = car.specialModel.transform.eulerAngles.y + flipSign * cameraStartAngle + extraRotation;
		else
			eulerAngles.y = car.transform.eulerAngles.y + flipSign * cameraStartAngle + extraRotation;

		// Pitch
		float pitchFactor = Mathf.Lerp(car.lanePhase, car.speedBoost / 2f, 0.25f);
		eulerAngles.x = Mathf.MoveTowardsAngle(eulerAngles.x, Mathf.Lerp(320, 290, pitchFactor), 40 * deltaTime);

		cam.transform.parent.eulerAngles = eulerAngles;
		Vector3 camPosition = cam.transform.localPosition;

		// The side distance is kept unless centering is on, in which case it eases toward 2 (inner
		// lane) to 5 (outer lane) plus cameraLaneOffset.
		float cameraTrackDistance = Mathf.Abs(camPosition.x);
		if(centerCameraHorizontally)
			cameraTrackDistance = Mathf.MoveTowards(cameraTrackDistance, Mathf.Lerp(2f, 5f, car.lanePhase) + cameraLaneOffset, deltaTime * 4);
		
		camPosition.x = cameraTrackDistance * flipSign;
		cam.transform.localPosition = camPosition;
		
		Vector3 scoreAngles = scoreDisplay.transform.eulerAngles;
		scoreAngles.y = flipped ? 0 : 180;
		scoreDisplay.transform.eulerAngles = scoreAngles;

		// Reads only the first blind: a full blind (scale 1) doubles the zoom.
		float blindPhase = lifeBlinds[0].transform.localScale.y;
		camZoom.multiplier = Mathf.Lerp(1f, 2f, blindPhase);
	}

	/// <summary>
	/// Appends the car's state for this step; ghosts replay these frames in order.
	/// </summary>
	void RecordFrame()
	{
		GhostFrame gf;
		gf.timestamp = gameTime;
		gf.lane = car.lanePhase;
		gf.progress = car.courseProgress;
		gf.phase = car.coursePhase;
		gf.turningRotation = car.turningRotation;
		gf.height = car.transform.position.y;

		gf.speedBoost = car.speedBoost;

		recording.Add(gf);
		if(recording.Count == 1)
			firstFrame = gf;
	}

	/// <summary>
	/// A stale reference to a ghost already removed from the list is ignored.
	/// </summary>
	public void StartNewGhost()
	{
		if(ghosts.Contains(newGhost))
			StartGhost(newGhost);
	}

	/// <summary>
	/// Starts a ghost replay from frame 0. The first call after the gate is closed only reopens the
	/// gate.
	/// </summary>
	void StartGhost(Ghost ghost)
	{
		if(gameOver)
			return;

		if(!okToStartGhost)
		{
			okToStartGhost = true;
			return;
		}

		if(tookFirstPickup && ghost)
		{
			ghost.gameObject.SetActive(true);
			// The time offset aligns the ghost's clock with the first recorded frame.
			ghost.timeOffset = -gameTime + firstFrame.timestamp;

			ghost.running = true;
			ghost.crashed = false;
			ghost.frameIndex = 0;

			ghost.previousPhase = 0;

			sound.startGhost.Play();
		}
	}

	/// <summary>
	/// Creates a ghost from the pool. It stays parked and kinematic, scaled from 0, until
	/// StartGhost runs it. A call made while the gate is closed spends the call on alerting and a
	/// pickup instead.
	/// </summary>
	public void SpawnGhost()
	{
		if(gameOver)
			return;

		if(!tookFirstPickup)
			return;

		if(!okToSpawnGhost)
		{
			if(newGhost)
				newGhost.alert = true;
			pickupManager.SpawnNewPickup(false);

			okToSpawnGhost = true;
			return;
		}

		if(!tookFirstPickup)
			return;

		ghostsSpawned ++;

		GhostFrame gf = new GhostFrame();

		// With an empty recording the default frame is used: lane 0, progress 0.
		if(recording.Count > 0)
			gf = recording[spawnFrameIndex];

		newGhost = TrashMan.spawn(ghostPrefab.gameObject).GetComponent<Ghost>();

		newGhost.running = false;
		newGhost.crashed = false;
		newGhost.alert = false;

		newGhost.laneTarget = gf.lane;
		newGhost.lane = newGhost.laneTarget;
		newGhost.gameObject.SetActive(true);
		newGhost.name = "Ghost #" + ghostsSpawned;
		newGhost.game = this;
		newGhost.scaleFactor = 0f;
		newGhost.progress = gf.progress;
		newGhost.frameIndex = 0;
		newGhost.currentFrame = new GhostFrame();
		newGhost.passedGo = false;
		newGhost.lapSpawned = laps;
		newGhost.fadingOut = false;
		newGhost.fadeOutPhase = 1f;


		// The ghost is placed at course phase 0 and lifted by dropHeight.
		MoveBody(newGhost.rb, newGhost.laneTarget, 0f);
		newGhost.transform.position += dropHeight * Vector3.up;
		newGhost.nextLaneSwitchFrameIndex = CalculateNextLaneSwitchFrameIndex();
		newGhost.vulnerable = false;
		newGhost.shouldWait = 0; 

		ghosts.Add(newGhost);

		sound.spawnGhost.Play();
		if(!sound.policeChatter.isPlaying)
		{
			// Start playing the chatter
			sound.policeChatter.Play();
			// Starts the chatter clip at a random point.
			sound.policeChatter.time = Random.value * sound.policeChatter.clip.length;
		}
	}

	/// <summary>
	/// Converts lane and course phase to polar world coordinates and keeps the height. Example:
	/// phase 0.25, offset 180, lane 0.5 gives angle 3π/2 and position (0, y, -8). Both the
	/// transform and the rigidbody are set so that they agree this step.
	/// </summary>
	void MoveBody(Rigidbody r, float lane, float phase, float lerpFactor = 0.9f)
	{
		float angleValue = phase * Mathf.PI * 2 + vehicleAngleOffset * Mathf.Deg2Rad + Mathf.PI * 2;
		float laneRadius = GetLaneRadius(lane);
		Vector3 bodyPosition = r.transform.position;
		bodyPosition.x = laneRadius * Mathf.Cos(angleValue);
		bodyPosition.z = laneRadius * Mathf.Sin(angleValue);

		r.transform.position = bodyPosition;
		r.position = bodyPosition;

		Vector3 eulerAngles = r.transform.eulerAngles;
		// Yaw is minus the course angle in degrees, so the body faces along the ring.
		eulerAngles.y = -angleValue * Mathf.Rad2Deg;
		r.rotation = Quaternion.Euler(eulerAngles);
		r.transform.eulerAngles = eulerAngles;
	}

	/// <summary>
	/// Puts a ghost on its recorded frame. The frame's lane only sets laneTarget, while the
	/// position uses the ghost's current lane. Unstarted ghosts are parked at the start lane, phase
	/// 0.
	/// </summary>
	void MoveGhost(Ghost ghost, int frameIndex = -1)
	{
		if(frameIndex >= 0)
			ghost.frameIndex = frameIndex;

		// Clamped so that rewinding or a shorter recording never reads outside the list.
		ghost.frameIndex = Mathf.Clamp(ghost.frameIndex, 0, recording.Count - 1);
			

		if(ghost.running)
		{
			GhostFrame currentFrame = recording[ghost.frameIndex]; 

			ghost.laneTarget = currentFrame.lane;
			
			// Lap wraps are not reported while rewinding.
			ghost.passedGo = !rewinding && ghost.previousPhase > currentFrame.phase;
			ghost.previousPhase = currentFrame.phase;

			ghost.currentFrame = currentFrame;

			MoveBody(ghost.rb, ghost.lane, currentFrame.phase, 1);
			ghost.transform.Rotate(0, currentFrame.turningRotation, 0);

			ghost.progress = currentFrame.progress;

			Vector3 itsPos = ghost.transform.position;
			itsPos.y = currentFrame.height;
			ghost.transform.position = itsPos;
		}
		else
		{
			ghost.progress = 0;
			ghost.lane = startLanePhase;
			ghost.laneTarget = ghost.lane;

			ghost.previousPhase = ghost.laneTarget;
			MoveBody(ghost.rb, startLanePhase, 0, 1);
		}

		// When the responsible ghost crosses the lap line, the waiting ghost is started, so ghosts
		// join one behind another.
		if(ghost.passedGo && ghost == responsibleGhost && !gameOver)
			StartNewGhost();			
	}

	/// <summary>
	/// Affine per lap: speed 1 with multiply 1.05 and add 0.01 becomes 1.06.
	/// </summary>
	void UpdateSpeed()
	{
		car.speed = car.speed * car.speedMultiply + car.speedAdd;
	}

	/// <summary>
	/// Negative amounts lower the score too. The spent total accumulates as a negative number.
	/// </summary>
	public void ReceiveCash(int amount)
	{
		Persistence.StashedCash += amount;
		score += amount;

		arenaEarnedAmount += Mathf.Max(0, amount);
		arenaSpentAmount += Mathf.Min(amount, 0);
	}

	public void BadCrash()
	{
		if(invincible)
			return;

		car.life -= car.lifeHitAmount;

		if(car.life <= 0f)
			GameOver();
	}

	/// <summary>
	/// Life, camera shake and the rewind reset run on every call, but the crash effects, the score
	/// report and the state change run only on the first call.
	/// </summary>
	public void GameOver()
	{
		if(invincible)
			return;

		car.life = 0;
		cameraShakeTimeLeft = 1f;

		rewinding = false;
		rewindBudget = 0;

		if(!gameOver)
		{
			if(newGhost && !newGhost.crashed)
				StartNewGhost();

			gameOver = true;
			blitz.Flash();
			PlayExplosionEffect(car.transform.position);
			sound.policeChatter.Stop();
			crashSound.Play();
			sound.helicopter.Play();
			// The car is handed to physics so that the crash can throw it.
			car.rb.isKinematic = false;

			ReportScore(score, true);

			// Scheduled by method name; Restart's CancelInvoke drops it if a restart comes first.
			Invoke("AllowRestart", 1f);

			GameState.GoTo(GameStates.GameOver);
			gameOverTimestamp = Time.time;

			AnalyticsHelper.LogGameOver();
		}
	}

	public void AllowRestart()
	{
		canRestart = true;
	}

	/// <summary>
	/// Resets a run. firstTime also clears score, laps, the timer and speed and plays the start
	/// sounds; otherwise the lanes and the track may change. Both paths then reset the car,
	/// pickups, blinds and ghosts, and seed the recording.
	/// </summary>
	public void Restart(bool firstTime = true, bool sameTrack = true)
	{
		CancelInvoke();

		car.gameObject.SetActive(true);

		pickupManager.Init();
		arenaLaps = 0;
		arenaEarnedAmount = 0;
		arenaSpentAmount = 0;
		ghostsSpawned = 0;
		spawnFrameIndex = 0;
		okToSpawnGhost = true;
		okToStartGhost = true;
		rewinding = false;
		rewindBudget = 0;
		cam.orthographicSize = minZoom;

		PickRandomLights();

		if(firstTime)
		{
			score = 0;
			laps = 0;
			gameTime = 0f;

			scoreDisplay.SetTimerText(true);
			scoreDisplay.SetText(string.Empty);

			car.speed = car.speedInit;

			// First runs start in lane 0.75; later runs start in the middle lane.
			car.lanePhaseTarget = 0.75f;
			car.lanePhase = car.lanePhaseTarget;

			tookFirstPickup = false;
			pickupManager.lastPickedSpecial = null;

			gameStarted = false;
		
			menuMusic.Stop();
			sound.policeChatter.Stop();
			sound.helicopter.Stop();

			sound.recordNoise.Play();
			sound.engineStart.Play();
		}
		else
		{
			car.lanePhaseTarget = 0.5f;
			car.lanePhase = car.lanePhaseTarget;

			car.courseProgress = 0f;
			
			car.courseProgress = startingPhase;
			
			tookFirstPickup = false;

			if(!sameTrack)
				NextTrack();
		}

		car.courseProgress = startingPhase;
		car.ceiledProgressBeforeFirstPickup = 0;
		
		car.coursePhase = car.courseProgress;
		car.previousPhase = car.coursePhase;
		
		// Zeroing the position first makes the height 0 before dropHeight is added.
		car.transform.position = Vector3.zero;
		MoveBody(car.rb, car.lanePhase, car.coursePhase, 1f);
		car.transform.rotation = Quaternion.identity;
		car.rb.rotation = Quaternion.identity;
		car.transform.position += dropHeight * Vector3.up;
		
		foreach(Image blind in lifeBlinds)
		{
			blind.transform.localScale = Vector3.one;
			blind.color = blindsNormalColor;
		}
		canRestart = false;
		gameOver = false;
		
		car.wrecked = false;
		car.life = 1f;
		car.jumpPhase = 1f;

		boostRemaining = 0f;
		car.speedBoostTarget = 1;
		car.speedBoost = car.speedBoostTarget;
		
		pickupManager.exit.SetActive(false);
		pickupManager.SpawnNewPickup(true);

		GameState.GoTo(GameStates.Play);
		Persistence.GameCount ++;

		arenaTeleportCount = 0;
		speedChangeCount ++;

		// Reapplies the stored track, which NextTrack may just have changed.
		SetCurrentTrack(Persistence.CurrentTrackIndex);

		if(trackIndex >= 0 && trackIndex < tracks.Length)
			tracks[trackIndex].Init();

		// Ghosts go back to the pool, and the recording is reseeded with one frame.
		foreach(Ghost ghost in ghosts)
			TrashMan.despawn(ghost.gameObject);

		ghosts.Clear();
		recording.Clear();
		AddFirstFrame();
		recordingStarted = false;
	}

	/// <summary>
	/// Wraps to the first track after the last one and records the new track as unlocked.
	/// </summary>
	public void NextTrack()
	{
		SetCurrentTrack((trackIndex + 1) % tracks.Length);
		Persistence.UnlockThing(Persistence.CurrentTrackID, 0, true, true);
	}

	/// <summary>
	/// An unknown ID leaves the current track unchanged.
	/// </summary>
	public void SetCurrentTrack(string trackID)
	{
		for(int i = 0; i < tracks.Length; i++)
		{
			if(trackID == tracks[i].trackID)
			{
				SetCurrentTrack(i);
				break;
			}
		}
	}

	/// <summary>
	/// index must lie within tracks. Only the chosen track stays active, and the choice is stored.
	/// </summary>
	public void SetCurrentTrack(int index)
	{
		print("set current track index to " + index);
		trackIndex = index;

		for(int i = 0; i < tracks.Length; i++)
		{
			tracks[i].gameObject.SetActive(i == index);
		}

		tracks[index].Init();
		Persistence.CurrentTrackIndex = index;
	}

	/// <summary>
	/// With no score, the game title is shown instead.
	/// </summary>
	public string GetScoreString()
	{
		if(score <= 0)
			return gameName;

		return score + " $";
	}

	/// <summary>
	/// Only a higher score is stored.
	/// </summary>
	private void ReportScore(int newScore, bool leaderboardToo = true)
	{		
		if(newScore > highscore)
		{
			highscore = newScore;
			Persistence.HighScore = highscore;
		}
	}

	/// <summary>
	/// All three special modes freeze the ghosts and stop recording.
	/// </summary>
	public bool AreCopCarsStuck()
	{
		return gameMode == GameModes.RocketLauncher || gameMode == GameModes.FishGrenade || gameMode == GameModes.IceBreaker;
	}

	public bool AreCopCarsVulnerable()
	{
		return gameMode == GameModes.RocketLauncher || gameMode == GameModes.FishGrenade || gameMode == GameModes.IceBreaker;
	}

	public bool IsPlayerFlyingARocket()
	{
		return gameMode == Game.GameModes.RocketLauncher;
	}

	/// <summary>
	/// Checks touches first, then the mouse, then the arrow keys. The middle region maps to the
	/// down arrow. The screen edges use integer division of the width.
	/// </summary>
	bool HasTouchEventOccured(bool held, TouchPosition touchPosition)
	{
		for(int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.touches[i];

			bool checkTouchPhase = (held && (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)) 
					|| ((!held) && touch.phase == TouchPhase.Began);

			bool checkTouchPosition = false;

			switch(touchPosition)
			{
			case TouchPosition.LeftHalf:
				checkTouchPosition = touch.position.x < Screen.width / 2;
				break;
			case TouchPosition.RightHalf:
				checkTouchPosition = touch.position.x >= Screen.width / 2;
				break;

			case TouchPosition.LeftThird:
				checkTouchPosition = touch.position.x <= Screen.width / 3;
				break;
			case TouchPosition.MiddleThird:
				checkTouchPosition = touch.position.x > Screen.width / 3 && touch.position.x < Screen.width * 2 / 3;
				break;
			case TouchPosition.RightThird:
				checkTouchPosition = touch.position.x >= Screen.width * 2 / 3;
				break;
			}
			if(checkTouchPosition && checkTouchPhase)
				return true;
		}
		
		//mouse
		
		bool checkMouseButtonState = (held && Input.GetMouseButton(0)) 
			|| ((!held) && Input.GetMouseButtonDown(0));

		bool checkMousePosition = false;

		float thirdEnd = Screen.width * 0.375f;
		float fourthEnd = Screen.width * 0.625f;
		
		switch(touchPosition)
		{
		case TouchPosition.LeftHalf:
			checkMousePosition = Input.mousePosition.x < Screen.width / 2;
			break;
		case TouchPosition.RightHalf:
			checkMousePosition = Input.mousePosition.x >= Screen.width / 2;
			break;

		case TouchPosition.LeftThird:
			checkMousePosition = Input.mousePosition.x <= thirdEnd;
			break;
		case TouchPosition.MiddleThird:
			checkMousePosition = Input.mousePosition.x > thirdEnd && Input.mousePosition.x < fourthEnd;
			break;
		case TouchPosition.RightThird:
			checkMousePosition = Input.mousePosition.x >= fourthEnd;
			break;
		}
		if(checkMousePosition && checkMouseButtonState)
			return true;

		switch(touchPosition)
		{
		case TouchPosition.LeftHalf:
		case TouchPosition.LeftThird:
			return held ? Input.GetKey(KeyCode.LeftArrow) : Input.GetKeyDown(KeyCode.LeftArrow);
		case TouchPosition.RightHalf:
		case TouchPosition.RightThird:
			return held ? Input.GetKey(KeyCode.RightArrow) : Input.GetKeyDown(KeyCode.RightArrow);
		case TouchPosition.MiddleThird:
			return held ? Input.GetKey(KeyCode.DownArrow) : Input.GetKeyDown(KeyCode.DownArrow);
		}
		return false;
	}

	/// <summary>
	/// Counts running, uncrashed ghosts within half of 1/laneCount of the given phase, which is 0.1
	/// with 5 lanes.
	/// </summary>
	public int GetGhostCountOnLane(float lanePhase)
	{
		int result = 0;
		for(int i = 0; i < ghosts.Count; i++)
		{
			if(ghosts[i].running && !ghosts[i].crashed && Mathf.Abs(lanePhase - ghosts[i].lane) < 0.5f / laneCount)
				result ++;
		}
		return result;
	}

	/// <summary>
	/// Picks the ghost with the lowest frame index below the last recorded frame. A ghost already
	/// on the last frame is never chosen, and ties keep the first ghost in the list.
	/// </summary>
	public void DetermineResponsibleGameObject()
	{
		responsibleGhost = null;

		float progressThreshold = recording.Count - 1;

		for(int i = 0; i < ghosts.Count; i++)
		{
			Ghost ghost = ghosts[i];

			if(ghost.running && !ghost.crashed)
			{
				if(ghost.frameIndex < progressThreshold && !ghost.turnedOver)
				{
					progressThreshold = ghost.frameIndex;
					responsibleGhost = ghost;
				}
			}
		}
	}

	private float cameraShakeTimeLeft;

	/// <summary>
	/// Moves toward the target by whichever is closer to it: a per-step proportional step (not
	/// scaled by time, faster with boost) or a fixed rate. The fixed rate is 1.7 / 1.5 lanes per
	/// second on the inner lane, times the car variation.
	/// </summary>
	public static float CalculateNewLanePhase(float currentPhase, float targetPhase, float deltaTime)
	{
		float lerpedPhase = Mathf.Lerp(currentPhase, targetPhase, instance.car.laneChangeSpeed * (1f + (instance.car.speedBoost - 1f) * 0.85f));
		float variationMultiplier = instance.car.carVariation.speedMultiplier;
		float steppedPhase = Mathf.MoveTowards(currentPhase, targetPhase, CalculateLaneToSpeedMultiplier(currentPhase) * variationMultiplier * deltaTime / 1.5f);

		return CloserTo(lerpedPhase, steppedPhase, targetPhase);
	}

	public static float CalculateLifeToSpeedMultiplier()
	{
		return 1f;
	}

	public static float CalculateLifeToGlobalSpeedMultiplier()
	{
		// Full life gives 1; zero life gives 0.1.
		return Mathf.Lerp(0.1f, 1f, instance.car.life);
	}

	public static float CalculateLaneToSpeedMultiplier(float lanePhase)
	{
		// Lane 0 gives 1.7, lane 0.5 gives 1.35 and lane 1 gives 1.
		return Mathf.Lerp(1.7f, 1f, lanePhase);
	}

	/// <summary>
	/// Seed frame: middle lane, phase and progress 0, no boost, timestamp 0.
	/// </summary>
	private void AddFirstFrame() {
		GhostFrame lastGF;
		lastGF = new GhostFrame();
		lastGF.lane = 0.5f;
		lastGF.speedBoost = 1f;
		lastGF.phase = 0f;
		lastGF.progress = 0f;

		recording.Add(lastGF);
	}
	
	/// <summary>
	/// Appends one lap at starting speed in the middle lane, with negative progress. Example:
	/// speedInit 0.2, factor 1.35 and step 0.02 give 0.0054 per step, so 186 frames of 1/186 phase
	/// each.
	/// </summary>
	private void AddFakeLapToRecording() {
		GhostFrame lastGF;
		lastGF = new GhostFrame();
		lastGF.lane = 0.5f;
		lastGF.speedBoost = 1f;
		
		float sampleSpeed = car.speedInit * CalculateLaneToSpeedMultiplier(lastGF.lane) * Time.fixedDeltaTime;
		int numberOfFrames = Mathf.CeilToInt(1f / sampleSpeed);
		sampleSpeed = 1f / numberOfFrames;

		for(int i = 0; i <= numberOfFrames - 1; i++)
		{
			lastGF.phase = sampleSpeed * i;
			lastGF.progress = lastGF.phase - 1;
			recording.Add(lastGF);
		}
	}

	/// <summary>
	/// A crashed ghost explodes on contact before game over. A live ghost is hit only when fully
	/// grown: both bodies are thrown up and the car loses life.
	/// </summary>
	public void CarHitsGhost(Ghost victim)
	{
		if(victim.crashed && !gameOver)
		{
			victim.Explode();
		}
		else if(!victim.crashed && victim.scaleFactor == 1f)
		{
			victim.Crash();
			
			Vector3 pos = 0.5f * (victim.transform.position + car.transform.position);
			
			victim.rb.AddForceAtPosition(2500 * Vector3.up, pos);
			car.rb.AddForceAtPosition((gameOver ? 0.5f : 2) * explosionForce * Vector3.up, pos);
			
			if(gameOver)
				smallCrashSound.Play ();
			
			BadCrash();
		}
	}
	
	/// <summary>
	/// Only acts after game over: both ghosts are thrown and crashed, with one small sound if
	/// exactly one was already down.
	/// </summary>
	public void GhostHitsGhost(Ghost killer, Ghost victim)
	{
		print(killer.name.ToUpper() + " hits " + victim.name.ToUpper());
		if(gameOver)
		{
			Vector3 pos = 0.5f * (victim.transform.position + killer.transform.position);

			if(!killer.crashed || !victim.crashed)
			{
				killer.rb.AddForceAtPosition(2500 * Vector3.up, pos);
				victim.rb.AddForceAtPosition(2500 * Vector3.up, pos);
			}

			if(killer.crashed != victim.crashed)
				smallCrashSound.Play ();

			if(!killer.crashed)
				killer.Crash();
			
			if(!victim.crashed)
				victim.Crash();
		}
	}

	#region STATIC

	/// <summary>
	/// XOR, so applying it twice with the same key returns the input.
	/// </summary>
	public static int CryptInt(int input, int key)
	{
		return input ^ key;
	}

	/// <summary>
	/// Moves by at least minStep, or by the lerp when that gets closer.
	/// </summary>
	public static float LerpTowards(float source, float destination, float t, float minStep)
	{
		return CloserTo(Mathf.Lerp(source, destination, t), Mathf.MoveTowards(source, destination, minStep), destination);
	}
	
	/// <summary>
	/// Ties return b.
	/// </summary>
	public static float CloserTo(float a, float b, float x)
	{
		return ((Mathf.Abs(a - x) < Mathf.Abs(b - x)) ? a : b);
	}
	
	public static float GetLaneRadius(float phase)
	{
		return Mathf.Lerp(instance.minLaneRadius, instance.maxLaneRadius, phase);
	}

	/// <summary>
	/// Effects come from the TrashMan pool.
	/// </summary>
	public static void PlayExplosionEffect(Vector3 position)
	{
		TrashMan.spawn(instance.explosionPrefab, position, Quaternion.identity);
	}

	public static void PlayPoofEffect(Vector3 position)
	{
		TrashMan.spawn(instance.poofPrefab, position, Quaternion.identity);
	}
	#endregion

	/// <summary>
	/// Per-frame input flags written by HandleInput.
	/// </summary>
	private bool inputDown;

	private bool inputHeld;

	private bool leftDown;

	private bool rightDown;

	private bool leftHeld;

	private bool rightHeld;

	private bool middleHeld;

	private bool upDown, downDown;

	private bool swipeLeft, swipeRight, swipeUp, swipeDown;

	/// <summary>
	/// Swipe origin. Its x is moved after each lane change or pause, so distances are measured from
	/// the last change.
	/// </summary>
	private Vector3 swipeStart;

	private Vector3 swipePrevious;

	private float swipeDirection;

	private bool swipeActive;

	private bool swipeStartedInLeftHalf;

	private int xUnitsSwiped = 0;
	private int yUnitsSwiped = 0;

	private Vector3 prevMousePos;

	/// <summary>
	/// Returns 0..1 for the closest ghost within half a lap ahead, or behind when the flag is set.
	/// Lanes a third apart or more give 0. Example: a ghost in the same lane 0.05 ahead gives 1 -
	/// 0.3 = 0.7. Wrapping makes a ghost laps ahead count too.
	/// </summary>
	public float CalculateFrontProximity(bool rearProximityInstead=false)
	{
		float result = 0;
		for(int i = 0; i < ghosts.Count; i++)
		{
			Ghost ghost = ghosts[i];

			if(ghost.running)
			{
				
				float laneDistanceModifier = Mathf.Abs(car.lanePhase - ghost.lane);
				float laneDistance = Mathf.Clamp01(1f - laneDistanceModifier * 3f);
				
				float progressDistance = ghost.progress - car.courseProgress;

				if(rearProximityInstead)
					progressDistance *= -1;
				
				progressDistance = Mathf.Repeat(progressDistance, 1f);
				if(progressDistance < 0.5f) //if this ghost would kill you NOW, factor it into your calculations (0.5 = half a lap)
				{
					float approachingFactor = Mathf.Clamp01(1f - progressDistance * 6f);
					result = Mathf.Max(result, laneDistance * approachingFactor);
				}

			}
		}
		
		return result;
	}

	/// <summary>
	/// First index after fromIndex whose lane differs exactly, or the last index if none does.
	/// </summary>
	public int CalculateNextLaneSwitchFrameIndex(int fromIndex = 0)
	{
		int result = fromIndex;

		while(result < recording.Count - 1 && recording[fromIndex].lane == recording[result].lane)
		{
			result ++;
		}

		return result;
	}

	/// <summary>
	/// Enables one random light rig, and turns the car's headlights on only if that rig is tagged
	/// for them. An empty array leaves everything untouched.
	/// </summary>
	public void PickRandomLights()
	{
		int index = Random.Range(0, lightRigs.Length);
	
		for(int i =0; i < lightRigs.Length; i ++)
		{
			lightRigs[i].SetActive(i == index);

			if(i == index)
			{
				car.headlights.SetActive(lightRigs[i].CompareTag("Use Headlights"));
			}
		}
	}
}
