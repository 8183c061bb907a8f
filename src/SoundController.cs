/*
 * Drives the looping car sounds each frame and holds the shared one-shot triggers that other
 * scripts play. The UI sound toggle mutes every child AudioSource, then the engine, tire and spark
 * loops get their own mute conditions. Tire volume follows screechAccumulator, which Screech
 * raises and which decays over time.
 */
using UnityEngine;

public class SoundController : MonoBehaviour
{

    Game game;

    public AudioSource engineStart;
    public AudioSource engineLoop;

    public AudioSource tireLoop;
    public AudioSource sparkLoop;


    public float screechAccumulator;


    public RandomSoundTrigger laneSwitch;
    public RandomSoundTrigger moneyPickup;
    public RandomSoundTrigger weaponPickup;
    public RandomSoundTrigger travelPickup;
    public RandomSoundTrigger boarding;
    public RandomSoundTrigger teleport;
    public RandomSoundTrigger spawnGhost;
    public RandomSoundTrigger startGhost;
    public RandomSoundTrigger whoop;
    public RandomSoundTrigger click;


    public AudioSource policeChatter;
    public AudioSource helicopter;
    public AudioSource recordNoise;

    public AudioSource rocketLaunch;
    public AudioSource carUnlock;
    // Use this for initialization
    void Start ()
    {
        game = Game.instance;
        // Collected once here, so sources added later are not muted by the toggle.
        allSources = GetComponentsInChildren<AudioSource>();
	}

    AudioSource[] allSources;


    public bool mute;


    public float engineLoopVolume = 1;
    public float tireLoopVolume = 1;

    // Update is called once per frame
    void Update ()
    {
        mute = !GUIController.instance.soundToggle.isOn;

        for (int i = 0; i < allSources.Length; ++i)
        {
            allSources[i].mute = mute;
        }

        float acceleration = game.car.actualSpeed - game.car.previousSpeed;
        float screechTarget = Mathf.Clamp01(Mathf.Abs(500 * acceleration) - 0.5f);
        // Decays by 1 per second after clamping to 0..1; each Screech adds 0.5, so two in a row
        // saturate it.
        screechAccumulator = Mathf.MoveTowards(Mathf.Clamp01(screechAccumulator), 0, Time.deltaTime * 1);

        tireLoop.volume = Mathf.MoveTowards(tireLoop.volume, (screechAccumulator) * tireLoopVolume * game.car.speedBoost, Time.deltaTime * 8);
        if (Random.Range(0, 20) == 0)
        {
            // On about one frame in 20, the tire pitch is re-rolled between 23/24 and 24/23.
            tireLoop.pitch = Random.Range(23f / 24, 24f / 23);
        }
        // These mute lines run after the loop, so their conditions win for these three sources.
        tireLoop.mute = !game.gameStarted || game.gameOver || game.paused || mute;
        sparkLoop.mute = (!game.car.showLeftSparks && !game.car.showRightSparks) || game.gameOver || game.sound.mute || GameState.GetCurrentState() == GameStates.MainMenu;

        // Volume rises from speedBoost 0.75 and is full from 1.75: a boost of 1 gives 0.25 times
        // engineLoopVolume and pitch 1, and a boost of 1.5 gives pitch 1.2.
        float engineTarget = Mathf.Clamp01(game.car.speedBoost - 0.75f) * engineLoopVolume;

        engineLoop.volume = Mathf.MoveTowards(engineLoop.volume, engineTarget, Time.deltaTime * 20);

        engineLoop.pitch = 1 + (game.car.speedBoost - 1) * 0.4f;
        engineLoop.mute = game.gameOver || game.paused || mute;
	}

    public void Screech()
    {
        screechAccumulator = Mathf.Clamp01(screechAccumulator + 0.5f);
    }
}
