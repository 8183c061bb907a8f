// The game's scene, built in code: Unity would load it from a scene file. It holds the objects the
// scripts find or are handed, their links and the values they start with; only what the scripts
// read is built, and art is a blank placeholder (empty objects, plain materials, blank meshes and
// clips). The start and the tests both begin their scene here.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class Scene
{
	/// <summary>Drops any running scene, builds a fresh one and wakes it.</summary>
	public static void Begin()
	{
		// Reset comes first so nothing from an earlier scene stays behind; Engine.Begin comes last
		// so every link set in Build is in place when the scene wakes.
		Engine.Reset();
		Build();
		Engine.Begin();
	}

	static GameObject Make(string name, GameObject parent = null, string tag = "Untagged", bool active = true)
	{
		GameObject go = new GameObject(name) { tag = tag };
		// Passing false keeps the local position, rotation and scale, so a new child sits at its
		// parent's origin; a null parent leaves the object at the root.
		go.transform.SetParent(parent?.transform, false);
		go.SetActive(active);
		return go;
	}

	static T Make<T>(string name, GameObject parent = null, string tag = "Untagged") where T : Component, new() =>
		Make(name, parent, tag).AddComponent<T>();

	static CapsuleCollider Capsule(GameObject go, float radius = 0.2f, bool trigger = false)
	{
		CapsuleCollider c = go.AddComponent<CapsuleCollider>();
		c.radius = radius;
		c.height = 4;
		c.isTrigger = trigger;
		return c;
	}

	/// <summary>The point of lap phase p on lane phase l, as Game.MoveBody places a body.</summary>
	static Vector3 OnRing(float p, float l)
	{
		// Lap phase 0 is at angle π, so p = 0 gives (-r, 0, 0); lane phase 0..1 maps to radius
		// 7..9, clamped. For the finish line, p = 0.04 and l = 0.5 give r = 8 and a ≈ 3.39, so
		// about (-7.75, 0, -1.99).
		float a = 2 * Mathf.PI * p + Mathf.PI, r = Mathf.Lerp(7, 9, l);
		return new Vector3(r * Mathf.Cos(a), 0, r * Mathf.Sin(a));
	}

	/// <summary>
	/// 88200 mono samples at 44100 Hz make a two-second clip, not streamed.
	/// </summary>
	static AudioClip Clip(string name) => AudioClip.Create(name, 88200, 1, 44100, false);

	static AudioSource Source(string name, GameObject parent, bool loop = false, bool playOnAwake = false)
	{
		AudioSource s = Make<AudioSource>(name, parent);
		s.clip = Clip(name);
		s.loop = loop;
		s.playOnAwake = playOnAwake;
		return s;
	}

	static RandomSoundTrigger Trigger(string name, GameObject parent)
	{
		GameObject go = Source(name, parent).gameObject;
		RandomSoundTrigger t = go.AddComponent<RandomSoundTrigger>();
		// Each trigger gets two clips besides its source's own, named after it with 1 and 2, such
		// as laneSwitch1 and laneSwitch2.
		t.clips = new[] { Clip(name + "1"), Clip(name + "2") };
		return t;
	}

	static Button Button(string name, GameObject parent, Action onClick)
	{
		Button b = Make<Button>(name, parent);
		b.onClick.AddListener(onClick);
		return b;
	}

	static Toggle Toggle(string name, GameObject parent, bool isOn, Action onChange)
	{
		Toggle t = Make<Toggle>(name, parent);
		// The start value is set before the listener is added, so setting it does not call
		// onChange.
		t.isOn = isOn;
		t.onValueChanged.AddListener(_ => onChange());
		return t;
	}

	static Mesh Box(float width)
	{
		List<Vector3> corners = new List<Vector3>();
		foreach (float x in new[] { -width / 2, width / 2 })
		{
			foreach (float y in new[] { -0.5f, 0.5f })
			{
				corners.Add(new Vector3(x, y, -0.1f));
				corners.Add(new Vector3(x, y, 0.1f));
			}
		}
		// Eight corners of a width by 1 by 0.2 box, with no triangles: the mesh has bounds but
		// draws nothing.
		return new Mesh { vertices = corners.ToArray() };
	}

	static void Build()
	{
		GameObject gameObject = Make("Game");
		Game game = gameObject.AddComponent<Game>();
		gameObject.AddComponent<GameState>();
		// These IDs match the first entries of carIDs and of the track IDs built below, the ones
		// priced 0.
		gameObject.AddComponent<Persistence>().alwaysUnlocked = new[] { "taxi", "track1" };
		gameObject.AddComponent<AnalyticsHelper>();
		game.ghosts = new List<Ghost>();

		Make<EventSystem>("EventSystem");

		GameObject pivot = Make("CameraPivot");
		Camera camera = Make<Camera>("MainCamera", pivot);
		camera.transform.localPosition = new Vector3(3, 12, 0);
		camera.gameObject.AddComponent<AspectRatioZoom>();
		camera.gameObject.AddComponent<NoiseAndScratches>();
		game.cam = camera;
		game.camGrayscale = camera.gameObject.AddComponent<Grayscale>();

		// The player's car, its models and its rocket.
		Car car = Make<Car>("Car", null, "Player");
		GameObject carObject = car.gameObject;
		carObject.AddComponent<Rigidbody>();
		Capsule(carObject);
		game.car = car;
		car.game = game;
		car.laneChangeSpeed = 0.1f;
		car.headlights = Make("Headlights", carObject);
		car.fire = Make<ParticleSystem>("Fire", carObject).gameObject;
		car.smoke = Make<ParticleSystem>("Smoke", carObject).gameObject;
		car.dust = Make<ParticleSystem>("Dust", carObject);
		car.leftSparks = Make<ParticleSystem>("LeftSparks", carObject);
		car.rightSparks = Make<ParticleSystem>("RightSparks", carObject);
		car.listener = Make<AudioListener>("Listener", carObject);
		// These arrays are also handed to the car carousel at the end, so index i names the same
		// car in the models, the grid tiles and the carousel cards.
		string[] carNames = { "Taxi", "Van", "Truck" };
		string[] carIDs = { "taxi", "van", "truck" };
		float[] carSpeeds = { 1, 1.2f, 1.5f };
		CarVariation[] models = new CarVariation[3];
		for (int i = 0; i < 3; i++)
		{
			models[i] = Make<CarVariation>(carNames[i], carObject);
			models[i].characterID = carIDs[i];
			models[i].speedMultiplier = carSpeeds[i];
			models[i].itemHolder = Make("Holder", models[i].gameObject).transform;
		}
		MeshRenderer vanRenderer = models[1].gameObject.AddComponent<MeshRenderer>();
		vanRenderer.materials = new[] { new Material { name = "Paint" } };
		PaintJob paintJob = models[1].gameObject.AddComponent<PaintJob>();
		paintJob.paintTarget = vanRenderer;
		paintJob.replacements = new Material[0];
		car.carModels = Array.ConvertAll(models, m => m.gameObject);
		GameObject itemPivot = Make("ItemPivot", carObject);
		car.carriedItemsPivot = itemPivot.transform;
		GameObject rocketOnCar = Make("RocketOnCar", itemPivot);
		car.carriedItems = new[] { rocketOnCar };
		GameObject rocket = Make("Rocket", carObject, "Player", false);
		car.specialModel = rocket;
		car.specialBody = rocket.AddComponent<Rigidbody>();
		Capsule(rocket, 0.2f, true);
		car.specialSpinner = Make("RocketSpinner", rocket).transform;

		// The cop prefab.
		GameObject ghostObject = Make("Ghost", null, "Ghost", false);
		Ghost ghost = ghostObject.AddComponent<Ghost>();
		ghost.rb = ghostObject.AddComponent<Rigidbody>();
		Capsule(ghostObject);
		Capsule(ghostObject, 0.2f, true);
		game.ghostPrefab = ghost;
		ghost.signalMesh = Make<MeshRenderer>("Signals", ghostObject);
		Material[] signals = new Material[13];
		for (int i = 0; i < signals.Length; i++)
		{
			signals[i] = new Material { name = "Signal" + i };
		}
		ghost.signalMesh.materials = signals;
		ghost.brakeSignalOn = new Material { name = "BrakeOn" };
		ghost.brakeSignalOff = new Material { name = "BrakeOff" };
		ghost.directionSignalOn = new Material { name = "DirectionOn" };
		ghost.directionSignalOff = new Material { name = "DirectionOff" };
		ghost.redLightOn = new Material { name = "RedOn" };
		ghost.redLightOff = new Material { name = "RedOff" };
		ghost.blueLightOn = new Material { name = "BlueOn" };
		ghost.blueLightOff = new Material { name = "BlueOff" };
		ghost.signalLeftObjects = new[] { Make("BlinkLeft", ghostObject) };
		ghost.signalRightObjects = new[] { Make("BlinkRight", ghostObject) };
		ghost.responsibleSign = Make("Sign", ghostObject);
		ghost.normalCar = Make("NormalCar", ghostObject);
		ghost.iceCar = Make("IceCar", ghostObject);
		ghost.materials = new Material[0];
		PoliceLights lightBar = Make<PoliceLights>("LightBar", ghostObject);
		lightBar.flipping = true;
		lightBar.flipThis = lightBar.transform;
		lightBar.x = true;
		lightBar.flippingInterval = 0.1f;

		game.explosionPrefab = Make("Explosion", null, "Untagged", false);
		game.explosionPrefab.AddComponent<Autodestruct>();
		game.poofPrefab = Make("Poof", null, "Untagged", false);
		game.poofPrefab.AddComponent<Autodestruct>();

		// The finish line, the pickups and the exit.
		GameObject finishLine = Make("FinishLine", null, "Add New Ghost");
		finishLine.transform.position = OnRing(0.04f, 0.5f);
		Capsule(finishLine, 1.2f, true);
		Pickups pickups = Make<Pickups>("Pickups");
		pickups.transform.rotation = Quaternion.Euler(0, -90, 0);
		game.pickupManager = pickups;
		Pickup MakePickup(string name, PickupType type)
		{
			Pickup p = Make<Pickup>(name, pickups.gameObject, "Pickup");
			p.type = type;
			Capsule(p.gameObject);
			return p;
		}
		Pickup cash = MakePickup("Cash", PickupType.Money);
		cash.value = 5;
		cash.occurenceMultiplier = 3;
		Pickup rocketPickup = MakePickup("RocketPickup", PickupType.Special);
		rocketPickup.minGhostCount = 1;
		// The same object the car holds in carriedItems.
		rocketPickup.carriedOnCarObject = rocketOnCar;
		Pickup suitcase = MakePickup("Suitcase", PickupType.Travel);
		suitcase.minArenaLaps = 1;
		Pickup passport = MakePickup("Passport", PickupType.Travel);
		passport.minArenaLaps = 1;
		pickups.pickups = new[] { cash, rocketPickup, suitcase, passport };
		GameObject exit = Make("Exit", null, "Exit");
		exit.transform.position = OnRing(0.25f, 0.5f);
		Capsule(exit, 1.2f, true);
		pickups.exit = exit;

		// The tracks, their win conditions with a mascot each, and the saw on the first.
		Pickup[][] conditions = { new[] { suitcase }, new[] { suitcase, passport }, new[] { passport } };
		float[] multipliers = { 1, 1.5f, 2 };
		game.tracks = new Track[3];
		int mascots = 0;
		for (int i = 0; i < 3; i++)
		{
			Track track = Make<Track>("Track" + (i + 1));
			track.trackID = "track" + (i + 1);
			track.cashMultiplier = multipliers[i];
			track.winConditions = conditions[i];
			// The pre-increment numbers the mascots Mascot1 to Mascot4 across all tracks: one per
			// win condition, 1 + 2 + 1.
			track.conditionMascots = Array.ConvertAll(conditions[i], _ => Make("Mascot" + ++mascots, track.gameObject));
			for (int m = 0; m < track.conditionMascots.Length; m++)
			{
				// The track sits at the world origin, so this world position equals the local one:
				// x is 0, or 0 and 1 for the second track's two mascots.
				track.conditionMascots[m].transform.position = new Vector3(m, 1, 0);
			}
			game.tracks[i] = track;
		}
		game.tracks[0].conditionMascots[0].AddComponent<Wobbler>();
		GameObject saw = Make("Saw", game.tracks[0].gameObject, "Obstacle");
		// Lane phase 0 puts the saw on the inner radius, 7.
		saw.transform.position = OnRing(0.9f, 0);
		saw.AddComponent<CircularSaw>();
		Capsule(saw);

		// The score: its symbols and the timer.
		ScoreDisplay score = Make<ScoreDisplay>("Score");
		score.symbolMeshes = new Mesh[12];
		for (int i = 0; i < 12; i++)
		{
			// Widths grow by 0.05: symbol 0 is 0.5 wide, symbol 11 is 1.05.
			score.symbolMeshes[i] = Box(0.5f + 0.05f * i);
		}
		score.meshFilters = new[] { score.gameObject.AddComponent<MeshFilter>() };
		score.titleTimerTexts = new[] { Make<TextMesh>("Timer", score.gameObject) };
		game.scoreDisplay = score;

		// The sounds.
		SoundController sound = Make<SoundController>("Sound");
		GameObject s = sound.gameObject;
		game.sound = sound;
		sound.engineStart = Source("engineStart", s);
		// Only the three loops start playing on their own; every other source waits to be played.
		sound.engineLoop = Source("engineLoop", s, true, true);
		sound.tireLoop = Source("tireLoop", s, true, true);
		sound.sparkLoop = Source("sparkLoop", s, true, true);
		sound.policeChatter = Source("policeChatter", s, true);
		sound.helicopter = Source("helicopter", s, true);
		sound.recordNoise = Source("recordNoise", s, true);
		sound.rocketLaunch = Source("rocketLaunch", s);
		sound.carUnlock = Source("carUnlock", s);
		sound.laneSwitch = Trigger("laneSwitch", s);
		sound.moneyPickup = Trigger("moneyPickup", s);
		sound.weaponPickup = Trigger("weaponPickup", s);
		sound.travelPickup = Trigger("travelPickup", s);
		sound.boarding = Trigger("boarding", s);
		sound.teleport = Trigger("teleport", s);
		sound.spawnGhost = Trigger("spawnGhost", s);
		sound.startGhost = Trigger("startGhost", s);
		sound.whoop = Trigger("whoop", s);
		sound.click = Trigger("click", s);
		game.music = Source("Music", s, true);
		game.music.gameObject.AddComponent<AudioHighPassFilter>();
		game.musicController = game.music.gameObject.AddComponent<MusicController>();
		AudioSourceCustomLoop loop = game.music.gameObject.AddComponent<AudioSourceCustomLoop>();
		loop.start = 0.1f;
		loop.end = 0.9f;
		game.menuMusic = Source("MenuMusic", s, true);
		game.crashSound = Source("Crash", s);
		game.smallCrashSound = Source("SmallCrash", s);

		// Lights and effects.
		game.blitz = Make<Light>("Flash").gameObject.AddComponent<Blitz>();
		GameObject nightLights = Make("NightLights", null, "Use Headlights");
		// Index 0 is the day rig and 1 the night rig; only the night rig carries the Use
		// Headlights tag.
		game.lightRigs = new[] { Make("DayLights"), nightLights };
		LightFlicker flicker = Make<Light>("NightLight", nightLights).gameObject.AddComponent<LightFlicker>();
		flicker.minIntensity = 0.5f;
		flicker.maxIntensity = 1;
		flicker.minInterval = 0.05f;
		flicker.maxInterval = 0.3f;
		flicker.intensityDampen = 20;
		game.holeInTheGround = Make("Hole");
		game.policeWarningBump = Make("WarningBump").transform;
		game.guides = new[] { Make("Guide") };
		game.boostParticles = Make<ParticleSystem>("BoostParticles");

		// The screen's interface.
		GUIController gui = Make<GUIController>("GUI");
		GameObject g = gui.gameObject;
		gui.cashTextBg = Make<Text>("CashBg", g);
		gui.cashTextFg = Make<Text>("CashFg", g);
		GameObject pauseButton = Button("PauseButton", g, gui.TapPauseButton).gameObject;
		gui.pauseButtonText = Make<Text>("PauseText", pauseButton);
		gui.pauseButtonText.text = "\n||";
		Button("LeftTrackButton", g, gui.TapLeftTrack);
		Button("RightTrackButton", g, gui.TapRightTrack);
		Button("RewindButton", g, gui.TapRewind);
		GameObject actionButton = Button("ActionButton", g, () => gui.TapActionButton()).gameObject;
		gui.turboButton = actionButton;
		gui.actionButtonTurbo = Make("ActionTurbo", actionButton);
		gui.actionButtonRetryGroup = Make("ActionRetry", actionButton);
		gui.actionButtonRetryEnabled = Make("ActionRetryEnabled", gui.actionButtonRetryGroup);
		gui.actionButtonRetryDisabled = Make("ActionRetryDisabled", gui.actionButtonRetryGroup);
		GameObject rocketHint = Make("RocketHint", actionButton);
		// The same hint object is the car's button indicator and the rocket pickup's carried
		// indicator.
		car.buttonIndicators = new[] { rocketHint };
		rocketPickup.carriedButtonIndicator = rocketHint;
		GameObject settings = Make("SettingsPanel", g);
		gui.settingsPanel = settings;
		GameObject controlsButton = Button("ControlsButton", settings, gui.TapControls).gameObject;
		gui.controlsButtonText = Make<Text>("ControlsText", controlsButton);
		gui.flipToggle = Toggle("FlipToggle", settings, false, gui.TapFlip);
		gui.soundToggle = Toggle("SoundToggle", settings, true, gui.TapSound);
		gui.musicToggle = Toggle("MusicToggle", settings, true, gui.TapMusic);
		Button("RetryButton", settings, gui.TapRetry);
		Button("EjectButton", settings, gui.TapEject);
		gui.retryPanel = Make("RetryPanel", g);
		game.lifeBlinds = new[] { Make<Image>("BlindTop", g), Make<Image>("BlindBottom", g) };
		SetRandomColor stripes = Make<Image>("Stripes", g).gameObject.AddComponent<SetRandomColor>();
		stripes.image = stripes.GetComponent<Image>();
		stripes.colors = new[] { new Color(1, 0.8f, 0), new Color(0.1f, 0.1f, 0.1f) };
		gui.mainCamera = camera.gameObject;

		// The main menu: the car grid, the level choice and the two carousels.
		GameObject menu = Make("MainMenu");
		gui.mainMenu = menu;
		MenuGridManager grid = Make<MenuGridManager>("MenuGrid", menu);
		grid.gui = gui;
		gui.menuGridManager = grid;
		grid.buyLabel = Make("BuyLabel", grid.gameObject).transform;
		grid.buyLabelPriceText = Make<TextMesh>("BuyPrice", grid.buyLabel.gameObject);
		grid.buyLabelPossible = Make("BuyPossible", grid.buyLabel.gameObject);
		grid.buyLabelImpossible = Make("BuyImpossible", grid.buyLabel.gameObject);
		int[] carPrices = { 0, 40, 1000 };
		Material locked = new Material { name = "Locked" };
		gui.cars = new MenuGridCar[3];
		for (int i = 0; i < 3; i++)
		{
			MenuGridCar tile = Make<MenuGridCar>(models[i].name + "Tile", grid.gameObject);
			// Tiles stand 2 apart along x: 0, 2 and 4.
			tile.transform.localPosition = new Vector3(2 * i, 0, 0);
			tile.actualCar = models[i];
			tile.price = carPrices[i];
			tile.menuGridManager = grid;
			tile.lockedMaterial = locked;
			tile.gameObject.AddComponent<MeshRenderer>().materials = new[] { new Material { name = models[i].name } };
			gui.cars[i] = tile;
		}

		TrackSelectionManager selection = Make<TrackSelectionManager>("TrackSelection", menu);
		selection.game = game;
		selection.gui = gui;
		gui.trackSelectionManager = selection;
		selection.textLabel = Make<TextMesh>("LevelLabel", selection.gameObject);
		Camera tvCamera = Make<Camera>("TVCamera", selection.gameObject);
		selection.tvCamera = tvCamera.gameObject.AddComponent<TitleWheelSpin>();
		gui.tvCameraGrayscale = tvCamera.gameObject.AddComponent<Grayscale>();
		// The TV camera's grayscale starts off, unlike the main camera's, which is left as added.
		gui.tvCameraGrayscale.enabled = false;
		foreach (bool prev in new[] { true, false })
		{
			TrackSelectionButton arrow = Make<TrackSelectionButton>(prev ? "PrevTrack" : "NextTrack", selection.gameObject);
			arrow.prev = prev;
			arrow.manager = selection;
		}
		Make<TVScreen>("TVScreen", selection.gameObject);

		// carIDs and carPrices are the same arrays the grid tiles use, so carousel and grid agree;
		// the track IDs match each Track.trackID built above.
		game.carCrousel = Carousel("Car", menu, false, carNames, carIDs, carPrices);
		game.trackCarousel = Carousel("Track", menu, true, new[] { "Level1", "Level2", "Level3" },
			new[] { "track1", "track2", "track3" }, new[] { 0, 100, 200 });
	}

	static CharacterCarousel Carousel(string prefix, GameObject menu, bool tracks, string[] names, string[] ids, int[] prices)
	{
		CharacterCarousel carousel = Make<CharacterCarousel>(prefix + "Carousel", menu);
		GameObject c = carousel.gameObject;
		carousel.isTrackSelector = tracks;
		// The track carousel takes the band 0.5..1 and the car carousel 0..0.5, so the two swipe
		// areas meet without overlapping.
		carousel.swipeMaskMinY = tracks ? 0.5f : 0;
		carousel.swipeMaskMaxY = tracks ? 1 : 0.5f;
		carousel.firstDragThreshold = 0.05f;
		carousel.laterDragThreshold = 0.1f;
		carousel.slider = Make(prefix + "Slider", c).transform;
		// ids.Length sets the card count, so names and prices must be at least as long.
		carousel.characters = new CarouselCharacter[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			CarouselCharacter card = Make<CarouselCharacter>(names[i] + "Card", carousel.slider.gameObject);
			// Cards step 1 apart toward negative x: 0, -1, -2.
			card.transform.localPosition = new Vector3(-i, 0, 0);
			card.characterID = ids[i];
			card.price = prices[i];
			carousel.characters[i] = card;
		}
		carousel.previousButton = Button(prefix + "Prev", c, carousel.ClickPrevious);
		carousel.nextButton = Button(prefix + "Next", c, carousel.ClickNext);
		carousel.currentCharacterPrice = Make<Text>(prefix + "Price", c);
		carousel.lockedIndicator = Make(prefix + "Locked", c);
		carousel.buyButton = Make<Button>(prefix + "Buy", c);
		return carousel;
	}
}
