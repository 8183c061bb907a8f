/*
 * Holds one track's win conditions and animates their mascots. Pickups marks an entry obtained and
 * moves its mascot's source to the pickup; Update then flies each obtained mascot in an arc back
 * to the rest position and rotation captured in Awake. IsComplete, CountRemainingItems and
 * IsPickupNeeded read the obtained flags, and Init clears them.
 */
using UnityEngine;

public class Track : MonoBehaviour
{
    MeshRenderer renderer;

    public string trackID;
    public GameObject[] conditionMascots;
    public Pickup[] winConditions;
    public bool[] itemWasObtained;
    public Vector3[] itemPositionSources;
    public Vector3[] itemPositionTargets;
    public Quaternion[] itemRotationTargets;

    public float cashMultiplier = 1;

    void Awake()
    {
        renderer = GetComponent<MeshRenderer>();
        
        // Every per-condition array is sized by winConditions, so their indices line up; mascots
        // beyond that count are ignored.
        itemWasObtained = new bool[winConditions.Length];
        itemPositionSources = new Vector3[winConditions.Length];
        itemPositionTargets = new Vector3[winConditions.Length];
        itemRotationTargets = new Quaternion[winConditions.Length];

        for (int i = 0; i < Mathf.Min(conditionMascots.Length, winConditions.Length); ++i)
        {
            itemPositionSources[i] = conditionMascots[i].transform.position;
            itemPositionTargets[i] = itemPositionSources[i];
            itemRotationTargets[i] = conditionMascots[i].transform.rotation;
        }
    }


    void Update()
    {
        for (int i = 0; i < winConditions.Length; ++i)
        {
            if (i < conditionMascots.Length && conditionMascots[i])
            {
                conditionMascots[i].SetActive(itemWasObtained[i]);

                Vector3 pos = Vector3.MoveTowards(
                    conditionMascots[i].transform.position, 
                    itemPositionTargets[i],
                    Time.deltaTime * 16);
                // Progress along x sets the height, so y peaks 6 units above the target midway and
                // settles on arrival. When source and target x match, InverseLerp gives 0 and
                // there is no arc.
                float midpoint = Mathf.InverseLerp(itemPositionSources[i].x, itemPositionTargets[i].x, pos.x);
                pos.y = itemPositionTargets[i].y + Mathf.Sin(midpoint * Mathf.PI) * 6;
                conditionMascots[i].transform.position = pos;

                // Turns at up to 720 degrees per second toward the stored rest rotation.
                conditionMascots[i].transform.rotation = Quaternion.RotateTowards(conditionMascots[i].transform.rotation, itemRotationTargets[i], Time.deltaTime * 720);
            }
        }
    }

    public void Init()
    {
        for (int i = 0; i < itemWasObtained.Length; ++i)
        {
            itemWasObtained[i] = false;
        }
    }

    /// <summary>
    /// An empty condition list counts as complete.
    /// </summary>
    public bool IsComplete()
    {
        for (int i = 0; i < itemWasObtained.Length; ++i)
        {
            if (!itemWasObtained[i])
            {
                return false;
            }
        }
        return true;
    }


    public int CountRemainingItems()
    {
        int count = 0;
        for (int i = 0; i < itemWasObtained.Length; ++i)
        {
            if (!itemWasObtained[i])
            {
                ++count;
            }
        }

        return count;
    }

    public bool IsPickupNeeded(Pickup pickup)
    {
        for (int i = 0; i < winConditions.Length; ++i)
        {
            // Returns true only while at least one matching entry is still unobtained.
            if (winConditions[i] == pickup && !itemWasObtained[i])
            {
                return true;
            }
        }
        return false;
    }
}
