/*
 * Holds one pickup's kind, value, spawn conditions and draw weight, which Pickups reads when
 * choosing what to spawn.
 */
using UnityEngine;

public class Pickup : MonoBehaviour
{
    public PickupType type;
    public int value;

    [Header("Conditions")]
    public int minGhostCount;
    public int minArenaCash;
    public int minArenaLaps = -1;

    [Space(10)]
    public int occurenceMultiplier = 1;


    public GameObject carriedOnCarObject;
    public GameObject carriedButtonIndicator;
}
