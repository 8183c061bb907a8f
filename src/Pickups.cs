/*
 * Spawns and consumes the single pickup shown on the track. SpawnRandomly orients the container
 * from a running ghost or a random angle, then SpawnNewPickup draws one child Pickup by weight
 * among those whose conditions pass and shows it. ConsumeCurrentPickup hides the container and
 * applies that pickup's effect to the current Track and Game. A picked Special is held until
 * EngageLastSpecial spends it, and wasComplete makes the boarding sound play once per completion.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pickups : MonoBehaviour
{
    public Game game;

    public Pickup[] pickups;

    public int currentPickupIndex;

    /// <summary>
    /// Static, so it is shared by every Pickups instance; only the ghost branch of SpawnRandomly
    /// sets it.
    /// </summary>
    public static Ghost lastSpawner;

    public Pickup lastPickedSpecial;

    public int misses;

    public GameObject exit;

    public bool forceShowExit;

    bool wasComplete = false;

    /// <summary>
    /// Resets to no pickup and clears wasComplete, so the next completion plays the boarding sound
    /// again.
    /// </summary>
    public void Init()
    {
        currentPickupIndex = -1;
        gameObject.SetActive(false);
        wasComplete = false;
    }

    public void SpawnNewPickup(bool firstTime = false)
    {
        int ghostCount = game.ghostsSpawned;
        int arenaLaps = game.arenaLaps;
        int arenaCash = game.arenaEarnedAmount;
        List<Pickup> candidates = new List<Pickup>();
        foreach (Pickup pickup in pickups)
        {
            // minArenaLaps defaults to -1, so that condition passes even with zero laps.
            bool goodGhosts = ghostCount >= pickup.minGhostCount;
            bool goodLaps = arenaLaps >= pickup.minArenaLaps;
            bool goodArenaCash = arenaCash >= pickup.minArenaCash;
            bool good = false;
            if (goodGhosts && goodLaps && goodArenaCash)
            {
                // Travel pickups count only while the current track still needs an unobtained copy
                // of them; every other type passes this check.
                bool requiredByTrack = pickup.type != PickupType.Travel || game.tracks[game.trackIndex].IsPickupNeeded(pickup);
                if (requiredByTrack)
                {
                    good = true;
                }
            }
            if (good)
            {
                // Adding a pickup occurenceMultiplier times weights the draw. With weights 1 and 3
                // the second is picked three times in four, and a weight of zero or less never
                // adds it.
                for (int i = 0;  i < pickup.occurenceMultiplier; ++i)
                {
                    candidates.Add(pickup);
                }
            }
        }
        // With no candidates the index stays -1, so no child is shown and GetCurrentPickupType
        // returns None.
        currentPickupIndex = -1;
        if (candidates.Count > 0)
        {
            misses = 0;
            Pickup candidate = candidates[Random.Range(0, candidates.Count)];

            // The drawn pickup is mapped back to the first array slot that holds it.
            for (int i = 0; i < pickups.Length; ++i)
            {
                if (candidate == pickups[i])
                {
                    currentPickupIndex = i;
                    break;
                }
            }
        }
        else
        {
            print("NO PICKUP SPAWNED, NO CANDIDATES\t" + ghostCount + "\t" + arenaLaps + "\t" + arenaCash);
        }


        for (int i = 0; i < pickups.Length; ++i)
        {
            
            pickups[i].gameObject.SetActive(i == currentPickupIndex);
            if (i == currentPickupIndex)
            {
                Vector3 pos = Vector3.up * 3;
                if (firstTime)
                {
                    pos.x = Game.GetLaneRadius(0.5f);
                }
                else
                {
                    // Random.Range(1, 4) gives 1 to 3, so lane is 3, 4 or 0, which are fractions
                    // 0.75, 1 or 0. The fraction 0.5 used on the first spawn is never picked here.
                    int lane = (2 + Random.Range(1, 4)) % 5;
                    pos.x = Game.GetLaneRadius(lane / 4f);
                }
                pickups[i].transform.localPosition = pos;
            }
        }

        gameObject.SetActive(true);
    }

    public void ConsumeCurrentPickupDelayed()
    {
        ConsumeCurrentPickup();
    }

    public void ConsumeCurrentPickup()
    {
        gameObject.SetActive(false);


        // The first pickup of a run starts it. The ceiled course progress is stored so
        // ScoreDisplay counts laps from here, the car is centred, and the music starts.
        if (!game.tookFirstPickup)
        {
            game.tookFirstPickup = true;
            game.car.ceiledProgressBeforeFirstPickup = Mathf.Ceil(game.car.courseProgress);

            game.car.lanePhaseTarget = 0.5f;
            game.car.lanePhase = 0.5f;
            game.sound.recordNoise.Stop();
            if (!game.music.isPlaying)
            {
                game.music.Play();
            }
            if (game.shouldShowGuides)
            {
                game.shouldShowGuides = false;
                foreach (GameObject obj in game.guides)
                {
                    obj.SetActive(false);
                }
            }
        }

        game.blitz.Flash();

        if (currentPickupIndex >= 0 && currentPickupIndex < pickups.Length)
        {
            Track track = game.tracks[game.trackIndex];

            if (pickups[currentPickupIndex].type == PickupType.Travel)
            {
                //mission
                for (int i = 0; i < track.winConditions.Length; ++i)
                {
                    // Only the first unobtained matching entry is marked, so duplicate entries in
                    // winConditions each need their own pickup.
                    if (pickups[currentPickupIndex] == track.winConditions[i])
                    {
                        if (!track.itemWasObtained[i])
                        {
                            track.itemWasObtained[i] = true;
                            if (i < track.conditionMascots.Length)
                            {
                                track.conditionMascots[i].SetActive(true);
                                // Setting the source to the pickup's position makes Track.Update
                                // fly the mascot from here to its rest place.
                                track.itemPositionSources[i] = pickups[currentPickupIndex].transform.position;
                                track.conditionMascots[i].transform.position = track.itemPositionSources[i];
                                track.conditionMascots[i].transform.rotation = pickups[currentPickupIndex].transform.rotation;
                            }
                            print("Obtained " + pickups[currentPickupIndex].name + " (" + track.CountRemainingItems() + " items remaining)");
                            break;
                        }
                    }
                }
                game.sound.weaponPickup.Play();
                game.sound.travelPickup.Play();
            }
            else if (pickups[currentPickupIndex].type == PickupType.Special)
            {
                //special
                lastPickedSpecial = pickups[currentPickupIndex];
                game.sound.moneyPickup.Play();
                game.sound.weaponPickup.Play();
            }
            else if (pickups[currentPickupIndex].type == PickupType.Money)
            {
                // Cash is rounded up after the track multiplier: value 7 with multiplier 1.5 gives
                // 10.5, paid as 11.
                game.ReceiveCash(Mathf.CeilToInt(pickups[currentPickupIndex].value * track.cashMultiplier));
                game.sound.moneyPickup.Play();
            }

            bool completeNow = game.tracks[game.trackIndex].IsComplete();
            exit.SetActive(forceShowExit || completeNow);

            // Plays only on the pickup that completes the track, not on later ones while it stays
            // complete.
            if (completeNow && !wasComplete)
            {
                game.sound.boarding.Play();
            }
            wasComplete = completeNow;

            if (currentPickupIndex >= 0 && currentPickupIndex < pickups.Length)
            {
                Game.PlayPoofEffect(pickups[currentPickupIndex].transform.position);
            }
        }
    }

    public bool EngageLastSpecial()
    {
        // Returns false when no special is held. Otherwise it clears the special, so each one is
        // used once, and switches the game to rocket launcher mode.
        if (!lastPickedSpecial)
        {
            return false;
        }
        lastPickedSpecial = null;
        game.car.SwitchToSpecial();
        game.gameMode = Game.GameModes.RocketLauncher;
        game.specialModeRemaining = 1;
        game.sound.rocketLaunch.Play();

        return true;
    }

    public void DestroyCurrentPickup()
    {
        gameObject.SetActive(false);
    }

    public PickupType GetCurrentPickupType()
    {
        if (currentPickupIndex > -1 && currentPickupIndex < pickups.Length)
        {
            return pickups[currentPickupIndex].type;
        }
        return PickupType.None;
    }

    public void SpawnRandomly()
    {
        List<Ghost> candidates = new List<Ghost>();
        foreach (Ghost ghost in game.ghosts)
        {
            // Only running ghosts whose phase lies strictly between 0.1 and 0.9 can host a spawn.
            if (ghost.running && ghost.previousPhase > 0.1f && ghost.previousPhase < 0.9f)
            {
                candidates.Add(ghost);
            }
        }

        if (candidates.Count > 0)
        {
            int index = Random.Range(0, candidates.Count);
            Ghost ghost = candidates[index];
            transform.rotation = ghost.transform.rotation;

            lastSpawner = ghost;

            SpawnNewPickup();

            print("Spawned from " + ghost.name);
        }
        else
        {
            // Without a suitable ghost, the container is turned to a random yaw from 0 to 360
            // degrees.
            float angle = 360 * Random.value;

            transform.eulerAngles = Vector3.up * angle;

            SpawnNewPickup();

            print("Spawned by itself");
        }
    }


    /// <summary>
    /// Reports the container's own active flag, which SpawnNewPickup sets and consumption or
    /// DestroyCurrentPickup clears.
    /// </summary>
    public bool IsPickupAvailable()
    {
        return gameObject.activeSelf;
    }
}
