/*
 * Car drives the player car's per-frame visuals and hands its physics contacts to the shared Game
 * object. Update squashes and stretches the car along the course phase and mirrors a weaker,
 * opposite pulse onto the score display. It also switches fire, smoke, dust and spark emission
 * from the game state, speed changes, lane drift and nearby ghosts. Trigger and collision
 * callbacks pass ghost hits, ghost spawning, exits, pickups and obstacle crashes on to Game.
 * SwitchModel chooses which GUIController car variation is shown, and
 * SwitchToSpecial/SwitchFromSpecial save and restore lane and course values around the special
 * model.
 */
using UnityEngine;
using System;

public class Car : MonoBehaviour
{
    public Game game;
    public GameObject headlights;
    public Rigidbody rb;
    public float previousPhase;
    public bool passedGo;
    public float lanePhase, scale = 0.5f, growSpeed = 2f, speedInit = 0.2f, speedMultiply = 1, turboMultiply = 1, snowSpeed = 0.1f, speedBoost = 1f, speedBoostTarget = 1;
    [Header("Life and Death")]
    public float lifeHitAmount = 0.5f, lifeRegainTime = 15f;
    [Range(0, 1)]
    public float lanePhaseTarget, previousLanePhaseTarget;
    public float laneChangeSpeed;
    public bool strafing;
    [Range(0, 1)]
    public float coursePhase;
    public float courseProgress;
    public float ceiledProgressBeforeFirstPickup;

    public float speedAdd;
    public float turboAdd;
    public float speed;
    public float actualSpeed, previousSpeed;
    public float turningRotation, turningRotationTarget;
    [Range(0, 1)]
    public float life = 1f;
    public bool wrecked;
    [Range(0, 1)]
    public float jumpPhase;
    public AnimationCurve jumpCurve;
    [Header("Jump!")]
    public float jumpDuration = 1, jumpHeight = 2, jumpThreshold = 1, jumpSpeed = 1.5f, specialSpeed = 0.4f;
    [Space(10)]
    public GameObject[] carModels;
    public int carModelIndex = -1;
    public GameObject specialModel;
    public Transform specialSpinner;
    public Rigidbody specialBody;
    public float specialStartLane;
    public float specialStartLaneTarget;
    public float specialStartPhase;
    public float specialStartProgress;

    public CarVariation carVariation;

    public bool go;

    [Header("Particle systems")]
    public GameObject fire;
    [Header("Particle systems")]
    public GameObject smoke;
    /// <summary>
    /// Cached in Awake, so fire and smoke must carry ParticleSystem components before Update runs.
    /// </summary>
    ParticleSystem.EmissionModule fireEmission;
    ParticleSystem.EmissionModule smokeEmission;
    public ParticleSystem dust, leftSparks, rightSparks;
    public float dustRate = 10;
    [HideInInspector]
    public bool showLeftSparks, showRightSparks;

    public Transform carriedItemsPivot;
    public GameObject[] carriedItems, buttonIndicators;
    public AudioListener listener;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        fireEmission = fire.GetComponent<ParticleSystem>().emission;
        smokeEmission = smoke.GetComponent<ParticleSystem>().emission;
    }

    void Update()
    {
        // One-shot flag: setting go makes the next Update clear it and set life to -1.
        if (go)
        {
            go = false;
            life = -1;
        }

        if (!game.gameOver)
        {
            var scaleTarget = Vector3.one;
            var waveFrequency = 3f;
            // Repeat wraps coursePhase into [0, 1/3), so t sweeps 0..2π three times per lap;
            // coursePhase 0.5 gives Repeat 0.1667 and t = π.
            var t = 2 * Mathf.PI * waveFrequency * Mathf.Repeat(coursePhase, 1f / waveFrequency);
            var yWave = Mathf.Abs(Mathf.Cos(t));
            // |cos t| runs 0..1, mapping yScale from 1.1 down to 0.9; at t = π, yWave is 1 and
            // yScale is 0.9.
            var yScale = Mathf.Lerp(1.1f, 0.9f, yWave);
            scaleTarget.y *= yScale;
            // x times z equals inv squared, which is 1/yScale because xzScale cancels, so x*y*z
            // stays 1 and the squash keeps its volume.
            var inv = 1f / Mathf.Sqrt(yScale);
            var xzWave = Mathf.Abs(Mathf.Sin(t / 2f));
            // xzScale moves width between x and z (1.05 versus 0.95) without changing their
            // product.
            var xzScale = Mathf.Lerp(1.05f, 0.95f, xzWave);
            scaleTarget.x *= inv * xzScale;
            scaleTarget.z *= inv / xzScale;
            transform.localScale = scaleTarget * scale;

            // Each axis moves the opposite way at quarter strength: a y of 0.9 becomes 1.025 on
            // the score display.
            var inverted = Vector3.one + (Vector3.one - scaleTarget) * 0.25f;
            // The score display pulses only once the car has made course progress.
            if (courseProgress > 0)
            {
                game.scoreDisplay.transform.localScale = inverted;
            }
        }

        // The audio listener follows the car's position every frame.
        listener.transform.position = transform.position;

        // Fire shows only when the game is over, and the GameObject's active state follows its
        // emission.
        fireEmission.enabled = game.gameOver;
        fire.SetActive(fireEmission.enabled);

        smokeEmission.enabled = life < 1 || game.gameOver;
        smoke.SetActive(smokeEmission.enabled);

        // dust
        var dustEmission = dust.emission;
        // Dust starts only once progress is 0.01 past the starting phase and stops at game over.
        dustEmission.enabled = courseProgress > game.startingPhase + 0.01f && !game.gameOver;
        float dustFactor = 0.5f;
        // Speed change and lane gap raise the base 0.5, clamped to 0.5..2; a speed change of 0.001
        // (+0.5) plus a lane gap of 0.025 (+0.5) gives 1.5, a rate of 15 with dustRate 10.
        dustFactor += 500f * Mathf.Abs(actualSpeed - previousSpeed);
        dustFactor += 20f * Mathf.Abs(lanePhaseTarget - lanePhase);
        dustFactor = Mathf.Clamp(dustFactor, 0.5f, 2);
        if (game.gameMode == Game.GameModes.RocketLauncher)
        {
            // RocketLauncher mode zeroes the rate even while dust emission is enabled.
            dustFactor = 0;
        }
        dustEmission.rate = new ParticleSystem.MinMaxCurve(dustFactor * dustRate);

        // sparks
        showLeftSparks = false;
        showRightSparks = false;
        if (game.gameMode == Game.GameModes.Normal)
        {
            // Phase distance between adjacent lanes: three lanes give 0.5.
            var laneWidth = 1f / (game.laneCount - 1);
            var carPhase = coursePhase;
            var carLane = lanePhase;
            for (var i = 0; i < game.ghosts.Count; i++)
            {
                var ghost = game.ghosts[i];
                // Only uncrashed ghosts that are nearly full size can throw sparks.
                if (!ghost.crashed && ghost.scaleFactor > 0.9f)
                {
                    var ghostLane = ghost.currentFrame.lane;
                    // A ghost that is not running is treated as sitting at lane 0.5.
                    if (!ghost.running && !ghost.crashed)
                    {
                        ghostLane = 0.5f;
                    }
                    var lane = ghostLane - carLane;
                    var phase = ghost.currentFrame.phase;
                    var phaseDiff = Mathf.Abs(phase - carPhase);
                    // The difference wraps around the loop, so phases 0.99 and 0.01 are 0.02
                    // apart, not 0.98.
                    phaseDiff = Mathf.Min(phaseDiff, 1 - phaseDiff);
                    if (phaseDiff < 0.02f)
                    {
                        // Sparks need a ghost within 0.02 phase and up to 1.1 lane widths to one
                        // side; with width 0.5, a ghost at 0.3 and the car at 0.8 give -0.5, which
                        // is left.
                        if (lane < 0 && lane > -1.1f * laneWidth)
                        {
                            showLeftSparks = true;
                        }
                        if (lane > 0 && lane < 1.1f * laneWidth)
                        {
                            showRightSparks = true;
                        }
                    }
                }
            }
        }
        var leftSparksEmission = leftSparks.emission;
        leftSparksEmission.enabled = showLeftSparks;
        var rightSparksEmission = rightSparks.emission;
        rightSparksEmission.enabled = showRightSparks;

        // carried items
        for (var i = 0; i < carriedItems.Length; i++)
        {
            // An item shows only when it is the last picked special's carried object, so all are
            // hidden when nothing has been picked.
            carriedItems[i].SetActive(game.pickupManager.lastPickedSpecial && game.pickupManager.lastPickedSpecial.carriedOnCarObject == carriedItems[i]);
        }

        for (var i = 0; i < buttonIndicators.Length; i++)
        {
            // Button indicators also need the Play game state.
            buttonIndicators[i].SetActive(game.pickupManager.lastPickedSpecial && game.pickupManager.lastPickedSpecial.carriedButtonIndicator == buttonIndicators[i] && GameState.GetCurrentState() == GameStates.Play);
        }
    }

    void OnTriggerStay(Collider other)
    {
        // This runs on every physics step while overlapping and skips the game-over and rocket
        // checks, so CarHitsGhost can be called repeatedly.
        if (other.CompareTag("Ghost"))
        {
            game.CarHitsGhost(other.GetComponent<Ghost>());
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (game.gameOver || game.IsPlayerFlyingARocket())
        {
            return;
        }
        if (other.CompareTag("Add New Ghost"))
        {
            // A ghost spawns only when there is no responsibleGhost, but the rewind stop index is
            // always set 10 frames past the recording's current length.
            if (!game.responsibleGhost)
            {
                game.SpawnGhost();
            }
            game.rewindStopFrameIndex = game.recording.Count + 10;
        }
        if (other.CompareTag("Exit"))
        {
            // An exit restarts the game, plays the teleport sound and counts the teleport.
            game.Restart(false, false);
            game.sound.teleport.Play();
            game.arenaTeleportCount++;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (game.gameOver || game.IsPlayerFlyingARocket())
        {
            return;
        }
        if (collision.collider.CompareTag("Pickup"))
        {
            game.pickupManager.ConsumeCurrentPickupDelayed();
        }
        if (collision.collider.CompareTag("Obstacle"))
        {
            // An upward force is applied at the midpoint between the car and the obstacle, scaled
            // by speedBoost, before BadCrash is called.
            var pos = 0.5f * (transform.position + collision.collider.transform.position);
            rb.AddForceAtPosition(1.5f * speedBoost * Game.explosionForce * Vector3.up, pos);
            game.BadCrash();
        }
    }

    public void SwitchModel(CarVariation carVariation)
    {
        var carIndex = 0;

        // The search starts at index 1, so no match (or a match only at 0) falls back to index 0.
        for (var i = 1; i < GUIController.instance.cars.Length; i++)
        {
            if (GUIController.instance.cars[i].actualCar == carVariation)
            {
                carIndex = i;
                break;
            }
        }

        SwitchModel(carIndex);
    }

    public void SwitchModel(int newIndex = -1)
    {
        var guiController = GUIController.instance;

        var i = newIndex;
        if (i < 0)
        {
            // With no index given, the first switch picks car 0.
            if (carModelIndex < 0)
            {
                i = 0;
            }
            else
            {
                // Range(0, Length-1) plus 1 gives an offset of 1..Length-1, so the pick never
                // repeats the current car; with Length 4, current 2 and roll 2, the offset is 3
                // and (2+3)%4 = 1.
                i = (carModelIndex + (1 + UnityEngine.Random.Range(0, guiController.cars.Length - 1))) % guiController.cars.Length;
            }
        }
        carModelIndex = i;
        carVariation = guiController.cars[carModelIndex].actualCar;
        // With worldPositionStays false, the pivot keeps its local offset under the new
        // variation's item holder.
        carriedItemsPivot.SetParent(carVariation.itemHolder, false);
        // Every variation is hidden first, then only the chosen one is shown.
        for (var j = 0; j < guiController.cars.Length; j++)
        {
            guiController.cars[j].actualCar.gameObject.SetActive(false);
        }
        for (var j = 0; j < guiController.cars.Length; j++)
        {
            if (j == carModelIndex)
            {
                guiController.cars[j].actualCar.gameObject.SetActive(true);
            }
        }
        print("SwitchModel(" + carModelIndex + ")");
    }

    public void SwitchToSpecial()
    {
        specialModel.SetActive(true);
        // These values are read from game.car and kept so SwitchFromSpecial can put them back.
        specialStartLane = game.car.lanePhase;
        specialStartLaneTarget = game.car.lanePhaseTarget;
        specialStartPhase = game.car.coursePhase;
        specialStartProgress = game.car.courseProgress;
    }

    public void SwitchFromSpecial()
    {
        specialModel.SetActive(false);
        game.car.lanePhase = specialStartLane;
        game.car.lanePhaseTarget = specialStartLaneTarget;
        game.car.coursePhase = specialStartPhase;
        game.car.courseProgress = specialStartProgress;
        // When no ghosts remain after restoring, ghost spawning and starting are allowed again.
        if (game.ghosts.Count == 0)
        {
            game.okToSpawnGhost = true;
            game.okToStartGhost = true;
        }
    }
}
